/*
 * Drives File > Open Name against the machine's global assembly cache. The dialog is filtered, its
 * rows are sorted by the Version column, and every row is selected and confirmed. The test then
 * checks the rows listed and that both assemblies are open in the assembly manager. The expected
 * names depend on which assemblies are installed in the cache.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Reflector.Reflection;
using Xunit;

public class OpenNameTests
{
	[Fact]
	public void OpenNameOpensTheChosenCacheAssemblies()
	{
		using (ProgramFixture program = new ProgramFixture())
		{
			string[] listed = null;
			// The handler is set up for the window with this title before Run clicks the menu item
			// that opens it.
			new Driver().Then("Global Assembly Cache", form =>
			{
				Driver.Find<TextBox>(form).Text = "Tasks. 1";
				ListView list = Driver.Find<ListView>(form);
				// As a click on the Version column's header.
				typeof(ListView).GetMethod("OnColumnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(list, new object[] { new ColumnClickEventArgs(1) });
				// Each row is read as "name version", the version coming from sub-item 1.
				listed = list.Items.Cast<ListViewItem>().Select(item => item.Text + " " + item.SubItems[1].Text).ToArray();
				foreach (ListViewItem item in list.Items)
				{
					item.Selected = true;
				}
				// OK closes the modal dialog and opens the selected rows.
				form.DialogResult = DialogResult.OK;
				return true;
			}).Run(Driver.Menu(program.Window, "&File", "Open &Name...").PerformClick);
			Assert.Equal(new string[] { "Microsoft.Build.Tasks.v12.0 12.0.0.0", "Microsoft.Build.Tasks.Core 14.0.0.0" }, listed);
			string[] opened = program.Get<IAssemblyManager>().Assemblies.Cast<IAssembly>().Select(assembly => assembly.FullName).ToArray();
			Assert.Contains("Microsoft.Build.Tasks.v12.0, Version=12.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", opened);
			Assert.Contains("Microsoft.Build.Tasks.Core, Version=14.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", opened);
		}
	}
}
