using System;
using System.Collections;
using System.Windows.Forms;

namespace Reflector.UserInterface
{
	/// <summary>
	/// Holds the command bars at the top of its form: a menu bar becomes the form's menu, and the
	/// toolbars are stacked inside this control. It also runs the bars' shortcut keys.
	/// </summary>
	public class CommandBarManager : Control
	{
		private ArrayList commandBars = new ArrayList();

		public CommandBarManager()
		{
			this.Dock = DockStyle.Top;
			this.TabStop = false;
		}

		public IList CommandBars
		{
			get { return this.commandBars; }
		}

		protected override void OnParentChanged(EventArgs e)
		{
			base.OnParentChanged(e);
			foreach (CommandBar commandBar in this.commandBars)
			{
				if (commandBar.MainMenu != null && this.Parent is Form)
				{
					((Form) this.Parent).Menu = commandBar.MainMenu;
				}
				else if (commandBar.ToolBar != null)
				{
					commandBar.ToolBar.Dock = DockStyle.Top;
					this.Controls.Add(commandBar.ToolBar);
					this.Controls.SetChildIndex(commandBar.ToolBar, 0);
				}
			}
		}

		/// <summary>
		/// Stays as high as its toolbars together.
		/// </summary>
		protected override void OnLayout(LayoutEventArgs e)
		{
			base.OnLayout(e);
			int height = 0;
			foreach (Control control in this.Controls)
			{
				height += control.Height;
			}

			this.Height = height;
		}

		/// <summary>
		/// Takes key-down messages only, with the modifier keys held, and returns true if a
		/// shortcut ran. It does not pass the message on, since the form calls it from
		/// ProcessCmdKey.
		/// </summary>
		public override bool PreProcessMessage(ref Message msg)
		{
			const int WM_KEYDOWN = 0x0100;
			const int WM_SYSKEYDOWN = 0x0104;
			if (msg.Msg == WM_KEYDOWN || msg.Msg == WM_SYSKEYDOWN)
			{
				Keys keys = (Keys) (int) msg.WParam | Control.ModifierKeys;
				foreach (CommandBar commandBar in this.commandBars)
				{
					if (commandBar.Items.PerformShortcut(keys))
					{
						return true;
					}
				}
			}

			return false;
		}
	}
}
