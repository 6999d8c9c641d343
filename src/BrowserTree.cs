/*
 * Shows loaded assemblies in a tree and lets the user browse into them and jump to members.
 * Setting ServiceProvider subscribes the control to the loader's load and unload events and the
 * manager's open and close events. When an assembly loads, nodes are added in one of two layouts.
 * Without flattening, each assembly gets one root node. With FlattenNamespaces, types merge into
 * shared namespace root nodes, followed by module-level method and field nodes, which
 * flatMemberNodes tracks so unloading can remove them. Expanding a node fills it on demand through
 * TreeNodeBase.Populate. Mouse and programmatic selections are recorded in NavigationHistory, and
 * GoToAssembly and GoToMember find a node and select it.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Security.Permissions;
using System.Windows.Forms;
using Reflector;
using Reflector.Reflection;
using Reflector.UserInterface;
internal class BrowserTree
: TreeView
, Reflector.Browser.IBrowser
{
    /// <summary>
    /// Raised after every selection change and also explicitly when unloading leaves the tree with
    /// no root nodes.
    /// </summary>
    public event EventHandler ActiveNodeChanged;
    /// <summary>
    /// Every event handler and lookup below goes through this provider, so it must be set before
    /// assemblies load, files are dropped or navigation is requested.
    /// </summary>
    private IServiceProvider serviceProvider = null;
    /// <summary>
    /// Created in the constructor with this tree as owner, so it can change SelectedNode itself
    /// when going back or forward.
    /// </summary>
    private NavigationHistory history = null;
    /// <summary>
    /// Maps each IAssembly wrapper to the array of module-level MemberNodes it added at the root in
    /// the flattened layout. It is filled only in that layout and lets unloading remove exactly
    /// those nodes.
    /// </summary>
    private readonly Hashtable flatMemberNodes = new Hashtable();
    public BrowserTree()
    {
        this.BorderStyle = BorderStyle.None;
        this.HotTracking = true;
        this.ShowLines = false;
        this.AllowDrop = true;
        this.ImageList = new ImageList();
        // The single browser image strip is split into the list's images. Node ImageIndex values
        // elsewhere index into this list.
        this.ImageList.Images.AddStrip(ImageResources.GetBrowserImage());
        this.ImageList.ColorDepth = ColorDepth.Depth32Bit;
        // Pixels of exactly this opaque green are drawn as transparent.
        this.ImageList.TransparentColor = Color.FromArgb(255, 0, 128, 0);
        this.history = new NavigationHistory(this);
    }
    public Reflector.Browser.IBrowserNode ActiveNode
    {
        get { return (Reflector.Browser.IBrowserNode)this.SelectedNode; }
    }
    public IServiceProvider ServiceProvider
    {
        get { return this.serviceProvider; }
        // The old provider's loader and manager handlers are detached before the swap, so
        // replacing the provider does not leave this tree listening to stale services. Setting
        // null only detaches. The -= works because delegates to the same instance method compare
        // equal.
        set
        {
            if (this.serviceProvider != null)
            {
                IAssemblyLoader loader = (IAssemblyLoader)
                    this.serviceProvider.GetService(typeof(IAssemblyLoader));
                loader.AssemblyLoaded -= new 
                    AssemblyEventHandler(this.OnAssemblyLoaded);
                loader.AssemblyUnloading -= new 
                    AssemblyEventHandler(this.OnAssemblyUnloading);
                IAssemblyManager manager = (IAssemblyManager)
                    this.serviceProvider.GetService(typeof(IAssemblyManager));
                manager.AssemblyOpened -= new 
                    AssemblyEventHandler(this.OnAssemblyOpened);
                manager.AssemblyClosing -= new 
                    AssemblyEventHandler(this.OnAssemblyClosing);
            }
            this.serviceProvider = value;
            if (this.serviceProvider != null)
            {
                IAssemblyLoader loader = (IAssemblyLoader)
                    this.serviceProvider.GetService(typeof(IAssemblyLoader));
                loader.AssemblyLoaded += new
                    AssemblyEventHandler(this.OnAssemblyLoaded);
                loader.AssemblyUnloading += new
                    AssemblyEventHandler(this.OnAssemblyUnloading);
                IAssemblyManager manager = (IAssemblyManager)
                    this.serviceProvider.GetService(typeof(IAssemblyManager));
                manager.AssemblyOpened += new 
                    AssemblyEventHandler(this.OnAssemblyOpened);
                manager.AssemblyClosing += new 
                    AssemblyEventHandler(this.OnAssemblyClosing);
            }
        }
    }
    protected override void WndProc(ref Message message)
    {
        if (message.Msg != 0x0014) // WM_ERASEBKGND: don't erase background
        {
            base.WndProc(ref message);
        }
    }        
    protected override void OnDragEnter(DragEventArgs e)
    {
        // Any drag is accepted and shows a drop cursor. Only file-list data is actually acted on
        // when dropped.
        e.Effect = DragDropEffects.All;
        base.OnDragEnter(e);
    }

    protected override void OnDragDrop(DragEventArgs e)
    {
        // Each dropped path is loaded and then opened, one at a time in order. If loading one file
        // throws, the loop ends and the later files are not opened.
        if (e.Data.GetDataPresent(DataFormats.FileDrop))
        {
            string[] files = 
                (string[])e.Data.GetData(DataFormats.FileDrop);
            foreach (string file in files)
            {
                IAssemblyLoader loader = (IAssemblyLoader)
                    this.ServiceProvider.GetService(
                    typeof(IAssemblyLoader)
                    );
                IAssemblyManager manager = (IAssemblyManager)
                    this.ServiceProvider.GetService(
                    typeof(IAssemblyManager)
                    );
                IAssembly newAssembly = loader.LoadAssemblyFile(file);
                manager.OpenAssembly(newAssembly);
            }
        }
        base.OnDragDrop(e);
    }
    protected override void OnMouseUp(MouseEventArgs e)
    {
        base.OnMouseUp(e);
    }
    protected override void OnMouseDown(MouseEventArgs e)
    {
        // XButton1 and XButton2 are the mouse's extra side buttons and map to history back and
        // forward.
        base.OnMouseDown(e);
        if (e.Button == MouseButtons.XButton1)
        {
            this.History.Back();
        }
        else if (e.Button == MouseButtons.XButton2)
        {
            this.History.Forward();
        }
        else
        {
            // Selecting on mouse down makes the node under any button, including the right one,
            // become selected at once.
            TreeNode node = this.GetNodeAt(e.X, e.Y);
            if (node == null) //ignore empty areas
            {
                return; // don't cause any selection effects
            }
            this.SelectedNode = node;
        }       
    }
    /// <summary>
    /// Which layout is built depends on settings.FlattenNamespaces at the moment of loading.
    /// OnAssemblyUnloading reads the same setting to decide how to take the nodes away again.
    /// </summary>
    private void OnAssemblyLoaded(object sender, AssemblyEventArgs e)
    {
        ISettings settings = (ISettings)
            this.ServiceProvider.GetService(typeof(ISettings));
        IVisibility visibility = (IVisibility)
            this.ServiceProvider.GetService(typeof(IVisibility));
        if (settings.FlattenNamespaces)
        {
            IAssembly assemblyWrapper = e.Assembly;
            // In the flattened layout, a wrapper without a runtime Assembly adds nothing.
            if ((assemblyWrapper != null) && (assemblyWrapper.Assembly != null))
            {
                // BeginUpdate and EndUpdate stop redrawing while many nodes are inserted.
                this.BeginUpdate();
                // If GetTypes throws ReflectionTypeLoadException, the types that did load are
                // listed. Its module-level methods and fields are still added.
                Type[] types = new Type[0];
                try
                {
                    types = assemblyWrapper.Assembly.GetTypes();
                }
                catch (System.Reflection.ReflectionTypeLoadException ex)
                {
                    types = TypeInformation.GetLoadedTypes(ex);
                } 
                // Groups the loaded types by namespace name, so each namespace gets one node here.
                NamespaceList namespaces = new NamespaceList(types);
                foreach (NamespaceInfo ns in namespaces.Namespaces)
                {
                    // A namespace that several assemblies share reuses one root node, so its types
                    // appear together.
                    NamespaceNode nsNode = this.FindNamespaceNode(ns.Name);
                    if (nsNode == null)
                    {
                        nsNode = new NamespaceNode(new NamespaceInfo(ns.Name));
                        // A linear scan stops at the first root whose text does not sort before
                        // the new name. For example, with roots "System" and "System.IO", the name
                        // "System.Drawing" passes "System" and stops at "System.IO", so it is
                        // inserted at position 1.
                        int pos = 0;
                        while (
                            (pos < this.Nodes.Count) && 
                            (this.Nodes[pos].Text.CompareTo(nsNode.Text) < 0)
                            )
                        {
                            pos++;
                        }
                        this.Nodes.Insert(pos, nsNode);
                        // Only when nothing is selected does the new node become selected, so
                        // later loads keep the user's current selection.
                        if ((this.SelectedNode == null) || (this.Nodes.Count == 0))
                        {
                            this.SelectedNode = nsNode;
                        }
                    }
                    // Types are stored under the assembly's full name, so unloading can remove
                    // just this assembly's share. A second add under the same key makes the
                    // Hashtable throw.
                    nsNode.AddTypes(assemblyWrapper.Assembly.FullName, ns.GetTypes());
                }


                ArrayList memberNodeList = new ArrayList();

                // Module-level methods and fields are those defined on the module rather than
                // inside any type.
                foreach (System.Reflection.Module module in assemblyWrapper.Assembly.GetModules())
                {
                    System.Reflection.MethodInfo[] methods = new System.Reflection.MethodInfo[0];
                    // A failure to read a module's methods is reported and treated as "no
                    // methods", so its fields and the other modules are still added.
                    try
                    {
                        methods = module.GetMethods();
                    }
                    catch (Exception ex)
                    {
                        ErrorReporter.ReportException(ex);
                    }
                    for (int i = 0; i < methods.Length; i++)
                    {
                        if (visibility.Method(methods[i]))
                        {
                            MethodNode methodNode = new MethodNode(methods[i]);                                                        
                            // Root order is all namespace nodes, then method nodes sorted by text,
                            // then field nodes sorted by text. For example, with roots [ns A, ns
                            // B, "bar", "zoo"] and new method "foo", j skips two namespaces to 2,
                            // passes "bar" to 3 and stops at "zoo", so "foo" is inserted at 3.
                            int j = 0;
                            // skip namespaces
                            while ((j < this.Nodes.Count) &&
                                this.Nodes[j] is NamespaceNode)        
                            {
                                j++;
                            }
                            // skip methods
                            while ((j < this.Nodes.Count) &&
                                this.Nodes[j] is MethodNode &&
                                this.Nodes[j].Text.CompareTo(
                                methodNode.Text
                                ) < 0)
                            {
                                j++;
                            }
                            this.Nodes.Insert(j, methodNode);
                            methodNode.Expandable();
                            memberNodeList.Add(methodNode);                            
                            if (
                                (this.SelectedNode == null) ||
                                (this.Nodes.Count == 0)
                                )
                            {
                                this.SelectedNode = methodNode;
                            }
                        }                        
                    }
                    System.Reflection.FieldInfo[] fields = new System.Reflection.FieldInfo[0];
                    try
                    {
                        fields = module.GetFields();
                    }
                    catch (Exception ex)
                    {
                        ErrorReporter.ReportException(ex);
                    }
                    for (int i = 0; i < fields.Length; i++)
                    {
                        if (visibility.Field(fields[i]))
                        {
                            FieldNode fieldNode = new FieldNode(fields[i]);
                            // Fields are placed after every namespace node and every method node,
                            // then sorted among the fields.
                            int j = 0;
                            // skip namespaces
                            while ((j < this.Nodes.Count) &&
                               this.Nodes[j] is NamespaceNode)
                            {
                                j++;
                            }
                            // skip methods
                            while ((j < this.Nodes.Count) &&
                               this.Nodes[j] is MethodNode)
                            {
                                j++;
                            }
                            // skip fields
                            while ((j < this.Nodes.Count) &&
                                this.Nodes[j] is FieldNode &&
                                this.Nodes[j].Text.CompareTo(
                                fieldNode.Text
                                ) < 0)
                            {
                                j++;
                            }
                            this.Nodes.Insert(j, fieldNode);
                            fieldNode.Expandable();
                            memberNodeList.Add(fieldNode);     
                            if (
                                (this.SelectedNode == null) ||
                                (this.Nodes.Count == 0)
                                )
                            {
                                this.SelectedNode = fieldNode;
                            }
                        }
                    }                    
                }
                MemberNode[] memberNodes = new MemberNode[memberNodeList.Count];
                memberNodeList.CopyTo(memberNodes, 0);
                // The key is the wrapper object itself, so unloading finds the entry only through
                // a wrapper that Hashtable considers equal to this one.
                this.flatMemberNodes[assemblyWrapper] = memberNodes;
                this.EndUpdate();
            }
        }
        else
        {
            this.BeginUpdate();
            // This must be computed before the Add, because afterwards Nodes.Count is never 0.
            bool changeSelection = 
                (this.SelectedNode == null) ||
                (this.Nodes.Count == 0);
            // In the unflattened layout, assembly nodes are appended at the end in load order, not
            // sorted.
            AssemblyRootNode assemblyNode = new AssemblyRootNode(e.Assembly);      
            assemblyNode.Expandable();
            this.Nodes.Add(assemblyNode);
            if (changeSelection)
            {
                this.SelectedNode = assemblyNode;
            }
            this.EndUpdate();
        }
    }

    /// <summary>
    /// Undoes OnAssemblyLoaded for the layout that is current now.
    /// </summary>
    private void OnAssemblyUnloading(object sender, AssemblyEventArgs e)
    {
        ISettings settings = (ISettings)
            this.ServiceProvider.GetService(typeof(ISettings));
        if (settings.FlattenNamespaces)
        {               
            IAssembly assemblyWrapper = e.Assembly;
            if (
                (assemblyWrapper != null) && 
                (assemblyWrapper.Assembly != null) 
                )
            {
                this.BeginUpdate();
                // The roots are copied into an array first, because removing nodes from Nodes
                // while enumerating it would shift the entries still to be visited.
                TreeNode[] nodes = new TreeNode[this.Nodes.Count];
                for (int i = 0; i < this.Nodes.Count; i++)
                {
                    nodes[i] = this.Nodes[i];
                }
                foreach (TreeNode node in nodes)
                {
                    if (node is NamespaceNode)
                    {                        
                        NamespaceNode namespaceNode = (NamespaceNode)node;       
                        // Only this assembly's types are taken out. The namespace node disappears
                        // only when no key inside it still holds types.
                        namespaceNode.RemoveTypes(assemblyWrapper.Assembly.FullName);
                        if (namespaceNode.IsEmpty)
                        {
                            namespaceNode.Remove();
                        }
                    }
                }

                // The module-level nodes recorded at load are removed by reference, and the
                // dictionary entry is dropped so it no longer holds them.
                MemberNode[] memberNodes = 
                    (MemberNode[])this.flatMemberNodes[assemblyWrapper];
                this.flatMemberNodes.Remove(assemblyWrapper);
                foreach (TreeNode memberNode in memberNodes)
                {
                    memberNode.Remove();
                }

                // With no roots left, listeners are told explicitly that the active node changed.
                if (this.Nodes.Count == 0)
                {
                    this.OnActiveNodeChanged(EventArgs.Empty);
                }
                this.EndUpdate();
            }
        }
        else
        {
            this.BeginUpdate();
            // In this layout every root is an AssemblyRootNode, so the cast holds. The search
            // stops at the first node whose wrapper is the same reference, and EndUpdate balances
            // BeginUpdate on both exit paths.
            for (int pos = 0; pos < this.Nodes.Count; pos++)
            {
                AssemblyRootNode node = (AssemblyRootNode)this.Nodes[pos];
                if (node.Assembly == e.Assembly)
                {
                    node.Remove();
                    if (this.Nodes.Count == 0)
                    {
                        this.OnActiveNodeChanged(EventArgs.Empty);
                    }
                    this.EndUpdate();
                    return;
                }
            }
            this.EndUpdate();
        }
    }

    /// <summary>
    /// Only the unflattened layout reacts to closing: the assembly's node stays in the tree and
    /// only its icon switches to the not-loaded look. The flattened layout has no per-assembly node
    /// to mark.
    /// </summary>
    private void OnAssemblyClosing(object sender, AssemblyEventArgs e)
    {
        ISettings settings = (ISettings)
            this.ServiceProvider.GetService(typeof(ISettings));
        if (settings.FlattenNamespaces == false)
        {
            for (int pos = 0; pos < this.Nodes.Count; pos++)
            {
                AssemblyRootNode assemblyNode = (AssemblyRootNode)this.Nodes[pos];
                if (assemblyNode.Assembly == e.Assembly)
                {
                    assemblyNode.SetLoadedIcon(false);
                }
            }
        }
    }

    /// <summary>
    /// This mirrors OnAssemblyClosing by switching the matching assembly node back to the loaded
    /// icon.
    /// </summary>
    private void OnAssemblyOpened(object sender, AssemblyEventArgs e)
    {
        ISettings settings = (ISettings)
            this.ServiceProvider.GetService(typeof(ISettings));
        if (settings.FlattenNamespaces == false)
        {
            for (int pos = 0; pos < this.Nodes.Count; pos++)
            {
                AssemblyRootNode assemblyNode = (AssemblyRootNode)this.Nodes[pos];
                if (assemblyNode.Assembly == e.Assembly)
                {
                    assemblyNode.SetLoadedIcon(true);
                }
            }
        }
    }

    public Reflector.Browser.IHistory History
    {
        get { return this.history; }
    }

    /// <summary>
    /// Children are filled only when a node is first expanded. Every node in this tree must derive
    /// from TreeNodeBase for the cast to succeed. A wait cursor is shown while Populate runs, and
    /// afterwards it is set to Arrow rather than restored.
    /// </summary>
    protected override void OnBeforeExpand(TreeViewCancelEventArgs e)
    {
        base.OnBeforeExpand(e);
        TreeNodeBase nodeHeader = (TreeNodeBase)e.Node;
        this.Cursor = Cursors.WaitCursor;
        this.BeginUpdate();
        nodeHeader.Populate();
        this.Cursor = Cursors.Arrow;
        nodeHeader.OnExpand();
        this.EndUpdate();
    }

    protected override void OnBeforeCollapse(TreeViewCancelEventArgs e)
    {
        base.OnBeforeCollapse(e);
        TreeNodeBase nodeHeader = (TreeNodeBase)e.Node;
        nodeHeader.OnCollapse();
    }

    /// <summary>
    /// Selections made by keyboard are not recorded, so arrowing through the tree does not fill the
    /// history. Mouse and programmatic selections are recorded, except the selections that Back and
    /// Forward make, which NavigationHistory suppresses itself.
    /// </summary>
    protected override void OnAfterSelect(TreeViewEventArgs e)
    {
        base.OnAfterSelect(e);
        TreeNodeBase node = (TreeNodeBase)e.Node;
        if (e.Action != TreeViewAction.ByKeyboard)
        {
            this.history.Record(node);
        }
        OnActiveNodeChanged(EventArgs.Empty);
    }

    protected virtual void OnActiveNodeChanged(EventArgs e)
    {
        if (ActiveNodeChanged != null)
        {
            this.ActiveNodeChanged.Invoke(this, e);
        }
    }

    /// <summary>
    /// The loader is first asked to load the assembly by full name. Root AssemblyRootNodes are then
    /// matched by FullName rather than by reference. The result is null for a null assembly and in
    /// the flattened layout, which has no assembly roots.
    /// </summary>
    private AssemblyRootNode FindAssemblyNode(System.Reflection.Assembly assembly)
    {
        if (assembly != null)
        {
            IAssemblyLoader loader = (IAssemblyLoader)
                this.ServiceProvider.GetService(typeof(IAssemblyLoader));
            loader.LoadAssembly(assembly.FullName);
            foreach (TreeNode x in this.Nodes)
            {
                if (x is AssemblyRootNode)
                {
                    AssemblyRootNode node = (AssemblyRootNode)x;
                    if (node.Assembly.Assembly != null)
                    {
                        if (assembly.FullName == node.Assembly.Assembly.FullName)
                        {                            
                            return node;
                        }
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Both null and empty names find the node shown as "-", which is how NamespaceNode labels the
    /// unnamed namespace. Because &amp;&amp; binds tighter than ||, a "-" node matches only when
    /// the name asked for is empty.
    /// </summary>
    private NamespaceNode FindNamespaceNode(string name)
    {
        if (name == null)
        {
            name = string.Empty;
        }
        foreach (TreeNode x in this.Nodes)
        {
            if (x is NamespaceNode)
            {
                NamespaceNode node = (NamespaceNode)x;
                if (node.Text == name || name.Length == 0 && node.Text == "-")
                {
                    return node;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Nested types are resolved recursively through their declaring type. For example, for
    /// Outer+Mid+Inner, Outer is found first, then Mid among Outer's children, then Inner among
    /// Mid's. Top-level types are found through the namespace node in the flattened layout, or
    /// through assembly, module and namespace nodes otherwise. The search returns null at the first
    /// level that is missing.
    /// </summary>
    private TypeNode FindTypeNode(Type type)
    {
        if (type.DeclaringType != null)
        {
            TypeNode node = this.FindTypeNode(type.DeclaringType);
            if (node == null)
            {
                return null;
            }
            return node.FindNode(type);
        }
        else
        {
            ISettings settings = (ISettings)
                this.ServiceProvider.GetService(typeof(ISettings));
            if (settings.FlattenNamespaces)
            {
                NamespaceNode nsNode = this.FindNamespaceNode(type.Namespace);
                if (nsNode == null)
                {
                    return null;
                }
                else
                {
                    return nsNode.FindType(type);
                }
            }
            else
            {
                AssemblyRootNode assemblyNode = this.FindAssemblyNode(type.Module.Assembly);
                if (assemblyNode == null)
                {
                    return null;
                }
                ModuleNode moduleNode = assemblyNode.FindModuleNode(type.Module);
                if (moduleNode == null)
                {
                    return null;
                }
                NamespaceNode nsNode = moduleNode.FindNamespaceNode(type.Namespace);
                if (nsNode == null)
                {
                    return null;
                }
                else
                {
                    return nsNode.FindType(type);
                }
            }
        }
    }

    public void GoToAssembly(System.Reflection.Assembly assemblyInstance)
    {
        if (assemblyInstance != null)
        {
            IAssemblyLoader loader = (IAssemblyLoader)
                    this.ServiceProvider.GetService(typeof(IAssemblyLoader));
            loader.LoadAssembly(assemblyInstance.FullName);

            AssemblyRootNode node = this.FindAssemblyNode(assemblyInstance);
            if (node != null)
            {
                // Clearing and then restoring the current selection before choosing the target
                // makes a selection change happen even when the target is already selected. Record
                // ignores an entry that repeats the last one.
                TreeNode x = this.SelectedNode;
                this.SelectedNode = null;
                this.SelectedNode = x;
                this.SelectedNode = node;
                this.Focus();
            }
            else
            {
                MessageBox.Show(
                    "Automatic navigation failed. The assembly may be hidden due to your view settings.",
                    ResourceStrings.GetString("ApplicationName")
                    );
            }
        }
    }

    public void GoToMember(System.Reflection.MemberInfo memberInfo)
    {
        if (memberInfo != null)
        {
            MemberNode node = null;
            // A Type is a MemberInfo too, so types are found through their own tree position
            // rather than through a declaring type.
            Type type = memberInfo as Type;
            if (type != null)
            {
                IAssemblyLoader loader = (IAssemblyLoader)
                    this.ServiceProvider.GetService(typeof(IAssemblyLoader));
                loader.LoadAssembly(type.Module.Assembly.FullName);
                node = this.FindTypeNode(type);
            }
            else
            {
                // Members with no declaring type are module-level, so every module of every
                // assembly is searched. In the flat layout they are root nodes themselves.
                if (memberInfo.DeclaringType == null)
                {
                    foreach (TreeNode root in this.Nodes)
                    {
                        AssemblyRootNode assemblyNode = root as AssemblyRootNode;
                        if (assemblyNode == null)
                        {
                            // In the flattened layout the roots that are MemberNodes are searched
                            // directly. Namespace roots are skipped.
                            node = (root is MemberNode) ? ((MemberNode)root).FindNode(memberInfo) : null;
                            if (node != null)
                            {
                                break;
                            }
                            continue;
                        }
                        // The assembly node is populated first so that its module children exist
                        // to be searched.
                        assemblyNode.Populate();
                        foreach (TreeNodeBase x in assemblyNode.Nodes)
                        {
                            if (x is ModuleNode)
                            {
                                ModuleNode moduleNode = (ModuleNode)x;
                                node = moduleNode.FindMemberNode(memberInfo);
                                if (node != null)
                                {
                                    break;
                                }
                            }
                        }
                        if (node != null)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    IAssemblyLoader loader = (IAssemblyLoader)
                        this.ServiceProvider.GetService(typeof(IAssemblyLoader));
                    loader.LoadAssembly(memberInfo.DeclaringType.Module.Assembly.FullName);
                    TypeNode typeNode = this.FindTypeNode(memberInfo.DeclaringType);
                    if (typeNode != null)
                    {
                        // A TypeNode is a MemberNode, so the member is looked up among the
                        // declaring type's children.
                        node = ((MemberNode)typeNode).FindNode(memberInfo);
                    }
                }
            }
            if (node != null)
            {
                TreeNode x = this.SelectedNode;
                this.SelectedNode = null;
                this.SelectedNode = x;
                this.SelectedNode = node;
                this.Focus();
            }
            else
            {
                MessageBox.Show(
                    "Automatic navigation failed. The member is not loaded or may be hidden due to your visibility settings.",
                    ResourceStrings.GetString("ApplicationName")
                    );
            }
        }
    }
    /// <summary>
    /// Keeps a 32-slot record of visited nodes. position counts the entries up to and including the
    /// current one, so nodes[position - 1] is the current node. Back and Forward skip entries whose
    /// node has since left the tree, and they turn recording off while they select, so the
    /// selection they make is not appended.
    /// </summary>
    private sealed class NavigationHistory
    : Reflector.Browser.IHistory
    {
        private TreeView treeView = null;
        private bool recording = true;
        /// <summary>
        /// Fixed capacity: when the buffer is full, the oldest entry is dropped.
        /// </summary>
        private TreeNode[] nodes = new TreeNode[32];
        private int position = 0;
        public NavigationHistory(TreeView owner)
        {
            this.treeView = owner;
        }
        #region IHistory Members

        public void Back()
        {
            // The scan starts at position - 2 because position - 1 is the current node. For
            // example, with entries [A, B, C] and position 3, Back selects B and sets position to
            // 2. Forward then starts at index 2 and selects C.
            for (int pos = this.position - 2; pos >= 0; pos--)
            {
                if (
                    (this.nodes[pos] != null) &&
                    (this.nodes[pos].TreeView != null)
                    ) // check TreeView property to determine if it has been added to tree
                {
                    // Recording is switched off here because setting SelectedNode raises
                    // OnAfterSelect, which would call Record.
                    this.recording = false;
                    this.treeView.SelectedNode = this.nodes[pos];
                    this.recording = true;
                    this.position = pos + 1;
                    return;
                }
            }
        }

        public void Forward()
        {
            // Forward searches from the slot just after the current entry up to the end of the
            // buffer, for the first node still in a tree.
            for (int pos = this.position; pos < this.nodes.Length; pos++)
            {
                if (
                    (this.nodes[pos] != null) &&
                    (this.nodes[pos].TreeView != null)
                    ) // check TreeView property to determine if it has been added to tree
                {
                    this.recording = false;
                    this.treeView.SelectedNode = this.nodes[pos];
                    this.recording = true;
                    this.position = pos + 1;
                    return;
                }
            }
        }

        #endregion

        public void Record(TreeNode node)
        {
            if (this.recording)
            {
                // Selecting the current entry again adds nothing.
                if ((this.position > 0) && (this.nodes[this.position - 1] == node))
                {
                    return;
                }
                // When the buffer is full, every entry shifts left one slot and nodes[0] is lost.
                // For example, at position 32 the entries shift, position becomes 31, the node is
                // written at index 31, and position returns to 32.
                if (this.position >= this.nodes.Length)
                {
                    for (int pos = 1; pos < this.nodes.Length; pos++)
                    {
                        this.nodes[pos - 1] = this.nodes[pos];
                    }
                    this.position--;
                }
                this.nodes[this.position] = node;
                this.position++;
                // Recording a new node clears every later slot, so the forward entries are gone
                // after a fresh navigation.
                for (int pos = this.position; pos < this.nodes.Length; pos++)
                {
                    this.nodes[pos] = null;
                }
            }
        }
    }
}
