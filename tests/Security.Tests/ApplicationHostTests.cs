using System;
using System.Collections.Generic;
using System.IO;
using Reflector.Reflection;
using Xunit;

public class ApplicationHostTests
{
	private static List<string> GetDisplayNames(ProgramFixture program)
	{
		List<string> names = new List<string>();
		foreach (IAssembly assembly in program.Get<IAssemblyManager>().Assemblies)
		{
			names.Add(assembly.DisplayName);
		}
		return names;
	}

	[Fact]
	public void AssemblyListIsWrittenOnCloseAndReadBack()
	{
		string location = typeof(ApplicationHostTests).Assembly.Location;
		List<string> written;
		using (ProgramFixture program = new ProgramFixture())
		{
			// The first start lists the framework assemblies.
			Assert.Contains("mscorlib", GetDisplayNames(program));
			Assert.Contains("System.Xml", GetDisplayNames(program));

			IAssembly assembly = program.Get<IAssemblyLoader>().LoadAssemblyFile(location);
			program.Get<IAssemblyManager>().OpenAssembly(assembly);
			written = GetDisplayNames(program);
		}
		Assert.Contains(location, File.ReadAllText(ProgramFixture.ConfigurationFile));

		using (ProgramFixture program = new ProgramFixture(false))
		{
			Assert.Equal(written, GetDisplayNames(program));
		}
	}
}
