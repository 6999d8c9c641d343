/*
 * Shows a field with text, icon and color taken from the Reflector information helpers, renders
 * its declaration through the current language, and on Enter or Go To Field Type navigates to the
 * field's type.
 */
using System.Reflection;
using System.Windows.Forms;

using Reflector.ComponentModel;
using Reflector.Library;
using Reflector.Reflection;
using Reflector.UserInterface;

internal sealed class FieldNode : MemberNode
{
    public FieldNode(FieldInfo fieldInfo):base()
    {
        this.FieldInfo = fieldInfo;
        this.Text = FieldInformation.GetText(fieldInfo);
        this.SelectedImageIndex = this.ImageIndex = MemberInformation.GetImageIndex(fieldInfo);
        this.ForeColor = MemberInformation.GetColor(fieldInfo);
    }

    FieldInfo FieldInfo
    {
        get
        {
            return (FieldInfo) this.Member;
        }
        set
        {
            this.Member = value;
        }
    }

    public override void Format(IFormatter formatter, ILanguage language)
    {
        language.FieldDeclaration(formatter, this.FieldInfo);
    }

    public override CommandBarItem[] GetContextMenu()
    {
        CommandBarItem[] commandBarItems = new CommandBarItem[1];
        commandBarItems[0] = new CommandBarButton("Go To Field Type", new System.EventHandler(this.OnGoToFieldType), Keys.Enter);
        return commandBarItems;
    }

    /// <summary>
    /// Goes to FieldType, so activating a field opens its type rather than the field.
    /// </summary>
    public override void Activate()
    {
        this.GetBrowser().GoToMember(this.FieldInfo.FieldType);
    }

    public void OnGoToFieldType(object sender, System.EventArgs e)
    {
        this.Activate();
    }
}
