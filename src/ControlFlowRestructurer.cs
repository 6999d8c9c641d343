/*
 * Rebuilds nested if/else statements, loops and switch case bodies from a flat list of statements
 * with gotos and labels. It repeatedly matches small goto/label patterns and moves the statements
 * between them into the body of the statement that now owns them. Restructure runs a fixed
 * sequence of passes and repeats until the top-level count stops changing, then tidies boolean
 * expressions. Every pass edits the collection in place and reports each dropped goto to the
 * shared BranchTargetMap, because later passes test label goto counts and HandleJumps deletes
 * labels whose count falls to zero. Each newly built body is restructured recursively, and Negate
 * and SimplifyCondition supply the boolean rewrites the passes rely on.
 */
using Reflector;
using Reflector.CodeModel;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;

/// <summary>
/// Rebuilds structured statements from a flat statement list by repeatedly rewriting goto/label
/// patterns. The statement collection passed in is modified in place, and _labels must track every
/// goto that remains so that label usage counts stay correct.
/// </summary>
internal class ControlFlowRestructurer
{
	/// <summary>
	/// Used to resolve expression types through GetExpressionType and to read the method's return
	/// type; a constructor is a MethodBase but not a MethodInfo.
	/// </summary>
	private MethodBase _methodBase;
	/// <summary>
	/// Shared with the caller; every removal of a goto must go through RemoveGoto, or GetGotos
	/// counts become stale and labels are kept or folded wrongly.
	/// </summary>
	private BranchTargetMap _labels;
	/// <summary>
	/// Assigned only after restructuring finishes, and it is the same instance the caller passed
	/// in, now rewritten.
	/// </summary>
	private StatementCollection _statements;

	public ControlFlowRestructurer(MethodBase methodBase, StatementCollection statements, BranchTargetMap labels)
	{
		_methodBase = methodBase;
		_labels = labels;
		// Order matters here. A trailing void return is removed only after structuring, because
		// the passes in Restructure still use a return statement to mark where a switch case body
		// ends.
		this.Restructure(statements);
		this.RemoveTrailingReturn(statements);
		_statements = statements;
	}

	public StatementCollection GetStatements()
	{
		return _statements;
	}

	/// <summary>
	/// Resolves a type by its full name with Type.GetType; every caller compares the result against
	/// the Boolean type.
	/// </summary>
	private Type stringToType(String typeName)
	{
		return Type.GetType(typeName);
	}

	private void Restructure(StatementCollection statements)
	{
		int count = 0;
		// A round ends only when two full sweeps leave the top-level count unchanged, so a rewrite
		// that only changes nested bodies or expressions does not by itself trigger another round.
		do
		{
			count = statements.Count;
			// Running every pass twice per round lets a pattern exposed by a later pass be matched
			// by an earlier one before the counts are compared.
			for (int i = 0; i < 2; i++)
			{
				this.HandleSwitches(statements);
				this.HandleLocals(statements);
				this.HandlePushPop(statements);
				this.MergeConditions(statements);
				this.HandleInvertedConditions(statements);
				this.HandleElseBranches(statements);
				this.HandleLoops(statements);
				this.HandleTryCatchs(statements);
				this.HandleJumps(statements);
			}
		} while (count != statements.Count);

		// Simplification runs once, after structuring, and only on this collection's own
		// statements; nested bodies get the same treatment through their recursive Restructure
		// calls. GetStatement lets a labeled statement be simplified too.
		for (int index = 0; index < statements.Count; index++)
		{
			ConditionStatement condition = this.GetStatement(statements, index) as ConditionStatement;
			if (condition != null)
				condition.Condition = this.SimplifyCondition(condition.Condition);

			IterationStatement iteration = this.GetStatement(statements, index) as IterationStatement;
			if (iteration != null)
				iteration.TestExpression = this.SimplifyCondition(iteration.TestExpression);

			MethodReturnStatement ret = this.GetStatement(statements, index) as MethodReturnStatement;
			if (ret != null)
			{
				// A constructor fails the MethodInfo cast, so only methods declared to return bool
				// have their return expression simplified, for example "return 1;" becomes "return
				// true;".
				MethodInfo method = _methodBase as MethodInfo;
				if (method != null && method.ReturnType == stringToType("System.Boolean"))
					ret.Expression = this.SimplifyCondition(ret.Expression);
			}
		}
	}

