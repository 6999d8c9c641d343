/*
 * An HtmlBrowser renders an XML documentation comment as styled HTML, and clicks on member links
 * are turned into a Navigating event that carries a member key. The constructor loads a fixed page
 * with a stylesheet and an empty body. Setting Documentation parses the XML, runs the nested
 * DocumentationWriter over it and replaces the body's inner HTML. If the browser has no body yet,
 * the value is only stored; the Navigated handler reassigns the property so it renders once a page
 * is loaded. DocumentationWriter maps element names to TagKind through a table in LookupTables
 * that is built once and shared. Its cross-reference links use a "urn:member:" URL, which the
 * Navigating handler intercepts instead of loading.
 */
using System;
using System.Drawing.Design;
using System.Windows.Forms;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Net;
using System.Collections;
using Reflector.Html;
using Reflector.CodeModel;
using Reflector.Reflection;

namespace Reflector.UserInterface
{
	/// <summary>
	/// Fills its parent and is skipped by Tab. All content is shown by the hosted browser.
	/// </summary>
	public class DocumentationControl : System.Windows.Forms.Control
	{
		/// <summary>
		/// Raised with the text that follows "urn:member:" when the user clicks a cross-reference
		/// link.
		/// </summary>
		public event MemberKeyEventHandler Navigating;

        private HtmlBrowser browser = new HtmlBrowser();
        /// <summary>
        /// Holds the last value assigned, even one that could not yet be rendered, so it can be
        /// rendered later.
        /// </summary>
        private string documentation = string.Empty;

		public DocumentationControl()
		{
            this.TabStop = false;
            this.Dock = DockStyle.Fill;

            // The stylesheet lives in the head and is never rewritten. Later updates replace only
            // the body's inner HTML, so every rendering keeps these styles.
            StringWriter documentText = new StringWriter(CultureInfo.InvariantCulture);
            documentText.Write("<html><head><style>");
            documentText.Write("body { background: #ffffff; color: #000000; font-family: Verdana, Arial, Helvetica; font-size: 70%; width: 100%; }");
            documentText.Write("dl { margin-top: 0em; padding-left: 1px; }");
            documentText.Write("dd { margin-bottom: 0em; margin-left: 1.5em; }");
            documentText.Write("dt { margin-top: .5em; }");
            documentText.Write("a:link { color: #0000ff }");
            documentText.Write("a:visited { color: #0000ff }");
            documentText.Write("a:hover { color: #3165ff }");
            documentText.Write("p { margin-top: .5em; margin-bottom: .5em; }");
            documentText.Write("h1, h2, h3, h4 { font-family: Verdana, Arial, Helvetica; margin-bottom: .4em; margin-top: 1em; font-weight: bold; }");
            documentText.Write("h1 { font-size: 150%; margin-top: 0em; }");
            documentText.Write("h2 { font-size: 120%; }");
            documentText.Write("h3 { font-size: 110%; }");
            documentText.Write("h4 { font-size: 100%; }");
            documentText.Write("table { width: 100%; margin-top: .6em; margin-bottom: .3em; font-size: 100%; background-color: #999999; }");
            documentText.Write(".standard { border-width: 1px 1px 0px 0px; border-style: solid; border-color: #999999; }");
            documentText.Write("table.standard th, table.standard td { border-style: solid; border-width: 0px 0px 1px 1px; border-style: solid; border-color: #999999; padding: 4px 6px; text-align: left; }");
            documentText.Write("th { background: #cccccc; vertical-align: bottom; }");
            documentText.Write("td { background: #ffffff; vertical-align: top; }");
            documentText.Write("pre { margin-top: .5em; margin-bottom: .5em; }");
            documentText.Write("pre, code, .code { font-family: Monospace, Courier New, Courier; font: 100%; color: #000066; }");
            documentText.Write("pre.syntax { background: #cccccc; padding: 4px 8px; cursor: text; margin-top: 1em; margin-bottom: 1em; color: #000000; border-width: 1px; border-style: solid; border-color: #999999; }");
            documentText.Write(".lang { color: #666666; font-family: Verdana, Arial, Helvetica, font-size: 80%; font-weight: normal; font-style: normal; }");
            documentText.Write("blockquote { margin: .5em 1.5em .5em 1.5em; }");
            documentText.Write("ol, ul { margin: .5em 0em 0em 2em; }");
            documentText.Write("li { margin-bottom: .5em; }");
            documentText.Write("</style></head><body/></html>");

			this.browser.TabStop = false;
			this.browser.Dock = DockStyle.Fill;
            this.browser.DocumentText = documentText.ToString();
			this.browser.Navigating += new HtmlBrowserNavigatingEventHandler(this.OnBrowserNavigating);
			this.browser.Navigated += new HtmlBrowserNavigatedEventHandler(this.OnBrowserNavigated);
			this.Controls.Add(this.browser);
		}

