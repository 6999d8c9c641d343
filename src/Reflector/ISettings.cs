/*
 * Read-only boolean options that callers can read but cannot set here.
 */
namespace Reflector
{
	public interface ISettings
	{
		bool Sort { get; }
		bool ShowInheritedMembers { get; }
		bool CustomAttributes { get; }
		bool FlattenNamespaces { get; }
	}
}
