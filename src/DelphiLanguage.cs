using System;
using System.Collections;
using System.Reflection;
using System.Text;

using Reflector.CodeModel;
using Reflector.ComponentModel;
using Reflector.Library;
using Reflector.Reflection;

/// <summary>
/// Writes declarations and decompiled bodies in Delphi syntax. Members carry their access as the
/// Delphi section keyword in front (public, protected, private, strict protected, strict
/// private), static members are class members, and a body lists its locals and labels before
/// begin.
/// </summary>
public class DelphiLanguage : LanguageWriter
{
	/// <summary>
	/// Indexed by the member access bits, which methods and fields share (Private 1 to Public 6).
	/// </summary>
	private static readonly string[] memberAccess = { "", "strict private ", "strict protected ", "private ", "strict protected ", "protected ", "public " };

	/// <summary>
	/// Maps a type's visibility bits to an index into memberAccess; top-level types get none.
	/// </summary>
	private static readonly int[] typeAccess = { 0, 0, 6, 1, 4, 3, 2, 5 };

	public DelphiLanguage()
	{
	}

	public override void NamespaceDeclaration(IFormatter formatter, NamespaceInfo namespaceInfo)
	{
		// A namespace is written as a Delphi unit header, for example "unit System.Collections;".
		formatter.Write("unit ");
		this.WriteDeclaration(formatter, namespaceInfo.Name);
		formatter.Write(";");
	}

	public override void TypeDeclaration(IFormatter formatter, System.Type typeInfo)
	{
		// Only the attributes and header are written here; WriteTypeView is the path that also
		// writes the members and the closing end.
		this.CustomAttributes(formatter, typeInfo, "", true, "[", "]");
		this.TypeHeader(formatter, typeInfo);
		this.WriteProperties(formatter, typeInfo);
	}

	public override void ConstructorDeclaration(IFormatter formatter, ConstructorInfo constructorInfo)
	{
		this.MethodHeader(formatter, constructorInfo, false);
	}

	public override void ConstructorDeclaration(IFormatter formatter, ConstructorInfo constructorInfo, StatementCollection statements)
	{
		// Passing true gives the implementation-style header, qualified with the declaring type
		// and without access or directives, which the begin…end body written by Body then follows.
		this.MethodHeader(formatter, constructorInfo, true);
		this.Body(formatter, constructorInfo, statements);
	}

	public override void MethodDeclaration(IFormatter formatter, MethodInfo methodInfo)
	{
		// Passing false gives the class-declaration form, with the access section keyword and the
		// virtual, override, abstract or final directives.
		this.MethodHeader(formatter, methodInfo, false);
	}

	public override void MethodDeclaration(IFormatter formatter, MethodInfo methodInfo, StatementCollection statements)
	{
		this.MethodHeader(formatter, methodInfo, true);
		this.Body(formatter, methodInfo, statements);
	}

	public override void EventDeclaration(IFormatter formatter, EventInfo eventInfo)
	{
		this.CustomAttributes(formatter, eventInfo, "", true, "[", "]");
		// The add accessor supplies the access keyword and decides whether "class " is written.
		this.MemberStart(formatter, eventInfo.GetAddMethod(true), "event ");
		this.WriteDeclaration(formatter, eventInfo.Name);
		formatter.Write(": ");
		this.Type(formatter, eventInfo.EventHandlerType);
		formatter.Write(";");
		this.WriteProperties(formatter, eventInfo);
	}

	public override void PropertyDeclaration(IFormatter formatter, PropertyInfo propertyInfo)
	{
		MethodInfo getter = propertyInfo.GetGetMethod(true);
		MethodInfo setter = propertyInfo.GetSetMethod(true);
		this.CustomAttributes(formatter, propertyInfo, "", true, "[", "]");
		// The getter decides access and whether the property is a class property; a write-only
		// property falls back to its setter.
		this.MemberStart(formatter, (getter != null) ? getter : setter, "property ");
		this.WriteDeclaration(formatter, propertyInfo.Name);
		// An indexed property lists its index parameters in square brackets, as "property
		// Items[index: Integer]: T".
		this.Parameters(formatter, propertyInfo.GetIndexParameters(), "[", "]");
		formatter.Write(": ");
		this.Type(formatter, propertyInfo.PropertyType);
		if (getter != null)
		{
			formatter.Write(" read ");
			// read and write name the accessor methods themselves and link to them, so a C#
			// property reads "read get_Name write set_Name".
			this.WriteReference(formatter, getter.Name, getter);
		}
		if (setter != null)
		{
			formatter.Write(" write ");
			this.WriteReference(formatter, setter.Name, setter);
		}
		formatter.Write(";");
		this.WriteProperties(formatter, propertyInfo);
	}

