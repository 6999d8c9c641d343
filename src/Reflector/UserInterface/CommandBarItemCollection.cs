/*
 * Holds the items of a command bar or menu (buttons, submenus and separators) and raises Changed
 * after an insert or a clear so that its owner can rebuild. Keyboard shortcuts are dispatched by
 * searching these items and, recursively, the items of each submenu. Fill copies the items into a
 * native Windows Forms menu.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace Reflector.UserInterface
{
	public class CommandBarItemCollection : CollectionBase
	{
		internal event EventHandler Changed;

		public void Add(CommandBarItem item)
		{
			// Adding through List rather than InnerList runs the CollectionBase hooks, so
			// OnInsertComplete raises Changed.
			this.List.Add(item);
		}

		public void AddRange(CommandBarItem[] items)
		{
			foreach (CommandBarItem item in items)
			{
				// Each item goes through Add, so a range of n items raises Changed n times.
				this.Add(item);
			}
		}

		public void AddRange(CommandBarItemCollection items)
		{
			foreach (CommandBarItem item in items)
			{
				this.Add(item);
			}
		}

		public CommandBarMenu AddMenu(string text)
		{
			CommandBarMenu menu = new CommandBarMenu(text);
			this.Add(menu);
			return menu;
		}

		public void AddButton(string text, EventHandler click)
		{
			this.Add(new CommandBarButton(text, click));
		}

		public void AddButton(string text, EventHandler click, Keys shortcut)
		{
			this.Add(new CommandBarButton(text, click, shortcut));
		}

		public void AddButton(Image image, string text, EventHandler click)
		{
			this.Add(new CommandBarButton(image, text, click));
		}

		public void AddButton(Image image, string text, EventHandler click, Keys shortcut)
		{
			this.Add(new CommandBarButton(image, text, click, shortcut));
		}

		public void AddSeparator()
		{
			this.Add(new CommandBarSeparator());
		}

		protected override void OnInsertComplete(int index, object value)
		{
			this.OnChanged();
		}

		protected override void OnClearComplete()
		{
			this.OnChanged();
		}

		private void OnChanged()
		{
			if (this.Changed != null)
			{
				this.Changed(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Runs the first enabled button, here or in a menu below, whose shortcut is the key.
		/// Several buttons may share a key while only one of them is enabled.
		/// </summary>
		internal bool PerformShortcut(Keys keys)
		{
			// Items are tried in list order, and each menu is searched depth-first where it
			// stands. A menu listed before a matching button therefore wins if a button inside it
			// matches.
			foreach (CommandBarItem item in this.InnerList)
			{
				CommandBarButton button = item as CommandBarButton;
				if (button != null && button.IsEnabled && button.Shortcut == keys)
				{
					button.PerformClick(this, EventArgs.Empty);
					return true;
				}

				CommandBarMenu menu = item as CommandBarMenu;
				if (menu != null && menu.Items.PerformShortcut(keys))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Replaces the entries of a native menu by fresh copies of these items.
		/// </summary>
		internal void Fill(Menu menu)
		{
			// Clearing first keeps repeated fills to one entry per item.
			menu.MenuItems.Clear();
			foreach (CommandBarItem item in this.InnerList)
			{
				// Each fill creates new menu items, so no item object is shared between fills.
				menu.MenuItems.Add(item.CreateMenuItem());
			}
		}
	}

	internal sealed class CommandBarSeparator : CommandBarItem
	{
		/// <summary>
		/// Windows Forms draws a menu item whose text is a single hyphen as a separator line.
		/// </summary>
		public CommandBarSeparator() : base(null, "-", null)
		{
		}
	}
}
