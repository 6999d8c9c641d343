using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Reflector.CodeModel;
using Reflector.Disassembler;
using Reflector.Library;
using Reflector.Reflection;
using Xunit;

namespace CSharpFixtures
{
	/// <summary>
	/// Its member checks that an interface method is written with no access or virtual modifier.
	/// </summary>
	public interface IShape
	{
		int Area();
	}

	/// <summary>
	/// Abstract, virtual and static members, so the tests can check the modifiers taken from the
	/// virtual slots.
	/// </summary>
	public abstract class Shape
	{
		public abstract int Area();
		public virtual void Draw() { }
		public static int Count;
	}

	public class Square : Shape, IShape
	{
		public override int Area() { return 4; }
		public sealed override void Draw() { }
		public void Grow(ref int amount, out bool done) { done = amount > 0; }
		public void Label(string text = null) { }
		public int First(List<bool> flags, int value) { if (flags[0]) { value = 1; } return value; }
		public byte Add(byte a, byte b) { return (byte) (a + b); }

		public static int Sum(int[] values)
		{
			int total = 0;
			for (int index = 0; index < values.Length; index++)
			{
				if (values[index] > 0)
				{
					total = total + values[index];
				}
				else
				{
					total = total - 1;
				}
			}
			return total;
		}
	}
}

public class CSharpLanguageTests
{
	/// <summary>
	/// Sited through LanguageSite before use; xUnit builds a new test-class instance, and so a new
	/// language, for each test.
	/// </summary>
	private readonly CSharpLanguage language = LanguageSite.Site(new CSharpLanguage());

	[Fact]
	public void TypeDeclarationNamesItsBaseAndInterfacesAsLinks()
	{
		TextFormatter text = LanguageSite.Text();
		this.language.TypeDeclaration(text, typeof(CSharpFixtures.Square));
		Assert.Equal("public class Square : Shape, IShape", text.ToString());

		HtmlFormatter html = new HtmlFormatter();
		this.language.TypeDeclaration(html, typeof(CSharpFixtures.Square));
		// The first link written is the base type, and GetObject maps that link back to the Type
		// itself.
		Assert.Contains("class <b>Square</b> : <a href=\"urn:object:1\"", html.ToHtml());
		Assert.Same(typeof(CSharpFixtures.Shape), html.GetObject("urn:object:1"));
		Assert.Contains("CSharpFixtures.Square", html.ToHtml());
	}

	[Fact]
	public void MethodDeclarationWritesRefOutAndDefaultParameters()
	{
		TextFormatter text = new TextFormatter();
		this.language.MethodDeclaration(text, typeof(CSharpFixtures.Square).GetMethod("Grow"));
		Assert.Equal("public void Grow(ref int amount, out bool done);", text.ToString());
		// The parameter with a null default is also marked "[optional]".
		Assert.Equal("public void Label([optional] string text = null);", MemberInformation.GetText(typeof(CSharpFixtures.Square).GetMethod("Label"), this.language));
	}

	[Fact]
	public void ModuleLoadedFromMemoryIsDeclared()
	{
		// An assembly loaded from a byte array is not tied to a file, yet its module declaration
		// must still show the module name in bold.
		Module module = Assembly.Load(File.ReadAllBytes(typeof(Xunit.Abstractions.ITestOutputHelper).Assembly.Location)).ManifestModule;
		HtmlFormatter html = new HtmlFormatter();
		this.language.ModuleDeclaration(html, module);
		Assert.Contains("<b>" + module.Name + "</b>", html.ToHtml());
	}

	[Fact]
	public void ModifiersFollowTheVirtualSlots()
	{
		Assert.Equal("public abstract int Area();", MemberInformation.GetText(typeof(CSharpFixtures.Shape).GetMethod("Area"), this.language));
		Assert.Equal("public virtual void Draw();", MemberInformation.GetText(typeof(CSharpFixtures.Shape).GetMethod("Draw"), this.language));
		Assert.Equal("public override int Area();", MemberInformation.GetText(typeof(CSharpFixtures.Square).GetMethod("Area"), this.language));
		Assert.Equal("public sealed override void Draw();", MemberInformation.GetText(typeof(CSharpFixtures.Square).GetMethod("Draw"), this.language));
		// An interface member gets no modifiers at all.
		Assert.Equal("int Area();", MemberInformation.GetText(typeof(CSharpFixtures.IShape).GetMethod("Area"), this.language));
		Assert.Equal("public static int Count;", MemberInformation.GetText(typeof(CSharpFixtures.Shape).GetField("Count"), this.language));
	}

