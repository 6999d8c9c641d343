using Reflector.Reflection;

/// <summary>
/// Leaf node showing a referenced module by name with a fixed icon; it adds no children and offers
/// no commands.
/// </summary>
internal class ModuleReferenceNode : TreeNodeBase
{
    private string moduleName;

    public ModuleReferenceNode(string moduleName) : base()
    {
        this.moduleName = moduleName;
        this.ImageIndex = this.SelectedImageIndex = 142;
        this.Text = moduleName;
    }
}
