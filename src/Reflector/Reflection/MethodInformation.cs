/*
 * Helpers for describing methods: whether a method is a property or event accessor, an
 * access-level rank, and one-line signature text, either as "Name(Types) : ReturnType" or through
 * a language's declaration writer. The two accessor checks share a static one-entry cache holding
 * the property or event list of the declaring type seen last, so a run of queries over one type
 * reflects it once. Passing a non-null array skips the cache.
 */
namespace Reflector.Reflection
{
	using System;
	using System.Reflection;
	using System.IO;
	using Reflector.ComponentModel;

	public class MethodInformation
	{
		/// <summary>
		/// Cache key and value for IsPropertyAccessor, replaced whenever a method from another type
		/// is checked.
		/// </summary>
		static Type m_propertiesType = null;
		static PropertyInfo[] m_properties = null;

		/// <summary>
		/// Same kind of cache for IsEventAccessor, held apart so the two checks do not evict each
		/// other.
		/// </summary>
		static Type m_eventsType = null;
		static EventInfo[] m_events = null;
		
		private MethodInformation()
		{
		}

		internal static bool IsPropertyAccessor(MethodInfo methodInfo, PropertyInfo[] properties)
		{
			try
			{
				if (properties == null)
				{
					if (methodInfo.DeclaringType == null) return false;
					if (methodInfo.DeclaringType != m_propertiesType)
					{
						m_propertiesType = methodInfo.DeclaringType;
						m_properties = new PropertyInfo[0];
						
						try
						{
							// The listing includes inherited and non-public properties. If it
							// fails, the failure is reported and an empty list is cached, so
							// methods of that type then count as non-accessors without reaching
							// the name fallback below.
							m_properties = m_propertiesType.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic);
						}
						catch (Exception exception)
						{
							ErrorReporter.ReportException(exception);
						}
					}
					properties = m_properties;
				}

				foreach (PropertyInfo propertyInfo in properties)
				{
					// Accessors are compared with non-public ones included.
					if (propertyInfo.GetGetMethod(true) == methodInfo) return true;
					if (propertyInfo.GetSetMethod(true) == methodInfo) return true;
				}
			} 
			catch
			{
				// If the lookup itself throws, a special-name method whose name starts with get_
				// or set_ is taken as an accessor.
				if (methodInfo.IsSpecialName)
				{
					if (methodInfo.Name.StartsWith("get_")) return true;
					if (methodInfo.Name.StartsWith("set_")) return true;
				}
			}

			return false;
		}

		internal static bool IsEventAccessor(MethodInfo methodInfo, EventInfo[] events)
		{
			try
			{
				if (events == null)
				{
					if (methodInfo.DeclaringType == null) return false;
					if (methodInfo.DeclaringType != m_eventsType)
					{
						m_eventsType = methodInfo.DeclaringType;
						m_events = new EventInfo[0];

						try
						{
							m_events = m_eventsType.GetEvents(BindingFlags.Instance | BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic);
						}
						catch (Exception exception)
						{
							ErrorReporter.ReportException(exception);
						}
					}
					events = m_events;
				}

				foreach (EventInfo eventInfo in events)
				{
					if (eventInfo.GetAddMethod(true) == methodInfo) return true;
					if (eventInfo.GetRemoveMethod(true) == methodInfo) return true;
					if (eventInfo.GetRaiseMethod(true) == methodInfo) return true;
				}
			} 
			catch (Exception exception)
			{
				// Unlike the property check, this reports the failure before falling back to the
				// add_, remove_ and raise_ name prefixes.
				ErrorReporter.ReportException(exception);
				if (methodInfo.IsSpecialName)
				{
					if (methodInfo.Name.StartsWith("add_")) return true;
					if (methodInfo.Name.StartsWith("remove_")) return true;
					if (methodInfo.Name.StartsWith("raise_")) return true;
				}
			}

			return false;
		}
		/// <summary>
		/// Lower ranks are more accessible: Public 0, Assembly 1, FamORAssem 2, Family 3, Private
		/// 4, FamANDAssem 5. Any other access value, such as zero, throws NotImplementedException.
		/// </summary>
		internal static int GetAccessRank(MethodBase method)
		{
			switch (method.Attributes & MethodAttributes.MemberAccessMask)
			{
				case MethodAttributes.Public: return 0;
				case MethodAttributes.Assembly: return 1;
				case MethodAttributes.FamORAssem: return 2;
				case MethodAttributes.Family: return 3;
				case MethodAttributes.Private: return 4;
				case MethodAttributes.FamANDAssem: return 5;
			}

			throw new NotImplementedException();
		}
		/// <summary>
		/// Uses simple type names separated by ", ", so (int, string) gives "(Int32, String)". A
		/// vararg method gets ", ..." after its last parameter, but with no parameters the result
		/// is "()".
		/// </summary>
		internal static string FormatParameterList(ParameterInfo[] parameters, bool varArgs)
		{
			string text = "(";
			foreach (ParameterInfo parameterInfo in parameters)
			{
				text += (parameterInfo.ParameterType == null) ? "?" : parameterInfo.ParameterType.Name;
				// The last parameter is found by reference comparison with the final array
				// element.
				if (parameterInfo != parameters[parameters.Length - 1]) text += ", ";
				else if (varArgs) text += ", ...";
			}
			text += ")";
			return text;
		}

