/*
 * Opens a tool window that lists bookmarks, reusing one viewer across runs. Each Execute gives
 * that viewer a new bookmark filter built from the site's services. Choosing an entry sends the
 * browser to that member and closes the window. Every service comes from Site, so the command must
 * be sited before IsEnabled or Execute runs.
 */
using System;
using System.Reflection;
using Reflector;
using Reflector.ComponentModel;
using Reflector.Search;
using Reflector.Browser;
using Reflector.Library;
using Reflector.Reflection;
using Reflector.UserInterface;

/// <summary>
/// Lists the bookmarks in the tool window; enabled whenever any node is selected.
/// </summary>
internal class BookmarksCommand : Command
{
	/// <summary>
	/// Created on the first Execute and then kept, so the Navigate handler and status bar are
	/// attached only once.
	/// </summary>
	BookmarkListViewer bookmarkListViewer = null;

	public override bool IsEnabled
	{
		get
		{
			IBrowser viewManager = (IBrowser) this.Site.GetService(typeof(IBrowser));
			return (viewManager.ActiveNode != null);
		}
	}

	public override void Execute()
	{
		if (this.bookmarkListViewer == null)
		{
			this.bookmarkListViewer = new BookmarkListViewer();
			this.bookmarkListViewer.Navigate += new Reflector.UserInterface.MemberEventHandler(this.OnNavigating);
			this.bookmarkListViewer.StatusBar = (IStatusBar) this.Site.GetService(typeof(IStatusBar));
		}

		// These services are looked up again on each Execute, so the data source is rebuilt every
		// time the window opens.
		IAssemblyLoader assemblyLocator = (IAssemblyLoader) this.Site.GetService(typeof(IAssemblyLoader));
		IBookmarkManager bookmarkManager = (IBookmarkManager) this.Site.GetService(typeof(IBookmarkManager));
		IVisibility visibility = (IVisibility) this.Site.GetService(typeof(IVisibility));

		// BookmarkListViewer's Remove command needs a BookmarkSearchFilter as its data source.
		this.bookmarkListViewer.DataSource = new BookmarkSearchFilter(bookmarkManager, new SynchronizedAssemblyProvider(assemblyLocator, this.bookmarkListViewer), visibility);

		IToolWindow toolWindow = (IToolWindow) this.Site.GetService(typeof(IToolWindow));
		toolWindow.Open(this.bookmarkListViewer, "Bookmarks");

		this.bookmarkListViewer.Focus();
	}

	/// <summary>
	/// Navigating to a bookmarked member closes the bookmarks window.
	/// </summary>
	private void OnNavigating(object sender, Reflector.UserInterface.MemberEventArgs e)
	{
		IBrowser viewManager = (IBrowser) this.Site.GetService(typeof(IBrowser));
		// The browser moves to the member before the tool window holding the viewer is closed.
		viewManager.GoToMember(e.Member);

		IToolWindow toolWindow = (IToolWindow) this.Site.GetService(typeof(IToolWindow));
		toolWindow.Close();
	}
}