	/// <summary>
	/// Only a single value-less return at the very end of the top-level list is dropped; a return
	/// carrying an expression, or one inside a nested body, stays.
	/// </summary>
	private void RemoveTrailingReturn(StatementCollection statements)
	{
		if (statements.Count > 0)
		{
			MethodReturnStatement returnStatement = statements[statements.Count - 1] as MethodReturnStatement;
			if (returnStatement != null && returnStatement.Expression == null)
				statements.RemoveAt(statements.Count - 1);
		}
	}

	/// <summary>
	/// Merges conditions that jump to the same place or nest directly. Every goto that gets dropped
	/// is also removed from _labels, so the target label's goto count stays accurate.
	/// </summary>
	internal void MergeConditions(StatementCollection statements)
	{
		// "if (a) goto L; if (b) goto L;" becomes "if (a || b) goto L;". The index is not stepped
		// back, so a run of three such statements needs another pass; the repeat loop in Restructure
		// provides it.
		for (int index = 0; index < statements.Count - 1; index++)
		{
			ConditionStatement statement1 = statements[index] as ConditionStatement;
			ConditionStatement statement2 = statements[index + 1] as ConditionStatement;
			if (statement1 != null && statement1.TrueStatements.Count == 1 && statement1.FalseStatements.Count == 0 &&
				statement2 != null && statement2.TrueStatements.Count == 1 && statement2.FalseStatements.Count == 0)
			{
				GotoStatement goto1 = statement1.TrueStatements[0] as GotoStatement;
				GotoStatement goto2 = statement2.TrueStatements[0] as GotoStatement;

				if (goto1 != null && goto2 != null && goto1.Label == goto2.Label)
				{
					_labels.RemoveGoto(goto2);
					statement1.Condition = new BinaryOperatorExpression(statement1.Condition, BinaryOperatorType.BooleanOr, statement2.Condition);
					statements.RemoveAt(index + 1);
				}
			}
		}

		// "if (a) { if (b) { S } }" becomes "if (a && b) { S }". The outer if must hold exactly
		// the inner one and neither may have an else branch; the merged body is restructured again
		// because it is new.
		for (int index = 0; index < statements.Count; index++)
		{
			ConditionStatement statement = this.GetStatement(statements, index) as ConditionStatement;
			if (statement != null && statement.TrueStatements.Count == 1 && statement.FalseStatements.Count == 0)
			{
				ConditionStatement nestedStatement = statement.TrueStatements[0] as ConditionStatement;
				if (nestedStatement != null && nestedStatement.FalseStatements.Count == 0)
				{
					statement.Condition = new BinaryOperatorExpression(statement.Condition, BinaryOperatorType.BooleanAnd, nestedStatement.Condition);
					statement.TrueStatements.Clear();
					statement.TrueStatements.AddRange(nestedStatement.TrueStatements);
					this.Restructure(statement.TrueStatements);
				}
			}
		}

		// "if (a) goto L; if (b) { S } L:" becomes "if (!a && b) { S } L:". The bound keeps index
		// + 2 in range. If Negate cannot invert a, nothing changes; the label stays and is removed
		// later by HandleJumps once its goto count reaches zero.
		for (int index = 0; index < statements.Count - 2; index++)
		{
			ConditionStatement statement1 = this.GetStatement(statements, index) as ConditionStatement;
			ConditionStatement statement2 = statements[index + 1] as ConditionStatement;
			LabeledStatement labeledStatement = statements[index + 2] as LabeledStatement;
			if (labeledStatement != null && statement1 != null && statement1.TrueStatements.Count == 1 && statement1.FalseStatements.Count == 0 && 
				statement2 != null && statement2.FalseStatements.Count == 0)
			{
				GotoStatement gotoStatement = statement1.TrueStatements[0] as GotoStatement;
				if (gotoStatement != null && gotoStatement.Label == labeledStatement)
				{
					Expression condition = this.Negate(statement1.Condition);
					if (condition != null)
					{
						_labels.RemoveGoto(gotoStatement);
						statement1.TrueStatements.Clear();
						statement1.Condition = new BinaryOperatorExpression(condition, BinaryOperatorType.BooleanAnd, statement2.Condition);
						statement1.TrueStatements.AddRange(statement2.TrueStatements);
						statements.RemoveAt(index + 1);
					}
				}
			}
		}
	}

