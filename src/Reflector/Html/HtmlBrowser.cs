using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Reflector.Html
{
	/// <summary>
	/// Hosts the embedded browser object through WebBrowserSite. The object is created once the
	/// window handle exists, so an address or text given before that is loaded then. The browser's
	/// events arrive on this control as their sink and are raised as Navigating, Navigated and
	/// DocumentLoaded.
	/// </summary>
	public class HtmlBrowser : Control, IWebBrowserEvents, IWebBrowserEvents2
	{
		public event HtmlBrowserNavigatingEventHandler Navigating;
		public event HtmlBrowserNavigatedEventHandler Navigated;
		public event HtmlBrowserNavigatedEventHandler DocumentLoaded;

		private WebBrowserSite webBrowserSite;
		private HostInterop.IConnectionPoint[] connectionPoints = new HostInterop.IConnectionPoint[2];
		private int[] cookies = new int[2];
		private string url = null;
		private string documentFile = null;
		private bool allowCopy = true;

		/// <summary>
		/// Fills its parent, as MsdnHelpCommand opens it in the tool window without docking it.
		/// </summary>
		public HtmlBrowser()
		{
			this.Dock = DockStyle.Fill;
			this.webBrowserSite = new WebBrowserSite(this);
		}

		/// <summary>
		/// The browser loads pages by address, so the text is written to a file of this control's
		/// own and that file is loaded.
		/// </summary>
		public string DocumentText
		{
			set
			{
				if (this.documentFile == null)
				{
					this.documentFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".htm");
				}
				File.WriteAllText(this.documentFile, value);
				this.Navigate(this.documentFile);
			}
		}

		public HostInterop.IHTMLDocument2 Document
		{
			get
			{
				HostInterop.IWebBrowser2 browser = this.webBrowserSite.GetOleObject() as HostInterop.IWebBrowser2;
				return (browser != null) ? browser.Document as HostInterop.IHTMLDocument2 : null;
			}
		}

		/// <summary>
		/// When false, Ctrl+C is not handed to the browser, so its copy command does not run.
		/// </summary>
		public bool AllowCopy
		{
			get { return this.allowCopy; }
			set { this.allowCopy = value; }
		}

		public void Navigate(string url)
		{
			this.url = url;
			HostInterop.IWebBrowser2 browser = this.webBrowserSite.GetOleObject() as HostInterop.IWebBrowser2;
			if (browser != null)
			{
				object empty = null;
				browser.Navigate(url, ref empty, ref empty, ref empty, ref empty);
			}
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			if (this.webBrowserSite.GetOleObject() == null)
			{
				this.webBrowserSite.CreateEmbeddedObject();
				HostInterop.IConnectionPointContainer container = (HostInterop.IConnectionPointContainer) this.webBrowserSite.GetOleObject();
				Guid[] events = new Guid[] { typeof(IWebBrowserEvents).GUID, typeof(IWebBrowserEvents2).GUID };
				for (int i = 0; i < events.Length; i++)
				{
					container.FindConnectionPoint(ref events[i], out this.connectionPoints[i]);
					this.connectionPoints[i].Advise(this, out this.cookies[i]);
				}
				this.OnResize(EventArgs.Empty);
				if (this.url != null)
				{
					this.Navigate(this.url);
				}
			}
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			Rectangle bounds = this.ClientRectangle;
			this.webBrowserSite.SetObjectBounds(bounds.Left, bounds.Top, bounds.Right, bounds.Bottom);
		}

		/// <summary>
		/// Key messages go to the browser first; one it handles goes no further.
		/// </summary>
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			if (this.allowCopy || (keyData != (Keys.Control | Keys.C)))
			{
				HostInterop.MSG message = new HostInterop.MSG();
				message.Handle = msg.HWnd;
				message.Message = msg.Msg;
				message.WParam = msg.WParam;
				message.LParam = msg.LParam;
				if (this.webBrowserSite.PreTranslateMessage(message))
				{
					return true;
				}
			}
			return base.ProcessCmdKey(ref msg, keyData);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				for (int i = 0; i < this.connectionPoints.Length; i++)
				{
					if (this.connectionPoints[i] != null)
					{
						this.connectionPoints[i].Unadvise(this.cookies[i]);
						this.connectionPoints[i] = null;
					}
				}
				this.webBrowserSite.ReleaseObjects();
				if (this.documentFile != null)
				{
					File.Delete(this.documentFile);
				}
			}
			base.Dispose(disposing);
		}

		void IWebBrowserEvents.BeforeNavigate(string url, int flags, string targetFrameName, ref object postData, string headers, ref bool cancel)
		{
			HtmlBrowserNavigatingEventArgs e = new HtmlBrowserNavigatingEventArgs(url);
			if (this.Navigating != null)
			{
				this.Navigating(this, e);
			}
			cancel = e.Cancel;
		}

		void IWebBrowserEvents.NavigateComplete(string url)
		{
			if (this.Navigated != null)
			{
				this.Navigated(this, new HtmlBrowserNavigatedEventArgs(url));
			}
		}

		void IWebBrowserEvents2.DocumentComplete(object dispatch, ref string url)
		{
			if (this.DocumentLoaded != null)
			{
				this.DocumentLoaded(this, new HtmlBrowserNavigatedEventArgs(url));
			}
		}
	}
}
