/*
 * Tracks which assemblies are open, separately from the loader's list, raising AssemblyOpened
 * after adding one and AssemblyClosing before removing one. A null or duplicate open, or a close
 * of an assembly that is not open, changes nothing and raises no event.
 */
using System;
using Reflector.Reflection;

internal class AssemblyManager : IAssemblyManager
{
	AssemblyCollection _Assemblies = new AssemblyCollection();

	public event AssemblyEventHandler AssemblyOpened;
	public event AssemblyEventHandler AssemblyClosing;

	public void OpenAssembly(IAssembly assemblyInstance)
	{
		if (assemblyInstance != null && !this._Assemblies.Contains(assemblyInstance))
		{
			this._Assemblies.Add(assemblyInstance);
			this.OnAssemblyOpened(new AssemblyEventArgs(assemblyInstance));
		}
	}

	public void CloseAssembly(IAssembly assemblyInstance)
	{
		if (assemblyInstance != null && this._Assemblies.Contains(assemblyInstance))
		{
			// Raised while the assembly is still listed, so handlers can still look it up.
			this.OnAssemblyClosing(new AssemblyEventArgs(assemblyInstance));
			this._Assemblies.Remove(assemblyInstance);
		}
	}

	public IAssemblyCollection Assemblies
	{
		get { return this._Assemblies; }
	}

	protected virtual void OnAssemblyOpened(AssemblyEventArgs e)
	{
		if (this.AssemblyOpened != null)
			this.AssemblyOpened(this, e);
	}

	protected virtual void OnAssemblyClosing(AssemblyEventArgs e)
	{
		if (this.AssemblyClosing != null)
			this.AssemblyClosing(this, e);
	}
}
