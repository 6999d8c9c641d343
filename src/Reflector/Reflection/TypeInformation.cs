/*
 * Static reflection helpers: member listings that report failures and return empty arrays, the
 * base class and directly added interfaces used for derived-type indexing, filtering of partly
 * loaded types, name lookups that turn null into an empty string, loose type equality, and name
 * resolution.
 */
namespace Reflector.Reflection
{
	using System;
	using System.Collections;
	using System.Reflection;
	using System.Windows.Forms;
	using Reflector.ComponentModel;
	using System.Security;

	public class TypeInformation
	{
		private TypeInformation()
		{
		}

		/// <summary>
		/// Each Get* wrapper below turns any exception into a report plus an empty array, so
		/// callers can loop over the result without their own try block.
		/// </summary>
		internal static ConstructorInfo[] SafeGetConstructors(Type type, BindingFlags bindingAttr)
		{
			ConstructorInfo[] constructors = new ConstructorInfo[0];
			try
			{
				constructors = type.GetConstructors(bindingAttr);
			}
			catch (Exception exception)
			{
				ErrorReporter.ReportException(exception);
			}
			return constructors;
		}
		internal static MethodInfo[] SafeGetMethods(Type type, BindingFlags bindingAttr)
		{
			MethodInfo[] methods = new MethodInfo[0];
			try
			{
				methods = type.GetMethods(bindingAttr);
			}
			catch (Exception exception)
			{
				ErrorReporter.ReportException(exception);
			}
			return methods;
		}
		internal static PropertyInfo[] SafeGetProperties(Type type, BindingFlags bindingAttr)
		{
			PropertyInfo[] properties = new PropertyInfo[0];
			try
			{
				properties = type.GetProperties(bindingAttr);
			}
			catch (Exception exception)
			{
				ErrorReporter.ReportException(exception);
			}
			return properties;
		}
		internal static EventInfo[] SafeGetEvents(Type type, BindingFlags bindingAttr)
		{
			EventInfo[] events = new EventInfo[0];
			try
			{
				events = type.GetEvents(bindingAttr);
			}
			catch (Exception exception)
			{
				ErrorReporter.ReportException(exception);
			}
			return events;
		}
		internal static FieldInfo[] SafeGetFields(Type type, BindingFlags bindingAttr)
		{
			FieldInfo[] fields = new FieldInfo[0];
			try
			{
				fields = type.GetFields(bindingAttr);
			}
			catch (Exception exception)
			{
				ErrorReporter.ReportException(exception);
			}
			return fields;
		}
		internal static MemberInfo[] SafeGetMembers(Type type, BindingFlags bindingAttr)
		{
			MemberInfo[] members = new MemberInfo[0];
			try
			{
				members = type.GetMembers(bindingAttr);
			}
			catch (Exception exception)
			{
				ErrorReporter.ReportException(exception);
			}
			return members;
		}
		/// <summary>
		/// Returns only the interfaces the type adds itself: all its interfaces minus those its
		/// base class implements and minus those inherited by another of its interfaces. For class
		/// C : B, IList with B : IDisposable, IDisposable goes via the base and ICollection and
		/// IEnumerable go via IList, leaving IList. A null type gives an empty array.
		/// </summary>
		public static Type[] GetInterfaces(Type type)
		{
			Type[] types = new Type[0];
			if (type != null)
			{
				ArrayList set = new ArrayList(type.GetInterfaces());
				if (type.BaseType != null)
				{
					// An interface implemented by the base class is dropped even when this type
					// lists it again.
					foreach (Type t in type.BaseType.GetInterfaces())
					{
						if (set.Contains(t))
							set.Remove(t);
					}
				}
				foreach (Type ti in type.GetInterfaces())
				{
					foreach (Type tii in ti.GetInterfaces())
					{
						if (set.Contains(tii))
							set.Remove(tii);
					}
				}
				types = new Type[set.Count];
				set.CopyTo(types);
			}
			return types;
		}
		/// <summary>
		/// Base class first, then the interfaces. System.Object and interfaces have no base class,
		/// so only interfaces are returned for them.
		/// </summary>
		internal static Type[] GetBaseAndInterfaces(Type type)
		{
			ArrayList types = new ArrayList();
			if (type.BaseType != null) types.Add(type.BaseType);
			types.AddRange(TypeInformation.GetInterfaces(type));
			Type[] output = new Type[types.Count];
			types.CopyTo(output);
			return output;
		}
		/// <summary>
		/// The types that did load, when loading some of them failed; the others are left out.
		/// </summary>
		internal static Type[] GetLoadedTypes(ReflectionTypeLoadException exception)
		{
			return Array.FindAll(exception.Types, delegate(Type type) { return type != null; });
		}
		/// <summary>
		/// For a nested type this is the enclosing type's full name, which keeps '+' between deeper
		/// nesting levels; otherwise it is the namespace, or empty for the global namespace.
		/// </summary>
		internal static string GetContainerName(Type type)
		{
			if (type.DeclaringType != null) return type.DeclaringType.FullName;
			if (type.Namespace == null) return String.Empty;
			return type.Namespace;
		}
		internal static string GetFullName(Type type)
		{
			if (type != null) return type.FullName; 
			return String.Empty;
		}
		internal static string GetSimpleName(Type type)
		{	
			return type.Name;
		}
		internal static string GetAssemblyQualifiedName(Type type)
		{	
			if (type != null) return type.AssemblyQualifiedName;
			return String.Empty;
		}

		/// <summary>
		/// Types also count as the same when name, full name and assembly full name all match,
		/// which covers separate Type objects standing for one type.
		/// </summary>
		internal static bool AreSameType(Type lhs, Type rhs)
		{
			if (lhs == rhs) return true;
			if (lhs == null || rhs == null) return false;
			if (lhs.Name != rhs.Name) return false;
			if (lhs.FullName != rhs.FullName) return false;
			if (lhs.Module.Assembly.FullName != rhs.Assembly.FullName) return false;
			return true;
		}
		/// <summary>
		/// Looks the name up with Type.GetType, case-sensitively, and throws
		/// InvalidOperationException rather than returning null when it is not found.
		/// </summary>
		internal static Type ResolveType(string assemblyReference, Assembly assembly)
		{
			Type type = System.Type.GetType(assemblyReference, false, false);
			if (type == null)
			{
				throw new InvalidOperationException();
			}
			return type;
		}
	}
}
