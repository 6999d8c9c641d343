/*
 * Static helpers that describe reflection members for display: text by member kind, a qualified
 * name, an image index, a text color, and lookup of the owning module or assembly. The text
 * methods dispatch on the runtime member kind to the per-kind Information classes and throw
 * NotSupportedException for anything else. Image indices and colors are built from the member's
 * kind, access level and static flag. GetAssembly depends on GetModule, which in turn uses
 * IsSameMember for members that have no declaring type.
 */
using System;
using System.Drawing;
using System.Reflection;
using Reflector.ComponentModel;

namespace Reflector.Reflection
{
	public class MemberInformation
	{
		private MemberInformation()
		{
		}

		/// <summary>
		/// MethodBase is tested first, so constructors and methods both go to MethodInformation; a
		/// Type or any other kind throws.
		/// </summary>
		public static string GetText(MemberInfo memberInfo)
		{
			MethodBase methodBase = memberInfo as MethodBase;
			if (methodBase != null)
			{
				return MethodInformation.GetText(methodBase);
			}
			EventInfo eventInfo = memberInfo as EventInfo;
			if (eventInfo != null)
			{
				return EventInformation.GetText(eventInfo);
			}
			PropertyInfo propertyInfo = memberInfo as PropertyInfo;
			if (propertyInfo != null)
			{
				return PropertyInformation.GetText(propertyInfo);
			}
			FieldInfo fieldInfo = memberInfo as FieldInfo;
			if (fieldInfo != null)
			{
				return FieldInformation.GetText(fieldInfo);
			}
			throw new NotSupportedException();
		}

		public static string GetText(MemberInfo memberInfo, ILanguage language)
		{
			MethodBase methodBase = memberInfo as MethodBase;
			if (methodBase != null)
			{
				return MethodInformation.GetText(methodBase, language);
			}
			EventInfo eventInfo = memberInfo as EventInfo;
			if (eventInfo != null)
			{
				return EventInformation.GetText(eventInfo, language);
			}
			PropertyInfo propertyInfo = memberInfo as PropertyInfo;
			if (propertyInfo != null)
			{
				return PropertyInformation.GetText(propertyInfo, language);
			}
			FieldInfo fieldInfo = memberInfo as FieldInfo;
			if (fieldInfo != null)
			{
				return FieldInformation.GetText(fieldInfo, language);
			}
			throw new NotSupportedException();
		}

		/// <summary>
		/// Types return FullName directly because GetText would throw for them; other members get
		/// their declaring type's full name and a dot prepended, so text T for a member of N.C
		/// becomes N.C.T.
		/// </summary>
		internal static string GetQualifiedText(MemberInfo member)
		{
			System.Type type = member as System.Type;
			if (type != null)
			{
				return type.FullName;
			}
			string text = GetText(member);
			System.Type declaringType = member.DeclaringType;
			if (declaringType != null)
			{
				text = declaringType.FullName + '.' + text;
			}
			return text;
		}

