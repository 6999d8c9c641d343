/*
 * Converts between reflection members and text keys. A key is a two-character kind prefix such as
 * "T:" or "M:", then a dotted path of namespace, enclosing types and declaring type, a member name
 * and, for methods and indexed properties, a parenthesised list of parameter full type names. One
 * private constructor fills the five fields from a MemberInfo and another parses them from a key.
 * The public static methods read those fields to build a key, find the member in a set of
 * assemblies, or produce display names. In keys, dots inside member names are written as '#' and
 * '&' in argument lists as '@'.
 */
namespace Reflector.Reflection
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Text;
	using System.Reflection;

	public sealed class MemberKey 
	{	
		/// <summary>
		/// Kind prefix: "T:", "M:", "P:", "E:", "F:" or "N:", or empty when a MemberInfo could not
		/// be classified.
		/// </summary>
		string type = String.Empty;
		string declaringType = String.Empty;
		/// <summary>
		/// Namespace, or for nested types the dotted path through the enclosing types; empty for
		/// the global namespace.
		/// </summary>
		string name = String.Empty;
		string memberName = String.Empty;
		/// <summary>
		/// Includes the parentheses, or is empty.
		/// </summary>
		string arguments = String.Empty;

		MemberKey()
		{
		}

		MemberKey(MemberInfo memberInfo)
		{
			if (memberInfo != null)
			{
				Type declaringType = memberInfo.DeclaringType;
				
				// For a type, the type itself fills the declaring-type slot, so Outer+Inner in
				// namespace Ns gives name "Ns.Outer" and declaringType "Inner".
				if (memberInfo is Type)
				{
					declaringType = (Type)memberInfo;
					this.type = "T:";
				}

				// A null member, or a member with no declaring type, leaves every field empty, so
				// GetMemberKey then returns an empty string.
				if (declaringType != null)
				{
					// Nested types are joined by dots at every depth, as the parser and lookup expect.
					this.name = TypeInformation.GetContainerName(declaringType).Replace('+', '.');
					this.declaringType = declaringType.Name;

					if (this.type != "T:")
					{
						this.memberName = memberInfo.Name;

						// Constructors are MethodBase too, so they get "M:" with member name
						// ".ctor".
						if (memberInfo is MethodBase)
						{
							MethodBase methodBase = (MethodBase)memberInfo;
							this.type = "M:";
							this.arguments = MemberKey.GetArguments(methodBase.GetParameters(), methodBase.CallingConvention == CallingConventions.VarArgs);
						}

						if (memberInfo is PropertyInfo)
						{
							PropertyInfo propertyInfo = (PropertyInfo)memberInfo;
							this.type = "P:";
							// If reading the index parameters raises a security exception, the key
							// is built without an argument list.
							try
							{
								this.arguments = MemberKey.GetArguments(propertyInfo.GetIndexParameters(), false);
							}
							catch (System.Security.SecurityException)
							{
							}
						}

						// A member of any other kind keeps an empty prefix and so yields an empty
						// key.
						if (memberInfo is EventInfo) this.type = "E:";
						if (memberInfo is FieldInfo) this.type = "F:";
					}
				}
			}
		}

		MemberKey(string memberKey)
		{
			// A key without a two-character prefix is read as a type key.
			this.type = "T:";

			if ((memberKey.Length >= 2) && (memberKey[1] == ':'))
			{
				this.type = memberKey.Substring(0, 2);
				memberKey = memberKey.Substring(2);
			}

			// The argument list is cut off first because parameter type names contain dots that
			// would upset the last-dot split below; "M:Ns.Foo.Bar(System.Int32@)" leaves
			// "Ns.Foo.Bar" with arguments "(System.Int32&)".
			int index = memberKey.IndexOf('(');
			if (index != -1)
			{
				this.arguments = memberKey.Substring(index).Replace('@', '&');
				memberKey = memberKey.Substring(0, index);
			}

			this.name = memberKey;
			
			// A namespace key keeps the whole remainder as its name.
			if (this.type != "N:")
			{
				string typeName = memberKey;
				index = memberKey.LastIndexOf('.');
				if (index != -1)
				{
					this.name = memberKey.Substring(0, index);
					typeName = memberKey.Substring(index + 1);
				}
				else
				{
					// A type of the global namespace has no container.
					this.name = String.Empty;
				}

				if (this.type == "T:")
				{
					this.declaringType = typeName;
				}
				else
				{
					// Continuing the example, member "Bar" and then declaring type "Foo" come off
					// the right end, leaving name "Ns"; a stored "#ctor" turns back into ".ctor".
					this.memberName = typeName.Replace('#', '.');
					int typeIndex = this.name.LastIndexOf('.');
					if (typeIndex != -1)
					{
						this.declaringType = this.name.Substring(typeIndex + 1);
						this.name = this.name.Substring(0, typeIndex);
					}
					else
					{
						// "Foo.Bar" is member Bar of type Foo in the global namespace.
						this.declaringType = this.name;
						this.name = String.Empty;
					}
				}
			}
		}

		/// <summary>
		/// Finds a type with this simple name whose namespace equals name or, for a nested type,
		/// whose enclosing type's full name equals name once '+' is read as '.'. The first match in
		/// GetTypes order is returned, or null if there is none. A top-level type in namespace
		/// "Ns.Outer" and a type nested in Ns.Outer with the same simple name both match
		/// "Ns.Outer", so order decides.
		/// </summary>
		private static Type GetTypeByNamespace(string name, string typeName, Assembly assembly)
		{
			Type[] types = new Type[0];

			try
			{
				types = assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException exception)
			{
				types = TypeInformation.GetLoadedTypes(exception);
			}
			catch (Exception exception)
			{
				ErrorReporter.ReportException(exception);
			}

			foreach (Type type in types)
			{
				if (type.Name == typeName)
				{
					if (type.DeclaringType == null)
					{
						string lookupNamespace = type.Namespace == null ? String.Empty : type.Namespace;
						if (lookupNamespace == name)
						{
							return type;
						}
					}
					else
					{
						string declaringTypeName = type.DeclaringType.FullName.Replace("+", ".");
						if (declaringTypeName == name)
						{
							return type;
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Joins parameter full type names with commas inside parentheses, writing "?" for a
		/// missing type. A vararg method adds a trailing comma, so (int) with varargs gives
		/// "(System.Int32,)". With no parameters and no varargs the result is empty, so the key has
		/// no parentheses.
		/// </summary>
		private static string GetArguments(ParameterInfo[] parameters, bool varArgs)
		{
			if (parameters != null && (parameters.Length > 0 || varArgs))
			{
				StringBuilder output = new StringBuilder();
				output.Append("(");
				bool first = true;
				for (int index = 0; index < parameters.Length; index++)
				{
					if (!first) output.Append(",");
					ParameterInfo parameter = parameters[index];
					output.Append(parameter.ParameterType == null ? "?" : parameter.ParameterType.FullName);
					first = false;
				}

				if (varArgs) output.Append(",");
				output.Append(")");
				return output.ToString();
			}

			return String.Empty;
		}
		public static string GetMemberKey(MemberInfo memberInfo)
		{
			MemberKey key = new MemberKey(memberInfo);

			if (key.type == "N:")
			{
				return key.type + key.name;
			}

			// Types in the global namespace get no leading dot.
			string name = (key.name.Length > 0) ? key.name + "." + key.declaringType : key.declaringType;

			switch (key.type)
			{
				case "T:": return key.type + name;
				case "F:":
				// '#' stands for dots inside the member name so that parsing can split at the last
				// dot; a constructor of Ns.Foo becomes "M:Ns.Foo.#ctor".
				case "E:": return key.type + name + "." + key.memberName.Replace('.', '#');
				case "P:":
				// '@' stands for '&' in by-reference parameter types, as in
				// "M:Ns.Foo.Bar(System.Int32@)".
				case "M:": return key.type + name + "." + key.memberName.Replace('.', '#') + key.arguments.Replace('&', '@');
				default: return String.Empty;
			}
		}
		/// <summary>
		/// Returns null when assemblies is null, when the key names a namespace, or when nothing
		/// matches. Only members declared on the type itself are searched, non-public and static
		/// ones included.
		/// </summary>
		public static MemberInfo GetMemberInfo(string memberName, Assembly[] assemblies)
		{
			MemberKey key = new MemberKey(memberName);
			MemberInfo returnValue = null;

			if ((assemblies != null) && (key.type != "N:"))
			{
				// Methods and properties match on name plus the argument text rebuilt by
				// GetArguments, which tells overloads apart; fields and events match on name
				// alone.
				string fullMemberName = key.memberName + key.arguments;

				Type type = null;
				// The loop does not stop at a hit: a match in a later assembly replaces an earlier
				// one, and within one type the last matching member wins.
				foreach (Assembly assembly in assemblies)
				{
					type = MemberKey.GetTypeByNamespace(key.name, key.declaringType, assembly);
					if (type == null) continue;

					switch (key.type)
					{
						case "T:":
						{
							returnValue = type;
							break;
						}
						case "M:":
						{
							ArrayList members = new ArrayList();
							members.AddRange(type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
							members.AddRange(type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
							foreach (MethodBase method in members)
							{
								if (fullMemberName == (method.Name + MemberKey.GetArguments(method.GetParameters(), method.CallingConvention == CallingConventions.VarArgs)))
								{
									returnValue = method;
								}
							}
							break;
						}
						case "E:":
						{
							EventInfo[] events = new EventInfo[0];

							// A failure while listing members is reported and the type is treated
							// as having none; the property and field cases below do the same.
							try
							{
								events = type.GetEvents(BindingFlags.Instance | BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
							}
							catch (Exception exception)
							{
								ErrorReporter.ReportException(exception);
							}

							foreach (EventInfo eventInfo in events)
							{
								if (key.memberName == eventInfo.Name)
								{
									returnValue = eventInfo;
								}
							}
							break;
						}
						case "P:":
						{
							PropertyInfo[] properties = new PropertyInfo[0];
							
							try
							{
								properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
							}
							catch (Exception exception)
							{
								ErrorReporter.ReportException(exception);
							}

							foreach (PropertyInfo propertyInfo in properties)
							{
								if (fullMemberName == (propertyInfo.Name + MemberKey.GetArguments(propertyInfo.GetIndexParameters(), false)))
								{
									returnValue = propertyInfo;
								}
							}
							break;
						}
						case "F:":
						{
							FieldInfo[] fields = new FieldInfo[0];

							try
							{
								fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
							}
							catch (Exception exception)
							{
								ErrorReporter.ReportException(exception);
							}

							foreach (FieldInfo fieldInfo in fields)
							{
								if (key.memberName == fieldInfo.Name)
								{
									returnValue = fieldInfo;
								}
							}
							break;
						}
					}
				}
			}

			return returnValue;
		}
		/// <summary>
		/// Returns the last part of the key: the namespace for "N:", the type name for "T:",
		/// otherwise the member name, e.g. "Bar" for "M:Ns.Foo.Bar(System.Int32)".
		/// </summary>
		public static string GetName(string memberKey)
		{	
			MemberKey key = new MemberKey(memberKey);
			if (key.type.Length == 0) return String.Empty;
			if (key.type == "N:") return key.name;
			if (key.type == "T:") return key.declaringType;
			return key.memberName;
		}
		/// <summary>
		/// Builds a readable name without the prefix. Methods always show parentheses, so
		/// "M:Ns.Foo.Bar" gives "Ns.Foo.Bar()". Properties show an index list only when the key has
		/// one, and parsing has already turned '@' back into '&amp;'.
		/// </summary>
		public static string GetFullName(string memberName)
		{
			MemberKey key = new MemberKey(memberName);
			if (key.type == "N:") return key.name;

			string name = (key.name.Length > 0) ? key.name + "." + key.declaringType : key.declaringType;
			switch (key.type)
			{
				case "T:": return name;
				case "M:": return name + "." + key.memberName + ((key.arguments.Length == 0) ? "()" : key.arguments);
				case "P:": return name + "." + key.memberName + key.arguments;
				case "F:":
				case "E:": return name + "." + key.memberName;
				default: return String.Empty;
			}
		}
	}
}
