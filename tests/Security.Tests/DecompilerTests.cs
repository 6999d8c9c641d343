using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using Reflector.CodeModel;
using Reflector.Disassembler;
using Xunit;
using ExceptionHandler = Reflector.Disassembler.ExceptionHandler;
using MethodBody = Reflector.Disassembler.MethodBody;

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
			// The class name without "Statement", so AssignStatement becomes "Assign".
			parts.Add(statement.GetType().Name.Replace("Statement", string.Empty));
			List<StatementCollection> children = new List<StatementCollection>();
			// Children are added in reading order: a condition's true list, then its false list. A
			// try gives its try list, each catch and then finally. So "Condition {Assign}
			// {Assign}" is an if with one assignment on each side.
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
		// An empty collection gives an empty string, so an empty branch shows as "{}".
		return string.Join(" ", parts);
	}

	private static StatementCollection Decompile(string name, MethodBody body = null)
	{
		// Joined as the decompiler command joins them.
		MethodBase method = typeof(MethodFixtures.Methods).GetMethod(name);
		// A test can pass its own body to replace the IL read from the compiled method.
		MethodBodyTranslator translator = new MethodBodyTranslator(method, body ?? ModuleReaderTests.Read(name));
		return new ControlFlowRestructurer(method, translator.Statements, translator.Labels).GetStatements();
	}

	[Theory]
	[InlineData("Branch", "Condition {Assign} {Assign} MethodReturn")]
	[InlineData("Sum", "VariableDeclaration VariableDeclaration Assign Iteration {Assign} MethodReturn")]
	[InlineData("Switch", "Switch {Assign MethodReturn} {Assign MethodReturn} {Assign Assign MethodReturn} MethodReturn")]
	[InlineData("Guarded", "VariableDeclaration VariableDeclaration TryCatchFinally {Assign} {Assign Assign} {Assign} MethodReturn")]
	[InlineData("Divide", "VariableDeclaration Assign TryCatchFinally {Assign} {Expression Assign} {Expression} MethodReturn")]
	[InlineData("Settle", "VariableDeclaration TryCatchFinally {Assign} {Iteration {Assign}}")]
	public void BodiesComeOutStructured(string name, string shape)
	{
		Assert.Equal(shape, Shape(Decompile(name)));
	}

	[Fact]
	public void CountingLoopsBecomeForLoops()
	{
		// Index 3 follows the two declarations and the assignment listed in Sum's shape.
		IterationStatement loop = (IterationStatement) Decompile("Sum")[3];
		Assert.IsType<AssignStatement>(loop.InitStatement);
		Assert.IsType<AssignStatement>(loop.IncrementStatement);
		Assert.IsType<BinaryOperatorExpression>(loop.TestExpression);
	}

	[Fact]
	public void ConversionOperatorsCastToTheirReturnType()
	{
		// Truncate's first statement returns a cast whose target type is int.
		CastExpression cast = Assert.IsType<CastExpression>(((MethodReturnStatement) Decompile("Truncate")[0]).Expression);
		Assert.Equal(typeof(int), cast.TargetType.Type);
	}

	[Fact]
	public void AJumpToTheNextLabelKeepsTheLabelAroundIt()
	{
		// Branch's signature with the IL of "if (value != 0) goto A; goto B; A: return 1; B: goto C;
		// C: return 0;", where the compiler left the jump to the next instruction.
		object[,] code = {
			{ 0x00, OpCodes.Ldarg_1, null }, { 0x01, OpCodes.Brtrue, 0x0B }, { 0x06, OpCodes.Br, 0x0D }, { 0x0B, OpCodes.Ldc_I4_1, null },
			{ 0x0C, OpCodes.Ret, null }, { 0x0D, OpCodes.Br, 0x12 }, { 0x12, OpCodes.Ldc_I4_0, null }, { 0x13, OpCodes.Ret, null } };
		// Each row holds an offset, an opcode and an operand, and each branch operand is the
		// offset of its target.
		Instruction[] instructions = Enumerable.Range(0, code.GetLength(0)).Select(line => new Instruction(null, null, (int) code[line, 0], (OpCode) code[line, 1], code[line, 2], null)).ToArray();
		// The if must keep its return and the else list must stay empty, with the last return
		// after it.
		Assert.Equal("Condition {MethodReturn} {} MethodReturn", Shape(Decompile("Branch", new MethodBody(instructions, new ExceptionHandler[0], new Type[0], 0x14))));
	}

	[Fact]
	public void ExpressionTypesOfNullConstructorCallsAndMixedSums()
	{
		// Parse only supplies the method the expressions are typed against.
		MethodBase method = typeof(MethodFixtures.Methods).GetMethod("Parse");
		MethodInvokeExpression constructorCall = new MethodInvokeExpression();
		constructorCall.Method = new MethodReferenceExpression(typeof(object).GetConstructor(System.Type.EmptyTypes));
		BinaryOperatorExpression sum = new BinaryOperatorExpression(new ArgumentReferenceExpression("a"), BinaryOperatorType.Add, new PrimitiveExpression(1L));
		// A null literal types as object and a constructor call as void. Adding a long literal to
		// argument a gives long.
		Assert.Equal(typeof(object), new PrimitiveExpression(null).GetExpressionType(method));
		Assert.Equal(typeof(void), constructorCall.GetExpressionType(method));
		Assert.Equal(typeof(long), sum.GetExpressionType(method));
	}
}
