/*
 * Lists where the selected type is referenced across the loaded assemblies in a tool window;
 * choosing an entry selects it in the browser and closes the window.
 */
using System;
using System.Reflection;
using Reflector;
using Reflector.ComponentModel;
using Reflector.Search;
using Reflector.Browser;
using Reflector.Reflection;
using Reflector.UserInterface;

internal class TypeReferencesCommand : Command
{
	MemberListViewer memberListViewer = null;

	public override bool IsEnabled
	{
		get
		{
			IBrowser viewManager = (IBrowser) this.Site.GetService(typeof(IBrowser));
			// Enabled only for a node whose value is a Type, which Execute relies on when it casts
			// that value.
			return (viewManager.ActiveNode != null && viewManager.ActiveNode.Value != null && viewManager.ActiveNode.Value is System.Type);
		}
	}

	public override void Execute()
	{
		// Created once; later runs reuse the viewer and its handler and only replace its data
		// source.
		if (this.memberListViewer == null)
		{
			this.memberListViewer = new MemberListViewer();
			this.memberListViewer.Navigate += new Reflector.UserInterface.MemberEventHandler(this.OnNavigating);
			this.memberListViewer.StatusBar = (IStatusBar) this.Site.GetService(typeof(IStatusBar));
		}
		
		IBrowser viewManager = (IBrowser) this.Site.GetService(typeof(IBrowser));
		IAssemblyLoader assemblyLocator = (IAssemblyLoader) this.Site.GetService(typeof(IAssemblyLoader));

		TypeSearchFilter filter = new TypeSearchFilter(new MemberEnumerator(assemblyLocator.GetAssemblies()));
		// The selected type is given as SearchType; the member search command uses the same filter
		// class without one.
		filter.SearchType = (Type) viewManager.ActiveNode.Value;
		filter.AssemblyProvider = new SynchronizedAssemblyProvider(assemblyLocator, this.memberListViewer);
		filter.Visibility = (IVisibility) this.Site.GetService(typeof(IVisibility));

		this.memberListViewer.DataSource = filter;

		IToolWindow toolWindow = (IToolWindow) this.Site.GetService(typeof(IToolWindow));
		toolWindow.Open(this.memberListViewer, "Type References");
		
		this.memberListViewer.Focus();
	}

	private void OnNavigating(object sender, Reflector.UserInterface.MemberEventArgs e)
	{
		// The chosen member is selected first, then the list window is closed.
		IBrowser viewManager = (IBrowser) this.Site.GetService(typeof(IBrowser));
		viewManager.GoToMember(e.Member);

		IToolWindow toolWindow = (IToolWindow) this.Site.GetService(typeof(IToolWindow));
		toolWindow.Close();
	}
}
