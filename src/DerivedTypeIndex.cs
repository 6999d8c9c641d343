/*
 * Scans every module of every assembly the loader returns, once at construction, and records for
 * each base class or interface which types name it directly. GetDerivedTypes only reads that
 * table. Both the deriving type and the base must pass the visibility filter, and a null filter
 * lets everything through.
 */
using System;
using System.Collections;
using System.Reflection;
using Reflector.Reflection;

class DerivedTypeIndex
{
	Hashtable derivations = new Hashtable();

	public DerivedTypeIndex(IAssemblyLoader assemblyLoader, IVisibility visibility)
	{
		foreach (Assembly assembly in assemblyLoader.GetAssemblies())
		{
			foreach (Module module in assembly.GetModules())
			{
				Type[] types = new Type[0];

				// A module that fails partly keeps only the types that did load; any other failure
				// is reported and the module adds nothing.
				try
				{
					types = module.GetTypes();
				}
				catch (ReflectionTypeLoadException exception)
				{
					types = TypeInformation.GetLoadedTypes(exception);
				}
				catch (Exception exception)
				{
					ErrorReporter.ReportException(exception);
				}

				for (int index = 0; index < types.Length; index++)
				{
					Type type = types[index];
					if (visibility == null || visibility.Type(type))
					{
						Type[] baseTypes = TypeInformation.GetBaseAndInterfaces(type);
						foreach (Type baseType in baseTypes)
						{
							if (visibility == null || visibility.Type(baseType))
							{
								string key = TypeInformation.GetAssemblyQualifiedName(baseType);
								if (!this.derivations.Contains(key)) this.derivations.Add(key, new ArrayList());
								ArrayList derivation = (ArrayList)this.derivations[key];
								derivation.Add(type);
							}
						}
					}
				}
			}
		}
	}

	public Type[] GetDerivedTypes(Type baseType)
	{
		string key = TypeInformation.GetAssemblyQualifiedName(baseType);
		ArrayList derivation = (ArrayList)this.derivations[key];
		// Returns null, not an empty array, for a base that no type derives from.
		if (derivation == null) return null;
		Type[] types = new Type[derivation.Count];
		derivation.CopyTo(types, 0);
		return types;
	}
}
