using System;

namespace Reflector.Html
{
	/// <summary>
	/// Carries the address the browser has loaded.
	/// </summary>
	public class HtmlBrowserNavigatedEventArgs : EventArgs
	{
		private string url;

		public HtmlBrowserNavigatedEventArgs(string url)
		{
			this.url = url;
		}

		public string Url
		{
			get { return this.url; }
		}
	}
}
