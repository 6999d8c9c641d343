/*
 * Shows one referenced assembly name as a tree node that loads the real assembly only on demand
 * and expands into the assemblies it references in turn. The constructor stores just the name and
 * the module whose references led here. ResolveAssembly loads through the IAssemblyLoader service
 * and caches the result, or switches the node to showing the load failure. Expandable adds a
 * placeholder child only when loading succeeds, there is no cycle among the ancestor AssemblyNodes
 * and there is at least one reference; Populate then replaces that placeholder with real children.
 * The context menu can also list the members of this assembly that the module references.
 */
using System;
using System.ComponentModel.Design;
using System.Reflection;
using System.Windows.Forms;

using Reflector;
using Reflector.Browser;
using Reflector.ComponentModel;
using Reflector.Disassembler;
using Reflector.Library;
using Reflector.Reflection;
using Reflector.Search;
using Reflector.UserInterface;

internal class AssemblyNode : TreeNodeBase
{
    /// <summary>
    /// Kept in the node's Value, which is the TreeNode Tag, so the getter's cast throws if anything
    /// other than an AssemblyName was stored there.
    /// </summary>
    public AssemblyName AssemblyName
    {
        get
        {
            return (AssemblyName) this.Value;
        }
        set
        {
            this.Value = value;
        }
    }

    /// <summary>
    /// Nothing is loaded here; loading waits for ResolveAssembly, so adding many reference nodes
    /// does not load their assemblies.
    /// </summary>
    public AssemblyNode(AssemblyName assemblyName, Module module) : base()
    {
        this.AssemblyName = assemblyName;
        this.assembly = null;
        this.module = module;

        this.ImageIndex = this.SelectedImageIndex = 140;
        this.Text = assemblyName.Name;
    }

    /// <summary>
    /// The module whose references produced this node; GetMembers reads member references from it,
    /// and Populate hands it to every child.
    /// </summary>
    Module module;
    /// <summary>
    /// Cached by ResolveAssembly; it is null both before the first resolve and after a failed one,
    /// so a failed load is attempted again on the next call.
    /// </summary>
    Assembly assembly;

    protected Module GetModule()
    {
        return this.module;
    }

    /// <summary>
    /// Loads by full name through IAssemblyLoader. On failure the icon becomes 138, the same index
    /// ExceptionNode uses, and the text becomes the loader's exception message. The node must
    /// already be in a browser tree view, because the service provider is reached through it.
    /// </summary>
    protected Assembly ResolveAssembly()
    {
        if (this.assembly == null)
        {
            IAssemblyLoader assemblyLoader = (IAssemblyLoader) this.GetServiceProvider().GetService(typeof(IAssemblyLoader));
            IAssembly        libraryAssembly = assemblyLoader.LoadAssembly(this.AssemblyName.FullName);
            if (libraryAssembly.Assembly != null)
            {
                this.assembly = libraryAssembly.Assembly;
            }
            else
            {
                this.ImageIndex = this.SelectedImageIndex = 138;
                this.Text = libraryAssembly.Exception.Message;
                this.assembly = null;
            }
        }
        return this.assembly;
    }

    /// <summary>
    /// Reads only the cached field, so it does nothing until ResolveAssembly has succeeded, which
    /// normally happens in Expandable.
    /// </summary>
    public override void Activate()
    {
        if (this.assembly != null)
        {
            this.GetBrowser().GoToAssembly(this.assembly);
        }
    }

    public void ActivateHandler(object sender, System.EventArgs e)
    {
        this.Activate();
    }

    /// <summary>
    /// Fills a MemberListViewer with GetMembers' result, wrapped in a TypeSearchFilter fed by the
    /// loader and visibility services, and opens it in the tool window; picking an entry goes to
    /// OnNavigate.
    /// </summary>
    public void ShowDependencies(object sender, System.EventArgs e)
    {
        var listViewer = new MemberListViewer {StatusBar = (IStatusBar) GetServiceProvider().GetService(typeof(IStatusBar))};

        listViewer.Navigate += new MemberEventHandler(this.OnNavigate);

        var members = new TypeSearchFilter(new MemberEnumerator(GetMembers())) { AssemblyProvider = (IAssemblyLoader) GetServiceProvider().GetService(typeof(IAssemblyLoader)), Visibility = (IVisibility) GetServiceProvider().GetService(typeof(IVisibility))
                                                                                                   };

        listViewer.DataSource = members;

        var toolWindow = (IToolWindow) GetServiceProvider().GetService(typeof(IToolWindow));
        toolWindow.Open(listViewer, "Assembly Member Dependencies");

        listViewer.Focus();
    }

