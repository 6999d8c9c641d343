/*
 * Keeps a list of bookmarked member keys and mirrors it to the "BookmarkManager" configuration
 * section, reading it once on construction. Each add or remove that changes the list rewrites the
 * whole section, deleting it and creating it again with one Bookmark child per key.
 */
using Reflector.Configuration;
using Reflector.Library;
using System.Collections;

internal class BookmarkManager : IBookmarkManager
{
	IConfigurationManager _ConfigurationManager;
	BookmarkCollection _BookmarkCollection = new BookmarkCollection();

	public BookmarkManager(IConfigurationManager configurationManager)
	{
		this._ConfigurationManager = configurationManager;
		this.LoadBookmarks();
	}

	public void AddBookmark(string memberKey)
	{
		// Duplicates are ignored, and nothing is saved unless the list changed.
		if (!this._BookmarkCollection.Contains(memberKey))
		{
			this._BookmarkCollection.Add(memberKey);
			this.SaveBookmarks();
		}
	}

	public void RemoveBookmark(string memberKey)
	{
		foreach (string bookmark in this._BookmarkCollection)
		{
			if (bookmark == memberKey)
			{
				this._BookmarkCollection.Remove(bookmark);
				this.SaveBookmarks();
				// Leaving the loop at once matters, because ArrayList's enumerator throws on its
				// next step after the list is modified.
				break;
			}
		}
	}

	public IBookmarkCollection Bookmarks
	{
		get { return this._BookmarkCollection; }
	}

	public void LoadBookmarks()
	{
		IConfiguration configuration = this._ConfigurationManager.Open("BookmarkManager");
		// With no stored section, the current list is left as it is rather than cleared.
		if (configuration != null)
		{
			this._BookmarkCollection.Clear();
			foreach (IConfiguration bookmarkConfiguration in configuration.Select("Bookmark"))
			{
				string bookmarkName = bookmarkConfiguration.GetProperty("Name");
				// Entries with an empty Name are dropped.
				if (bookmarkName.Length != 0)
				{
					this._BookmarkCollection.Add(bookmarkName);
				}
			}
		}
	}

	public void SaveBookmarks()
	{
		this._ConfigurationManager.Delete("BookmarkManager");

		// An empty list leaves no section at all, since the old one was deleted just above.
		if (this._BookmarkCollection.Count > 0)
		{
			IConfiguration configuration = this._ConfigurationManager.Create("BookmarkManager");
			foreach (string bookmark in this._BookmarkCollection)
			{
				IConfiguration bookmarkConfiguration = configuration.Add("Bookmark");
				bookmarkConfiguration.SetProperty("Name", bookmark);
			}
		}
	}

	private class BookmarkCollection : IBookmarkCollection
	{
		/// <summary>
		/// Keys compare by string value, so Contains and Remove work on equal strings and not only
		/// on the same instance.
		/// </summary>
		ArrayList _Bookmarks = new ArrayList();

		public IEnumerator GetEnumerator()
		{
			return this._Bookmarks.GetEnumerator();
		}

		public void Clear()
		{
			this._Bookmarks.Clear();
		}

		public void Add(string bookmark)
		{
			this._Bookmarks.Add(bookmark);
		}

		public void Remove(string bookmark)
		{
			this._Bookmarks.Remove(bookmark);
		}

		public bool Contains(string memberKey)
		{
			return this._Bookmarks.Contains(memberKey);
		}

		public string this[int index]
		{
			get { return (string)this._Bookmarks[index]; }
		}

		public void CopyTo(System.Array array, int index)
		{
			this._Bookmarks.CopyTo(array, index);
		}

		public void CopyTo(string[] array, int index)
		{
			this._Bookmarks.CopyTo(array, index);
		}

		public int Count
		{
			get { return this._Bookmarks.Count; }
		}

		public bool IsSynchronized
		{
			get { return this._Bookmarks.IsSynchronized; }
		}

		public object SyncRoot
		{
			get { return this._Bookmarks.SyncRoot; }
		}
	}
}
