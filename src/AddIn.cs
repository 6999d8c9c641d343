using System;
using System.Windows.Forms;
using System.Collections;
using System.Reflection;
using Reflector.ComponentModel;

/// <summary>
/// Wraps a plug-in assembly; every class assignable to IPackage that is not abstract is created
/// and loaded when constructed.
/// </summary>
internal class AddIn : IAddIn
{
	private string location;
	private Assembly assembly;
	private PackageCollection packages = new PackageCollection();

	public AddIn(string location, System.Reflection.Assembly assembly, IServiceProvider serviceProvider)
	{
		this.location = location;
		this.assembly = assembly;

		foreach(Type type in this.assembly.GetTypes())
		{
			if (typeof(IPackage).IsAssignableFrom(type) && !type.IsAbstract)
			{
				// Each package class needs a public parameterless constructor; abstract classes and
				// interfaces are skipped, as they cannot be created.
				IPackage package = (IPackage) Activator.CreateInstance(type);
				package.Load(serviceProvider);

				this.packages.AddPackage(package);
			}
		}
	}

	/// <summary>
	/// Unloads the packages but does not remove them from the collection.
	/// </summary>
	public void Dispose()
	{
		foreach(IPackage package in this.packages)
		{
			package.Unload();
		}
	}

	public string Name
	{
		get { return this.assembly.GetName().Name; }
	}

	public string Location
	{
		get { return this.location; }
	}

	public IPackageCollection Packages
	{
		get { return this.packages; }
	}

	class PackageCollection : System.Collections.CollectionBase, IPackageCollection
	{
		public void AddPackage(IPackage value)
		{
			this.List.Add(value);
		}

		public void RemovePackage(IPackage value)
		{
			this.List.Remove(value);
		}
		
		public IPackage this[int index]
		{
			get { return (IPackage) this.List[index]; }
		}
	}
}
