using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Reflector.Disassembler;
using Reflector.Search;
using ViewSamples;
using Xunit;

/// <summary>
/// The rules under the search lists: how a typed pattern matches a row, and how the references
/// search reads a method's IL.
/// </summary>
public class SearchTests
{
	private static bool Matches(string pattern, params string[] row)
	{
		FilterComparer comparer = new FilterComparer();
		comparer.FilterPattern = pattern;
		return comparer.CompareTo(row);
	}

	[Fact]
	public void EveryWordMustBePartOfSomeColumnIgnoringCase()
	{
		Assert.True(Matches("LIST coll", "ArrayList", "System.Collections"));
		Assert.False(Matches("list coll", "ListView", "System.Windows.Forms"));
		Assert.True(Matches("  list   ", "ArrayList", null));
		Assert.True(Matches("\" \"", "anything"));
		Assert.True(Matches(null, "anything"));
	}

	[Fact]
	public void QuotedWordMustBeAWholeNamePart()
	{
		Assert.True(Matches("\"list\"", "List", "System.Collections.Generic"));
		Assert.True(Matches("\"inner\" \"outer\"", "Outer+Inner", ""));
		Assert.False(Matches("\"list\"", "ArrayList", "System.Collections"));
		// An unclosed quote at the end still reads as a quoted word.
		Assert.True(Matches("array \"collections", "ArrayList", "System.Collections"));
		Assert.False(Matches("array \"collection", "ArrayList", "System.Collections"));
	}

	private sealed class Samples : IAssemblyProvider
	{
		public Assembly Load(string assemblyName)
		{
			return Assembly.Load(assemblyName);
		}

		public Assembly[] GetAssemblies()
		{
			return new Assembly[] { typeof(Shape).Assembly };
		}
	}

	/// <summary>
	/// The members of the samples and of Sample.Broken the references search lists for the
	/// target, as Type.Member.
	/// </summary>
	private static string[] References(MemberInfo target)
	{
		MemberReferenceFilter filter = new MemberReferenceFilter();
		filter.AssemblyProvider = new Samples();
		filter.Visibility = new LanguageSite();
		filter.MemberInfo = target;
		filter.Reset();
		List<string> found = new List<string>();
		while (filter.MoveNext())
		{
			MemberListViewItem item = (MemberListViewItem) filter.Current;
			Type type = (item == null) ? null : (item.Member as Type) ?? item.Member.DeclaringType;
			if ((type != null) && ((type.Namespace == "ViewSamples") || (type.Namespace == "Broken")))
			{
				found.Add(type.Name + ((item.Member is Type) ? "" : "." + item.Member.Name));
			}
		}
		found.Sort(StringComparer.Ordinal);
		return found.ToArray();
	}

	[Fact]
	public void TypeIsFoundInSignaturesLocalsCatchClausesAndMembersOfItsNestedTypes()
	{
		// First returns a Shape and Total takes Shape[]; Circle's constructor calls Shape's; Pick
		// keeps one in a local; Measure calls a member of Shape.Unit.
		Assert.Equal(new string[] { "Canvas.First", "Canvas.Measure", "Canvas.Pick", "Canvas.Total", "Circle..ctor" }, References(typeof(Shape)));
		Assert.Equal(new string[] { "Canvas.Guard" }, References(typeof(ShapeException)));
	}

	[Fact]
	public void PropertyAndEventAreFoundThroughTheirAccessorsAndField()
	{
		Assert.Equal(new string[] { "Canvas.Bump" }, References(typeof(Canvas).GetProperty("Count")));
		// Raise and the accessors use the event's field, Listen calls its add accessor.
		Assert.Equal(new string[] { "Canvas.Listen", "Canvas.Raise", "Canvas.add_Changed", "Canvas.remove_Changed" }, References(typeof(Canvas).GetEvent("Changed")));
	}

	[Fact]
	public void MethodWhoseBodyCannotBeReadIsListed()
	{
		// Hold calls Run, but its local is of a type whose assembly is missing.
		Assert.Equal(new string[] { "User.Hold" }, References(Assembly.LoadFrom(Sample.Broken).GetType("Broken.User").GetMethod("Run", BindingFlags.Instance | BindingFlags.NonPublic)));
	}

	private interface INothing
	{
	}

	[Fact]
	public void MemberEnumerationStartsOverOnResetAndEndsAtFullProgress()
	{
		ModuleMemberEnumerator members = new ModuleMemberEnumerator(typeof(Shape.Unit));
		for (int pass = 0; pass < 2; pass++)
		{
			List<object> found = new List<object>();
			while (members.MoveNext())
			{
				found.Add(members.Current);
			}
			Assert.Equal(new object[] { typeof(Shape.Unit).GetMethod("Size") }, found);
			members.Reset();
		}
		ModuleMemberEnumerator none = new ModuleMemberEnumerator(typeof(INothing));
		Assert.False(none.MoveNext());
		Assert.Equal(100, none.Progress);
	}
}
