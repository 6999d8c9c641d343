/*
 * Gives the application's dialogs a shared look: a fixed border, no icon, no minimize or maximize
 * box, no taskbar entry, centred on the parent window.
 */
using System.Drawing;
using System.Windows.Forms;

internal class BaseForm : Form
{
	public BaseForm() : base()
	{
		this.Text = ResourceStrings.GetString("ApplicationName");
		this.Icon = null;
		this.FormBorderStyle = FormBorderStyle.FixedDialog;
		this.Font = new Font("Tahoma", 8.25f);
		
		this.ControlBox = true;
		this.MaximizeBox = this.MinimizeBox = false;
		this.ShowInTaskbar = false;
		this.StartPosition = FormStartPosition.CenterParent;
	}

	/// <summary>
	/// Shows the form modally and returns true only when it closes with DialogResult.OK; every
	/// other result gives false.
	/// </summary>
	public bool Execute()
	{
		return this.ShowDialog() == DialogResult.OK;
	}
}
