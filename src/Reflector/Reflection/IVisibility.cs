/*
 * Visibility test per metadata kind; each method returns whether the given type or member passes.
 */
using System.Reflection;

namespace Reflector.Reflection
{
	public interface IVisibility
	{
		bool Type(System.Type typeInstance);
		bool Method(MethodBase methodBase);
		bool Event(EventInfo eventInfo);
		bool Property(PropertyInfo propertyInfo);
		bool Field(FieldInfo fieldInfo);
	}
}
