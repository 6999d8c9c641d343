/*
 * Delegate for handlers of a navigated event, carrying HtmlBrowserNavigatedEventArgs.
 */
namespace Reflector.Html
{
	public delegate void HtmlBrowserNavigatedEventHandler(object sender, HtmlBrowserNavigatedEventArgs e);
}
