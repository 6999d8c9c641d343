using System;
using System.Drawing;
using System.Windows.Forms;

namespace Reflector.UserInterface
{
	/// <summary>
	/// A command: a menu entry or a toolbar button that runs its click handler, also through its
	/// shortcut key.
	/// </summary>
	public class CommandBarButton : CommandBarItem
	{
		private Keys shortcut;

		public CommandBarButton(string text) : this(null, text, null, Keys.None)
		{
		}

		public CommandBarButton(string text, EventHandler click) : this(null, text, click, Keys.None)
		{
		}

		public CommandBarButton(string text, EventHandler click, Keys shortcut) : this(null, text, click, shortcut)
		{
		}

		public CommandBarButton(Image image, string text, EventHandler click) : this(image, text, click, Keys.None)
		{
		}

		public CommandBarButton(Image image, string text, EventHandler click, Keys shortcut) : base(image, text, click)
		{
			this.shortcut = shortcut;
		}

		/// <summary>
		/// Keys rather than the menu Shortcut type, which has neither Enter nor Space.
		/// </summary>
		public Keys Shortcut
		{
			get { return this.shortcut; }
			set { this.shortcut = value; }
		}
	}
}
