/*
 * Hosts an HtmlBrowser that shows the HTML produced by an HtmlFormatter, and turns clicks on links
 * the formatter recognises into Navigate events carrying a MemberInfo. The browser page is built
 * on the first application idle, and the HtmlFormatter setter writes the formatter's HTML into the
 * page body. OnNavigated re-runs that setter once the page has loaded, so a formatter assigned
 * earlier is shown as soon as a body exists.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

using Reflector.Html;
using Reflector.Library;

namespace Reflector.UserInterface
{
	public class HtmlFormatterViewer : Control
	{
        public event MemberEventHandler Navigate;

        private HtmlBrowser browser = null;
        private HtmlFormatter htmlFormatter = null;

        public HtmlFormatterViewer() : base()
        {
            this.Dock = DockStyle.Fill;
			this.TabStop = false;

            // Building the page waits for the first idle; the handler unsubscribes itself, so it
            // runs once per viewer.
            Application.Idle += new EventHandler(this.OnIdle);

            browser = new HtmlBrowser();
            browser.Dock = DockStyle.Fill;
			browser.TabStop = false;
			browser.Navigating += new HtmlBrowserNavigatingEventHandler(this.OnNavigating);
            browser.DocumentLoaded += new HtmlBrowserNavigatedEventHandler(this.OnNavigated);
        }

		public bool AllowCopy
		{
			get { return browser.AllowCopy; }
			set { browser.AllowCopy = value; }
		}

        private void OnIdle(object sender, EventArgs e)
        {
            Application.Idle -= new EventHandler(this.OnIdle);

            StringWriter stringWriter = new StringWriter();
            stringWriter.Write("<html><style>");
            stringWriter.Write("body { background-color: #FFFFE1; }");
			stringWriter.Write("a { color: #006400; text-decoration: none; }");
			stringWriter.Write("a:hover { color: #008020; text-decoration: underline; }");
			// The invariant culture keeps the size as a dot-decimal number, for example 8.25pt
			// rather than 8,25pt under a comma-decimal culture.
			stringWriter.Write("td { font-family: " + this.Font.Name + "; font-size: " + this.Font.SizeInPoints.ToString(CultureInfo.InvariantCulture) + "pt; }");
            stringWriter.Write("blockquote { margin-left: 16px; margin-top: 0; margin-bottom: 0; }");
            stringWriter.Write("</style>");
            stringWriter.Write("<body style='margin-left: 5; margin-right: 5; margin-top: 5; margin-bottom: 5;'></body>");
            stringWriter.Write("</html> ");
            stringWriter.Close();

            browser.DocumentText = stringWriter.ToString();
            // The browser is added to the control tree only after its page text is set.
            this.Controls.Add(browser);
        }

        private void OnNavigated(object sender, HtmlBrowserNavigatedEventArgs e)
        {
            // Reassigning the same formatter pushes its HTML into the newly loaded body.
            this.HtmlFormatter = this.HtmlFormatter;
        }

        private void OnNavigating(object sender, HtmlBrowserNavigatingEventArgs e)
        {
            if (htmlFormatter != null)
            {
                object o = htmlFormatter.GetObject(e.Url);
                if (o != null)
                {
                    // Any link the formatter maps to an object is cancelled, so the browser stays
                    // on this page. Only a MemberInfo raises Navigate; other objects are dropped
                    // silently, and unmapped URLs navigate normally.
                    e.Cancel = true;

                    MemberInfo m = o as MemberInfo;
                    if (m != null)
                    {
                        this.OnNavigate(new MemberEventArgs(m));
                    }
                }
            }
        }

        protected virtual void OnNavigate(MemberEventArgs e)
        {
            if (this.Navigate != null)
            {
                this.Navigate(this, e);
            }
        }

        public HtmlFormatter HtmlFormatter
        {
            get { return htmlFormatter; }
            set
            {
                htmlFormatter = value;

                // Before the page has loaded there is no body, so the value is only stored; a null
                // formatter clears the body.
                if ((browser != null) && (browser.Document != null) && (browser.Document.Body != null))
                {
                    string s = string.Empty;

                    if (htmlFormatter != null)
                        s = htmlFormatter.ToHtml();

                    browser.Document.Body.InnerHtml = s;
                }
            }
        }
	}
}