	private void HandleInvertedConditions(StatementCollection statements)
	{
		// "if (c) goto L; A; B; L:" becomes "if (!c) { A; B; } L:". The scan stops at the first
		// label after the if, so the goto must target that label and not a later one.
		for (int index = 0; index < statements.Count; index++)
		{
			ConditionStatement statement1 = this.GetStatement(statements, index) as ConditionStatement;
			if (statement1 != null && statement1.FalseStatements.Count == 0 && statement1.TrueStatements.Count == 1)
			{
				GotoStatement statement = statement1.TrueStatements[0] as GotoStatement;
				if (statement != null)
				{
					for (int nestedIndex = index + 1; nestedIndex < statements.Count; nestedIndex++)
					{
						LabeledStatement nestedLabeledStatement = statements[nestedIndex] as LabeledStatement;
						if (nestedLabeledStatement != null)
						{
							if (nestedLabeledStatement != statement.Label)
								break;

							// A null result means the condition could not be inverted (for example
							// a non-Boolean expression), so the pattern is left for a later pass.
							Expression nestedCondition = this.Negate(statement1.Condition);
							if (nestedCondition == null)
								break;

							statement1.Condition = nestedCondition;
							_labels.RemoveGoto(statement);
							statement1.TrueStatements.Remove(statement);

							// Statements are taken from the back and inserted at the front to keep
							// their order. Trace: if at 0, A at 1, B at 2, L at 3; trueIndex 2
							// moves B, then 1 moves A, giving a body of A, B.
							for (int trueIndex = nestedIndex - 1; trueIndex > index; trueIndex--)
							{
								statement1.TrueStatements.Insert(0, statements[trueIndex]);
								statements.RemoveAt(trueIndex);
							}
							this.Restructure(statement1.TrueStatements);
							break;
						}
					}
				}
			}
		}

		// "if (a) { if (b) goto L; S } L:" becomes "if (a && !b) { S } L:"; the inner goto-if must
		// be the first statement of the outer body.
		for (int index = 0; index < statements.Count - 1; index++)
		{
			ConditionStatement statement1 = this.GetStatement(statements, index) as ConditionStatement;
			LabeledStatement labeledStatement = statements[index + 1] as LabeledStatement;
			if (statement1 != null && statement1.FalseStatements.Count == 0 && statement1.TrueStatements.Count > 0 && labeledStatement != null)
			{
				ConditionStatement statement2 = statement1.TrueStatements[0] as ConditionStatement;
				if (statement2 != null && statement2.FalseStatements.Count == 0 && statement2.TrueStatements.Count == 1)
				{
					GotoStatement statement = statement2.TrueStatements[0] as GotoStatement;
					if (statement != null && labeledStatement == statement.Label)
					{
						Expression condition = this.Negate(statement2.Condition);
						if (condition != null)
						{
							_labels.RemoveGoto(statement);
							statement1.Condition = new BinaryOperatorExpression(statement1.Condition, BinaryOperatorType.BooleanAnd, condition);
							statement1.TrueStatements.RemoveAt(0);
						}
					}
				}
			}
		}

		// "if (a) { P; if (b) goto L; X; Y; } L:" turns the inner if into "if (!b) { X; Y; }". The
		// scan runs backward and stops at the first nested label, because code after a label can
		// be reached from elsewhere.
		for (int index = 0; index < statements.Count - 1; index++)
		{
			ConditionStatement statement1 = this.GetStatement(statements, index) as ConditionStatement;
			LabeledStatement labeledStatement = statements[index + 1] as LabeledStatement;
			if (statement1 != null && statement1.FalseStatements.Count == 0 && labeledStatement != null)
			{
				// Starting at Count - 2 means a candidate always has at least one statement after
				// it to move into its new body.
				for (int nestedIndex = statement1.TrueStatements.Count - 2; nestedIndex >= 0; nestedIndex--)
				{
					LabeledStatement nestedLabeledStatement = statement1.TrueStatements[nestedIndex] as LabeledStatement;
					if (nestedLabeledStatement != null)
						break;

					ConditionStatement statement2 = statement1.TrueStatements[nestedIndex] as ConditionStatement;
					if (statement2 != null && statement2.TrueStatements.Count == 1 && statement2.FalseStatements.Count == 0)
					{
						GotoStatement statement = statement2.TrueStatements[0] as GotoStatement;
						if (statement != null && labeledStatement == statement.Label)
						{
							Expression condition = this.Negate(statement2.Condition);
							if (condition != null)
							{
								statement2.Condition = condition;
								statement2.TrueStatements.Clear();
								_labels.RemoveGoto(statement);

								// Moves everything after the inner if into its body, back to front
								// so that the order is kept.
								for (int trueIndex = statement1.TrueStatements.Count - 1; trueIndex > nestedIndex; trueIndex--)
								{
									statement2.TrueStatements.Insert(0, statement1.TrueStatements[trueIndex]);
									statement1.TrueStatements.RemoveAt(trueIndex);
								}
							}
						}
					}
				}
			}
		}
	}

