/*
 * Gives an event's text either as its bare name or as a declaration that a language writes into a
 * plain TextFormatter.
 */
using Reflector.ComponentModel;
using System.Reflection;

namespace Reflector.Reflection
{
	public class EventInformation
	{
		/// <summary>
		/// Cannot instantiate this class.
		/// </summary>
		private EventInformation()
		{
		}

		public static string GetText(EventInfo eventInfo)
		{
			return eventInfo.Name;
		}

		public static string GetText(EventInfo eventInfo, ILanguage language)
		{
			TextFormatter formatter = new TextFormatter();
			// Properties stay off, because TextFormatter throws on WriteProperty when they are
			// allowed.
			formatter.AllowProperties = false;
			language.EventDeclaration(formatter, eventInfo);
			return formatter.ToString();
		}
	}
}
