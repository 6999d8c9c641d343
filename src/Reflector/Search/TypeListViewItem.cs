/*
 * Search-result row for a type: its name goes in the first column and its container name in the
 * second, with the icon and colour that MemberInformation picks for the type.
 */
using System;
using System.Windows.Forms;
using Reflector.Reflection;

namespace Reflector.Search
{
	public class TypeListViewItem : MemberListViewItem
	{
		public TypeListViewItem(Type typeInfo) 
		{
			this.Member = typeInfo;

			this.Text = typeInfo.Name;
			this.ImageIndex = MemberInformation.GetImageIndex(typeInfo);
			this.ForeColor = MemberInformation.GetColor(typeInfo); 

			this.SubItems.Add(TypeInformation.GetContainerName(typeInfo));
		}
		
		public Type Type
		{
			get
			{
				return (Type) this.Member;
			}
		}
	}
}
