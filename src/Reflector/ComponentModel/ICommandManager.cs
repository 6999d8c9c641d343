/*
 * Registers commands with a label, an image and a shortcut key, removes them, and finds one by its
 * type.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Reflector.ComponentModel
{
	public interface ICommandManager
	{
		void AddCommand(ICommand command, string text, Image image, Keys shortcut);
		void RemoveCommand(ICommand command);
		ICommand FindCommand(System.Type type);
	}
}
