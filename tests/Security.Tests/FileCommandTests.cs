/*
 * Runs the program to test the File commands. It opens several assemblies from one dialog, closes
 * the selected one or chooses one to remove, and asks for a reference whose file was moved. Find
 * looks up a loaded assembly by CodeBase in either the manager's or the loader's collection.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Reflector.Reflection;
using Xunit;

public class FileCommandTests
{
	/// <summary>
	/// Returns the first assembly whose CodeBase equals location exactly, or null when none does.
	/// </summary>
	private static IAssembly Find(IAssemblyCollection assemblies, string location)
	{
		foreach (IAssembly assembly in assemblies)
		{
			if (assembly.CodeBase == location)
			{
				return assembly;
			}
		}
		return null;
	}

	[Fact]
	public void OpenTakesEveryFileChosenInTheDialog()
	{
		using (ProgramFixture program = new ProgramFixture())
		{
			// The file-name box gets both names quoted, so a single pass through the dialog must
			// open both assemblies.
			new Driver()
				.Then("Open Assembly", Driver.Choose(Sample.Directory, "Lib.dll", "\"Lib.dll\" \"App.exe\""))
				.Run(Driver.Menu(program.Window, "&File", "&Open...").PerformClick);

			Assert.NotNull(Find(program.Get<IAssemblyManager>().Assemblies, Sample.Lib));
			Assert.NotNull(Find(program.Get<IAssemblyManager>().Assemblies, Sample.App));
			Driver.Select(program, "Lib");
			Driver.Select(program, "App");
		}
	}

	/// <summary>
	/// File > Close closes the selected assembly; with another node selected, the Delete key (like
	/// Close) asks which assembly to remove.
	/// </summary>
	[Fact]
	public void CloseRemovesTheSelectedAssemblyOrTheOneChosen()
	{
		using (ProgramFixture program = new ProgramFixture())
		{
			Driver.Open(program, Sample.Lib);
			Driver.Open(program, Sample.App);
			TreeView tree = (TreeView) program.Get<Reflector.Browser.IBrowser>();

			Driver.Select(program, "App");
			Driver.Menu(program.Window, "&File", "&Close").PerformClick();
			// A closed assembly must be gone from both the manager and the loader.
			Assert.Null(Find(program.Get<IAssemblyManager>().Assemblies, Sample.App));
			Assert.Null(Find(program.Get<IAssemblyLoader>().Assemblies, Sample.App));

			Driver.Select(program, "Lib", "Lib.dll");
			new Driver()
				.Then("Remove Assembly", delegate(Form form)
				{
					TreeView list = Driver.Find<TreeView>(form);
					foreach (TreeNode node in list.Nodes)
					{
						// Selects the node labelled Lib and leaves the selection alone for every
						// other node.
						list.SelectedNode = node.Text == "Lib" ? node : list.SelectedNode;
					}
					return Driver.Click("Remove")(form);
				})
				.Run(delegate { typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tree, new object[] { new KeyEventArgs(Keys.Delete) }); });
			Assert.Null(Find(program.Get<IAssemblyManager>().Assemblies, Sample.Lib));
			Assert.Null(Find(program.Get<IAssemblyLoader>().Assemblies, Sample.Lib));
			// Neither assembly may remain as a node in the tree.
			foreach (TreeNode node in tree.Nodes)
			{
				Assert.NotEqual("Lib", node.Text);
				Assert.NotEqual("App", node.Text);
			}
		}
	}

	/// <summary>
	/// An assembly whose reference was moved away: expanding its module needs the reference, so
	/// the program names it and loads the file given.
	/// </summary>
	[Fact]
	public void MissingReferenceIsAskedForAndLoadedFromTheFileGiven()
	{
		string directory = Path.Combine(Sample.Directory, "lost");
		string lib = Path.Combine(directory, "Lost.dll");
		string moved = Path.Combine(directory, "Moved.dll");
		// Builds Lost.dll and a Finder.exe that references it, then moves Lost.dll away so the
		// reference no longer resolves from its old path.
		Directory.CreateDirectory(directory);
		Sample.Compile(lib, Sample.LibSource, new string[0]);
		Sample.Compile(Path.Combine(directory, "Finder.exe"), Sample.AppSource, new string[0], lib);
		File.Move(lib, moved);

		using (ProgramFixture program = new ProgramFixture())
		{
			Driver.Open(program, Path.Combine(directory, "Finder.exe"));
			string asked = null;
			// Expanding down to App and Special needs the lost reference. The read-only box shows
			// its full name, and the editable box receives the moved path.
			new Driver()
				.Then("Assembly File Selector", delegate(Form form)
				{
					asked = Driver.Find<TextBox>(form, delegate(TextBox box) { return box.ReadOnly; }).Text;
					Driver.Find<TextBox>(form, delegate(TextBox box) { return !box.ReadOnly; }).Text = moved;
					return Driver.Click("OK")(form);
				})
				.Run(delegate { Driver.Select(program, "Finder", "Finder.exe", "App", "Special"); });

			Assert.Equal("Lost, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null", asked);
			// The moved file is now among the loaded assemblies.
			Assert.NotNull(Find(program.Get<IAssemblyLoader>().Assemblies, moved));

			// A type the runtime cannot find by its name alone comes from the loaded assembly
			// that defines it, and no file is asked for.
			Type tag = null;
			new Driver().Run(delegate { tag = Type.GetType("Shapes.Tag"); });
			Assert.NotNull(tag);
		}
	}
}
