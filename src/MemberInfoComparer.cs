/*
 * Orders reflection members for sorting, first by type or declaring-type-plus-member name, then,
 * on a tie such as overloads, by MemberInformation's qualified text.
 */
using System;
using System.Reflection;
using Reflector.Reflection;

internal sealed class MemberInfoComparer : System.Collections.IComparer
{
	public int Compare(object x, object y)
	{
		// The same reference, including two nulls, compares equal without looking up any names.
		if (x != y)
		{
			System.Reflection.MemberInfo left = x as System.Reflection.MemberInfo;
			System.Reflection.MemberInfo right = y as System.Reflection.MemberInfo;
			// Ties here are common for overloads, whose sort names are identical, so the qualified
			// text, which includes each member's GetText, decides their order.
			int result = GetSortName(left).CompareTo(GetSortName(right));
			if (result != 0)
			{
				return result;
			}
			string leftText = MemberInformation.GetQualifiedText(left);
			string rightText = MemberInformation.GetQualifiedText(right);
			return leftText.CompareTo(rightText);
		}
		return 0;
	}

	private string GetSortName(System.Reflection.MemberInfo member)
	{
		System.Type type = member as System.Type;
		if (type != null)
		{
			return TypeInformation.GetFullName(type);
		}
		System.Type declaringType = member.DeclaringType;
		if (declaringType != null)
		{
			return TypeInformation.GetFullName(declaringType) + '.' + member.Name;
		}
		return member.Name;
	}
}
