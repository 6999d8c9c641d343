/*
 * Compiles a small package from source, adds it through the Add-Ins dialog and checks that its
 * Tools command appears and that its location is saved. It then adds an unreadable entry to the
 * saved configuration and restarts. The error report is dismissed, and the test checks that the
 * real add-in still loads and that removing it takes the command away and clears the saved add-in
 * settings.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

public class AddInTests
{
	/// <summary>
	/// A package that adds a Tools command when loaded and removes it when unloaded, through an
	/// interface of its own that cannot be created.
	/// </summary>
	private const string Source =
		"using System; using System.Windows.Forms; using Reflector.ComponentModel;" +
		"public interface IHelloPackage : IPackage { }" +
		"public class HelloPackage : IHelloPackage { private ICommandManager manager; private HelloCommand command = new HelloCommand();" +
		" public void Load(IServiceProvider provider) { this.manager = (ICommandManager) provider.GetService(typeof(ICommandManager));" +
		"  this.manager.AddCommand(this.command, \"&Hello\", null, Keys.None); }" +
		" public void Unload() { this.manager.RemoveCommand(this.command); } }" +
		"public class HelloCommand : Command { public override void Execute() { } public override bool IsEnabled { get { return true; } } }";

	private static void AddIns(ProgramFixture program, Driver driver)
	{
		// The caller's dialog steps come first, Close is added last under the same Add-Ins title,
		// and then Tools > Add-Ins... is clicked.
		driver.Then("Add-Ins", Driver.Click("Close")).Run(Driver.Menu(program.Window, "&Tools", "&Add-Ins...").PerformClick);
	}

	[Fact]
	public void AddInIsLoadedKeptAcrossARestartAndUnloadedWhenRemoved()
	{
		string file = Path.Combine(Sample.Directory, "Hello.dll");
		// Source uses Keys and the Reflector.ComponentModel types, so it is compiled against the
		// program's own assembly and the Windows Forms and drawing libraries.
		Sample.Compile(file, Source, new string[0], typeof(ApplicationHost).Assembly.Location, "System.Windows.Forms.dll", "System.Drawing.dll");

		using (ProgramFixture program = new ProgramFixture())
		{
			AddIns(program, new Driver()
				.Then("Add-Ins", Driver.Click("&Add..."))
				.Then("Add New Add-In", Driver.Choose(Sample.Directory, "Hello.dll", "Hello.dll")));
			Assert.NotNull(Driver.Menu(program.Window, "&Tools", "&Hello"));
		}
		// The program writes the add-in's location to the configuration when it closes.
		Assert.Contains("<AddIn Location=\"" + file + "\"", File.ReadAllText(ProgramFixture.ConfigurationFile));

		// A saved add-in that is no longer an assembly is reported, and the next still loads.
		string text = Path.Combine(Sample.Directory, "resources", "readme.txt");
		// The extra element is inserted in front of the existing AddIn tag, so the text-file entry
		// is the first one read.
		File.WriteAllText(ProgramFixture.ConfigurationFile, File.ReadAllText(ProgramFixture.ConfigurationFile).Replace("<AddIn ", "<AddIn Location=\"" + text + "\" /><AddIn "));
		ProgramFixture restarted = null;
		// The program is constructed inside Run, so the report in a window titled Security, shown
		// while it starts, can be answered with OK.
		new Driver().Then("Security", Driver.Click("OK")).Run(delegate { restarted = new ProgramFixture(false); });
		using (ProgramFixture program = restarted)
		{
			Assert.NotNull(Driver.Menu(program.Window, "&Tools", "&Hello"));
			AddIns(program, new Driver().Then("Add-Ins", delegate(Form form)
			{
				TreeView list = Driver.Find<TreeView>(form);
				list.SelectedNode = list.Nodes[0];
				return Driver.Click("&Remove")(form);
			}));
			Assert.Null(Driver.Menu(program.Window, "&Tools", "&Hello"));
		}
		Assert.DoesNotContain("AddInManager", File.ReadAllText(ProgramFixture.ConfigurationFile));
	}
}
