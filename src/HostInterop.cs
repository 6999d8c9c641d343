/*
 * Declares what managed code needs to act as an OLE in-place container for the browser control and
 * to drive it. Interfaces marked InterfaceIsIUnknown are bound by declaration order, so their
 * member order is their native slot order. The IDispatch interfaces are bound by DispId when
 * called, so their order does not matter. PreserveSig members return the HRESULT as their int
 * result, while the others turn a failing HRESULT into an exception. The structures are classes
 * with sequential layout, so they cross the boundary by reference and their field order is the
 * native layout.
 */
using System;
using System.Runtime.InteropServices;

// COM declarations for hosting the embedded browser: the OLE container interfaces that
// WebBrowserSite implements, the object interfaces it calls, and the browser's own interfaces that
// HtmlBrowser uses to navigate, reach the document body and connect its event sink. Only the
// members that are called or implemented are declared.
namespace HostInterop
{
    /// <summary>IOleClientSite.</summary>
    [ComImport, Guid("00000118-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IOleClientSite
    {
        /// <summary>
        /// Every member is PreserveSig, so an implementation reports success or failure by the int
        /// it returns.
        /// </summary>
        [PreserveSig] int SaveObject();
        [PreserveSig] int GetMoniker(int assign, int whichMoniker, [MarshalAs(UnmanagedType.Interface)] out object moniker);
        [PreserveSig] int GetContainer([MarshalAs(UnmanagedType.Interface)] out object container);
        [PreserveSig] int ShowObject();
        [PreserveSig] int OnShowWindow(int show);
        [PreserveSig] int RequestNewObjectLayout();
    }

    /// <summary>IOleWindow.</summary>
    [ComImport, Guid("00000114-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IOleWindow
    {
        [PreserveSig] int GetWindow(out IntPtr windowHandle);
        [PreserveSig] int ContextSensitiveHelp(int enterMode);
    }

    /// <summary>IOleInPlaceSite, which repeats the IOleWindow members it derives from.</summary>
    [ComImport, Guid("00000119-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IOleInPlaceSite
    {
        /// <summary>
        /// A COM interface declared here does not inherit slots from another, so GetWindow and
        /// ContextSensitiveHelp must come first to fill the IOleWindow slots ahead of this
        /// interface's own.
        /// </summary>
        [PreserveSig] int GetWindow(out IntPtr windowHandle);
        [PreserveSig] int ContextSensitiveHelp(int enterMode);
        [PreserveSig] int CanInPlaceActivate();
        [PreserveSig] int OnInPlaceActivate();
        [PreserveSig] int OnUIActivate();
        /// <summary>
        /// rect and clipRect are [Out] classes, so the implementation writes their fields and the
        /// marshaler copies them back. frameInfo is [In, Out], so the fields the caller supplies
        /// can be read before they are overwritten.
        /// </summary>
        [PreserveSig] int GetWindowContext([MarshalAs(UnmanagedType.Interface)] out IOleInPlaceFrame frame, [MarshalAs(UnmanagedType.Interface)] out object doc, [Out] RECT rect, [Out] RECT clipRect, [In, Out] OLEINPLACEFRAMEINFO frameInfo);
        [PreserveSig] int Scroll(object scrollExtant);
        [PreserveSig] int OnUIDeactivate(int undoable);
        [PreserveSig] int OnInPlaceDeactivate();
        [PreserveSig] int DiscardUndoState();
        [PreserveSig] int DeactivateAndUndo();
        [PreserveSig] int OnPosRectChange(RECT rect);
    }

    /// <summary>IOleInPlaceFrame, which repeats the IOleWindow and IOleInPlaceUIWindow members.</summary>
    [ComImport, Guid("00000116-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IOleInPlaceFrame
    {
        /// <summary>
        /// The first two members fill the IOleWindow slots and the next four the
        /// IOleInPlaceUIWindow ones, ahead of the frame's own methods.
        /// </summary>
        [PreserveSig] int GetWindow(out IntPtr windowHandle);
        [PreserveSig] int ContextSensitiveHelp(int enterMode);
        [PreserveSig] int GetBorder(RECT border);
        [PreserveSig] int RequestBorderSpace(RECT borderWidths);
        [PreserveSig] int SetBorderSpace(RECT borderWidths);
        /// <summary>
        /// name arrives as a null-terminated UTF-16 string.
        /// </summary>
        [PreserveSig] int SetActiveObject(IOleInPlaceActiveObject activeObject, [MarshalAs(UnmanagedType.LPWStr)] string name);
        [PreserveSig] int InsertMenus(IntPtr menuShared, object menuWidths);
        [PreserveSig] int SetMenu(IntPtr menu, IntPtr holeMenu, IntPtr activeObjectWindowHandle);
        [PreserveSig] int RemoveMenus(IntPtr menu);
        [PreserveSig] int SetStatusText([MarshalAs(UnmanagedType.LPWStr)] string text);
        [PreserveSig] int EnableModeless(bool fEnable);
        [PreserveSig] int TranslateAccelerator(ref MSG message, short id);
    }

    /// <summary>IDocHostUIHandler.</summary>
    [ComImport, Guid("BD3F23C0-D43E-11CF-893B-00AA00BDCE1A"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDocHostUIHandler
    {
        [PreserveSig] int ShowContextMenu(int id, POINT point, [MarshalAs(UnmanagedType.Interface)] object commandTarget, [MarshalAs(UnmanagedType.Interface)] object dipatch);
        /// <summary>
        /// info is [In, Out]: what the caller put in Size is visible to the implementation, and the
        /// Flags and DoubleClick values it sets are copied back.
        /// </summary>
        [PreserveSig] int GetHostInfo([In, Out] DOCHOSTUIINFO info);
        [PreserveSig] int ShowUI(int dwID, IOleInPlaceActiveObject activeObject, [MarshalAs(UnmanagedType.Interface)] object commandTarget, IOleInPlaceFrame frame, [MarshalAs(UnmanagedType.Interface)] object doc);
        [PreserveSig] int HideUI();
        [PreserveSig] int UpdateUI();
        [PreserveSig] int EnableModeless(bool fEnable);
        [PreserveSig] int OnDocWindowActivate(bool activate);
        [PreserveSig] int OnFrameWindowActivate(bool activate);
        [PreserveSig] int ResizeBorder(RECT rect, [MarshalAs(UnmanagedType.Interface)] object doc, bool frameWindow);
        /// <summary>
        /// MSG is a class, so passing it by value hands the native side a pointer to the message.
        /// </summary>
        [PreserveSig] int TranslateAccelerator(MSG message, ref Guid group, int commandName);
        /// <summary>
        /// The [Out] array has a fixed length of one, so only path[0] is copied back, as a UTF-16
        /// string pointer.
        /// </summary>
        [PreserveSig] int GetOptionKeyPath([Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeConst = 1)] string[] path, int flags);
        [PreserveSig] int GetDropTarget([MarshalAs(UnmanagedType.Interface)] object dropSource, [MarshalAs(UnmanagedType.Interface)] out object dropTarget);
        [PreserveSig] int GetExternal([MarshalAs(UnmanagedType.IDispatch)] out object dispatch);
        /// <summary>
        /// For an out LPWStr the marshaler allocates the returned string with CoTaskMemAlloc, which
        /// the caller then owns.
        /// </summary>
        [PreserveSig] int TranslateUrl(int translate, [MarshalAs(UnmanagedType.LPWStr)] string urlIn, [MarshalAs(UnmanagedType.LPWStr)] out string urlOut);
        [PreserveSig] int FilterDataObject([MarshalAs(UnmanagedType.Interface)] object dataObject, [MarshalAs(UnmanagedType.Interface)] out object filteredDataObject);
    }

    /// <summary>The browser object's IUnknown.</summary>
    [ComImport, Guid("00000000-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IUnknown
    {
    }

    /// <summary>IOleObject.</summary>
    [ComImport, Guid("00000112-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IOleObject
    {
        /// <summary>
        /// IOleObject members are not PreserveSig, so a failing HRESULT from the browser is raised
        /// as an exception in the managed caller instead of being returned.
        /// </summary>
        void SetClientSite(IOleClientSite site);
        void Close(int saveOption);
        void DoVerb(int verb, IntPtr message, IOleClientSite activeSite, int index, IntPtr hwndParent, RECT posRect);
    }

    /// <summary>IOleInPlaceObject.</summary>
    [ComImport, Guid("00000113-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IOleInPlaceObject
    {
        void UIDeactivate();
        void SetObjectRects(RECT pos, RECT clip);
    }

    /// <summary>IOleInPlaceActiveObject.</summary>
    [ComImport, Guid("00000117-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IOleInPlaceActiveObject
    {
        [PreserveSig] int TranslateAccelerator(MSG message);
    }

    /// <summary>IWebBrowser2, called through dispatch.</summary>
    [ComImport, Guid("D30C1661-CDAF-11D0-8A3E-00C04FC9E26E"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IWebBrowser2
    {
        /// <summary>
        /// Called through IDispatch::Invoke by DispId. Each ref object travels as a VARIANT by
        /// reference, so every argument must be a variable holding a boxed value.
        /// </summary>
        [DispId(104)]
        void Navigate(string url, ref object flags, ref object targetFrameName, ref object postData, ref object headers);

        /// <summary>
        /// Returned as a plain IDispatch object. Casting it to IHTMLDocument2 queries the object
        /// for that interface.
        /// </summary>
        [DispId(203)]
        object Document { [return: MarshalAs(UnmanagedType.IDispatch)] get; }
    }

    /// <summary>IHTMLDocument2, called through dispatch; null until a page has loaded.</summary>
    [ComImport, Guid("332C4425-26CB-11D0-B483-00C04FD90119"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLDocument2
    {
        [DispId(1004)]
        IHTMLElement Body { get; }
    }

    /// <summary>IHTMLElement, called through dispatch.</summary>
    [ComImport, Guid("3050F1FF-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLElement
    {
        /// <summary>
        /// Set-only: assigning a string replaces the element's contents with the parsed markup.
        /// </summary>
        [DispId(-2147417086)]
        string InnerHtml { set; }
    }

    /// <summary>IConnectionPointContainer.</summary>
    [ComImport, Guid("B196B284-BAB4-101A-B69C-00AA00341D07"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IConnectionPointContainer
    {
        /// <summary>
        /// iid is passed by ref because the native method takes a pointer to the IID. This member
        /// is not PreserveSig, so a missing connection point surfaces as an exception.
        /// </summary>
        void FindConnectionPoint(ref Guid iid, out IConnectionPoint connectionPoint);
    }

    /// <summary>IConnectionPoint.</summary>
    [ComImport, Guid("B196B286-BAB4-101A-B69C-00AA00341D07"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IConnectionPoint
    {
        /// <summary>
        /// The cookie returned by Advise is the only handle for the connection and must be kept to
        /// pass to Unadvise.
        /// </summary>
        void Advise([MarshalAs(UnmanagedType.Interface)] object sink, out int cookie);
        void Unadvise(int cookie);
    }

    /// <summary>MSG.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public class MSG
    {
        /// <summary>
        /// Field order and widths follow the native MSG, with X and Y taking the place of its point
        /// member.
        /// </summary>
        public IntPtr Handle;
        public int Message;
        public IntPtr WParam;
        public IntPtr LParam;
        public int Time;
        public int X;
        public int Y;
    }

    /// <summary>POINT, passed by pointer as a class.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public class POINT
    {
        public int X;
        public int Y;
    }

    /// <summary>RECT.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public class RECT
    {
        /// <summary>
        /// Four ints in this order match the native rectangle, so the class can be filled in place
        /// through a pointer.
        /// </summary>
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }

    /// <summary>OLEINPLACEFRAMEINFO.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public class OLEINPLACEFRAMEINFO
    {
        public int Size;
        public int IsMdiApp;
        public IntPtr FrameWindow;
        public IntPtr AcceleratorTable;
        public int AcceleratorCount;
    }

    /// <summary>DOCHOSTUIINFO.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public class DOCHOSTUIINFO
    {
        public int Size;
        public int Flags;
        public int DoubleClick;
        public int HostCss;
        public int HostNamespace;
    }
}
