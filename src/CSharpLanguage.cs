/*
 * Turns reflection metadata and decoded statement trees into C# text. The declaration overrides
 * write signatures, and each Write...Statement or Write...Expression override emits one node and
 * recurses through base-class helpers such as WriteExpression and WriteStatementList. Keyword,
 * access and direction text comes from lookup tables indexed by attribute mask bits or enum
 * values. WriteOpenBlock and WriteCloseBlock pair up to indent a brace block, and the closing
 * brace gets no line break, so each complete statement writes its own.
 */
using System;
using System.Reflection;

using Reflector.CodeModel;
using Reflector.ComponentModel;
using Reflector.Library;
using Reflector.Reflection;

/// <summary>
/// Writes declarations and decoded method bodies in C# syntax. Declared names are bold, referenced
/// types and members are links to their MemberInfo, and no declaration ends with a line break.
/// </summary>
public class CSharpLanguage : LanguageWriter
{
	/// <summary>
	/// Pairs of a full type name and its C# keyword.
	/// </summary>
	private static readonly string[] s_keywords = new string[] {
		"System.Void", "void", "System.Object", "object", "System.String", "string", "System.Boolean", "bool",
		"System.Char", "char", "System.SByte", "sbyte", "System.Byte", "byte", "System.Int16", "short",
		"System.UInt16", "ushort", "System.Int32", "int", "System.UInt32", "uint", "System.Int64", "long",
		"System.UInt64", "ulong", "System.Single", "float", "System.Double", "double", "System.Decimal", "decimal" };

	/// <summary>
	/// Indexed by the member access mask, which fields and methods share (private 1 to public 6).
	/// </summary>
	private static readonly string[] s_memberAccess = new string[] {
		"", "private ", "private protected ", "internal ", "protected ", "protected internal ", "public " };

	/// <summary>
	/// Indexed by the type visibility mask, from NotPublic 0 to NestedFamORAssem 7.
	/// </summary>
	private static readonly string[] s_typeAccess = new string[] {
		"internal ", "public ", "public ", "private ", "protected ", "internal ", "private protected ", "protected internal " };

	/// <summary>
	/// Indexed by the value of a DirectionExpression's Direction: index 0 writes nothing, 1 writes
	/// out and 2 writes ref, each with its trailing space.
	/// </summary>
	private static readonly string[] s_directions = new string[] { "", "out ", "ref " };

	public CSharpLanguage()
	{
	}

	public override void NamespaceDeclaration(IFormatter formatter, NamespaceInfo namespaceInfo)
	{
		formatter.Write("namespace ");
		this.WriteDeclaration(formatter, namespaceInfo.Name);
	}

	public override void TypeDeclaration(IFormatter formatter, System.Type type)
	{
		// Attributes come first, bracketed by the last two arguments, before any modifier.
		this.CustomAttributes(formatter, type, "", true, "[", "]");
		// The visibility bits index s_typeAccess directly; a top-level public type has value 1 and
		// gets "public ".
		formatter.Write(s_typeAccess[(int) (type.Attributes & TypeAttributes.VisibilityMask)]);
		// Only a type whose direct base is MulticastDelegate takes this branch; MulticastDelegate
		// itself derives from Delegate and is written as a class.
		if (type.BaseType == typeof(MulticastDelegate))
		{
			// A delegate is declared by the signature of its Invoke method.
			MethodInfo invoke = type.GetMethod("Invoke");
			formatter.Write("delegate ");
			this.Type(formatter, invoke.ReturnType);
			formatter.Write(" ");
			this.WriteName(formatter, type, type.GetGenericArguments());
			this.WriteParameters(formatter, invoke.GetParameters());
		}
		else
		{
			if (type.IsInterface)
			{
				formatter.Write("interface ");
			}
			else if (type.IsEnum)
			{
				formatter.Write("enum ");
			}
			else if (type.IsValueType)
			{
				formatter.Write("struct ");
			}
			else
			{
				// Metadata has no static flag, so a class that is both abstract and sealed is
				// written as static. Abstract alone gives abstract, sealed alone gives sealed, and
				// neither gives nothing.
				formatter.Write(type.IsAbstract ? (type.IsSealed ? "static " : "abstract ") : (type.IsSealed ? "sealed " : ""));
				formatter.Write("class ");
			}
			this.WriteName(formatter, type, type.GetGenericArguments());

			// The implicit roots of classes, structs and enums are not listed.
			string separator = " : ";
			// The separator turns from " : " into ", " after the first listed base. For example, a
			// class with base Control and interface IDisposable gives " : Control, IDisposable",
			// while an enum whose only base is Enum gets no colon.
			foreach (System.Type baseType in TypeInformation.GetBaseAndInterfaces(type))
			{
				if ((baseType != typeof(object)) && (baseType != typeof(ValueType)) && (baseType != typeof(Enum)))
				{
					formatter.Write(separator);
					this.Type(formatter, baseType);
					separator = ", ";
				}
			}
		}
		this.WriteProperties(formatter, type);
	}

