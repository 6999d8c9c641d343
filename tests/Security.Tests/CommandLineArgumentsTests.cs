/*
 * Starts CommandLineProbe under mono as a separate process with the given argument string. The
 * tests check the parsed values it prints, one "key=value" line each.
 */
using System.Diagnostics;
using Xunit;

public class CommandLineArgumentsTests
{
	private static string Run(string arguments)
	{
		ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + typeof(CommandLineProbe).Assembly.Location + "\" " + arguments);
		info.UseShellExecute = false;
		info.RedirectStandardOutput = true;
		using (Process process = Process.Start(info))
		{
			string output = process.StandardOutput.ReadToEnd();
			process.WaitForExit();
			// Carriage returns are dropped so the checks can match "\n" alone.
			return output.Replace("\r", string.Empty);
		}
	}

	[Fact]
	public void BareFilesMemberAndHelpAreParsed()
	{
		string output = Run("a.dll /Member:N.T.M:x b.exe /?");
		Assert.Contains("files=a.dll|b.exe\n", output);
		// The key is lower-cased and the value split at the first colon only.
		Assert.Contains("member=N.T.M:x\n", output);
		Assert.Contains("help=True\n", output);
	}

}