		public static string GetText(MethodBase methodBase)
		{
			ConstructorInfo constructorInfo = methodBase as ConstructorInfo;

			if (constructorInfo != null)
			{
				string text = constructorInfo.Name;

				try
				{
					ParameterInfo[] parameters = constructorInfo.GetParameters();
					text += MethodInformation.FormatParameterList(parameters, constructorInfo.CallingConvention == CallingConventions.VarArgs);
				}
				catch (FileNotFoundException exception)
				{
					// An unresolvable parameter type puts the exception message in place of the
					// list, without reporting it.
					text += exception.Message;
				}
				catch (Exception exception)
				{
					ErrorReporter.ReportException(exception);
					text += exception.Message;
				}
				return text;
			}
			
			MethodInfo methodInfo = methodBase as MethodInfo;

			if (methodInfo != null)
			{
				string text = methodInfo.Name;

				try
				{
					// With no declaring type, the parameters are not read and "(...)" is shown
					// instead.
					if (methodInfo.DeclaringType == null)
					{
						text += "(...)";
					}
					else
					{
						ParameterInfo[] parameters = methodInfo.GetParameters();
						text += MethodInformation.FormatParameterList(parameters, methodInfo.CallingConvention == CallingConventions.VarArgs);
					}
					// Example result: "Bar(Int32, String) : Boolean". Exceptions other than the
					// two caught below propagate to the caller.
					text += " : " + ((methodInfo.ReturnType == null) ? "?" : TypeInformation.GetSimpleName(methodInfo.ReturnType));
				}
				catch (FileNotFoundException exception)
				{
					text += exception.Message;
				}
				catch (ExecutionEngineException exception)
				{
					ErrorReporter.ReportException(exception);
					text += exception.Message;
				}

				return text;
			}

			return String.Empty;
		}
		/// <summary>
		/// Lets the language write a method or constructor declaration into a TextFormatter with
		/// AllowProperties turned off, and returns the formatter's text.
		/// </summary>
		public static string GetText(MethodBase methodBase, ILanguage language)
		{
			TextFormatter formatter = new TextFormatter();
			formatter.AllowProperties = false;

			MethodInfo methodInfo = methodBase as MethodInfo;
			if (methodInfo != null)
			{
				language.MethodDeclaration(formatter, methodInfo);
			}

			ConstructorInfo constructorInfo = methodBase as ConstructorInfo;
			if (constructorInfo != null)
			{
				language.ConstructorDeclaration(formatter, constructorInfo);
			}

			return formatter.ToString();
		}
	}
}
