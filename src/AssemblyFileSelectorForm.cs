/*
 * Builds a fixed-size dialog by hand. The caller sets AssemblyName before showing it, the user
 * types a path or picks one through an open-file dialog, and the caller reads FilePath after the
 * dialog closes with OK. Two helpers place the labels and buttons at fixed positions. The browse
 * button only fills the path box, and OK and Cancel close the dialog through their DialogResult.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Dialog that names an assembly the loader could not resolve and lets the user type or browse
/// for its file.
/// </summary>
internal sealed class AssemblyFileSelectorForm : BaseForm
{
	private TextBox assemblyNameText = new TextBox();
	private TextBox filePathText = new TextBox();

	public AssemblyFileSelectorForm()
	{
		this.Text = "Assembly File Selector";
		this.ClientSize = new Size(408, 148);

		this.AddLabel("The following assembly can not be found:", 12);

		// Read-only and borderless, so the long name wraps like a label but can still be copied.
		this.assemblyNameText.Font = new Font(this.Font, FontStyle.Bold);
		this.assemblyNameText.BorderStyle = BorderStyle.None;
		// Multiline lets a long name wrap inside the 32-pixel height; the chained assignment sets
		// ReadOnly to the same true.
		this.assemblyNameText.ReadOnly = this.assemblyNameText.Multiline = true;
		// Kept out of the tab order, so focus skips the name and lands in the path box.
		this.assemblyNameText.TabStop = false;
		this.assemblyNameText.Location = new Point(12, 28);
		this.assemblyNameText.Size = new Size(384, 32);
		this.Controls.Add(this.assemblyNameText);

		this.AddLabel("Please select the assembly file manually:", 64);

		this.filePathText.Location = new Point(12, 80);
		this.filePathText.Size = new Size(339, 21);
		this.filePathText.TabIndex = 1;
		this.Controls.Add(this.filePathText);

		// DialogResult.None keeps the dialog open after browsing; the height is copied from the
		// path box so the two line up.
		Button browseButton = this.AddButton("&...", new Point(356, 80), DialogResult.None);
		browseButton.Size = new Size(40, this.filePathText.Height);
		browseButton.Click += new EventHandler(this.BrowseButton_Click);
		this.AcceptButton = this.AddButton("OK", new Point(241, 112), DialogResult.OK);
		this.CancelButton = this.AddButton("Cancel", new Point(321, 112), DialogResult.Cancel);
	}

	public string AssemblyName
	{
		// Write-only, and must be set before the dialog is shown to appear in it.
		set { this.assemblyNameText.Text = value; }
	}

	public string FilePath
	{
		// Returns the text as typed or browsed, unchecked, and possibly empty.
		get { return this.filePathText.Text; }
	}

	private void AddLabel(string text, int top)
	{
		Label label = new Label();
		label.Text = text;
		label.FlatStyle = FlatStyle.System;
		label.Location = new Point(12, top);
		label.Size = new Size(384, 16);
		this.Controls.Add(label);
	}

	private Button AddButton(string text, Point location, DialogResult dialogResult)
	{
		Button button = new Button();
		button.FlatStyle = FlatStyle.System;
		button.Text = text;
		button.Location = location;
		// Tab order follows insertion order. Two labels, the name box and the path box come first,
		// so browse, OK and Cancel get 4, 5 and 6.
		button.TabIndex = this.Controls.Count;
		button.DialogResult = dialogResult;
		this.Controls.Add(button);
		return button;
	}

	private void BrowseButton_Click(object sender, EventArgs e)
	{
		OpenFileDialog dialog = new OpenFileDialog();
		dialog.Filter = ResourceStrings.GetString("AssemblyFilter");
		// On cancel the path box keeps whatever it already held.
		if (dialog.ShowDialog() == DialogResult.OK)
		{
			this.filePathText.Text = dialog.FileName;
		}
	}
}
