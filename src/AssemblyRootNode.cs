/*
 * Represents one opened assembly at the top of the browser tree by wrapping the library's
 * IAssembly record, whose Assembly can be null and whose Exception can be set. Expanding lists its
 * modules as ModuleNodes and adds a nested Resources node when manifest resources exist, or shows
 * only an ExceptionNode when loading failed. The icon reflects whether the assembly manager still
 * lists the assembly and whether it can be loaded. The context menu closes the assembly through
 * both the manager and the loader and, for .exe files, jumps to the entry point.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

using Reflector;
using Reflector.ComponentModel;
using Reflector.Library;
using Reflector.Reflection;
using Reflector.UserInterface;

internal sealed class AssemblyRootNode : TreeNodeBase
{
    /// <summary>
    /// Starts with the not-loaded icon; OnCollapse later refreshes it from the assembly manager.
    /// </summary>
    public AssemblyRootNode(IAssembly assembly)
    {
        this.Value = assembly;
        this.Text = assembly.DisplayName;
        this.SetLoadedIcon(false);
    }

    public IAssembly Assembly
    {
        get
        {
            return (IAssembly) this.Value;
        }
    }

    public override void OnCollapse()
    {
        IAssemblyManager assemblyManager = (IAssemblyManager) this.GetServiceProvider().GetService(typeof(IAssemblyManager));
        this.SetLoadedIcon(assemblyManager.Assemblies.Contains(this.Assembly));
    }

    /// <summary>
    /// Chooses 139 when loaded and 140 when not, but 138 replaces both whenever CanLoad is false;
    /// loaded=true with CanLoad=false gives 138.
    /// </summary>
    public void SetLoadedIcon(bool loaded)
    {
        int imageIndex = loaded ? 139 : 140;
        this.ImageIndex = this.SelectedImageIndex = this.Assembly.CanLoad ? imageIndex : 138;
    }

    /// <summary>
    /// Does nothing for an unloaded assembly; a FileNotFoundException raised while reaching the
    /// entry point is swallowed, so the browser stays where it was.
    /// </summary>
    private void OnGoToEntryPoint(object sender, System.EventArgs e)
    {
        Assembly assembly = this.Assembly.Assembly;
        if (assembly != null)
        {
            try
            {
                MethodInfo mainMethod = assembly.EntryPoint;
                this.GetBrowser().GoToMember(mainMethod);
            }
            catch (FileNotFoundException)
            {
            }
        }
    }

    /// <summary>
    /// Removes the assembly from the manager first and then unloads it through the loader.
    /// </summary>
    private void OnCloseAssembly(object sender, System.EventArgs e)
    {
        IAssemblyLoader assemblyLoader = (IAssemblyLoader) this.GetServiceProvider().GetService(typeof(IAssemblyLoader));
        IAssemblyManager assemblyManager = (IAssemblyManager) this.GetServiceProvider().GetService(typeof(IAssemblyManager));
        assemblyManager.CloseAssembly(this.Assembly);
        assemblyLoader.UnloadAssembly(this.Assembly);
    }

    /// <summary>
    /// Populates first so the module children exist, then matches on Module.Name rather than
    /// reference, returning the first match or null.
    /// </summary>
    public ModuleNode FindModuleNode(Module module)
    {
        this.Populate();
        foreach(TreeNode node in this.Nodes)
        {
            if (node is ModuleNode)
            {
                ModuleNode moduleNode = (ModuleNode) node;
                if (moduleNode.Module.Name == module.Name)
                {
                    return moduleNode;
                }
            }
        }
        return null;
    }

    public override CommandBarItem[] GetContextMenu()
    {
        ArrayList commandBarItems = new ArrayList();

        Assembly assembly = this.Assembly.Assembly;
        // The extension is lower-cased with the invariant culture, so APP.EXE qualifies as well.
        if (assembly != null && System.IO.Path.GetExtension(assembly.Location).ToLower(CultureInfo.InvariantCulture) == ".exe")
        {
            commandBarItems.Add(new CommandBarButton("Go To Entry Point", new System.EventHandler(OnGoToEntryPoint)));
        }

        commandBarItems.Add(new CommandBarButton(CommandBarImages.Image7, "Close", new System.EventHandler(OnCloseAssembly)));

        CommandBarItem[] contextMenu = new CommandBarItem[commandBarItems.Count];
        commandBarItems.CopyTo(contextMenu, 0);
        return contextMenu;
    }

    /// <summary>
    /// Writes nothing when the assembly did not load.
    /// </summary>
    public override void Format(IFormatter formatter, ILanguage language)
    {
        if (this.Assembly != null && this.Assembly.Assembly != null)
        {
            language.AssemblyDeclaration(formatter, this.Assembly.Assembly);
        }
    }

    /// <summary>
    /// Always adds a placeholder, because whether there are modules or an error is only known once
    /// Populate runs.
    /// </summary>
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

            // A load error yields a single ExceptionNode and no other children.
            if (this.Assembly.Exception != null)
            {
                this.Nodes.Add(new ExceptionNode(this.Assembly.Exception));
                return;
            }

            Assembly assembly = this.Assembly.Assembly;
            if (assembly != null)
            {
                // Starting from an empty array lets the loop below run harmlessly when GetModules
                // throws, leaving only the ExceptionNode.
                Module[] modules = new Module[0];
                try
                {
                    modules = assembly.GetModules();
                }
                catch (FileNotFoundException exception)
                {
                    this.Nodes.Add(new ExceptionNode(exception));
                }

                for(int i = 0; i < modules.Length; i++)
                {
                    this.Nodes.Add(new ModuleNode(modules[i]));
                }

                if (assembly.GetManifestResourceNames().Length > 0)
                {
                    this.Nodes.Add(new ResourcesNode(assembly));
                }
            }
        }
    }

    /// <summary>
    /// Groups an assembly's manifest resources under one node whose icon switches between 143
    /// collapsed and 144 expanded.
    /// </summary>
    private sealed class ResourcesNode : TreeNodeBase
    {
        Assembly assembly;

        public ResourcesNode(Assembly assembly) : base()
        {
            this.assembly = assembly;

            // Called only to set the initial collapsed icon.
            this.OnCollapse();
            this.Text = "Resources";
            this.Expandable();
        }

        public override void OnExpand()
        {
            this.ImageIndex = this.SelectedImageIndex = 144;
        }

        public override void OnCollapse()
        {
            this.ImageIndex = this.SelectedImageIndex = 143;
        }

        public override void Expandable()
        {
            this.needsPopulate = true;
            this.Nodes.Clear();

            // Normally true, since AssemblyRootNode creates this node only when resources exist.
            bool expandable = (this.assembly.GetManifestResourceNames().Length > 0);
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

                ISettings settings = (ISettings) this.GetServiceProvider().GetService(typeof(ISettings));
                string[] resourceNames = this.assembly.GetManifestResourceNames();
                if (settings.Sort)
                {
                    System.Array.Sort(resourceNames);
                }
                foreach (string resourceName in resourceNames)
                {
                    ResourceNode resourceNode = new ResourceNode(this.assembly, resourceName);
                    this.Nodes.Add(resourceNode);
                    // A child's Expandable reads its resource stream at once, so populating this
                    // node opens every resource.
                    resourceNode.Expandable();
                }
            }
        }
    }
}