	private void HandleElseBranches(StatementCollection statements)
	{
		// "if (c) { A; goto L; } B; L:" becomes "if (c) { A } else { B } L:". More than one true
		// statement is required; an if whose body is only a goto is the pattern
		// HandleInvertedConditions handles.
		for (int index = 0; index < statements.Count; index++)
		{
			ConditionStatement statement1 = this.GetStatement(statements, index) as ConditionStatement;
			if (statement1 != null && statement1.FalseStatements.Count == 0 && statement1.TrueStatements.Count > 1)
			{
				int statementIndex = statement1.TrueStatements.Count - 1;
				GotoStatement statement = statement1.TrueStatements[statementIndex] as GotoStatement;
				if (statement != null)
				{
					for (int nestedIndex = index + 1; nestedIndex < statements.Count; nestedIndex++)
					{
						LabeledStatement nestedLabeledStatement = statements[nestedIndex] as LabeledStatement;
						if (nestedLabeledStatement != null)
						{
							if (nestedLabeledStatement != statement.Label)
								break;

							_labels.RemoveGoto(statement);
							statement1.TrueStatements.Remove(statement);

							// The statements between the if and the label are exactly those
							// skipped when the true branch ran, which is why they form the else
							// branch.
							for (int falseIndex = nestedIndex - 1; falseIndex > index; falseIndex--)
							{
								statement1.FalseStatements.Insert(0, statements[falseIndex]);
								statements.RemoveAt(falseIndex);
							}
							this.Restructure(statement1.TrueStatements);
							this.Restructure(statement1.FalseStatements);
							break;
						}
					}
				}
			}
		}

		// "if (a) { if (b) { X; goto L; } Y; } L:" becomes "if (a) { if (b) { X } else { Y } }".
		// Every statement after the inner if in the outer body moves into the inner else branch.
		for (int index = 0; index < statements.Count - 1; index++)
		{
			ConditionStatement statement1 = this.GetStatement(statements, index) as ConditionStatement;
			LabeledStatement labeledStatement = statements[index + 1] as LabeledStatement;
			if (statement1 != null && labeledStatement != null && statement1.TrueStatements.Count > 0)
			{
				ConditionStatement statement2 = statement1.TrueStatements[0] as ConditionStatement;
				if (statement2 != null && statement2.FalseStatements.Count == 0 && statement2.TrueStatements.Count > 0)
				{
					GotoStatement statement = statement2.TrueStatements[statement2.TrueStatements.Count - 1] as GotoStatement;
					if (statement != null && labeledStatement == statement.Label)
					{
						_labels.RemoveGoto(statement);
						statement2.TrueStatements.RemoveAt(statement2.TrueStatements.Count - 1);
						for (int trueIndex = statement1.TrueStatements.Count - 1; trueIndex > 0; trueIndex--)
						{
							statement2.FalseStatements.Insert(0, statement1.TrueStatements[trueIndex]);
							statement1.TrueStatements.RemoveAt(trueIndex);
						}
						this.Restructure(statement2.TrueStatements);
						this.Restructure(statement2.FalseStatements);
					}
				}
			}
		}
	}

