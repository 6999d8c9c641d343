/*
 * Represents one namespace whose types may come from several assemblies. typesByAssembly maps a
 * key to a Type array: the empty string holds the types given at construction, and other keys are
 * assembly full names. AddTypes and RemoveTypes change one entry, collapse the node and reset it
 * to unpopulated. Expandable then adds a placeholder child if any stored type is visible, and
 * Populate later builds the visible TypeNodes, sorted when the settings ask for it. FindType and
 * GetTypes populate first, so they see the children that are currently visible.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using Reflector;
using Reflector.ComponentModel;
using Reflector.Library;
using Reflector.Reflection;
internal sealed class NamespaceNode
: TreeNodeBase
{
    private Hashtable typesByAssembly;
    public NamespaceNode(NamespaceInfo namespaceInfo)
    {
        this.typesByAssembly = new Hashtable();
        this.NamespaceInfo = namespaceInfo;
        // The unnamed namespace is shown as "-". BrowserTree.FindNamespaceNode relies on that
        // text.
        base.Text = this.NamespaceInfo.Name.Length == 0 ? "-" : this.NamespaceInfo.Name;
        base.ImageIndex = base.SelectedImageIndex = 0;
        this.typesByAssembly[string.Empty] = namespaceInfo.GetTypes();
    }
    public NamespaceInfo NamespaceInfo
    {
        get { return (NamespaceInfo)this.Value; }
        set { this.Value = value; }
    }
    public TypeNode FindType(Type type)
    {
        this.Populate();
        foreach (TypeNode typeNode in this.GetTypeNodes())
        {
            // Types are matched by FullName rather than by reference. If several assemblies supply
            // the same name, the first such child in node order is returned.
            if (typeNode.Member != null && typeNode.Member.FullName == type.FullName)
            {
                return typeNode;
            }
        }
        return null;
    }
    public TypeNode[] GetTypeNodes()
    {
        ArrayList list = new ArrayList();
        foreach (TreeNode node in base.Nodes)
        {
            TypeNode typeNode = node as TypeNode;
            if (typeNode != null)
            {
                list.Add(typeNode);
            }
        }
        TypeNode[] result = new TypeNode[list.Count];
        list.CopyTo(result, 0);
        return result;
    }
    public Type[] GetTypes()
    {
        this.Populate();
        TypeNode[] typeNodes = this.GetTypeNodes();
        Type[] types = new Type[typeNodes.Length];
        for (int i = 0; i < typeNodes.Length; i++)
        {
            types[i] = typeNodes[i].Member;
        }
        return types;
    }
    public void AddTypes(string key, Type[] types)
    {
        // The node is collapsed before its contents change, so the stale children are rebuilt on
        // the next expand. Hashtable.Add throws if the same key is added twice.
        base.Collapse();
        this.typesByAssembly.Add(key, types);
        for (int i = 0; i < types.Length; i++)
        {
            this.NamespaceInfo.AddType(types[i]);
        }
        this.Expandable();
    }
    public void RemoveTypes(string key)
    {
        base.Collapse();
        // An unknown key removes nothing, but the node is still collapsed and reset.
        Type[] types = (Type[])this.typesByAssembly[key];
        if (types != null)
        {
            for (int i = 0; i < types.Length; i++)
            {
                this.NamespaceInfo.RemoveType(types[i]);
            }
            this.typesByAssembly.Remove(key);
        }
        this.Expandable();
    }
    public bool IsEmpty
    {
        get
        {
            // The node counts as empty when no key holds any types, including when the table has
            // no keys at all.
            foreach (string key in this.typesByAssembly.Keys)
            {
                Type[] types = (Type[])this.typesByAssembly[key];
                if (types.Length != 0)
                {
                    return false;
                }
            }
            return true;
        }
    }
    public override void Format(IFormatter formatter, ILanguage language)
    {
        language.NamespaceDeclaration(formatter, this.NamespaceInfo);
    }
    /// <summary>
    /// At most one placeholder child is added, and only when some stored type passes the visibility
    /// check, so the expand glyph appears only if expanding would show something.
    /// </summary>
    public override void Expandable()
    {
        this.needsPopulate = true;
        base.Nodes.Clear();
        IVisibility visibility = (IVisibility)base.GetServiceProvider().GetService(typeof(IVisibility));
        foreach (string key in this.typesByAssembly.Keys)
        {
            Type[] types = (Type[])this.typesByAssembly[key];
            foreach (Type type in types)
            {
                if (visibility.Type(type))
                {
                    base.Nodes.Add(new TreeNodeBase());
                    return;
                }
            }
        }
    }
    public override void Populate()
    {
        // Populate does its work once after each call to Expandable. Repeated calls, such as those
        // from FindType and GetTypes, reuse the existing children.
        if (!this.needsPopulate) return;
        this.needsPopulate = false;
        base.Nodes.Clear();
        IVisibility visibility = (IVisibility)base.GetServiceProvider().GetService(typeof(IVisibility));
        ISettings settings = (ISettings)base.GetServiceProvider().GetService(typeof(ISettings));
        ArrayList visibleTypes = new ArrayList();
        foreach (string key in this.typesByAssembly.Keys)
        {
            Type[] types = (Type[])this.typesByAssembly[key];
            foreach (Type type in types)
            {
                if (visibility.Type(type))
                {
                    visibleTypes.Add(type);
                }
            }
        }
        // Without sorting, types appear grouped by key in Hashtable order and then in each array's
        // order.
        if (settings.Sort)
        {
            visibleTypes.Sort(new TypeComparer());
        }
        foreach (Type type in visibleTypes)
        {
            TypeNode typeNode = new TypeNode(type, type.Namespace);
            base.Nodes.Add(typeNode);
            typeNode.Expandable();
        }
    }
}