	public override void FieldDeclaration(IFormatter formatter, FieldInfo fieldInfo)
	{
		this.CustomAttributes(formatter, fieldInfo, "", true, "[", "]");
		// WriteProperties runs before any text here, so it also covers the enum-member path that
		// returns early below.
		this.WriteProperties(formatter, fieldInfo);
		// An enum member is written as in the type's value list, "Red = 0".
		if ((fieldInfo.DeclaringType != null) && fieldInfo.DeclaringType.IsEnum && fieldInfo.IsLiteral)
		{
			this.WriteDeclaration(formatter, fieldInfo.Name);
			// The initial value follows " = ", which gives the "Red = 0" form without access, type
			// or semicolon.
			this.FieldInitialValue(formatter, fieldInfo, " = ");
			return;
		}
		// With the standard FieldAttributes access values, Private (1) gives "strict private ",
		// Assembly (3) gives "private ", Family (4) gives "strict protected ", FamORAssem (5)
		// gives "protected " and Public (6) gives "public ".
		formatter.Write(memberAccess[(int) (fieldInfo.Attributes & FieldAttributes.FieldAccessMask)]);
		// IsLiteral is tested first, so a constant, which is also static, gets "const " rather
		// than "class var "; an instance field gets no keyword.
		if (fieldInfo.IsLiteral)
		{
			formatter.Write("const ");
		}
		else if (fieldInfo.IsStatic)
		{
			formatter.Write("class var ");
		}
		this.WriteDeclaration(formatter, fieldInfo.Name);
		formatter.Write(": ");
		this.Type(formatter, fieldInfo.FieldType);
		// A field that has an initial value reads "x: Integer = 5;".
		this.FieldInitialValue(formatter, fieldInfo, " = ");
		formatter.Write(";");
	}

	/// <summary>
	/// Writes a type as its declaration with its members, closed by "end;". Enums and delegates
	/// are complete in their header and end with ";".
	/// </summary>
	protected override void WriteTypeView(IFormatter formatter, System.Type type)
	{
		this.TypeHeader(formatter, type);
		if (type.IsEnum || IsDelegate(type))
		{
			formatter.Write(";");
		}
		else
		{
			this.WriteTypeViewMembers(formatter, type, "end;");
		}
	}

	/// <summary>
	/// Writes a type name as a link: primitives by their Delphi names, "array of T", "^T",
	/// "var T" and "List&lt;T&gt;".
	/// </summary>
	public override void Type(IFormatter formatter, System.Type typeInfo)
	{
		if (typeInfo.IsArray)
		{
			int rank = typeInfo.GetArrayRank();
			// The rank decides the comma count: a rank-3 array gives new string(',', 2), so
			// "array[,,] of Integer", and a rank-1 array gives "array of Integer".
			formatter.Write((rank > 1) ? "array[" + new string(',', rank - 1) + "] of " : "array of ");
			this.Type(formatter, typeInfo.GetElementType());
		}
		else if (typeInfo.IsPointer || typeInfo.IsByRef)
		{
			// The element type is written recursively, so an int* reads "^Integer" and a by-ref
			// string reads "var string".
			formatter.Write(typeInfo.IsPointer ? "^" : "var ");
			this.Type(formatter, typeInfo.GetElementType());
		}
		else if (typeInfo.IsGenericParameter)
		{
			// A generic parameter such as T is written as its bare name, not as a link.
			formatter.Write(typeInfo.Name);
		}
		else
		{
			// The name is the Delphi name from GetTypeName, so System.Int32 is written as a link
			// reading "Integer".
			this.WriteReference(formatter, GetTypeName(typeInfo), typeInfo);
			if (typeInfo.IsGenericType)
			{
				// The arguments of a constructed generic type follow its name, giving forms such
				// as "List<Integer>".
				this.WriteGenericArguments(formatter, typeInfo.GetGenericArguments());
			}
		}
	}

