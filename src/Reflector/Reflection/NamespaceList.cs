/*
 * Groups top-level types by namespace into NamespaceInfo objects kept in a SortedList, so
 * Namespaces enumerates them ordered by name. Nested types are skipped, and a null namespace is
 * stored under the empty string.
 */
namespace Reflector.Reflection
{
	using System;
	using System.Collections;

	public class NamespaceList
	{
		SortedList namespaces = new SortedList();

		public NamespaceList(Type[] types)
		{
			for (int index = 0; index < types.Length; index++)
			{
				this.AddType(types[index]);
			}
		}

		public IEnumerable Namespaces
		{
			get { return this.namespaces.Values; }
		}

		private void AddType(Type type)
		{
			if (type.DeclaringType == null)
			{
				string name = type.Namespace;
				if (name == null) name = String.Empty;

				NamespaceInfo namespaceInfo = (NamespaceInfo)this.namespaces[name];
				if (namespaceInfo == null)
				{
					namespaceInfo = new NamespaceInfo(name);
					this.namespaces.Add(name, namespaceInfo);
				}
				
				namespaceInfo.AddType(type);
			}
		}
	}
}
