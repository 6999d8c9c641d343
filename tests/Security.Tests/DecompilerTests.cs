using System.Collections.Generic;
using System.Reflection;
using Reflector.CodeModel;
using Xunit;

public class DecompilerTests
{
	/// <summary>
	/// Statement kinds in order, each followed by its nested lists in braces.
	/// </summary>
	private static string Shape(StatementCollection statements)
	{
		List<string> parts = new List<string>();
		foreach (Statement statement in statements)
		{
			parts.Add(statement.GetType().Name.Replace("Statement", string.Empty));
			List<StatementCollection> children = new List<StatementCollection>();
			if (statement is ConditionStatement condition)
			{
				children.Add(condition.TrueStatements);
				children.Add(condition.FalseStatements);
			}
			if (statement is IterationStatement iteration)
			{
				children.Add(iteration.Statements);
			}
			if (statement is SwitchStatement switchStatement)
			{
				foreach (SwitchCase switchCase in switchStatement.Cases)
				{
					children.Add(switchCase.Statements);
				}
			}
			if (statement is TryCatchFinallyStatement tryStatement)
			{
				children.Add(tryStatement.TryStatements);
				foreach (CatchClause clause in tryStatement.CatchClauses)
				{
					children.Add(clause.Statements);
				}
				children.Add(tryStatement.FinallyStatements);
			}
			foreach (StatementCollection child in children)
			{
				parts.Add("{" + Shape(child) + "}");
			}
		}
		return string.Join(" ", parts);
	}

	private static StatementCollection Decompile(string name)
	{
		// Joined as the decompiler command joins them.
		MethodBase method = typeof(MethodFixtures.Methods).GetMethod(name);
		MethodBodyTranslator translator = new MethodBodyTranslator(method, ModuleReaderTests.Read(name));
		return new ControlFlowRestructurer(method, translator.Statements, translator.FlowGraph).GetStatements();
	}

	[Theory]
	[InlineData("Branch", "Condition {Assign} {Assign} MethodReturn")]
	[InlineData("Sum", "VariableDeclaration VariableDeclaration Assign Iteration {Assign} MethodReturn")]
	[InlineData("Switch", "Switch {Assign MethodReturn} {Assign MethodReturn} {Assign MethodReturn} MethodReturn")]
	[InlineData("Guarded", "VariableDeclaration VariableDeclaration TryCatchFinally {Assign} {Assign Assign} {Assign} MethodReturn")]
	[InlineData("Divide", "VariableDeclaration Assign TryCatchFinally {Assign} {Expression Assign} {Expression} MethodReturn")]
	public void BodiesComeOutStructured(string name, string shape)
	{
		Assert.Equal(shape, Shape(Decompile(name)));
	}

	[Fact]
	public void CountingLoopsBecomeForLoops()
	{
		IterationStatement loop = (IterationStatement) Decompile("Sum")[3];
		Assert.IsType<AssignStatement>(loop.InitStatement);
		Assert.IsType<AssignStatement>(loop.IncrementStatement);
		Assert.IsType<BinaryOperatorExpression>(loop.TestExpression);
	}

	[Fact]
	public void ExpressionTypesOfNullConstructorCallsAndMixedSums()
	{
		MethodBase method = typeof(MethodFixtures.Methods).GetMethod("Parse");
		MethodInvokeExpression constructorCall = new MethodInvokeExpression();
		constructorCall.Method = new MethodReferenceExpression(typeof(object).GetConstructor(System.Type.EmptyTypes));
		BinaryOperatorExpression sum = new BinaryOperatorExpression(new ArgumentReferenceExpression("a"), BinaryOperatorType.Add, new PrimitiveExpression(1L));
		Assert.Equal(typeof(object), new PrimitiveExpression(null).GetExpressionType(method));
		Assert.Equal(typeof(void), constructorCall.GetExpressionType(method));
		Assert.Equal(typeof(long), sum.GetExpressionType(method));
	}
}
