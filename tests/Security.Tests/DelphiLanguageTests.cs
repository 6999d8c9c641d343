using System;
using System.Reflection;
using System.Text.RegularExpressions;
using Reflector.CodeModel;
using Reflector.Disassembler;
using Reflector.Library;
using Reflector.Reflection;
using Xunit;

namespace DelphiFixtures
{
	public interface IThing
	{
	}

	public class Base
	{
	}

	/// <summary>
	/// Sealed, with one base class and one interface, which all appear in the declaration header.
	/// </summary>
	public sealed class Derived : Base, IThing
	{
		/// <summary>
		/// Has a ref parameter, written as var, and an out parameter, written as out.
		/// </summary>
		public int Method(int count, ref string text, out bool done)
		{
			done = true;
			return count;
		}

		/// <summary>
		/// A while loop, an integer division and an if/else on null, which come out as div, nil and
		/// a negation in Delphi.
		/// </summary>
		public static int Count(int limit, string text)
		{
			int total = 0;
			while (total < limit)
			{
				total = total + limit / 2 + 1;
			}
			if (text == null)
			{
				total = -total;
			}
			else
			{
				total = total + text.Length;
			}
			return total;
		}
	}
}

public class DelphiLanguageTests
{
	/// <summary>
	/// Sited through LanguageSite, as in the C# tests.
	/// </summary>
	private readonly DelphiLanguage language = LanguageSite.Site(new DelphiLanguage());

	[Fact]
	public void TypeDeclarationNamesBaseAndInterfaces()
	{
		TextFormatter formatter = LanguageSite.Text();
		this.language.TypeDeclaration(formatter, typeof(DelphiFixtures.Derived));
		Assert.Equal("Derived = class sealed(Base, IThing)", formatter.ToString());
	}

	[Fact]
	public void MethodDeclarationMarksByRefParameters()
	{
		MethodInfo method = typeof(DelphiFixtures.Derived).GetMethod("Method");
		Assert.Equal("public function Method(count: Integer; var text: string; out done: Boolean): Integer;", MethodInformation.GetText(method, this.language));

		HtmlFormatter html = new HtmlFormatter();
		// Tags are stripped from the HTML before the compare, which leaves only the text of the
		// trailing lines.
		this.language.MethodDeclaration(html, method);
		// The Name and Assembly lines below the declaration, as C# writes them.
		Assert.EndsWith("Name:DelphiFixtures.Derived.Method(Int32, String&, Boolean&) : Int32" + "Assembly:" + method.Module.Assembly.FullName, Regex.Replace(html.ToHtml(), "<[^>]*>", string.Empty));
	}

	[Fact]
	public void DecompiledBodyIsWrittenInDelphi()
	{
		MethodInfo method = typeof(DelphiFixtures.Derived).GetMethod("Count");
		MethodBodyTranslator translator = new MethodBodyTranslator(method, new ModuleReader(method.Module, null).GetMethodBody(method));
		ControlFlowRestructurer restructurer = new ControlFlowRestructurer(method, translator.Statements, translator.Labels);
		TextFormatter formatter = LanguageSite.Text();
		// A static method is written as a qualified class function, and its return as an
		// assignment to Result followed by Exit.
		this.language.MethodDeclaration(formatter, method, restructurer.GetStatements());
		Assert.Equal(new string[] {
			"class function Derived.Count(limit: Integer; text: string): Integer;",
			"var num1: Integer;",
			"begin",
			"num1 := 0;",
			"while (num1 < limit) do begin",
			"num1 := ((num1 + (limit div 2)) + 1);",
			"end;",
			"if (text = nil) then begin",
			"num1 := -num1;",
			"end else begin",
			"num1 := (num1 + text.Length);",
			"end;",
			"Result := num1;",
			"Exit;",
			"end;" }, LanguageSite.Lines(formatter));
	}

	[Fact]
	public void BodyDeclaresLocalsAndLabelsAndNestsExceptInFinally()
	{
		// Hand-built body: a string local, and a try whose goto leaves for a label after it. The
		// try has a catch that rethrows and a finally.
		VariableDeclarationStatement local = new VariableDeclarationStatement();
		local.Name = "V_0";
		local.Type = new TypeReference(typeof(string));
		// The labelled assignment stores a string with an apostrophe and a CR LF pair.
		LabeledStatement label = new LabeledStatement("L_0010", new AssignStatement(new VariableReferenceExpression(local), new PrimitiveExpression("it's\r\n")));
		CatchClause clause = new CatchClause();
		clause.LocalName = "V_1";
		clause.CatchExceptionType = new TypeReference(typeof(Exception));
		clause.Statements.Add(new ThrowExceptionStatement());
		TryCatchFinallyStatement tryStatement = new TryCatchFinallyStatement();
		tryStatement.TryStatements.Add(new GotoStatement(label));
		tryStatement.CatchClauses.Add(clause);
		tryStatement.FinallyStatements.Add(new ExpressionStatement(new PrimitiveExpression(null)));
		StatementCollection statements = new StatementCollection();
		statements.Add(local);
		statements.Add(tryStatement);
		statements.Add(label);

		TextFormatter formatter = LanguageSite.Text();
		// Expected output: try..except nested inside try..finally. The goto label is declared in
		// the header, the apostrophe doubled, CR LF written as #13#10, and the bare rethrow as
		// raise.
		this.language.MethodDeclaration(formatter, typeof(DelphiFixtures.Derived).GetMethod("Method"), statements);
		Assert.Equal(new string[] {
			"function Derived.Method(count: Integer; var text: string; out done: Boolean): Integer;",
			"var V_0: string;",
			"label L_0010;",
			"begin",
			"try",
			"try",
			"goto L_0010;",
			"except",
			"on V_1: Exception do begin",
			"raise;",
			"end;",
			"end;",
			"finally",
			"nil;",
			"end;",
			"L_0010:",
			"V_0 := 'it''s'#13#10;",
			"end;" }, LanguageSite.Lines(formatter));
	}
}
