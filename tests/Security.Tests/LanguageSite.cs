using System;
using System.ComponentModel;
using System.Reflection;
using Reflector;
using Reflector.ComponentModel;
using Reflector.Reflection;

/// <summary>
/// Sites a language as LanguageManager does, with the program's own settings and a visibility
/// that shows every member; shared by the language tests.
/// </summary>
internal sealed class LanguageSite : Container, IVisibility
{
	private UserSettings settings = new UserSettings(new ConfigurationManager());

	public static T Site<T>(T language) where T : Language
	{
		new LanguageSite().Add(language);
		return language;
	}

	/// <summary>
	/// A plain-text formatter; plain text cannot show properties, so they are turned off.
	/// </summary>
	public static TextFormatter Text()
	{
		TextFormatter formatter = new TextFormatter();
		formatter.AllowProperties = false;
		return formatter;
	}

	/// <summary>
	/// The lines of the text without the indentation, which TextFormatter pads unevenly.
	/// </summary>
	public static string[] Lines(TextFormatter formatter)
	{
		string[] lines = formatter.ToString().Split('\n');
		for (int i = 0; i < lines.Length; i++)
		{
			lines[i] = lines[i].Trim();
		}
		return lines;
	}

	protected override object GetService(System.Type service)
	{
		if (service == typeof(ISettings)) return this.settings;
		if (service == typeof(IVisibility)) return this;
		return base.GetService(service);
	}

	public bool Type(System.Type type) { return true; }
	public bool Method(MethodBase method) { return true; }
	public bool Event(EventInfo eventInfo) { return true; }
	public bool Property(PropertyInfo property) { return true; }
	public bool Field(FieldInfo field) { return true; }
}
