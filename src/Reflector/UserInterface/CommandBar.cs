/*
 * Wraps either a WinForms MainMenu or a ToolBar, chosen once by the constructor's style, and keeps
 * it in step with one CommandBarItemCollection. Each change to that collection rebuilds the
 * control: the menu through Fill, the toolbar button by button, with each button's Tag holding its
 * item. After a rebuild, per-item Changed events refresh single buttons, and a click either runs
 * the item in Tag or opens a menu's drop-down.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Reflector.UserInterface
{
	/// <summary>
	/// A menu bar (the form's main menu) or a toolbar of image buttons, with the text as tool tip
	/// and menus as drop-down buttons. Both follow their Items as they change.
	/// </summary>
	public class CommandBar
	{
		private CommandBarItemCollection items = new CommandBarItemCollection();
		/// <summary>
		/// Exactly one of mainMenu and toolBar is set, by the constructor's style; Items_Changed
		/// relies on this and uses the toolbar whenever mainMenu is null.
		/// </summary>
		private MainMenu mainMenu;
		private ToolBar toolBar;

		public CommandBar(CommandBarStyle style)
		{
			if (style == CommandBarStyle.Menu)
			{
				this.mainMenu = new MainMenu();
			}
			else
			{
				this.toolBar = new ToolBar();
				this.toolBar.Appearance = ToolBarAppearance.Flat;
				this.toolBar.Divider = false;
				this.toolBar.ShowToolTips = true;
				// The list starts empty; UpdateButton appends an image the first time a button
				// shows one.
				this.toolBar.ImageList = new ImageList();
				this.toolBar.ImageList.ColorDepth = ColorDepth.Depth32Bit;
				this.toolBar.ButtonClick += new ToolBarButtonClickEventHandler(this.ToolBar_ButtonClick);
			}

			// Any change to Items rebuilds the whole menu or toolbar from scratch.
			this.items.Changed += new EventHandler(this.Items_Changed);
		}

		public CommandBarItemCollection Items
		{
			get { return this.items; }
		}

		internal MainMenu MainMenu
		{
			get { return this.mainMenu; }
		}

		internal ToolBar ToolBar
		{
			get { return this.toolBar; }
		}

		private void Items_Changed(object sender, EventArgs e)
		{
			if (this.mainMenu != null)
			{
				this.items.Fill(this.mainMenu);
				return;
			}

			// Each button copies a possibly shared item and follows it through Item_Changed until
			// the next rebuild.
			foreach (ToolBarButton button in this.toolBar.Buttons)
			{
				((CommandBarItem) button.Tag).Changed -= new EventHandler(this.Item_Changed);
			}

			// Buttons and images are cleared together, so the new buttons' image indexes start
			// again from 0.
			this.toolBar.Buttons.Clear();
			this.toolBar.ImageList.Images.Clear();
			foreach (CommandBarItem item in this.items)
			{
				ToolBarButton button = new ToolBarButton();
				button.Tag = item;
				if (item is CommandBarSeparator)
				{
					button.Style = ToolBarButtonStyle.Separator;
				}
				else if (item is CommandBarMenu)
				{
					button.Style = ToolBarButtonStyle.DropDownButton;
					// The drop-down starts empty; the menu's Popup handler fills it from the
					// current Items each time it opens.
					ContextMenu dropDownMenu = new ContextMenu();
					dropDownMenu.Popup += new EventHandler(((CommandBarMenu) item).Popup);
					button.DropDownMenu = dropDownMenu;
				}

				// This subscription is removed by the loop at the top of the next rebuild.
				item.Changed += new EventHandler(this.Item_Changed);
				this.UpdateButton(button);
				this.toolBar.Buttons.Add(button);
			}
		}

		private void Item_Changed(object sender, EventArgs e)
		{
			foreach (ToolBarButton button in this.toolBar.Buttons)
			{
				// Compares by reference; the same item may sit on several buttons, and each of
				// them is refreshed.
				if (button.Tag == sender)
				{
					this.UpdateButton(button);
				}
			}
		}

		private void UpdateButton(ToolBarButton button)
		{
			CommandBarItem item = (CommandBarItem) button.Tag;
			if (button.Style != ToolBarButtonStyle.Separator)
			{
				// Ampersands mark menu access keys, so buttons drop them, e.g. "&Open" becomes
				// "Open".
				string text = item.Text.Replace("&", string.Empty);
				button.ToolTipText = text;
				button.Enabled = item.IsEnabled;
				// A button with an image shows no text; the text remains as its tool tip.
				button.Text = item.Image == null ? text : string.Empty;
				// A negative ImageIndex means no image yet; the new index is the count before the
				// add, e.g. with 2 images already stored the button gets index 2.
				if (item.Image != null && button.ImageIndex < 0)
				{
					button.ImageIndex = this.toolBar.ImageList.Images.Count;
					this.toolBar.ImageList.Images.Add(item.Image);
				}
			}
		}

		/// <summary>
		/// A menu's button opens its menu from either part, not from its arrow only.
		/// </summary>
		private void ToolBar_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
		{
			// The menu opens under the button's left edge, in toolbar coordinates.
			if (e.Button.Style == ToolBarButtonStyle.DropDownButton)
			{
				((ContextMenu) e.Button.DropDownMenu).Show(this.toolBar, new Point(e.Button.Rectangle.Left, e.Button.Rectangle.Bottom));
			}
			else
			{
				((CommandBarItem) e.Button.Tag).PerformClick(sender, e);
			}
		}
	}
}
