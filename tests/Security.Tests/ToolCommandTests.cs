using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Reflector.Browser;
using Reflector.ComponentModel;
using Xunit;

namespace ToolFixtures
{
	public class Shape
	{
		public virtual int Area(int size) { return 0; }

		/// <summary>
		/// The loop and the throw sit inside a try that catches only OverflowException, so the
		/// ArgumentException escapes.
		/// </summary>
		public int Total(int[] sizes)
		{
			int sum = 0;
			try
			{
				for (int i = 0; i < sizes.Length; i++)
				{
					if (sizes[i] < 0)
					{
						throw new ArgumentException("negative");
					}
					sum += this.Area(sizes[i]);
				}
			}
			catch (OverflowException exception)
			{
				Console.WriteLine(exception.Message);
			}
			return sum;
		}
	}

	public class Square : Shape
	{
		public override int Area(int size)
		{
			// Sizes above 1000 throw, which gives the override its own thrown exception type.
			if (size > 1000)
			{
				throw new OverflowException();
			}
			return size * size;
		}
	}
}

/// <summary>
/// The Tools menu's commands, run on the test assembly's ToolFixtures as the program joins them.
/// </summary>
public class ToolCommandTests
{
	private static readonly MethodInfo total = typeof(ToolFixtures.Shape).GetMethod("Total");
	private static readonly MethodInfo squareArea = typeof(ToolFixtures.Square).GetMethod("Area");

	/// <summary>
	/// Runs the command as its menu item does.
	/// </summary>
	private static void Execute(ProgramFixture program, Type command)
	{
		ICommand tool = program.Get<ICommandManager>().FindCommand(command);
		// A disabled command would do nothing from its menu item, so this assertion catches that
		// first.
		Assert.True(tool.IsEnabled);
		tool.Execute();
	}

	/// <summary>
	/// Runs the command and gives what the tool window then shows.
	/// </summary>
	private static Control Run(ProgramFixture program, Type command, string caption)
	{
		Execute(program, command);
		// The tool window must hold exactly one CaptionPanel; its first child is the command's
		// view.
		CaptionPanel panel = ((Control) program.Get<Reflector.IToolWindow>()).Controls.OfType<CaptionPanel>().Single();
		Assert.Equal(caption, panel.Text);
		return panel.Controls[0];
	}

	private static string[] Texts(TreeNode node)
	{
		node.Expand();
		return node.Nodes.Cast<TreeNode>().Select(child => child.Text).ToArray();
	}

	private static void Decompiled(ProgramFixture program, Type language, params string[] parts)
	{
		ILanguageManager languages = program.Get<ILanguageManager>();
		// Sets the language for the whole program, so it stays in effect for later calls.
		languages.ActiveLanguage = languages.FindLanguage(language);
		string text = Driver.Text(Run(program, typeof(DecompilerCommand), "Decompiler"));
		foreach (string part in parts)
		{
			Assert.Contains(part, text);
		}
	}

	[Fact]
	public void DecompilerWritesTheBodyInEachLanguage()
	{
		using (ProgramFixture program = new ProgramFixture(total))
		{
			Decompiled(program, typeof(CSharpLanguage), "try\n{\nfor (num2 = 0; (num2 < sizes.Length); num2 = (num2 + 1))\n{\nif ((sizes[num2] < 0))\n{\nthrow new ArgumentException(\"negative\");", "}\ncatch (OverflowException exception2)\n{");
			// Visual Basic and Delphi have no C-style for loop, so the same loop comes out as a Do
			// While or a while loop.
			Decompiled(program, typeof(VisualBasicLanguage), "Try\nnum2 = 0\nDo While (num2 < sizes.Length)\nIf (sizes(num2) < 0) Then\nThrow New ArgumentException(\"negative\")", "Loop\nCatch exception2 As OverflowException");
			Decompiled(program, typeof(DelphiLanguage), "try\nnum2 := 0;\nwhile (num2 < sizes.Length) do begin\nif (sizes[num2] < 0) then begin\nraise ArgumentException.Create('negative');", "except\non exception2: OverflowException do begin");
		}
	}

	[Fact]
	public void OutlineShowsTheTypeOrEveryTypeOfTheNamespace()
	{
		using (ProgramFixture program = new ProgramFixture(typeof(ToolFixtures.Square)))
		{
			string square = "public class Square : Shape\n{\npublic Square();\npublic override int Area(int size);\n}";
			// A type's outline lists the members' declarations without bodies, including the
			// implicit constructor.
			Assert.StartsWith(square, Driver.Text(Run(program, typeof(OutlineCommand), "Outline")));

			// Selecting the parent node, the namespace, outlines every type in it.
			Driver.Select(program, ((TreeNode) program.Get<IBrowser>().ActiveNode).Parent);
			string space = Driver.Text(Run(program, typeof(OutlineCommand), "Outline"));
			// Shape precedes Square in the namespace outline.
			Assert.StartsWith("public class Shape\n{\npublic Shape();\npublic virtual int Area(int size);\npublic int Total(int[] sizes);\n}", space);
			Assert.Contains(square, space);
		}
	}