	public override void ConstructorDeclaration(IFormatter formatter, ConstructorInfo constructorInfo)
	{
		// A null statement list makes WriteMethod end the signature with a semicolon instead of a
		// body.
		this.WriteMethod(formatter, constructorInfo, null);
	}

	public override void ConstructorDeclaration(IFormatter formatter, ConstructorInfo constructorInfo, StatementCollection statements)
	{
		this.WriteMethod(formatter, constructorInfo, statements);
	}

	public override void MethodDeclaration(IFormatter formatter, MethodInfo methodInfo)
	{
		this.WriteMethod(formatter, methodInfo, null);
	}

	public override void MethodDeclaration(IFormatter formatter, MethodInfo methodInfo, StatementCollection statements)
	{
		this.WriteMethod(formatter, methodInfo, statements);
	}

	public override void EventDeclaration(IFormatter formatter, EventInfo eventInfo)
	{
		this.CustomAttributes(formatter, eventInfo, "", true, "[", "]");
		// Events carry no modifiers of their own, so they are taken from the add accessor,
		// nonpublic ones included.
		this.WriteModifiers(formatter, eventInfo.GetAddMethod(true));
		formatter.Write("event ");
		this.Type(formatter, eventInfo.EventHandlerType);
		formatter.Write(" ");
		this.WriteDeclaration(formatter, eventInfo.Name);
		formatter.Write(";");
		this.WriteProperties(formatter, eventInfo);
	}

	public override void PropertyDeclaration(IFormatter formatter, PropertyInfo propertyInfo)
	{
		this.CustomAttributes(formatter, propertyInfo, "", true, "[", "]");
		MethodInfo getMethod = propertyInfo.GetGetMethod(true);
		MethodInfo setMethod = propertyInfo.GetSetMethod(true);
		// A set-only property takes its modifiers from the setter.
		this.WriteModifiers(formatter, (getMethod != null) ? getMethod : setMethod);
		this.Type(formatter, propertyInfo.PropertyType);
		formatter.Write(" ");
		ParameterInfo[] parameters = propertyInfo.GetIndexParameters();
		if (parameters.Length > 0)
		{
			// An indexer is declared as "this", with its index parameters in brackets.
			this.WriteDeclaration(formatter, "this");
			formatter.Write("[");
			this.WriteParameterList(formatter, parameters);
			formatter.Write("]");
		}
		else
		{
			this.WriteDeclaration(formatter, propertyInfo.Name);
		}
		// Lists only the accessors that exist; a read-only property ends with " { get; }".
		formatter.Write(" {" + ((getMethod != null) ? " get;" : "") + ((setMethod != null) ? " set;" : "") + " }");
		this.WriteProperties(formatter, propertyInfo);
	}

