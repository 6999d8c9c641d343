/*
 * Assembly loader that loads by name or file location, unloads, and lists assemblies; as an
 * IAssemblyProvider it also hands out plain Assembly objects.
 */
using Reflector.Disassembler;

namespace Reflector.Reflection
{
	public interface IAssemblyLoader : IAssemblyProvider
	{
		event AssemblyEventHandler AssemblyLoaded;
		event AssemblyEventHandler AssemblyUnloading;

		IAssembly LoadAssembly(string assemblyName);
		IAssembly LoadAssemblyFile(string location);

		void UnloadAssembly(IAssembly assemblyInstance);

		IAssemblyCollection Assemblies { get; }
		bool UseResolver { get; set; }
	}
}
