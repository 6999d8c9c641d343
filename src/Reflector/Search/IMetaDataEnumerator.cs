/*
 * Enumerator shaped like IEnumerator but not derived from it, plus an integer Progress.
 */
namespace Reflector.Search
{
	public interface IMetaDataEnumerator
	{
		void Reset();
		bool MoveNext();
		
		object Current { get; }
        int Progress { get; }
	}
}
