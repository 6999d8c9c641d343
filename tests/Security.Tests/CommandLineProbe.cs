using System;

/// <summary>
/// Test helper: run as its own process, it prints what CommandLineArguments makes of the
/// process's command line, one key a line.
/// </summary>
internal static class CommandLineProbe
{
	private static void Main()
	{
		CommandLineArguments arguments = new CommandLineArguments();
		Console.WriteLine("files=" + string.Join("|", arguments.GetArguments(string.Empty) ?? new string[0]));
		Console.WriteLine("member=" + arguments.GetArgument("member"));
		Console.WriteLine("help=" + (arguments.GetArgument("help") != null));
	}
}
