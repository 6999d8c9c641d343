/*
 * Browser contract: an active node with a change event, history, services, and navigation to an
 * assembly or member.
 */
using System;
using System.Reflection;

namespace Reflector.Browser
{
	public interface IBrowser
	{
		event EventHandler ActiveNodeChanged;

		IBrowserNode ActiveNode { get; }
		IServiceProvider ServiceProvider { get; }
		IHistory History { get; }

		void GoToAssembly(Assembly assemblyInstance);
		void GoToMember(MemberInfo member);
	}
}