	private void HandleLoops(StatementCollection statements)
	{
		// "goto L2; L1: body; L2: if (c) goto L1;" becomes a loop testing c before each pass over
		// the body. Both labels must have exactly one goto, and L2 must be the first label found
		// after L1.
		for (int index = 0; index < statements.Count; index++)
		{
			if (index + 1 < statements.Count)
			{
				GotoStatement gotoStatement = statements[index] as GotoStatement;
				LabeledStatement labeledStatement = statements[index + 1] as LabeledStatement;
				if (gotoStatement != null && labeledStatement != null && _labels.GetGotos(labeledStatement).Length == 1)
				{
					for (int nestedIndex = index + 2; nestedIndex < statements.Count; nestedIndex++)
					{
						if (nestedIndex < statements.Count)
						{
							LabeledStatement lastLabeledStatement = statements[nestedIndex] as LabeledStatement;
							if (lastLabeledStatement != null)
							{
								ConditionStatement condition = lastLabeledStatement.Statement as ConditionStatement;
								if (_labels.GetGotos(lastLabeledStatement).Length != 1 || lastLabeledStatement != gotoStatement.Label || condition == null || condition.TrueStatements.Count != 1 || condition.FalseStatements.Count != 0)
									break;

								GotoStatement nestedGotoStatement = condition.TrueStatements[0] as GotoStatement;
								if (nestedGotoStatement == null || nestedGotoStatement.Label != labeledStatement)
									break;

								_labels.RemoveGoto(gotoStatement);
								_labels.RemoveGoto(nestedGotoStatement);

								// Trace: goto L2 at 0, L1: A at 1, B at 2, L2 at 3. The L2
								// statement is removed, indexes 2 then 1 move in to give a body of
								// L1: A, B, and the loop replaces the goto at 0. L1 now has no
								// gotos, so the recursive Restructure unwraps it through
								// HandleJumps.
								IterationStatement iteration = new IterationStatement();
								iteration.TestExpression = condition.Condition;
								statements.RemoveAt(nestedIndex);

								for (int statementIndex = nestedIndex - 1; statementIndex > index; statementIndex--)
								{
									iteration.Statements.Insert(0, statements[statementIndex]);
									statements.RemoveAt(statementIndex);
								}

								statements[index] = iteration;
								this.Restructure(iteration.Statements);
							}
						}
					}
				}
			}
		}
		// "x = init; while (c) { ...; x = next; }" becomes a for-style loop with init and
		// increment. Only the assigned variable is compared, and the loop must not already have an
		// init or increment.
		for (int index = 0; index < statements.Count - 1; index++)
		{
			IterationStatement iterationStatement = statements[index + 1] as IterationStatement;
			if (iterationStatement != null && iterationStatement.InitStatement == null && iterationStatement.IncrementStatement == null && iterationStatement.Statements.Count > 0)
			{
				AssignStatement assignStatement1 = statements[index] as AssignStatement;
				AssignStatement assignStatement2 = iterationStatement.Statements[iterationStatement.Statements.Count - 1] as AssignStatement;
				if (assignStatement1 != null && assignStatement2 != null)
				{
					VariableReferenceExpression leftReference1 = assignStatement1.Left as VariableReferenceExpression;
					VariableReferenceExpression leftReference2 = assignStatement2.Left as VariableReferenceExpression;
					if (leftReference1 != null && leftReference2 != null && leftReference1.Variable == leftReference2.Variable)
					{
						iterationStatement.IncrementStatement = assignStatement2;
						iterationStatement.Statements.RemoveAt(iterationStatement.Statements.Count - 1);
						iterationStatement.InitStatement = assignStatement1;
						statements.RemoveAt(index);
					}
				}
			}
		}
	}

