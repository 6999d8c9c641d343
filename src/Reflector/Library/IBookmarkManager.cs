/*
 * Adds and removes bookmarks by member-key string and exposes the collection.
 */
namespace Reflector.Library
{
	public interface IBookmarkManager
	{
		void AddBookmark(string memberKey);
		void RemoveBookmark(string memberKey);
		IBookmarkCollection Bookmarks { get; }
	}
}
