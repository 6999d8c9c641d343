/*
 * Opens and closes IAssembly instances, raises opened and closing events, and lists the
 * assemblies.
 */
namespace Reflector.Reflection
{
	public interface IAssemblyManager
	{
		event AssemblyEventHandler AssemblyOpened;
		event AssemblyEventHandler AssemblyClosing;

		void OpenAssembly(IAssembly assemblyInstance);
		void CloseAssembly(IAssembly assemblyInstance);

		IAssemblyCollection Assemblies { get; }
	}
}