	/// <summary>
	/// "A = class sealed(B, I)", "I = interface(J)", "R = record", "E = (Red, Green)" or
	/// "D = procedure(a: T) of object".
	/// </summary>
	private void TypeHeader(IFormatter formatter, System.Type type)
	{
		// The visibility bits pick a row of typeAccess, and that row picks the keyword: a nested
		// family type has visibility 4, typeAccess[4] is 4, and memberAccess[4] is "strict
		// protected "; a public or non-public top-level type maps to 0 and gets an empty string.
		formatter.Write(memberAccess[typeAccess[(int) (type.Attributes & TypeAttributes.VisibilityMask)]]);
		this.WriteDeclaration(formatter, GetSimpleName(type.Name));
		// Only an open generic definition lists its type parameters after its name.
		if (type.IsGenericTypeDefinition)
		{
			this.WriteGenericArguments(formatter, type.GetGenericArguments());
		}
		formatter.Write(" = ");
		if (type.IsEnum)
		{
			formatter.Write("(");
			// Only public static fields are listed, which are the enum's named values; the
			// instance value__ field that holds the value is left out.
			FieldInfo[] fields = type.GetFields(BindingFlags.Public | BindingFlags.Static);
			for (int i = 0; i < fields.Length; i++)
			{
				formatter.Write((i > 0) ? ", " : "");
				this.WriteReference(formatter, fields[i].Name, fields[i]);
			}
			formatter.Write(")");
			return;
		}
		if (IsDelegate(type))
		{
			// The delegate's Invoke method supplies the signature: a void return gives
			// "procedure", anything else gives "function" with ": R" from Signature.
			MethodInfo invoke = type.GetMethod("Invoke");
			formatter.Write((invoke.ReturnType == typeof(void)) ? "procedure" : "function");
			this.Signature(formatter, invoke);
			formatter.Write(" of object");
			return;
		}
		// Collects the parent list: for a class its base type, then the interfaces for any kind of
		// type, so a record can read "R = record(I)".
		ArrayList bases = new ArrayList();
		if (type.IsInterface)
		{
			formatter.Write("interface");
		}
		else if (type.IsValueType)
		{
			formatter.Write("record");
		}
		else
		{
			formatter.Write("class");
			formatter.Write(type.IsAbstract ? " abstract" : "");
			formatter.Write(type.IsSealed ? " sealed" : "");
			// Object is left out because it is implied, so a class with no other base and no
			// interfaces gets no parentheses.
			if ((type.BaseType != null) && (type.BaseType != typeof(object)))
			{
				bases.Add(type.BaseType);
			}
		}
		bases.AddRange(TypeInformation.GetInterfaces(type));
		for (int i = 0; i < bases.Count; i++)
		{
			formatter.Write((i == 0) ? "(" : ", ");
			this.Type(formatter, (System.Type) bases[i]);
		}
		// The closing parenthesis is written only when at least one parent was written.
		formatter.Write((bases.Count > 0) ? ")" : "");
	}

	/// <summary>
	/// A declaration reads "public class function M(a: T; var b: T): R; virtual;". With a body it
	/// reads as in an implementation section, "function A.M(a: T; var b: T): R;", without access or
	/// directives. Constructors are named Create.
	/// </summary>
	private void MethodHeader(IFormatter formatter, MethodBase methodBase, bool body)
	{
		this.CustomAttributes(formatter, methodBase, "", true, "[", "]");
		MethodInfo methodInfo = methodBase as MethodInfo;
		// A ConstructorInfo has no MethodInfo, so it gets "constructor "; a void method gets
		// "procedure ", and any other method gets "function ".
		string keyword = (methodInfo == null) ? "constructor " : (methodInfo.ReturnType == typeof(void)) ? "procedure " : "function ";
		if (body)
		{
			// In body form a static method reads "class procedure", and the declaring type
			// qualifies the name, as in "function A.M".
			formatter.Write(methodBase.IsStatic ? "class " + keyword : keyword);
			if (methodBase.DeclaringType != null)
			{
				this.Type(formatter, methodBase.DeclaringType);
				formatter.Write(".");
			}
		}
		else
		{
			// In declaration form MemberStart writes the access keyword and "class " for a static
			// method before the keyword.
			this.MemberStart(formatter, methodBase, keyword);
		}
		// Every ConstructorInfo is named Create, and that includes a static type initializer,
		// which therefore reads "class constructor Create".
		this.WriteDeclaration(formatter, (methodInfo == null) ? "Create" : methodBase.Name);
		if (methodBase.IsGenericMethodDefinition)
		{
			this.WriteGenericArguments(formatter, methodBase.GetGenericArguments());
		}
		this.Signature(formatter, methodBase);
		formatter.Write(";");
		MethodAttributes attributes = methodBase.Attributes;
		// NewSlot marks a method that starts a new virtual slot rather than reusing the base
		// type's slot.
		bool newSlot = (attributes & MethodAttributes.NewSlot) != 0;
		// Interface members and sealed interface implementations take no directives.
		if (!body && methodBase.IsVirtual && !(methodBase.IsFinal && newSlot) && (methodBase.DeclaringType != null) && !methodBase.DeclaringType.IsInterface)
		{
			// A virtual method with a new slot gets " virtual;", and one reusing its slot gets "
			// override;". A sealed override, which is final without a new slot, therefore reads "
			// override; final;", and an abstract one adds " abstract;".
			formatter.Write(newSlot ? " virtual;" : " override;");
			formatter.Write(methodBase.IsAbstract ? " abstract;" : "");
			formatter.Write(methodBase.IsFinal ? " final;" : "");
		}
		this.WriteProperties(formatter, methodBase);
	}

