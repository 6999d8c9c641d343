/*
 * Produces a field's display text, either as its name with its type or as a declaration that a
 * language writes into a plain TextFormatter.
 */
using Reflector.ComponentModel;
using System.Reflection;

namespace Reflector.Reflection
{
	public class FieldInformation
	{
		/// <summary>
		/// Cannot instantiate this class.
		/// </summary>
		private FieldInformation()
		{
		}

		public static string GetText(FieldInfo fieldInfo)
		{
			// An enumeration constant has its own enum as field type, e.g. Red in enum Color, and
			// shows only as "Red".
			bool isEnumerationConstant = fieldInfo.DeclaringType == fieldInfo.FieldType && fieldInfo.DeclaringType.IsEnum;
			string fieldText = fieldInfo.Name;
			if (!isEnumerationConstant)
			{
				try
				{
					fieldText += " : " + TypeInformation.GetSimpleName(fieldInfo.FieldType);
				}
				catch (System.TypeLoadException e)
				{
					// A field type that fails to load shows its error message in quotes instead of
					// a type name.
					fieldText += " : \"" + e.Message + "\"";
				}
			}
			return fieldText;
		}

		public static string GetText(FieldInfo fieldInfo, ILanguage language)
		{
			TextFormatter formatter = new TextFormatter();
			formatter.AllowProperties = false;
			language.FieldDeclaration(formatter, fieldInfo);
			return formatter.ToString();
		}
	}
}
