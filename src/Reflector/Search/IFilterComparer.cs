/*
 * Matches an argument array against the settable FilterPattern.
 */
namespace Reflector.Search
{
	public interface IFilterComparer
	{
		bool CompareTo(string[] args);
		string FilterPattern { get; set;}
	}
}
