/*
 * Indexed collection of configurations; the indexer only gets.
 */
using System.Collections;

namespace Reflector.Configuration
{
	public interface IConfigurationCollection : ICollection, IEnumerable
	{
		IConfiguration this[int index] { get; }
	}
}
