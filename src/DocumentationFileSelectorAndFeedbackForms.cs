/*
 * Two dialog forms are built entirely in code, and each exposes its text boxes through string
 * properties that a caller sets before showing the form and reads afterwards.
 * DocumentationFileSelectorForm displays an assembly name that the user cannot edit. It lets the
 * user type a path to an XML documentation file or pick one with a file dialog. FeedbackForm
 * collects an e-mail address, a subject and a message. Neither form acts on the text itself.
 * Buttons carry a DialogResult, so when the form is shown with ShowDialog, clicking OK/Send or
 * Cancel closes it with that result.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Text;

/// <summary>
/// Dialog that asks for an XML documentation file. AssemblyName sets the display text, and FilePath
/// both seeds and returns the path box.
/// </summary>
internal sealed class DocumentationFileSelectorForm : BaseForm
{
    /// <summary>
    /// Kept separately from the text box so the getter returns exactly the value last assigned
    /// through AssemblyName.
    /// </summary>
    private string assemblyName = null;

    private TextBox assemblyNameText = new TextBox();
    private TextBox documentationFileText = new TextBox();

	public DocumentationFileSelectorForm()
	{
        this.Text = "Documentation File Selector";
        this.ClientSize = new Size(408, 148);

		Label documentationFileLabel = new Label();
        documentationFileLabel.Text = "The XML documentation file for this assembly can not be found:";
		documentationFileLabel.FlatStyle = FlatStyle.System;
        documentationFileLabel.Location = new Point(12, 12);
        documentationFileLabel.Size = new Size(384, 16);
		this.Controls.Add(documentationFileLabel);

        // The bold font is derived from the form's current font, so it keeps the same family and
        // size.
        this.assemblyNameText.Font = new Font(this.Font, FontStyle.Bold);
        this.assemblyNameText.BorderStyle = BorderStyle.None;
        // A borderless, read-only, multiline text box looks like a label but still lets the user
        // select and copy a long name, which wraps across its 32-pixel height.
        this.assemblyNameText.ReadOnly = this.assemblyNameText.Multiline = true;
		// The name box is skipped by Tab, so focus starts in the path box, which has the lowest
		// TabIndex of the editable controls.
		this.assemblyNameText.TabStop = false;
        this.assemblyNameText.Location = new Point(12, 28);
        this.assemblyNameText.Size = new Size(384, 32);
		this.Controls.Add(this.assemblyNameText);

		Label documentationFileSelectorlabel = new Label();
        documentationFileSelectorlabel.Text = "Please select the XML documentation file manually:";
		documentationFileSelectorlabel.FlatStyle = FlatStyle.System;
        documentationFileSelectorlabel.Location = new Point(12, 64);
        documentationFileSelectorlabel.Size = new Size(384, 16);
		this.Controls.Add(documentationFileSelectorlabel);

		this.documentationFileText.Location = new Point(12, 80);
		this.documentationFileText.Size = new Size(339, 21);
		this.documentationFileText.TabIndex = 1;
		this.Controls.Add(this.documentationFileText);

		Button documentationFileBrowseButton = new Button();
		documentationFileBrowseButton.FlatStyle = FlatStyle.System;
		documentationFileBrowseButton.Text = "&...";
		documentationFileBrowseButton.Location = new Point(356, 80);
		// Height is read after the path box's Size is set, so the browse button lines up with the
		// box.
		documentationFileBrowseButton.Size = new Size(40, this.documentationFileText.Height);
		documentationFileBrowseButton.TabIndex = 2;
		documentationFileBrowseButton.Click += new EventHandler(this.OnBrowseButtonClicked);
		this.Controls.Add(documentationFileBrowseButton);

        Button okButton = new Button();
        okButton.FlatStyle = FlatStyle.System;
        okButton.Location = new Point(241, 112);
        okButton.Text = "OK";
        okButton.TabIndex = 3;
        okButton.DialogResult = DialogResult.OK;
        this.Controls.Add(okButton);
        // Pressing Enter anywhere on the form triggers OK, which closes the dialog with
        // DialogResult.OK.
        this.AcceptButton = okButton;

		Button cancelButton = new Button();
		cancelButton.FlatStyle = FlatStyle.System;
		cancelButton.Location = new Point(321, 112);
		cancelButton.Text = "Cancel";
		cancelButton.TabIndex = 4;
		cancelButton.DialogResult = DialogResult.Cancel;
		// Pressing Escape triggers Cancel.
		this.CancelButton = cancelButton;
		this.Controls.Add(cancelButton);
    }

    /// <summary>
    /// The name of the assembly whose documentation could not be found; it is shown only for
    /// reference and is separate from FilePath, which holds what the user entered.
    /// </summary>
    public string AssemblyName
    {
        get { return this.assemblyName; }
        set 
        { 
            this.assemblyName = value;
            this.assemblyNameText.Text = value;
        }
    }

    /// <summary>
    /// Reads the text box directly, so the value is whatever the user typed or browsed to, with no
    /// check that the file exists.
    /// </summary>
    public string FilePath
    {
        get { return this.documentationFileText.Text; }
        set { this.documentationFileText.Text = value; }
    }

	/// <summary>
	/// Opens a file dialog starting in the folder of the currently typed path. The path box is
	/// replaced only if the user confirms a file.
	/// </summary>
	private void OnBrowseButtonClicked(object sender, EventArgs e)
	{
		OpenFileDialog dialog = new OpenFileDialog();
        try
        {
            // GetDirectoryName throws ArgumentException for text that is not a valid path. The
            // exception is ignored, so the dialog falls back to its default folder.
            dialog.InitialDirectory = Path.GetDirectoryName(this.documentationFileText.Text);
        }
        catch (ArgumentException)
        {
        }
		dialog.Title = "Open";
		// The file-type filter comes from the resource strings rather than a literal.
		dialog.Filter = ResourceStrings.GetString("DocumentationFilter");
		if (dialog.ShowDialog() == DialogResult.OK)
		{
			this.documentationFileText.Text = dialog.FileName;
		}
		// The dialog is disposed after each use; a new one is created on every click.
		dialog.Dispose();
	}
}

/// <summary>
/// Dialog that gathers feedback fields. Send only closes the form with DialogResult.OK, and the
/// caller reads Email, Subject and Message.
/// </summary>
internal sealed class FeedbackForm : BaseForm
{
    private TextBox email = new TextBox();
    private TextBox subject = new TextBox();
    private TextBox message = new TextBox();

    public FeedbackForm()
    {
        this.ClientSize = new Size(445, 351);
        this.Text = "Your Feedback";

        Label emailLabel = new Label();
        emailLabel.FlatStyle = FlatStyle.System;
        emailLabel.Text = "E-Mail:";
        emailLabel.Location = new Point(15, 19);
        emailLabel.Size = new Size(50, 16);
        this.Controls.Add(emailLabel);

        Label subjectLabel = new Label();
        subjectLabel.FlatStyle = FlatStyle.System;
        subjectLabel.Text = "Subject:";
        subjectLabel.Location = new Point(15, 51);
        subjectLabel.Size = new Size(50, 16);
        this.Controls.Add(subjectLabel);

        Label messageLabel = new Label();
        messageLabel.FlatStyle = FlatStyle.System;
        messageLabel.Text = "Message:";
        messageLabel.Location = new Point(15, 83);
        messageLabel.Size = new Size(50, 16);
        this.Controls.Add(messageLabel);

        this.email.Location = new Point(70, 16);
        this.email.Size = new Size(360, 16);
        this.Controls.Add(this.email);

        this.subject.Location = new Point(70, 48);
        this.subject.Size = new Size(360, 16);
        this.Controls.Add(this.subject);

        // AcceptsReturn lets Enter insert a new line in the message. Without it, Enter would
        // trigger the Send button set as AcceptButton.
        this.message.Multiline = true;
        this.message.WordWrap = false;
        this.message.ScrollBars = ScrollBars.Both;
        this.message.AcceptsReturn = true;
        this.message.Location = new Point(70, 80);
        this.message.Size = new Size(360, 216);
        this.Controls.Add(this.message);

        Button sendButton = new Button();
        sendButton.FlatStyle = FlatStyle.System;
        sendButton.Location = new Point(275, 312);
        sendButton.Size = new Size(75, 23);
        sendButton.Text = "Send";
        sendButton.DialogResult = DialogResult.OK;
        AcceptButton = sendButton;
        this.Controls.Add(sendButton);

        Button cancelButton = new Button();
        cancelButton.FlatStyle = FlatStyle.System;
        cancelButton.Location = new Point(355, 312);
        cancelButton.Size = new Size(75, 23);
        cancelButton.Text = "Cancel";
        cancelButton.DialogResult = DialogResult.Cancel;
        CancelButton = cancelButton;
        this.Controls.Add(cancelButton);					
    }

    /// <summary>
    /// These properties pass straight through to the text boxes, with no trimming or validation.
    /// </summary>
    public string Email
    {
        get { return this.email.Text; }
        set { this.email.Text = value; }
    }

    public string Subject
    {
        get { return this.subject.Text; }
        set { this.subject.Text = value; }
    }

	public string Message
	{
        get { return this.message.Text; }
        set { this.message.Text = value; }
	}
}
