/*
 * COM dispatch event interface with one document-complete callback at dispatch id 259; its first
 * argument arrives marshaled as an IDispatch object.
 */
using System.Runtime.InteropServices;

namespace Reflector.Html
{
	[ComImport, Guid("34A715A0-6587-11D0-924A-0020AFC7AC4D"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IWebBrowserEvents2
	{
		[DispId(259)]
		void DocumentComplete([In, MarshalAs(UnmanagedType.IDispatch)] object dispatch, [In] ref string url);
	}
}
