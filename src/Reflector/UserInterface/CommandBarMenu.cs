using System;
using System.Windows.Forms;

namespace Reflector.UserInterface
{
	/// <summary>
	/// A title that drops down its items. DropDown is raised on every open, before the items are
	/// shown, so a handler may refill Items.
	/// </summary>
	public class CommandBarMenu : CommandBarItem
	{
		private CommandBarItemCollection items = new CommandBarItemCollection();
		private MenuItem menuItem;

		public event EventHandler DropDown;

		internal CommandBarMenu(string text) : base(null, text, null)
		{
			this.items.Changed += new EventHandler(this.Items_Changed);
		}

		public CommandBarItemCollection Items
		{
			get { return this.items; }
		}

		/// <summary>
		/// Handles the Popup of the native menu that shows this one.
		/// </summary>
		internal void Popup(object sender, EventArgs e)
		{
			if (this.DropDown != null)
			{
				this.DropDown(this, EventArgs.Empty);
			}

			this.items.Fill((Menu) sender);
		}

		/// <summary>
		/// Keeps the entries of the menu bar's copy current, since the menu bar opens only a title
		/// that has entries.
		/// </summary>
		private void Items_Changed(object sender, EventArgs e)
		{
			if (this.menuItem != null)
			{
				this.items.Fill(this.menuItem);
			}
		}

		internal override MenuItem CreateMenuItem()
		{
			this.menuItem = base.CreateMenuItem();
			this.items.Fill(this.menuItem);
			this.menuItem.Popup += new EventHandler(this.Popup);
			return this.menuItem;
		}
	}
}