	/// <summary>
	/// Writes the access keyword (none in an interface), "class " for a static member, and the
	/// member keyword.
	/// </summary>
	private void MemberStart(IFormatter formatter, MethodBase accessor, string keyword)
	{
		if ((accessor.DeclaringType == null) || !accessor.DeclaringType.IsInterface)
		{
			// A member with no declaring type, such as a module-level method, still gets its
			// access keyword.
			formatter.Write(memberAccess[(int) (accessor.Attributes & MethodAttributes.MemberAccessMask)]);
		}
		formatter.Write(accessor.IsStatic ? "class " + keyword : keyword);
	}

	/// <summary>
	/// Writes "(a: T; var b: T)" and, for a function, ": R".
	/// </summary>
	private void Signature(IFormatter formatter, MethodBase methodBase)
	{
		// Parameters writes nothing for an empty list, so a parameterless method has no
		// parentheses, as in "procedure Clear;".
		this.Parameters(formatter, methodBase.GetParameters(), "(", ")");
		MethodInfo methodInfo = methodBase as MethodInfo;
		if ((methodInfo != null) && (methodInfo.ReturnType != typeof(void)))
		{
			formatter.Write(": ");
			this.Type(formatter, methodInfo.ReturnType);
		}
	}

	/// <summary>
	/// A by-ref parameter is "var b: T", or "out b: T" when it is only written; an optional one
	/// gets its default value. An empty list writes nothing.
	/// </summary>
	private void Parameters(IFormatter formatter, ParameterInfo[] parameters, string open, string close)
	{
		for (int i = 0; i < parameters.Length; i++)
		{
			// open goes before the first parameter and "; " before each later one, which is how
			// Delphi separates parameters.
			formatter.Write((i == 0) ? open : "; ");
			System.Type type = parameters[i].ParameterType;
			if (type.IsByRef)
			{
				// Only a parameter that is out and not in gets "out "; a ref parameter, or one
				// marked both in and out, gets "var ".
				formatter.Write((parameters[i].IsOut && !parameters[i].IsIn) ? "out " : "var ");
				// The & is stripped so that Type writes the element type; without this the
				// parameter would read "var b: var T".
				type = type.GetElementType();
			}
			formatter.Write(parameters[i].Name + ": ");
			this.Type(formatter, type);
			if (parameters[i].IsOptional)
			{
				// The default value is written by the base writer after the type.
				this.ParameterDefaultValue(formatter, parameters[i]);
			}
		}
		formatter.Write((parameters.Length > 0) ? close : "");
	}

	/// <summary>
	/// The leading local declarations become "var n: T;" lines and the labels a "label"
	/// declaration, before the statements between begin and end.
	/// </summary>
	private void Body(IFormatter formatter, MethodBase methodBase, StatementCollection statements)
	{
		formatter.WriteLine();
		StatementCollection body = new StatementCollection();
		foreach (Statement statement in statements)
		{
			// Only declarations that come before the first other statement become var lines. Once
			// body holds a statement, later declarations stay in it and are written in place by
			// WriteVariableDeclarationStatement.
			if ((body.Count == 0) && (statement is VariableDeclarationStatement))
			{
				this.WriteStatement(formatter, statement);
			}
			else
			{
				body.Add(statement);
			}
		}
		ArrayList labels = new ArrayList();
		// Labels are collected from the remaining statements only, and only after the var lines
		// have been written, so the label line sits between them and begin.
		this.CollectLabels(body, labels);
		if (labels.Count > 0)
		{
			// Two labels give "label L1, L2;"; with no labels the line is left out.
			formatter.Write("label " + string.Join(", ", (string[]) labels.ToArray(typeof(string))) + ";");
			formatter.WriteLine();
		}
		formatter.Write("begin");
		formatter.WriteLine();
		formatter.WriteIndent();
		// The statements are written one level in; the WriteOutdent that follows puts end back in
		// line with begin.
		this.WriteMethodBody(formatter, body, methodBase);
		formatter.WriteOutdent();
		formatter.Write("end;");
	}

