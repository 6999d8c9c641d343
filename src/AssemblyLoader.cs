/*
 * Loads assemblies by full name or by file path and keeps one entry per distinct assembly. It also
 * answers the runtime's assembly and type resolve requests from that list. LoadAssembly and
 * LoadAssemblyFile wrap each request in an AssemblyEntry and pass it to _LoadAssembly, which
 * returns an existing entry when location or full name match, and otherwise adds the new entry and
 * raises AssemblyLoaded. An entry loads lazily on first access to Assembly or Exception and stores
 * a file failure instead of throwing it. When the runtime cannot find an assembly,
 * OnAssemblyResolve searches the loaded ones and, if UseResolver is on, lets AssemblyFileResolver
 * ask the user for the file, which is then loaded back through this loader.
 */
using Reflector.Disassembler;
using Reflector.Reflection;
using System;
using System.Collections;
using System.IO;
using System.Reflection;

internal class AssemblyLoader : IAssemblyLoader, IAssemblyProvider
{
	private AssemblyCollection _Assemblies;
	private AssemblyFileResolver _Resolver;
	/// <summary>
	/// On by default; when false, OnAssemblyResolve only searches assemblies already loaded and
	/// never opens the file dialog.
	/// </summary>
	private bool _UseResolver;

	public event AssemblyEventHandler AssemblyLoaded;
	public event AssemblyEventHandler AssemblyUnloading;

	public AssemblyLoader()
	{
		this._Assemblies = new AssemblyCollection();
		this._Resolver = new AssemblyFileResolver(this);
		this._UseResolver = true;
		// From here on the runtime calls these two handlers whenever an assembly or type lookup in
		// the current AppDomain fails to find its target.
		AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(OnAssemblyResolve);
		AppDomain.CurrentDomain.TypeResolve += new ResolveEventHandler(OnTypeResolve);
	}

	public Assembly[] GetAssemblies()
	{
		// Reading Assembly here also loads any entry not loaded yet; entries whose load failed
		// have a null Assembly and are left out, so the array can be shorter than
		// Assemblies.Count.
		ArrayList assemblies = new ArrayList();
		foreach (IAssembly assemblyInstance in this._Assemblies)
		{
			if (assemblyInstance.Assembly != null)
				assemblies.Add(assemblyInstance.Assembly);
		}
		Assembly[] assemblyArray = new Assembly[assemblies.Count];
		assemblies.CopyTo(assemblyArray, 0);
		return assemblyArray;
	}

	public Assembly Load(string assemblyName)
	{
		// A failed load still returns an entry with its error stored; this turns that error back
		// into an exception, and does so again on every later call for the same name, because the
		// full-name pass returns the same entry.
		IAssembly assemblyInstance = LoadAssembly(assemblyName);
		if (assemblyInstance.Exception != null)
			throw assemblyInstance.Exception;
		return assemblyInstance.Assembly;
	}

	public IAssemblyCollection Assemblies
	{
		get { return this._Assemblies; }
	}

	public IAssembly LoadAssembly(string assemblyName)
	{
		AssemblyEntry assemblyEntry = new AssemblyEntry(assemblyName);
		return this._LoadAssembly(assemblyEntry);
	}

	public IAssembly LoadAssemblyFile(string location)
	{
		// This constructor turns the code base into an absolute local path, so a later request for
		// the same file matches on Location.
		AssemblyEntry assemblyEntry = new AssemblyEntry(location, ".");
		return this._LoadAssembly(assemblyEntry);
	}

	public void UnloadAssembly(IAssembly assemblyInstance)
	{
		// Null or unknown assemblies are ignored; the event fires before removal, so handlers
		// still find the assembly in Assemblies.
		if (assemblyInstance != null && this._Assemblies.Contains(assemblyInstance))
		{
			this.OnAssemblyUnloading(new AssemblyEventArgs(assemblyInstance));
			this._Assemblies.Remove(assemblyInstance);
		}
	}

	public bool UseResolver
	{
		get { return this._UseResolver; }
		set { this._UseResolver = value; }
	}

