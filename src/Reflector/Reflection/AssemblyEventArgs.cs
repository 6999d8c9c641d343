/*
 * Carries the IAssembly that a loader or manager event is about.
 */
using System;
using System.Reflection;

namespace Reflector.Reflection
{
	public class AssemblyEventArgs : EventArgs
	{
		private IAssembly _Assembly;

		public AssemblyEventArgs(IAssembly assemblyInstance)
		{
			_Assembly = assemblyInstance;
		}

		public IAssembly Assembly
		{
			get { return _Assembly; }
		}
	}
}
