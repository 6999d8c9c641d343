/*
 * Read-only name and value pair, both strings.
 */
namespace Reflector.Configuration
{
	public interface IConfigurationProperty
	{
		string Name { get;}
		string Value { get; }
	}
}
