/*
 * Drives the running program through ProgramFixture and Driver: it opens sample assemblies,
 * selects tree nodes by their path of labels, presses keys or context-menu items, then reads what
 * the window shows. The tests cover viewing and saving resources, listing member dependencies, and
 * the go-to commands.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Reflector.Browser;
using Xunit;

public class BrowserTreeTests
{
	/// <summary>
	/// Text of the text box inside the preview panel, where text resources and resource-file
	/// entries are shown.
	/// </summary>
	private static string ViewerText(ProgramFixture program)
	{
		return Driver.Find<TextBox>(Driver.Find<PreviewPanel>(program.Window)).Text;
	}

	[Fact]
	public void ResourcesShowInTheViewerAndSaveAsWritesTheirBytes()
	{
		using (ProgramFixture program = new ProgramFixture())
		{
			Driver.Open(program, Sample.Lib);

			Driver.Select(program, "Lib", "Resources", "logo.png");
			Driver.Key(program, Keys.Enter);
			// The PNG resource shows as an image of 24 by 16 pixels.
			Assert.Equal(new Size(24, 16), Driver.Find<PictureBox>(program.Window).Image.Size);

			Driver.Select(program, "Lib", "Resources", "readme.txt");
			Driver.Key(program, Keys.Enter);
			Assert.Equal("Hello from the text resource.", ViewerText(program));

			// An entry of a .resources file sits one level below the resource-file node, under its
			// "Greeting : String" label.
			Driver.Select(program, "Lib", "Resources", "Strings.resources", "Greeting : String");
			Driver.Key(program, Keys.Enter);
			Assert.Equal("Hello, resources", ViewerText(program));
			// The view a viewer shows next takes the place of the one before, which goes.
			PreviewPanel viewer = Driver.Find<PreviewPanel>(program.Window);
			TextBox shown = Driver.Find<TextBox>(viewer);
			viewer.ShowBytes(new byte[1]);
			Assert.True(shown.IsDisposed);

			// The name is new on each run, so a file left behind by an earlier run cannot make the
			// byte compare pass.
			string saved = "saved-" + Guid.NewGuid().ToString("N") + ".txt";
			Driver.Select(program, "Lib", "Resources", "readme.txt");
			// F12 opens a "Save As" dialog, which the driver fills with the sample directory and
			// the new name. The saved bytes must equal the readme source file.
			new Driver()
				.Then("Save As", Driver.Choose(Sample.Directory, "Lib.dll", saved))
				.Run(delegate { Driver.Key(program, Keys.F12); });
			Assert.Equal(File.ReadAllBytes(Path.Combine(Sample.Directory, "resources", "readme.txt")), File.ReadAllBytes(Path.Combine(Sample.Directory, saved)));
		}
	}

	[Fact]
	public void MemberDependenciesListWhatAnAssemblyUsesOfItsReference()
	{
		using (ProgramFixture program = new ProgramFixture())
		{
			Driver.Open(program, Sample.Lib);
			Driver.Open(program, Sample.App);
			Driver.Select(program, "App", "App.exe", "Dependencies", "Lib");
			// Control+R fills a list view with what App uses from Lib. The list fills in later, so
			// the test waits until it holds at least five rows.
			Driver.Key(program, Keys.Control | Keys.R);

			ListView list = Driver.Find<ListView>(program.Window);
			Driver.Until(delegate { return list.Items.Count >= 5; });
			List<string> members = new List<string>();
			foreach (ListViewItem item in list.Items)
			{
				// Each row becomes its name and its second column, for example ".ctor Shapes.Box".
				// The ordinal sort keeps the compare independent of the order the rows arrive in.
				members.Add(item.Text + " " + item.SubItems[1].Text);
			}
			members.Sort(StringComparer.Ordinal);
			Assert.Equal(new string[] { ".ctor Shapes.Box", ".ctor Shapes.Tag", "Box Shapes", "Label Shapes.Box", "Tag Shapes" }, members);
		}
	}

	[Fact]
	public void GoToItemsSelectWhatTheNodeRefersTo()
	{
		using (ProgramFixture program = new ProgramFixture())
		{
			Driver.Open(program, Sample.Lib);
			Driver.Open(program, Sample.App);
			// Triples of context-menu item, expected text of the active node's value, and the node
			// path to select before running the item.
			object[] cases =
			{
				"Go To Field Type", "Shapes.Tag", new string[] { "Lib", "Lib.dll", "Shapes", "Box", "Label : Tag" },
				"Go To Property Type", "Shapes.Tag", new string[] { "Lib", "Lib.dll", "Shapes", "Box", "Current : Tag" },
				"Go To Delegate", "System.EventHandler", new string[] { "Lib", "Lib.dll", "Shapes", "Box", "Changed" },
				"Go To Basetype", "Shapes.Box", new string[] { "Lib", "Lib.dll", "Shapes", "Tag" },
				"Go To Type Declaration", "System.Object", new string[] { "Lib", "Lib.dll", "Shapes", "Box", "Base Types", "System.Object" },
				"Go To Assembly", "Lib, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null", new string[] { "App", "App.exe", "Dependencies", "Lib" },
				"Go To Entry Point", "Void Main()", new string[] { "App" },
			};
			for (int i = 0; i < cases.Length; i += 3)
			{
				Driver.Select(program, (string[]) cases[i + 2]);
				// A failed navigation shows a message box, which the driver cancels.
				new Driver().Run(delegate { Driver.Context(program, (string) cases[i]); });
				// After each command, the browser's active node must hold the target, compared by
				// the ToString of its value.
				Assert.Equal(cases[i + 1], program.Get<IBrowser>().ActiveNode.Value.ToString());
			}
		}
	}
}
