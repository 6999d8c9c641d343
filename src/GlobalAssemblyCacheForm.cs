/*
 * Shows a dialog that lists the assemblies reported by AssemblyCacheManager, lets the user narrow
 * the list by typing words, and lets them pick one or more rows. UpdateItems fills two parallel
 * arrays, assemblyNames and listViewItems, so that index i in one matches index i in the other.
 * Filter adds the matching prebuilt items to the ListView, and GetSelectedAssemblies maps selected
 * items back through that shared index. The constructor loads the list once, Refresh reloads and
 * refilters with the current text, the arrow keys move focus between the filter box and the list,
 * and clicking a column header sorts by that column's text.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.Globalization;

#pragma warning disable 1591
internal sealed class GlobalAssemblyCacheForm : BaseForm
{
    private TextBox filterTextBox = new TextBox();
    private ListView listView = new ListView();
    /// <summary>
    /// Parallel to listViewItems: the item at index i shows the assembly at index i. UpdateItems
    /// replaces both arrays together.
    /// </summary>
    private AssemblyName[] assemblyNames;
    private ListViewItem[] listViewItems;
    private AssemblyCacheManager gac = new AssemblyCacheManager();
    
    public GlobalAssemblyCacheForm()
	{
		this.Text = "Global Assembly Cache";
		this.ClientSize = new Size(410, 440);

        filterTextBox.Location = new Point(12, 12);
        filterTextBox.Width = 385;
        filterTextBox.TextChanged += new EventHandler(this.OnFilterTextChanged);
        filterTextBox.KeyDown += new KeyEventHandler(this.OnFilterTextBoxKeyDown);
		filterTextBox.TabIndex = 1;
        this.Controls.Add(this.filterTextBox);

        // Five columns, in the same order as the subitem strings built in UpdateItems; the sort
        // comparer indexes subitems by these column positions.
        listView.Columns.AddRange(new ColumnHeader[] { new ColumnHeader() { Text = "Name", Width = 270 }, new ColumnHeader() { Text = "Version", Width = 100 }, new ColumnHeader() { Text = "Culture", Width = 75 }, new ColumnHeader() { Text = "PublicKeyToken", Width = 125 }, new ColumnHeader() { Text = "CodeBase", Width = 1000 }, });
        listView.View = View.Details;
        listView.Location = new Point(12, 35);
        listView.Size = new Size(385, 360);
        listView.FullRowSelect = true;
        listView.AllowColumnReorder = true;
        listView.MultiSelect = true;
        listView.SmallImageList = new ImageList();
        listView.SmallImageList.Images.AddStrip(ImageResources.GetBrowserImage());
        listView.SmallImageList.ColorDepth = ColorDepth.Depth32Bit;
        listView.SmallImageList.TransparentColor = Color.FromArgb(255, 0, 128, 0);
        listView.KeyDown +=new KeyEventHandler(this.OnListViewKeyDown);
        listView.ColumnClick += new ColumnClickEventHandler(this.OnListViewColumnClick);
        listView.TabIndex = 2;
		this.Controls.Add(this.listView);
        
        Button refreshButton = new Button();
        refreshButton.FlatStyle = FlatStyle.Flat;
        // Fills the arrays and the list now, before the form is shown, so the dialog opens
        // populated; the same handler is wired to the button's Click below.
        this.OnRefreshButtonClick(this, EventArgs.Empty);
        refreshButton.Location = new Point(12, 405);
        refreshButton.Text = "&Refresh";
        refreshButton.TabIndex = 3;
        refreshButton.Click += new EventHandler(this.OnRefreshButtonClick);
        this.Controls.Add(refreshButton);

        Button openButton = new Button();
        openButton.FlatStyle = FlatStyle.Flat;
        openButton.Location = new Point(242, 405);
        openButton.Text = @"Open";
        openButton.TabIndex = 4;
        // Open and Cancel close the dialog with their DialogResult; the caller reads the picked
        // rows with GetSelectedAssemblies afterwards.
        openButton.DialogResult = DialogResult.OK;
        this.Controls.Add(openButton);
        this.AcceptButton = openButton;

        Button cancelButton = new Button();
        cancelButton.FlatStyle = FlatStyle.Flat;
        cancelButton.Location = new Point(322, 405);
        cancelButton.Text = "Cancel";
        cancelButton.TabIndex = 5;
        cancelButton.DialogResult = DialogResult.Cancel;
        this.CancelButton = cancelButton;
		this.Controls.Add(cancelButton);
    }

    /// <summary>
    /// Returns the selected assemblies in selection order. Each item is found by reference in
    /// listViewItems, so UpdateItems must not rebuild that array between filtering and this call.
    /// </summary>
    public AssemblyName[] GetSelectedAssemblies()
    {
        int count = this.listView.SelectedItems.Count;
        AssemblyName[] assemblyNames = new AssemblyName[count];

        for (int i = 0; i < count; i++)
        {
            // The ListView holds the same objects stored in listViewItems, so a reference search
            // recovers the index into the parallel assemblyNames array.
            int index = Array.IndexOf(this.listViewItems, this.listView.SelectedItems[i]);
            assemblyNames[i] = this.assemblyNames[index];
        }

        return assemblyNames;
    }
    
    private void OnRefreshButtonClick(object sender, EventArgs e)
    {
        // Reloading must come first, because Filter reads the new arrays and re-adds their items.
        this.UpdateItems();
        this.Filter(this.filterTextBox.Text);
    }

    private void UpdateItems()
    {
        AssemblyName[] assemblyNames = this.gac.GetAssemblyNames();
        this.assemblyNames = new AssemblyName[assemblyNames.Length];
        this.listViewItems = new ListViewItem[assemblyNames.Length];

        for (int i = 0; i < assemblyNames.Length; i++)
        {
            AssemblyName assemblyName = assemblyNames[i];
            this.assemblyNames[i] = assemblyName;

            string name = assemblyName.Name;
            string version = assemblyName.Version.ToString();
            string culture = assemblyName.CultureInfo.ToString();
            // The invariant culture prints as an empty string, which is shown as neutral.
            if (culture.Length == 0)
                culture = "neutral";

            string publicKeyToken = string.Empty;
            // Each token byte becomes two lowercase hex digits; for example, bytes 0x0A and 0xFF
            // give "0aff". An empty token leaves the column empty.
            foreach (byte b in assemblyName.GetPublicKeyToken())
                publicKeyToken += b.ToString("x2", CultureInfo.InvariantCulture);

            string codeBase = assemblyName.CodeBase;

            // The subitem order must match the column order set up in the constructor.
            this.listViewItems[i] = new ListViewItem(new string[] { name, version, culture, publicKeyToken, codeBase }, 140);
        }
    }
    
    private void Filter(string filter)
    {
        // Clears the list and re-adds items from listViewItems, so each item keeps its identity
        // across filter changes.
        listView.Items.Clear();

        string lowerFilter = filter.ToLower(CultureInfo.InvariantCulture);
        // Words are split on single spaces, and every word must match. For example, "system 2.0"
        // keeps an assembly named System.Data with version 2.0.0.0. An empty filter, or an empty
        // word from doubled spaces, matches everything, because IndexOf of an empty string returns
        // 0.
        string[] filterItems = lowerFilter.Split(' ');

        for (int i = 0; i < this.assemblyNames.Length; i++)
        {
            string name = this.assemblyNames[i].Name.ToLower(CultureInfo.InvariantCulture);
            string version = this.assemblyNames[i].Version.ToString().ToLower(CultureInfo.InvariantCulture);

            bool found = true;

            for (int j = 0; j < filterItems.Length; j++)
            {
                // A word may match either the lowercased name or the version; one word that
                // matches neither excludes the assembly.
                if ((name.IndexOf(filterItems[j]) == -1) && 
                    (version.IndexOf(filterItems[j]) == -1))
                {
                    found = false;
                }
            }

            if (found)
            {
                ListViewItem listViewItem = this.listViewItems[i];
                listView.Items.Add(listViewItem);
            }
        }
    }

    private void OnFilterTextChanged(object sender, EventArgs e)
    {
        this.Filter(filterTextBox.Text);
    }
    
    private void OnFilterTextBoxKeyDown(object sender, KeyEventArgs e)
    {
        // The Down arrow in the filter box jumps to the first visible row and replaces any earlier
        // selection.
        if (e.KeyCode != Keys.Down)
            return;

        if (listView.Items.Count == 0)
            return;
        
        listView.SelectedItems.Clear();
        listView.Focus();
        listView.Items[0].Selected = true;
        listView.Items[0].Focused = true;
        
        // Setting Handled stops the text box from also processing the key.
        e.Handled = true;
    }
    
    private void OnListViewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.KeyCode != Keys.Up)
            return;

        if (listView.SelectedItems.Count == 0)
            return;
        
        // Up returns to the filter box only when the top selected row is the list's first row;
        // elsewhere the ListView moves the selection as usual.
        if (listView.SelectedItems[0] != listView.Items[0])
            return;
        
        this.filterTextBox.Focus();
        e.Handled = true;
    }
    
    private void OnListViewColumnClick(object sender, ColumnClickEventArgs e)
    {
        // Each click creates a new comparer, and assigning it resorts the items. The order is
        // always ascending, so clicking the same header again does not reverse it.
        listView.ListViewItemSorter = new ListViewColumnComparer(e.Column);
        listView.Sorting = SortOrder.Ascending;
    }
    
    # region Class ListViewColumnComparer

    private sealed class ListViewColumnComparer : IComparer
    {
        private int columnIndex = 0;

        public ListViewColumnComparer(int columnIndex)
        {
            this.columnIndex = columnIndex;
        }

        public int Compare(object a, object b)
        {
            string strA = (a as ListViewItem).SubItems[this.columnIndex].Text;
            string strB = (b as ListViewItem).SubItems[this.columnIndex].Text;

            return strA.CompareTo(strB);
        }
    }

    # endregion
}
