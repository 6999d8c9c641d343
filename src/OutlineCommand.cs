/*
 * Shows an outline of the types under the selected browser node in a tool window, rendered by the
 * active language into an HTML formatter. Setting Site records the active site and moves the
 * ActiveNodeChanged subscription to the new site's browser. Execute opens the window and renders;
 * afterwards only a newly selected Type refreshes it, and clicking an entry selects that member in
 * the browser.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using Reflector;
using Reflector.ComponentModel;
using Reflector.Library;
using Reflector.Browser;
using Reflector.Reflection;
using Reflector.UserInterface;

internal class OutlineCommand : Command
{
	HtmlFormatterViewer outlineControl = null;
	ISite activeSite = null;

	public override ISite Site
	{
		get { return base.Site; }
		set
		{
			base.Site = value;
			// Must follow base.Site so the browser subscription moves with each site change,
			// including removal.
			this.SetSite(value);
		}
	}

	public override bool IsEnabled
	{
		get { return this.HasTypeNodeValue(); }
	}

	public override void Execute()
	{
		this.ShowOutline();
		this.UpdateOutline();
	}

	ISite ActiveSite
	{
		get { return this.activeSite; }
	}

	private void SetSite(ISite value)
	{
		// Detaching from the old browser first keeps a re-sited command from receiving each change
		// twice.
		if (this.activeSite != null)
		{
			IBrowser browser = (IBrowser) this.ActiveSite.GetService(typeof(IBrowser));
			browser.ActiveNodeChanged -= new EventHandler(this.OnBrowserNodeChanged);
		}

		this.activeSite = value;

		if (this.activeSite != null)
		{
			IBrowser browser = (IBrowser) this.ActiveSite.GetService(typeof(IBrowser));
			browser.ActiveNodeChanged += new EventHandler(this.OnBrowserNodeChanged);
		}
	}

	private void ShowOutline()
	{
		// Built once so its handlers are attached a single time; the Tahoma 8.25 font is set only
		// at creation.
		if (this.outlineControl == null)
		{
			this.outlineControl = new Reflector.UserInterface.HtmlFormatterViewer();
			this.outlineControl.Font = new Font("Tahoma", 8.25F);
			this.outlineControl.Navigate += new Reflector.UserInterface.MemberEventHandler(this.OnNavigating);
			this.outlineControl.ParentChanged += new EventHandler(this.OnParentChanged);
		}

		IToolWindow toolWindow = (IToolWindow) this.ActiveSite.GetService(typeof(IToolWindow));
		toolWindow.Open(this.outlineControl, "Outline");
	}

	private void HideOutline()
	{
		IToolWindow toolWindow = (IToolWindow) this.ActiveSite.GetService(typeof(IToolWindow));
		toolWindow.Close();
	}

	private bool HasTypeNodeValue()
	{
		IBrowser viewManager = (IBrowser) this.ActiveSite.GetService(typeof(IBrowser));
		IBrowserNode node = viewManager.ActiveNode;

		// Namespace nodes are matched by node type, since their value is none of the reflection
		// types checked.
		return (node != null && node.Value != null && 
			(node.Value is Type || node.Value is Module || node.Value is IAssembly || node is NamespaceNode));
	}

	private void UpdateOutline()
	{
		ILanguageManager languageManager = (ILanguageManager) this.ActiveSite.GetService(typeof(ILanguageManager));
		ILanguage language = languageManager.ActiveLanguage;
		
		IBrowser viewManager = (IBrowser) this.ActiveSite.GetService(typeof(IBrowser));
		// GetTypes needs both the node and its value, because a namespace is recognised by the
		// node and the other kinds by the value.
		Type[] types = this.GetTypes(viewManager.ActiveNode, viewManager.ActiveNode.Value);

		Reflector.Library.HtmlFormatter formatter = new Reflector.Library.HtmlFormatter();
		// The language writes into a fresh formatter each time, which then replaces the control's
		// whole content.
		language.TypeView(formatter, types);
		this.outlineControl.HtmlFormatter = formatter;
	}
	
	private Type[] GetTypes(object node, object nodeValue)
	{
		// Checks run Type, Module, IAssembly, then namespace node; an assembly wrapper with no
		// loaded Assembly yields an empty array, and anything else throws NotSupportedException
		// naming both runtime types.
		Type type = nodeValue as Type;
		if (type != null)
		{
			return new Type[] {type};
		}

		Module module = nodeValue as Module;
		if (module != null)
		{
			return module.GetTypes();
		}

		IAssembly assembly = nodeValue as IAssembly;
		if (assembly != null)
		{
			if (assembly.Assembly != null)
			{
				return assembly.Assembly.GetTypes();
			}
			
			return new Type[0];
		}

		NamespaceNode namespaceNode = node as NamespaceNode;
		if (namespaceNode != null)
		{
			return namespaceNode.GetTypes();
		}

		throw new NotSupportedException("Node: " + node.GetType().FullName + ", Value: " + nodeValue.GetType().FullName);
	}
	
	private void OnBrowserNodeChanged(object sender, EventArgs e)
	{
		if (this.outlineControl != null && this.outlineControl.Parent != null && this.outlineControl.Visible)
		{
			IBrowser viewManager = (IBrowser) this.ActiveSite.GetService(typeof(IBrowser));
			IBrowserNode node = viewManager.ActiveNode;
			
			// Module, assembly and namespace selections leave the current outline in place; only a
			// Type triggers a new render.
			if (node != null && node.Value != null && node.Value is Type)
			{
				this.UpdateOutline();
			}
		}
	}

	private void OnNavigating(object sender, Reflector.UserInterface.MemberEventArgs e)
	{
		IBrowser viewManager = (IBrowser) this.ActiveSite.GetService(typeof(IBrowser));
		viewManager.GoToMember(e.Member);
	}

	private void OnParentChanged(object sender, EventArgs e)
	{
		// An empty formatter blanks the outline once the control leaves its window, and Execute
		// fills it again next time.
		if (this.outlineControl.Parent == null)
		{
			this.outlineControl.HtmlFormatter = new Reflector.Library.HtmlFormatter();
		}
	}
}
