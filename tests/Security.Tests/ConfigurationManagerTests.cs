/*
 * Round-trips configuration sections through a stream, and checks how loading XML treats a
 * repeated, a present and an absent section.
 */
using System.IO;
using System.Text;
using Reflector.Configuration;
using Xunit;

public class ConfigurationManagerTests
{
	[Fact]
	public void SavedConfigurationLoadsBack()
	{
		ConfigurationManager manager = new ConfigurationManager();
		IConfiguration window = manager.Create("MainWindow");
		window.SetProperty("Width", "640");
		// Two child sections share the name "Assembly"; both must survive, in the order they were
		// added.
		window.Add("Assembly").SetProperty("Location", "/tmp/a.dll");
		window.Add("Assembly").SetProperty("Location", "/tmp/b.dll");

		MemoryStream stream = new MemoryStream();
		manager.Save(stream);

		ConfigurationManager loaded = new ConfigurationManager();
		// Loads from a new stream over the saved bytes, so the position of the written stream does
		// not matter.
		loaded.Load(new MemoryStream(stream.ToArray()));
		IConfiguration result = loaded.Open("MainWindow");
		Assert.Equal("640", result.GetProperty("Width"));
		IConfiguration[] assemblies = result.Select("Assembly");
		Assert.Equal(2, assemblies.Length);
		Assert.Equal("/tmp/b.dll", assemblies[1].GetProperty("Location"));
	}

	[Fact]
	public void DuplicateSectionKeepsTheLastOne()
	{
		string xml = "<Security><A Value=\"1\"/><B/><A Value=\"2\"/></Security>";
		ConfigurationManager manager = new ConfigurationManager();
		manager.Load(new MemoryStream(Encoding.UTF8.GetBytes(xml)));
		Assert.Equal("2", manager.Open("A").GetProperty("Value"));
		Assert.NotNull(manager.Open("B"));
		// An absent section opens as null rather than as an empty section.
		Assert.Null(manager.Open("C"));
	}
}
