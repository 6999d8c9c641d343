using System;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;

internal sealed class HelpDialog : BaseForm
{
	private Label _message = new Label();
	
	public HelpDialog()
	{
		this.Text = "About";
		this.ClientSize = new Size(310, 200);

		PictureBox logo = new PictureBox();
		logo.Location = new Point(5, 5);
		logo.SizeMode = PictureBoxSizeMode.AutoSize;
		logo.Image = ImageResources.GetApplicationImage();
		this.Controls.Add(logo);

		Label version = new Label();
		version.FlatStyle = FlatStyle.System;
		// Needs the assembly to carry an AssemblyTitleAttribute, because index 0 of an empty
		// attribute array throws.
		version.Text = ((AssemblyTitleAttribute) this.GetType().Assembly.GetCustomAttributes(typeof(AssemblyTitleAttribute), false)[0]).Title + ", Version " + this.GetType().Assembly.GetName().Version;
		version.Location = new Point(20, 100);
		version.Size = new Size(270, 16);
		this.Controls.Add(version);

		_message.FlatStyle = FlatStyle.System;
		// Needs an AssemblyCopyrightAttribute for the same reason; this text stays shown unless
		// Message is set.
		_message.Text = (((AssemblyCopyrightAttribute)this.GetType().Assembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false)[0]).Copyright);
		_message.Location = new Point(20, 118);
		_message.Size = new Size(270, 32);
		this.Controls.Add(_message);

		WebLinkLabel homepage = new WebLinkLabel();
		homepage.FlatStyle = FlatStyle.System;
		homepage.Location = new Point(20, 150);
		homepage.Size = new Size(200, 16);
		homepage.Text = ResourceStrings.GetString("Homepage");
		this.Controls.Add(homepage);
		
		Button okButton = new Button();
		okButton.FlatStyle = FlatStyle.System;
		okButton.Location = new Point(230, 170);
		okButton.Text = ResourceStrings.GetString("Ok");
		okButton.Size = new Size(75, 23);
		okButton.TabIndex = 0;
		okButton.DialogResult = DialogResult.OK;
		this.Controls.Add(okButton);
		this.AcceptButton = okButton;
		this.CancelButton = okButton;		
	}

	public string Message
	{
		set 
		{
			_message.Text = value;
			// Each set builds a bold font from the current one, so setting the message again keeps
			// it bold.
			_message.Font = new Font(_message.Font, FontStyle.Bold);
		}

		get
		{
			return _message.Text;
		}
	}
}