	/// <summary>
	/// Gathers each label once, whether it marks a statement or is only the target of a goto.
	/// </summary>
	private void CollectLabels(StatementCollection statements, ArrayList labels)
	{
		foreach (Statement statement in statements)
		{
			GotoStatement gotoStatement = statement as GotoStatement;
			// For a goto, labeled is its target, so a label that is only jumped to still gets
			// declared.
			LabeledStatement labeled = (gotoStatement != null) ? gotoStatement.Label : statement as LabeledStatement;
			ConditionStatement condition = statement as ConditionStatement;
			IterationStatement iteration = statement as IterationStatement;
			TryCatchFinallyStatement tryStatement = statement as TryCatchFinallyStatement;
			SwitchStatement switchStatement = statement as SwitchStatement;
			if (labeled != null)
			{
				// Each label is added once, in the order it is first met.
				if (!labels.Contains(labeled.Label))
				{
					labels.Add(labeled.Label);
				}
				// A goto's target is not searched here. A labeled statement's inner statement is
				// wrapped in a one-item collection so that the same loop can search it.
				if ((gotoStatement == null) && (labeled.Statement != null))
				{
					StatementCollection inner = new StatementCollection();
					inner.Add(labeled.Statement);
					this.CollectLabels(inner, labels);
				}
			}
			else if (condition != null)
			{
				// Both branches are searched so that labels nested in any branch, loop, handler or
				// case go into the single label line.
				this.CollectLabels(condition.TrueStatements, labels);
				this.CollectLabels(condition.FalseStatements, labels);
			}
			else if (iteration != null)
			{
				this.CollectLabels(iteration.Statements, labels);
			}
			else if (tryStatement != null)
			{
				this.CollectLabels(tryStatement.TryStatements, labels);
				foreach (CatchClause clause in tryStatement.CatchClauses)
				{
					this.CollectLabels(clause.Statements, labels);
				}
				this.CollectLabels(tryStatement.FinallyStatements, labels);
			}
			else if (switchStatement != null)
			{
				foreach (SwitchCase switchCase in switchStatement.Cases)
				{
					this.CollectLabels(switchCase.Statements, labels);
				}
			}
		}
	}

	/// <summary>
	/// Writes "keyword", then the statements one level in.
	/// </summary>
	private void WriteSection(IFormatter formatter, string keyword, StatementCollection statements)
	{
		formatter.Write(keyword);
		formatter.WriteLine();
		formatter.WriteIndent();
		this.WriteStatementList(formatter, statements);
		// Outdenting before the caller writes end puts end in line with the keyword.
		formatter.WriteOutdent();
	}

	/// <summary>
	/// Writes "begin … end" with no closing semicolon, which the caller adds as its syntax needs.
	/// </summary>
	private void WriteBlock(IFormatter formatter, StatementCollection statements)
	{
		this.WriteSection(formatter, "begin", statements);
		formatter.Write("end");
	}

	protected override void WriteMethodReturnStatement(IFormatter formatter, MethodReturnStatement statement)
	{
		// Delphi returns a value by assigning Result and then leaving with Exit; a return without
		// a value writes only "Exit;".
		if (statement.Expression != null)
		{
			formatter.Write("Result := ");
			this.WriteExpression(formatter, statement.Expression);
			this.WriteLine(formatter, ";");
		}
		this.WriteLine(formatter, "Exit;");
	}

	protected override void WriteConditionStatement(IFormatter formatter, ConditionStatement statement)
	{
		formatter.Write("if ");
		this.WriteExpression(formatter, statement.Condition);
		formatter.Write(" then ");
		// Each branch is a full block, giving "if c then begin … end else begin … end;". The
		// semicolon comes only after the last block because Delphi allows none before else.
		this.WriteBlock(formatter, statement.TrueStatements);
		if (statement.FalseStatements.Count > 0)
		{
			formatter.Write(" else ");
			this.WriteBlock(formatter, statement.FalseStatements);
		}
		this.WriteLine(formatter, ";");
	}

	/// <summary>
	/// Both catch clauses and a finally block give "try … except … end" nested in "try … finally
	/// … end".
	/// </summary>
	protected override void WriteTryCatchFinallyStatement(IFormatter formatter, TryCatchFinallyStatement statement)
	{
		bool hasCatch = statement.CatchClauses.Count > 0;
		bool hasFinally = statement.FinallyStatements.Count > 0;
		// With both catch clauses and a finally block, an outer "try" opens and indents, and the
		// try…except…end is written inside it. The outdent before finally closes that outer level.
		if (hasCatch && hasFinally)
		{
			this.WriteLine(formatter, "try");
			formatter.WriteIndent();
		}
		this.WriteSection(formatter, "try", statement.TryStatements);
		if (hasCatch)
		{
			this.WriteLine(formatter, "except");
			formatter.WriteIndent();
			foreach (CatchClause clause in statement.CatchClauses)
			{
				// A named clause reads "on E: Exception do begin … end;"; a clause with an empty
				// local name omits "E: ".
				formatter.Write("on " + ((clause.LocalName.Length > 0) ? clause.LocalName + ": " : ""));
				this.WriteTypeReference(formatter, clause.CatchExceptionType);
				formatter.Write(" do ");
				this.WriteBlock(formatter, clause.Statements);
				this.WriteLine(formatter, ";");
			}
			formatter.WriteOutdent();
			this.WriteLine(formatter, "end;");
		}
		if (hasCatch && hasFinally)
		{
			// Matches the WriteIndent above, so finally lines up with the outer try.
			formatter.WriteOutdent();
		}
		if (hasFinally)
		{
			// A finally block alone gives "try … finally … end;".
			this.WriteSection(formatter, "finally", statement.FinallyStatements);
			this.WriteLine(formatter, "end;");
		}
	}

