/*
 * Starts the program through ProgramFixture and checks from the outside that the assembly list
 * survives a restart and that an opened member appears in the tree and the document view. It also
 * checks that the disassembler output follows the selection and that bookmarks can be added,
 * listed and removed. Checks on the configuration file come after the using block has closed the
 * program.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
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
	/// <summary>
	/// Each test starts on this method; it has a catch and a finally, which the disassembler test
	/// lists.
	/// </summary>
	private static readonly MethodInfo guarded = typeof(MethodFixtures.Methods).GetMethod("Guarded");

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

			Driver.Open(program, location);
			written = GetDisplayNames(program);
		}
		Assert.Contains(location, File.ReadAllText(ProgramFixture.ConfigurationFile));

		using (ProgramFixture program = new ProgramFixture(false))
		{
			// The second start reads back the list the first one wrote, so the names must match in
			// the same order.
			Assert.Equal(written, GetDisplayNames(program));
		}
	}

	[Fact]
	public void OpenedAssemblyIsInTheTreeAndGoToMemberShowsTheDeclaration()
	{
		using (ProgramFixture program = new ProgramFixture(guarded))
		{
			Assert.Contains("Security.Tests", ((TreeView) program.Get<IBrowser>()).Nodes.Cast<TreeNode>().Select(node => node.Text));
			// Given a member, ProgramFixture leaves the browser's active node on it.
			Assert.Equal(guarded, program.Get<IBrowser>().ActiveNode.Value);
			Assert.StartsWith("public string Guarded(string text);", Driver.Text(((MainWindow) program.Window).DocumentView));
		}
	}

	[Fact]
	public void DisassemblerListsTheActiveMethodAndFollowsTheSelection()
	{
		using (ProgramFixture program = new ProgramFixture(guarded))
		{
			// Runs the command directly instead of through its menu.
			program.Get<ICommandManager>().FindCommand(typeof(DisassemblerCommand)).Execute();
			HtmlFormatterViewer viewer = Driver.Find<CaptionPanel>(program.Window).Controls.OfType<HtmlFormatterViewer>().Single();
			Assert.Equal("Disassembler", viewer.Parent.Text);
			string text = Driver.Text(viewer);
			// The labels follow from instruction sizes: ldarg.1 takes one byte, callvirt five with
			// its token, stloc.0 one, and leave.s two. Its target 0x22 is its end, 9, plus the
			// stored 0x19.
			Assert.Contains("\nL_0000: ldarg.1\nL_0001: callvirt System.String.Trim() : String\nL_0006: stloc.0\nL_0007: leave.s L_0022\n", text);
			// The catch region ends where its handler starts, right after leave.s, and the finally
			// covers both the try and the catch handler up to L_0013.
			Assert.Contains("\n.try L_0000 to L_0009 catch System.NullReferenceException handler L_0009 to L_0013\n", text);
			Assert.Contains("\n.try L_0000 to L_0013 finally handler L_0013 to L_0022\n", text);

			program.Get<IBrowser>().GoToMember(typeof(MethodFixtures.Methods).GetMethod("Switch"));
			text = Driver.Text(viewer);
			// The switch at L_0001 ends at 0x12, after its opcode, its count and three offsets, so
			// L_0014 was stored as 2.
			Assert.Contains("L_0001: switch (L_0014, L_0022, L_0030)\n", text);
			Assert.Contains(": ldstr \"zero\"\n", text);
		}
	}

	[Fact]
	public void BookmarkIsAddedListedAndRemoved()
	{
		using (ProgramFixture program = new ProgramFixture(guarded))
		{
			// Insert and F2 in the tree, as its context menu binds them.
			Driver.Key(program, Keys.Insert);
			// Bookmarks are kept as member ID strings with an M: prefix and the parameter types.
			Assert.True(program.Get<IBookmarkManager>().Bookmarks.Contains("M:MethodFixtures.Methods.Guarded(System.String)"));
			Driver.Key(program, Keys.F2);

			BookmarkListViewer viewer = Driver.Find<BookmarkListViewer>(program.Window);
			ListView list = viewer.Controls.OfType<ListView>().Single();
			// The viewer is polled for its item instead of being checked once.
			Driver.Until(() => list.Items.Count == 1);
			Assert.Equal(guarded, ((MemberListViewItem) list.Items[0]).Member);

			list.Items[0].Selected = true;
			((CommandBarContextMenu) list.ContextMenu).Items.Cast<CommandBarItem>().Single(item => item.Text == "Remove").PerformClick(list, EventArgs.Empty);
			Assert.Empty(program.Get<IBookmarkManager>().Bookmarks);
			Driver.Until(() => list.Items.Count == 0);
		}
	}
}
