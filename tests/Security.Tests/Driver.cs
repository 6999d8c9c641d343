using System;
using System.Collections;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Reflector.UserInterface;
using Xunit;

/// <summary>
/// Test helper: works the program as a person would, through its menus, the tree's context keys
/// and its modal dialogs. Dialog steps run in order from a timer, which keeps ticking inside the
/// dialogs' own message loops; after 30 seconds every modal dialog is cancelled, so no test hangs.
/// </summary>
internal sealed class Driver
{
	private readonly Queue steps = new Queue();

	/// <summary>
	/// Adds a step: once a form with this title shows, act works it and returns true when done.
	/// </summary>
	public Driver Then(string title, Func<Form, bool> act)
	{
		this.steps.Enqueue(new object[] { title, act });
		return this;
	}

	/// <summary>
	/// Runs the action that opens the dialogs, then checks that every step was reached.
	/// </summary>
	public void Run(Action open)
	{
		DateTime end = DateTime.Now.AddSeconds(30);
		System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
		timer.Interval = 100;
		timer.Tick += delegate
		{
			foreach (Form form in new ArrayList(Application.OpenForms))
			{
				if (DateTime.Now > end && form.Modal)
				{
					form.DialogResult = DialogResult.Cancel;
				}
				else if (this.steps.Count != 0 && form.Visible && form.Text == (string) ((object[]) this.steps.Peek())[0])
				{
					if (((Func<Form, bool>) ((object[]) this.steps.Peek())[1])(form))
					{
						this.steps.Dequeue();
					}
					return;
				}
			}
		};
		timer.Start();
		try
		{
			open();
			Application.DoEvents();
		}
		finally
		{
			timer.Dispose();
		}
		Assert.Empty(this.steps);
	}

	/// <summary>
	/// A step that clicks the button once the current tick is over, so a dialog it opens runs in
	/// a message loop of its own.
	/// </summary>
	public static Func<Form, bool> Click(string button)
	{
		return delegate(Form form)
		{
			form.BeginInvoke(new MethodInvoker(Find<Button>(form, delegate(Button b) { return b.Text == button; }).PerformClick));
			return true;
		};
	}

	/// <summary>
	/// A step for a file dialog (Mono's) that opens in the directory: once its list has shown the
	/// file for a few ticks, so its listing and thumbnail threads are done (closing it while they
	/// run deadlocks or crashes; hence also a directory without images), it types the names and
	/// accepts them.
	/// </summary>
	public static Func<Form, bool> Choose(string directory, string shown, string names)
	{
		typeof(Form).Assembly.GetType("System.Windows.Forms.MWFConfig").GetMethod("SetValue").Invoke(null, new object[] { "FileDialog", "LastFolder", directory });
		int seen = 0;
		return delegate(Form form)
		{
			if (Find<ListView>(form, delegate(ListView view) { return view.FindItemWithText(shown) != null; }) == null || ++seen < 3)
			{
				return false;
			}
			Find<ComboBox>(form, delegate(ComboBox box) { return box.DropDownStyle == ComboBoxStyle.DropDown; }).Text = names;
			((Button) form.AcceptButton).PerformClick();
			return true;
		};
	}

	/// <summary>
	/// The first control of the type under root, depth first, that matches.
	/// </summary>
	public static T Find<T>(Control root, Predicate<T> match) where T : Control
	{
		foreach (Control control in root.Controls)
		{
			T found = control as T;
			if (found == null || !match(found))
			{
				found = Find<T>(control, match);
			}
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}

	/// <summary>
	/// The first control of the type under root, depth first.
	/// </summary>
	public static T Find<T>(Control root) where T : Control
	{
		return Find<T>(root, delegate(T control) { return true; });
	}

	/// <summary>
	/// Opens a title of the window's menu bar and returns its first entry whose text starts with entry.
	/// </summary>
	public static MenuItem Menu(Form window, string title, string entry)
	{
		foreach (MenuItem menu in window.Menu.MenuItems)
		{
			if (menu.Text == title)
			{
				typeof(MenuItem).GetMethod("OnPopup", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(menu, new object[] { EventArgs.Empty });
				foreach (MenuItem item in menu.MenuItems)
				{
					if (item.Text.StartsWith(entry))
					{
						return item;
					}
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Selects the tree node at the path of node texts, expanding each node on the way.
	/// </summary>
	public static TreeNode Select(ProgramFixture program, params string[] path)
	{
		TreeView tree = (TreeView) program.Get<Reflector.Browser.IBrowser>();
		TreeNode node = null;
		foreach (string text in path)
		{
			TreeNodeCollection nodes = node == null ? tree.Nodes : node.Nodes;
			if (node != null)
			{
				node.Expand();
			}
			node = null;
			foreach (TreeNode child in nodes)
			{
				node = node ?? (child.Text == text ? child : null);
			}
			Assert.True(node != null, text + " is not in the tree");
		}
		return Select(program, node);
	}

	/// <summary>
	/// Selects the tree node.
	/// </summary>
	public static TreeNode Select(ProgramFixture program, TreeNode node)
	{
		((TreeView) program.Get<Reflector.Browser.IBrowser>()).SelectedNode = node;
		return node;
	}

	/// <summary>
	/// Clicks the entry of the tree's context menu.
	/// </summary>
	public static void Context(ProgramFixture program, string entry)
	{
		foreach (CommandBarItem item in ContextMenu(program).Items)
		{
			if (item.Text == entry)
			{
				item.PerformClick(item, EventArgs.Empty);
				return;
			}
		}
		Assert.Fail(entry + " is not in the context menu");
	}

	/// <summary>
	/// Presses a shortcut of the tree's context menu, as its ProcessCmdKey does.
	/// </summary>
	public static void Key(ProgramFixture program, Keys keys)
	{
		Assert.True(ContextMenu(program).Items.PerformShortcut(keys), keys + " is not in the context menu");
	}

	private static CommandBarContextMenu ContextMenu(ProgramFixture program)
	{
		return (CommandBarContextMenu) ((Control) program.Get<Reflector.Browser.IBrowser>()).ContextMenu;
	}

	/// <summary>
	/// Opens the assembly file, as File > Open does with each file chosen.
	/// </summary>
	public static void Open(ProgramFixture program, string file)
	{
		program.Get<Reflector.Reflection.IAssemblyManager>().OpenAssembly(program.Get<Reflector.Reflection.IAssemblyLoader>().LoadAssemblyFile(file));
	}

	/// <summary>
	/// Pumps messages until the condition holds, for at most ten seconds.
	/// </summary>
	public static void Until(Func<bool> condition)
	{
		DateTime end = DateTime.Now.AddSeconds(10);
		while (!condition() && DateTime.Now < end)
		{
			Application.DoEvents();
			Thread.Sleep(20);
		}
		Assert.True(condition());
	}

	/// <summary>
	/// The text an HtmlFormatterViewer shows: its HTML without tags, a line to each line break.
	/// </summary>
	public static string Text(Control viewer)
	{
		string html = ((HtmlFormatterViewer) viewer).HtmlFormatter.ToHtml().Replace("<br/>", "\n");
		return WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", string.Empty));
	}
}
