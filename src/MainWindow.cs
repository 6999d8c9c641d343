/*
 * Builds the main form: a browser tree above a bottom-docked document viewer in a filling panel,
 * plus a right-side caption panel that acts as a tool window, menu and tool command bars, and a
 * status bar. The form is its own IToolWindow host. Open puts one control into the caption panel
 * and widens the form to fit it, and Close undoes that and clears the status bar. LoadSettings and
 * SaveSettings keep position, size and tool-window width under "ApplicationWindow". SaveSettings
 * closes the tool window first, so the stored width leaves it out.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;
using Reflector;
using Reflector.Configuration;
using Reflector.UserInterface;

internal sealed class MainWindow : Form, IToolWindow
{
	private IConfigurationManager configurationManager;
	CommandBarManager _commandBarManager;
	CommandBar _menuCommandBar;
	CommandBar _toolCommandBar;
	BrowserTree _treeViewer;
	Splitter _splitterVertical;
	HtmlFormatterViewer _documentViewer;
	Splitter _splitterHorizontal;
	Panel _pane;
	CaptionPanel _toolWindowPanel;
	StatusBarProgress _statusBar;

	public MainWindow(IConfigurationManager configurationManager)
	{
		this.configurationManager = configurationManager;
		this.Icon = IconResources.GetApplicationIcon();
		this.Font = new Font("Tahoma", 8.25f);
		// Reads element 0 directly, so the assembly must carry an AssemblyTitleAttribute.
		this.Text = (GetType().Assembly.GetCustomAttributes(typeof(AssemblyTitleAttribute), false)[0] as AssemblyTitleAttribute).Title;
		this.Size = new Size(480, 600);
		this.MinimumSize = new Size(240, 300);

		_treeViewer = new BrowserTree();
		_treeViewer.Dock = DockStyle.Fill;
		_treeViewer.TabIndex = 0;

		_documentViewer = new HtmlFormatterViewer();
		_documentViewer.Dock = DockStyle.Bottom;
		_documentViewer.Font = new Font("Tahoma", 10);
		_documentViewer.Size = new Size(100, 120);

		_splitterVertical = new Splitter();
		_splitterVertical.Dock = DockStyle.Bottom;
		_splitterVertical.BorderStyle = BorderStyle.None;

		_pane = new Panel();
		_pane.Dock = DockStyle.Fill;

		_splitterHorizontal = new Splitter();
		_splitterHorizontal.Dock = DockStyle.Right;
		_splitterHorizontal.BorderStyle = BorderStyle.None;

		_toolWindowPanel = new CaptionPanel();
		_toolWindowPanel.Dock = DockStyle.Right;

		_commandBarManager = new CommandBarManager();
		_menuCommandBar = new CommandBar(CommandBarStyle.Menu);
		_commandBarManager.CommandBars.Add(_menuCommandBar);
		_toolCommandBar = new CommandBar(CommandBarStyle.ToolBar);
		_commandBarManager.CommandBars.Add(_toolCommandBar);
		_statusBar = new StatusBarProgress();

		// WinForms docks controls at the end of the collection first. So the viewer takes the
		// bottom, the splitter sits just above it and can resize it, and the tree fills what is
		// left.
		_pane.Controls.AddRange(new Control[] { _treeViewer, _splitterVertical, _documentViewer });
		// The same order applies here: the tool panel docks right first, its splitter docks beside
		// it, and the pane fills the rest.
		this.Controls.AddRange(new Control[] { _pane, _splitterHorizontal, _toolWindowPanel });
		this.Controls.Add(_commandBarManager);
		this.Controls.Add(_statusBar);
	}

	protected override void OnVisibleChanged(EventArgs e)
	{
		base.OnVisibleChanged(e);
		// Hides the tool window and its splitter on every visibility change, so the form first
		// appears without them until Open is called.
		_toolWindowPanel.Visible = false;
		_splitterHorizontal.Visible = false;
	}

	protected override bool ProcessDialogKey(Keys key)
	{
		// Escape closes the tool window and consumes the key. If the panel is already hidden, the
		// key still resets the status bar.
		if (key == Keys.Escape)
		{
			(this as IToolWindow).Close();
			return true;
		}

		return base.ProcessDialogKey(key);
	}

	public CommandBar MenuBar
	{
		get { return _menuCommandBar; }
	}

	public CommandBar ToolBar
	{
		get { return _toolCommandBar; }
	}

	public BrowserTree Browser
	{
		get { return _treeViewer; }
	}

	public HtmlFormatterViewer DocumentView
	{
		get { return _documentViewer; }
	}

	public IToolWindow ToolWindow
	{
		get { return this; }
	}

	public StatusBarProgress StatusBar
	{
		get { return _statusBar; }
	}

	void IToolWindow.Open(Control control, string text)
	{
		this.SuspendLayout();
		_toolWindowPanel.Text = text;
		_toolWindowPanel.Controls.Clear();
		_toolWindowPanel.Controls.Add(control);

		// Grows the form only when the panel goes from hidden to visible, so repeated Open calls
		// swap content without widening again. For example, a 200-wide panel and a 3-wide splitter
		// take 480 to 683.
		if (!_toolWindowPanel.Visible)
		{
			this.Width += _toolWindowPanel.Width + _splitterHorizontal.Width;
			_toolWindowPanel.Visible = true;
			_splitterHorizontal.Visible = true;
		}

		this.ResumeLayout(true);
		_toolWindowPanel.Invalidate();
		// Pumps pending messages so the new layout paints before the caller goes on.
		Application.DoEvents();
	}

	void IToolWindow.Close()
	{
		this.SuspendLayout();
		_toolWindowPanel.Text = null;

		if (_toolWindowPanel.Visible)
		{
			_toolWindowPanel.Visible = false;
			_splitterHorizontal.Visible = false;

			// Mirrors Open: with the same widths, 683 shrinks back to 480.
			this.Width -= _toolWindowPanel.Width + _splitterHorizontal.Width;
		}

		this.StatusBar.ShowProgressBar = false;
		this.StatusBar.Text = string.Empty;

		_toolWindowPanel.Controls.Clear();
		_toolWindowPanel.Invalidate();
		this.ResumeLayout(true);
		// Returns focus to the tree so keyboard input goes back to browsing.
		_treeViewer.Focus();
		Application.DoEvents();
	}

	public void LoadSettings()
	{
		IConfiguration configuration = configurationManager.Open("ApplicationWindow");
		// With no stored configuration, the constructor's defaults stay. Each setting is applied
		// only when all its keys are present, and int.Parse throws on a malformed value.
		if (configuration != null)
		{
			if (configuration.HasProperty("X") && configuration.HasProperty("Y"))
			{
				// Manual start position is needed for the stored DesktopLocation to take effect.
				this.StartPosition = FormStartPosition.Manual;
				this.DesktopLocation = new Point(int.Parse(configuration.GetProperty("X"), CultureInfo.InvariantCulture), int.Parse(configuration.GetProperty("Y"), CultureInfo.InvariantCulture));
			}

			if (configuration.HasProperty("Width") && configuration.HasProperty("Height"))
			{
				this.Size = new Size(int.Parse(configuration.GetProperty("Width"), CultureInfo.InvariantCulture), int.Parse(configuration.GetProperty("Height"), CultureInfo.InvariantCulture));
			}

			if (configuration.HasProperty("ToolWindow"))
			{
				// Sets the width while the panel is hidden, so the next Open grows the form by
				// this amount.
				_toolWindowPanel.Width = int.Parse(configuration.GetProperty("ToolWindow"), CultureInfo.InvariantCulture);
			}
		}
	}

	public void SaveSettings()
	{
		(this as IToolWindow).Close();
		// Maximized or minimized bounds are not saved; in those states the earlier stored values
		// stay as they were.
		if (this.WindowState == FormWindowState.Normal)
		{
			IConfiguration configuration = configurationManager.Create("ApplicationWindow");
			configuration.SetProperty("X", this.DesktopLocation.X.ToString(CultureInfo.InvariantCulture));
			configuration.SetProperty("Y", this.DesktopLocation.Y.ToString(CultureInfo.InvariantCulture));
			configuration.SetProperty("Width", this.Size.Width.ToString(CultureInfo.InvariantCulture));
			configuration.SetProperty("Height", this.Size.Height.ToString(CultureInfo.InvariantCulture));
			configuration.SetProperty("ToolWindow", _toolWindowPanel.Size.Width.ToString(CultureInfo.InvariantCulture));
		}
	}

	protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
	{
		// The command bar manager gets the message first, so its shortcuts win over the form's
		// normal key handling.
		if (_commandBarManager.PreProcessMessage(ref msg))
			return true;

		return base.ProcessCmdKey(ref msg, keyData);
	}
}
