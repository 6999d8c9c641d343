/*
 * Shows the add-ins an IAddInManager reports as a tree, with one node per add-in and its packages
 * as child nodes, and lets the user load more add-ins from files or unload the selected one. The
 * constructor builds the controls and fills the tree from the manager's AddIns once. After that,
 * the tree stays in step only through the Add and Remove handlers, which call the manager first
 * and then change the nodes. Selection events enable Remove only while an add-in node, not a
 * package node, is selected.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Reflector.ComponentModel;

internal class AddInsDialog : BaseForm
{
	/// <summary>
	/// Every load and unload goes through this manager; the tree only mirrors what it has returned
	/// or been told to drop.
	/// </summary>
	private IAddInManager _addInManager;
	private TreeView treeView = new TreeView();
	private Button addButton = new Button();
	private Button removeButton = new Button();

	public AddInsDialog(IAddInManager addInManager)
	{
		_addInManager = addInManager;
		
		this.ClientSize = new Size(390, 258);
		this.Text = "Add-Ins";
		
		Button closeButton = new Button();
		closeButton.FlatStyle = FlatStyle.System;
		closeButton.Location = new Point(302, 24);
		closeButton.Text = "Close";
		closeButton.Size = new Size(75, 23);
		closeButton.TabIndex = 0;
		closeButton.DialogResult = DialogResult.OK;
		this.Controls.Add(closeButton);
		this.AcceptButton = closeButton;
		// Close is both accept and cancel, so Execute always returns true here.
		this.CancelButton = closeButton;

		this.addButton.FlatStyle = FlatStyle.System;
		this.addButton.Location = new Point(302, 56);
		this.addButton.Text = "&Add...";
		this.addButton.Size = new Size(75, 23);
		this.addButton.TabIndex = 1;
		this.addButton.Click += new EventHandler(this.OnAddButtonClick);
		this.Controls.Add(addButton);

		this.removeButton.FlatStyle = FlatStyle.System;
		this.removeButton.Location = new Point(302, 88);
		this.removeButton.Text = "&Remove";
		this.removeButton.Size = new Size(75, 23);
		this.removeButton.TabIndex = 2;
		this.removeButton.Click += new EventHandler(this.OnRemoveButtonClick);
		this.Controls.Add(removeButton);

		Label libraryLabel = new Label();
		libraryLabel.FlatStyle = FlatStyle.System;
		libraryLabel.Location = new Point(8, 8);
		libraryLabel.Text = "Add-Ins available:";
		libraryLabel.Size = new Size(100, 16);
		this.Controls.Add(libraryLabel);

		treeView.TabIndex = 0;
		treeView.HotTracking = true;
		treeView.ShowLines = false;
		treeView.ImageList = new ImageList();
		// AddStrip cuts the strip into square images; add-in nodes use image 0 and package nodes
		// use image 1.
		treeView.ImageList.Images.AddStrip(ImageResources.GetAddInImage());
		treeView.ImageList.ColorDepth = ColorDepth.Depth32Bit;
		// Pixels of this exact colour in the strip are drawn as transparent.
		treeView.ImageList.TransparentColor = Color.FromArgb(0xFF, 0x00, 0x80, 0x00);
		treeView.AfterSelect += new TreeViewEventHandler(this.OnTreeViewAfterSelect);
		treeView.Location = new Point(8, 24);
		treeView.Size = new Size(286, 226);
		this.Controls.Add(treeView);

		this.treeView.Nodes.Clear();
		foreach (IAddIn addIn in _addInManager.AddIns )
		{
			this.treeView.Nodes.Add(new AddInNode(addIn));
		}
	}

	private void OnAddButtonClick(object sender, EventArgs e)
	{
		OpenFileDialog fileDialog = new OpenFileDialog();
		fileDialog.Filter = ResourceStrings.GetString("AssemblyFilter");
		fileDialog.Title = "Add New Add-In";
		// Several files may be chosen; each one is loaded on its own, so a file that throws shows
		// its message and the loop goes on to the next file.
		fileDialog.Multiselect = true;
		if (fileDialog.ShowDialog() == DialogResult.OK)
		{	
			foreach (string fileName in fileDialog.FileNames)
			{
				try 
				{
					// The manager has already shown why a file it returns null for did not load.
					IAddIn addIn = _addInManager.Load(fileName);
					if (addIn != null)
					{
						// Only add-ins the manager actually returned get a node, so the tree never
						// shows one it did not load.
						this.treeView.Nodes.Add(new AddInNode(addIn));
					}
				} 
				catch (Exception exception)
				{
					MessageBox.Show(exception.Message, ResourceStrings.GetString("ApplicationName"));
				}
			}
		}
		fileDialog.Dispose();
	}

	private void OnRemoveButtonClick(object sender, EventArgs e)
	{
		if (this.treeView.SelectedNode != null)
		{
			// A package node gives null here, so pressing Remove while a package is selected does
			// nothing.
			AddInNode node = this.treeView.SelectedNode as AddInNode;
			if (node != null)
			{
				// The manager unloads first; if Unload throws, the node is not removed and the
				// tree still shows the add-in.
				_addInManager.Unload(node.GetAddIn());
				node.Remove();
			}
		}
	}

	private void OnTreeViewAfterSelect(object sender, TreeViewEventArgs e)
	{
		AddInNode addInTreeNode = e.Node as AddInNode;
		this.removeButton.Enabled = (addInTreeNode != null);
	}
	
	/// <summary>
	/// Keeps the IAddIn instance the manager returned, so Remove can hand back the same object.
	/// </summary>
	private class AddInNode : TreeNode
	{
		public IAddIn _addIn;

		public AddInNode(IAddIn addIn)
		{
			_addIn = addIn;

			this.ImageIndex = this.SelectedImageIndex = 0;
			this.Text = addIn.Name;

			foreach (IPackage package in _addIn.Packages)
			{
				this.Nodes.Add(new PackageNode(package));
			}
		}

		public IAddIn GetAddIn()
		{
			return _addIn;
		}
	}

	/// <summary>
	/// Labels each package with the full name of its runtime type and uses the second image of the
	/// strip.
	/// </summary>
	private class PackageNode : TreeNode
	{
		public IPackage _package = null;
		
		public PackageNode(IPackage package)
		{
			this._package = package;
			
			this.ImageIndex = this.SelectedImageIndex = 1;
			this.Text = this._package.GetType().FullName;
		}
	}
}