	public override void FieldDeclaration(IFormatter formatter, FieldInfo fieldInfo)
	{
		this.CustomAttributes(formatter, fieldInfo, "", true, "[", "]");
		// DeclaringType is checked for null first, because a module-level field has no declaring
		// type. Only literal enum fields take the short form.
		if ((fieldInfo.DeclaringType != null) && fieldInfo.DeclaringType.IsEnum && fieldInfo.IsLiteral)
		{
			// An enum member is its name and value only.
			this.WriteDeclaration(formatter, fieldInfo.Name);
			this.FieldInitialValue(formatter, fieldInfo, " = ");
			formatter.Write(",");
		}
		else
		{
			// The access bits index s_memberAccess; a public field has value 6 and gets "public ".
			formatter.Write(s_memberAccess[(int) (fieldInfo.Attributes & FieldAttributes.FieldAccessMask)]);
			// A literal field is written only as const, because const already implies static and
			// excludes readonly; otherwise static and readonly may both appear.
			formatter.Write(fieldInfo.IsLiteral ? "const " : ((fieldInfo.IsStatic ? "static " : "") + (fieldInfo.IsInitOnly ? "readonly " : "")));
			this.Type(formatter, fieldInfo.FieldType);
			formatter.Write(" ");
			this.WriteDeclaration(formatter, fieldInfo.Name);
			this.FieldInitialValue(formatter, fieldInfo, " = ");
			formatter.Write(";");
		}
		this.WriteProperties(formatter, fieldInfo);
	}

	protected override void WriteTypeView(IFormatter formatter, System.Type type)
	{
		// TypeViewBody is given this writer so that members are written in the same language,
		// inside the braces.
		this.TypeDeclaration(formatter, type);
		this.WriteOpenBlock(formatter);
		this.TypeViewBody(formatter, type, this);
		this.WriteCloseBlock(formatter);
	}

	public override void Type(IFormatter formatter, System.Type type)
	{
		// The recursion peels wrappers from the outside in. For example, a by-ref int writes "ref
		// int", and an int array of rank 2 writes its element type and then "[,]", since a rank of
		// 2 gives one comma.
		if (type.IsByRef)
		{
			formatter.Write("ref ");
			this.Type(formatter, type.GetElementType());
		}
		else if (type.IsPointer)
		{
			this.Type(formatter, type.GetElementType());
			formatter.Write("*");
		}
		else if (type.IsArray)
		{
			this.Type(formatter, type.GetElementType());
			formatter.Write("[" + new string(',', type.GetArrayRank() - 1) + "]");
		}
		else if (type.IsGenericParameter)
		{
			// Generic parameters are written by name only, with no link, because they have no
			// definition to go to.
			formatter.Write(type.Name);
		}
		else
		{
			// s_keywords holds pairs, so a full name found at index i has its keyword at i + 1;
			// "System.Int32" sits at 18 and "int" at 19. Other types are linked under their simple
			// name.
			int index = Array.IndexOf(s_keywords, type.FullName);
			this.WriteReference(formatter, (index >= 0) ? s_keywords[index + 1] : GetSimpleName(type.Name), type.FullName, type, false);
			if (type.IsGenericType)
			{
				// For a generic type, its type arguments follow the name.
				this.WriteGenericArguments(formatter, type.GetGenericArguments());
			}
		}
	}

	protected override void WriteMethodReturnStatement(IFormatter formatter, MethodReturnStatement statement)
	{
		this.WriteKeywordStatement(formatter, "return", statement.Expression);
	}

	protected override void WriteConditionStatement(IFormatter formatter, ConditionStatement statement)
	{
		formatter.Write("if (");
		this.WriteExpression(formatter, statement.Condition);
		formatter.Write(")");
		// The true block is always written; else appears only when it holds statements, and the
		// final WriteLine ends the statement after the closing brace.
		this.WriteBlock(formatter, statement.TrueStatements);
		this.WriteOptionalBlock(formatter, "else", statement.FalseStatements);
		formatter.WriteLine();
	}

	protected override void WriteTryCatchFinallyStatement(IFormatter formatter, TryCatchFinallyStatement statement)
	{
		formatter.Write("try");
		this.WriteBlock(formatter, statement.TryStatements);
		foreach (CatchClause clause in statement.CatchClauses)
		{
			// Each catch starts on a new line below the previous closing brace.
			formatter.WriteLine();
			formatter.Write("catch");
			// A null exception type gives a bare catch, and a clause with an empty LocalName gives
			// "catch (T)" with no variable.
			if (clause.CatchExceptionType != null)
			{
				formatter.Write(" (");
				this.WriteTypeReference(formatter, clause.CatchExceptionType);
				if (clause.LocalName.Length > 0)
				{
					formatter.Write(" ");
					this.WriteDeclaration(formatter, clause.LocalName);
				}
				formatter.Write(")");
			}
			this.WriteBlock(formatter, clause.Statements);
		}
		this.WriteOptionalBlock(formatter, "finally", statement.FinallyStatements);
		formatter.WriteLine();
	}