    /// <summary>
    /// Closes the tool window right after navigating, so the dependency list is dismissed after one
    /// choice.
    /// </summary>
    private void OnNavigate(object sender, MemberEventArgs e)
    {
        var browser = (IBrowser) GetServiceProvider().GetService(typeof(IBrowser));
        browser.GoToMember(e.Member);

        var toolWindow = (IToolWindow) GetServiceProvider().GetService(typeof(IToolWindow));
        toolWindow.Close();
    }

    /// <summary>
    /// Keeps only those referenced members whose assembly, as MemberInformation.GetAssembly reports
    /// against the loaded assemblies, is this node's assembly, compared by reference. For example,
    /// 10 references with 3 in this assembly give a 3-element array in the same relative order.
    /// </summary>
    private MemberInfo[] GetMembers()
    {
        System.Collections.ArrayList members = new System.Collections.ArrayList();

        ISettings settings = (ISettings) GetServiceProvider().GetService(typeof(ISettings));
        IAssemblyLoader assemblyLoader = (IAssemblyLoader) GetServiceProvider().GetService(typeof(IAssemblyLoader));
        Assembly assembly = assemblyLoader.Load(this.AssemblyName.FullName);

        ModuleReader moduleReader = new ModuleReader(this.module, new SynchronizedAssemblyProvider(assemblyLoader, null));
        MemberInfo[] memberReferences = moduleReader.GetReferencedMembers();

        // Sorting happens before filtering, so the filtered array stays sorted.
        if (settings.Sort)
        {
            System.Array.Sort(memberReferences, new MemberInfoComparer());
        }

        // Filter on assembly
        Assembly[] assemblies = assemblyLoader.GetAssemblies(); 
        for (int i = 0; i < memberReferences.Length; i++)
        {
            if (assembly == MemberInformation.GetAssembly(memberReferences[i], assemblies))
            {
                members.Add(memberReferences[i]);
            }
        }

        MemberInfo[] filteredReferences = new MemberInfo [members.Count];
        members.CopyTo(filteredReferences, 0);

        return filteredReferences; 
    }

    /// <summary>
    /// Assembly Member Dependencies (Ctrl+R) is always offered; Go To Assembly (Enter) appears only
    /// once the assembly has been resolved, matching Activate's own check.
    /// </summary>
    public override CommandBarItem[] GetContextMenu()
    {
        CommandBarButton dependencies = new CommandBarButton(CommandBarImages.Image11, "Assembly Member Dependencies", new System.EventHandler(ShowDependencies), Keys.Control | Keys.R);

        if (this.assembly != null)
        {
            CommandBarItem[] contextMenu = new CommandBarItem[] { new CommandBarButton("Go To Assembly", new System.EventHandler(this.ActivateHandler), Keys.Enter), dependencies };
            return contextMenu;
        }
        else
        {
            CommandBarItem[] contextMenu = new CommandBarItem[] { dependencies };
            return contextMenu;
        }
    }

    /// <summary>
    /// Uses only the name, so it still works when loading failed.
    /// </summary>
    public override void Format(IFormatter formatter, ILanguage language)
    {
        language.AssemblyReference(formatter, this.AssemblyName);
    }

    /// <summary>
    /// With no placeholder the node is drawn as a leaf; that is how a failed load or a reference
    /// cycle stops further expansion.
    /// </summary>
    public override void Expandable()
    {
        this.needsPopulate = true;
        this.Nodes.Clear();

        if (this.ResolveAssembly() == null)
        {
            return;
        }

        if (this.IsCircularReference())
        {
            return;
        }

        bool expandable = (this.ResolveAssembly() != null) && (this.ResolveAssembly().GetReferencedAssemblies().Length > 0);
        if (expandable)
        {
            this.Nodes.Add(new TreeNodeBase());
        }
    }

    /// <summary>
    /// Each child is added before its Expandable call, because the cycle check walks Parent and the
    /// service lookup needs the tree view.
    /// </summary>
    public override void Populate()
    {
        if (this.needsPopulate)
        {
            this.needsPopulate = false;
            this.Nodes.Clear();
            foreach(AssemblyName assemblyName in this.ResolveAssembly().GetReferencedAssemblies())
            {
                AssemblyNode node = new AssemblyNode(assemblyName, this.module);
                this.Nodes.Add(node);
                node.Expandable();
            }
        }
    }

    /// <summary>
    /// Walks up through parent AssemblyNodes and returns true as soon as one resolves to the same
    /// Assembly instance; the walk ends at the first parent that is not an AssemblyNode. For A
    /// referencing B referencing A, the lower A finds the top A and gets no placeholder.
    /// </summary>
    public bool IsCircularReference()
    {
        AssemblyNode current = this;
        while (current.Parent is AssemblyNode)
        {
            current = (AssemblyNode) current.Parent;
            if (current == null)
            {
                return false;
            }

            if (current.ResolveAssembly() == this.ResolveAssembly())
            {
                return true;
            }
        }

        return false;
    }
}
