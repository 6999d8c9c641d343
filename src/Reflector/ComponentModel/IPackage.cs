/*
 * Package that is loaded with a service provider and later unloaded.
 */
using System;

namespace Reflector.ComponentModel
{
	public interface IPackage
	{
		void Load(IServiceProvider serviceProvider);
		void Unload();
	}
}
