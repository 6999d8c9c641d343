/*
 * Renders fixture types and members with VisualBasicLanguage and compares the output to expected
 * Visual Basic text. Declarations go through MemberInformation.GetText or straight to a Text or
 * Html formatter. Method bodies are read from the module, translated into statements and labels,
 * and restructured into loops and branches before the language writes them out.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using Reflector.Disassembler;
using Reflector.Library;
using Reflector.Reflection;
using Xunit;

namespace VisualBasicFixtures
{
	public interface IShape { }

	public class Shape
	{
		public virtual void Draw() { }
	}

	public class Circle : Shape, IShape
	{
		public const int Sides = 0;

		public int Radius { get { return 1; } }

		/// <summary>
		/// A ref and a plain parameter, to check ByRef versus ByVal.
		/// </summary>
		public int Measure(ref int count, string name)
		{
			return count;
		}

		/// <summary>
		/// Covers static (Shared), a two-dimensional array, an out parameter and a generic return
		/// type that holds an array.
		/// </summary>
		public static List<string[]> Convert(int[,] grid, out double total)
		{
			total = 0;
			return null;
		}

		public override string ToString()
		{
			return string.Empty;
		}

		/// <summary>
		/// Gives the restructurer one loop and one if/else. For Grow(3, 10), value goes 3, 6, 12,
		/// and since 12 is not above 100 it returns -12.
		/// </summary>
		public static int Grow(int value, int limit)
		{
			while (value < limit)
			{
				value = value * 2;
			}
			if (value > 100)
			{
				value = limit / 2;
			}
			else
			{
				value = -value;
			}
			return value;
		}
	}

	public enum Color { Red = 1 }
}

public class VisualBasicLanguageTests
{
	/// <summary>
	/// Every test shares this one language instance, passed through LanguageSite.Site.
	/// </summary>
	private readonly VisualBasicLanguage language = LanguageSite.Site(new VisualBasicLanguage());

	[Fact]
	public void ClassDeclarationInheritsAndImplements()
	{
		TextFormatter formatter = LanguageSite.Text();
		this.language.TypeDeclaration(formatter, typeof(VisualBasicFixtures.Circle));
		// Inherits and Implements each go on their own line, indented four spaces under the class
		// line.
		Assert.Equal("Public Class Circle\n    Inherits Shape\n    Implements IShape", formatter.ToString());
	}

	[Fact]
	public void MethodDeclarationPassesByRefAndByVal()
	{
		MethodInfo method = typeof(VisualBasicFixtures.Circle).GetMethod("Measure");
		// Integer comes from int, ref becomes ByRef, and the string parameter is written ByVal.
		Assert.Equal("Public Function Measure(ByRef count As Integer, ByVal name As String) As Integer", MemberInformation.GetText(method, this.language));

		HtmlFormatter html = new HtmlFormatter();
		this.language.MethodDeclaration(html, method);
		// The Name and Assembly lines below the declaration, as C# writes them.
		Assert.EndsWith("Name:VisualBasicFixtures.Circle.Measure(Int32&, String) : Int32" + "Assembly:" + method.Module.Assembly.FullName, Regex.Replace(html.ToHtml(), "<[^>]*>", string.Empty));
	}

	[Fact]
	public void DeclarationsUseVisualBasicKeywordsAndTypeForms()
	{
		Type circle = typeof(VisualBasicFixtures.Circle);
		// out is written as ByRef with an <Out> attribute, int[,] as Integer(,), and
		// List<string[]> as List(Of String()).
		Assert.Equal("Public Shared Function Convert(ByVal grid As Integer(,), <Out> ByRef total As Double) As List(Of String())", MemberInformation.GetText(circle.GetMethod("Convert"), this.language));
		Assert.Equal("Public Overrides Function ToString() As String", MemberInformation.GetText(circle.GetMethod("ToString"), this.language));
		Assert.Equal("Public Overridable Sub Draw()", MemberInformation.GetText(typeof(VisualBasicFixtures.Shape).GetMethod("Draw"), this.language));
		Assert.Equal("Public ReadOnly Property Radius As Integer", MemberInformation.GetText(circle.GetProperty("Radius"), this.language));
		Assert.Equal("Public Const Sides As Integer = 0", MemberInformation.GetText(circle.GetField("Sides"), this.language));
		// An enum member is shown only as its name and value.
		Assert.Equal("Red = 1", MemberInformation.GetText(typeof(VisualBasicFixtures.Color).GetField("Red"), this.language));
	}

	[Fact]
	public void DecompiledBodyIsWrittenInVisualBasic()
	{
		// Joined as the decompiler command joins them.
		MethodInfo method = typeof(VisualBasicFixtures.Circle).GetMethod("Grow");
		// Reads Grow's IL body from its module and turns it into flat statements and labels.
		MethodBodyTranslator translator = new MethodBodyTranslator(method, new ModuleReader(method.Module, null).GetMethodBody(method));
		// Rebuilds the loop and if/else from those statements and labels.
		ControlFlowRestructurer decompiler = new ControlFlowRestructurer(method, translator.Statements, translator.Labels);
		TextFormatter formatter = LanguageSite.Text();
		this.language.MethodDeclaration(formatter, method, decompiler.GetStatements());
		// limit / 2 on integers is expected as Visual Basic's integer division operator, written
		// "\\" in a C# string. Each binary expression appears in parentheses.
		string[] expected =
		{
			"Public Shared Function Grow(ByVal value As Integer, ByVal limit As Integer) As Integer",
			"Do While (value < limit)",
			"value = (value * 2)",
			"Loop",
			"If (value > 100) Then",
			"value = (limit \\ 2)",
			"Else",
			"value = -value",
			"End If",
			"Return value",
			"End Function",
		};
		Assert.Equal(expected, LanguageSite.Lines(formatter));
	}
}
