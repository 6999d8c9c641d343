using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Reflector;
using Reflector.Disassembler;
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

		public int Measure(ref int count, string name)
		{
			return count;
		}

		public static List<string[]> Convert(int[,] grid, out double total)
		{
			total = 0;
			return null;
		}

		public override string ToString()
		{
			return string.Empty;
		}

		public static int Grow(int value, int limit)
		{
			while (value < limit)
			{
				value = value * 2;
			}
			if (value > 100)
			{
				value = limit;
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
	/// Sites the language the way the language manager's container does, with the settings
	/// (attributes off) and a visibility that shows everything.
	/// </summary>
	private class Services : Container, ISettings, IVisibility
	{
		protected override object GetService(Type service)
		{
			return service.IsInstanceOfType(this) ? this : base.GetService(service);
		}

		public bool Sort { get { return false; } }
		public bool ShowInheritedMembers { get { return false; } }
		public bool CustomAttributes { get { return false; } }
		public bool FlattenNamespaces { get { return false; } }
		public bool Type(Type type) { return true; }
		public bool Method(MethodBase method) { return true; }
		public bool Event(EventInfo eventInfo) { return true; }
		public bool Property(PropertyInfo property) { return true; }
		public bool Field(FieldInfo field) { return true; }
	}

	private static VisualBasicLanguage Language()
	{
		VisualBasicLanguage language = new VisualBasicLanguage();
		new Services().Add(language);
		return language;
	}

	[Fact]
	public void ClassDeclarationInheritsAndImplements()
	{
		TextFormatter formatter = new TextFormatter();
		formatter.AllowProperties = false;
		Language().TypeDeclaration(formatter, typeof(VisualBasicFixtures.Circle));
		Assert.Equal("Public Class Circle\n    Inherits Shape\n    Implements IShape", formatter.ToString());
	}

	[Fact]
	public void MethodDeclarationPassesByRefAndByVal()
	{
		MethodInfo method = typeof(VisualBasicFixtures.Circle).GetMethod("Measure");
		Assert.Equal("Public Function Measure(ByRef count As Integer, ByVal name As String) As Integer", MemberInformation.GetText(method, Language()));
	}

	[Fact]
	public void DeclarationsUseVisualBasicKeywordsAndTypeForms()
	{
		VisualBasicLanguage language = Language();
		Type circle = typeof(VisualBasicFixtures.Circle);
		Assert.Equal("Public Shared Function Convert(ByVal grid As Integer(,), <Out> ByRef total As Double) As List(Of String())", MemberInformation.GetText(circle.GetMethod("Convert"), language));
		Assert.Equal("Public Overrides Function ToString() As String", MemberInformation.GetText(circle.GetMethod("ToString"), language));
		Assert.Equal("Public Overridable Sub Draw()", MemberInformation.GetText(typeof(VisualBasicFixtures.Shape).GetMethod("Draw"), language));
		Assert.Equal("Public ReadOnly Property Radius As Integer", MemberInformation.GetText(circle.GetProperty("Radius"), language));
		Assert.Equal("Public Const Sides As Integer = 0", MemberInformation.GetText(circle.GetField("Sides"), language));
		Assert.Equal("Red = 1", MemberInformation.GetText(typeof(VisualBasicFixtures.Color).GetField("Red"), language));
	}

	[Fact]
	public void DecompiledBodyIsWrittenInVisualBasic()
	{
		// Joined as the decompiler command joins them.
		MethodInfo method = typeof(VisualBasicFixtures.Circle).GetMethod("Grow");
		MethodBodyTranslator translator = new MethodBodyTranslator(method, new ModuleReader(method.Module, null).GetMethodBody(method));
		ControlFlowRestructurer decompiler = new ControlFlowRestructurer(method, translator.Statements, translator.FlowGraph);
		TextFormatter formatter = new TextFormatter();
		Language().MethodDeclaration(formatter, method, decompiler.GetStatements());
		string[] expected =
		{
			"Public Shared Function Grow(ByVal value As Integer, ByVal limit As Integer) As Integer",
			"Do While (value < limit)",
			"value = (value * 2)",
			"Loop",
			"If (value > 100) Then",
			"value = limit",
			"Else",
			"value = -value",
			"End If",
			"Return value",
			"End Function",
		};
		Assert.Equal(expected, formatter.ToString().Split('\n').Select(line => line.Trim()));
	}
}
