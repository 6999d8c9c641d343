/*
 * Shows types from the loaded assemblies, through a TypeFilter using the current visibility
 * setting, in a tool window; choosing one selects it in the browser and closes the window.
 */
using System;
using System.Reflection;
using Reflector;
using Reflector.ComponentModel;
using Reflector.Search;
using Reflector.Browser;
using Reflector.Reflection;
using Reflector.UserInterface;

internal class TypeSearchCommand : Command
{
	MemberListViewer memberListViewer = null;

	public override bool IsEnabled
	{
		get
		{
			// Enabled whenever any node is selected, although the selection does not feed the
			// filter.
			IBrowser viewManager = (IBrowser) this.Site.GetService(typeof(IBrowser));
			return (viewManager.ActiveNode != null);
		}
	}
	
	public override void Execute()
	{
		// Created on first use only, so the Navigate handler and status bar are attached once.
		if (this.memberListViewer == null)
		{
			this.memberListViewer = new MemberListViewer();
			this.memberListViewer.Navigate += new Reflector.UserInterface.MemberEventHandler(this.OnNavigating);
			this.memberListViewer.StatusBar = (IStatusBar) this.Site.GetService(typeof(IStatusBar));
		}

		IAssemblyLoader assemblyLocator = (IAssemblyLoader) this.Site.GetService(typeof(IAssemblyLoader));

		// The filter gets only an assembly provider and visibility here, with no particular type
		// to look for.
		TypeFilter filter = new TypeFilter();
		filter.AssemblyProvider = new SynchronizedAssemblyProvider(assemblyLocator, this.memberListViewer);
		filter.Visibility = (IVisibility) this.Site.GetService(typeof(IVisibility));

		this.memberListViewer.DataSource = filter;

		IToolWindow toolWindow = (IToolWindow) this.Site.GetService(typeof(IToolWindow));
		toolWindow.Open(this.memberListViewer, "Type Search");
		
		this.memberListViewer.Focus();
	}
	
	private void OnNavigating(object sender, Reflector.UserInterface.MemberEventArgs e)
	{
		IBrowser viewManager = (IBrowser) this.Site.GetService(typeof(IBrowser));
		viewManager.GoToMember(e.Member);

		IToolWindow toolWindow = (IToolWindow) this.Site.GetService(typeof(IToolWindow));
		toolWindow.Close();
	}
}