        public string Documentation
		{
			get
			{
				return this.documentation;
			}
			set
			{
				// Stored before the body check so that a value set too early is not lost.
				// OnBrowserNavigated renders it later.
				this.documentation = value;
				if ((this.browser != null) && (this.browser.Document != null) && (this.browser.Document.Body != null))
				{
                    try
                    {
                        XmlDocument document = new XmlDocument();
                        // With no resolver, LoadXml does not fetch external DTDs or entities
                        // referenced by the text.
                        document.XmlResolver = null;
                        // Null, empty or malformed text makes LoadXml throw. The catch below then
                        // shows the exception message in place of the documentation.
                        document.LoadXml(this.documentation);
                        // A new writer is needed for each rendering, because its output buffer is
                        // never cleared.
                        DocumentationWriter visitor = new DocumentationWriter(document);
                        this.browser.Document.Body.InnerHtml = visitor.ToString();
                    }
                    catch (Exception e)
                    {
                        // The message is HTML-encoded so that characters such as < appear as text
                        // instead of markup.
                        this.browser.Document.Body.InnerHtml = WebUtility.HtmlEncode(e.Message);
                    }
					// Processes pending window messages so the browser can repaint with the new
					// body before the setter returns.
					Application.DoEvents();
				}
			}
		}

		#region Event Handlers
		private void OnBrowserNavigated(object sender, HtmlBrowserNavigatedEventArgs e)
		{
			// The self-assignment re-runs the setter, so the stored XML is rendered into the newly
			// loaded document's body.
			this.Documentation = this.Documentation;
		}

		private void OnBrowserNavigating(object sender, HtmlBrowserNavigatingEventArgs e)
		{
			// This prefix must match the one DocumentationWriter puts into its href values.
			const string key = "urn:member:";
			if (e.Url.StartsWith(key))
			{
				// Cancelling stops the browser from trying to load the urn. For example,
				// "urn:member:T:System.String" produces the member key "T:System.String".
				e.Cancel = true;
				string memberKey = e.Url.Substring(key.Length);
				this.OnNavigating(new MemberKeyEventArgs(memberKey));
			}
		}
		#endregion

		#region Raise Events
		protected virtual void OnNavigating(MemberKeyEventArgs e)
		{
			if (Navigating != null){ Navigating(this, e); }
		}
		#endregion

        #region Documentation Visitor
        /// <summary>
        /// Converts one documentation XmlDocument into an HTML fragment. ToString performs the
        /// whole visit and appends to output, so calling it twice on the same instance duplicates
        /// the HTML.
        /// </summary>
        private class DocumentationWriter
        {
            /// <summary>
            /// Values are stored as ints in the shared lookup table and cast back in the switch.
            /// Adding a tag needs an enum member, a table entry and a case.
            /// </summary>
            private enum TagKind
            {
                // root
                member,

                // member
                summary,
                @error,
                returns,
                exception,
                permission,
                para,
                value,
                remarks,
                example,

                // general
                param,
                paramref,
                c,
                code,
                see,
                seealso,
                note,
                list
            }

            private XmlDocument document;
            /// <summary>
            /// Invariant culture keeps any formatting done by the writer independent of the user's
            /// locale.
            /// </summary>
            private TextWriter output = new StringWriter(CultureInfo.InvariantCulture);

            public DocumentationWriter(XmlDocument document)
            {
                this.document = document;
            }

            private void VisitDocument()
            {
                // XPath "member" relative to the document node matches only a root element named
                // member. Any other root produces no output and an empty body.
                this.VisitNodes(document, "member");
            }

