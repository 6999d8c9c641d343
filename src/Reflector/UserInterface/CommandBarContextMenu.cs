using System;
using System.Windows.Forms;

namespace Reflector.UserInterface
{
	/// <summary>
	/// A context menu whose Items become its entries each time it pops up. While its control has
	/// the focus it also runs their shortcut keys.
	/// </summary>
	public class CommandBarContextMenu : ContextMenu
	{
		private CommandBarItemCollection items = new CommandBarItemCollection();

		public CommandBarItemCollection Items
		{
			get { return this.items; }
		}

		protected override void OnPopup(EventArgs e)
		{
			this.items.Fill(this);
			base.OnPopup(e);
		}

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			return this.items.PerformShortcut(keyData);
		}
	}
}