	protected override void WriteAssignStatement(IFormatter formatter, AssignStatement statement)
	{
		this.WriteAssign(formatter, statement);
		this.WriteLine(formatter, ";");
	}

	protected override void WriteIterationStatement(IFormatter formatter, IterationStatement statement)
	{
		// Without an init and an increment statement the loop is a while loop. The restructurer
		// makes both of them assignments.
		if ((statement.InitStatement == null) && (statement.IncrementStatement == null))
		{
			formatter.Write("while (");
			this.WriteExpression(formatter, statement.TestExpression);
		}
		else
		{
			// For example, init i = 0 and increment i = i + 1 write "for (i = 0; test; i = i +
			// 1)".
			formatter.Write("for (");
			this.WriteAssign(formatter, (AssignStatement) statement.InitStatement);
			formatter.Write("; ");
			this.WriteExpression(formatter, statement.TestExpression);
			formatter.Write("; ");
			this.WriteAssign(formatter, (AssignStatement) statement.IncrementStatement);
		}
		formatter.Write(")");
		this.WriteBlock(formatter, statement.Statements);
		formatter.WriteLine();
	}

	protected override void WriteThrowExceptionStatement(IFormatter formatter, ThrowExceptionStatement statement)
	{
		this.WriteKeywordStatement(formatter, "throw", statement.Expression);
	}

	protected override void WriteVariableDeclarationStatement(IFormatter formatter, VariableDeclarationStatement statement)
	{
		this.WriteTypeReference(formatter, statement.Type);
		formatter.Write(" ");
		this.WriteDeclaration(formatter, statement.Name);
		this.WriteLine(formatter, ";");
	}

	protected override void WriteAttachEventStatement(IFormatter formatter, AttachEventStatement statement)
	{
		this.WriteEventStatement(formatter, statement.Event, " += ", statement.Listener);
	}

	protected override void WriteRemoveEventStatement(IFormatter formatter, RemoveEventStatement statement)
	{
		this.WriteEventStatement(formatter, statement.Event, " -= ", statement.Listener);
	}

	protected override void WriteGotoStatement(IFormatter formatter, GotoStatement statement)
	{
		// The label text is written as it stands, with no link.
		formatter.Write("goto " + statement.Label.Label);
		this.WriteLine(formatter, ";");
	}

	protected override void WriteSwitchStatement(IFormatter formatter, SwitchStatement statement)
	{
		formatter.Write("switch (");
		this.WriteExpression(formatter, statement.Expression);
		formatter.Write(")");
		this.WriteOpenBlock(formatter);
		// Each case label sits at block level, and its statements are indented one level deeper,
		// then outdented again before the next case.
		for (int index = 0; index < statement.Cases.Count; index++)
		{
			formatter.Write("case ");
			this.WriteExpression(formatter, statement.Cases[index].TestExpression);
			formatter.Write(":");
			formatter.WriteLine();
			formatter.WriteIndent();
			this.WriteStatementList(formatter, statement.Cases[index].Statements);
			formatter.WriteOutdent();
		}
		this.WriteCloseBlock(formatter);
		formatter.WriteLine();
	}

	protected override void WriteArrayCreateExpression(IFormatter formatter, ArrayCreateExpression expression)
	{
		formatter.Write("new ");
		this.WriteTypeReference(formatter, expression.CreateType);
		formatter.Write("[");
		this.WriteArraySize(formatter, expression);
		formatter.Write("]");
		// The initializer list appears only when it is non-empty; an empty list writes just the
		// sized form, such as "new int[3]".
		if (expression.Initializers.Count > 0)
		{
			this.WriteList(formatter, " { ", expression.Initializers, " }");
		}
	}