            private void VisitNodes(XmlNode node)
            {
                this.VisitNodes(node.ChildNodes);
            }

            /// <summary>
            /// Selects direct children with that element name, in document order.
            /// </summary>
            private void VisitNodes(XmlNode node, string name)
            {
                this.VisitNodes(node.SelectNodes(name));
            }

            /// <summary>
            /// Dispatches each node: recognized elements go to their handler, text nodes are
            /// encoded and written, and everything else produces nothing.
            /// </summary>
            private void VisitNodes(XmlNodeList nodes)
            {
                // The name table is built lazily by the first writer and then reused by every
                // later one, because it is stored in LookupTables.
                if (LookupTables.DocumentationTagKinds == null)
                {
                    // root
                    Hashtable namesArray = new Hashtable(36, 0.5f);
                    namesArray.Add("member", (int)TagKind.member);

                    // member
                    namesArray.Add("summary", (int)TagKind.summary);
                    namesArray.Add("error", (int)TagKind.error);
                    namesArray.Add("returns", (int)TagKind.returns);
                    namesArray.Add("exception", (int)TagKind.exception);
                    namesArray.Add("permission", (int)TagKind.permission);
                    namesArray.Add("para", (int)TagKind.para);
                    namesArray.Add("value", (int)TagKind.value);
                    namesArray.Add("remarks", (int)TagKind.remarks);
                    namesArray.Add("example", (int)TagKind.example);

                    // general
                    namesArray.Add("param", (int)TagKind.param);
                    namesArray.Add("paramref", (int)TagKind.paramref);
                    namesArray.Add("c", (int)TagKind.c);
                    namesArray.Add("code", (int)TagKind.code);
                    namesArray.Add("see", (int)TagKind.see);
                    namesArray.Add("seealso", (int)TagKind.seealso);
                    namesArray.Add("note", (int)TagKind.note);
                    namesArray.Add("list", (int)TagKind.list);
                    LookupTables.DocumentationTagKinds = namesArray;
                }

                foreach (XmlNode node in nodes)
                {
                    XmlElement element = node as XmlElement;
                    if (element != null)
                    {
                        string name = element.Name;
                        // Lookup uses the exact element name, case-sensitive and including any
                        // prefix. So "Summary" or an unlisted tag is skipped together with all its
                        // content.
                        object kind = LookupTables.DocumentationTagKinds[name];
                        if (kind != null)
                        {
                            switch ((TagKind)(int)kind)
                            {
                                #region Root
                                case TagKind.member:
                                    this.VisitMember(element);
                                    break;
                                #endregion
                                #region Members
                                case TagKind.summary:
                                    // Summary text is written with no heading, directly below any
                                    // error section.
                                    this.VisitNodes(element);
                                    break;
                                case TagKind.error:
                                    this.output.Write("<h4>Error</h4>");
                                    this.VisitNodes(element);
                                    break;
                                case TagKind.returns:
                                    this.output.Write("<h4>Return Value</h4>");
                                    this.VisitNodes(element);
                                    break;
                                case TagKind.exception:
                                    // The row pairs a link to the cref target with the element's
                                    // content. It only forms a valid table because VisitMember
                                    // wraps exception rows in a table with a header row.
                                    this.output.Write("<tr valign='top'><td><a href='");
                                    this.output.Write(this.encode("urn:member:" + this.node(element, "@cref")));
                                    this.output.Write("' title='");
                                    this.output.Write(this.encode(MemberKey.GetFullName(this.node(element, "@cref"))));
                                    this.output.Write("'>");
                                    this.output.Write(this.encode(MemberKey.GetName(this.node(element, "@cref"))));
                                    this.output.Write("</a></td><td>");
                                    this.VisitNodes(element);
                                    this.output.Write("</td></tr>");
                                    break;
                                case TagKind.permission:
                                    // Same row layout as exception, placed inside the Permission
                                    // table that VisitMember opens.
                                    this.output.Write("<tr valign='top'><td><a href='");
                                    this.output.Write(this.encode("urn:member:" + this.node(element, "@cref")));
                                    this.output.Write("' title='");
                                    this.output.Write(this.encode(MemberKey.GetFullName(this.node(element, "@cref"))));
                                    this.output.Write("'>");
                                    this.output.Write(this.encode(MemberKey.GetName(this.node(element, "@cref"))));
                                    this.output.Write("</a></td><td>");
                                    this.VisitNodes(element);
                                    this.output.Write("</td></tr>");
                                    break;
                                case TagKind.para:
                                    this.output.Write("<p>");
                                    this.VisitNodes(element);
                                    this.output.Write("</p>");
                                    break;
                                case TagKind.value:
                                    this.output.Write("<h4>Value</h4>");
                                    this.VisitNodes(element);
                                    break;
                                case TagKind.remarks:
                                    this.output.Write("<h4>Remarks</h4>");
                                    this.VisitNodes(element);
                                    break;
                                case TagKind.example:
                                    // No heading here; VisitMember writes a single Example heading
                                    // before all example elements.
                                    this.VisitNodes(element);
                                    break;
                                #endregion
                                #region General
                                case TagKind.param:
                                    // Writes a term/definition pair; VisitMember supplies the
                                    // surrounding dl element.
                                    this.output.Write("<dt><i>");
                                    this.output.Write(this.encode(this.node(element, "@name")));
                                    this.output.Write("</i></dt>");
                                    this.output.Write("<dd>");
                                    this.VisitNodes(element);
                                    this.output.Write("</dd>");
                                    break;
                                case TagKind.paramref:
                                    this.output.Write("<i>");
                                    // Only the name attribute is written; any content inside
                                    // paramref is ignored.
                                    this.output.Write(this.encode(this.node(element, "@name")));
                                    this.output.Write("</i>");
                                    break;
                                case TagKind.c:
                                    this.output.Write("<code>");
                                    this.VisitNodes(element);
                                    this.output.Write("</code>");
                                    break;
                                case TagKind.code:
                                    this.output.Write("<pre class='code'>");
                                    if (this.exists(element, "@lang"))
                                    {
                                        this.output.Write("<span class='lang'>[");
                                        this.output.Write(this.encode(this.node(element, "@lang")));
                                        this.output.Write("]</span><br/>");
                                    }
                                    // "." selects the element itself, so nested markup is
                                    // flattened to its InnerText, encoded, and its line breaks are
                                    // kept by the pre element.
                                    this.output.Write(this.encode(this.node(element, ".")));
                                    this.output.Write("</pre>");
                                    break;
                                case TagKind.see:
                                    this.VisitSee(element);
                                    break;
                                case TagKind.seealso:
                                    this.VisitSeeAlso(element);
                                    break;
                                case TagKind.note:
                                    this.VisitNote(element);
                                    break;
                                case TagKind.list:
                                    this.VisitList(element);
                                    break;
                                #endregion
                            }
                        }
                    }

                    // A node cannot be both an element and XmlText, so at most one of the two
                    // branches runs. CDATA sections, whitespace nodes and comments are not XmlText
                    // and produce nothing.
                    XmlText text = node as XmlText;
                    if (text != null)
                    {
                        this.output.Write(this.encode(this.node(node, ".")));
                    }
                }
            }

