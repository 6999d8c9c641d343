using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Reflector.Browser;
using Reflector.ComponentModel;
using Reflector.Library;
using Reflector.Reflection;
using Reflector.Search;
using Reflector.UserInterface;
using Xunit;

public class ApplicationHostTests
{
	private static readonly MethodInfo guarded = typeof(MethodFixtures.Methods).GetMethod("Guarded");

	/// <summary>
	/// Opens the test assembly as File > Open does with the chosen file, and goes to Guarded.
	/// </summary>
	private static void OpenAndGoToGuarded(ProgramFixture program)
	{
		IAssembly assembly = program.Get<IAssemblyLoader>().LoadAssemblyFile(typeof(ApplicationHostTests).Assembly.Location);
		program.Get<IAssemblyManager>().OpenAssembly(assembly);
		program.Get<IBrowser>().GoToMember(guarded);
	}

	/// <summary>
	/// The text a formatter gives its view: the HTML without tags, a line per line break.
	/// </summary>
	private static string Text(HtmlFormatter formatter)
	{
		return WebUtility.HtmlDecode(Regex.Replace(formatter.ToHtml().Replace("<br/>", "\n"), "<[^>]*>", string.Empty));
	}

	private static T Find<T>(Control control) where T : Control
	{
		foreach (Control child in control.Controls)
		{
			T found = (child as T) ?? Find<T>(child);
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}

	/// <summary>
	/// Runs the message loop until the background search has shown what is expected.
	/// </summary>
	private static void Pump(Func<bool> done)
	{
		for (int i = 0; (i < 500) && !done(); i++)
		{
			Application.DoEvents();
			Thread.Sleep(10);
		}
		Assert.True(done());
	}

	private static List<string> GetDisplayNames(ProgramFixture program)
	{
		List<string> names = new List<string>();
		foreach (IAssembly assembly in program.Get<IAssemblyManager>().Assemblies)
		{
			names.Add(assembly.DisplayName);
		}
		return names;
	}

	[Fact]
	public void AssemblyListIsWrittenOnCloseAndReadBack()
	{
		string location = typeof(ApplicationHostTests).Assembly.Location;
		List<string> written;
		using (ProgramFixture program = new ProgramFixture())
		{
			// The first start lists the framework assemblies.
			Assert.Contains("mscorlib", GetDisplayNames(program));
			Assert.Contains("System.Xml", GetDisplayNames(program));

			IAssembly assembly = program.Get<IAssemblyLoader>().LoadAssemblyFile(location);
			program.Get<IAssemblyManager>().OpenAssembly(assembly);
			written = GetDisplayNames(program);
		}
		Assert.Contains(location, File.ReadAllText(ProgramFixture.ConfigurationFile));

		using (ProgramFixture program = new ProgramFixture(false))
		{
			Assert.Equal(written, GetDisplayNames(program));
		}
	}

	[Fact]
	public void OpenedAssemblyIsInTheTreeAndGoToMemberShowsTheDeclaration()
	{
		using (ProgramFixture program = new ProgramFixture())
		{
			OpenAndGoToGuarded(program);
			Assert.Contains("Security.Tests", ((TreeView) program.Get<IBrowser>()).Nodes.Cast<TreeNode>().Select(node => node.Text));
			Assert.Equal(guarded, program.Get<IBrowser>().ActiveNode.Value);
			Assert.StartsWith("public string Guarded(string text);", Text(((MainWindow) program.Window).DocumentView.HtmlFormatter));
		}
	}

	[Fact]
	public void DisassemblerListsTheActiveMethodAndFollowsTheSelection()
	{
		using (ProgramFixture program = new ProgramFixture())
		{
			OpenAndGoToGuarded(program);
			program.Get<ICommandManager>().FindCommand(typeof(DefaultNodeCommand)).Execute();
			HtmlFormatterViewer viewer = Find<CaptionPanel>(program.Window).Controls.OfType<HtmlFormatterViewer>().Single();
			Assert.Equal("Disassembler", viewer.Parent.Text);
			string text = Text(viewer.HtmlFormatter);
			Assert.Contains("\nL_0000: ldarg.1\nL_0001: callvirt System.String.Trim() : String\nL_0006: stloc.0\nL_0007: leave.s L_0022\n", text);
			Assert.Contains("\n.try L_0000 to L_0009 catch System.NullReferenceException handler L_0009 to L_0013\n", text);
			Assert.Contains("\n.try L_0000 to L_0013 finally handler L_0013 to L_0022\n", text);

			program.Get<IBrowser>().GoToMember(typeof(MethodFixtures.Methods).GetMethod("Switch"));
			text = Text(viewer.HtmlFormatter);
			Assert.Contains("L_0001: switch (L_0014, L_0022, L_0030)\n", text);
			Assert.Contains(": ldstr \"zero\"\n", text);
		}
	}

	[Fact]
	public void BookmarkIsAddedListedAndRemoved()
	{
		using (ProgramFixture program = new ProgramFixture())
		{
			OpenAndGoToGuarded(program);
			// Insert and F2 in the tree, as its context menu binds them.
			CommandBarItemCollection items = ((CommandBarContextMenu) ((Control) program.Get<IBrowser>()).ContextMenu).Items;
			Assert.True(items.PerformShortcut(Keys.Insert));
			Assert.True(program.Get<IBookmarkManager>().Bookmarks.Contains("M:MethodFixtures.Methods.Guarded(System.String)"));
			Assert.True(items.PerformShortcut(Keys.F2));

			BookmarkListViewer viewer = Find<BookmarkListViewer>(program.Window);
			ListView list = viewer.Controls.OfType<ListView>().Single();
			Pump(() => list.Items.Count == 1);
			Assert.Equal(guarded, ((MemberListViewItem) list.Items[0]).Member);

			list.Items[0].Selected = true;
			((CommandBarContextMenu) list.ContextMenu).Items.Cast<CommandBarItem>().Single(item => item.Text == "Remove").PerformClick(list, EventArgs.Empty);
			Assert.Empty(program.Get<IBookmarkManager>().Bookmarks);
			Pump(() => list.Items.Count == 0);
		}
	}
}
