/*
 * Search filter that is also a metadata enumerator, with a pattern, an assembly provider, a
 * visibility test, and headers.
 */
using Reflector.Disassembler;
using Reflector.Reflection;

namespace Reflector.Search
{
	public interface IFilter : IMetaDataEnumerator
	{
		Header[] GetHeaders();
		string FilterPattern { get; set;}
		IAssemblyProvider AssemblyProvider { get; set;}
		IVisibility Visibility { get; set;}
	}
}
