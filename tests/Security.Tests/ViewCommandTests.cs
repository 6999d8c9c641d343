/*
 * Drives the View menu from its shortcuts in a ProgramFixture that holds only this test assembly.
 * It covers documentation (F1), bookmarks (F2), type and member search (F3, F4), type and member
 * references (Shift+F3, Shift+F4), refresh (F5), back and forward (Alt+Left, Alt+Right), and
 * options. Press dispatches a key through the main menu bar. Rows waits for a list viewer's
 * background search, then reads rows as "name, type". Enter and Key raise list events through
 * reflection. ViewSamples places references only in signatures, locals, nested types or catch
 * clauses, so each list shows exactly which ones count.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Reflector;
using Reflector.Browser;
using Reflector.Configuration;
using Reflector.Library;
using Reflector.Reflection;
using Reflector.Search;
using Reflector.UserInterface;
using ViewSamples;
using Xunit;

/// <summary>
/// The View menu's jobs, each run from its shortcut or menu item in the program as ApplicationHost
/// joins it, on the samples at the end of this file.
/// </summary>
public class ViewCommandTests
{
	/// <summary>
	/// The program with only this test assembly open, so searches walk few members.
	/// </summary>
	internal static ProgramFixture Start()
	{
		ProgramFixture program = new ProgramFixture();
		IAssemblyManager manager = program.Get<IAssemblyManager>();
		IAssemblyLoader loader = program.Get<IAssemblyLoader>();
		// The loaded assemblies are copied first, so closing and unloading does not change the
		// sequence being walked.
		foreach (IAssembly assembly in loader.Assemblies.Cast<IAssembly>().ToArray())
		{
			// Both steps are needed: closing removes an assembly from the manager, unloading
			// removes it from the loader.
			manager.CloseAssembly(assembly);
			loader.UnloadAssembly(assembly);
		}
		Driver.Open(program, typeof(Shape).Assembly.Location);
		return program;
	}

	// As CommandBarManager dispatches a key pressed in the main window.
	private static void Press(ProgramFixture program, Keys keys)
	{
		// PerformShortcut is true only if a menu item took the key, so an unbound shortcut fails
		// the test.
		Assert.True(((MainWindow) program.Window).MenuBar.Items.PerformShortcut(keys));
	}

	private static object Active(ProgramFixture program)
	{
		return program.Get<IBrowser>().ActiveNode.Value;
	}

	/// <summary>
	/// Pumps the message loop until the list's background search has ended; returns the rows as
	/// "name, type" (the columns shown).
	/// </summary>
	private static string[] Rows(MemberListViewer viewer)
	{
		// Reads the viewer's private task field; renaming that field breaks this helper.
		FieldInfo task = typeof(MemberListViewer).GetField("task", BindingFlags.Instance | BindingFlags.NonPublic);
		// At most 3000 passes of 10 ms each, roughly 30 seconds, before giving up.
		for (int i = 0; i < 3000; i++)
		{
			Application.DoEvents();
			IAsyncResult result = (IAsyncResult) task.GetValue(viewer);
			if ((result != null) && result.IsCompleted)
			{
				// One more pass lets the UI handle what the finished search left queued before the
				// rows are read.
				Application.DoEvents();
				// All sub-items are joined with ", ", so a type row reads as "Circle,
				// ViewSamples".
				return Driver.Find<ListView>(viewer).Items.Cast<ListViewItem>().Select(item => string.Join(", ", item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(sub => sub.Text))).ToArray();
			}
			Thread.Sleep(10);
		}
		throw new TimeoutException();
	}

	private static string[] Search(MemberListViewer viewer, string pattern)
	{
		// Waits out the search already running for the empty pattern first, so the next Rows sees
		// the search started by the new text.
		Rows(viewer);
		Driver.Find<TextBox>(viewer).Text = pattern;
		return Rows(viewer);
	}

	// What a list view does on Enter, and on any other key.
	private static void Enter(MemberListViewer viewer, int row)
	{
		ListView list = Driver.Find<ListView>(viewer);
		list.Items[row].Selected = true;
		// OnItemActivate is protected; calling it does what Enter on a selected row does.
		typeof(ListView).GetMethod("OnItemActivate", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(list, new object[] { EventArgs.Empty });
	}

	private static void Key(MemberListViewer viewer, int row, Keys key)
	{
		ListView list = Driver.Find<ListView>(viewer);
		list.Items[row].Selected = true;
		// Raises KeyDown on the list with the row selected.
		typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(list, new object[] { new KeyEventArgs(key) });
	}

	[Fact]
	public void DocumentationShowsTheMembersXml()
	{
		using (ProgramFixture program = Start())
		{
			program.Get<IBrowser>().GoToMember(typeof(Shape).GetMethod("Area"));
			Press(program, Keys.F1);
			string documentation = Driver.Find<DocumentationControl>(program.Window).Documentation;
			// Area has no parameters, so its key has no parentheses.
			Assert.StartsWith("<member name=\"M:ViewSamples.Shape.Area\">", documentation);
			Assert.Contains("Computes the area of the shape.", documentation);
		}
	}

	[Fact]
	public void DocumentationWithoutItsFileAsksAndCancelLeavesTheMessage()
	{
		using (ProgramFixture program = Start())
		{
			Driver.Open(program, typeof(ApplicationHost).Assembly.Location);
			program.Get<IBrowser>().GoToMember(typeof(BookmarkManager));

			string asked = null;
			new Driver()
				.Then("Documentation File Selector", form => { asked = ((DocumentationFileSelectorForm) form).AssemblyName; form.DialogResult = DialogResult.Cancel; return true; })
				.Run(() => Press(program, Keys.F1));
			// The selector is told which assembly needs a documentation file, by its full name.
			Assert.Equal(typeof(ApplicationHost).Assembly.FullName, asked);
			Assert.Equal("<member><summary>XML documentation file &quot;&quot; not found.</summary></member>", Driver.Find<DocumentationControl>(program.Window).Documentation);
			// Closing the tool window leaves nothing open for the rest of the test.
			program.Get<IToolWindow>().Close();
		}
	}

	/// <summary>
	/// Hand-written files beside two copies of the sample library: members that follow each other
	/// with no space between them, a file that ends early and is then mended, and a folder that
	/// is gone, after which the program asks for the file.
	/// </summary>
	[Fact]
	public void DocumentationReadsEachMemberAndRecoversFromABrokenOrMissingFile()
	{
		// Both XML files share the same two members; Unclosed lacks the closing tags.
		string directory = Directory.CreateDirectory(Path.Combine(Sample.Directory, "docs")).FullName;
		string members = "<doc><members><member name=\"T:Shapes.Box\"/><member name=\"T:Shapes.Tag\"/>";
		File.WriteAllText(Path.Combine(directory, "Adjacent.xml"), members + "</members></doc>");
		File.WriteAllText(Path.Combine(directory, "Unclosed.xml"), members);
		// Two copies of the same library, so each finds its own XML file by name.
		Sample.Compile(Path.Combine(directory, "Adjacent.dll"), Sample.LibSource, new string[0]);
		Sample.Compile(Path.Combine(directory, "Unclosed.dll"), Sample.LibSource, new string[0]);
		using (ProgramFixture program = Start())
		{
			Func<string, string> show = delegate(string name)
			{
				string file = Path.Combine(directory, name + ".dll");
				Driver.Open(program, file);
				// The Type is taken from the loaded assembly, so the browser goes to the copy just
				// opened.
				program.Get<IBrowser>().GoToMember(program.Get<IAssemblyLoader>().LoadAssemblyFile(file).Assembly.GetType("Shapes.Tag"));
				Press(program, Keys.F1);
				return Driver.Find<DocumentationControl>(program.Window).Documentation;
			};
			// The member is written back as an empty element, with a space before "/>".
			Assert.Equal("<member name=\"T:Shapes.Tag\" />", show("Adjacent"));
			// A broken file yields a message document instead of an exception.
			Assert.StartsWith("<member><summary>", show("Unclosed"));
			// The broken file does not spoil the other one.
			Assert.Equal("<member name=\"T:Shapes.Tag\" />", show("Adjacent"));
			File.WriteAllText(Path.Combine(directory, "Unclosed.xml"), members + "</members></doc>");
			// Once mended, the same file is read again and now succeeds, so a failed read is not
			// kept.
			Assert.Equal("<member name=\"T:Shapes.Tag\" />", show("Unclosed"));

			// Closed, so that only F1 looks the member up.
			program.Get<IToolWindow>().Close();
			// With the folder gone, F1 on Adjacent has to ask for the file again; Cancel dismisses
			// the prompt.
			Directory.Delete(directory, true);
			new Driver()
				.Then("Documentation File Selector", Driver.Click("Cancel"))
				.Run(() => show("Adjacent"));
			program.Get<IToolWindow>().Close();
		}
	}

	[Fact]
	public void BookmarksListGoesToAndRemovesAMember()
	{
		using (ProgramFixture program = Start())
		{
			IBrowser browser = program.Get<IBrowser>();
			browser.GoToMember(typeof(Circle));
			// Insert bookmarks the active member.
			Driver.Key(program, Keys.Insert);
			browser.GoToMember(typeof(Canvas).GetMethod("Measure"));
			Driver.Key(program, Keys.Insert);

			Press(program, Keys.F2);
			MemberListViewer viewer = Driver.Find<BookmarkListViewer>(program.Window);
			// Bookmarks are listed in the order added, by full name.
			Assert.Equal(new string[] { "ViewSamples.Circle", "ViewSamples.Canvas.Measure()" }, Rows(viewer));
			Enter(viewer, 0);
			Assert.Equal(typeof(Circle), Active(program));
			// Entering a row goes to its member and closes the list.
			Assert.Null(Driver.Find<BookmarkListViewer>(program.Window));

			Press(program, Keys.F2);
			// The same viewer object is shown again by the second F2.
			Rows(viewer);
			// Delete removes the row and its bookmark.
			Key(viewer, 0, Keys.Delete);
			Assert.Equal(new string[] { "ViewSamples.Canvas.Measure()" }, Rows(viewer));
			// Bookmarks are kept as member keys.
			Assert.Equal(new string[] { "M:ViewSamples.Canvas.Measure" }, program.Get<IBookmarkManager>().Bookmarks.Cast<string>());
		}
	}

	[Fact]
	public void TypeSearchListsMatchingTypesAndGoesToOne()
	{
		using (ProgramFixture program = Start())
		{
			Press(program, Keys.F3);
			MemberListViewer viewer = Driver.Find<MemberListViewer>(program.Window);
			// Each word must match, here one in the type name and one in the namespace, regardless
			// of case.
			Assert.Equal(new string[] { "Circle, ViewSamples" }, Search(viewer, "circle viewsamples"));
			Enter(viewer, 0);
			Assert.Equal(typeof(Circle), Active(program));
			Assert.Null(Driver.Find<MemberListViewer>(program.Window));
		}
	}

	[Fact]
	public void MemberSearchListsMatchingMembersAndGoesToOne()
	{
		using (ProgramFixture program = Start())
		{
			program.Get<IBrowser>().GoToMember(typeof(Circle));
			Press(program, Keys.F4);
			MemberListViewer viewer = Driver.Find<MemberListViewer>(program.Window);
			string[] rows = Search(viewer, "area \"viewsamples\"");
			// The order of results is not fixed, so rows are sorted before comparing.
			Assert.Equal(new string[] { "Area, ViewSamples.Circle", "Area, ViewSamples.Shape" }, rows.OrderBy(row => row, StringComparer.Ordinal));
			// The Circle row is found in the unsorted list, since that is the order on screen.
			Enter(viewer, Array.IndexOf(rows, "Area, ViewSamples.Circle"));
			Assert.Equal(typeof(Circle).GetMethod("Area"), Active(program));
		}
	}

	[Fact]
	public void TypeReferencesListTheMembersWhoseSignatureUsesTheType()
	{
		using (ProgramFixture program = Start())
		{
			program.Get<IBrowser>().GoToMember(typeof(Shape));
			Press(program, Keys.Shift | Keys.F3);
			// Only ViewSamples rows are kept for the comparison.
			string[] rows = Rows(Driver.Find<MemberListViewer>(program.Window)).Where(row => row.Contains("ViewSamples")).ToArray();
			// Base type, return type and parameter type count; Pick, where Shape is only a local,
			// and Measure, which goes through Shape.Unit, are absent.
			Assert.Equal(new string[] { "Circle, ViewSamples", "First, ViewSamples.Canvas", "Total, ViewSamples.Canvas" }, rows.OrderBy(row => row, StringComparer.Ordinal));
		}
	}

	[Fact]
	public void MemberReferencesListTheMethodsCallingTheMethod()
	{
		using (ProgramFixture program = Start())
		{
			program.Get<IBrowser>().GoToMember(typeof(Shape).GetMethod("Area"));
			Press(program, Keys.Shift | Keys.F4);
			MemberListViewer viewer = Driver.Find<MemberListViewer>(program.Window);
			// Circle.Area overrides Area but does not call it, so only Canvas.Total calls it.
			Assert.Equal(new string[] { "Total, ViewSamples.Canvas" }, Rows(viewer));
			Enter(viewer, 0);
			Assert.Equal(typeof(Canvas).GetMethod("Total"), Active(program));
		}
	}

	[Fact]
	public void RefreshReloadsTheSameAssembliesAndClosesTheToolWindow()
	{
		using (ProgramFixture program = Start())
		{
			IAssemblyManager manager = program.Get<IAssemblyManager>();
			IAssembly before = manager.Assemblies.Cast<IAssembly>().Single();
			Press(program, Keys.F3);
			// Refresh also closes the open search list.
			Press(program, Keys.F5);
			Assert.Null(Driver.Find<MemberListViewer>(program.Window));
			IAssembly after = manager.Assemblies.Cast<IAssembly>().Single();
			// A new IAssembly object is loaded from the same place.
			Assert.NotSame(before, after);
			Assert.Equal(before.CodeBase, after.CodeBase);
		}
	}

	[Fact]
	public void BackAndForwardWalkTheVisitedMembers()
	{
		using (ProgramFixture program = Start())
		{
			IBrowser browser = program.Get<IBrowser>();
			browser.GoToMember(typeof(Circle));
			browser.GoToMember(typeof(Canvas).GetMethod("Measure"));
			Press(program, Keys.Alt | Keys.Left);
			Assert.Equal(typeof(Circle), Active(program));
			Press(program, Keys.Alt | Keys.Right);
			Assert.Equal(typeof(Canvas).GetMethod("Measure"), Active(program));
		}
	}

	[Fact]
	public void OptionsWriteTheSettingsAndRelistTheTree()
	{
		using (ProgramFixture program = Start())
		{
			program.Get<IBrowser>().GoToMember(typeof(Canvas));
			new Driver().Then("Options", form =>
			{
				Control[] controls = form.Controls.OfType<GroupBox>().SelectMany(group => group.Controls.Cast<Control>()).ToArray();
				// Default resets the settings before Flatten Namespaces is turned on.
				controls.OfType<Button>().Single(button => button.Text == "&Default").PerformClick();
				controls.OfType<CheckBox>().Single(check => check.Text == "Fla&tten Namespaces").Checked = true;
				form.DialogResult = DialogResult.OK;
				return true;
			}).Run(Driver.Menu(program.Window, "&View", "&Options...").PerformClick);

			IConfigurationManager configuration = program.Get<IConfigurationManager>();
			Assert.Equal("true", configuration.Open("Visibility").GetProperty("Family"));
			// After Default, private members are not shown, so internal Helper disappears from the
			// tree.
			Assert.False(configuration.Open("Visibility").HasProperty("Private"));
			Assert.Equal("true", configuration.Open("Settings").GetProperty("FlattenNamespaces"));

			TreeView tree = (TreeView) program.Get<IBrowser>();
			// With flattened namespaces, the namespace node sits at the top level of the tree.
			TreeNode samples = tree.Nodes.Cast<TreeNode>().Single(node => node.Text == "ViewSamples");
			samples.Expand();
			string[] types = samples.Nodes.Cast<TreeNode>().Select(node => node.Text).ToArray();
			Assert.Contains("Canvas", types);
			Assert.DoesNotContain("Helper", types);
			// The selection survives the relisting.
			Assert.Equal(typeof(Canvas), Active(program));

			// An assembly whose reference is gone (its prompt cancelled) lists the types that load.
			string directory = Directory.CreateDirectory(Path.Combine(Sample.Directory, "flat")).FullName;
			string gone = Path.Combine(directory, "Gone.dll");
			Sample.Compile(gone, Sample.LibSource, new string[0]);
			// Partial.exe references Gone.dll, which is deleted right after, so opening it prompts
			// for that assembly.
			Sample.Compile(Path.Combine(directory, "Partial.exe"), Sample.AppSource, new string[0], gone);
			File.Delete(gone);
			new Driver().Then("Assembly File Selector", Driver.Click("Cancel")).Run(() => Driver.Open(program, Path.Combine(directory, "Partial.exe")));
			// The types that do load must still be selectable after the prompt is cancelled.
			Driver.Select(program, "App", "Program");
		}
	}
}

namespace ViewSamples
{
	/// <summary>A shape with an area.</summary>
	public abstract class Shape
	{
		/// <summary>Computes the area of the shape.</summary>
		public abstract double Area();

		/// <summary>
		/// A nested type, so Canvas.Measure refers to Shape only through a member of Shape.Unit.
		/// </summary>
		public static class Unit
		{
			public static int Size()
			{
				return 1;
			}
		}
	}

	public class Circle : Shape
	{
		public double Radius;

		public override double Area()
		{
			return 3 * this.Radius * this.Radius;
		}
	}

	/// <summary>
	/// Referred to only by Canvas.Guard's catch clause.
	/// </summary>
	public class ShapeException : Exception
	{
	}

	/// <summary>
	/// Internal, so it is hidden whenever private members are not shown.
	/// </summary>
	internal class Helper
	{
	}

	public class Canvas
	{
		private int count;

		public event EventHandler Changed;

		public int Count
		{
			get { return this.count; }
			set { this.count = value; }
		}

		/// <summary>
		/// Shape appears here only as the element type of the parameter.
		/// </summary>
		public double Total(Shape[] shapes)
		{
			double total = 0;
			foreach (Shape shape in shapes)
			{
				total += shape.Area();
			}
			return total;
		}

		/// <summary>
		/// Shape as the return type.
		/// </summary>
		public Shape First()
		{
			return null;
		}

		/// <summary>
		/// Constructs a Circle but returns it as object.
		/// </summary>
		public object Make()
		{
			Circle circle = new Circle();
			circle.Radius = 2;
			return circle;
		}

		// Shape only as the type of a local.
		public int Pick(int n)
		{
			Shape shape = null;
			for (int i = 0; i < n; i++)
			{
				shape = this.First();
			}
			return (shape == null) ? 0 : 1;
		}

		// A member of a type nested in Shape.
		public int Measure()
		{
			return Shape.Unit.Size();
		}

		// ShapeException only in a catch clause.
		public bool Guard()
		{
			try
			{
				return this.Make() != null;
			}
			catch (ShapeException)
			{
				return false;
			}
		}

		/// <summary>
		/// Count++ calls the property's getter and then its setter.
		/// </summary>
		public void Bump()
		{
			this.Count++;
		}

		public void Raise()
		{
			if (this.Changed != null)
			{
				this.Changed(this, EventArgs.Empty);
			}
		}

		public void Listen(Canvas other)
		{
			// Subscribes to another instance's event with an anonymous method.
			other.Changed += delegate { };
		}
	}
}
