using System;
using System.Drawing;
using System.Windows.Forms;

namespace Reflector.UserInterface
{
	/// <summary>
	/// Base of every command bar entry. One item may stand in several collections at once (a menu,
	/// the toolbar and a context menu); each of them shows a copy of its own, built afresh when a
	/// menu opens, and a toolbar keeps its copy current through Changed.
	/// </summary>
	public abstract class CommandBarItem
	{
		private string text;
		private Image image;
		private bool isEnabled = true;
		private EventHandler click;

		internal event EventHandler Changed;

		internal CommandBarItem(Image image, string text, EventHandler click)
		{
			this.image = image;
			this.text = text;
			this.click = click;
		}

		public string Text
		{
			get { return this.text; }
			set { this.text = value; this.OnChanged(); }
		}

		public Image Image
		{
			get { return this.image; }
			set { this.image = value; this.OnChanged(); }
		}

		/// <summary>
		/// A disabled item is shown greyed and is skipped by shortcut keys.
		/// </summary>
		public bool IsEnabled
		{
			get { return this.isEnabled; }
			set { this.isEnabled = value; this.OnChanged(); }
		}

		protected virtual void OnClick(EventArgs e)
		{
			if (this.click != null)
			{
				this.click(this, e);
			}
		}

		internal void PerformClick(object sender, EventArgs e)
		{
			this.OnClick(EventArgs.Empty);
		}

		internal void OnChanged()
		{
			if (this.Changed != null)
			{
				this.Changed(this, EventArgs.Empty);
			}
		}

		internal virtual MenuItem CreateMenuItem()
		{
			MenuItem menuItem = new MenuItem(this.text, new EventHandler(this.PerformClick));
			menuItem.Enabled = this.isEnabled;
			return menuItem;
		}
	}
}
