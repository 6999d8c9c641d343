/*
 * Detail-view list for search results with one selected row at a time; clicking a column header
 * sorts the rows by that column's text, ascending.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using Reflector;
using Reflector.Reflection;

namespace Reflector.Search
{
	public class MemberListView : ListView
	{
		public MemberListView()
		{
			this.View = View.Details;
			this.MultiSelect = false;
			this.AllowColumnReorder = true;
			this.FullRowSelect = true;
			this.HeaderStyle = ColumnHeaderStyle.Clickable;
			
			this.SmallImageList = new ImageList();
			// Rows choose an image from this browser strip by ImageIndex; pixels of the green
			// given below are drawn as transparent.
			this.SmallImageList.Images.AddStrip(ImageResources.GetBrowserImage());
            this.SmallImageList.ColorDepth = ColorDepth.Depth32Bit;
            this.SmallImageList.TransparentColor = Color.FromArgb(0xFF, 0x00, 0x80, 0x00);
		}

		protected override void OnColumnClick(ColumnClickEventArgs e)
		{
			base.OnColumnClick(e);
			
			// A new comparer is made for every click, and assigning ListViewItemSorter sorts at
			// once; clicking the same column again does not reverse the order.
			ColumnComparer comparer = new ColumnComparer(e.Column);

			this.ListViewItemSorter = comparer;
			this.Sorting = SortOrder.Ascending;
		}

		private sealed class ColumnComparer : IComparer 
		{
			private int _columnIndex = 0;

			public ColumnComparer(int columnIndex)
			{
				_columnIndex = columnIndex;
			}

			public int Compare(Object a, Object b)
			{
				// Every row needs a sub-item for each column that can be clicked; otherwise this
				// index throws. string.CompareTo compares using the current culture.
				string valueA = (a as ListViewItem).SubItems[_columnIndex].Text;
				string valueB = (b as ListViewItem).SubItems[_columnIndex].Text;
				return valueA.CompareTo(valueB);
			}
		}
	}
}