	private IAssembly _LoadAssembly(AssemblyEntry assemblyEntry)
	{
		// Four passes, cheapest first; this one matches the resolved path without loading
		// anything, e.g. two LoadAssemblyFile calls for bin\a.dll from the same current directory
		// give one entry and one AssemblyLoaded. Each item is cast to AssemblyEntry, so the list
		// must hold only entries made by this class.
		foreach (AssemblyEntry a in this._Assemblies)
		{
			if (assemblyEntry.Location != null && assemblyEntry.Location == a.Location)
				return a;
		}

		// Matches a by-name request against entries first requested under the identical name
		// string, still without loading.
		foreach (AssemblyEntry a in this._Assemblies)
		{
			if (assemblyEntry.FullName != null && assemblyEntry.FullName == a.FullName)
				return a;
		}

		// Loads every listed entry so that a by-name request can match an assembly that was first
		// opened from a file.
		foreach (AssemblyEntry a in this._Assemblies)
		{
			a.EnsureLoaded();
			if (assemblyEntry.FullName != null && a.Assembly != null && assemblyEntry.FullName == a.Assembly.FullName)
				return a;
		}

		// Only now is the new request itself loaded; a file error is stored in its Exception
		// rather than thrown.
		assemblyEntry.EnsureLoaded();

		// Catches two requests whose name strings or paths differ but which load the same
		// assembly; the earlier entry is returned and the new one is dropped.
		foreach (AssemblyEntry a in this._Assemblies)
		{
			if (assemblyEntry.Assembly != null && a.Assembly != null && assemblyEntry.Assembly.FullName == a.Assembly.FullName)
				return a;
		}

		// Failed entries reach this point too, because a null Assembly never matches above, so
		// they are listed and announced like successful ones.
		this._Assemblies.Add(assemblyEntry);
		this.OnAssemblyLoaded(new AssemblyEventArgs(assemblyEntry));
		return assemblyEntry;
	}

	protected virtual void OnAssemblyLoaded(AssemblyEventArgs e)
	{
		if (this.AssemblyLoaded != null)
			this.AssemblyLoaded(this, e);
	}

	protected virtual void OnAssemblyUnloading(AssemblyEventArgs e)
	{
		if (this.AssemblyUnloading != null)
			this.AssemblyUnloading(this, e);
	}

	private Assembly OnAssemblyResolve(object sender, ResolveEventArgs e)
	{
		foreach (Assembly assembly in this.GetAssemblies())
		{
			// The requested full name must match exactly; a partial name does not pick up a loaded
			// assembly.
			if (assembly.FullName == e.Name)
				return assembly;
		}

		// This may show a dialog and wait for the user; a cancel gives null, which leaves the
		// runtime's load failed.
		if (this._UseResolver)
			return this._Resolver.ResolveFromFile(e.Name);
		return null;
	}

	private Assembly OnTypeResolve(object sender, ResolveEventArgs e)
	{
		// The request names a type, so the answer is the loaded assembly that defines it.
		foreach (Assembly assembly in this.GetAssemblies())
		{
			// The false argument makes GetType return null instead of throwing when the type is
			// absent.
			if (assembly.GetType(e.Name, false) != null)
				return assembly;
		}
		return null;
	}

	/// <summary>
	/// One requested assembly, held either as a full name or as a resolved file location, plus the
	/// lazily loaded Assembly or the exception that loading produced. Once either is set, no
	/// further load is attempted.
	/// </summary>
	private class AssemblyEntry : IAssembly
	{
		private string _FullName;
		private string _CodeBase;
		private string _Location;

		private bool _Locked = false;
		private Assembly _Assembly = null;
		private Exception _Exception = null;

		public AssemblyEntry(string fullName)
		{
			this._FullName = fullName;
			this._CodeBase = null;
			this._Location = null;
		}

