/*
 * Command component with Execute and an IsEnabled flag callers can check first.
 */
using System;
using System.ComponentModel;

namespace Reflector.ComponentModel
{
	public interface ICommand : IComponent, IDisposable
	{
		void Execute();
		bool IsEnabled { get; }
	}
}
