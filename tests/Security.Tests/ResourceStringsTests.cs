/*
 * Checks that ResourceStrings reads named strings from the embedded resource, and that an unknown
 * key throws NullReferenceException instead of returning null.
 */
using System;
using Xunit;

public class ResourceStringsTests
{
	[Fact]
	public void KeysComeFromTheEmbeddedResource()
	{
		Assert.Equal("Security", ResourceStrings.GetString("ApplicationName"));
		Assert.StartsWith("http://", ResourceStrings.GetString("Homepage"));
		Assert.Throws<NullReferenceException>(() => ResourceStrings.GetString("NoSuchKey"));
	}
}