		public AssemblyEntry(string codeBase, string path)
		{
			this._FullName = null;
			this._CodeBase = codeBase;
			string location = Environment.ExpandEnvironmentVariables(codeBase);
			// Relative paths resolve against the current directory, and the trailing backslash
			// keeps that directory as the base instead of its parent. The path keeps its case, as
			// the file system may be case-sensitive, so locations compare exactly with ==.
			Uri uriLocation = new Uri(new Uri(Environment.CurrentDirectory + @"\"), location);
			// For a current directory of C:\work and a code base of bin\a.dll this gives
			// C:\work\bin\a.dll; an absolute code base replaces the base entirely.
			this._Location = uriLocation.LocalPath;
		}

		/// <summary>
		/// Points the entry at another file and an already loaded assembly and clears any stored
		/// failure; _FullName keeps its value.
		/// </summary>
		internal void SetAssembly(string codeBase, Assembly assembly)
		{
			this._CodeBase = codeBase;
			this._Assembly = assembly;
			this._Exception = null;
			string location = Environment.ExpandEnvironmentVariables(codeBase);
			Uri uriLocation = new Uri(new Uri(Environment.CurrentDirectory + @"\"), location);
			this._Location = uriLocation.LocalPath;
		}

		public void EnsureLoaded()
		{
			// Skips _Load once either an assembly or a failure has been recorded.
			if (this._Assembly == null && this._Exception == null)
			{
				this._Load();
			}
		}

		private void _Load()
		{
			while (this._Locked)
			{
				// Wait for thread loading the assembly to complete.
			}

			// Checked here as well because the Assembly and Exception getters call _Load directly,
			// without EnsureLoaded's test.
			if (this._Assembly == null && this._Exception == null)
			{
				this._Locked = true;
				// Only the three file error types below are stored; any other exception leaves
				// both fields null and propagates, so the next read tries the load again.
				try
				{
					// A full name takes priority and goes through Assembly.Load; only an entry
					// without one uses LoadFrom on its local path, and an entry with neither
					// throws.
					if (this._FullName != null)
					{
						this._Assembly = Assembly.Load(this._FullName);
					}
					else if (this._Location != null)
					{
						this._Assembly = Assembly.LoadFrom(this._Location);
					}
					else
					{
						throw new InvalidOperationException();
					}
				}
				catch (FileNotFoundException exception)
				{
					this._Exception = exception;
				}
				catch (FileLoadException exception)
				{
					this._Exception = exception;
				}
				catch (BadImageFormatException exception)
				{
					this._Exception = exception;
				}
				finally
				{
					// Cleared in finally so that an exception does not leave the flag set.
					this._Locked = false;
				}
			}
		}

		public Assembly Assembly
		{
			get
			{
				this._Load();
				return this._Assembly;
			}
		}

		public Exception Exception
		{
			get
			{
				this._Load();
				return this._Exception;
			}
		}

		public bool CanLoad
		{
			get
			{
				// A file entry answers by checking that the file exists, without loading; a name
				// entry has to attempt the load to know.
				if (this._Location != null)
					return File.Exists(this._Location);
				return (this.Exception == null);
			}
		}

		public string DisplayName
		{
			get
			{
				// Reads the field rather than the property, so asking for a display name never
				// triggers a load; e.g. "System.Xml, Culture=neutral" gives "System.Xml", and
				// C:\work\a.dll gives "a".
				if (this._Assembly == null)
				{
					if (this._Location != null)
						return Path.GetFileNameWithoutExtension(this._Location);
					if (this._FullName != null)
						return this._FullName.Split(',')[0];
					throw new InvalidOperationException();
				}
				return this._Assembly.GetName().Name;
			}
		}

		public string CodeBase
		{
			get { return this._CodeBase; }
		}

		public string FullName
		{
			get { return this._FullName; }
		}

		public string Location
		{
			get { return this._Location; }
		}

		public override string ToString()
		{
			// A failed entry shows its exception text instead of a name; this read also triggers
			// the load.
			if (this.Assembly == null)
				return this.Exception.ToString();
			return this.Assembly.GetName().FullName;
		}
	}

	/// <summary>
	/// Asks the user for the file of an assembly the runtime could not find, and remembers each
	/// confirmed path by full name for as long as this object lives.
	/// </summary>
	private class AssemblyFileResolver
	{
		IAssemblyLoader _AssemblyLoader;
		IDictionary _ResolvedAssemblies = new Hashtable();

		public AssemblyFileResolver(IAssemblyLoader assemblyLoader)
		{
			this._AssemblyLoader = assemblyLoader;
		}

		public Assembly ResolveFromFile(string assemblyFullName)
		{
			string location = null;
			Assembly assembly = null;

			// Skips satellite resource assemblies of a specific culture: "App.resources,
			// Culture=de" contains ".resources," and not "Culture=neutral", so it returns null
			// with no dialog, while every other name is prompted for.
			if (assemblyFullName.IndexOf("Culture=neutral") != -1 || assemblyFullName.IndexOf(".resources,") == -1)
			{
				do
				{
					// A remembered path is taken out as it is tried, so if it no longer yields the
					// right assembly, the dialog opens again, since the loop repeats until the full
					// name matches; the name is stored again once it matches.
					location = (string)this._ResolvedAssemblies[assemblyFullName];
					this._ResolvedAssemblies.Remove(assemblyFullName);
					if (location == null || location.Length == 0)
					{
						AssemblyFileSelectorForm fileSelector = new AssemblyFileSelectorForm();
						fileSelector.AssemblyName = assemblyFullName;
						// A cancel ends the search with null; the remembered path for this name
						// has already been removed above.
						if (!fileSelector.Execute())
							return null;
						location = fileSelector.FilePath;
					}

					try
					{
						if (location != null && location.Length != 0)
						{
							// Loads through the owning loader, so the chosen file joins its
							// Assemblies list and raises AssemblyLoaded even when it turns out to
							// be the wrong assembly.
							IAssembly assemblyInstance = this._AssemblyLoader.LoadAssemblyFile(location);
							if (assemblyInstance != null)
								assembly = assemblyInstance.Assembly;
						}
					}
					catch (System.IO.FileNotFoundException) /* handled */
					{ }
					catch (Exception e)
					{
						// Any other load error is passed to ErrorReporter, and the loop asks
						// again.
						ErrorReporter.ReportException(e);
					}
				} while (assembly == null || assembly.GetName().FullName != assemblyFullName);

				// The key was removed at the start of every pass, so this Add cannot collide with
				// an older entry.
				this._ResolvedAssemblies.Add(assemblyFullName, location);
			}
			return assembly;
		}
	}
}
