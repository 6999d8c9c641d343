/*
 * Checks which types and members VisibilityFilter lets through, given the access levels stored as
 * true in a "Visibility" configuration. The nested fixture members below each carry one access
 * level, and each test builds a filter from chosen levels and asserts which of them pass.
 */
using System;
using System.Reflection;
using Reflector.Configuration;
using Xunit;

/// <summary>
/// Which members the tree and the searches show, from the levels the Options dialog stores.
/// </summary>
public class VisibilityFilterTests
{
	/// <summary>
	/// Internal, so a type nested in it can pass only when the Assembly level is stored as well as
	/// the nested type's own level.
	/// </summary>
	internal class Hidden
	{
		public class Inner
		{
		}
	}

	/// <summary>
	/// The getter is public and the setter private, so the property can pass through either
	/// accessor's level.
	/// </summary>
	public int Mixed { get; private set; }

	protected internal void Either()
	{
	}

	/// <summary>
	/// Its private protected access matches only FamilyAndAssembly, and Public together with
	/// FamilyOrAssembly does not let it through.
	/// </summary>
	private protected int both;

	public event EventHandler Happened;

	/// <summary>
	/// Stores each given level as "true" in a new "Visibility" configuration, then builds the
	/// filter from that manager.
	/// </summary>
	private static VisibilityFilter Filter(params string[] levels)
	{
		ConfigurationManager configurationManager = new ConfigurationManager();
		IConfiguration configuration = configurationManager.Create("Visibility");
		foreach (string level in levels)
		{
			configuration.SetProperty(level, "true");
		}
		return new VisibilityFilter(configurationManager);
	}

	/// <summary>
	/// The fixtures Either and both are non-public, so the lookups need NonPublic or they would
	/// return null.
	/// </summary>
	private const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

	[Fact]
	public void WithoutStoredLevelsEverythingShows()
	{
		VisibilityFilter filter = new VisibilityFilter(new ConfigurationManager());
		Assert.True(filter.Type(typeof(Hidden.Inner)));
		Assert.True(filter.Method(typeof(VisibilityFilterTests).GetMethod("Either", All)));
		Assert.True(filter.Field(typeof(VisibilityFilterTests).GetField("both", All)));
	}

	[Fact]
	public void StoredLevelsShowOnlyThoseAndANestedTypeNeedsItsOuterTypes()
	{
		VisibilityFilter filter = Filter("Public", "FamilyOrAssembly");
		Assert.True(filter.Type(typeof(VisibilityFilterTests)));
		Assert.False(filter.Type(typeof(Hidden.Inner)));
		Assert.True(filter.Method(typeof(VisibilityFilterTests).GetMethod("Either", All)));
		Assert.False(filter.Field(typeof(VisibilityFilterTests).GetField("both", All)));
		// Public alone fails for Inner, but adding Assembly also admits its internal outer type
		// Hidden.
		Assert.True(Filter("Assembly", "Public").Type(typeof(Hidden.Inner)));
		Assert.True(Filter("FamilyAndAssembly").Field(typeof(VisibilityFilterTests).GetField("both", All)));
	}

	[Fact]
	public void PropertyShowsIfEitherAccessorDoesAndEventsFollowPublic()
	{
		PropertyInfo mixed = typeof(VisibilityFilterTests).GetProperty("Mixed");
		EventInfo happened = typeof(VisibilityFilterTests).GetEvent("Happened");
		// Private passes through the private setter, while Family matches neither accessor.
		Assert.True(Filter("Private").Property(mixed));
		Assert.False(Filter("Family").Property(mixed));
		Assert.False(Filter("Private").Event(happened));
		Assert.True(Filter("Public").Event(happened));
	}
}
