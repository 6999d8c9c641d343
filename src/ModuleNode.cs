/*
 * Represents a module and, on first expansion, builds a Dependencies node, one NamespaceNode per
 * namespace of its types, and its module-level methods and fields. A failure while loading types
 * is shown as an ExceptionNode, and for a ReflectionTypeLoadException the types that did load are
 * still listed. FindNamespaceNode and FindMemberNode locate nodes by namespace name or member,
 * populating lazily as they go. The nested DependenciesNode reads referenced assemblies and
 * modules through a ModuleReader only when it is expanded.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Windows.Forms;

using Reflector;
using Reflector.ComponentModel;
using Reflector.Library;
using Reflector.Reflection;
using Reflector.UserInterface;

internal sealed class ModuleNode : TreeNodeBase
{
    public ModuleNode(Module module) : base()
    {
        this.Module = module;
        this.Text = module.Name;
        this.ImageIndex = this.SelectedImageIndex = 141;
        this.Expandable();
    }

    public Module Module
    {
        get
        {
            return (Module) this.Value;
        }
        set
        {
            this.Value = value;
        }
    }

    /// <summary>
    /// Populates first; a null name is treated as the empty name, so both find the namespace whose
    /// Name is empty. Each namespace node met is populated before its name is compared.
    /// </summary>
    public NamespaceNode FindNamespaceNode(string name)
    {
        this.Populate();
        if (name == null)
        {
            name = string.Empty;
        }

        foreach (TreeNode node in this.Nodes)
        {
            NamespaceNode namespaceNode = node as NamespaceNode;
            if (namespaceNode != null)
            {
                namespaceNode.Populate();
                if (name == namespaceNode.NamespaceInfo.Name)
                {
                    return namespaceNode;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// A null member returns null without populating; otherwise only children that are MemberNodes
    /// are searched, each through FindNode.
    /// </summary>
    public MemberNode FindMemberNode(MemberInfo member)
    {
        if (member != null)
        {
            this.Populate();
            foreach (TreeNode node in this.Nodes)
            {
                MemberNode memberNode = node as MemberNode;
                if (memberNode != null)
                {
                    MemberNode found = memberNode.FindNode(member);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Always shows a placeholder, since reading references needs a ModuleReader pass that waits
    /// until expansion; Populate lists assembly references first, then module references.
    /// </summary>
    private sealed class DependenciesNode : TreeNodeBase
    {
        private Module module;

        public DependenciesNode(Module module) : base()
        {
            this.module = module;

            this.ImageIndex = this.SelectedImageIndex = 149;
            this.Text = "Dependencies";
            this.Expandable();
        }

        public override void Expandable()
        {
            this.needsPopulate = true;

            this.Nodes.Clear();
            this.Nodes.Add(new TreeNodeBase());
        }

        public override void Populate()
        {
            if (this.needsPopulate)
            {
                this.needsPopulate = false;
                this.Nodes.Clear();

                IAssemblyLoader assemblyLoader = (IAssemblyLoader) this.GetServiceProvider().GetService(typeof(IAssemblyLoader));
                Reflector.Disassembler.ModuleReader moduleReader = new Reflector.Disassembler.ModuleReader(this.module, assemblyLoader);

                foreach(AssemblyName assemblyName in moduleReader.GetReferencedAssemblies())
                {
                    // Each AssemblyNode receives this module so it can later list which of the
                    // module's member references fall into that assembly.
                    AssemblyNode assemblyNode = new AssemblyNode(assemblyName, this.module);
                    this.Nodes.Add(assemblyNode);
                    assemblyNode.Expandable();
                }

                foreach(string moduleName in moduleReader.GetReferencedModules())
                {
                    ModuleReferenceNode moduleReferenceNode = new ModuleReferenceNode(moduleName);
                    this.Nodes.Add(moduleReferenceNode);
                    moduleReferenceNode.Expandable();
                }
            }
        }
    }

    public override void Format(IFormatter formatter, ILanguage language)
    {
        language.ModuleDeclaration(formatter, this.Module);
    }

    /// <summary>
    /// Always adds a placeholder, since every module at least gets a Dependencies child.
    /// </summary>
    public override void Expandable()
    {
        this.needsPopulate = true;
        this.Nodes.Clear();
        this.Nodes.Add(new TreeNodeBase());
    }

    /// <summary>
    /// Children come in fixed order: Dependencies, any type-load error, namespaces, then global
    /// methods and fields.
    /// </summary>
    public override void Populate()
    {
        if (this.needsPopulate)
        {
            this.needsPopulate = false;
            this.Nodes.Clear();

            this.Nodes.Add(new DependenciesNode(this.Module));

            // Starting empty means a non-ReflectionTypeLoadException failure still leads to an
            // empty namespace list instead of a crash.
            Type[] types = new Type [0];
            try
            {
                types = this.Module.GetTypes();
            }
            catch (Exception exception)
            {
                this.Nodes.Add(new ExceptionNode(exception));
                // The types that did load are still listed.
                if (exception is ReflectionTypeLoadException)
                {
                    types = TypeInformation.GetLoadedTypes((ReflectionTypeLoadException) exception);
                }
            }

            // Namespace nodes are populated as soon as they are added, not on expansion.
            NamespaceList namespaceList = new NamespaceList(types);
            foreach(NamespaceInfo namespaceInfo in namespaceList.Namespaces)
            {
                NamespaceNode namespaceNode = new NamespaceNode(namespaceInfo);
                this.Nodes.Add(namespaceNode);
                namespaceNode.Populate();
            }

            ISettings settings = (ISettings) this.GetServiceProvider().GetService(typeof(ISettings));
            IVisibility visibility = (IVisibility) this.GetServiceProvider().GetService(typeof(IVisibility));
            // One comparer is shared by the method and field sorts, both applied only when the
            // Sort setting is on.
            IComparer comparer = new MemberInfoComparer();

            MethodInfo[] methods = this.Module.GetMethods();
            if (settings.Sort)
            {
                System.Array.Sort(methods, comparer);
            }
            // Methods and fields are each added only if IVisibility accepts them.
            foreach (MethodInfo method in methods)
            {
                if (visibility.Method(method))
                {
                    this.Nodes.Add(new MethodNode(method));
                }
            }

            FieldInfo[] fields = this.Module.GetFields();
            if (settings.Sort)
            {
                System.Array.Sort(fields, comparer);
            }
            foreach (FieldInfo field in fields)
            {
                if (visibility.Field(field))
                {
                    this.Nodes.Add(new FieldNode(field));
                }
            }
        }
    }
}