	protected override void WriteAssignStatement(IFormatter formatter, AssignStatement statement)
	{
		this.WriteExpression(formatter, statement.Left);
		formatter.Write(" := ");
		this.WriteExpression(formatter, statement.Right);
		this.WriteLine(formatter, ";");
	}

	/// <summary>
	/// Delphi's for loop only counts, so a for loop is written as its init statement and a while
	/// loop whose body ends with the increment.
	/// </summary>
	protected override void WriteIterationStatement(IFormatter formatter, IterationStatement statement)
	{
		// The body is copied, so adding the increment below leaves the statement's own collection
		// unchanged.
		StatementCollection statements = new StatementCollection();
		statements.AddRange(statement.Statements);
		if (statement.InitStatement != null)
		{
			// The init statement is written on its own line before the loop, so "for (i = 0; i <
			// n; i++)" becomes "i := 0;" followed by a while loop.
			this.WriteStatement(formatter, statement.InitStatement);
		}
		if (statement.IncrementStatement != null)
		{
			// The increment is written as the last statement inside the loop's begin…end.
			statements.Add(statement.IncrementStatement);
		}
		formatter.Write("while ");
		this.WriteExpression(formatter, statement.TestExpression);
		formatter.Write(" do ");
		this.WriteBlock(formatter, statements);
		this.WriteLine(formatter, ";");
	}

	protected override void WriteThrowExceptionStatement(IFormatter formatter, ThrowExceptionStatement statement)
	{
		// A throw is written as "raise" followed by the expression.
		this.WriteKeywordStatement(formatter, "raise", statement.Expression);
	}

	protected override void WriteVariableDeclarationStatement(IFormatter formatter, VariableDeclarationStatement statement)
	{
		// Used for declarations after the first other statement in a body; they appear in place,
		// inline in the statement list.
		formatter.Write("var ");
		this.WriteDeclaration(formatter, statement.Name);
		formatter.Write(": ");
		this.WriteTypeReference(formatter, statement.Type);
		this.WriteLine(formatter, ";");
	}

	protected override void WriteAttachEventStatement(IFormatter formatter, AttachEventStatement statement)
	{
		// Attaching a handler reads "Include(Obj.Click, Handler);" and removing one reads
		// "Exclude(Obj.Click, Handler);".
		this.WriteEventCall(formatter, "Include(", statement.Event, statement.Listener);
	}

	protected override void WriteRemoveEventStatement(IFormatter formatter, RemoveEventStatement statement)
	{
		this.WriteEventCall(formatter, "Exclude(", statement.Event, statement.Listener);
	}

	private void WriteEventCall(IFormatter formatter, string procedure, EventReferenceExpression eventReference, Expression listener)
	{
		formatter.Write(procedure);
		this.WriteExpression(formatter, eventReference);
		formatter.Write(", ");
		this.WriteExpression(formatter, listener);
		this.WriteLine(formatter, ");");
	}

	protected override void WriteGotoStatement(IFormatter formatter, GotoStatement statement)
	{
		this.WriteLine(formatter, "goto " + statement.Label.Label + ";");
	}

	protected override void WriteSwitchStatement(IFormatter formatter, SwitchStatement statement)
	{
		// Each case is written as its test value and a block, giving "case x of 1: begin … end;
		// end;".
		formatter.Write("case ");
		this.WriteExpression(formatter, statement.Expression);
		this.WriteLine(formatter, " of");
		formatter.WriteIndent();
		foreach (SwitchCase switchCase in statement.Cases)
		{
			this.WriteExpression(formatter, switchCase.TestExpression);
			formatter.Write(": ");
			this.WriteBlock(formatter, switchCase.Statements);
			this.WriteLine(formatter, ";");
		}
		formatter.WriteOutdent();
		this.WriteLine(formatter, "end;");
	}

	/// <summary>
	/// "New(array[n] of T)", with the initial values after the size, "New(array[n] of T, (a,
	/// b))".
	/// </summary>
	protected override void WriteArrayCreateExpression(IFormatter formatter, ArrayCreateExpression expression)
	{
		formatter.Write("New(array[");
		this.WriteArraySize(formatter, expression);
		formatter.Write("] of ");
		this.WriteTypeReference(formatter, expression.CreateType);
		if (expression.Initializers.Count > 0)
		{
			// The initializers follow the size in parentheses, after a comma.
			this.WriteList(formatter, ", (", expression.Initializers, ")");
		}
		formatter.Write(")");
	}

	protected override void WriteBaseReferenceExpression(IFormatter formatter, BaseReferenceExpression expression)
	{
		formatter.Write("inherited");
	}

