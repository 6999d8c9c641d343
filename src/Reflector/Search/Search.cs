/*
 * Runs incremental searches over members and bookmarks and shows the matches in a list view. A
 * Filter subclass walks its source one step per MoveNext, testing each entry against a
 * FilterComparer built from the typed pattern. For members it also checks visibility rules and an
 * optional referenced type, and a step that does not match yields a null Current. MemberListViewer
 * drives a filter on a background thread, sends results to the UI thread in batches through
 * BeginInvoke, and restarts the walk whenever the pattern changes. BookmarkListViewer adds removal
 * of bookmarks from the same list.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security;
using System.Threading;
using System.Windows.Forms;
using Reflector.UserInterface;
using Reflector.Library;
using Reflector.Reflection;
using Reflector.Disassembler;
using Reflector.Search;

namespace Reflector.Search
{
	/// <summary>
	/// Base for search sources. Subclasses supply the enumeration, and this class holds the shared
	/// pattern matcher, assembly provider and visibility rules used by the matching helpers.
	/// </summary>
	public abstract class Filter : IFilter, IMetaDataEnumerator
	{
		/// <summary>
		/// Holds the parsed pattern. Setting FilterPattern re-tokenizes it here, so every CompareTo
		/// call uses the latest words.
		/// </summary>
		private IFilterComparer filterComparer = new FilterComparer();

		private IAssemblyProvider assemblyProvider = null;
		private IVisibility visibility = null;

		protected Filter()
		{
		}

		public string FilterPattern
		{
			get
			{
				return this.filterComparer.FilterPattern;
			}
			set
			{
				this.filterComparer.FilterPattern = value;
			}
		}

		public IAssemblyProvider AssemblyProvider
		{
			get
			{
				return this.assemblyProvider;
			}
			set
			{
				this.assemblyProvider = value;
			}
		}

		public IVisibility Visibility
		{
			get
			{
				return this.visibility;
			}
			set
			{
				this.visibility = value;
			}
		}

		/// <summary>
		/// True when every pattern word matches at least one of args, with the rules in
		/// FilterComparer.
		/// </summary>
		public bool CompareTo(string[] args)
		{
			return this.filterComparer.CompareTo(args);
		}

		/// <summary>
		/// Returns a list item for memberInfo only when it passes the visibility checks and its
		/// name or its declaring type's full name matches the pattern. If referencedType is not
		/// null, the member must also use that type: through a return, field, property or event
		/// handler type, a parameter or index parameter, or, for a type, its base type or an
		/// implemented interface. Otherwise returns null.
		/// </summary>
		protected MemberListViewItem CompareTo(MemberInfo memberInfo, Type referencedType)
		{
			try
			{
				if (memberInfo is ConstructorInfo)
				{
					ConstructorInfo constructorInfo = (ConstructorInfo) memberInfo;

                    if (this.filterComparer.CompareTo(new string[] { constructorInfo.Name, TypeInformation.GetFullName(constructorInfo.DeclaringType) }))
					{
						if ((this.visibility != null) && !this.visibility.Method(constructorInfo))
						{
							return null;
						}

						if ((this.visibility == null) || (constructorInfo.DeclaringType == null) || !this.visibility.Type(constructorInfo.DeclaringType))
						{
							return null;
						}

						if (this.FindType(constructorInfo.GetParameters(), referencedType))
						{
							return new MemberListViewItem(constructorInfo);
						}
					}
				}
				else if (memberInfo is MethodInfo)
				{
					MethodInfo methodInfo = (MethodInfo) memberInfo;

					if ((this.visibility != null) && !this.visibility.Method(methodInfo))
					{
						return null;
					}

					if ((methodInfo.DeclaringType != null) && ((this.visibility == null) || !this.visibility.Type(methodInfo.DeclaringType)))
					{
						return null;
					}

					if (this.filterComparer.CompareTo(new string[] { methodInfo.Name, TypeInformation.GetFullName(methodInfo.DeclaringType) }))
					{
						// Accessor methods are skipped, so a property or event appears once,
						// through its own PropertyInfo or EventInfo entry.
						if (!MethodInformation.IsPropertyAccessor(methodInfo, null) && !MethodInformation.IsEventAccessor(methodInfo, null))
						{
							if ((referencedType == null) || TypeInformation.AreSameType(referencedType, methodInfo.ReturnType) || this.FindType(methodInfo.GetParameters(), referencedType))
							{
								return new MemberListViewItem(methodInfo);
							}
						}
					}
				}
				else if (memberInfo is EventInfo)
				{
					EventInfo eventInfo = (EventInfo) memberInfo;

					if ((this.visibility != null) && !this.visibility.Event(eventInfo))
					{
						return null;
					}

					if ((this.visibility == null) || (eventInfo.DeclaringType == null) || !this.visibility.Type(eventInfo.DeclaringType))
					{
						return null;
					}

					if (this.filterComparer.CompareTo(new string[] { eventInfo.Name, TypeInformation.GetFullName(eventInfo.DeclaringType) }))
					{
						if ((referencedType == null) || TypeInformation.AreSameType(eventInfo.EventHandlerType, referencedType))
						{
							return new MemberListViewItem(eventInfo);
						}
					}
				}
				else if (memberInfo is PropertyInfo)
				{
					PropertyInfo propertyInfo = (PropertyInfo) memberInfo;

					if (this.filterComparer.CompareTo(new string[] { propertyInfo.Name, TypeInformation.GetFullName(propertyInfo.DeclaringType) }))
					{
						if ((this.visibility != null) && !this.visibility.Property(propertyInfo))
						{
							return null;
						}

						if ((this.visibility == null) || (propertyInfo.DeclaringType == null) || !this.visibility.Type(propertyInfo.DeclaringType))
						{
							return null;
						}

						if ((referencedType == null) 
							|| TypeInformation.AreSameType(propertyInfo.PropertyType, referencedType) 
							|| this.FindType(propertyInfo.GetIndexParameters(), referencedType))
						{
							return new MemberListViewItem(propertyInfo);
						}
					}
				}
				else if (memberInfo is FieldInfo)
				{
					FieldInfo fieldInfo = (FieldInfo) memberInfo;

					if ((this.visibility != null) && !this.visibility.Field(fieldInfo))
					{
						return null;
					}

					if ((fieldInfo.DeclaringType != null) && ((this.visibility == null) || !this.visibility.Type(fieldInfo.DeclaringType)))
					{
						return null;
					}

					if (this.filterComparer.CompareTo(new string[] { fieldInfo.Name, TypeInformation.GetFullName(fieldInfo.DeclaringType) }))
					{
						if ((referencedType == null) || TypeInformation.AreSameType(fieldInfo.FieldType, referencedType))
						{
							return new MemberListViewItem(fieldInfo);
						}
					}
				}
				else if (memberInfo is Type)
				{
					Type type = (Type) memberInfo;

					if ((this.visibility == null) || this.visibility.Type(type))
					{
						if (this.filterComparer.CompareTo(new string[] { type.Name, TypeInformation.GetContainerName(type) }))
						{
							// Only the direct base type is compared, while the interface check
							// looks the referenced type up by its full name.
							if ((referencedType == null) || TypeInformation.AreSameType(type.BaseType, referencedType) || (type.GetInterface(referencedType.FullName) != null))
							{
								return new TypeListViewItem(type);
							}
						}
					}
				}
			}
			catch (SecurityException)
			{
			}
			// Reached for members that don't match, for MemberInfo kinds not handled above, and
			// after a SecurityException is swallowed.
			return null;
		}

		/// <summary>
		/// True when type is null (no constraint) or when any parameter's type is, or wraps through
		/// element types, the wanted type. A null array with a non-null type gives false.
		/// </summary>
		private bool FindType(ParameterInfo[] values, Type type)
		{
			if (type == null)
			{
				return true;
			}
			else if (values == null)
			{
				return false;
			}
			else
			{
				foreach (ParameterInfo parameterInfo in values)
				{
					if (this.FindType(parameterInfo.ParameterType, type))
					{
						return true;
					}
				}
				return false;
			}
		}
		/// <summary>
		/// Unwraps arrays, pointers and by-ref types one level per call, so a parameter declared as
		/// ref Foo[] matches Foo after two steps.
		/// </summary>
		private bool FindType(Type value, Type type)
		{
			if (TypeInformation.AreSameType(value, type))
			{
				return true;
			}
			else
			{
				Type elementType = value.GetElementType();
				return (elementType != null) && this.FindType(elementType, type);
			}
		}

		/// <summary>
		/// Column captions and starting widths for the viewer, read once, when the list view has no
		/// columns yet.
		/// </summary>
		public abstract Header[] GetHeaders();

		/// <summary>
		/// Reset, MoveNext and Current follow the enumerator pattern, but a step that returns true
		/// may leave Current null when the entry doesn't match. Progress reports a percentage for
		/// the status bar.
		/// </summary>
		public abstract void Reset();
		public abstract bool MoveNext();
		public abstract object Current { get; }
		public abstract int Progress { get; }
	}
}

/// <summary>
/// Walks the bookmark manager's list by index, matches each bookmark's full name against the
/// pattern, and resolves matches against the provider's assemblies.
/// </summary>
internal sealed class BookmarkSearchFilter : Filter
{
	private IBookmarkManager bookmarkManager;
	private BookmarkListViewItem currentBookmark = null;
	/// <summary>
	/// -1 means before the first bookmark, and MoveNext increments before reading.
	/// </summary>
	private int index = -1;

	public BookmarkSearchFilter(IBookmarkManager bookmarkManager, IAssemblyProvider assemblyProvider, IVisibility visibility)
	{
		this.bookmarkManager = bookmarkManager;

		this.AssemblyProvider = assemblyProvider;
		this.Visibility = visibility;
	}

	public IBookmarkManager BookmarkManager
	{
		get
		{
			return this.bookmarkManager;
		}
	}

	public override Header[] GetHeaders()
	{
		return new Header[] { new Header("Member", 100) };
	}

	public override void Reset()
	{
		this.index = -1;
	}
	public override bool MoveNext()
	{
		this.currentBookmark = null;

		this.index++;
		// The count is re-read on each step. A bookmark that doesn't match still returns true with
		// Current null, so the walk goes on.
		if (this.index < this.bookmarkManager.Bookmarks.Count)
		{
			string bookmark = this.bookmarkManager.Bookmarks[this.index];

			// Only the full name taken from the key is matched, so the declaring type is not a
			// separate argument here.
			if (this.CompareTo(new string[] { MemberKey.GetFullName(bookmark) }))
			{
				this.currentBookmark = new BookmarkListViewItem(bookmark, this.AssemblyProvider.GetAssemblies());
			}

			return true;
		}

		return false;
	}
	public override object Current
	{
		get
		{
			return this.currentBookmark;
		}
	}

	public override int Progress
	{
		get
		{
            int count = this.bookmarkManager.Bookmarks.Count;
            // Example: during the 5th of 20 bookmarks, index 4 gives 4 * 100 / 20 = 20. An empty
            // list reports 0 instead of dividing by zero.
            return (count != 0 ? this.index * 100 / count : 0);
		}
	}
}

namespace Reflector.Search
{
	/// <summary>
	/// A search box over a list view that fills the list with a filter's results as the user types.
	/// StatusBar and DataSource are both used by Start, which runs on a pattern change and when a
	/// parent is set.
	/// </summary>
	public class MemberListViewer : Control
	{
		public event MemberEventHandler Navigate;

		private TextBox pattern = new TextBox();
		private ListView listView = new MemberListView();
		private IStatusBar statusBar = null;
		private IFilter dataSource = null;
		/// <summary>
		/// The background search in progress. Start launches a new one only when this is null or
		/// completed.
		/// </summary>
		protected IAsyncResult task = null;
		/// <summary>
		/// The draw waiting on the UI thread. While it is unfinished, the worker keeps collecting
		/// items instead of posting another draw.
		/// </summary>
		private IAsyncResult drawTask = null;
		private string currentPattern = null;

		/// <summary>
		/// Count of restart requests the worker has not handled yet. Each one makes it clear the
		/// list, apply currentPattern and reset the filter.
		/// </summary>
		private int generation = 0;
		/// <summary>
		/// Nonzero stops the worker loop. Cancel raises it and Start brings it back to zero.
		/// </summary>
		private int done = 0;

		private delegate void SearchCallback();
		private delegate void ResultsCallback(ListViewItem[] items, int percentComplete);

		public MemberListViewer()
		{
			this.TabStop = false;
			this.Dock = DockStyle.Fill;

			// List view:
			this.ListView.BorderStyle = BorderStyle.None;
			this.ListView.TabIndex = 2;
			this.ListView.Dock = DockStyle.Fill;
			this.ListView.MultiSelect = true;
			this.ListView.ItemActivate += new EventHandler(this.ListView_ItemActivate);
			this.ListView.KeyDown += new KeyEventHandler(this.ListView_KeyDown);
			this.Controls.Add(this.ListView);

			// Separator label:
			Label separatorLabel = new Label();
			separatorLabel.Height = 1;
			separatorLabel.Dock = DockStyle.Top;
			this.Controls.Add(separatorLabel);

			// Search text box:
			this.pattern.TabIndex = 1;
			this.pattern.Dock = DockStyle.Top;
			this.pattern.KeyDown += new KeyEventHandler(this.SearchText_KeyDown);
			this.pattern.TextChanged += new EventHandler(this.SearchText_Changed);
			this.Controls.Add(this.pattern);

			// Context menu:
			CommandBarContextMenu contextMenu = new CommandBarContextMenu();
			// Ctrl+C copies the selected rows through CopyCommand.
			contextMenu.Items.AddButton(CommandBarImages.Image5, "&Copy", new EventHandler(this.CopyCommand), Keys.Control | Keys.C);
			this.ListView.ContextMenu = contextMenu;
		}

		protected override void OnEnter(EventArgs e)
		{
			base.OnEnter(e);
			this.pattern.Focus();
		}

		public IStatusBar StatusBar
		{
			get
			{
				return this.statusBar;
			}
			set
			{
				this.statusBar = value;
			}
		}
		public IFilter DataSource
		{
			get
			{
				return this.dataSource;
			}
			set
			{
				this.dataSource = value;
			}
		}

		protected void Cancel()
		{
			Interlocked.Increment(ref this.done);
		}

		/// <summary>
		/// Raising generation first lets a worker that is still running restart itself with the new
		/// pattern, because a second worker is started only when none is active. A fresh worker
		/// also sees generation above zero on its first pass, so it clears the list and applies the
		/// pattern before enumerating.
		/// </summary>
		public void Start()
		{
			Interlocked.Increment(ref this.generation);

			while (this.done > 0)
			{
				Interlocked.Decrement(ref this.done);
			}

			if ((this.task == null) || this.task.IsCompleted)
			{
				if (this.dataSource != null)
				{
					if (this.listView.Columns.Count == 0)
					{
						foreach (Header header in this.dataSource.GetHeaders())
						{
							ColumnHeader newHeader = new ColumnHeader();
							newHeader.Text = header.Name;
							newHeader.Width = header.Width;
							this.listView.Columns.Add(newHeader);
						}
					}

					// The bar runs from 0 to 100 to match the filter's Progress percentage.
					this.statusBar.ShowProgressBar = true;
					this.statusBar.Minimum = 0;
					this.statusBar.Maximum = 100;
					this.statusBar.Value = 0;

					this.ResizeColumns();
					this.pattern.Focus();
					MethodInvoker method = new MethodInvoker(this.InternalStart);
					// The delegate's BeginInvoke runs InternalStart on a thread-pool thread, so
					// the enumeration does not block the UI thread.
					this.task = method.BeginInvoke(null, null);
				}
			}
		}
		/// <summary>
		/// Worker loop. Each pass does one of three things: it handles a pending restart, it takes
		/// one filter step, or, at the end of the source, it draws what is left and exits. With
		/// chunk at 128, count passes 128 on the 129th step, so a draw is tried every 129 steps,
		/// including steps whose Current was null.
		/// </summary>
		private void InternalStart()
		{
			const int chunk = 128;
			int count = 0;

			ArrayList items = new ArrayList();

			while (this.done == 0)
			{
				if (this.generation != 0)
				{
					Interlocked.Decrement(ref this.generation);

					items.Clear();
					// EndInvoke waits until the UI thread has cleared the list, so no item from
					// the old pattern is added after the clear.
					this.EndInvoke(this.BeginInvoke(new SearchCallback(this.ClearItems)));
					// The pattern is read only here, so text typed during a walk takes effect at
					// the next restart.
					this.dataSource.FilterPattern = this.currentPattern;
					this.dataSource.Reset();
				}
				else if (this.dataSource.MoveNext())
				{
					if (this.dataSource.Current != null)
					{
						items.Add(this.dataSource.Current);
					}

					count++;
					if (count > chunk)
					{
						if ((this.drawTask == null) || this.drawTask.IsCompleted)
						{
							// If the previous draw is still pending, the items stay in the list
							// and go out with a later draw.
							this.Draw(items);
						}

						count = 0;
					}
				}
				else
				{
					this.Draw(items);
					break;
				}
			}
		}
		/// <summary>
		/// Moves the collected items into an array and empties the list, so each item is posted
		/// once. The progress value is read now, on the worker thread, and passed along with the
		/// batch.
		/// </summary>
		private void Draw(ArrayList items)
		{
			ListViewItem[] drawItems = new ListViewItem[items.Count];
			items.CopyTo(drawItems, 0);
			items.Clear();

			this.drawTask = this.BeginInvoke(new ResultsCallback(this.InternalDraw), new object[] { drawItems, this.dataSource.Progress });
		}
		/// <summary>
		/// Runs on the UI thread through BeginInvoke. Once the list holds more than 2500 rows the
		/// search is cancelled, and the worker stops at its next loop check.
		/// </summary>
		private void InternalDraw(ListViewItem[] items, int percentComplete)
		{
			this.statusBar.Value = percentComplete;
			if (items.Length > 0)
			{
				this.listView.BeginUpdate();
				this.listView.Items.AddRange(items);
				this.listView.EndUpdate();

				if (this.listView.Items.Count > 2500)
				{
					this.Cancel();
				}
			}
			Application.DoEvents();
		}
		private void ClearItems()
		{
			this.statusBar.Value = 0;
			this.listView.Items.Clear();
			Application.DoEvents();
		}

		/// <summary>
		/// Only a single selection navigates. Bookmark rows whose key didn't resolve have a null
		/// Member and are ignored.
		/// </summary>
		private void ListView_ItemActivate(object sender, EventArgs e)
		{
			if (this.listView.SelectedItems.Count == 1)
			{
				MemberListViewItem item = (MemberListViewItem) this.listView.SelectedItems[0];
				if (item.Member != null)
				{
					this.OnNavigate(new MemberEventArgs(item.Member));
				}
			}
		}
		protected virtual void OnNavigate(MemberEventArgs e)
		{
			if (this.Navigate != null)
			{
				this.Navigate(this, e);
			}
		}

		/// <summary>
		/// Up on the first row hands focus back to the search box, matching Down in
		/// SearchText_KeyDown.
		/// </summary>
		private void ListView_KeyDown(object sender, KeyEventArgs e)
		{
			if ( (e.KeyCode == Keys.Up) && 
				(this.listView.SelectedItems.Count == 1) && 
				(this.listView.SelectedItems[0] == this.listView.Items[0]))
			{
				this.pattern.Focus();
				e.Handled = true;
			}
		}

		protected System.Windows.Forms.ListView ListView
		{
			get
			{
				return this.listView;
			}
		}

		/// <summary>
		/// Every change to the text restarts the search with the new pattern.
		/// </summary>
		private void SearchText_Changed(object sender, EventArgs e)
		{
			this.currentPattern = this.pattern.Text;
			Application.DoEvents();
			this.Start();
		}
		private void SearchText_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Down)
			{
				if (this.listView.Items.Count > 0)
				{
					this.listView.Focus();
					this.listView.SelectedItems.Clear();
					this.listView.Items[0].Selected = true;
					this.listView.Items[0].Focused = true;
				}

				e.Handled = true;
			}
		}

		/// <summary>
		/// Gaining a parent starts a search, and losing one cancels the worker so it stops
		/// enumerating.
		/// </summary>
		protected override void OnParentChanged(EventArgs e)
		{
			if (this.Parent != null)
			{
				Application.DoEvents();
				this.Start();
			}
			else
			{
				this.Cancel();
				Application.DoEvents();
			}
			base.OnParentChanged (e);
		}
		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged (e);
			this.ResizeColumns();
		}
		protected override void OnResize(EventArgs e)
		{
			base.OnResize (e);
			this.ResizeColumns();
		}
		/// <summary>
		/// Scales the columns in proportion so they fill the client width, and does nothing below
		/// 128 pixels. Example: widths 30 and 70 in a 400-pixel view give a totalWidth of 100 and
		/// new widths of 120 and 280.
		/// </summary>
		private void ResizeColumns()
		{
			if (this.listView.Columns.Count > 0)
			{
				if (this.listView.ClientSize.Width >= 128)
				{
					int totalWidth = 0;
					for (int i = 0; i < this.listView.Columns.Count; i++)
					{
						totalWidth += this.listView.Columns[i].Width;
				}

					if (totalWidth == 0)
					{
						totalWidth = this.listView.ClientSize.Width / this.listView.Columns.Count;
					}

					if (totalWidth != 0)
					{
                        for (int i = 0; i < this.listView.Columns.Count; i++)
						{
							this.listView.Columns[i].Width = this.listView.Columns[i].Width * this.listView.ClientSize.Width / totalWidth;
						}
					}
				}
			}
		}

		/// <summary>
		/// Puts one line per selected row on the clipboard, using each item's ToString. For member
		/// rows that is the qualified member text.
		/// </summary>
		private void CopyCommand(object sender, EventArgs e)
		{
			StringWriter tw = new StringWriter(CultureInfo.InvariantCulture);
			foreach (ListViewItem item in this.ListView.SelectedItems)
			{
				tw.WriteLine(item.ToString());
			}
			Clipboard.SetDataObject(tw.ToString());
		}
	}
}

/// <summary>
/// Member list for bookmarks. Its context menu offers Remove in place of the base Copy menu, and
/// its DataSource must be a BookmarkSearchFilter.
/// </summary>
internal sealed class BookmarkListViewer : MemberListViewer
{
	public BookmarkListViewer()
	{
		CommandBarContextMenu contextMenu = new CommandBarContextMenu();
		contextMenu.Items.AddButton(CommandBarImages.Image7, "Remove", new EventHandler(this.RemoveCommand));
		this.ListView.ContextMenu = contextMenu;
		// This runs alongside the base class's own key handler, so Up still returns to the search
		// box and Delete removes a bookmark.
		this.ListView.KeyDown += new KeyEventHandler(this.ListView_KeyDown);
	}

	private void ListView_KeyDown(object sender, KeyEventArgs e)
	{
		if (e.KeyCode == Keys.Delete)
		{
			this.RemoveCommand(sender, EventArgs.Empty);
		}
	}

	private void RemoveCommand(object sender, EventArgs e)
	{
		// Only a single selected row is removed.
		if (this.ListView.SelectedItems.Count == 1)
		{
			BookmarkListViewItem item = (BookmarkListViewItem) this.ListView.SelectedItems[0];
			string bookmark = item.MemberKey; 
			
			// The search is cancelled and its end awaited before the bookmark list changes, then
			// restarted to show the new list. Waiting pumps messages, as the search may wait on
			// this thread to clear the list.
			this.Cancel();
			while ((this.task != null) && !this.task.AsyncWaitHandle.WaitOne(10))
			{
				Application.DoEvents();
			}

			BookmarkSearchFilter bookmarkSource = (BookmarkSearchFilter) this.DataSource;
			IBookmarkManager bookmarkManager = bookmarkSource.BookmarkManager;
			bookmarkManager.RemoveBookmark(bookmark);

			this.Start();
		}
	}
}

namespace Reflector.Search
{
	/// <summary>
	/// A list row for one member. Its text is the member name, its sub-item is the declaring type's
	/// full name, and Member is kept for navigation and copying.
	/// </summary>
	public class MemberListViewItem : ListViewItem
	{
		private MemberInfo member = null;

		public MemberListViewItem()
		{
			// Image index for rows built without a member. BookmarkListViewItem uses the same
			// index when a key doesn't resolve.
			this.ImageIndex = 138;
		}
		public MemberListViewItem(MemberInfo memberInfo)
		{
			this.Member = memberInfo;
			this.Text = memberInfo.Name;
			this.ImageIndex = MemberInformation.GetImageIndex(memberInfo);
			this.ForeColor = MemberInformation.GetColor(memberInfo);
			this.SubItems.Add(TypeInformation.GetFullName(memberInfo.DeclaringType));
		}

		public MemberInfo Member
		{
			get
			{
				return this.member;
			}
			set
			{
				this.member = value;
			}
		}

		public override string ToString()
		{
            return MemberInformation.GetQualifiedText(this.Member);
		}
	}
}

/// <summary>
/// Row for a bookmark key. Member is looked up in the given assemblies and stays null when the key
/// doesn't resolve, and then the row keeps the fallback image and default color.
/// </summary>
internal class BookmarkListViewItem : MemberListViewItem
{
	private string bookmark = string.Empty;

	public BookmarkListViewItem(string memberKey, Assembly[] assemblies)
	{
		this.bookmark = memberKey;
		this.Member = Reflector.Reflection.MemberKey.GetMemberInfo(memberKey, assemblies);
		this.Text = Reflector.Reflection.MemberKey.GetFullName(memberKey);
		this.ImageIndex = 138;

		if (this.Member != null)
		{
			this.ImageIndex = MemberInformation.GetImageIndex(this.Member);
			this.ForeColor = MemberInformation.GetColor(this.Member);
		}
	}

	public string MemberKey
	{
		get
		{
			return this.bookmark;
		}
	}
}

namespace Reflector.Search
{
	/// <summary>
	/// Splits a pattern into lower-case words and tests strings against them. Every word must match
	/// at least one argument: a plain word as a substring, and a quoted word as a whole token.
	/// </summary>
	public sealed class FilterComparer : IFilterComparer
	{
		private string filterPattern = null;
		/// <summary>
		/// Null when the pattern is null, empty, or only quotes and spaces, and then CompareTo
		/// matches everything.
		/// </summary>
		private string[] words = null;

		public FilterComparer()
		{
		}

		public bool CompareTo(string[] args)
		{
			if (this.words != null)
			{
				// Null arguments become empty strings in the caller's array, so the matching below
				// can call string methods on them.
				for (int index = 0; index < args.Length; index++)
				{
					if (args[index] == null)
					{
						args[index] = string.Empty;
					}
				}

				for (int index = 0; index < this.words.Length; index++)
				{
					if (!this.CompareTo(this.words[index], args))
					{
						return false;
					}
				}
			}
			return true;
		}
		/// <summary>
		/// Example: the quoted word "list" is stripped to list and matches Generic.List, because
		/// the lowered argument splits into generic and list. A plain word list would also match
		/// MyListView as a substring.
		/// </summary>
		private bool CompareTo(string value, string[] args)
		{
			if (value.StartsWith("\"") && value.EndsWith("\""))
			{
				value = value.Substring(1, value.Length - 2);
				for (int argIndex = 0; argIndex < args.Length; argIndex++)
				{
					string[] values = args[argIndex].ToLower(CultureInfo.InvariantCulture).Split(new char[] { ' ', '.', '+' });
					foreach (string word in values)
					{
						if (word == value)
						{
							return true;
						}
					}
				}
			}
			else
			{
				// Arguments are lowered but value is not, so this relies on the setter having
				// lowered the words already.
				for (int argIndex = 0; argIndex < args.Length; argIndex++)
				{
					if (args[argIndex] == value)
					{
						return true;
					}
					if (args[argIndex].ToLower(CultureInfo.InvariantCulture).IndexOf(value) != -1)
					{
						return true;
					}
				}
			}
			return false;
		}

		public string FilterPattern
		{
			get
			{
				return this.filterPattern;
			}
			set
			{
				this.filterPattern = value;
				this.words = null;

				if ((value == null) || (value.Replace("\"", "").Replace(" ", "").Length == 0))
				{
					return;
				}

				value = value.ToLower(CultureInfo.InvariantCulture);

				ArrayList splitted = new ArrayList();
				// A one-character pattern becomes a single word.
				if (value.Length == 1)
				{
					splitted.Add(value);
				}
				else
				{
					// Scans from left to right. start marks the first character of the current
					// word, or is -1 between words, and spaces inside quotes do not end a word.
					// Example: foo "bar" gives the words foo and "bar".
					int start = -1;
					bool isInQuote = false;
					for (int index = 0; index < value.Length; index++)
					{
						if (start == -1)
						{
							if (value[index] != ' ')
							{
								start = index;

								if (value[index] == '"')
								{
									isInQuote = !isInQuote;
								}

								// A last character outside quotes that stands alone forms a
								// one-letter word.
								if (!isInQuote && (index == (value.Length - 1)))
								{
									splitted.Add(value.Substring(start));
								}
							}
						}
						else
						{
							if (isInQuote)
							{
								if ((value[index] == '"') || (index == (value.Length - 1)))
								{
									string word = value.Substring(start, index - start + 1);
									// An unclosed quote at the end gets its closing quote here, so
									// foo "ba yields "ba" as its second word.
									if (!word.EndsWith("\""))
									{
										word += '"';
									}

									splitted.Add(word);
									isInQuote = !isInQuote;
									start = -1;
								}
							}
							else
							{
								if (value[index] == ' ')
								{
									string word = value.Substring(start, index - start);
									splitted.Add(word);
									start = -1;
								}
								else if (index == (value.Length - 1))
								{
									string word = value.Substring(start, index - start + 1);
									splitted.Add(word);
									start = -1;
								}
							}
						}
					}
				}

				this.words = new string[splitted.Count];
				splitted.CopyTo(this.words, 0);
			}
		}
	}
}

/// <summary>
/// Runs Filter's member matching over the items of a metadata enumerator, optionally limited to
/// members that use SearchType. Progress comes from the enumerator.
/// </summary>
internal sealed class TypeSearchFilter : Filter
{
	private Type type = null;
	private IMetaDataEnumerator enumerator = null;
	private MemberListViewItem currentItem = null;

	public TypeSearchFilter(IMetaDataEnumerator enumerator)
	{
		this.enumerator = enumerator;
	}

	public Type SearchType
	{
		set
		{
			this.type = value;
		}
		get
		{
			return this.type;
		}
	}

	public override Header[] GetHeaders()
	{
		return new Header[] { new Header("Member", 30), new Header("Type", 70) };
	}

	public override void Reset()
	{
		this.enumerator.Reset();
	}
	public override bool MoveNext()
	{
		this.currentItem = null;
		if (!this.enumerator.MoveNext())
		{
			return false;
		}

		// Each enumerated item is cast to MemberInfo. A member that doesn't match still counts as
		// a step, with Current null.
		MemberInfo memberInfo = (MemberInfo) this.enumerator.Current;
		this.currentItem = CompareTo(memberInfo, this.type);

		return true;
	}
	public override object Current
	{
		get
		{
			return this.currentItem;
		}
	}

	public override int Progress
	{
		get
		{
			return this.enumerator.Progress;
		}
	}
}

namespace Reflector.Search
{
	/// <summary>
	/// Caption and width of one list column. ResizeColumns scales the widths to fill the view, so
	/// they act as proportions, such as 30 and 70 for the type search.
	/// </summary>
	public sealed class Header
	{
		private string name;
		private int width;

		public Header(string name, int width)
		{
			this.name = name;
			this.width = width;
		}

		public string Name
		{
			get
			{
				return this.name;
			}
		}
		public int Width
		{
			get
			{
				return this.width;
			}
		}
	}
}