	protected override void WriteBaseReferenceExpression(IFormatter formatter, BaseReferenceExpression expression)
	{
		formatter.Write("base");
	}

	protected override void WriteAsTypeExpression(IFormatter formatter, AsTypeExpression expression)
	{
		this.WriteExpression(formatter, expression.Expression);
		formatter.Write(" as ");
		this.WriteTypeReference(formatter, expression.TargetType);
	}

	protected override void WriteCastExpression(IFormatter formatter, CastExpression expression)
	{
		formatter.Write("(");
		this.WriteTypeReference(formatter, expression.TargetType);
		formatter.Write(") ");
		this.WriteExpression(formatter, expression.Expression);
	}

	protected override void WriteConditionExpression(IFormatter formatter, ConditionExpression expression)
	{
		// Parenthesised like the binary operators of the base class.
		formatter.Write("(");
		this.WriteExpression(formatter, expression.Condition);
		formatter.Write(" ? ");
		this.WriteExpression(formatter, expression.TrueExpression);
		formatter.Write(" : ");
		this.WriteExpression(formatter, expression.FalseExpression);
		formatter.Write(")");
	}

	protected override void WriteDelegateCreateExpression(IFormatter formatter, DelegateCreateExpression expression)
	{
		formatter.Write("new ");
		this.WriteTypeReference(formatter, expression.DelegateType);
		formatter.Write("(");
		// Written in the constructor-call form, for example "new EventHandler(this.OnClick)".
		this.WriteMemberReference(formatter, expression.Target, expression.Method);
		formatter.Write(")");
	}

	protected override void WriteFieldReferenceExpression(IFormatter formatter, FieldReferenceExpression expression)
	{
		this.WriteMemberReference(formatter, expression.Target, expression.Field);
	}

	protected override void WriteArrayIndexerExpression(IFormatter formatter, ArrayIndexerExpression expression)
	{
		this.WriteExpression(formatter, expression.Target);
		this.WriteList(formatter, "[", expression.Indices, "]");
	}

	protected override void WriteMethodInvokeExpression(IFormatter formatter, MethodInvokeExpression expression)
	{
		// The method part is usually a method reference, which yields "target.Name", followed by
		// the arguments in parentheses.
		this.WriteExpression(formatter, expression.Method);
		this.WriteList(formatter, "(", expression.Parameters, ")");
	}

	protected override void WriteMethodReferenceExpression(IFormatter formatter, MethodReferenceExpression expression)
	{
		this.WriteMemberReference(formatter, expression.Target, expression.Method);
	}

	protected override void WriteEventReferenceExpression(IFormatter formatter, EventReferenceExpression expression)
	{
		this.WriteMemberReference(formatter, expression.Target, expression.Event);
	}

	protected override void WriteObjectCreateExpression(IFormatter formatter, ObjectCreateExpression expression)
	{
		formatter.Write("new ");
		this.WriteTypeReference(formatter, expression.CreateType);
		this.WriteList(formatter, "(", expression.Parameters, ")");
	}

	protected override void WriteDirectionExpression(IFormatter formatter, DirectionExpression expression)
	{
		// The direction value indexes s_directions, so an out argument reads "out x".
		formatter.Write(s_directions[(int) expression.Direction]);
		this.WriteExpression(formatter, expression.Expression);
	}

	protected override void WritePropertyReferenceExpression(IFormatter formatter, PropertyReferenceExpression expression)
	{
		this.WriteMemberReference(formatter, expression.Target, expression.Property);
	}

	protected override void WritePropertySetValueReferenceExpression(IFormatter formatter, PropertySetValueReferenceExpression expression)
	{
		// Inside a setter, the assigned value is always written as the value keyword.
		formatter.Write("value");
	}

	protected override void WriteThisReferenceExpression(IFormatter formatter, ThisReferenceExpression expression)
	{
		formatter.Write("this");
	}

	protected override void WriteAddressOfExpression(IFormatter formatter, AddressOfExpression expression)
	{
		formatter.Write("&");
		this.WriteExpression(formatter, expression.Expression);
	}

