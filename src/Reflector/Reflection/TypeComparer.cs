/*
 * Orders types by full name; the same reference compares equal, and a null or non-Type argument
 * counts as an empty name.
 */
namespace Reflector.Reflection
{
	using System;
	using System.Collections;

	public class TypeComparer : IComparer
	{
		public int Compare(object o, object p)
		{
			if (o == p) return 0;
			Type lhs = o as Type;
			Type rhs = p as Type;
			string lhsFullName = TypeInformation.GetFullName(lhs);
			string rhsFullName = TypeInformation.GetFullName(rhs);
			return lhsFullName.CompareTo(rhsFullName);
		}
	}
}