            /// <summary>
            /// Writes sections in a fixed order, whatever their order in the source: error,
            /// summary, parameters, returns, value, exceptions, permissions, remarks, example, see
            /// also. Group headings are written only when a matching element exists.
            /// </summary>
            private void VisitMember(XmlElement element)
            {
                this.VisitNodes(element, "error");
                this.VisitNodes(element, "summary");

                // GetElementsByTagName counts matching descendants at any depth, while VisitNodes
                // below selects only direct children. A nested param therefore yields a heading
                // with an empty list.
                if (element.GetElementsByTagName("param").Count >= 1)
                {
                    this.output.Write("<h4>Parameters</h4>");
                    this.output.Write("<dl>");
                    this.VisitNodes(element, "param");
                    this.output.Write("</dl>");
                }

                this.VisitNodes(element, "returns");
                this.VisitNodes(element, "value");

                if (element.GetElementsByTagName("exception").Count >= 1)
                {
                    this.output.Write("<h4>Exceptions</h4>");
                    this.output.Write("<table cellspacing='0' class='standard'>");
                    this.output.Write("<tr valign='top'><th>Exception</th><th>Condition</th></tr>");
                    this.VisitNodes(element, "exception");
                    this.output.Write("</table>");
                }

                if (element.GetElementsByTagName("permission").Count >= 1)
                {
                    this.output.Write("<h4>Permission</h4>");
                    this.output.Write("<table cellspacing='0' class='standard'>");
                    this.output.Write("<tr valign='top'><th>Member</th><th>Description</th></tr>");
                    this.VisitNodes(element, "permission");
                    this.output.Write("</table>");
                }

                this.VisitNodes(element, "remarks");

                if (element.GetElementsByTagName("example").Count >= 1)
                {
                    this.output.Write("<h4>Example</h4>");
                    this.VisitNodes(element, "example");
                }

                if (element.GetElementsByTagName("seealso").Count >= 1)
                {
                    this.output.Write("<h4>See Also</h4>");
                    this.VisitNodes(element, "seealso");
                }

                // Adds vertical space after the member's last section.
                this.output.Write("<br/><br/>");
            }

