/*
 * Keeps IAssembly items in an ArrayList and exposes them as an indexed, countable, enumerable
 * collection, which both the loader and the manager below use for their lists.
 */
using Reflector.Reflection;
using System;
using System.Collections;

internal sealed class AssemblyCollection : IAssemblyCollection, ICollection, IEnumerable
{
	/// <summary>
	/// Add does not check for duplicates, and Contains and Remove compare by Equals; Remove takes
	/// out only the first match.
	/// </summary>
	ArrayList _Assemblies = new ArrayList();

	public void Add(IAssembly assemblyInstance)
	{
		this._Assemblies.Add(assemblyInstance);
	}

	public void Remove(IAssembly assemblyInstance)
	{
		this._Assemblies.Remove(assemblyInstance);
	}

	public bool Contains(IAssembly assemblyInstance)
	{
		return this._Assemblies.Contains(assemblyInstance);
	}

	public IAssembly this[int index]
	{
		get { return (IAssembly)this._Assemblies[index]; }
	}

	public int Count
	{
		get { return this._Assemblies.Count; }
	}

	public bool IsSynchronized
	{
		get { return false; }
	}

	public object SyncRoot
	{
		get { return null; }
	}

	public void CopyTo(Array array, int index)
	{
		this._Assemblies.CopyTo(array, index);
	}

	public void CopyTo(IAssembly[] array, int index)
	{
		this._Assemblies.CopyTo(array, index);
	}

	public IEnumerator GetEnumerator()
	{
		return this._Assemblies.GetEnumerator();
	}
}
