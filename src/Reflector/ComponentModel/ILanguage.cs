/*
 * Renders reflected metadata as text in some language. Each method takes an IFormatter to write
 * into, plus the assembly, module, resource, namespace, type or member to describe. The interface
 * is both an IComponent and IDisposable.
 */
using System;
using System.Reflection;

using ComponentModel = System.ComponentModel;
using Library = Reflector.Library;
using Reflection = Reflector.Reflection;

namespace Reflector.ComponentModel
{
	public interface ILanguage : System.ComponentModel.IComponent, IDisposable
	{
		void AssemblyDeclaration(Library.IFormatter formatter, System.Reflection.Assembly assemblyInfo);
		void AssemblyReference(Library.IFormatter formatter, System.Reflection.AssemblyName assemblyName);
		void ModuleDeclaration(Library.IFormatter formatter, Module moduleInfo);
		/// <summary>
		/// ManifestResource gets the resource name and size in addition to its
		/// ManifestResourceInfo.
		/// </summary>
		void ManifestResource(Library.IFormatter formatter, string resourceName, int resourceSize, ManifestResourceInfo manifestResourceInfo);
		void Resource(Library.IFormatter formatter, string name, object value);
		void NamespaceDeclaration(Library.IFormatter formatter, Reflection.NamespaceInfo namespaceInfo);
		void TypeDeclaration(Library.IFormatter formatter, System.Type typeInfo);
		/// <summary>
		/// Two overloads: this one gets only the constructor, and the next one also gets a
		/// statement collection for the body.
		/// </summary>
		void ConstructorDeclaration(Library.IFormatter formatter, ConstructorInfo constructorInfo);
		void ConstructorDeclaration(Library.IFormatter formatter, ConstructorInfo constructorInfo, CodeModel.StatementCollection statements);
		/// <summary>
		/// Same split as the constructor pair: the method comes with or without a supplied
		/// statement collection.
		/// </summary>
		void MethodDeclaration(Library.IFormatter formatter, MethodInfo methodInfo);
		void MethodDeclaration(Library.IFormatter formatter, MethodInfo methodInfo, CodeModel.StatementCollection statements);
		void EventDeclaration(Library.IFormatter formatter, EventInfo eventInfo);
		void PropertyDeclaration(Library.IFormatter formatter, PropertyInfo propertyInfo);
		void FieldDeclaration(Library.IFormatter formatter, FieldInfo fieldInfo);
		void TypeReference(Library.IFormatter formatter, System.Type typeInfo);
		void TypeView(Library.IFormatter formatter, System.Type[] types);
		void Type(Library.IFormatter formatter, System.Type typeInfo);
	}
}
