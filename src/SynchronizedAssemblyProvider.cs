/*
 * Wraps another IAssemblyProvider and caches its Load results by name. When an ISynchronizeInvoke
 * is given, each call to the wrapped provider runs on that object's thread, while the caller still
 * waits for the result.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using Reflector.Disassembler;

internal class SynchronizedAssemblyProvider : IAssemblyProvider
{
	private IDictionary _Assemblies;
	private IAssemblyProvider _AssemblyProvider;
	private ISynchronizeInvoke _SynchronizeInvoke;

	public SynchronizedAssemblyProvider(IAssemblyProvider assemblyProvider, ISynchronizeInvoke synchronizeInvoke)
	{
		this._Assemblies = new Hashtable();
		this._AssemblyProvider = assemblyProvider;
		this._SynchronizeInvoke = synchronizeInvoke;
	}

	#region IAssemblyProvider Members

	public Assembly Load(string assemblyName)
	{
		// A name whose file was not found is cached as null too, so the wrapped provider is never
		// asked for it again.
		if (!this._Assemblies.Contains(assemblyName))
		{
			Assembly assembly = null;
			if (this._SynchronizeInvoke == null)
			{
				assembly = this.LoadFromFilesystem(assemblyName);
			}
			else
			{
				// EndInvoke blocks until the call has run on the target thread, so the result is
				// still returned synchronously.
				IAsyncResult result = this._SynchronizeInvoke.BeginInvoke(new LoadAssemblyDelegate(LoadFromFilesystem), new object[] { assemblyName });
				assembly = (Assembly)this._SynchronizeInvoke.EndInvoke(result);
			}
			this._Assemblies.Add(assemblyName, assembly);
		}
		return (Assembly)this._Assemblies[assemblyName];
	}

	#endregion

	public Assembly[] GetAssemblies()
	{
		if (this._SynchronizeInvoke == null)
		{
			return this.GetAssembliesFromFilesystem();
		}
		else
		{
			// GetAssemblies is not cached, and each call goes to the wrapped provider.
			IAsyncResult result = this._SynchronizeInvoke.BeginInvoke(new GetAssembliesDelegate(GetAssembliesFromFilesystem), null);
			return (Assembly[])this._SynchronizeInvoke.EndInvoke(result);
		}
	}

	private Assembly LoadFromFilesystem(string assemblyName)
	{
		Assembly assembly = null;
		try
		{
			// Only FileNotFoundException is turned into a null result; any other error reaches the
			// caller and nothing is cached for that name.
			assembly = this._AssemblyProvider.Load(assemblyName);
		}
		catch (FileNotFoundException) /* handled */
		{ }
		return assembly;
	}

	private Assembly[] GetAssembliesFromFilesystem()
	{
		return this._AssemblyProvider.GetAssemblies();
	}

	private delegate Assembly LoadAssemblyDelegate(string assemblyName);
	private delegate Assembly[] GetAssembliesDelegate();
}
