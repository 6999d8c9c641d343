/*
 * Bookmarks held as member-key strings, indexed and checked with Contains.
 */
using System.Collections;

namespace Reflector.Library
{
	public interface IBookmarkCollection : ICollection, IEnumerable
	{
		bool Contains(string memberKey);

		string this[int index] { get; }
	}
}
