using System;
using System.Reflection;

using Reflector.CodeModel;
using Reflector.ComponentModel;
using Reflector.Library;
using Reflector.Reflection;

/// <summary>
/// What the C#, Visual Basic and Delphi languages write alike: the outline's loop over the types,
/// type references with their properties, the writers that two or three of them share, and the
/// pieces of text they build on. A language overrides a virtual member where its syntax differs.
/// </summary>
public abstract class LanguageWriter : Language
{
	/// <summary>
	/// Each visible type as WriteTypeView writes it, followed by an empty line.
	/// </summary>
	public override void TypeView(IFormatter formatter, System.Type[] types)
	{
		// The outline lists many members, so their properties are left out.
		formatter.AllowProperties = false;
		foreach (System.Type type in types)
		{
			if (this.Visibility.Type(type))
			{
				this.WriteTypeView(formatter, type);
				formatter.WriteLine();
				formatter.WriteLine();
			}
		}
	}

	public override void TypeReference(IFormatter formatter, System.Type typeInfo)
	{
		this.Type(formatter, typeInfo);
		this.WriteProperties(formatter, typeInfo);
	}

	/// <summary>
	/// One type of the outline, with its visible members; it does not end with a line break.
	/// </summary>
	protected abstract void WriteTypeView(IFormatter formatter, System.Type type);

	/// <summary>
	/// The members of a type one level in, on the lines below its header, then the text that
	/// closes the type.
	/// </summary>
	protected void WriteTypeViewMembers(IFormatter formatter, System.Type type, string end)
	{
		formatter.WriteLine();
		formatter.WriteIndent();
		this.TypeViewBody(formatter, type, this);
		formatter.WriteOutdent();
		formatter.Write(end);
	}

	/// <summary>
	/// The qualified name and the assembly go to the formatter's property table. A type without a
	/// full name, such as a generic parameter or a base type built on one, shows an empty name.
	/// </summary>
	protected virtual void WriteProperties(IFormatter formatter, MemberInfo member)
	{
		formatter.WriteProperty("Name", MemberInformation.GetQualifiedText(member) + string.Empty);
		formatter.WriteProperty("Assembly", member.Module.Assembly.FullName);
	}

	/// <summary>
	/// Writes the generic arguments as "&lt;T, U&gt;", nothing when there are none.
	/// </summary>
	protected virtual void WriteGenericArguments(IFormatter formatter, System.Type[] genericArguments)
	{
		for (int index = 0; index < genericArguments.Length; index++)
		{
			formatter.Write((index == 0) ? "<" : ", ");
			this.Type(formatter, genericArguments[index]);
		}
		formatter.Write((genericArguments.Length > 0) ? ">" : "");
	}

	protected override void WriteCommentStatement(IFormatter formatter, CommentStatement statement)
	{
		this.WriteLine(formatter, "// " + statement.Comment.Text);
	}

	protected override void WriteExpressionStatement(IFormatter formatter, ExpressionStatement statement)
	{
		this.WriteExpression(formatter, statement.Expression);
		this.WriteLine(formatter, ";");
	}

	protected override void WriteLabeledStatement(IFormatter formatter, LabeledStatement statement)
	{
		this.WriteLine(formatter, statement.Label + ":");
		if (statement.Statement != null)
		{
			this.WriteStatement(formatter, statement.Statement);
		}
	}

	protected override void WriteArgumentReferenceExpression(IFormatter formatter, ArgumentReferenceExpression expression)
	{
		formatter.Write(expression.ParameterName);
	}

	protected override void WriteVariableReferenceExpression(IFormatter formatter, VariableReferenceExpression expression)
	{
		formatter.Write(expression.Variable.Name);
	}

	protected override void WriteIndexerExpression(IFormatter formatter, IndexerExpression expression)
	{
		this.WriteTargetExpression(formatter, expression.Target);
		this.WriteList(formatter, "[", expression.Indices, "]");
	}

	protected override void WriteDelegateInvokeExpression(IFormatter formatter, DelegateInvokeExpression expression)
	{
		this.WriteTargetExpression(formatter, expression.Target);
		this.WriteList(formatter, "(", expression.Parameters, ")");
	}

