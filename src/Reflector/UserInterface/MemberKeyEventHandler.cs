/*
 * Delegate passing MemberKeyEventArgs to member-key event handlers.
 */
namespace Reflector.UserInterface
{
	public delegate void MemberKeyEventHandler(object sender, MemberKeyEventArgs e);
}
