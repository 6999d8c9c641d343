/*
 * Checks that the cache manager reports one name per DLL under the Mono GAC directory. Each name
 * must point at a file whose name, version and public key token match it.
 */
using System.IO;
using System.Reflection;
using Xunit;

public class AssemblyCacheManagerTests
{
	[Fact]
	public void NamesMatchTheFilesInTheCache()
	{
		AssemblyName[] names = new AssemblyCacheManager().GetAssemblyNames();
		Assert.Equal(Directory.GetFiles("/usr/lib/mono/gac", "*.dll", SearchOption.AllDirectories).Length, names.Length);
		foreach (AssemblyName name in names)
		{
			Assert.Equal(name.Name + ".dll", Path.GetFileName(name.CodeBase));
			AssemblyName file = AssemblyName.GetAssemblyName(name.CodeBase);
			Assert.Equal(file.Version, name.Version);
			Assert.Equal(file.GetPublicKeyToken(), name.GetPublicKeyToken());
		}
	}
}
