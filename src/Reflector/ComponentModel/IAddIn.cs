/*
 * Add-in contract with name, location and packages; it is also IDisposable.
 */
using System;

namespace Reflector.ComponentModel
{
	public interface IAddIn : IDisposable
	{
		string Name { get; }
		string Location { get; }
		IPackageCollection Packages { get; }
	}
}