	protected override void WriteAddressDereferenceExpression(IFormatter formatter, AddressDereferenceExpression expression)
	{
		formatter.Write("*");
		this.WriteExpression(formatter, expression.Expression);
	}

	protected override void WriteSizeOfExpression(IFormatter formatter, SizeOfExpression expression)
	{
		this.WriteTypeOperator(formatter, "sizeof", expression.Type);
	}

	protected override void WriteTypeOfExpression(IFormatter formatter, TypeOfExpression expression)
	{
		this.WriteTypeOperator(formatter, "typeof", expression.Type);
	}

	/// <summary>
	/// Strings and chars are escaped as C# literals; every other value is written by the base.
	/// </summary>
	protected override void WritePrimitiveExpression(IFormatter formatter, PrimitiveExpression expression)
	{
		if ((expression.Value is string) || (expression.Value is char))
		{
			// Backslashes are doubled first so that the backslashes added by the later
			// replacements are not doubled again. Only the quote matching the literal kind is
			// escaped, so a"b\ becomes "a\"b\\", while a single quote inside a string stays as it
			// is.
			string quote = (expression.Value is string) ? "\"" : "'";
			formatter.Write(quote + expression.Value.ToString().Replace("\\", "\\\\").Replace(quote, "\\" + quote).Replace("\n", "\\n").Replace("\r", "\\r").Replace("\t", "\\t").Replace("\0", "\\0") + quote);
		}
		else
		{
			base.WritePrimitiveExpression(formatter, expression);
		}
	}

	protected override void WriteNull(IFormatter formatter)
	{
		formatter.Write("null");
	}

	/// <summary>
	/// Attributes, modifiers, return type, name and parameters, then the body in braces, or a
	/// semicolon when there are no statements.
	/// </summary>
	private void WriteMethod(IFormatter formatter, MethodBase method, StatementCollection statements)
	{
		this.CustomAttributes(formatter, method, "", true, "[", "]");
		this.WriteModifiers(formatter, method);
		// Constructors are not MethodInfo, so they have no return type and take the else branch.
		MethodInfo methodInfo = method as MethodInfo;
		if (methodInfo != null)
		{
			this.Type(formatter, methodInfo.ReturnType);
			formatter.Write(" ");
			this.WriteName(formatter, methodInfo, methodInfo.GetGenericArguments());
		}
		else
		{
			// A constructor is named after its type.
			this.WriteName(formatter, method.DeclaringType, new System.Type[0]);
		}
		this.WriteParameters(formatter, method.GetParameters());
		if (statements == null)
		{
			formatter.Write(";");
		}
		else
		{
			this.WriteOpenBlock(formatter);
			// The body statements are written between the braces by the base WriteMethodBody.
			this.WriteMethodBody(formatter, statements, method);
			this.WriteCloseBlock(formatter);
		}
		this.WriteProperties(formatter, method);
	}

	/// <summary>
	/// Interface members take no modifiers; a final virtual method that takes a new slot is a
	/// plain interface implementation.
	/// </summary>
	private void WriteModifiers(IFormatter formatter, MethodBase method)
	{
		// A method with no declaring type still gets modifiers; only interface members are
		// skipped.
		if ((method.DeclaringType == null) || !method.DeclaringType.IsInterface)
		{
			formatter.Write(s_memberAccess[(int) (method.Attributes & MethodAttributes.MemberAccessMask)]);
			formatter.Write(method.IsStatic ? "static " : "");
			// Virtual methods read as follows: new slot and not final gives virtual, a reused slot
			// gives override, final with a reused slot gives sealed override, and final with a new
			// slot gets no keyword.
			bool newSlot = (method.Attributes & MethodAttributes.NewSlot) != 0;
			if (method.IsAbstract)
			{
				formatter.Write("abstract ");
			}
			else if (method.IsVirtual && (!method.IsFinal || !newSlot))
			{
				formatter.Write((method.IsFinal ? "sealed " : "") + (newSlot ? "virtual " : "override "));
			}
			// Methods implemented through platform invoke are marked extern.
			formatter.Write(((method.Attributes & MethodAttributes.PinvokeImpl) != 0) ? "extern " : "");
		}
	}