	[Fact]
	public void CallTreeListsCallsDerivedPathsAndThrownTypesAndEnterGoesToTheMember()
	{
		using (ProgramFixture program = new ProgramFixture(total))
		{
			TreeView tree = (TreeView) Run(program, typeof(CallTreeCommand), "Call Tree");
			TreeNode root = tree.Nodes[0];
			// Calls appear in the order they occur in Total's body, from the exception's
			// constructor to WriteLine, followed by the node for thrown types.
			Assert.Equal(new string[] { ".ctor(String)", "Area(Int32) : Int32", "get_Message() : String", "WriteLine(String) : Void", "Throws Exception Types" }, Texts(root));
			Assert.Equal(new string[] { "System.ArgumentException" }, Texts(root.Nodes[4]));

			// Area's only child is the derived-paths node, whose child is Square, whose child is
			// Square.Area.
			TreeNode paths = root.Nodes[1].Nodes[0];
			Assert.Equal(new string[] { "Call Paths in Derived Types" }, Texts(root.Nodes[1]));
			Assert.Equal(new string[] { "ToolFixtures.Square" }, Texts(paths));
			TreeNode area = paths.Nodes[0].Nodes[0];
			Assert.Equal(new string[] { "Area(Int32) : Int32" }, Texts(paths.Nodes[0]));
			// Square.Area calls only OverflowException's constructor.
			Assert.Equal(new string[] { ".ctor()", "Throws Exception Types" }, Texts(area));
			Assert.Equal(new string[] { "System.OverflowException" }, Texts(area.Nodes[1]));

			tree.SelectedNode = area;
			// A keyboard message carrying Keys.Enter goes through PreProcessMessage, so the tree's
			// own key handling runs; true means it was handled.
			Message enter = Message.Create(tree.Handle, 0x0100, (IntPtr) (int) Keys.Enter, IntPtr.Zero);
			Assert.True(tree.PreProcessMessage(ref enter));
			Assert.Same(squareArea, program.Get<IBrowser>().ActiveNode.Value);
		}
	}

	[Fact]
	public void CopyPutsTheMemberNamespaceOrAssemblyNameOnTheClipboard()
	{
		using (ProgramFixture program = new ProgramFixture(total))
		{
			Execute(program, typeof(CopyCommand));
			// Copy gives the short member name, not the full name.
			Assert.Equal("Total", Clipboard.GetText());

			TreeNode node = (TreeNode) program.Get<IBrowser>().ActiveNode;
			// Method to type to namespace.
			Driver.Select(program, node.Parent.Parent);
			Execute(program, typeof(CopyCommand));
			Assert.Equal("ToolFixtures", Clipboard.GetText());
			// The root node is the assembly.
			while (node.Parent != null)
			{
				node = node.Parent;
			}
			Driver.Select(program, node);
			Execute(program, typeof(CopyCommand));
			// For an assembly, the full display name is copied.
			Assert.Equal(typeof(ToolCommandTests).Assembly.FullName, Clipboard.GetText());
		}
	}

	[Fact]
	public void MsdnDocumentationOpensTheHelpPageOfTheMemberOrNamespace()
	{
		// Help registered where the command looks for it, in a registry of the test's own: Mono
		// reads MONO_REGISTRY_PATH when the registry is first used.
		string store = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", store);
		const string help = @"Software\Microsoft\MSDN\7.0\Help";
		// The SDK help root is registered with an empty value.
		Registry.LocalMachine.CreateSubKey(help).SetValue("ms-help://MS.NETFrameworkSDK", string.Empty);
		try
		{
			using (ProgramFixture program = new ProgramFixture(squareArea))
			{
				Control page = Run(program, typeof(MsdnHelpCommand), "MSDN Help");
				// The help page fills its panel's display area.
				Assert.Equal(page.Parent.DisplayRectangle, page.Bounds);
				// The URL comes from the member: "frlrf", the namespace and type in lower case,
				// "class", the member name, then "topic.htm".
				HtmlViewTests.Pump(page, "ms-help://MS.NETFrameworkSDK/cpref/html/frlrftoolfixturessquareclassAreatopic.htm");

				Driver.Select(program, ((TreeNode) program.Get<IBrowser>().ActiveNode).Parent.Parent);
				Run(program, typeof(MsdnHelpCommand), "MSDN Help");
				// The earlier page is pumped, so the second run reuses the same page control; for
				// a namespace, the name keeps its case.
				HtmlViewTests.Pump(page, "ms-help://MS.NETFrameworkSDK/cpref/html/frlrfToolFixtures.htm");
			}
		}
		finally
		{
			// In finally so the key and directory are removed even when an assertion fails.
			Registry.LocalMachine.DeleteSubKeyTree(help);
			// The directory may not exist, so it is checked first.
			if (Directory.Exists(store))
			{
				Directory.Delete(store, true);
			}
		}
	}
}