		/// <summary>
		/// Each index is a base per kind plus an access offset and, for members, 6 more when
		/// static. For types the delegate test runs first because delegate types are also classes;
		/// MulticastDelegate itself and types matching no test keep the base 18. Example: a private
		/// nested enum gives 24 + 4 = 28.
		/// </summary>
		internal static int GetImageIndex(System.Reflection.MemberInfo member)
		{
			int index;
			bool isDelegate;
			if (member is System.Type)
			{
				System.Type type = (System.Type)member;
				index = 18;
				isDelegate = (type.IsSubclassOf(typeof(Delegate)) && type != typeof(MulticastDelegate));
				if (isDelegate)
				{
					index = 30;
				}
				else if (type.IsPrimitive)
				{
					index = 36;
				}
				else if (type.IsClass)
				{
					index = 6;
				}
				else if (type.IsEnum)
				{
					index = 24;
				}
				else if (type.IsInterface)
				{
					index = 12;
				}
				// Top-level and nested visibilities that mean the same access share an offset, for
				// example NotPublic and NestedAssembly both add 1.
				switch (type.Attributes & TypeAttributes.VisibilityMask)
				{
					case TypeAttributes.Public:
					case TypeAttributes.NestedPublic:
						return index;
					case TypeAttributes.NotPublic:
					case TypeAttributes.NestedAssembly:
						return index + 1;
					case TypeAttributes.NestedFamORAssem:
						return index + 2;
					case TypeAttributes.NestedFamily:
						return index + 3;
					case TypeAttributes.NestedPrivate:
						return index + 4;
					case TypeAttributes.NestedFamANDAssem:
						return index + 5;
					default:
						throw new NotSupportedException();
				}
			}
			System.Reflection.ConstructorInfo constructorInfo = member as ConstructorInfo;
			if (constructorInfo != null)
			{
				// With access rank r, an instance constructor gives 48 + r and a static one 54 +
				// r.
				int constructorIndex = 48 + MethodInformation.GetAccessRank(constructorInfo);
				if (constructorInfo.IsStatic)
				{
					constructorIndex += 6;
				}
				return constructorIndex;
			}
			MethodInfo methodInfo = member as MethodInfo;
			if (methodInfo != null)
			{
				int methodIndex = 60 + MethodInformation.GetAccessRank(methodInfo);
				if (methodInfo.IsStatic)
				{
					methodIndex += 6;
				}
				return methodIndex;
			}
			EventInfo eventInfo = member as EventInfo;
			if (eventInfo != null)
			{
				return 126;
			}
			PropertyInfo propertyInfo = member as PropertyInfo;
			if (propertyInfo != null)
			{
				MethodInfo setMethod = propertyInfo.GetSetMethod(true);
				MethodInfo getMethod = propertyInfo.GetGetMethod(true);
				// A read-write property adds the rank only when both accessors share it and adds 6
				// only when both are static; a public getter with a private setter stays at
				// exactly 90.
				if (propertyInfo.CanWrite && propertyInfo.CanRead)
				{
					int getRank = MethodInformation.GetAccessRank(getMethod);
					int setRank = MethodInformation.GetAccessRank(setMethod);
					int propertyIndex = 90;
					if (getRank == setRank)
					{
						propertyIndex += getRank;
					}
					if (getMethod.IsStatic && setMethod.IsStatic)
					{
						propertyIndex += 6;
					}
					return propertyIndex;
				}
				if (propertyInfo.CanWrite)
				{
					int writeOnlyIndex = 114 + MethodInformation.GetAccessRank(setMethod);
					if (setMethod.IsStatic)
					{
						writeOnlyIndex += 6;
					}
					return writeOnlyIndex;
				}
				if (propertyInfo.CanRead)
				{
					int readOnlyIndex = 102 + MethodInformation.GetAccessRank(getMethod);
					if (getMethod.IsStatic)
					{
						readOnlyIndex += 6;
					}
					return readOnlyIndex;
				}
				// Reached only when the property can neither be read nor written.
				return 90;
			}
			FieldInfo fieldInfo = member as FieldInfo;
			if (fieldInfo != null)
			{
				int fieldIndex = 0;
				switch (fieldInfo.Attributes & FieldAttributes.FieldAccessMask)
				{
					case FieldAttributes.Public:
						break;
					case FieldAttributes.Assembly:
						fieldIndex++;
						break;
					case FieldAttributes.FamORAssem:
						fieldIndex += 2;
						break;
					case FieldAttributes.Family:
						fieldIndex += 3;
						break;
					case FieldAttributes.Private:
						fieldIndex += 4;
						break;
					case FieldAttributes.FamANDAssem:
						fieldIndex += 5;
						break;
					default:
						throw new NotSupportedException();
				}
				// An enum literal is a field whose type is its own declaring enum; it uses base 84
				// with no static shift, so a public literal gives 84.
				if (fieldInfo.DeclaringType == fieldInfo.FieldType && fieldInfo.DeclaringType.IsEnum)
				{
					return 84 + fieldIndex;
				}
				if (fieldInfo.IsStatic)
				{
					fieldIndex += 6;
				}
				// Example: a private static field gives 72 + 4 + 6 = 82.
				return 72 + fieldIndex;
			}
			throw new NotSupportedException();
		}

