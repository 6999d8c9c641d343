/*
 * Browser node wrapping a value; it can be activated, formats itself through a formatter and
 * language, and supplies context-menu items.
 */
using UserInterface = Reflector.UserInterface;

namespace Reflector.Browser
{
	public interface IBrowserNode
	{
		object Value { get; }

		void Activate();
		void Format(Library.IFormatter formatter, ComponentModel.ILanguage language);
		UserInterface.CommandBarItem[] GetContextMenu();
	}
}