	[Fact]
	public void TypeNamesUseTheirCSharpForms()
	{
		TextFormatter text = LanguageSite.Text();
		// A rectangular array, a jagged array, a pointer and a closed generic, each of which must
		// come out in C# syntax.
		foreach (Type type in new Type[] { typeof(int[,]), typeof(string[][]), typeof(byte).MakePointerType(), typeof(Dictionary<string, object>) })
		{
			this.language.Type(text, type);
			// This separator is why the expected string ends in a space.
			text.Write(" ");
		}
		Assert.Equal("int[,] string[][] byte* Dictionary<string, object> ", text.ToString());
	}

	[Fact]
	public void LiteralsAreEscaped()
	{
		StatementCollection statements = new StatementCollection();
		// The string holds a quote, a backslash and a newline, and each must come out as its C#
		// escape sequence.
		statements.Add(new ExpressionStatement(new PrimitiveExpression("say \"hi\"\\\n")));
		statements.Add(new ExpressionStatement(new PrimitiveExpression('\'')));
		TextFormatter text = LanguageSite.Text();
		this.language.MethodDeclaration(text, typeof(CSharpFixtures.Square).GetMethod("Draw"), statements);
		Assert.Contains("\"say \\\"hi\\\"\\\\\\n\";", text.ToString());
		Assert.Contains("'\\'';", text.ToString());
	}

	[Fact]
	public void TypeViewOfNoTypesIsEmptyAndOfATypeListsItsMembers()
	{
		HtmlFormatter empty = new HtmlFormatter();
		// Writing an empty type list must leave the HTML the same as an untouched formatter with
		// AllowProperties off.
		empty.AllowProperties = false;
		HtmlFormatter html = new HtmlFormatter();
		this.language.TypeView(html, new Type[0]);
		Assert.Equal(empty.ToHtml(), html.ToHtml());

		TextFormatter text = LanguageSite.Text();
		this.language.TypeView(text, new Type[] { typeof(CSharpFixtures.Shape) });
		string outline = text.ToString();
		// The outline separates its lines with "\n" alone.
		Assert.StartsWith("public abstract class Shape\n{\n", outline);
		Assert.Contains("public virtual void Draw();\n", outline);
		Assert.Contains("public static int Count;\n", outline);
	}

	[Fact]
	public void DecompiledBodyKeepsItsIfElseAndLoop()
	{
		TextFormatter text = this.Decompiled("Sum");
		// The if stands two levels in, at eight spaces.
		Assert.Contains("\n        if ((values[num2] > 0))\n", text.ToString());
		// Whitespace is collapsed to single spaces, so only tokens and parentheses count.
		// Conditions and sums are written with their own parentheses, which gives the doubled ones
		// after if and for.
		Assert.Equal(
			"public static int Sum(int[] values) { int num1; int num2; num1 = 0; " +
			"for (num2 = 0; (num2 < values.Length); num2 = (num2 + 1)) { " +
			"if ((values[num2] > 0)) { num1 = (num1 + values[num2]); } else { num1 = (num1 - 1); } } " +
			"return num1; }",
			Regex.Replace(text.ToString(), @"\s+", " "));
	}

	[Fact]
	public void DecompiledBodyKnowsTheTypesOfIndexersAndSums()
	{
		// A bool item is tested as it is, and a byte sum is an int that is cast back.
		Assert.Contains("if (flags[0])\n", this.Decompiled("First").ToString());
		// A byte sum is computed as an int, so the writer must cast it back to byte on return.
		Assert.Contains("return (byte) (a + b);", this.Decompiled("Add").ToString());
	}

	/// <summary>
	/// The Square method's body, joined as the decompiler command joins it.
	/// </summary>
	private TextFormatter Decompiled(string name)
	{
		MethodInfo method = typeof(CSharpFixtures.Square).GetMethod(name);
		MethodBodyTranslator translator = new MethodBodyTranslator(method, new ModuleReader(method.Module, null).GetMethodBody(method));
		// The restructurer receives the translator's flat statements and labels and gives back the
		// nested statements that the language writes.
		ControlFlowRestructurer restructurer = new ControlFlowRestructurer(method, translator.Statements, translator.Labels);
		TextFormatter text = LanguageSite.Text();
		this.language.MethodDeclaration(text, method, restructurer.GetStatements());
		return text;
	}
}
