/*
 * Lets the user pick one assembly to remove. PopulateTree lists every assembly from the
 * IAssemblyLoader service as a root node, and each node's icon shows whether the IAssemblyManager
 * service also holds that assembly. OnClosing captures the selected node, and SelectedAssembly
 * reads the assembly from that saved node, so it returns null until the dialog has closed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;

using Reflector;
using Reflector.Reflection;

sealed class RemoveAssemblyForm : BaseForm
{
	private IServiceProvider serviceProvider;
	private TreeView assemblyTreeView;
	/// <summary>
	/// Set only in OnClosing; null before then or when nothing was selected.
	/// </summary>
	private TreeNode selectedNode;

	public RemoveAssemblyForm(IServiceProvider application)
	{
		this.serviceProvider = application;
		this.ClientSize = new System.Drawing.Size(400, 300);
		this.Text = "Remove Assembly";

		// Label
		Label label = new Label();
		label.FlatStyle = FlatStyle.Flat;
		label.Location = new System.Drawing.Point(16, 8);
		label.Text = "Select Assembly:";
		label.Size = new System.Drawing.Size(150, 16);
		this.Controls.Add(label);

		// TreeView
		this.assemblyTreeView = new TreeView();
		this.assemblyTreeView.HotTracking = true;
		this.assemblyTreeView.AllowDrop = true;
		this.assemblyTreeView.ImageList = new ImageList();
		this.assemblyTreeView.ImageList.Images.AddStrip(ImageResources.GetBrowserImage());
		this.assemblyTreeView.ImageList.ColorDepth = ColorDepth.Depth32Bit;
		this.assemblyTreeView.ImageList.TransparentColor = Color.FromArgb(255, 0, 128, 0);
		this.assemblyTreeView.ShowRootLines = false;
		this.assemblyTreeView.Location = new System.Drawing.Point(16, 24);
		this.assemblyTreeView.Size = new System.Drawing.Size(368, 232);
		this.Controls.Add(this.assemblyTreeView);

		// Button - Remove
		Button removeButton = new Button();
		removeButton.FlatStyle = FlatStyle.Flat;
		removeButton.Location = new System.Drawing.Point(229, 265);
		removeButton.Size = new System.Drawing.Size(75, 23);
		removeButton.Text = "Remove";
		// Remove only closes the dialog with OK; the removal itself is left to whoever reads
		// SelectedAssembly.
		removeButton.DialogResult = DialogResult.OK;
		this.Controls.Add(removeButton);
		this.AcceptButton = removeButton;

		// Button - Cancel
		Button cancelButton = new Button();
		cancelButton.FlatStyle = FlatStyle.Flat;
		cancelButton.Location = new System.Drawing.Point(309, 265);
		cancelButton.Size = new System.Drawing.Size(75, 23);
		cancelButton.Text = ResourceStrings.GetString("Cancel");
		cancelButton.DialogResult = DialogResult.Cancel;
		this.Controls.Add(cancelButton);
		this.CancelButton = cancelButton;

		this.PopulateTree();
	}

	/// <summary>
	/// Mono destroys the dialog's handle when it closes, and the tree loses its selection with it,
	/// so the selection is kept at closing for SelectedAssembly.
	/// </summary>
	protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
	{
		this.selectedNode = this.assemblyTreeView.SelectedNode;
		base.OnClosing(e);
	}

	public IAssembly SelectedAssembly
	{
		get 
		{
			if (this.selectedNode != null)
			{
				// PopulateTree adds only AssemblyRootNode objects at the top level, and this cast
				// relies on that.
				AssemblyRootNode node = (AssemblyRootNode) this.selectedNode;
				return node.Assembly;
			}

			return null;
		}
	}

	public void PopulateTree()
	{
        // Clearing first lets the tree be repopulated without duplicates.
        this.assemblyTreeView.Nodes.Clear();

        IAssemblyLoader assemblyLoader = (IAssemblyLoader)this.serviceProvider.GetService(typeof(IAssemblyLoader));
        IAssemblyManager assemblyManager = (IAssemblyManager)this.serviceProvider.GetService(typeof(IAssemblyManager));

        foreach (IAssembly assembly in assemblyLoader.Assemblies)
		{
            AssemblyRootNode assemblyNode = new AssemblyRootNode(assembly);
            // The icon reflects whether the manager's collection contains this same assembly.
            assemblyNode.SetLoadedIcon(assemblyManager.Assemblies.Contains(assembly));
			this.assemblyTreeView.Nodes.Add(assemblyNode);
		}
	}
}
