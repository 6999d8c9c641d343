/*
 * Shows an event and expands it into its add, remove and raise accessor methods. Expandable adds a
 * placeholder when any accessor exists, public or not, while Populate adds only accessors that
 * pass the IVisibility filter, so a node can expand to nothing. Activation and the menu command
 * navigate to the event's delegate type.
 */
using System;
using System.Reflection;
using System.Windows.Forms;

using Reflector.ComponentModel;
using Reflector.Library;
using Reflector.Reflection;
using Reflector.UserInterface;

internal sealed class EventNode : MemberNode
{
    EventInfo EventInfo
    {
        get
        {
            return (EventInfo) this.Member;
        }
        set
        {
            this.Member = value;
        }
    }

    public EventNode(EventInfo eventInfo) : base()
    {
        this.EventInfo = eventInfo;
        this.Text = EventInformation.GetText(eventInfo);
        this.ImageIndex = this.SelectedImageIndex = MemberInformation.GetImageIndex(eventInfo);
        this.ForeColor = MemberInformation.GetColor(eventInfo);
        this.Expandable();
    }

    public override void Expandable()
    {
        this.needsPopulate = true;
        this.Nodes.Clear();

        // Passing true includes non-public accessors, so this check sees the same accessors
        // Populate will consider before filtering.
        bool expandable = (this.EventInfo.GetAddMethod(true) != null) || (this.EventInfo.GetRemoveMethod(true) != null) || (this.EventInfo.GetRaiseMethod(true) != null);
        if (expandable)
        {
            this.Nodes.Add(new TreeNodeBase());
        }
    }

    public override void Populate()
    {
        if (this.needsPopulate)
        {
            this.needsPopulate = false;
            this.Nodes.Clear();

            IVisibility visibility = (IVisibility) this.GetServiceProvider().GetService(typeof(IVisibility));

            // Accessors are added in fixed order add, remove, raise, each only if it exists and is
            // visible.
            MethodInfo methodInfo = this.EventInfo.GetAddMethod(true);
            if (methodInfo != null && visibility.Method(methodInfo))
            {
                this.Nodes.Add(new MethodNode(methodInfo));
            }
            methodInfo = this.EventInfo.GetRemoveMethod(true);
            if (methodInfo != null && visibility.Method(methodInfo))
            {
                this.Nodes.Add(new MethodNode(methodInfo));
            }
            methodInfo = this.EventInfo.GetRaiseMethod(true);
            if (methodInfo != null && visibility.Method(methodInfo))
            {
                this.Nodes.Add(new MethodNode(methodInfo));
            }
        }
    }

    public override void Format(IFormatter formatter, ILanguage language)
    {
        language.EventDeclaration(formatter, this.EventInfo);
    }

    public override CommandBarItem[] GetContextMenu()
    {
        CommandBarItem[] commandBarItems = new CommandBarItem[1];
        commandBarItems[0] = new CommandBarButton("Go To Delegate", new System.EventHandler(this.OnGoToDelegate), Keys.Enter);
        return commandBarItems;
    }

    /// <summary>
    /// Goes to EventHandlerType, the delegate type, not to the event itself.
    /// </summary>
    public override void Activate()
    {
        this.GetBrowser().GoToMember(this.EventInfo.EventHandlerType);
    }

    public void OnGoToDelegate(object sender, System.EventArgs e)
    {
        this.Activate();
    }
}
