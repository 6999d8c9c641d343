/*
 * Shows the documentation of the member selected in the browser in a tool window and keeps it
 * current as the selection changes. Setting Site records it as the active site and moves the
 * ActiveNodeChanged subscription from the old site's browser to the new one. Execute opens the
 * window with a placeholder, then asks the documentation manager for the member's text; links
 * clicked in that text are resolved against the loaded assemblies and selected in the browser.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;
using Reflector;
using Reflector.ComponentModel;
using Reflector.Browser;
using Reflector.Library;
using Reflector.Search;
using Reflector.Reflection;
using Reflector.UserInterface;

internal class DocumentationCommand : Command
{
	DocumentationControl documentationControl = null;
	ISite activeSite = null;

	public override ISite Site
	{
		get { return base.Site; }
		set
		{
			base.Site = value;
			// Must follow base.Site so the handler moves with each site change; when the container
			// removes the command it assigns null, which detaches the handler.
			this.SetSite(value);
		}
	}

	public override bool IsEnabled
	{
		get { return this.HasMemberInfo(); }
	}

	public override void Execute()
	{
		this.ShowDocumentation();
		this.UpdateDocumentation();
	}

	ISite ActiveSite
	{
		get { return this.activeSite; }
	}

	private void SetSite(ISite value)
	{
		// Detaching from the old browser first keeps a re-sited command from receiving each node
		// change twice.
		if (this.activeSite != null)
		{
			IBrowser browser = (IBrowser) this.ActiveSite.GetService(typeof(IBrowser));
			browser.ActiveNodeChanged -= new EventHandler(this.OnBrowserNodeChanged);
		}

		this.activeSite = value;

		if (this.activeSite != null)
		{
			IBrowser browser = (IBrowser) this.ActiveSite.GetService(typeof(IBrowser));
			browser.ActiveNodeChanged += new EventHandler(this.OnBrowserNodeChanged);
		}
	}

	private void ShowDocumentation()
	{
		// Created once and reused, so Navigating gets a single handler however often the command
		// runs.
		if (this.documentationControl == null)
		{
			this.documentationControl = new Reflector.UserInterface.DocumentationControl();
			this.documentationControl.Navigating += new Reflector.UserInterface.MemberKeyEventHandler(this.OnNavigation);
		}

		IToolWindow toolWindow = (IToolWindow) this.ActiveSite.GetService(typeof(IToolWindow));
		toolWindow.Open(this.documentationControl, "Documentation");
		// This placeholder stays visible until UpdateDocumentation replaces it.
		this.documentationControl.Documentation = "<member><summary>Searching...</summary></member>";
	}

	private void HideDocumentation()
	{
		IToolWindow toolWindow = (IToolWindow) this.ActiveSite.GetService(typeof(IToolWindow));
		toolWindow.Close();
	}

	private bool HasMemberInfo()
	{
		IBrowser viewManager = (IBrowser) this.ActiveSite.GetService(typeof(IBrowser));
		IBrowserNode node = viewManager.ActiveNode;

		return (node != null && node.Value != null &&  node.Value is MemberInfo);
	}

	private void UpdateDocumentation()
	{
		Cursor cursor = Cursor.Current;
		Cursor.Current = Cursors.WaitCursor;
		
		IStatusBar statusBar = (IStatusBar) this.ActiveSite.GetService(typeof(IStatusBar));
		statusBar.Text = "Searching...";

		IBrowser viewManager = (IBrowser) this.ActiveSite.GetService(typeof(IBrowser));
		// Relies on IsEnabled having confirmed the active node holds a MemberInfo; any other value
		// makes the cast throw.
		MemberInfo memberInfo = (MemberInfo) viewManager.ActiveNode.Value;

		IDocumentationManager documentationManager = (IDocumentationManager) this.ActiveSite.GetService(typeof(IDocumentationManager));
		
		try
		{
			this.documentationControl.Documentation = documentationManager.GetDocumentation(memberInfo);
		}
		catch (Exception e)
		{
			// A lookup failure is shown in the documentation pane as a summary element rather than
			// propagated; its message is escaped, as it may quote a path holding markup characters.
			this.documentationControl.Documentation = "<member><summary>" + System.Net.WebUtility.HtmlEncode(e.Message) + "</summary></member>";
		}

		// Status text and cursor are restored both after success and after a caught lookup
		// failure.
		statusBar.Text = string.Empty;
		Cursor.Current = cursor;
	}

	private void OnNavigation(object sender, MemberKeyEventArgs e)
	{
		IBrowser viewManager = (IBrowser) this.ActiveSite.GetService(typeof(IBrowser));
		IAssemblyLoader assemblyLocator = (IAssemblyLoader) this.ActiveSite.GetService(typeof(IAssemblyLoader));

		// A null result means the key matched nothing in the loaded assemblies, and the click is
		// ignored.
		MemberInfo member = MemberKey.GetMemberInfo(e.MemberKey, assemblyLocator.GetAssemblies());
		if (member != null)
		{
			viewManager.GoToMember(member);
		}
	}

	private void OnBrowserNodeChanged(object sender, EventArgs e)
	{
		// Refreshes only while the pane exists, is hosted and visible, and the new node is a
		// member, so a closed pane causes no lookups.
		if (this.documentationControl != null && this.documentationControl.Parent != null &&
			this.documentationControl.Visible && this.HasMemberInfo() == true)
		{
			this.UpdateDocumentation();
		}
	}
}
