/*
 * Indexed collection of add-ins; the indexer offers only a getter.
 */
using System.Collections;

namespace Reflector.ComponentModel
{
	public interface IAddInCollection : ICollection, IEnumerable
	{
		IAddIn this[int index] { get; }
	}
}
