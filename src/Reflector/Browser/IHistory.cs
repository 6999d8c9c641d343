/*
 * Navigation history contract with only forward and back steps.
 */
namespace Reflector.Browser
{
	public interface IHistory
	{
		void Forward();
		void Back();
	}
}
