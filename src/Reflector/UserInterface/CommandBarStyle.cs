/*
 * Command bar kinds with fixed values; the default is Menu, value 0.
 */
namespace Reflector.UserInterface
{
	public enum CommandBarStyle
	{
		Menu = 0,
		ToolBar = 1,
	}
}
