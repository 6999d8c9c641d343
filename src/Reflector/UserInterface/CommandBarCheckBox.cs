using System.Windows.Forms;

namespace Reflector.UserInterface
{
	/// <summary>
	/// An entry shown with a check mark while IsChecked is true; clicking it does not toggle it.
	/// </summary>
	public class CommandBarCheckBox : CommandBarItem
	{
		private bool isChecked;

		public CommandBarCheckBox(string text) : base(null, text, null)
		{
		}

		public bool IsChecked
		{
			get { return this.isChecked; }
			set { this.isChecked = value; this.OnChanged(); }
		}

		internal override MenuItem CreateMenuItem()
		{
			MenuItem menuItem = base.CreateMenuItem();
			menuItem.Checked = this.isChecked;
			return menuItem;
		}
	}
}