	protected override void WriteAsTypeExpression(IFormatter formatter, AsTypeExpression expression)
	{
		// The parentheses keep "x as T" together when it is used as the target of a member access.
		formatter.Write("(");
		this.WriteExpression(formatter, expression.Expression);
		formatter.Write(" as ");
		this.WriteTypeReference(formatter, expression.TargetType);
		formatter.Write(")");
	}

	protected override void WriteCastExpression(IFormatter formatter, CastExpression expression)
	{
		// A cast is written as a type call, "T(x)".
		this.WriteTypeReference(formatter, expression.TargetType);
		formatter.Write("(");
		this.WriteExpression(formatter, expression.Expression);
		formatter.Write(")");
	}

	/// <summary>
	/// Delphi has no conditional operator; IfThen is the function form.
	/// </summary>
	protected override void WriteConditionExpression(IFormatter formatter, ConditionExpression expression)
	{
		ExpressionCollection arguments = new ExpressionCollection();
		arguments.AddRange(new Expression[] { expression.Condition, expression.TrueExpression, expression.FalseExpression });
		// The three expressions become the arguments in order, as in "IfThen(c, a, b)".
		this.WriteList(formatter, "IfThen(", arguments, ")");
	}

	protected override void WriteDelegateCreateExpression(IFormatter formatter, DelegateCreateExpression expression)
	{
		// A delegate creation becomes the address of the method, "@Obj.Method".
		formatter.Write("@");
		this.WriteMember(formatter, expression.Target, expression.Method.Name, expression.Method);
	}

	protected override void WriteFieldReferenceExpression(IFormatter formatter, FieldReferenceExpression expression)
	{
		this.WriteMember(formatter, expression.Target, expression.Field.Name, expression.Field);
	}

	protected override void WriteArrayIndexerExpression(IFormatter formatter, ArrayIndexerExpression expression)
	{
		this.WriteTargetExpression(formatter, expression.Target);
		this.WriteList(formatter, "[", expression.Indices, "]");
	}

	/// <summary>
	/// A call without arguments has no parentheses, as Delphi writes it.
	/// </summary>
	protected override void WriteMethodInvokeExpression(IFormatter formatter, MethodInvokeExpression expression)
	{
		this.WriteMethodReferenceExpression(formatter, expression.Method);
		if (expression.Parameters.Count > 0)
		{
			this.WriteList(formatter, "(", expression.Parameters, ")");
		}
	}

	protected override void WriteMethodReferenceExpression(IFormatter formatter, MethodReferenceExpression expression)
	{
		// A constructor reference uses the name Create, the same name MethodHeader gives
		// constructors, so calls read "Obj.Create".
		this.WriteMember(formatter, expression.Target, (expression.Method is ConstructorInfo) ? "Create" : expression.Method.Name, expression.Method);
	}

	protected override void WriteEventReferenceExpression(IFormatter formatter, EventReferenceExpression expression)
	{
		this.WriteMember(formatter, expression.Target, expression.Event.Name, expression.Event);
	}

	protected override void WriteObjectCreateExpression(IFormatter formatter, ObjectCreateExpression expression)
	{
		// Object creation reads "T.Create(a, b)", or "T.Create" when there are no arguments.
		this.WriteTypeReference(formatter, expression.CreateType);
		formatter.Write(".Create");
		if (expression.Parameters.Count > 0)
		{
			this.WriteList(formatter, "(", expression.Parameters, ")");
		}
	}

	protected override void WritePropertyReferenceExpression(IFormatter formatter, PropertyReferenceExpression expression)
	{
		this.WriteMember(formatter, expression.Target, expression.Property.Name, expression.Property);
	}

	protected override void WriteThisReferenceExpression(IFormatter formatter, ThisReferenceExpression expression)
	{
		formatter.Write("Self");
	}

	protected override void WriteAddressOfExpression(IFormatter formatter, AddressOfExpression expression)
	{
		formatter.Write("@");
		this.WriteExpression(formatter, expression.Expression);
	}

	protected override void WriteAddressDereferenceExpression(IFormatter formatter, AddressDereferenceExpression expression)
	{
		this.WriteExpression(formatter, expression.Expression);
		// Delphi writes a dereference as a postfix caret, "p^".
		formatter.Write("^");
	}

	protected override void WriteTypeOfExpression(IFormatter formatter, TypeOfExpression expression)
	{
		this.WriteTypeOperator(formatter, "TypeOf", expression.Type);
	}

	protected override void WriteNull(IFormatter formatter)
	{
		formatter.Write("nil");
	}