	/// <summary>
	/// Visual Basic and Delphi mark ByRef (var, out) only in the declaration, so an argument's
	/// direction is not written.
	/// </summary>
	protected override void WriteDirectionExpression(IFormatter formatter, DirectionExpression expression)
	{
		this.WriteExpression(formatter, expression.Expression);
	}

	protected override void WritePropertySetValueReferenceExpression(IFormatter formatter, PropertySetValueReferenceExpression expression)
	{
		formatter.Write("Value");
	}

	/// <summary>
	/// Visual Basic has no sizeof operator; it and Delphi show the size in its function form.
	/// </summary>
	protected override void WriteSizeOfExpression(IFormatter formatter, SizeOfExpression expression)
	{
		this.WriteTypeOperator(formatter, "SizeOf", expression.Type);
	}

	protected override void WriteTypeReference(IFormatter formatter, Reflector.CodeModel.TypeReference typeReference)
	{
		this.Type(formatter, typeReference.Type);
	}

	/// <summary>
	/// Writes the name as a link to the member, with its qualified name as the tooltip.
	/// </summary>
	protected void WriteReference(IFormatter formatter, string name, MemberInfo member)
	{
		this.WriteReference(formatter, name, MemberInformation.GetQualifiedText(member), member, false);
	}

	protected void WriteList(IFormatter formatter, string open, ExpressionCollection expressions, string close)
	{
		formatter.Write(open);
		this.WriteExpressionList(formatter, expressions, false);
		formatter.Write(close);
	}

	/// <summary>
	/// Writes an operator in function form, such as sizeof(T) or typeof(T).
	/// </summary>
	protected void WriteTypeOperator(IFormatter formatter, string keyword, Reflector.CodeModel.TypeReference type)
	{
		formatter.Write(keyword + "(");
		this.WriteTypeReference(formatter, type);
		formatter.Write(")");
	}

	/// <summary>
	/// Whether the expression, in a body being written, divides integers, which Visual Basic and
	/// Delphi write with an operator of their own; a left operand whose type cannot be worked out
	/// counts as not an integer.
	/// </summary>
	protected bool IsIntegerDivision(BinaryOperatorExpression expression)
	{
		if (expression.Operator != BinaryOperatorType.Divide)
		{
			return false;
		}
		try
		{
			TypeCode code = System.Type.GetTypeCode(expression.Left.GetExpressionType(this.m_methodBase));
			return (code >= TypeCode.SByte) && (code <= TypeCode.UInt64);
		}
		catch (Exception)
		{
			return false;
		}
	}

	/// <summary>
	/// Writes "(left operator right)", parenthesised as the base writes every binary operator.
	/// </summary>
	protected void WriteOperation(IFormatter formatter, Expression left, string operatorText, Expression right)
	{
		formatter.Write("(");
		this.WriteExpression(formatter, left);
		formatter.Write(operatorText);
		this.WriteExpression(formatter, right);
		formatter.Write(")");
	}

	/// <summary>
	/// A statement such as return, throw or raise, with its expression if there is one.
	/// </summary>
	protected void WriteKeywordStatement(IFormatter formatter, string keyword, Expression expression)
	{
		formatter.Write(keyword);
		if (expression != null)
		{
			formatter.Write(" ");
			this.WriteExpression(formatter, expression);
		}
		this.WriteLine(formatter, ";");
	}

	/// <summary>
	/// An array's size, from its size expression or else its fixed size.
	/// </summary>
	protected void WriteArraySize(IFormatter formatter, ArrayCreateExpression expression)
	{
		if (expression.SizeExpression != null)
		{
			this.WriteExpression(formatter, expression.SizeExpression);
		}
		else
		{
			formatter.Write(expression.Size.ToString(System.Globalization.CultureInfo.InvariantCulture));
		}
	}

	protected void WriteLine(IFormatter formatter, string text)
	{
		formatter.Write(text);
		formatter.WriteLine();
	}

	/// <summary>
	/// Drops the generic arity suffix: "List`1" gives "List".
	/// </summary>
	protected static string GetSimpleName(string name)
	{
		int index = name.IndexOf('`');
		return (index < 0) ? name : name.Substring(0, index);
	}
}
