using System.ComponentModel;

namespace Reflector.Html
{
	/// <summary>
	/// Carries the address the browser is about to load, verbatim as the link gave it. Setting
	/// Cancel keeps the current page.
	/// </summary>
	public class HtmlBrowserNavigatingEventArgs : CancelEventArgs
	{
		private string url;

		public HtmlBrowserNavigatingEventArgs(string url)
		{
			this.url = url;
		}

		public string Url
		{
			get { return this.url; }
		}
	}
}
