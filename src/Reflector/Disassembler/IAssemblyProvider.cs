/*
 * Supplies reflection assemblies, loading one by name or returning an array of them.
 */
using System.Reflection;

namespace Reflector.Disassembler
{
	public interface IAssemblyProvider
	{
		Assembly Load(string assemblyName);
		Assembly[] GetAssemblies();
	}
}
