/*
 * Checks that formatter and documentation output shown in an HTML view becomes a LinkLabel's text,
 * and that its links are routed by kind. A urn:object link to a member raises the viewer's
 * Navigate, and a urn:member link raises the documentation control's Navigating with the key.
 * Neither kind makes the inner HtmlBrowser navigate, while a plain link does. Pump drives the
 * message loop until the view shows the expected text, and Click raises one link's click.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Reflector.Html;
using Reflector.Library;
using Reflector.UserInterface;
using Xunit;

public class HtmlViewTests
{
	[Fact]
	public void ViewerShowsTheDeclarationAndHandlesItsLinks()
	{
		// The one real member reference; it is the only object the viewer's Navigate handler
		// should ever receive.
		MethodInfo method = typeof(ArrayList).GetMethod("Add");
		HtmlFormatter formatter = new HtmlFormatter();
		formatter.Write("public ");
		// References appear to be numbered in the order they are written, so this one is clicked
		// as urn:object:1 and the one below as urn:object:2.
		formatter.WriteReference("Add", "ArrayList.Add", method);
		formatter.Write("(");
		// Its value is a plain string, not a member, so clicking it must add nothing to members;
		// the odd display text is written as it stands.
		formatter.WriteReference("item", "<>f__am$cache0 : Func`2", "not a member");
		formatter.Write(")");
		// The property is written as "Name: value" into the same view text.
		formatter.WriteProperty("Name", "System.Collections.ArrayList.Add");

		using (Form form = new Form())
		{
			HtmlFormatterViewer viewer = new HtmlFormatterViewer();
			ArrayList members = new ArrayList();
			viewer.Navigate += delegate(object sender, MemberEventArgs e) { members.Add(e.Member); };
			viewer.HtmlFormatter = formatter;
			form.Controls.Add(viewer);
			form.Show();
			LinkLabel view = Pump(form, "public Add(item)");
			Assert.Contains("Name: System.Collections.ArrayList.Add", view.Text);

			// The test relies on the browser being the viewer's first child control.
			HtmlBrowser browser = (HtmlBrowser) viewer.Controls[0];
			ArrayList loaded = new ArrayList();
			browser.Navigated += delegate(object sender, HtmlBrowserNavigatedEventArgs e) { loaded.Add(e.Url); };
			Click(view, "urn:object:1");
			Click(view, "urn:object:2");
			Assert.Equal(new object[] { method }, members.ToArray());
			// Empty because urn:object links are handled by the viewer and never loaded by the
			// browser.
			Assert.Empty(loaded);

			string other = Path.GetTempFileName();
			// Replacing the body with a link to an existing temp file gives a link that is not in
			// urn form.
			browser.Document.Body.InnerHtml = "<a href='" + other + "'>other</a>";
			Click(Pump(form, "other"), other);
			File.Delete(other);
			Assert.Equal(new object[] { other }, loaded.ToArray());
			// Still one member: the plain link went only to the browser's Navigated, not to
			// Navigate.
			Assert.Single(members);
		}
	}

	[Fact]
	public void DocumentationMemberLinkIsNotFollowed()
	{
		using (Form form = new Form())
		{
			DocumentationControl control = new DocumentationControl();
			ArrayList keys = new ArrayList();
			control.Navigating += delegate(object sender, MemberKeyEventArgs e) { keys.Add(e.MemberKey); };
			// The cref is shown by its short name, which is why the text waited for below is "Uses
			// String.".
			control.Documentation = "<member name='T:A'><summary>Uses <see cref='T:System.String'/>.</summary></member>";
			form.Controls.Add(control);
			form.Show();
			LinkLabel view = Pump(form, "Uses String.");

			ArrayList loaded = new ArrayList();
			((HtmlBrowser) control.Controls[0]).Navigated += delegate(object sender, HtmlBrowserNavigatedEventArgs e) { loaded.Add(e.Url); };
			// The link carries the cref as urn:member:<key>; the handler gets the bare key and the
			// browser stays put.
			Click(view, "urn:member:T:System.String");
			Assert.Equal(new object[] { "T:System.String" }, keys.ToArray());
			Assert.Empty(loaded);
		}
	}

	/// <summary>
	/// Runs the message loop, going idle after each pass as Application.Run does, until the
	/// browser's view shows the text.
	/// </summary>
	internal static LinkLabel Pump(Control control, string text)
	{
		LinkLabel view = null;
		Driver.Until(delegate
		{
			// Raising Idle by hand lets work the view defers to idle time run, since no
			// Application.Run loop is active.
			Application.RaiseIdle(EventArgs.Empty);
			// The LinkLabel may not exist yet on early passes, hence the null check.
			view = Driver.Find<LinkLabel>(control);
			return (view != null) && view.Text.Contains(text);
		});
		return view;
	}

	private static void Click(LinkLabel view, string url)
	{
		foreach (LinkLabel.Link link in view.Links)
		{
			if ((string) link.LinkData == url)
			{
				// OnLinkClicked is protected, so reflection calls it with the matching link, as a
				// real click would.
				typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(view, new object[] { new LinkLabelLinkClickedEventArgs(link) });
				return;
			}
		}
		// No link carries that URL, so the test fails with the URL as the message.
		throw new ArgumentException(url);
	}
}