            /// <summary>
            /// Writes a link for cref, or underlined text for topic if there is no cref. A " | "
            /// separator follows every see-also except the last.
            /// </summary>
            private void VisitSeeAlso(XmlElement element)
            {
                if (this.exists(element, "@cref"))
                {
                    this.output.Write("<a href='");
                    this.output.Write(this.encode("urn:member:" + this.node(element, "@cref")));
                    this.output.Write("' title='");
                    this.output.Write(this.encode(MemberKey.GetFullName(this.node(element, "@cref"))));
                    this.output.Write("'>");
                    this.output.Write(this.encode(MemberKey.GetName(this.node(element, "@cref"))));
                    this.output.Write("</a>");
                }
                else if (this.exists(element, "@topic"))
                {
                    this.output.Write("<u>");
                    this.output.Write(this.encode(this.node(element, "@topic")));
                    this.output.Write("</u>");
                }

                // Siblings are found through the parent because each element is visited separately
                // and does not know its position.
                XmlNodeList seeAlso = element.ParentNode.SelectNodes("seealso");
                // The loop stops before the last index, so the last see-also never matches. For
                // example, with three siblings the first two are each followed by " | ".
                for (int i = 0; i < seeAlso.Count - 1; i++)
                {
                    if (seeAlso[i] == element)
                    {
                        this.output.Write(" | ");
                    }
                }
            }

            /// <summary>
            /// Only the first attribute present is used, in order of precedence: langword in bold,
            /// cref as a link, then internal or topic underlined. Text inside the see element is
            /// never written.
            /// </summary>
            private void VisitSee(XmlElement element)
            {
                if (this.exists(element, "@langword"))
                {
                    this.output.Write("<b>");
                    this.output.Write(this.encode(this.node(element, "@langword")));
                    this.output.Write("</b>");
                }
                else if (this.exists(element, "@cref"))
                {
                    this.output.Write("<a href='");
                    this.output.Write(this.encode("urn:member:" + this.node(element, "@cref")));
                    this.output.Write("' title='");
                    this.output.Write(this.encode(MemberKey.GetFullName(this.node(element, "@cref"))));
                    this.output.Write("'>");
                    this.output.Write(this.encode(MemberKey.GetName(this.node(element, "@cref"))));
                    this.output.Write("</a>");
                }
                else if (this.exists(element, "@internal"))
                {
                    this.output.Write("<u>");
                    this.output.Write(this.encode(this.node(element, "@internal")));
                    this.output.Write("</u>");
                }
                else if (this.exists(element, "@topic"))
                {
                    this.output.Write("<u>");
                    this.output.Write(this.encode(this.node(element, "@topic")));
                    this.output.Write("</u>");
                }
            }

