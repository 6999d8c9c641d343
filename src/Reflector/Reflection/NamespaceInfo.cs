/*
 * Holds one namespace name and the types added to it, in insertion order; GetTypes returns a copy,
 * so callers cannot change the stored list.
 */
namespace Reflector.Reflection
{
	using System;
	using System.Collections;

	public class NamespaceInfo
	{
		string name;
		ArrayList types = new ArrayList();

		public NamespaceInfo(string name)
		{
			this.name = name;
		}

		public string Name
		{
			get { return name; }
		}

		internal void AddType(Type type)
		{
			types.Add(type);
		}
		
		internal void RemoveType(Type type)
		{
			types.Remove(type);
		}

		public Type[] GetTypes()
		{
			Type[] types = new Type[this.types.Count];
			this.types.CopyTo(types, 0);
			return types;
		}
	}
}
