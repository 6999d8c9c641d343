/*
 * Decides from six access-level switches whether a type or member is shown. The switches start on,
 * and LoadSettings, run by the constructor and callable again, overwrites them from the
 * "Visibility" configuration section. Methods and fields map their access to one switch. Types
 * also require every enclosing type to pass, properties pass if either accessor does, and events
 * depend only on the public switch.
 */
using System;
using System.Reflection;
using Reflector.Configuration;
using Reflector.ComponentModel;
using Reflector.Reflection;

sealed class VisibilityFilter : IVisibility
{
	IConfigurationManager configurationManager;

	/// <summary>
	/// These defaults stay in force when the configuration manager finds no "Visibility" section.
	/// </summary>
	bool publicVisibility = true;
	bool familyVisibility = true;
	bool privateVisibility = true;
	bool assemblyVisibility = true;
	bool famorassemVisibility = true;
	bool famandassemVisibility = true;

	public VisibilityFilter(IConfigurationManager configurationManager)
	{
		this.configurationManager = configurationManager;
		this.LoadSettings();
	}

	public bool Type(Type type)
	{
		// A null type ends the recursion through DeclaringType, so a top-level type depends on its
		// own access alone.
		if (type == null) return true;
		switch (type.Attributes & TypeAttributes.VisibilityMask)
		{
			case TypeAttributes.Public:
			case TypeAttributes.NestedPublic:
			{
				// Example: a private type nested in a public type is shown only when both the
				// private and the public switch are on.
				return this.publicVisibility && this.Type(type.DeclaringType);
			}
			case TypeAttributes.NestedAssembly:
			// A top-level non-public type falls under the assembly switch, like a nested internal
			// one.
			case TypeAttributes.NotPublic:
			{
				return this.assemblyVisibility && this.Type(type.DeclaringType);
			}
			case TypeAttributes.NestedFamily:
			{
				return this.familyVisibility && this.Type(type.DeclaringType);
			}
			case TypeAttributes.NestedPrivate:
			{
				return this.privateVisibility && this.Type(type.DeclaringType);
			}
			case TypeAttributes.NestedFamANDAssem:
			{
				return this.famandassemVisibility && this.Type(type.DeclaringType);
			}
			case TypeAttributes.NestedFamORAssem:
			{
				return this.famorassemVisibility && this.Type(type.DeclaringType);
			}
		}
	
		return false;
	}

	public bool Method(MethodBase methodBase)
	{
		// An access value of zero matches no case, and the method is hidden.
		switch (methodBase.Attributes & MethodAttributes.MemberAccessMask)
		{
			case MethodAttributes.Public:
			{
				return this.publicVisibility;
			}
			case MethodAttributes.Private:
			{
				return this.privateVisibility;
			}
			case MethodAttributes.Family:
			{
				return this.familyVisibility;
			}
			case MethodAttributes.Assembly:
			{
				return this.assemblyVisibility;
			}
			case MethodAttributes.FamORAssem:
			{
				return this.famorassemVisibility;
			}
			case MethodAttributes.FamANDAssem:
			{
				return this.famandassemVisibility;
			}
		}

		return false;
	}

	public bool Event(EventInfo eventInfo)
	{
		// The event's own accessors are not inspected.
		return this.publicVisibility;
	}

	public bool Property(PropertyInfo propertyInfo)
	{
		try
		{
			MethodInfo methodInfo;

			// Accessors are fetched with non-public ones included. The getter is tried first, then
			// the setter, and a property with neither is hidden. A public getter with a private
			// setter is shown when only the private switch is on.
			methodInfo = propertyInfo.GetGetMethod(true);
			if (methodInfo != null)
			{
				if (this.publicVisibility && methodInfo.IsPublic) return true;
				if (this.privateVisibility && methodInfo.IsPrivate) return true;
				if (this.familyVisibility && methodInfo.IsFamily) return true;
				if (this.assemblyVisibility && methodInfo.IsAssembly) return true;
				if (this.famandassemVisibility && methodInfo.IsFamilyAndAssembly) return true;
				if (this.famorassemVisibility && methodInfo.IsFamilyOrAssembly) return true;
			}

			methodInfo = propertyInfo.GetSetMethod(true);
			if (methodInfo != null)
			{
				if (this.publicVisibility && methodInfo.IsPublic) return true;
				if (this.privateVisibility && methodInfo.IsPrivate) return true;
				if (this.familyVisibility && methodInfo.IsFamily) return true;
				if (this.assemblyVisibility && methodInfo.IsAssembly) return true;
				if (this.famandassemVisibility && methodInfo.IsFamilyAndAssembly) return true;
				if (this.famorassemVisibility && methodInfo.IsFamilyOrAssembly) return true;
			}
		}
		catch (System.Security.SecurityException)
		{
			// A security exception while reading accessors shows the property.
			return true;
		}

		return false;
	}

	public bool Field(FieldInfo fieldInfo)
	{
		switch (fieldInfo.Attributes & FieldAttributes.FieldAccessMask)
		{
			case FieldAttributes.Public:
			{
				return this.publicVisibility;
			}
			case FieldAttributes.Private:
			{
				return this.privateVisibility;
			}
			case FieldAttributes.Assembly:
			{
				return this.assemblyVisibility;
			}
			case FieldAttributes.Family:
			{
				return this.familyVisibility;
			}
			case FieldAttributes.FamORAssem:
			{
				return this.famorassemVisibility;
			}
			case FieldAttributes.FamANDAssem:
			{
				return this.famandassemVisibility;
			}
		}
	
		return false;
	}

	public void LoadSettings()
	{
		IConfiguration configuration = this.configurationManager.Open("Visibility");
		if (configuration != null)
		{
			// Any value other than exactly "true", compared case-sensitively, turns that level
			// off.
			this.publicVisibility = (configuration.GetProperty("Public") == "true");
			this.privateVisibility = (configuration.GetProperty("Private") == "true");
			this.familyVisibility = (configuration.GetProperty("Family") == "true");
			this.assemblyVisibility = (configuration.GetProperty("Assembly") == "true");
			this.famandassemVisibility = (configuration.GetProperty("FamilyAndAssembly") == "true");
			this.famorassemVisibility = (configuration.GetProperty("FamilyOrAssembly") == "true");
		}
	}
}
