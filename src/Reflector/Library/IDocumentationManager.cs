/*
 * Returns documentation text as a string for a reflected member.
 */
using System.Reflection;

namespace Reflector.Library
{
	public interface IDocumentationManager
	{
		string GetDocumentation(MemberInfo memberInfo);
	}
}
