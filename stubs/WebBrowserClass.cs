// Stand-in for the embedded browser engine (the COM web browser object that HtmlBrowser hosts
// through WebBrowserSite), which this machine lacks. A plain managed class: it shows a page as
// plain text with its links clickable, loads file addresses, and raises the browser's events on
// the sinks advised to it. It is also its own document and body.
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Reflector.Html;

namespace HostInterop
{
	public class WebBrowserClass : IUnknown, IOleObject, IOleInPlaceObject, IOleInPlaceActiveObject, IWebBrowser2, IHTMLDocument2, IHTMLElement, IConnectionPointContainer
	{
		private ConnectionPoint events = new ConnectionPoint();
		private ConnectionPoint events2 = new ConnectionPoint();
		private FlowLayoutPanel view = null;
		private ArrayList labels = new ArrayList();
		private string body = null;
		private string text = string.Empty;

		public void SetClientSite(IOleClientSite site)
		{
		}

		public void Close(int saveOption)
		{
			if (this.view != null)
			{
				this.view.Dispose();
				this.view = null;
			}
		}

		/// <summary>
		/// The show verb (-1) puts the view into the parent window; other verbs do nothing.
		/// </summary>
		public void DoVerb(int verb, IntPtr message, IOleClientSite activeSite, int index, IntPtr hwndParent, RECT posRect)
		{
			if ((verb == -1) && (this.view == null))
			{
				this.view = new FlowLayoutPanel();
				this.view.FlowDirection = FlowDirection.TopDown;
				this.view.WrapContents = false;
				this.view.AutoScroll = true;
				this.view.BackColor = System.Drawing.SystemColors.Window;
				this.view.Controls.AddRange((Control[]) this.labels.ToArray(typeof(Control)));
				this.SetObjectRects(posRect, posRect);
				Control.FromHandle(hwndParent).Controls.Add(this.view);
			}
		}

		public void UIDeactivate()
		{
		}

		public void SetObjectRects(RECT pos, RECT clip)
		{
			if (this.view != null)
			{
				this.view.SetBounds(pos.Left, pos.Top, pos.Right - pos.Left, pos.Bottom - pos.Top);
			}
		}

		/// <summary>
		/// Ctrl+C copies the page's text; every other key is left to the host (1).
		/// </summary>
		public int TranslateAccelerator(MSG message)
		{
			if ((message.Message == 0x100) && ((Keys) message.WParam.ToInt32() == Keys.C) && (Control.ModifierKeys == Keys.Control))
			{
				Clipboard.SetDataObject(this.text);
				return 0;
			}
			return 1;
		}

