/*
 * COM dispatch event interface, bound by its GUID and dispatch ids. The by-ref postData and cancel
 * parameters of BeforeNavigate let a handler pass values back to the caller.
 */
using System.Runtime.InteropServices;

namespace Reflector.Html
{
	[ComImport, Guid("eab22ac2-30c1-11cf-a7eb-0000c05bae0b"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IWebBrowserEvents
	{
		[DispId(100)]
		void BeforeNavigate(string url, int flags, string targetFrameName, ref object postData, string headers, ref bool cancel);

		[DispId(101)]
		void NavigateComplete(string url);
	}
}
