/*
 * Lists references to the member selected in the browser in a tool window, with a
 * MemberReferenceFilter over the loaded assemblies as the viewer's data source. Choosing an entry
 * selects that member in the browser and closes the window.
 */
using System.Reflection;
using Reflector;
using Reflector.ComponentModel;
using Reflector.Search;
using Reflector.Browser;
using Reflector.Reflection;
using Reflector.UserInterface;

internal class MemberReferencesCommand : Command
{
	MemberListViewer memberListViewer = null;
	
	public override void Execute()
	{
		// The viewer is created once, so its Navigate handler and status bar are attached a single
		// time and later runs only replace its data source.
		if (this.memberListViewer == null)
		{
			this.memberListViewer = new MemberListViewer();
			this.memberListViewer.Navigate += new Reflector.UserInterface.MemberEventHandler(this.OnNavigating);
			this.memberListViewer.StatusBar = (IStatusBar) this.Site.GetService(typeof(IStatusBar));
		}
		
		IBrowser viewManager = (IBrowser) this.Site.GetService(typeof(IBrowser));
		IAssemblyLoader assemblyLocator = (IAssemblyLoader) this.Site.GetService(typeof(IAssemblyLoader));

		MemberReferenceFilter filter = new MemberReferenceFilter();
		filter.AssemblyProvider = new SynchronizedAssemblyProvider(assemblyLocator, this.memberListViewer);
		filter.Visibility = (IVisibility) this.Site.GetService(typeof(IVisibility));
		// The cast relies on IsEnabled having found a MemberInfo on the active node.
		filter.MemberInfo = (MemberInfo) viewManager.ActiveNode.Value;
	
		this.memberListViewer.DataSource = filter;

		IToolWindow toolWindow = (IToolWindow) this.Site.GetService(typeof(IToolWindow));
		toolWindow.Open(this.memberListViewer, "Member References");
	
		this.memberListViewer.Focus();
	}

	public override bool IsEnabled
	{
		get
		{
			// Without a site there are no services to ask, so the command reports itself disabled.
			if (this.Site != null)
			{
				IBrowser viewManager = (IBrowser) this.Site.GetService(typeof(IBrowser));
				IBrowserNode node = viewManager.ActiveNode;

				if (node == null || node.Value == null)
				{
					return false;
				}

		        return (node.Value is MemberInfo);
			}

			return false;
		}
	}

	private void OnNavigating(object sender, Reflector.UserInterface.MemberEventArgs e)
	{
		IBrowser viewManager = (IBrowser) this.Site.GetService(typeof(IBrowser));
		viewManager.GoToMember(e.Member);

		IToolWindow toolWindow = (IToolWindow) this.Site.GetService(typeof(IToolWindow));
		toolWindow.Close();
	}
}
