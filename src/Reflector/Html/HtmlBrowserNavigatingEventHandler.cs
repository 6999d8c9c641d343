/*
 * Delegate for handlers of a navigating event, carrying HtmlBrowserNavigatingEventArgs.
 */
namespace Reflector.Html
{
	public delegate void HtmlBrowserNavigatingEventHandler(object sender, HtmlBrowserNavigatingEventArgs e);
}