		public void Navigate(string url, ref object flags, ref object targetFrameName, ref object postData, ref object headers)
		{
			bool cancel = false;
			foreach (IWebBrowserEvents sink in this.events.Sinks)
			{
				sink.BeforeNavigate(url, 0, null, ref postData, null, ref cancel);
			}
			if (cancel)
			{
				return;
			}

			Uri uri;
			string html = "<p>The address <b>" + WebUtility.HtmlEncode(url) + "</b> could not be loaded.</p>";
			if (Uri.TryCreate(url, UriKind.Absolute, out uri) && uri.IsFile && File.Exists(uri.LocalPath))
			{
				html = File.ReadAllText(uri.LocalPath);
			}
			Match match = Regex.Match(html, "<body[^>]*>(.*?)(</body>|$)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
			this.InnerHtml = match.Success ? match.Groups[1].Value : html;

			foreach (IWebBrowserEvents sink in this.events.Sinks)
			{
				sink.NavigateComplete(url);
			}
			foreach (IWebBrowserEvents2 sink in this.events2.Sinks)
			{
				sink.DocumentComplete(this, ref url);
			}
		}

		public object Document
		{
			get { return (this.body != null) ? this : null; }
		}

		public IHTMLElement Body
		{
			get { return this; }
		}

		/// <summary>
		/// Renders the body as text: block elements and br break lines, nested tables, lists,
		/// blockquote and dd indent them, style and script are skipped, and each a with an href
		/// becomes a link.
		/// </summary>
		public string InnerHtml
		{
			set
			{
				this.body = value;
				StringBuilder text = new StringBuilder();
				ArrayList links = new ArrayList();
				int lineStart = 0, indent = 0, tables = 0, hidden = 0, pre = 0, linkStart = 0;
				string href = null;
				foreach (Match m in Regex.Matches(value, "<(/?)(\\w+)([^>]*)>|<!--.*?-->|[^<]+|<", RegexOptions.Singleline))
				{
					string name = m.Groups[2].Value.ToLowerInvariant();
					int open = (m.Groups[1].Value.Length == 0) ? 1 : -1;
					if (!m.Groups[2].Success)
					{
						string s = (pre > 0) ? m.Value : Regex.Replace(m.Value, "\\s+", " ");
						if (text.Length == lineStart)
						{
							s = s.TrimStart(' ');
						}
						if ((hidden == 0) && (s.Length != 0) && !s.StartsWith("<!--"))
						{
							if (text.Length == lineStart)
							{
								text.Append(' ', Math.Max(indent, 0) * 4);
							}
							text.Append(WebUtility.HtmlDecode(s));
						}
					}
					else if (m.Groups[3].Value.EndsWith("/") && (name != "br"))
					{
						continue;
					}
					else if ((name == "style") || (name == "script") || (name == "title"))
					{
						hidden += open;
					}
					else if (name == "a")
					{
						if ((open < 0) && (href != null) && (text.Length > linkStart))
						{
							links.Add(new LinkLabel.Link(linkStart, text.Length - linkStart, href));
						}
						Match h = Regex.Match(m.Groups[3].Value, "href\\s*=\\s*(\"([^\"]*)\"|'([^']*)'|([^\\s>]+))", RegexOptions.IgnoreCase);
						href = ((open > 0) && h.Success) ? WebUtility.HtmlDecode(h.Groups[2].Value + h.Groups[3].Value + h.Groups[4].Value) : null;
						linkStart = text.Length;
					}
					else if ((name == "td") || (name == "th"))
					{
						if ((open > 0) && (text.Length > lineStart))
						{
							text.Append(' ');
						}
					}
					else if ((name == "br") || Regex.IsMatch(name, "^(p|div|h\\d|tr|dl|dt|dd|li|ul|ol|blockquote|pre|table)$"))
					{
						if ((name == "br") || (text.Length > lineStart))
						{
							text.Append('\n');
							lineStart = text.Length;
						}
						if (name == "pre")
						{
							pre += open;
						}
						else if (name == "table")
						{
							// The outermost table does not indent; each one nested in it does.
							if ((open > 0) ? (++tables > 1) : (tables-- > 1))
							{
								indent += open;
							}
						}
						else if (Regex.IsMatch(name, "^(dd|ul|ol|blockquote)$"))
						{
							indent += open;
						}
					}
				}
				// Mono's LinkLabel measures the pieces of its text (each line, each link and the text
				// between) in one call that takes at most 32, and keeps the index of its focused link
				// when its links change; so each page goes into new labels of a few lines each.
				this.text = text.ToString();
				foreach (LinkLabel label in this.labels)
				{
					label.Dispose();
				}
				this.labels.Clear();
				int start = 0, end = 0, pieces = 0;
				foreach (string line in this.text.Split('\n'))
				{
					int count = 1;
					foreach (LinkLabel.Link link in links)
					{
						count += ((link.Start >= end) && (link.Start <= end + line.Length)) ? 2 : 0;
					}
					if ((pieces > 0) && (pieces + count > 30))
					{
						this.AddLabel(start, end - 1, links);
						start = end;
						pieces = 0;
					}
					pieces += count;
					end += line.Length + 1;
				}
				this.AddLabel(start, this.text.Length, links);
			}
		}

		/// <summary>
		/// Shows the text from start to end in a label of its own with the links that start in it,
		/// at most 14 (a single line with more keeps the rest as plain text).
		/// </summary>
		private void AddLabel(int start, int end, ArrayList links)
		{
			// Blank text gets no label: a label of no width gives Mono's scroll bars a negative range.
			if (this.text.Substring(start, end - start).Trim().Length == 0)
			{
				return;
			}
			LinkLabel label = new PageLabel();
			label.AutoSize = true;
			label.Margin = Padding.Empty;
			label.LinkClicked += new LinkLabelLinkClickedEventHandler(this.OnLinkClicked);
			label.Text = this.text.Substring(start, end - start);
			label.Links.Clear();
			foreach (LinkLabel.Link link in links)
			{
				if ((link.Start >= start) && (link.Start < end) && (label.Links.Count < 14))
				{
					label.Links.Add(link.Start - start, Math.Min(link.Length, end - link.Start), link.LinkData);
				}
			}
			this.labels.Add(label);
			if (this.view != null)
			{
				this.view.Controls.Add(label);
			}
		}

		public void FindConnectionPoint(ref Guid iid, out IConnectionPoint connectionPoint)
		{
			connectionPoint = (iid == typeof(IWebBrowserEvents2).GUID) ? this.events2 : this.events;
		}

		private void OnLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			object empty = null;
			this.Navigate((string) e.Link.LinkData, ref empty, ref empty, ref empty, ref empty);
		}

		/// <summary>
		/// A label as wide as its longest line: the panel offers its own width, which would wrap
		/// the lines.
		/// </summary>
		private class PageLabel : LinkLabel
		{
			public override System.Drawing.Size GetPreferredSize(System.Drawing.Size proposedSize)
			{
				return base.GetPreferredSize(System.Drawing.Size.Empty);
			}
		}

		/// <summary>
		/// The sinks advised for one event interface.
		/// </summary>
		private class ConnectionPoint : IConnectionPoint
		{
			private Hashtable sinks = new Hashtable();
			private int cookies = 0;

			/// <summary>
			/// A copy, so a sink may unadvise while an event is raised.
			/// </summary>
			public ArrayList Sinks
			{
				get { return new ArrayList(this.sinks.Values); }
			}

			public void Advise(object sink, out int cookie)
			{
				cookie = ++this.cookies;
				this.sinks[cookie] = sink;
			}

			public void Unadvise(int cookie)
			{
				this.sinks.Remove(cookie);
			}
		}
	}
}
