/*
 * Loads the application icon from an embedded resource on first request and returns that same Icon
 * on every later call.
 */
using System.Drawing;
using System.IO;
using Reflector.CodeModel;

internal sealed class IconResources
{
	private static Icon application = null;

	private IconResources()
	{
	}

	public static Icon GetApplicationIcon()
	{
		if (application == null)
		{
			Stream stream = typeof(IconResources).Assembly.GetManifestResourceStream("Reflector.Resources.Application.ico");
			application = new Icon(stream);
			stream.Close();
		}

		return application;
	}
}
