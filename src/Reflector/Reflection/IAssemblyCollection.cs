/*
 * Indexed collection of IAssembly items with a Contains check.
 */
using System.Collections;

namespace Reflector.Reflection
{
	public interface IAssemblyCollection : ICollection, IEnumerable
	{
		bool Contains(IAssembly assemblyInstance);
		IAssembly this[int index] { get; }
	}
}
