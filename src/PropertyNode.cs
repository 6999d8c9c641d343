/*
 * A tree node for a single property whose children are its getter and setter method nodes, built
 * only when the node is expanded. A SecurityException while reading the icon or the color becomes
 * an ExceptionNode child instead of failing construction. Activating the node, or choosing its one
 * context-menu command, navigates the browser to the property's type.
 */
using System;
using System.Reflection;
using System.Security;
using System.Windows.Forms;
using Reflector;
using Reflector.ComponentModel;
using Reflector.Library;
using Reflector.Reflection;
using Reflector.UserInterface;
internal sealed class PropertyNode
: MemberNode
{
    public PropertyNode(PropertyInfo propertyInfo)
    {
        this.Property = propertyInfo;
        base.Text = PropertyInformation.GetText(propertyInfo);
        try
        {
            base.ImageIndex = base.SelectedImageIndex =
                MemberInformation.GetImageIndex(propertyInfo);
        }
        catch (SecurityException e)
        {
            base.ImageIndex = base.SelectedImageIndex = 90;
            base.Nodes.Add(new ExceptionNode(e));
        }
        try
        {
            base.ForeColor = MemberInformation.GetColor(propertyInfo);
        }
        catch (SecurityException e)
        {
            base.Nodes.Add(new ExceptionNode(e));
        }
        // When an error node was added, Expandable is not called, because it would clear that
        // error child away.
        if (base.Nodes.Count == 0)
        {
            this.Expandable();
        }
    }
    private PropertyInfo Property
    {
        get { return (PropertyInfo)base.Member; }
        set { base.Member = value; }
    }
    public override void Expandable()
    {
        this.needsPopulate = true;
        base.Nodes.Clear();
        // Passing true counts non-public accessors as well, so a property with only a private
        // getter is still expandable.
        bool isExpandable = (this.Property.GetGetMethod(true) != null) ||
            (this.Property.GetSetMethod(true) != null);
        if (isExpandable)
        {
            base.Nodes.Add(new TreeNodeBase());
        }
    }
    public override void Populate()
    {
        if (!this.needsPopulate) return;
        this.needsPopulate = false;
        base.Nodes.Clear();
        IVisibility visibility = (IVisibility)this.GetServiceProvider().GetService(typeof(IVisibility));
        // Each accessor is read in its own try block, so a SecurityException from the getter still
        // lets the setter be listed.
        try
        {
            MethodInfo getter = this.Property.GetGetMethod(true);
            if ((getter != null) && visibility.Method(getter))
            {            
                base.Nodes.Add(new MethodNode(getter));
            }
        }
        catch (SecurityException e)
        {
            base.Nodes.Add(new ExceptionNode(e));
        }                
        try
        {
            MethodInfo setter = this.Property.GetSetMethod(true);
            if ((setter != null) && visibility.Method(setter))
            {               
                base.Nodes.Add(new MethodNode(setter));
            }
        }
        catch (SecurityException e)
        {
            base.Nodes.Add(new ExceptionNode(e));
        }
    }
    public override void Format(IFormatter formatter, ILanguage language)
    {
        language.PropertyDeclaration(formatter, this.Property);
    }
    public override CommandBarItem[] GetContextMenu()
    {
        CommandBarItem[] commandBarItems = new CommandBarItem[1];
        commandBarItems[0] = new CommandBarButton(
            "Go To Property Type",
            new EventHandler(this.OnGoToPropertyType),
            Keys.Return
            );
        return commandBarItems;
    }
    public override void Activate()
    {
        // The property's type is itself a MemberInfo, so GoToMember resolves it as a type node and
        // reports failure in a message box if it is not found.
        this.GetBrowser().GoToMember(this.Property.PropertyType);
    }
    public void OnGoToPropertyType(object sender, EventArgs e)
    {
        this.Activate();
    }
}