		internal static Color GetColor(MemberInfo member)
		{
			Color color = SystemColors.ControlText;
			Color grayColor = SystemColors.GrayText;
			// Members reached through a derived type, where ReflectedType differs from
			// DeclaringType, use a fixed RGB pair instead of the system colors.
			if (member.ReflectedType != member.DeclaringType)
			{
				color = Color.FromArgb(0, 120, 0);
				grayColor = Color.FromArgb(160, 224, 160);
			}
			System.Type type = member as System.Type;
			if (type != null)
			{
				switch (type.Attributes & TypeAttributes.VisibilityMask)
				{
					case TypeAttributes.NotPublic:
					case TypeAttributes.NestedPrivate:
					case TypeAttributes.NestedAssembly:
					case TypeAttributes.NestedFamANDAssem:
						return grayColor;
				}
			}
			MethodBase methodBase = member as MethodBase;
			if (methodBase != null)
			{
				switch (methodBase.Attributes & MethodAttributes.MemberAccessMask)
				{
					case MethodAttributes.Private:
					case MethodAttributes.FamANDAssem:
					case MethodAttributes.Assembly:
						return grayColor;
				}
			}
			// Because the setter and the getter are each checked separately below, a property is
			// grayed whenever either accessor is private, assembly or family-and-assembly.
			PropertyInfo propertyInfo = member as PropertyInfo;
			if (propertyInfo != null)
			{
				if (propertyInfo.CanWrite && propertyInfo.CanRead)
				{
					MethodBase getMethod = propertyInfo.GetGetMethod(true);
					MethodBase setMethod = propertyInfo.GetSetMethod(true);
					if ((getMethod.Attributes & MethodAttributes.MemberAccessMask) == (setMethod.Attributes & MethodAttributes.MemberAccessMask))
					{
						if (getMethod.IsPrivate || getMethod.IsAssembly || getMethod.IsFamilyAndAssembly)
						{
							return grayColor;
						}
					}
				}
				if (propertyInfo.CanWrite)
				{
					MethodBase writeMethod = propertyInfo.GetSetMethod(true);
					if (writeMethod.IsPrivate || writeMethod.IsAssembly || writeMethod.IsFamilyAndAssembly)
					{
						return grayColor;
					}
				}
				if (propertyInfo.CanRead)
				{
					MethodBase readMethod = propertyInfo.GetGetMethod(true);
					if (readMethod.IsPrivate || readMethod.IsAssembly || readMethod.IsFamilyAndAssembly)
					{
						return grayColor;
					}
				}
			}
			FieldInfo fieldInfo = member as FieldInfo;
			if (fieldInfo != null)
			{
				switch (fieldInfo.Attributes & FieldAttributes.FieldAccessMask)
				{
					case FieldAttributes.Private:
					case FieldAttributes.FamANDAssem:
					case FieldAttributes.Assembly:
						return grayColor;
				}
			}
			return color;
		}

		/// <summary>
		/// Members match on runtime reflection class, name and declaring type; methods must also
		/// match attributes and each parameter type by reference, while return types are never
		/// compared.
		/// </summary>
		internal static bool IsSameMember(MemberInfo left, MemberInfo right)
		{
			if (left.GetType() != right.GetType())
			{
				return false;
			}
			if (left.Name != right.Name)
			{
				return false;
			}
			if (!TypeInformation.AreSameType(left.DeclaringType, right.DeclaringType))
			{
				return false;
			}
			if (left is MethodBase && right is MethodBase)
			{
				System.Reflection.MethodBase leftMethod = (MethodBase)left;
				System.Reflection.MethodBase rightMethod = (MethodBase)right;
				if (leftMethod.Attributes != rightMethod.Attributes)
				{
					return false;
				}
				System.Reflection.ParameterInfo[] leftParameters = leftMethod.GetParameters();
				System.Reflection.ParameterInfo[] rightParameters = rightMethod.GetParameters();
				if (leftParameters.Length != rightParameters.Length)
				{
					return false;
				}
				for (int i = 0; i < leftParameters.Length; i++)
				{
					if (leftParameters[i].ParameterType != rightParameters[i].ParameterType)
					{
						return false;
					}
				}
			}
			return true;
		}

		internal static Assembly GetAssembly(MemberInfo member, Assembly[] assemblies)
		{
			Module module = GetModule(member, assemblies);
			if (module != null)
			{
				return module.Assembly;
			}
			// Null when GetModule finds no module.
			return null;
		}

		internal static Module GetModule(MemberInfo member, Assembly[] assemblies)
		{
			System.Type type = member as System.Type;
			if (type != null)
			{
				return type.Module;
			}
			if (member.DeclaringType != null)
			{
				return member.DeclaringType.Module;
			}
			// Members without a declaring type are global; each module's global methods and fields
			// are searched in the given order, and the first match wins.
			foreach (Assembly assembly in assemblies)
			{
				foreach (Module module in assembly.GetModules())
				{
					foreach (MethodInfo method in module.GetMethods())
					{
						if (IsSameMember(method, member))
						{
							return module;
						}
					}
					foreach (FieldInfo field in module.GetFields())
					{
						if (IsSameMember(field, member))
						{
							return module;
						}
					}
				}
			}
			return null;
		}
	}
}
