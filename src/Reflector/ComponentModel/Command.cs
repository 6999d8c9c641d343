using System.ComponentModel;

namespace Reflector.ComponentModel
{
	/// <summary>
	/// Base of the view and tool commands. A command manager sites each command as a container
	/// component, and the command reaches its services through that site.
	/// </summary>
	public abstract class Command : Component, ICommand
	{
		public abstract void Execute();

		public abstract bool IsEnabled { get; }
	}
}
