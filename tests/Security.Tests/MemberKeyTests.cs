/*
 * Checks MemberKey, which turns reflection members into documentation-comment keys and resolves
 * keys back to the same objects. The keys use a kind prefix ("T:", "M:"), full dotted names,
 * parameter types in parentheses, "@" for by-ref and "#ctor" for constructors. It also checks that
 * GetName and GetFullName split names out of keys. KeyFixtures supplies a member of each kind,
 * plus generic and nested types.
 */
using System;
using System.Reflection;
using Reflector.Reflection;
using Xunit;

namespace KeyFixtures
{
	/// <summary>
	/// Covers a field, an event, a constructor, an indexer (reflected as "Item"), a by-ref
	/// parameter, a generic parameter type, a generic method and two levels of nesting.
	/// </summary>
	public class Outer
	{
		public int Field;
		public event EventHandler Changed;
		public Outer() { }
		public int this[string key] { get { return 0; } }
		public void Method(ref int value, string text) { }
		public void Fill(System.Collections.Generic.List<string> items) { }
		public T Echo<T>(T value) { return value; }
		public class Inner
		{
			public void Run(int count) { }
			public class Deep { }
		}
	}

	/// <summary>
	/// A generic type whose key keeps its arity, as in "Generic`1".
	/// </summary>
	public class Generic<T>
	{
		public T Value;
		public class Node { }
	}
}

public class MemberKeyTests
{
	private static readonly Type outer = typeof(KeyFixtures.Outer);

	[Fact]
	public void KeysHaveTheirDocumentedForm()
	{
		Assert.Equal("T:KeyFixtures.Outer", MemberKey.GetMemberKey(outer));
		// ref int becomes "System.Int32@", and parameters are separated by commas with no spaces.
		Assert.Equal("M:KeyFixtures.Outer.Method(System.Int32@,System.String)", MemberKey.GetMemberKey(outer.GetMethod("Method")));
		// A constructor without parameters gets no parentheses at all.
		Assert.Equal("M:KeyFixtures.Outer.#ctor", MemberKey.GetMemberKey(outer.GetConstructor(Type.EmptyTypes)));
		Assert.Equal("T:KeyFixtures.Outer.Inner", MemberKey.GetMemberKey(typeof(KeyFixtures.Outer.Inner)));
	}

	[Fact]
	public void KeysResolveBackToTheirMembers()
	{
		// MemberKeyTests is in the global namespace.
		Assembly[] assemblies = new Assembly[] { typeof(string).Assembly, outer.Assembly };
		// Includes the indexer, a core-library overload picked by its parameter types, and a type
		// in the global namespace whose key has no namespace part.
		MemberInfo[] members = new MemberInfo[]
		{
			outer,
			typeof(KeyFixtures.Outer.Inner),
			outer.GetMethod("Method"),
			outer.GetConstructor(Type.EmptyTypes),
			outer.GetField("Field"),
			outer.GetEvent("Changed"),
			outer.GetProperty("Item"),
			typeof(string).GetMethod("Format", new Type[] { typeof(string), typeof(object[]) }),
			typeof(MemberKeyTests),
			typeof(MemberKeyTests).GetMethod("NamesAreSplitFromKeys"),
		};
		foreach (MemberInfo member in members)
		{
			// Same, not Equal: resolution must return the identical reflection object.
			Assert.Same(member, MemberKey.GetMemberInfo(MemberKey.GetMemberKey(member), assemblies));
		}
	}

	[Fact]
	public void NamesAreSplitFromKeys()
	{
		Assert.Equal("Method", MemberKey.GetName("M:KeyFixtures.Outer.Method(System.Int32@)"));
		// A key without a prefix still yields only its last dotted segment.
		Assert.Equal("Outer", MemberKey.GetName("KeyFixtures.Outer"));
		// For a namespace key, the whole namespace is the name.
		Assert.Equal("System.Collections", MemberKey.GetName("N:System.Collections"));
		Assert.Equal("MemberKeyTests", MemberKey.GetFullName("T:MemberKeyTests"));
		// GetFullName appends "()" to a method key that has no parameter list.
		Assert.Equal("MemberKeyTests.NamesAreSplitFromKeys()", MemberKey.GetFullName("M:MemberKeyTests.NamesAreSplitFromKeys"));
		// Method takes two parameters, so a key without them matches nothing and gives null rather
		// than an error.
		Assert.Null(MemberKey.GetMemberInfo("M:KeyFixtures.Outer.Method", new Assembly[] { outer.Assembly }));
	}

	[Fact]
	public void GenericAndNestedMembersRoundTrip()
	{
		Type generic = typeof(KeyFixtures.Generic<>);
		Type inner = typeof(KeyFixtures.Outer.Inner);
		// The arity stays in a generic type's name; nested types are joined by dots.
		Assert.Equal("T:KeyFixtures.Generic`1.Node", MemberKey.GetMemberKey(generic.GetNestedType("Node")));
		// Nested types are joined by dots, not "+", in member keys as well.
		Assert.Equal("M:KeyFixtures.Outer.Inner.Run(System.Int32)", MemberKey.GetMemberKey(inner.GetMethod("Run")));
		Assert.Equal("T:KeyFixtures.Outer.Inner.Deep", MemberKey.GetMemberKey(typeof(KeyFixtures.Outer.Inner.Deep)));
		MemberInfo[] members = new MemberInfo[]
		{
			generic,
			generic.GetNestedType("Node"),
			generic.GetField("Value"),
			inner.GetMethod("Run"),
			typeof(KeyFixtures.Outer.Inner.Deep),
			outer.GetMethod("Fill"),
			outer.GetMethod("Echo"),
		};
		foreach (MemberInfo member in members)
		{
			// Only the fixture assembly is given, yet Fill's List<string> parameter from the core
			// library must still match.
			Assert.Same(member, MemberKey.GetMemberInfo(MemberKey.GetMemberKey(member), new Assembly[] { outer.Assembly }));
		}
	}

	[Fact]
	public void TypesBesideOneThatFailsToLoadResolve()
	{
		// Sample.Broken is loaded by path; the lookup must still find Broken.Good beside the type
		// that fails to load.
		Assembly broken = Assembly.LoadFrom(Sample.Broken);
		Assert.Same(broken.GetType("Broken.Good"), MemberKey.GetMemberInfo("T:Broken.Good", new Assembly[] { broken }));
	}
}
