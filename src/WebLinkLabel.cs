/*
 * A label styled as a hyperlink that passes its own text to Process.Start on a single left click,
 * changes colour on hover, and resizes itself to fit whenever its text is set.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;

#pragma warning disable 1591
class WebLinkLabel : Label
{
	public WebLinkLabel() : base()
	{
		this.Cursor = Cursors.Hand;
		this.Font = new Font(@"Tahoma", 8.25F, FontStyle.Underline);
		this.ForeColor = Color.DarkGreen;
	}

	protected override void OnMouseEnter(EventArgs e)
	{
		this.ForeColor = Color.Green;
		base.OnMouseEnter (e);
	}

	protected override void OnMouseLeave(EventArgs e)
	{
		this.ForeColor = Color.DarkGreen;
		base.OnMouseLeave (e);
	}

	protected override void OnMouseDown(MouseEventArgs e)
	{
		// Checking Clicks == 1 keeps the second press of a double click from starting it again.
		if ((e.Button == MouseButtons.Left) && (e.Clicks == 1))
		{
			Process.Start(this.Text);
		}

		base.OnMouseDown (e);
	}

	public override string Text 
	{
		get { return base.Text; }
		// Resizing in the setter keeps the clickable area matched to the text.
		set { base.Text = value; base.Size = new Size(this.PreferredWidth, this.PreferredHeight); }
	}
}