	private void HandleTryCatchs(StatementCollection statements)
	{
		for (int index = 0; index < statements.Count; index++)
		{
			// Try, finally and catch bodies are restructured first, so their trailing gotos are
			// final before they are checked against the following label.
			TryCatchFinallyStatement tryCatch = this.GetStatement(statements, index) as TryCatchFinallyStatement;
			if (tryCatch != null)
			{
				this.Restructure(tryCatch.TryStatements);
				this.Restructure(tryCatch.FinallyStatements);
				foreach (CatchClause clause in tryCatch.CatchClauses)
					this.Restructure(clause.Statements);

				// When a label directly follows the try statement, a goto at the end of any block
				// that targets it is removed, because leaving that block already reaches the
				// label.
				if (index + 1 < statements.Count)
				{
					LabeledStatement statement = statements[index + 1] as LabeledStatement;
					if (statement != null)
					{
						if (tryCatch.TryStatements.Count > 0)
						{
							int statementIndex = tryCatch.TryStatements.Count - 1;
							GotoStatement gotoStatement = tryCatch.TryStatements[statementIndex] as GotoStatement;
							if (gotoStatement != null && gotoStatement.Label == statement)
							{
								_labels.RemoveGoto(gotoStatement);
								tryCatch.TryStatements.RemoveAt(statementIndex);
							}
						}

						foreach (CatchClause clause in tryCatch.CatchClauses)
						{
							if (clause.Statements.Count > 0)
							{
								int statementIndex = clause.Statements.Count - 1;
								GotoStatement gotoStatement = clause.Statements[statementIndex] as GotoStatement;
								if (gotoStatement != null && gotoStatement.Label == statement)
								{
									_labels.RemoveGoto(gotoStatement);
									clause.Statements.RemoveAt(statementIndex);
								}
							}
						}

						if (tryCatch.FinallyStatements.Count > 0)
						{
							int statementIndex = tryCatch.FinallyStatements.Count - 1;
							GotoStatement gotoStatement = tryCatch.FinallyStatements[statementIndex] as GotoStatement;
							if (gotoStatement != null && gotoStatement.Label == statement)
							{
								_labels.RemoveGoto(gotoStatement);
								tryCatch.FinallyStatements.RemoveAt(statementIndex);
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// A goto to the label that immediately follows it does nothing, so it is removed. A label
	/// wrapping that goto stays, empty, for its own gotos.
	/// </summary>
	private void HandleJumps(StatementCollection statements)
	{
		// GetStatement lets the goto sit inside a label; that outer label is kept with a null
		// statement because other gotos may still point at it.
		for (int index = 0; index < statements.Count - 1; index++)
		{
			GotoStatement gotoStatement = this.GetStatement(statements, index) as GotoStatement;
			LabeledStatement labeledStatement = statements[index + 1] as LabeledStatement;
			if (gotoStatement != null && labeledStatement != null && gotoStatement.Label == labeledStatement)
			{
				_labels.RemoveGoto(gotoStatement);
				LabeledStatement outerStatement = statements[index] as LabeledStatement;
				if (outerStatement != null)
					outerStatement.Statement = null;
				else
					statements.RemoveAt(index);
			}
		}

		// Runs backward so that RemoveAt does not shift unvisited entries. A label with no
		// remaining gotos is replaced by its inner statement, or removed when it has none.
		for (int index = statements.Count - 1; index >= 0; index--)
		{
			LabeledStatement labeledStatement = statements[index] as LabeledStatement;
			if (labeledStatement != null && _labels.GetGotos(labeledStatement).Length == 0)
			{
				if (labeledStatement.Statement != null)
					statements[index] = labeledStatement.Statement;
				else
					statements.RemoveAt(index);
			}
		}
	}

	/// <summary>
	/// A case whose body is only "goto L" takes in the code found at L. The statement before L must
	/// be a goto or a return, so that nothing falls into L, and this must be the only goto to L.
	/// </summary>
	private void HandleSwitches(StatementCollection statements)
	{
		for (int index = 0; index < statements.Count; index++)
		{
			SwitchStatement switchStatement = this.GetStatement(statements, index) as SwitchStatement;
			if (switchStatement != null)
			{
				for (int nestedIndex = 0; nestedIndex < switchStatement.Cases.Count; nestedIndex++)
				{
					SwitchCase switchCase = switchStatement.Cases[nestedIndex];
					if (switchCase.Statements.Count == 1)
					{
						GotoStatement statement = switchCase.Statements[0] as GotoStatement;
						if (statement != null)
						{
							for (int lastIndex = index + 1; lastIndex < statements.Count; lastIndex++)
							{
								// GetStatement lets a labeled goto or return count as ending the
								// code before L.
								GotoStatement lastGotoStatement = this.GetStatement(statements, lastIndex - 1) as GotoStatement;
								MethodReturnStatement lastReturnStatement = this.GetStatement(statements, lastIndex - 1) as MethodReturnStatement;
								LabeledStatement lastLabeledStatement = statements[lastIndex] as LabeledStatement;
								if (lastGotoStatement != null || lastReturnStatement != null)
								{
									if (lastLabeledStatement != null)
									{
										if (lastLabeledStatement == statement.Label)
										{
											if (_labels.GetGotos(lastLabeledStatement).Length == 1)
											{
												// Collects from L up to the first goto or return,
												// giving up if another label comes first. Trace:
												// switch at 0, return at 1, L: A at 2, B at 3,
												// return at 4; the case body becomes L: A, B,
												// return, and HandleJumps then unwraps L because its
												// count is now zero.
												for (int targetIndex = lastIndex + 1; targetIndex < statements.Count; targetIndex++)
												{
													LabeledStatement targetStatement = statements[targetIndex] as LabeledStatement;
													if (targetStatement != null)
														break;

													GotoStatement targetGotoStatement = statements[targetIndex] as GotoStatement;
													MethodReturnStatement targetReturnStatement = statements[targetIndex] as MethodReturnStatement;
													if (targetGotoStatement != null || targetReturnStatement != null)
													{
														_labels.RemoveGoto(statement);
														switchCase.Statements.Clear();

														for (int statementIndex = targetIndex; statementIndex >= lastIndex; statementIndex--)
														{
															switchCase.Statements.Insert(0, statements[statementIndex]);
															statements.RemoveAt(statementIndex);
														}

														this.HandleJumps(switchCase.Statements);
														break;
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Assignments whose target has Boolean type get their right side simplified, so "flag = 1"
	/// becomes "flag = true".
	/// </summary>
	private void HandleLocals(StatementCollection statements)
	{
		for (int index = 0; index < statements.Count; index++)
		{
			AssignStatement assign = this.GetStatement(statements, index) as AssignStatement;
			if (assign != null && assign.Left.GetExpressionType(_methodBase) == stringToType("System.Boolean"))
				assign.Right = this.SimplifyCondition(assign.Right);
		}
	}

	/// <summary>
	/// Unwraps one level of label. A label whose statement is null yields null, so callers' casts
	/// fail and the entry is skipped.
	/// </summary>
	private Statement GetStatement(StatementCollection statements, int index)
	{
		LabeledStatement labeledStatement = statements[index] as LabeledStatement;
		if (labeledStatement != null)
			return labeledStatement.Statement;

		return statements[index];
	}

	internal Expression SimplifyCondition(Expression expression)
	{
		// An int literal becomes a bool in place: 0 gives false and any other value gives true.
		PrimitiveExpression primitiveExpression = expression as PrimitiveExpression;
		if (primitiveExpression != null && primitiveExpression.Value != null && primitiveExpression.Value is int)
		{
			int number = (int)primitiveExpression.Value;
			primitiveExpression.Value = (number != 0);
			return primitiveExpression;
		}

		BinaryOperatorExpression binaryExpression = expression as BinaryOperatorExpression;
		if (binaryExpression != null)
		{
			PrimitiveExpression primitiveLeft = binaryExpression.Left as PrimitiveExpression;
			PrimitiveExpression primitiveRight = binaryExpression.Right as PrimitiveExpression;

			if (primitiveRight == null && primitiveLeft != null)
			{
				BinaryOperatorExpression invert = this.Negate(binaryExpression) as BinaryOperatorExpression;
				if (invert != null)
				{
					binaryExpression = invert;
					primitiveLeft = binaryExpression.Left as PrimitiveExpression;
					primitiveRight = binaryExpression.Right as PrimitiveExpression;
				}
			}

			// The sides of && and || are simplified recursively. For equality comparisons whose
			// left side is Boolean, simplifying the right turns "flag == 1" into "flag == true",
			// which the check below can then reduce.
			switch (binaryExpression.Operator)
			{
				case BinaryOperatorType.BooleanOr:
				case BinaryOperatorType.BooleanAnd:
					{
						binaryExpression.Left = this.SimplifyCondition(binaryExpression.Left);
						binaryExpression.Right = this.SimplifyCondition(binaryExpression.Right);
						break;
					}

				case BinaryOperatorType.IdentityInequality:
				case BinaryOperatorType.IdentityEquality:
				case BinaryOperatorType.ValueEquality:
					{
						if (binaryExpression.Left.GetExpressionType(_methodBase) == stringToType("System.Boolean"))
							binaryExpression.Right = this.SimplifyCondition(binaryExpression.Right);

						break;
					}
			}

			// "x == true" and "x != false" reduce to x. "x != true" and "x == false" become !x,
			// which is simplified again so that a negated comparison flips its operator.
			if (primitiveRight != null && primitiveRight.Value is bool)
			{
				bool value = (bool)primitiveRight.Value;
				if ((value && binaryExpression.Operator == BinaryOperatorType.IdentityEquality) ||
					(!value && binaryExpression.Operator == BinaryOperatorType.IdentityInequality))
				{
					return binaryExpression.Left;
				}
				else if ((value && binaryExpression.Operator == BinaryOperatorType.IdentityInequality) ||
					(!value && binaryExpression.Operator == BinaryOperatorType.IdentityEquality))
				{
					return this.SimplifyCondition(new UnaryOperatorExpression(UnaryOperatorType.Not, binaryExpression.Left));
				}
			}

			if (binaryExpression.Operator == BinaryOperatorType.BooleanAnd ||
				binaryExpression.Operator == BinaryOperatorType.BooleanOr)
			{
				binaryExpression.Left = this.SimplifyCondition(binaryExpression.Left);
				binaryExpression.Right = this.SimplifyCondition(binaryExpression.Right);
			}

			return binaryExpression;
		}

		// "!(a == b)" becomes "a != b" and "!(a != b)" becomes "a == b"; any other negation is
		// returned as it is.
		UnaryOperatorExpression unaryExpression = expression as UnaryOperatorExpression;
		if (unaryExpression != null && unaryExpression.Operator == UnaryOperatorType.Not)
		{
			BinaryOperatorExpression binary = unaryExpression.Expression as BinaryOperatorExpression;
			if (binary != null)
			{
				switch (binary.Operator)
				{
					case BinaryOperatorType.IdentityEquality:
						return new BinaryOperatorExpression(binary.Left, BinaryOperatorType.IdentityInequality, binary.Right);

					case BinaryOperatorType.IdentityInequality:
						return new BinaryOperatorExpression(binary.Left, BinaryOperatorType.IdentityEquality, binary.Right);
				}
			}
		}

		return expression;
	}

	/// <summary>
	/// Returns the logical opposite of a condition, or null when none can be built; every caller
	/// treats null as "leave this pattern alone".
	/// </summary>
	private Expression Negate(Expression expression)
	{
		BinaryOperatorExpression binary = expression as BinaryOperatorExpression;
		if (binary != null)
		{
			switch (binary.Operator)
			{
				// Each ordering comparison maps to its complement, for example "a > b" becomes "a
				// <= b".
				case BinaryOperatorType.GreaterThan:
					{
						return new BinaryOperatorExpression(binary.Left, BinaryOperatorType.LessThanOrEqual, binary.Right);
					}

				case BinaryOperatorType.GreaterThanOrEqual:
					{
						return new BinaryOperatorExpression(binary.Left, BinaryOperatorType.LessThan, binary.Right);
					}

				case BinaryOperatorType.LessThan:
					{
						return new BinaryOperatorExpression(binary.Left, BinaryOperatorType.GreaterThanOrEqual, binary.Right);
					}

				case BinaryOperatorType.LessThanOrEqual:
					{
						return new BinaryOperatorExpression(binary.Left, BinaryOperatorType.GreaterThan, binary.Right);
					}

				case BinaryOperatorType.IdentityEquality:
					{
						return new BinaryOperatorExpression(binary.Left, BinaryOperatorType.IdentityInequality, binary.Right);
					}

				case BinaryOperatorType.IdentityInequality:
					{
						return new BinaryOperatorExpression(binary.Left, BinaryOperatorType.IdentityEquality, binary.Right);
					}

				// De Morgan: "a && b" becomes "!a || !b", and only when both sides can be negated;
				// otherwise control falls through to the checks below.
				case BinaryOperatorType.BooleanAnd:
					{
						Expression negationLeft = this.Negate(binary.Left);
						Expression negationRight = this.Negate(binary.Right);
						if (negationLeft != null && negationRight != null)
							return new BinaryOperatorExpression(negationLeft, BinaryOperatorType.BooleanOr, negationRight);

						break;
					}

				case BinaryOperatorType.BooleanOr:
					{
						Expression negationLeft = this.Negate(binary.Left);
						Expression negationRight = this.Negate(binary.Right);
						if (negationLeft != null && negationRight != null)
							return new BinaryOperatorExpression(negationLeft, BinaryOperatorType.BooleanAnd, negationRight);

						break;
					}
			}
		}

		// A negation is removed rather than doubled, so "!x" negates to x.
		UnaryOperatorExpression unary = expression as UnaryOperatorExpression;
		if (unary != null && unary.Operator == UnaryOperatorType.Not)
			return unary.Expression;

		// Any other Boolean-typed expression is wrapped in a Not; an expression of any other type
		// cannot be negated and gives null.
		if (expression.GetExpressionType(_methodBase) == stringToType("System.Boolean"))
			return new UnaryOperatorExpression(UnaryOperatorType.Not, expression);

		return null;
	}

	private void HandlePushPop(StatementCollection statements)
	{
	}

}