	private void WriteParameters(IFormatter formatter, ParameterInfo[] parameters)
	{
		formatter.Write("(");
		this.WriteParameterList(formatter, parameters);
		formatter.Write(")");
	}

	private void WriteParameterList(IFormatter formatter, ParameterInfo[] parameters)
	{
		for (int index = 0; index < parameters.Length; index++)
		{
			ParameterInfo parameter = parameters[index];
			formatter.Write((index > 0) ? ", " : "");
			// Only a by-ref parameter with the out flag is written as "out T"; a by-ref parameter
			// without it goes through Type and reads "ref T".
			if (parameter.ParameterType.IsByRef && parameter.IsOut)
			{
				// The out keyword already says what the [out] flag would.
				formatter.Write("out ");
				this.Type(formatter, parameter.ParameterType.GetElementType());
			}
			else
			{
				this.ParameterDeclarationAttributes(formatter, parameter);
				// A parameter array shows as params when the ParamArrayAttribute is defined on it.
				formatter.Write(parameter.IsDefined(typeof(ParamArrayAttribute), false) ? "params " : "");
				this.Type(formatter, parameter.ParameterType);
			}
			// Parameter names are written as plain text, not as bold declarations.
			formatter.Write(" " + parameter.Name);
			// Only optional parameters get a default value written after the name.
			if (parameter.IsOptional)
			{
				this.ParameterDefaultValue(formatter, parameter);
			}
		}
	}

	/// <summary>
	/// Writes a declared name in bold without its generic arity suffix, then its generic
	/// parameters.
	/// </summary>
	private void WriteName(IFormatter formatter, MemberInfo member, System.Type[] genericArguments)
	{
		this.WriteDeclaration(formatter, GetSimpleName(member.Name));
		this.WriteGenericArguments(formatter, genericArguments);
	}

	/// <summary>
	/// Writes target.Member, with the member as a link.
	/// </summary>
	private void WriteMemberReference(IFormatter formatter, Expression target, MemberInfo member)
	{
		// The target is written by the base helper before the dot; the member name links to the
		// member itself.
		this.WriteTargetExpression(formatter, target);
		formatter.Write(".");
		this.WriteReference(formatter, member.Name, member);
	}

	private void WriteAssign(IFormatter formatter, AssignStatement statement)
	{
		this.WriteExpression(formatter, statement.Left);
		formatter.Write(" = ");
		this.WriteExpression(formatter, statement.Right);
	}

	private void WriteEventStatement(IFormatter formatter, EventReferenceExpression eventReference, string operatorText, Expression listener)
	{
		this.WriteExpression(formatter, eventReference);
		formatter.Write(operatorText);
		this.WriteExpression(formatter, listener);
		this.WriteLine(formatter, ";");
	}

	private void WriteBlock(IFormatter formatter, StatementCollection statements)
	{
		this.WriteOpenBlock(formatter);
		this.WriteStatementList(formatter, statements);
		this.WriteCloseBlock(formatter);
	}

	/// <summary>
	/// An else or finally part, written only when it holds statements.
	/// </summary>
	private void WriteOptionalBlock(IFormatter formatter, string keyword, StatementCollection statements)
	{
		// An empty else or finally part writes neither the keyword nor the braces.
		if (statements.Count > 0)
		{
			formatter.WriteLine();
			formatter.Write(keyword);
			this.WriteBlock(formatter, statements);
		}
	}

	/// <summary>
	/// Starts a brace block on a new line; each statement inside ends with its own line break.
	/// </summary>
	private void WriteOpenBlock(IFormatter formatter)
	{
		// The leading line break puts the brace on its own line below the header; the indent
		// applies to everything up to WriteCloseBlock.
		formatter.WriteLine();
		formatter.Write("{");
		formatter.WriteLine();
		formatter.WriteIndent();
	}

	private void WriteCloseBlock(IFormatter formatter)
	{
		// Outdenting before the brace aligns it with the header; the caller writes any line break
		// after it.
		formatter.WriteOutdent();
		formatter.Write("}");
	}
}
