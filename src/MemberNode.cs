/*
 * Base for tree nodes that stand for a reflected member, holding the MemberInfo in the node's
 * Value and offering a depth-first search for the node of a given member. MethodNodeBase narrows
 * it to methods and constructors and turns activation into running the disassembler command.
 */
using System.Reflection;
using System.Windows.Forms;

using Reflector.ComponentModel;
using Reflector.Library;
using Reflector.Reflection;
using Reflector.UserInterface;

internal class MemberNode : TreeNodeBase
{
    public MemberInfo Member
    {
        get
        {
            return (MemberInfo) this.Value;
        }
        set
        {
            this.Value = value;
        }
    }

    /// <summary>
    /// Returns this node if IsSameMember matches; otherwise populates and searches MemberNode
    /// children depth-first, returning the first hit or null. Every subtree it visits gets its lazy
    /// children built along the way.
    /// </summary>
    public MemberNode FindNode(MemberInfo member)
    {
        if (MemberInformation.IsSameMember(this.Member, member))
        {
            return this;
        }

        this.Populate();
        for(int i = 0; i < this.Nodes.Count; i++)
        {
            MemberNode node = this.Nodes[i] as MemberNode;
            if (node != null)
            {
                MemberNode found = node.FindNode(member);
                if (found != null)
                {
                    return found;
                }
            }
        }
        return null;
    }

    public void UpdateText()
    {
        if (this.Member != null)
        {
            this.Text = MemberInformation.GetText(this.Member);
        }
    }
}

internal class MethodNodeBase : MemberNode
{
    public MethodNodeBase(MethodBase methodBase)
    {
        this.Method = methodBase;

        this.SelectedImageIndex = this.ImageIndex = MemberInformation.GetImageIndex(methodBase);
        this.Text = MethodInformation.GetText(methodBase);
        this.ForeColor = MemberInformation.GetColor(methodBase);
    }

    protected MethodBase Method
    {
        set
        {
            base.Member = value;
        }
    }

    /// <summary>
    /// Hides the base Member with a MethodBase-typed getter; code holding a plain MemberNode
    /// reference still reaches the base property.
    /// </summary>
    protected new MethodBase Member
    {
        get
        {
            return (MethodBase) base.Member;
        }
    }

    public override CommandBarItem[] GetContextMenu()
    {
        // Enter runs Activate, as on the other member nodes.
        CommandBarItem[] commandBarItems = new CommandBarItem[1];
        commandBarItems[0] = new CommandBarButton("Disassembler", new System.EventHandler(this.OnDisassemble), Keys.Enter);
        return commandBarItems;
    }

    public void OnDisassemble(object sender, System.EventArgs e)
    {
        this.Activate();
    }

    /// <summary>
    /// Looks up the registered DisassemblerCommand through the command manager and executes it;
    /// this node passes nothing to the command.
    /// </summary>
    public override void Activate()
    {
        ICommandManager commandManager = (ICommandManager) this.GetServiceProvider().GetService(typeof(ICommandManager));
        ICommand command = commandManager.FindCommand(typeof(DisassemblerCommand));
        command.Execute();
    }
}
