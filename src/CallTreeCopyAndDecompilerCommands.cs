using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Reflector;
using Reflector.Browser;
using Reflector.ComponentModel;
using Reflector.Reflection;
using Reflector.UserInterface;

#region Extension

/**
The CallTreeCommand, CopyCommand, and DecompilerCommand classes extend the Reflector application.

The "Call Tree" view is created when its command gets its Execute() method called.

The "Copy Name" command copies the active node's name to the clipboard when its Execute() method is called.

The "Decompiler" view is created lazily, when it gets displayed for the first time.
*/

internal class CallTreeCommand
	:	Command
{
	/// <summary>
	/// True only when the active node holds a MethodBase, PropertyInfo or EventInfo, which are the
	/// three cases Execute handles.
	/// </summary>
	public override bool IsEnabled
	{
		get 
		{
			IBrowser	browser						= (IBrowser)Site.GetService(typeof(IBrowser));
			IBrowserNode node						= browser.ActiveNode;
			return	(node != null)			&&	
					(node.Value != null)	&&		
					(node.Value is MethodBase || node.Value is PropertyInfo || node.Value is EventInfo);
		}

	}

	/// <summary>
	/// Uses the current member to populate the call tree.  If the current member is a method
	/// then the call tree is populated for that method, if it's a property then the property's
	/// accessors (get and set) are used, and if it's an event then the event's accessors (add,
	/// remove, and raise) are used.
	/// </summary>
	public override void Execute()
	{
		// Every call builds a fresh view, so each execution opens its own tree rather than
		// refreshing an earlier one.
		CallTreeView	control						= new CallTreeView(Site);
		control.Dock								= DockStyle.Fill;
		control.ShowLines							= false;
		IBrowser	browser							= (IBrowser)Site.GetService(typeof(IBrowser));
		object		value							= browser.ActiveNode.Value;
		// Properties and events contribute one root per accessor, and AddMethod ignores null
		// accessors; a read-only property gives one root, and an event without a raise method
		// gives two.
		if (value is MethodBase)
		{
			MethodBase	method						= (MethodBase)value;
			control.AddMethod(method);
		}
		else if (value is PropertyInfo)
		{
			// Asking for non-public accessors can raise SecurityException, which is shown as a
			// node rather than aborting; if the setter lookup fails, the getter root already added
			// stays.
			try
			{
				PropertyInfo	property			= (PropertyInfo)value;
				control.AddMethod(property.GetGetMethod(true));
				control.AddMethod(property.GetSetMethod(true));
			}
			catch (System.Security.SecurityException exception)
			{
				control.Nodes.Add(new ExceptionNode(exception));
			}
		}
		else if (value is EventInfo)
		{
			EventInfo	@event						= (EventInfo)value;
			control.AddMethod(@event.GetAddMethod(true));
			control.AddMethod(@event.GetRemoveMethod(true));
			control.AddMethod(@event.GetRaiseMethod(true));
		}
		IToolWindow	window							= (IToolWindow)Site.GetService(typeof(IToolWindow));
		window.Open(control, "Call Tree");
		control.Focus();
	}

	#region CallTreeView

	/// <summary>
	/// Tree of method nodes; PopulateNode relies on each MethodNodeBase carrying its MethodBase in
	/// Tag, and Enter navigation relies on Tag being a MemberInfo.
	/// </summary>
	private sealed class CallTreeView
		:	TreeView
	{
		#region Fields

		private IServiceProvider				application;
		/// <summary>
		/// Stays null until the first override lookup needs it.
		/// </summary>
		private DerivedTypeIndex				derivedTypes;

		#endregion

		#region Constructors

		public CallTreeView(IServiceProvider application)
		{
			BorderStyle							= BorderStyle.None;
			this.application					= application;

			derivedTypes							= null;
			ImageList								= new ImageList();
			ImageList.Images.AddStrip(ImageResources.GetBrowserImage());
			ImageList.ColorDepth					= ColorDepth.Depth32Bit;
			ImageList.TransparentColor				= Color.FromArgb(255, 0, 128, 0);
		}

		#endregion

		#region Properties

		/// <summary>
		/// Built once on first access from the assembly loader and then reused by every
		/// GetOverrides call for the life of this view.
		/// </summary>
		private DerivedTypeIndex DerivedTypes
		{
			get
			{
				if (derivedTypes == null)
				{
					IAssemblyLoader	loader			= (IAssemblyLoader)application.GetService(typeof(IAssemblyLoader));
					derivedTypes					= new DerivedTypeIndex(loader, null);
				}
				return derivedTypes;
			}
		}

		#endregion

		#region Methods

		public void ClearNodes()
		{
			Nodes.Clear();
		}

		/// <summary>
		/// The root is populated before it is added, so it already shows its callees and can be
		/// expanded straight away.
		/// </summary>
		public void AddMethod(MethodBase method)
		{
			if (method != null)
			{
				MethodNodeBase	node				= new MethodNodeBase(method);
				node.UpdateText();
				PopulateNode(node);
				Nodes.Add(node);
			}
		}

		/// <summary>
		/// Populates one level ahead: when a node expands, each of its method children gets its own
		/// children, so they show expand markers. Category, type and exception nodes are skipped,
		/// and children that already have nodes return early in PopulateNode.
		/// </summary>
		protected override void OnBeforeExpand(TreeViewCancelEventArgs e)
		{
			base.OnBeforeExpand(e);
			foreach (TreeNode _node in e.Node.Nodes)
			{
				MethodNodeBase	node				= _node as MethodNodeBase;
				if (node != null)
				{
					PopulateNode(node);
				}
			}
		}

		/// <summary>
		/// Enter on a node tagged with a MemberInfo moves the main browser to that member and
		/// consumes the key; every other key goes to the base handling.
		/// </summary>
		protected override bool ProcessDialogKey(Keys key)
		{
			if (key == Keys.Enter)
			{
				if (SelectedNode != null && SelectedNode.Tag != null && (SelectedNode.Tag is MemberInfo))
				{
					MemberInfo	member				= (MemberInfo)SelectedNode.Tag;
					IBrowser	browser				= (IBrowser)application.GetService(typeof(IBrowser));
					browser.GoToMember(member);
					return true;
				}
			}
			return base.ProcessDialogKey(key);
		}

		/// <summary>
		/// Works only on a node with no children, so a populated node is never filled twice.
		/// Children appear in this order: callees in IL order, then the derived-types folder, then
		/// the thrown-types folder.
		/// </summary>
		public void PopulateNode(MethodNodeBase node)
		{
			if (node.Nodes.Count == 0)
			{
				Reflector.Disassembler.ModuleReader		reader			= null;
				try
				{
					MethodBase						method			= (MethodBase)node.Tag;
					ISettings						settings		= (ISettings)application.GetService(typeof(ISettings));
					IAssemblyLoader					loader			= (IAssemblyLoader)application.GetService(typeof(IAssemblyLoader));
					// A new ModuleReader is made for every node populated, using the module that
					// owns the method among the loaded assemblies.
					Module							module			= Reflector.Reflection.MemberInformation.GetModule(method, loader.GetAssemblies());
					reader											= new Reflector.Disassembler.ModuleReader(module, loader);
					Reflector.Disassembler.MethodBody			body			= reader.GetMethodBody(method);
					// With a null body the callee list is skipped, but overrides are still
					// searched, and GetThrowableTypes returns an empty array for null.
					if (body != null)
					{
						ArrayList						calledMethods	= new ArrayList();
						Reflector.Disassembler.Instruction[]		instructions	= body.GetInstructions();
						// Each distinct callee appears once, at its first call; a method calling
						// Foo, Bar, then Foo again gets two children, Foo and Bar. A reader
						// failure on one instruction adds an exception node and the loop goes on.
						for (int index = 0; index < instructions.Length; index++)
						{
							try
							{
								MethodBase	callee = instructions[index].Operand as MethodBase;
								if (callee != null && calledMethods.Contains(callee) == false)
								{
									MethodNodeBase	methodNode = new MethodNodeBase(callee);
									methodNode.UpdateText();
									node.Nodes.Add(methodNode);
									calledMethods.Add(callee);
								}
							}
							catch (Reflector.Disassembler.ModuleReaderException exception)
							{
								node.Nodes.Add(new ExceptionNode(exception));
							}
						}
					}
					MethodBase[]					overrides		= GetOverrides(method);
					if (overrides.Length > 0)
					{
						// Unsorted overrides keep the depth-first order of the derived-type walk.
						if (settings.Sort)
						{
							System.Array.Sort(overrides, new MemberInfoComparer());
						}
						CategoryNode					folder			= new CategoryNode("Call Paths in Derived Types", Color.FromArgb(0, 160, 0));
						node.Nodes.Add(folder);
						foreach (MethodBase item in overrides)
						{
							// Each override sits under a node for its declaring type, so the user
							// can see which derived type provides it.
							TypeNode					derivedNode		= new TypeNode(item.DeclaringType, null);
							folder.Nodes.Add(derivedNode);
							MethodNodeBase				implNode		= new MethodNodeBase(item);
							implNode.UpdateText();
							derivedNode.Nodes.Add(implNode);
						}
					}
					Type[]							types			= GetThrowableTypes(body);
					if (types.Length > 0)
					{
						if (settings.Sort)
						{
							System.Array.Sort(types, new Reflector.Reflection.TypeComparer());
						}
						CategoryNode					folder			= new CategoryNode("Throws Exception Types", Color.FromArgb(160, 0, 0));
						node.Nodes.Add(folder);
						foreach (Type type in types)
						{
							TypeNode					typeNode		= new TypeNode(type, null);
							folder.Nodes.Add(typeNode);
						}
					}
				}
				catch (Reflector.Disassembler.ModuleReaderException exception)
				{
					// A reader failure or a missing file stops the remaining steps; children
					// already added stay and the error node follows them. Other exception types
					// are not caught here.
					node.Nodes.Add(new ExceptionNode(exception));
				}
				catch (System.IO.FileNotFoundException exception)
				{
					node.Nodes.Add(new ExceptionNode(exception));
				}
				finally
				{
					if (reader != null)
					{
						reader								= null;
					}
				}
			}
		}

		#endregion

		#region Utilities

		/// <summary>
		/// Only a newobj directly followed by throw is counted, and the thrown type is the
		/// constructor's declaring type. The loop starts at 1 because it looks back one
		/// instruction; "newobj ArgumentNullException::.ctor; throw" yields ArgumentNullException.
		/// Duplicates are dropped, keeping first-seen order.
		/// </summary>
		private Type[] GetThrowableTypes(Reflector.Disassembler.MethodBody body)
		{
			ArrayList			set						= new ArrayList();
			if (body != null)
			{
				Reflector.Disassembler.Instruction[]
									instructions				= body.GetInstructions();
				for (int index = 1; index < instructions.Length; index++)
				{
					try
					{
						if (instructions[index].Code.Value == System.Reflection.Emit.OpCodes.Throw.Value)
						{
							if (instructions[index - 1].Code.Value == System.Reflection.Emit.OpCodes.Newobj.Value)
							{
								MethodBase	method		= instructions[index - 1].Operand as MethodBase;
								Type		type		= method.DeclaringType;
								if (type != null && set.Contains(type) == false)
								{
									set.Add(type);
								}
							}
						}
					}
					catch (Reflector.Disassembler.ModuleReaderException)
					{
					}
				}
			}
			Type[]				types					= new Type[set.Count];
			set.CopyTo(types);
			return types;
			
		}

		/// <summary>
		/// Only virtual or abstract methods with a declaring type are searched; all others get an
		/// empty array.
		/// </summary>
		private MethodBase[] GetOverrides(MethodBase method)
		{
			if (method.DeclaringType != null)
			{
				if (method.IsAbstract || method.IsVirtual)
				{
					return GetOverrides(method, method.DeclaringType);
				}
			}
			return new MethodBase[] {};
		}

		/// <summary>
		/// Walks the derived-type tree depth first: for each direct derived type it collects
		/// declared methods matching the given method, then recurses into that type's own derived
		/// types and appends their results.
		/// </summary>
		private MethodBase[] GetOverrides(MethodBase method, Type type)
		{
			ArrayList			set						= new ArrayList();
			Type[]				types					= DerivedTypes.GetDerivedTypes(type);
			if (types != null)
			{
				foreach (Type item in types)
				{
					MemberInfo[]	members			= Reflector.Reflection.TypeInformation.SafeGetMembers(item, BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
					foreach (MemberInfo info in members)
					{
						MethodBase	memberInfo		= info as MethodBase;
						if (memberInfo != null)
						{
							bool	nameMatches			= memberInfo.Name == method.Name;
							// For an interface method, an explicit implementation whose name is
							// the interface's full name, a dot and the method name also matches,
							// as in "System.IDisposable.Dispose".
							if (nameMatches == false && method.DeclaringType.IsInterface == true)
							{
								nameMatches				= memberInfo.Name == method.DeclaringType.FullName + "." + method.Name;
							}
							if (nameMatches == true)
							{
								// Parameters are compared as formatted text with the varargs flag
								// included, so both the parameter text and the varargs setting
								// must agree; return types are not compared.
								string	args1	= Reflector.Reflection.MethodInformation.FormatParameterList(
										method.GetParameters(), method.CallingConvention == CallingConventions.VarArgs);
								string	args2	= Reflector.Reflection.MethodInformation.FormatParameterList(
										memberInfo.GetParameters(), memberInfo.CallingConvention == CallingConventions.VarArgs);
								if (args1 == args2)
								{
									set.Add(memberInfo);
								}
							}
						}
					}
					set.AddRange(GetOverrides(method, item));
				}
			}
			MethodBase[]		methods					= new MethodBase[set.Count];
			set.CopyTo(methods);
			return methods;
		}

		#endregion

		#region CategoryNode

		/// <summary>
		/// Colored folder node grouping overrides or thrown types, using the same image whether
		/// selected or not.
		/// </summary>
		private class CategoryNode
			:	TreeNode
		{
			public CategoryNode(string description, Color color)
			{
				Text					= description;
				ForeColor				= color;
				ImageIndex				=
				SelectedImageIndex		= 149;
			}
		}

		#endregion
	}

	#endregion
}

#endregion

#region Extension

/**
The CopyCommand class extends the Reflector application.
*/

internal class CopyCommand
	:	Command
{
	/// <summary>
	/// Enabled whenever any node is active, whatever its value type.
	/// </summary>
	public override bool IsEnabled
	{
		get 
		{
			IBrowser	browser					= (IBrowser)Site.GetService(typeof(IBrowser));
			return !(browser.ActiveNode == null);
		}
	}

	public override void Execute()
	{
		IBrowser		browser					= (IBrowser)Site.GetService(typeof(IBrowser));
		IBrowserNode	node					= browser.ActiveNode;
		// "?" is copied for any other value type, and for an IAssembly whose Assembly is null.
		string			name					= "?";
		if (node.Value is MemberInfo)
		{
			// Members give only their simple name, not a qualified one.
			name									= ((MemberInfo)node.Value).Name;
		}
		else if (node.Value is Reflector.Reflection.IAssembly)
		{
			Reflector.Reflection.IAssembly	assembly			= (Reflector.Reflection.IAssembly)node.Value;
			if (assembly.Assembly != null)
			{
				name									= assembly.Assembly.FullName;
			}
		}
		else if (node.Value is AssemblyName)
		{
			name									= ((AssemblyName)node.Value).FullName;
		}
		else if (node.Value is Module)
		{
			name									= ((Module)node.Value).FullyQualifiedName;
		}
		else if (node.Value is NamespaceInfo)
		{
			name									= ((NamespaceInfo)node.Value).Name;
		}
		System.Windows.Forms.Clipboard.SetDataObject(name);
	}
}

#endregion

#region Extension

/**
The DecompilerCommand class extends the Reflector application.

It wraps the population of a custom view pane that shows the decompiled source of the selected method,
i.e. the high level language statements (e.g. C#) recreated from the opcodes of that method.

The view pane is shown and refreshed when the command's Execute() method is called.
*/

internal class DecompilerCommand
	:	Command
{
	#region Command

	/// <summary>
	/// Setting the site also passes it to the controller so it can move its active-node
	/// subscription to the new browser.
	/// </summary>
	public override ISite Site
	{
		get
		{
			return	base.Site;
		}
		set
		{
			base.Site									= value;
			controller.SetSite(value);
		}
	}
	public override bool IsEnabled
	{
		get
		{
			return controller.IsEnabled;
		}
	}
	/// <summary>
	/// ShowWindow must run first, because UpdateSource writes into the viewer that ShowWindow
	/// creates on its first call.
	/// </summary>
	public override void Execute()
	{
		controller.ShowWindow();
		controller.UpdateSource();
	}

	#endregion

	#region Fields

	/// <summary>
	/// One controller per command holds the viewer, the site and the module reader cache.
	/// </summary>
	readonly DecompilerController	controller				= new DecompilerController();

	#endregion

	#region DecompilerController

	internal class DecompilerController
	{
		#region Properties

		public ISite Site												
		{
			get
			{
				return site;
			}
		}

		public bool IsEnabled																
		{
			get
			{
				IBrowser			browser					= (IBrowser)Site.GetService(typeof(IBrowser));
				IBrowserNode		node					= browser.ActiveNode;
				return node != null && node.Value != null && node.Value is MethodBase;
			}

		}

		#endregion

		#region Methods

		/// <summary>
		/// The handler is detached from the old site's browser before the site is replaced; at that
		/// point Site still returns the old site. This keeps the handler attached to a single
		/// browser at a time.
		/// </summary>
		public void SetSite(ISite value)
		{
			if (site != null)
			{
				IBrowser	browser				= (IBrowser)Site.GetService(typeof(IBrowser));
				browser.ActiveNodeChanged			-= new EventHandler(browser_ActiveNodeChanged);
			}
			site									= value;
			if (site != null)
			{
				IBrowser	browser				= (IBrowser)Site.GetService(typeof(IBrowser));
				browser.ActiveNodeChanged			+= new EventHandler(browser_ActiveNodeChanged);
			}
		}

		/// <summary>
		/// The viewer is made once and reused, so later calls reopen the same control.
		/// </summary>
		public void ShowWindow()
		{
			if (decompilerView == null)
			{
				decompilerView							= new HtmlFormatterViewer();
				decompilerView.Font						= new Font("Tahoma", 8.25f);
				decompilerView.Dock						= DockStyle.Fill;
				decompilerView.Navigate 					+= new MemberEventHandler(control_Navigate);
			}
			IToolWindow	window							= (IToolWindow)Site.GetService(typeof(IToolWindow));
			window.Open(decompilerView, "Decompiler");
		}

		public void HideWindow()
		{
			IToolWindow	window							= (IToolWindow)Site.GetService(typeof(IToolWindow));
			window.Close();
		}

		/// <summary>
		/// Casts the active node's value to MethodBase without a check, relying on callers that
		/// have tested IsEnabled or the command's enabled state.
		/// </summary>
		public void UpdateSource()
		{
			IBrowser				browser			= (IBrowser)Site.GetService(typeof(IBrowser));
			MethodBase				method			= (MethodBase)browser.ActiveNode.Value;
			Reflector.Library.HtmlFormatter		formatter		= new Reflector.Library.HtmlFormatter();
			decompilerView.HtmlFormatter		= formatter;
			try
			{
				IAssemblyLoader					loader		= (IAssemblyLoader)Site.GetService(typeof(IAssemblyLoader));
				Module							module		= Reflector.Reflection.MemberInformation.GetModule(method, loader.GetAssemblies());
				Reflector.Disassembler.ModuleReader			reader		= GetModuleReader(module);
				Reflector.Disassembler.MethodBody			body		= reader.GetMethodBody(method);
				if (body != null)
				{
					ILanguageManager						manager				= (ILanguageManager)Site.GetService(typeof(ILanguageManager));
					ILanguage								language			= manager.ActiveLanguage;
					// With no active language nothing is written and the viewer shows an empty
					// formatter.
					if (language != null)
					{
						// The translator turns the body into statements and labels, the
						// restructurer rebuilds control flow from them, and the language writes
						// the declaration. Methods and constructors each have their own call; any
						// other MethodBase produces no output.
						MethodBodyTranslator					translator			= new MethodBodyTranslator(method, body);
						ControlFlowRestructurer					decompiler			= new ControlFlowRestructurer(method, translator.Statements, translator.Labels);
						MethodInfo								methodInfo			= method as MethodInfo;
						if (methodInfo != null)
						{
							language.MethodDeclaration(formatter, methodInfo, decompiler.GetStatements());
						}
						ConstructorInfo							constructorInfo		= method as ConstructorInfo;
						if (constructorInfo != null)
						{
							language.ConstructorDeclaration(formatter, constructorInfo, decompiler.GetStatements());
						}
					}
				}
				else
				{
					formatter.Write("Method body is either empty or contains native/optimized instructions.");
				}
			}
			catch (Exception exception)
			{
				// Any exception is turned into a report in the viewer: message, exception type,
				// stack trace when present, qualified method name and application version.
				formatter.WriteBold("Message:");
				formatter.WriteLine();
				formatter.Write(exception.Message);
				formatter.WriteLine();
				formatter.WriteLine();
				formatter.WriteBold("Exception:");
				formatter.WriteLine();
				formatter.Write(exception.GetType().FullName);
				formatter.WriteLine();
				formatter.WriteLine();
				if (exception.StackTrace != null)
				{
					formatter.WriteBold("StackTrace:");
					formatter.WriteLine();
					formatter.Write(exception.StackTrace);
					formatter.WriteLine();
					formatter.WriteLine();
				}
				formatter.WriteBold("Method:");
				formatter.WriteLine();
				formatter.Write(Reflector.Reflection.MemberInformation.GetQualifiedText(method));
				formatter.WriteLine();
				formatter.WriteLine();
				formatter.WriteBold("Application:");
				formatter.WriteLine();
				formatter.Write(".NET Reflector, Version " + GetType().Assembly.GetName().Version);
				formatter.WriteLine();
				formatter.WriteLine();
			}
			decompilerView.HtmlFormatter		= formatter;
		}

		#endregion

		#region Eventhandlers

		void browser_ActiveNodeChanged(object sender, EventArgs e)
		{
			if (decompilerView != null && decompilerView.Parent != null)
			{
				if (decompilerView.Visible)
				{
					if (IsEnabled)
					{
						UpdateSource();
					}
				}
			}
		}

		/// <summary>
		/// Member links clicked in the viewer move the main browser to that member.
		/// </summary>
		void control_Navigate(object sender, MemberEventArgs e)
		{
			IBrowser	browser		= (IBrowser)Site.GetService(typeof(IBrowser));
			browser.GoToMember(e.Member);
		}

		#endregion

		#region Utilities

		private Reflector.Disassembler.ModuleReader GetModuleReader(Module module)
		{
			if (module != lastModule)
			{
				IAssemblyLoader		loader		= (IAssemblyLoader)Site.GetService(typeof(IAssemblyLoader));
				moduleReader							= new Reflector.Disassembler.ModuleReader(module, loader);
				lastModule								= module;
			}
			return moduleReader;
		}

		#endregion

		#region Fields

		HtmlFormatterViewer				decompilerView					= null;
		ISite							site							= null;
		Reflector.Disassembler.ModuleReader	moduleReader					= null;
		Module							lastModule						= null;

		#endregion
	}

	#endregion
}

#endregion
