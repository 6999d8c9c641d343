/*
 * Formats a property on one line, either as "Name : Type" with an index list only for indexers,
 * e.g. "Item(Int32) : String", or through a language's property declaration.
 */
namespace Reflector.Reflection
{
	using System.Reflection;
	using Reflector.ComponentModel;

	public class PropertyInformation
	{
		private PropertyInformation()
		{
		}

		public static string GetText(PropertyInfo propertyInfo)
		{
			string text = propertyInfo.Name;

			try
			{
				ParameterInfo[] parameters = propertyInfo.GetIndexParameters();
				if (parameters.Length > 0)
				{
					// A security exception while reading index parameters leaves just the name.
					text += MethodInformation.FormatParameterList(parameters, false);
				}
			}
			catch (System.Security.SecurityException)
			{
			}

			return text + " : " + TypeInformation.GetSimpleName(propertyInfo.PropertyType);
		}
		public static string GetText(PropertyInfo propertyInfo, ILanguage language)
		{
			TextFormatter formatter = new TextFormatter();
			formatter.AllowProperties = false;
			language.PropertyDeclaration(formatter, propertyInfo);
			return formatter.ToString();
		}
	}
}
