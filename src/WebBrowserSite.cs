/*
 * Hosts an embedded web browser COM object inside an HtmlBrowser control by acting as its OLE
 * client site, in-place site, in-place frame and document UI handler. CreateEmbeddedObject builds
 * the object, hands it this site and activates it; after that, the object calls back into the
 * methods here for window handles, rectangles and host settings. SetObjectBounds,
 * OnInPlaceActivate and OnPosRectChange position the object inside the browser's window.
 * PreTranslateMessage forwards keyboard messages once activation has finished, and ReleaseObjects
 * leaves every object field null. Callbacks for features the host does not provide return a fixed
 * negative HRESULT or 0 without doing anything.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;
using Reflector.Html;

[ClassInterface(ClassInterfaceType.None)]
internal class WebBrowserSite : HostInterop.IOleClientSite, HostInterop.IOleWindow, HostInterop.IOleInPlaceSite, HostInterop.IOleInPlaceFrame, HostInterop.IDocHostUIHandler
{
    private HtmlBrowser browser;
    /// <summary>
    /// The four object fields are the same created object, cast to different interfaces.
    /// CreateEmbeddedObject fills them and ReleaseObjects clears them.
    /// </summary>
    private HostInterop.IUnknown embeddedObject;
    private HostInterop.IOleObject embeddedControl;
    private HostInterop.IOleInPlaceObject inPlaceObject;
    private HostInterop.IOleInPlaceActiveObject keyboardTranslator;

    public WebBrowserSite(HtmlBrowser host)
    {
        this.browser = host;
    }

    public HostInterop.IUnknown GetOleObject()
    {
        return this.embeddedObject;
    }

    public void CreateEmbeddedObject()
    {
        this.embeddedObject = (HostInterop.IUnknown) new HostInterop.WebBrowserClass();
        this.embeddedControl = (HostInterop.IOleObject) this.embeddedObject;
        // Registering the site first gives the object this instance's callbacks, such as
        // GetWindowContext and OnInPlaceActivate, before the verbs below run.
        this.embeddedControl.SetClientSite(this);
        // inPlaceObject is set before the two verbs run, so the resize on activation takes effect.
        this.inPlaceObject = (HostInterop.IOleInPlaceObject) this.embeddedControl;
        this.DoObjectVerb(-5);
        this.DoObjectVerb(-1);
        // Assigned last, so PreTranslateMessage passes nothing to the object until both verbs have
        // returned.
        this.keyboardTranslator = (HostInterop.IOleInPlaceActiveObject) this.embeddedControl;
    }

    public void ReleaseObjects()
    {
        if (this.embeddedControl != null)
        {
            // The object is closed and its client site cleared before the runtime wrappers are
            // released, which drops the object's reference back to this instance.
            this.embeddedControl.Close(1);
            this.embeddedControl.SetClientSite(null);
            // Each field is released only when it wraps a COM object, and it is then set to null,
            // so a second ReleaseObjects call finds nothing to do.
            if (Marshal.IsComObject(this.embeddedControl)) Marshal.ReleaseComObject(this.embeddedControl);
            this.embeddedControl = null;
        }
        if (this.keyboardTranslator != null)
        {
            if (Marshal.IsComObject(this.keyboardTranslator)) Marshal.ReleaseComObject(this.keyboardTranslator);
            this.keyboardTranslator = null;
        }
        if (this.inPlaceObject != null)
        {
            if (Marshal.IsComObject(this.inPlaceObject)) Marshal.ReleaseComObject(this.inPlaceObject);
            this.inPlaceObject = null;
        }
        if (this.embeddedObject != null)
        {
            if (Marshal.IsComObject(this.embeddedObject)) Marshal.ReleaseComObject(this.embeddedObject);
            this.embeddedObject = null;
        }
    }

    /// <summary>
    /// The call does nothing before creation or after release.
    /// </summary>
    public void SetObjectBounds(int left, int top, int right, int bottom)
    {
        if (this.inPlaceObject != null)
        {
            // The object is UI-deactivated before it is moved, and the same rectangle is passed as
            // both the position and the clip area.
            this.inPlaceObject.UIDeactivate();
            HostInterop.RECT rect = new HostInterop.RECT();
            rect.Left = left;
            rect.Top = top;
            rect.Bottom = bottom;
            rect.Right = right;
            HostInterop.RECT clipRect = new HostInterop.RECT();
            clipRect.Left = left;
            clipRect.Top = top;
            clipRect.Bottom = bottom;
            clipRect.Right = right;
            this.inPlaceObject.SetObjectRects(rect, clipRect);
        }
    }

    /// <summary>
    /// Requires CreateEmbeddedObject to have assigned embeddedControl first, since the verb is sent
    /// through that field.
    /// </summary>
    public void DoObjectVerb(int verb)
    {
        HostInterop.RECT rect = new HostInterop.RECT();
        // The object sits in the browser's own window, so like the other callbacks this uses
        // ClientRectangle.
        rect.Left = this.browser.ClientRectangle.Left;
        rect.Top = this.browser.ClientRectangle.Top;
        rect.Bottom = this.browser.ClientRectangle.Bottom;
        rect.Right = this.browser.ClientRectangle.Right;
        // The verb number is passed through unchanged, together with this site and the browser's
        // window handle as parent.
        this.embeddedControl.DoVerb(verb, IntPtr.Zero, this, 0, this.browser.Handle, rect);
    }

    public bool PreTranslateMessage(HostInterop.MSG message)
    {
        // Any result other than 1 from the object counts as handled and is reported as true;
        // before activation finishes, every message is reported as not handled.
        if ((this.keyboardTranslator != null) && (this.keyboardTranslator.TranslateAccelerator(message) != 1))
        {
            return true;
        }
        return false;
    }

    public int SaveObject()
    {
        return -2147467263;
    }

    public int GetMoniker(int assign, int whichMoniker, out object moniker)
    {
        moniker = null;
        return -2147467263;
    }

    public int GetContainer(out object container)
    {
        container = null;
        return -2147467262;
    }

    public int ShowObject()
    {
        return 0;
    }

    public int OnShowWindow(int show)
    {
        return 0;
    }

    public int RequestNewObjectLayout()
    {
        return -2147467263;
    }

    public int GetWindow(out IntPtr windowHandle)
    {
        // The browser control's own window serves as the window for both the site and the frame.
        windowHandle = this.browser.Handle;
        return 0;
    }

    public int ContextSensitiveHelp(int enterMode)
    {
        return -2147467263;
    }

    public int CanInPlaceActivate()
    {
        return 0;
    }

    public int OnInPlaceActivate()
    {
        // When the object reports in-place activation, it is sized to the control's full client
        // area.
        Rectangle clientRectangle = this.browser.ClientRectangle;
        this.SetObjectBounds(clientRectangle.Left, clientRectangle.Top, clientRectangle.Right, clientRectangle.Bottom);
        return 0;
    }

    public int OnInPlaceDeactivate()
    {
        return -2147467263;
    }

    public int OnUIActivate()
    {
        return 0;
    }

    public int OnUIDeactivate(int undoable)
    {
        return -2147467263;
    }

    public int GetWindowContext([MarshalAs(UnmanagedType.Interface)] out HostInterop.IOleInPlaceFrame frame, [MarshalAs(UnmanagedType.Interface)] out object doc, [Out] HostInterop.RECT rect, [Out] HostInterop.RECT clipRect, [Out, In] HostInterop.OLEINPLACEFRAMEINFO frameInfo)
    {
        // The site returns itself as the in-place frame, so the object's frame calls land in this
        // class's IOleInPlaceFrame methods.
        frame = this;
        doc = null;
        rect.Left = this.browser.ClientRectangle.Left;
        rect.Right = this.browser.ClientRectangle.Right;
        rect.Top = this.browser.ClientRectangle.Top;
        rect.Bottom = this.browser.ClientRectangle.Bottom;
        // The clip rectangle is fixed, from the origin to a constant size, and does not follow the
        // control's client area.
        clipRect.Left = 0;
        clipRect.Top = 0;
        clipRect.Right = 0x7d00;
        clipRect.Bottom = 0x7d00;
        // Size comes from the marshalled layout of the structure, the browser window is named as
        // the frame window, and no accelerator table is supplied.
        frameInfo.Size = Marshal.SizeOf(typeof(HostInterop.OLEINPLACEFRAMEINFO));
        frameInfo.IsMdiApp = 0;
        frameInfo.FrameWindow = this.browser.Handle;
        frameInfo.AcceleratorTable = IntPtr.Zero;
        frameInfo.AcceleratorCount = 0;
        return 0;
    }

    public int Scroll(object scrollExtant)
    {
        return -2147467263;
    }

    public int DiscardUndoState()
    {
        return -2147467263;
    }

    public int DeactivateAndUndo()
    {
        return -2147467263;
    }

    public int OnPosRectChange(HostInterop.RECT rect)
    {
        // Accepts whatever rectangle the object asks for and applies it through SetObjectBounds.
        this.SetObjectBounds(rect.Left, rect.Top, rect.Right, rect.Bottom);
        return 0;
    }

    public int GetBorder(HostInterop.RECT border)
    {
        return -2147467263;
    }

    public int RequestBorderSpace(HostInterop.RECT borderWidths)
    {
        return -2147467263;
    }

    public int SetBorderSpace(HostInterop.RECT borderWidths)
    {
        return -2147467263;
    }

    public int SetActiveObject(HostInterop.IOleInPlaceActiveObject activeObject, string name)
    {
        return -2147467263;
    }

    public int InsertMenus(IntPtr menuShared, object menuWidths)
    {
        return -2147467263;
    }

    public int SetMenu(IntPtr menu, IntPtr holeMenu, IntPtr activeObjectWindowHandle)
    {
        return -2147467263;
    }

    public int RemoveMenus(IntPtr menu)
    {
        return -2147467263;
    }

    public int SetStatusText(string text)
    {
        return 0;
    }

    public int OnRequestedStateChange(int state)
    {
        return -2147467263;
    }

    public int TranslateAccelerator(ref HostInterop.MSG message, short id)
    {
        return 0;
    }

    public int ShowContextMenu(int id, HostInterop.POINT point, object commandTarget, object dipatch)
    {
        // The incoming point is treated as screen coordinates and converted to client coordinates
        // before the control's own ContextMenu is shown. The method returns 0 whether or not a
        // menu was shown.
        if (this.browser != null)
        {
            System.Drawing.Point location = this.browser.PointToClient(new System.Drawing.Point(point.X, point.Y));
            this.browser.ContextMenu.Show(this.browser, location);
        }
        return 0;
    }

    public int GetHostInfo(HostInterop.DOCHOSTUIINFO info)
    {
        // Size comes from the marshalled layout, Flags is always the constant 20, and the
        // remaining fields are 0.
        info.Size = Marshal.SizeOf(typeof(HostInterop.DOCHOSTUIINFO));
        info.DoubleClick = 0;
        info.Flags = 20;
        info.HostCss = 0;
        info.HostNamespace = 0;
        return 0;
    }

    public int EnableModeless(bool fEnable)
    {
        return 0;
    }

    public int ShowUI(int dwID, HostInterop.IOleInPlaceActiveObject activeObject, object commandTarget, HostInterop.IOleInPlaceFrame frame, object doc)
    {
        return 0;
    }

    public int HideUI()
    {
        return 0;
    }

    public int UpdateUI()
    {
        return 0;
    }

    public int OnDocWindowActivate(bool activate)
    {
        return -2147467263;
    }

    public int OnFrameWindowActivate(bool activate)
    {
        return -2147467263;
    }

    public int ResizeBorder(HostInterop.RECT rect, object doc, bool frameWindow)
    {
        return -2147467263;
    }

    public int GetOptionKeyPath(string[] path, int flags)
    {
        // Writes null into the first slot, so the array passed in must have at least one element.
        path[0] = null;
        return 0;
    }

    public int GetDropTarget(object dropSource, out object dropTarget)
    {
        dropTarget = null;
        return -2147467263;
    }

    public int GetExternal(out object dispatch)
    {
        dispatch = null;
        return -2147467263;
    }

    public int TranslateAccelerator(HostInterop.MSG message, ref Guid group, int commandName)
    {
        // Returns 1 for every message, unlike the frame's TranslateAccelerator overload, which
        // returns 0.
        return 1;
    }

    public int TranslateUrl(int translate, string urlIn, out string urlOut)
    {
        urlOut = null;
        return -2147467263;
    }

    public int FilterDataObject(object dataObject, out object filteredDataObject)
    {
        filteredDataObject = null;
        return -2147467263;
    }
}
