/*
 * Indexed collection of packages with only a getter on the indexer.
 */
using System.Collections;

namespace Reflector.ComponentModel
{
	public interface IPackageCollection : ICollection, IEnumerable
	{
		IPackage this[int index] { get; }
	}
}
