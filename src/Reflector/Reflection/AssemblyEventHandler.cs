/*
 * Delegate for assembly events, passing AssemblyEventArgs to handlers.
 */
namespace Reflector.Reflection
{
	public delegate void AssemblyEventHandler(object sender, AssemblyEventArgs e);
}
