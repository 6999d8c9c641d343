/*
 * Delegate passing MemberEventArgs to member event handlers.
 */
namespace Reflector.UserInterface
{
	public delegate void MemberEventHandler(object sender, MemberEventArgs e);
}