	/// <summary>
	/// Strings and chars are quoted with '' for a quote and control characters as #13#10;
	/// booleans are True and False. Other values are written as the base writes them.
	/// </summary>
	protected override void WritePrimitiveExpression(IFormatter formatter, PrimitiveExpression expression)
	{
		if ((expression.Value is string) || (expression.Value is char))
		{
			StringBuilder text = new StringBuilder();
			bool quoted = false;
			foreach (char character in expression.Value.ToString())
			{
				if ((character < ' ') == quoted)
				{
					text.Append('\'');
					quoted = !quoted;
				}
				// Quotes open and close as the text moves between printable and control
				// characters. "a'b" followed by CR LF gives: quote, a, '' for the quote, b, a
				// closing quote before #13, then #10, so the result is 'a''b'#13#10.
				text.Append((character < ' ') ? "#" + (int) character : (character == '\'') ? "''" : character.ToString());
			}
			// An empty string gives ''. A quote still open at the end is closed, so a tab followed
			// by x gives #9'x'.
			formatter.Write((text.Length == 0) ? "''" : quoted ? text.Append('\'').ToString() : text.ToString());
		}
		else if (expression.Value is bool)
		{
			formatter.Write(((bool) expression.Value) ? "True" : "False");
		}
		else
		{
			base.WritePrimitiveExpression(formatter, expression);
		}
	}

	protected override void WriteUnaryOperator(IFormatter formatter, UnaryOperatorType operatorType)
	{
		formatter.Write((operatorType == UnaryOperatorType.Not) ? "not " : "-");
	}

	/// <summary>
	/// A division of integers is "div"; "/" always gives a real in Delphi.
	/// </summary>
	protected override void WriteBinaryOperatorExpression(IFormatter formatter, BinaryOperatorExpression expression)
	{
		if (this.IsIntegerDivision(expression))
		{
			this.WriteOperation(formatter, expression.Left, " div ", expression.Right);
			return;
		}
		base.WriteBinaryOperatorExpression(formatter, expression);
	}

	protected override void WriteBinaryOperator(IFormatter formatter, BinaryOperatorType operatorType)
	{
		// Delphi uses one word for each bitwise and Boolean pair, chosen by operand type, so
		// BitwiseAnd and BooleanAnd both give "and". Identity and value equality both give "=".
		switch (operatorType)
		{
			case BinaryOperatorType.Modulus: formatter.Write("mod"); break;
			case BinaryOperatorType.ShiftLeft: formatter.Write("shl"); break;
			case BinaryOperatorType.ShiftRight: formatter.Write("shr"); break;
			case BinaryOperatorType.Assign: formatter.Write(":="); break;
			case BinaryOperatorType.IdentityInequality: formatter.Write("<>"); break;
			case BinaryOperatorType.IdentityEquality:
			case BinaryOperatorType.ValueEquality: formatter.Write("="); break;
			case BinaryOperatorType.BitwiseOr:
			case BinaryOperatorType.BooleanOr: formatter.Write("or"); break;
			case BinaryOperatorType.BitwiseAnd:
			case BinaryOperatorType.BooleanAnd: formatter.Write("and"); break;
			case BinaryOperatorType.BitwiseExclusiveOr: formatter.Write("xor"); break;
			// Any other operator is written as the base writer writes it.
			default: base.WriteBinaryOperator(formatter, operatorType); break;
		}
	}

	/// <summary>
	/// Writes "target.Name" with the name linked to the member. A static member's target is its
	/// type; a call through inherited reads "inherited Name", without the dot.
	/// </summary>
	private void WriteMember(IFormatter formatter, Expression target, string name, MemberInfo member)
	{
		if (target is BaseReferenceExpression)
		{
			formatter.Write("inherited ");
		}
		else
		{
			this.WriteTargetExpression(formatter, target);
			formatter.Write(".");
		}
		this.WriteReference(formatter, name, member);
	}

	private static bool IsDelegate(System.Type type)
	{
		return (type.BaseType == typeof(MulticastDelegate)) || (type.BaseType == typeof(Delegate));
	}

	/// <summary>
	/// The Delphi name of a primitive type, else the type's name without its generic arity.
	/// </summary>
	private static string GetTypeName(System.Type type)
	{
		// Only these exact full names are mapped; System.Int32 gives "Integer", while
		// System.Decimal or a constructed generic falls through to its simple name.
		switch (type.FullName)
		{
			case "System.Object": return "TObject";
			case "System.String": return "string";
			case "System.Boolean": return "Boolean";
			case "System.Char": return "Char";
			case "System.SByte": return "ShortInt";
			case "System.Byte": return "Byte";
			case "System.Int16": return "SmallInt";
			case "System.UInt16": return "Word";
			case "System.Int32": return "Integer";
			case "System.UInt32": return "Cardinal";
			case "System.Int64": return "Int64";
			case "System.UInt64": return "UInt64";
			case "System.Single": return "Single";
			case "System.Double": return "Double";
		}
		return GetSimpleName(type.Name);
	}
}