            private void VisitNote(XmlElement element)
            {
                // node returns an empty string, never null, for a missing attribute. So a note
                // with no type passes this check and matches none of the branches.
                string type = this.node(element, "@type");
                if (type != null)
                {
                    // IsInterned returns the interned instance for text equal to one of the
                    // literals below, and may return null otherwise, which matches no branch. A
                    // note with an unrecognized type writes nothing, not even its content.
                    type = string.IsInterned(type);
                    if (type == "note")
                    {
                        this.output.Write("<blockquote><b>Note: </b>");
                        this.VisitNodes(element);
                        this.output.Write("</blockquote>");
                    }
                    else if (type == "inheritinfo")
                    {
                        this.output.Write("<p><b>Note to Inheritors: </b>");
                        this.VisitNodes(element);
                        this.output.Write("</p>");
                    }
                    else if (type == "inotes")
                    {
                        this.output.Write("<p><b>Note to Implementers: </b>");
                        this.VisitNodes(element);
                        this.output.Write("</p>");
                    }
                }
            }

            private void VisitList(XmlElement element)
            {
                // The recognized types are table, bullet and number. Any other type, or none,
                // writes nothing for the whole list.
                string type = this.node(element, "@type");
                if (type != null)
                {
                    type = string.IsInterned(type);
                    if (type == "table")
                    {
                        this.output.Write("<table cellspacing='0' class='standard'>");
                        // GetElementsByTagName searches all descendants, so headers and items of a
                        // list nested inside this one are also emitted as rows here.
                        foreach (XmlElement header in element.GetElementsByTagName("listheader"))
                        {
                            this.output.Write("<tr><th>");
                            foreach (XmlElement term in header.GetElementsByTagName("term"))
                            {
                                // All terms of one header are written into the same cell, one
                                // after another.
                                this.VisitNodes(term);
                            }
                            this.output.Write("</th><th>");
                            foreach (XmlElement description in header.GetElementsByTagName("description"))
                            {
                                this.VisitNodes(description);
                            }
                            this.output.Write("</th></tr>");
                        }
                        foreach (XmlElement item in element.GetElementsByTagName("item"))
                        {
                            this.output.Write("<tr><td>");
                            foreach (XmlElement term in item.GetElementsByTagName("term"))
                            {
                                this.VisitNodes(term);
                            }
                            this.output.Write("</td><td>");
                            foreach (XmlElement description in item.GetElementsByTagName("description"))
                            {
                                this.VisitNodes(description);
                            }
                            this.output.Write("</td></tr>");
                        }
                        this.output.Write("</table>");
                    }
                    else if (type == "bullet")
                    {
                        this.output.Write("<ul>");
                        foreach (XmlElement item in element.GetElementsByTagName("item"))
                        {
                            // Bullet and numbered items render only their term elements;
                            // description elements are ignored.
                            this.output.Write("<li>");
                            foreach (XmlElement term in item.GetElementsByTagName("term"))
                            {
                                this.VisitNodes(term);
                            }
                            this.output.Write("</li>");
                        }
                        this.output.Write("</ul>");
                    }
                    else if (type == "number")
                    {
                        this.output.Write("<ol type='1'>");
                        foreach (XmlElement item in element.GetElementsByTagName("item"))
                        {
                            this.output.Write("<li>");
                            foreach (XmlElement term in item.GetElementsByTagName("term"))
                            {
                                this.VisitNodes(term);
                            }
                            this.output.Write("</li>");
                        }
                        this.output.Write("</ol>");
                    }
                }
            }

            #region XmlDocument API
            private string node(XmlNode node, string name)
            {
                XmlNodeList nodes = node.SelectNodes(name);
                if (nodes.Count == 1)
                {
                    string text = nodes[0].InnerText;
                    return text;
                }
                return string.Empty;
            }

            /// <summary>
            /// True when the XPath query matches one or more nodes, even one whose value is empty.
            /// </summary>
            private bool exists(XmlNode node, string name)
            {
                XmlNodeList nodes = node.SelectNodes(name);
                return nodes.Count != 0;
            }

            /// <summary>
            /// WebUtility.HtmlEncode escapes markup characters, including the single quote used to
            /// delimit the href and title attributes written above.
            /// </summary>
            private string encode(string value)
            {
                return WebUtility.HtmlEncode(value);
            }
            #endregion

            /// <summary>
            /// Runs the full visit and returns the accumulated HTML fragment.
            /// </summary>
            public override string ToString()
            {
                this.VisitDocument();
                return this.output.ToString();
            }
        }
        #endregion
    }
}
