/*
 * Tool window that opens around a given control with a caption, and closes.
 */
using System.Windows.Forms;

namespace Reflector
{
	public interface IToolWindow
	{
		void Open(Control control, string text);
		void Close();
	}
}
