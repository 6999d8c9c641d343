/*
 * A tree node for one named resource entry. Its text is the name followed by the value's runtime
 * type name, so "logo" holding a Bitmap shows "logo : Bitmap", while a null value shows only the
 * name. Activating it opens a resource viewer tool window whose preview panel displays the value.
 * That happens when the value is an image, icon, cursor, string or byte array; any other value
 * leaves the panel empty.
 */
using System;
using System.Windows.Forms;
using Reflector;
using Reflector.ComponentModel;
using Reflector.Library;
using Reflector.Reflection;
using Reflector.UserInterface;
internal sealed class ResourceEntryNode
: TreeNodeBase
{
    private object resourceValue;
    public ResourceEntryNode(string name, object value)
    {
        this.ResourceName = name;
        this.resourceValue = value;
        base.ImageIndex = base.SelectedImageIndex = 147;
        base.Text = name;
        if (value != null)
        {
            base.Text += " : " + value.GetType().Name;
        }
    }
    public string ResourceName
    {
        // The name is kept in the base Value, while the resource value lives in a separate field.
        get { return (string)this.Value; }
        set { this.Value = value; }
    }
    public override void Format(IFormatter formatter, ILanguage language)
    {
        language.Resource(formatter, this.ResourceName, this.resourceValue);
    }
    public override CommandBarItem[] GetContextMenu()
    {
        CommandBarItem[] commandBarItems = new CommandBarItem[1];
        commandBarItems[0] = new CommandBarButton(
            "Resource Viewer",
            new EventHandler(this.OnResourceViewerClick),
            Keys.Return
            );
        return commandBarItems;
    }
    public void OnResourceViewerClick(object sender, EventArgs e)
    {
        this.Activate();
    }
    public override void Activate()
    {
        // The panel is opened before its content is set. The type checks run in order, so any
        // System.Drawing.Image subclass, such as Bitmap, takes the first branch.
        PreviewPanel panel = new PreviewPanel();        
        IToolWindow toolWindow = (IToolWindow)this.GetServiceProvider().GetService(typeof(IToolWindow));
        toolWindow.Open(panel, "Resource Viewer");
        if (this.resourceValue is System.Drawing.Image)
        {
            panel.ShowImage((System.Drawing.Image)this.resourceValue);
        }
        else if (this.resourceValue is System.Drawing.Icon)
        {
            panel.ShowIcon((System.Drawing.Icon)this.resourceValue);
        }
        else if (this.resourceValue is System.Windows.Forms.Cursor)
        {
            panel.ShowCursor((System.Windows.Forms.Cursor)this.resourceValue);
        }
        else if (this.resourceValue is string)
        {
            panel.ShowText((string)this.resourceValue);
        }
        else if (this.resourceValue is byte[])
        {
            panel.ShowBytes((byte[])this.resourceValue);                       
        }
    }
}
