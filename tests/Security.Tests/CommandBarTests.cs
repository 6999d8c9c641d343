/*
 * Exercises the command bars without showing a window. It covers shortcut keys routed through the
 * bar manager, menus refilled by DropDown handlers when the framework pops them up, a context menu
 * whose items are swapped, and language menu items that stop following the language list once
 * removed. A popup is simulated by calling the protected Menu.OnPopup through reflection, and a
 * key press by a WM_KEYDOWN message given to PreProcessMessage.
 */
using System;
using System.ComponentModel.Design;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Reflector.ComponentModel;
using Reflector.UserInterface;
using Xunit;

public class CommandBarTests
{
	/// <summary>
	/// A command whose enabled state the test sets directly and which counts how often it runs.
	/// </summary>
	private class CountingCommand : Command
	{
		public bool Enabled;
		public int Runs;

		public override bool IsEnabled
		{
			get { return this.Enabled; }
		}

		public override void Execute()
		{
			this.Runs++;
		}
	}

	// What the framework calls just before a menu shows its entries.
	private static string Open(Menu menu)
	{
		// Calling the non-public OnPopup runs the DropDown handlers, just as before a real popup.
		menu.GetType().GetMethod("OnPopup", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(menu, new object[] { EventArgs.Empty });
		// Items joined with "|"; disabled ones get " (off)", and a separator shows as its "-"
		// text.
		return string.Join("|", menu.MenuItems.Cast<MenuItem>().Select(item => item.Text + (item.Enabled ? "" : " (off)")));
	}

	private static Message KeyDown(Keys key)
	{
		// WM_KEYDOWN with the key code as wParam and no window handle.
		return Message.Create(IntPtr.Zero, 0x0100, (IntPtr) (int) key, IntPtr.Zero);
	}

	[Fact]
	public void ShortcutRunsTheEnabledButtonOnly()
	{
		// Decompiler and Outline share Space, as in ApplicationHost; only one is enabled at a time.
		CommandManager commands = new CommandManager(new ServiceContainer());
		CountingCommand decompiler = new CountingCommand();
		CountingCommand outline = new CountingCommand { Enabled = true };
		commands.AddCommand(decompiler, "Decom&piler", null, Keys.Space);
		commands.AddCommand(outline, "&Outline", null, Keys.Space);
		// Items take the enabled state of their commands only when this runs, which is why it runs
		// again after outline is disabled.
		commands.UpdateCommandItems();

		CommandBarManager manager = new CommandBarManager();
		CommandBar menuBar = new CommandBar(CommandBarStyle.Menu);
		CommandBar toolBar = new CommandBar(CommandBarStyle.ToolBar);
		manager.CommandBars.Add(menuBar);
		manager.CommandBars.Add(toolBar);
		// One item goes on the toolbar as well as in the menu, so the shortcut is reachable from
		// both bars, yet each command must run at most once.
		CommandBarItem[] items = commands.GetEnabledCommandItems(false);
		toolBar.Items.Add(items[0]);
		menuBar.Items.AddMenu("&Tools").Items.AddRange(items);

		Message space = KeyDown(Keys.Space);
		Assert.True(manager.PreProcessMessage(ref space));
		Assert.Equal(0, decompiler.Runs);
		Assert.Equal(1, outline.Runs);

		outline.Enabled = false;
		commands.UpdateCommandItems();
		// With neither command enabled, the message goes unhandled and no count changes.
		Assert.False(manager.PreProcessMessage(ref space));
		Assert.Equal(1, outline.Runs);
	}

	[Fact]
	public void DropDownRefillsTheMenuBeforeItShows()
	{
		// The handler captures this variable, so assigning a new array later changes what the next
		// popup fills in.
		string[] tools = { "&Disassembler" };
		EventHandler toolsDropDown = delegate (object sender, EventArgs e)
		{
			CommandBarMenu menu = (CommandBarMenu) sender;
			// Clearing first keeps repeated popups from stacking items, and also removes the
			// separator added below.
			menu.Items.Clear();
			foreach (string tool in tools)
			{
				menu.Items.AddButton(tool, null);
			}
			menu.Items.AddSeparator();
			menu.Items.AddButton("&Add-Ins...", null);
		};

		using (Form form = new Form())
		{
			CommandBarManager manager = new CommandBarManager();
			CommandBar menuBar = new CommandBar(CommandBarStyle.Menu);
			CommandBar toolBar = new CommandBar(CommandBarStyle.ToolBar);
			manager.CommandBars.Add(menuBar);
			manager.CommandBars.Add(toolBar);
			// Once the manager is on the form, the menu bar shows as form.Menu and the toolbar as
			// the manager's first child control.
			form.Controls.Add(manager);

			CommandBarMenu menu = menuBar.Items.AddMenu("&Tools");
			menu.Items.AddSeparator();
			menu.DropDown += toolsDropDown;
			menuBar.Items.AddMenu("&Help").Items.AddButton("&About...", null);
			// This separator is toolbar button 0, so the Tools drop-down is button 1.
			toolBar.Items.AddSeparator();
			toolBar.Items.AddMenu("&Tools").DropDown += toolsDropDown;

			Menu menuBarTools = form.Menu.MenuItems[0];
			Menu toolBarTools = ((ToolBar) manager.Controls[0]).Buttons[1].DropDownMenu;
			Assert.Equal("&Disassembler|-|&Add-Ins...", Open(menuBarTools));
			Assert.Equal("&Disassembler|-|&Add-Ins...", Open(toolBarTools));
			// Help has no DropDown handler, so it keeps the item added to it directly.
			Assert.Equal("&About...", string.Join("|", form.Menu.MenuItems[1].MenuItems.Cast<MenuItem>().Select(item => item.Text)));

			tools = new string[] { "&Disassembler", "Call &Tree" };
			Assert.Equal("&Disassembler|Call &Tree|-|&Add-Ins...", Open(menuBarTools));
			Assert.Equal("&Disassembler|Call &Tree|-|&Add-Ins...", Open(toolBarTools));
		}
	}

	[Fact]
	public void ContextMenuShowsAndRunsTheItemsAddedLast()
	{
		string ran = null;
		TreeView tree = new TreeView();
		CommandBarContextMenu contextMenu = new CommandBarContextMenu();
		tree.ContextMenu = contextMenu;
		CommandBarButton outline = new CommandBarButton("&Outline");
		outline.IsEnabled = false;

		// Two node changes, as ApplicationHost.UpdateActiveNode refills the menu on each.
		contextMenu.Items.AddButton("Go To Field Type", delegate { ran = "field"; }, Keys.Enter);
		// The second fill is built in its own collection and then swapped in with Clear and
		// AddRange.
		CommandBarItemCollection items = new CommandBarItemCollection();
		items.AddButton("Go To Delegate", delegate { ran = "delegate"; }, Keys.Enter);
		items.AddSeparator();
		items.Add(outline);
		contextMenu.Items.Clear();
		contextMenu.Items.AddRange(items);

		// Only the second fill shows, with outline still disabled.
		Assert.Equal("Go To Delegate|-|&Outline (off)", Open(contextMenu));
		Message enter = KeyDown(Keys.Enter);
		// Enter pressed on the tree reaches the context menu's shortcut and runs Go To Delegate,
		// not the cleared Go To Field Type.
		Assert.True(tree.PreProcessMessage(ref enter));
		Assert.Equal("delegate", ran);
	}

	[Fact]
	public void RemovedLanguageItemNoLongerFollowsTheActiveLanguage()
	{
		LanguageManager languages = new LanguageManager(new ConfigurationManager(), new ServiceContainer());
		CSharpLanguage csharp = new CSharpLanguage();
		languages.AddLanguage(csharp, "C#");
		languages.AddLanguage(new DelphiLanguage(), "Delphi");
		// The C# item, taken before C# is removed.
		CommandBarItem removed = languages.GetLanguageMenuItems(false)[0];
		int changes = 0;
		removed.Changed += delegate { changes++; };
		languages.RemoveLanguage(csharp);
		languages.ActiveLanguage = languages.FindLanguage(typeof(DelphiLanguage));
		// After RemoveLanguage, changing the active language must raise no Changed event on the
		// removed item.
		Assert.Equal(0, changes);
	}
}
