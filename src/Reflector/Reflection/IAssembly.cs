/*
 * Wraps a reflection Assembly with load state: CanLoad, any Exception, and name and code-base
 * strings.
 */
using System;
using System.Reflection;

namespace Reflector.Reflection
{
	public interface IAssembly
	{
		Assembly Assembly { get; }
		Exception Exception { get; }
		bool CanLoad { get; }
		string DisplayName { get; }
		string CodeBase { get; }
		string FullName { get; }
	}
}
