/*
 * Language manager: a settable active language with a change event, plus adding by name, removing,
 * and finding by type.
 */
namespace Reflector.ComponentModel
{
	public interface ILanguageManager
	{
		event System.EventHandler ActiveLanguageChanged;

		ILanguage ActiveLanguage { get; set; }
		void AddLanguage(ILanguage language, string name);
		void RemoveLanguage(ILanguage language);
		ILanguage FindLanguage(System.Type type);
	}
}
