/*
 * Hands out three images decoded from embedded PNG resources. Each is built as a Bitmap on first
 * request and cached in its own static field, so repeated calls return the same Image instance.
 */
using System.Drawing;
using System.IO;
using Reflector.ComponentModel;
using Reflector.CodeModel;

internal sealed class ImageResources
{
	/// <summary>
	/// Each field stays null until its getter first runs.
	/// </summary>
	private static Image applicationIcon = null;
	private static Image browserIcon = null;
	private static Image addInIcon = null;

	private ImageResources()
	{
	}
	
	public static Image GetApplicationImage()
	{	
		if (applicationIcon == null)
		{
			Stream stream = typeof(ImageResources).Assembly.GetManifestResourceStream("Reflector.Resources.Application.png");
			applicationIcon = new Bitmap(stream);
		}
		return applicationIcon;
	}
	
	public static Image GetBrowserImage()
	{	
		if (browserIcon == null)
		{
			Stream stream = typeof(ImageResources).Assembly.GetManifestResourceStream("Reflector.Resources.Browser.png");
			browserIcon = new Bitmap(stream);
		}
		return browserIcon;
	}

	public static Image GetAddInImage()
	{	
		if (addInIcon == null)
		{
			Stream stream = typeof(ImageResources).Assembly.GetManifestResourceStream("Reflector.Resources.AddIn.png");
			addInIcon = new Bitmap(stream);
		}
		return addInIcon;
	}
}
