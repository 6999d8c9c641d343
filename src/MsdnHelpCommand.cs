/*
 * Opens the reference help page for the selected namespace, type or member. Execute builds a
 * relative topic path from the selection's names, then looks in the local machine registry for an
 * installed help collection. If one is found the page opens in an embedded HTML browser tool
 * window; otherwise the online library address with an ".asp" suffix is passed to Process.Start.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Security.Permissions;
using System.Text;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Reflector;
using Reflector.ComponentModel;
using Reflector.Library;
using Reflector.Browser;
using Reflector.Reflection;
using Reflector.Html;

internal class MsdnHelpCommand : Command
{
	HtmlBrowser htmlViewer = null;

	public override bool IsEnabled
	{
		get
		{
			IBrowser viewManager = (IBrowser) this.Site.GetService(typeof(IBrowser));
			IBrowserNode node = viewManager.ActiveNode;

			if (node != null && node.Value != null)
			{
				return (node.Value is MemberInfo || node is NamespaceNode);
			}

			return false;
		}
	}

	public override void Execute()
	{
		// Paths take the form "/cpref/html/frlrf" plus a name part: namespace System.Collections
		// gives "/cpref/html/frlrfSystemCollections", type System.Collections.ArrayList gives
		// "/cpref/html/frlrfsystemcollectionsarraylistclasstopic".
		StringBuilder path = new StringBuilder();
		path.Append("/cpref/html/");
		path.Append("frlrf");

		IBrowser viewManager = (IBrowser) this.Site.GetService(typeof(IBrowser));
		IBrowserNode node = viewManager.ActiveNode;
		
		if (node is NamespaceNode)
		{
			string text = ((NamespaceInfo) node.Value).Name;
			// Namespace names keep their letter case; only type names are lower-cased.
			text = text.Replace(".", "");

			path.Append(text);
		}
		else
		{
			// Only a MemberInfo can reach here, as IsEnabled admits MemberInfo values or namespace
			// nodes.
			MemberInfo memberInfo = (MemberInfo) viewManager.ActiveNode.Value;
			path.Append(this.GetShortTypeName(memberInfo));
			path.Append("topic");
		}

		string baseUrl = this.GetBaseUrl();
		if (baseUrl != null)
		{
			if (this.htmlViewer == null)
			{
				this.htmlViewer = new Reflector.Html.HtmlBrowser();
			}
			
			IToolWindow toolWindow = (IToolWindow) this.Site.GetService(typeof(IToolWindow));
			toolWindow.Open(this.htmlViewer, "MSDN Help");
			
			this.htmlViewer.Navigate(baseUrl + path.ToString() + ".htm");
		}
		else
		{
			Process.Start("http://msdn.microsoft.com/library/en-us" + path.ToString() + ".asp");
		}
	}

	private string GetBaseUrl()
	{
		// Tried in order, and the first key holding a matching value wins, so earlier entries take
		// priority when several are installed.
		RegistryHelpLocator[] infos = new RegistryHelpLocator[]
		{
			new RegistryHelpLocator("Software\\Microsoft\\MSDN\\7.0\\Help", "ms-help://ms.netframeworksdk"), 
			new RegistryHelpLocator("Software\\Microsoft\\MSDN\\7.0\\Help", "ms-help://ms.vscc", "/ms.msdnvs"), 
			new RegistryHelpLocator("Software\\Microsoft\\MSDN\\7.1\\Help", "ms-help://ms.netframeworksdk"), 
			new RegistryHelpLocator("Software\\Microsoft\\MSDN\\7.1\\Help", "ms-help://ms.vscc", "/ms.msdnvs"), 
			new RegistryHelpLocator("Software\\Microsoft\\MSDN\\8.0\\Help", "ms-help://ms.windows.netframework"), 
			new RegistryHelpLocator("Software\\Microsoft\\MSDN\\8.0\\Help", "ms-help://ms.vscc", "/ms.msdnvs"), 
		};

		foreach(RegistryHelpLocator info in infos)
		{
			string value = info.GetHelpUrl();
			if (value != null)
			{
				return value;
			}
		}

		return null;
	}

	private string GetShortTypeName(Type type)
	{
		if (type != null)
		{
			string name = type.FullName;
			name = name.Replace(".", "");
			name = name.Replace("+", "");
			// Invariant lower-casing gives the same name on every system locale; "+" is dropped so
			// a nested type's name runs on from its outer type's.
			name = name.ToLower(CultureInfo.InvariantCulture);
			
			return name + "class";
		}

		return string.Empty;
	}

	private string GetShortTypeName(MemberInfo memberInfo)
	{
		Type type = memberInfo as Type;
		if (type != null)
		{
			return this.GetShortTypeName(type);
		}
		
		FieldInfo fieldInfo = memberInfo as FieldInfo;
		// An enum constant has its enum as its field type, so it maps to the enum's own page
		// rather than a member page.
		if (fieldInfo != null && fieldInfo.DeclaringType == fieldInfo.FieldType && fieldInfo.DeclaringType.IsEnum)
		{
			return this.GetShortTypeName(memberInfo.DeclaringType);
		}

		// Method Add on System.Collections.ArrayList gives "systemcollectionsarraylistclassAdd",
		// keeping the member's case; Execute then appends "topic".
		string typeName = this.GetShortTypeName(memberInfo.DeclaringType);
		string memberName = memberInfo.Name.Replace(".", "");
		
		return typeName + memberName;
	}

	class RegistryHelpLocator
	{
		private string registryKey;
		private string propertyName;
		private string urlSuffix;

		public RegistryHelpLocator(string registryKey, string propertyName, string urlSuffix)
		{
			this.registryKey = registryKey;
			this.propertyName = propertyName;
			this.urlSuffix = urlSuffix;
		}

		public RegistryHelpLocator(string registryKey, string propertyName) : this(registryKey, propertyName, string.Empty)
		{
		}

		public string GetHelpUrl()
		{
			RegistryKey key = Registry.LocalMachine.OpenSubKey(this.registryKey);
			
			if (key != null)
			{
				// Value names are compared lower-cased against the prefix, but the original name
				// is returned with the suffix appended.
				foreach(string s in key.GetValueNames())
				{
					string name = s.ToLower(CultureInfo.InvariantCulture);
					if (name.StartsWith(this.propertyName) == true)
					{
						// The key is closed on both the match and the no-match path.
						key.Close();
						return s + this.urlSuffix;
					}
				}
				key.Close();
			}
			
			return null;
		}
	}
}
