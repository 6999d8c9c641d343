/*
 * Tree nodes for browsing types. TypeNode shows a type, and on first expansion fills itself with
 * Base Types and Sub Types folders, nested types, and the type's constructors, methods, events,
 * properties and fields. These are filtered through the IVisibility service and shaped by
 * ISettings. Expansion is lazy: Expandable sets needsPopulate and leaves one placeholder child,
 * which Populate replaces once. BaseTypesNode builds its whole base class and interface tree at
 * once, while SubTypesNode waits to be opened and then walks a DerivedTypeIndex. TypeReferenceNode
 * shows a related type and, when activated, asks the browser to go to it.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Security;
using System.Reflection;
using System.Reflection.Emit;
using System.Resources;

using Reflector;
using Reflector.CodeModel;
using Reflector.UserInterface;
using Reflector.Reflection;
using Reflector.Library;

using CodeLanguage = Reflector.ComponentModel.ILanguage;

#endregion

#region TypeNode

internal sealed class TypeNode : MemberNode
{
	public TypeNode(Type type, string namespaceName)
	{
		this.Member = type;
		
		// A type in the namespace passed in shows its simple name and any other its full name, so
		// a nested type created by Populate, which gets its parent's namespace, appears short when
		// the namespaces match.
		this.Text = type.Namespace == namespaceName ? 
			TypeInformation.GetSimpleName(type) : TypeInformation.GetFullName(type);
		
		this.SelectedImageIndex = this.ImageIndex = 
			MemberInformation.GetImageIndex(type);
		
		this.ForeColor =  MemberInformation.GetColor(type);
	}
	
	public new Type Member
	{
		// The getter casts whatever the base Member holds to Type.
		get { return (Type) base.Member; }
		set { base.Member = value; }
	}
	
	public override void Format(Reflector.Library.IFormatter formatter, Reflector.ComponentModel.ILanguage language)
	{
		language.TypeDeclaration(formatter, this.Member);
	}
	
	public override Reflector.UserInterface.CommandBarItem[] GetContextMenu()
	{
		// A type with no base type, such as System.Object or an interface, gets an empty context
		// menu.
		if (this.Member.BaseType == null) {
			return new Reflector.UserInterface.CommandBarItem[] {};
		}
		return new Reflector.UserInterface.CommandBarItem[] {
			new CommandBarButton("Go To Basetype", new EventHandler(this.GoToBaseType), Keys.Enter)
		};
	}

	public override void Activate()
	{
		// Activation, also reached from the menu through GoToBaseType, navigates to the base type
		// and does nothing when there is none.
		if (this.Member.BaseType != null) {
			this.GetBrowser().GoToMember(this.Member.BaseType);
		}
	}

	public void GoToBaseType(object sender, EventArgs e)
	{
		this.Activate();
	}
	
	public override void Expandable()
	{
		// The flag plus one empty placeholder child makes the tree show an expand marker without
		// building the real children yet.
		this.needsPopulate = true;
		
		base.Nodes.Clear();
		base.Nodes.Add(new TreeNodeBase());
	}

	public override void Populate()
	{
		// Clearing the flag first makes later calls do nothing until Expandable is called again,
		// so children are not built twice.
		if (this.needsPopulate) {
			this.needsPopulate = false;
			base.Nodes.Clear();
			
			BaseTypesNode baseTypesNode = new BaseTypesNode(this.Member);
			base.Nodes.Add(baseTypesNode);
			// BaseTypesNode.Expandable builds its subtree right away, while SubTypesNode only
			// installs a placeholder until it is opened.
			baseTypesNode.Expandable();
			SubTypesNode subTypesNode = new SubTypesNode(this.Member);
			base.Nodes.Add(subTypesNode);
			subTypesNode.Expandable();

			IVisibility conditions = (IVisibility) this.GetServiceProvider().GetService(typeof(IVisibility));
			ISettings settings = (ISettings) this.GetServiceProvider().GetService(typeof(ISettings));
			BindingFlags bindings = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public 
					| BindingFlags.NonPublic;

			// Enums, and any type when inherited members are turned off, list only declared
			// members; otherwise inherited members are included, and FlattenHierarchy adds
			// inherited static ones too.
			if (this.Member.IsEnum || !settings.ShowInheritedMembers) {
				bindings |= BindingFlags.DeclaredOnly;
			} else {
				bindings |= BindingFlags.FlattenHierarchy;
			}
			
			Type[] types = this.Member.GetNestedTypes(bindings);
			if (settings.Sort) Array.Sort(types, new TypeComparer());
			
			foreach (Type type in types) {
				if (!conditions.Type(type)) continue;
				TypeNode typeNode = new TypeNode(type, this.Member.Namespace);
				base.Nodes.Add(typeNode);
				typeNode.Expandable();
			}
			
			PropertyInfo[] properties = new PropertyInfo[0];
			// Each reflection call is wrapped so that a failure shows up as an ExceptionNode and
			// leaves an empty array, letting the other member kinds still appear.
			try {
				properties = this.Member.GetProperties(bindings);
			} catch (Exception error) {
				base.Nodes.Add(new ExceptionNode(error));
			}
			
			EventInfo[] events = new EventInfo[0];
			try {
				events = this.Member.GetEvents(bindings);
			} catch (Exception error) {
				base.Nodes.Add(new ExceptionNode(error));
			}
			
			MemberInfo[] members = new MemberInfo[0];
			// Sorted mode fetches each member kind separately, sorts each group with
			// MemberInfoComparer and lays the groups out as constructors, methods, events,
			// properties, fields; unsorted mode keeps GetMembers order.
			if (settings.Sort) {
				ConstructorInfo[] constructors = new ConstructorInfo[0];
				try {
					constructors = this.Member.GetConstructors(bindings);
				} catch (Exception error) {
					base.Nodes.Add(new ExceptionNode(error));
				}
				
				MethodInfo[] methods = new MethodInfo[0];
				try {
					methods = this.Member.GetMethods(bindings);
				} catch (Exception error) {
					base.Nodes.Add(new ExceptionNode(error));
				}
				
				FieldInfo[] fields = new FieldInfo[0];
				try {
					fields = this.Member.GetFields(bindings);
				} catch (Exception error) {
					base.Nodes.Add(new ExceptionNode(error));
				}
				
				IComparer comparer = new MemberInfoComparer();
				Array.Sort(constructors, comparer);
				Array.Sort(methods, comparer);
				Array.Sort(events, comparer);
				Array.Sort(properties, comparer);
				Array.Sort(fields, comparer);
				
				ArrayList memberList = new ArrayList();
				memberList.AddRange(constructors);
				memberList.AddRange(methods);
				memberList.AddRange(events);
				memberList.AddRange(properties);
				memberList.AddRange(fields);
				// ToArray with an element type yields a MemberInfo[] rather than an object[],
				// which the cast requires.
				members = (MemberInfo[]) memberList.ToArray(typeof(MemberInfo));
			} else {
				try {
					members = this.Member.GetMembers(bindings);
				} catch (Exception error) {
					base.Nodes.Add(new ExceptionNode(error));
				}
			}
			
			// Each MemberInfo matches at most one of the casts below; nested types returned by
			// GetMembers match none, so they are not added a second time.
			foreach (MemberInfo member in members) {
				ConstructorInfo constructor = member as ConstructorInfo; 
				if (constructor != null && conditions.Method(constructor)) {
					base.Nodes.Add(new ConstructorNode(constructor));
				}

				MethodInfo methodInfo = member as MethodInfo; 
				if (methodInfo != null && conditions.Method(methodInfo)) {
					// In sorted mode, accessor methods of the fetched properties and events are
					// hidden; unsorted mode shows every method that passes the visibility filter.
					if (!settings.Sort ||
						(!MethodInformation.IsPropertyAccessor(methodInfo, properties) &&
						 !MethodInformation.IsEventAccessor(methodInfo, events))) { 
						base.Nodes.Add(new MethodNode(methodInfo));
					}
				}
				
				EventInfo evt = member as EventInfo; 
				if (evt != null && conditions.Event(evt)) {
					base.Nodes.Add(new EventNode(evt));
				}
				
				PropertyInfo property = member as PropertyInfo; 
				if (property != null && conditions.Property(property)) {
					base.Nodes.Add(new PropertyNode(property));
				}
				
				FieldInfo field = member as FieldInfo; 
				if (field != null && conditions.Field(field)) {
					base.Nodes.Add(new FieldNode(field));
				}
			}
		}
	}
	
	public TypeNode FindNode(Type value)
	{
		if (value != null && this.Member != null) {
			// Populating first makes sure the child nodes exist when this node was made expandable
			// but never opened; only direct TypeNode children are compared.
			this.Populate();
			foreach (TreeNode node in base.Nodes) {
				if (node is TypeNode) {
					TypeNode type =(TypeNode) node;
					// Matching is by FullName string, so equally named types from different
					// assemblies count as the same type.
					if (type != null && type.Member.FullName == value.FullName) return (TypeNode) node;
				}
			}
		}
		// Null when either type is null or no direct nested type matches.
		return null;
	}
	
	private sealed class BaseTypesNode : TreeNodeBase
	{
		private Type type;
		 
		public BaseTypesNode(Type type)
		{
			this.type = type;
			this.Text = "Base Types";
			this.ImageIndex = this.SelectedImageIndex = 148;
		}

		public override void Expandable()
		{
			// No placeholder is used and needsPopulate stays false, so the whole base chain and
			// interface set is built as soon as the parent populates.
			this.needsPopulate = false;
			base.Nodes.Clear();
			this.AddBaseTypes(this.type, this);
		}
		
		private void AddBaseTypes(Type type, TreeNode node)
		{
			IVisibility conditions = (IVisibility) this.GetServiceProvider().GetService(typeof(IVisibility));
			ISettings settings = (ISettings) this.GetServiceProvider().GetService(typeof(ISettings));

			Type baseType = type.BaseType;
			if (baseType != null && conditions.Type(baseType)) {
				TypeReferenceNode baseNode = new TypeReferenceNode(baseType, type);
				node.Nodes.Add(baseNode);
				// Recurses up the base class chain, nesting each base under the one before it; a
				// base type rejected by the visibility filter ends that branch.
				this.AddBaseTypes(baseType, baseNode);
			}
					
			Type[] interfaces = TypeInformation.GetInterfaces(type);
			if (settings.Sort) Array.Sort(interfaces, new TypeComparer());
			foreach (Type @interface in interfaces) {
				if (conditions.Type(@interface)) {
					TypeReferenceNode interfaceNode = new TypeReferenceNode(@interface, type);
					node.Nodes.Add(interfaceNode);
					// Each visible interface gets its own node and is expanded the same way.
					this.AddBaseTypes(@interface, interfaceNode);
				}
			}
		}
	}
	private sealed class SubTypesNode : TreeNodeBase
	{
		private Type type;
		
		public SubTypesNode(Type type)
		{
			this.type = type;
			this.Text = "Sub Types";
			this.ImageIndex = this.SelectedImageIndex = 149;
		}

		public override void Expandable()
		{
			this.needsPopulate = true;
			base.Nodes.Clear();
			base.Nodes.Add(new TreeNodeBase());
		}

		public override void Populate()
		{
			if (this.needsPopulate) {
				this.needsPopulate = false;
				base.Nodes.Clear();
				
				IAssemblyLoader loader = (IAssemblyLoader) this.GetServiceProvider().GetService(typeof(IAssemblyLoader));
				IVisibility visibility = (IVisibility) this.GetServiceProvider().GetService(typeof(IVisibility));
				// A new index is built on each populate and shared by the whole recursive walk
				// below.
				DerivedTypeIndex resolver = new DerivedTypeIndex(loader, visibility);
				
				this.AddSubTypes(type, this, resolver);
			}
		}
		
		private void AddSubTypes(Type type, TreeNode node, DerivedTypeIndex resolver)
		{
			if (type != null) {
				Type[] subTypes = resolver.GetDerivedTypes(type);
				// A null result is skipped, which ends that branch.
				if (subTypes != null) {
					ISettings settings = (ISettings) this.GetServiceProvider().GetService(typeof(ISettings));
					if (settings.Sort) Array.Sort(subTypes, new TypeComparer());
					
					foreach (Type subType in subTypes) {
						TypeReferenceNode subNode = new TypeReferenceNode(subType, type);
						node.Nodes.Add(subNode);
						// Each subtype is expanded recursively, so the full derived tree is built
						// at once when Sub Types is opened.
						this.AddSubTypes(subType, subNode, resolver);
					}
				}
			}
		}
	}
}

internal sealed class TypeReferenceNode : MemberNode
{
	public TypeReferenceNode(Type type, Type root)
	{
		// The type is kept in the node's Tag, which the Value property casts back to Type.
		this.Value = type;
		
		// A null root counts as no namespace, so only types without a namespace then get their
		// simple name.
		string rootNamespace = root != null ? root.Namespace : null;
		this.Text = type.Namespace == rootNamespace ? TypeInformation.GetSimpleName(type) : TypeInformation.GetFullName(type);
		
		this.SelectedImageIndex = this.ImageIndex = MemberInformation.GetImageIndex(type);
		this.ForeColor = MemberInformation.GetColor(type);
	}
	
	private Type Value {
		get { return (Type) base.Tag; }
		set { base.Tag = value; }
	}
	
	public override void Format(IFormatter formatter, CodeLanguage language)
	{
		language.TypeReference(formatter, this.Value);
	}
	
	public override Reflector.UserInterface.CommandBarItem[] GetContextMenu()
	{
		return new Reflector.UserInterface.CommandBarItem[] {
					new CommandBarButton("Go To Type Declaration", new System.EventHandler(this.GoToTypeDeclaration), System.Windows.Forms.Keys.Enter)
				   };
	}

	public override void Activate()
	{
		// Goes to the referenced type itself, unlike TypeNode.Activate, which goes to the base
		// type.
		this.GetBrowser().GoToMember(this.Value);
	}

	public void GoToTypeDeclaration(object sender, System.EventArgs e)
	{
		this.Activate();
	}
}

#endregion
