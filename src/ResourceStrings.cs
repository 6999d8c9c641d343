/*
 * Loads the embedded text resource into a SettingsFile once, in the static constructor, and
 * returns settings by name; an unknown name throws NullReferenceException instead of returning
 * null.
 */
using System.IO;
using Reflector.CodeModel;

internal sealed class ResourceStrings
{
	private readonly static SettingsFile resourceManager;
	
	private ResourceStrings()
	{
	}

	static ResourceStrings()
	{
		using (Stream stream = typeof(ResourceStrings).Assembly.GetManifestResourceStream("Reflector.Resources.Resource.txt"))
		{
			resourceManager = new SettingsFile(stream);
		}
	}

	public static string GetString(string name)
	{
		string text = resourceManager.GetSetting(name);
		if (text != null) return text;
		throw new System.NullReferenceException();
	}
}
