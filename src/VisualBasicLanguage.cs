using System;
using System.Collections;
using System.Reflection;

using Reflector.CodeModel;
using Reflector.ComponentModel;
using Reflector.Library;
using Reflector.Reflection;

/// <summary>
/// Writes declarations and decompiled bodies in Visual Basic syntax. Declared names are bold,
/// types and members are references; declarations end without a line break, and every
/// statement ends with one.
/// </summary>
public class VisualBasicLanguage : LanguageWriter
{
	/// <summary>
	/// Indexed by MethodAttributes.MemberAccessMask (the same values as FieldAccessMask).
	/// </summary>
	private static readonly string[] memberAccess = { "Private", "Private", "Private Protected", "Friend", "Protected", "Protected Friend", "Public" };

	/// <summary>
	/// Indexed by TypeAttributes.VisibilityMask.
	/// </summary>
	private static readonly string[] typeAccess = { "Friend", "Public", "Public", "Private", "Protected", "Friend", "Private Protected", "Protected Friend" };

	/// <summary>
	/// Types with a keyword of their own, keyed by full name so that a type from another loaded
	/// copy of the framework gets its keyword too.
	/// </summary>
	private static readonly Hashtable keywords = new Hashtable
	{
		{ "System.Object", "Object" }, { "System.String", "String" }, { "System.Boolean", "Boolean" },
		{ "System.Char", "Char" }, { "System.SByte", "SByte" }, { "System.Byte", "Byte" },
		{ "System.Int16", "Short" }, { "System.UInt16", "UShort" }, { "System.Int32", "Integer" },
		{ "System.UInt32", "UInteger" }, { "System.Int64", "Long" }, { "System.UInt64", "ULong" },
		{ "System.Single", "Single" }, { "System.Double", "Double" }, { "System.Decimal", "Decimal" },
		{ "System.DateTime", "Date" }
	};

	public VisualBasicLanguage()
	{
	}

	/// <summary>
	/// Writes only the opening "Namespace N" line; no End Namespace line is written here.
	/// </summary>
	public override void NamespaceDeclaration(IFormatter formatter, NamespaceInfo namespaceInfo)
	{
		formatter.Write("Namespace ");
		this.WriteDeclaration(formatter, namespaceInfo.Name);
	}

	/// <summary>
	/// Writes only the header: attributes, modifiers, name and the Inherits and Implements lines.
	/// It writes no members and no End line; WriteTypeView adds those for the outline.
	/// </summary>
	public override void TypeDeclaration(IFormatter formatter, System.Type typeInfo)
	{
		this.TypeHeader(formatter, typeInfo);
		this.WriteProperties(formatter, typeInfo);
	}

	/// <summary>
	/// A type of the outline with its visible members, closed by its End line. A delegate is one
	/// line and has no body.
	/// </summary>
	protected override void WriteTypeView(IFormatter formatter, System.Type type)
	{
		this.TypeHeader(formatter, type);
		// A delegate's whole declaration is the Delegate line that TypeHeader already wrote, so
		// nothing follows it.
		if (!IsDelegate(type))
		{
			// The closing line matches the opening word, e.g. a structure closes with "End
			// Structure".
			this.WriteTypeViewMembers(formatter, type, "End " + TypeKind(type));
		}
	}

	/// <summary>
	/// A type name as a link: keywords for the built-in types, "(Of T)" for generics, "T()" for
	/// arrays. By-ref types are written as their element type, since ByRef belongs to the
	/// parameter; VB has no pointers, so a pointer is marked with "*".
	/// </summary>
	public override void Type(IFormatter formatter, System.Type typeInfo)
	{
		// The element type is written first, so suffixes stack outward: int[][] has element int[],
		// which writes "Integer()", and then one more "()" gives "Integer()()".
		if (typeInfo.HasElementType)
		{
			this.Type(formatter, typeInfo.GetElementType());
			if (typeInfo.IsPointer)
			{
				formatter.Write("*");
			}
			else if (typeInfo.IsArray)
			{
				// The parentheses hold rank minus one commas: a rank-1 array gives "()", a rank-3
				// array gives "(,,)". A by-ref type passes both tests and adds nothing after its
				// element type.
				formatter.Write("(" + new string(',', typeInfo.GetArrayRank() - 1) + ")");
			}
		}
		else if (typeInfo.IsGenericParameter)
		{
			// Generic parameters are written as plain names, not as links.
			formatter.Write(typeInfo.Name);
		}
		else
		{
			// Appending the empty string turns a null FullName into "", since a Hashtable lookup
			// throws on a null key; "" matches no keyword.
			string name = (string) keywords[typeInfo.FullName + string.Empty];
			// The link shows the keyword, or else GetSimpleName of the metadata name, e.g.
			// System.Int32 appears as Integer.
			formatter.WriteReference((name != null) ? name : GetSimpleName(typeInfo.Name), typeInfo.FullName, typeInfo);
			if (typeInfo.IsGenericType)
			{
				// The type arguments follow the name, e.g. a list of Int32 ends in "(Of Integer)".
				this.WriteGenericArguments(formatter, typeInfo.GetGenericArguments());
			}
		}
	}

	public override void ConstructorDeclaration(IFormatter formatter, ConstructorInfo constructorInfo)
	{
		// Attributes come first, inside the "<" and ">" passed here; every declaration in this
		// class passes the same pair.
		this.CustomAttributes(formatter, constructorInfo, string.Empty, true, "<", ">");
		this.MethodModifiers(formatter, constructorInfo);
		formatter.Write("Sub ");
		// VB names every constructor New, whatever its metadata name is.
		this.WriteDeclaration(formatter, "New");
		this.Parameters(formatter, constructorInfo.GetParameters());
		this.WriteProperties(formatter, constructorInfo);
	}

	public override void ConstructorDeclaration(IFormatter formatter, ConstructorInfo constructorInfo, StatementCollection statements)
	{
		this.ConstructorDeclaration(formatter, constructorInfo);
		// Writes the declaration line, then the body, then End Sub.
		this.Body(formatter, statements, constructorInfo, "End Sub");
	}

	public override void MethodDeclaration(IFormatter formatter, MethodInfo methodInfo)
	{
		this.CustomAttributes(formatter, methodInfo, string.Empty, true, "<", ">");
		this.MethodModifiers(formatter, methodInfo);
		this.Signature(formatter, methodInfo);
		this.WriteProperties(formatter, methodInfo);
	}

	public override void MethodDeclaration(IFormatter formatter, MethodInfo methodInfo, StatementCollection statements)
	{
		this.MethodDeclaration(formatter, methodInfo);
		// A method that returns System.Void is a Sub and closes with End Sub; any other method is
		// a Function.
		this.Body(formatter, statements, methodInfo, IsSub(methodInfo) ? "End Sub" : "End Function");
	}

	public override void EventDeclaration(IFormatter formatter, EventInfo eventInfo)
	{
		this.CustomAttributes(formatter, eventInfo, string.Empty, true, "<", ">");
		// Events carry no access of their own, so the add accessor's modifiers stand in for them;
		// an event with no add accessor gets no modifiers.
		MethodInfo addMethod = eventInfo.GetAddMethod(true);
		if (addMethod != null)
		{
			this.MethodModifiers(formatter, addMethod);
		}
		formatter.Write("Event ");
		this.WriteDeclaration(formatter, eventInfo.Name);
		formatter.Write(" As ");
		this.Type(formatter, eventInfo.EventHandlerType);
		this.WriteProperties(formatter, eventInfo);
	}

	public override void PropertyDeclaration(IFormatter formatter, PropertyInfo propertyInfo)
	{
		this.CustomAttributes(formatter, propertyInfo, string.Empty, true, "<", ">");
		// Modifiers come from the getter, or from the setter when there is no getter.
		MethodInfo accessor = propertyInfo.GetGetMethod(true);
		if (accessor == null)
		{
			accessor = propertyInfo.GetSetMethod(true);
		}
		if (accessor != null)
		{
			this.MethodModifiers(formatter, accessor);
		}
		// A property with both accessors gets neither ReadOnly nor WriteOnly.
		if (!propertyInfo.CanWrite)
		{
			formatter.Write("ReadOnly ");
		}
		else if (!propertyInfo.CanRead)
		{
			formatter.Write("WriteOnly ");
		}
		formatter.Write("Property ");
		this.WriteDeclaration(formatter, propertyInfo.Name);
		ParameterInfo[] indexParameters = propertyInfo.GetIndexParameters();
		// Only indexed properties get a parameter list; a plain property gets no "()".
		if (indexParameters.Length > 0)
		{
			this.Parameters(formatter, indexParameters);
		}
		formatter.Write(" As ");
		this.Type(formatter, propertyInfo.PropertyType);
		this.WriteProperties(formatter, propertyInfo);
	}

	/// <summary>
	/// An enum member is written as "Name = value"; other fields as "Public Shared ReadOnly f As
	/// T", constants as "Public Const f As T = value".
	/// </summary>
	public override void FieldDeclaration(IFormatter formatter, FieldInfo fieldInfo)
	{
		this.CustomAttributes(formatter, fieldInfo, string.Empty, true, "<", ">");
		// Enum members are literal fields declared in an enum type; they get no access word, no
		// Const and no As clause, e.g. just "Red = 1".
		bool isEnumMember = fieldInfo.IsLiteral && (fieldInfo.DeclaringType != null) && fieldInfo.DeclaringType.IsEnum;
		if (!isEnumMember)
		{
			// FieldAccessMask uses the same values as MemberAccessMask, so one table serves both,
			// e.g. a public field (6) gives "Public".
			formatter.Write(memberAccess[(int) (fieldInfo.Attributes & FieldAttributes.FieldAccessMask)] + " ");
			if (fieldInfo.IsLiteral)
			{
				formatter.Write("Const ");
			}
			else
			{
				// Both words may appear: a static readonly field gives "Shared ReadOnly ", and a
				// plain instance field gets neither.
				formatter.Write((fieldInfo.IsStatic ? "Shared " : string.Empty) + (fieldInfo.IsInitOnly ? "ReadOnly " : string.Empty));
			}
		}
		this.WriteDeclaration(formatter, fieldInfo.Name);
		if (!isEnumMember)
		{
			formatter.Write(" As ");
			this.Type(formatter, fieldInfo.FieldType);
		}
		this.FieldInitialValue(formatter, fieldInfo, " = ");
		this.WriteProperties(formatter, fieldInfo);
	}

	/// <summary>
	/// "Public NotInheritable Class A(Of T)", then the Inherits and Implements lines indented
	/// below it; a delegate as "Public Delegate Function D(...) As R".
	/// </summary>
	private void TypeHeader(IFormatter formatter, System.Type type)
	{
		this.CustomAttributes(formatter, type, string.Empty, true, "<", ">");
		// Nested visibilities index the same table: a nested public type (2) is Public, a
		// top-level non-public type (0) is Friend, and a nested private type (3) is Private.
		formatter.Write(typeAccess[(int) (type.Attributes & TypeAttributes.VisibilityMask)] + " ");
		if (IsDelegate(type))
		{
			formatter.Write("Delegate ");
			// A delegate is written as its Invoke signature, under the delegate's own name and
			// with its generic arguments.
			this.Signature(formatter, type.GetMethod("Invoke"), type);
			return;
		}
		if (type.IsClass)
		{
			// Only classes get these words; structures and enums are sealed in metadata but take
			// neither. A sealed class is checked first, so a class that is both abstract and
			// sealed gets NotInheritable.
			formatter.Write(type.IsSealed ? "NotInheritable " : (type.IsAbstract ? "MustInherit " : string.Empty));
		}
		formatter.Write(TypeKind(type) + " ");
		this.WriteDeclaration(formatter, GetSimpleName(type.Name));
		if (type.IsGenericTypeDefinition)
		{
			this.WriteGenericArguments(formatter, type.GetGenericArguments());
		}
		// The underlying type is written only when it is not Integer, VB's default, e.g. "Enum E
		// As Byte".
		if (type.IsEnum && (Enum.GetUnderlyingType(type).FullName != "System.Int32"))
		{
			formatter.Write(" As ");
			this.Type(formatter, Enum.GetUnderlyingType(type));
		}

		// Only classes show an Inherits base, and a base of Object is left out because it is
		// implied.
		System.Type baseType = type.IsClass ? type.BaseType : null;
		if ((baseType != null) && (baseType.FullName == "System.Object"))
		{
			baseType = null;
		}
		System.Type[] interfaces = TypeInformation.GetInterfaces(type);
		// The clause lines are indented one level below the header; with no base and no interfaces
		// the header stays on one line.
		if ((baseType != null) || (interfaces.Length > 0))
		{
			formatter.WriteLine();
			formatter.WriteIndent();
			if (baseType != null)
			{
				formatter.Write("Inherits ");
				this.Type(formatter, baseType);
				if (interfaces.Length > 0)
				{
					// The base and the interfaces go on separate lines, both at the same indent.
					formatter.WriteLine();
				}
			}
			if (interfaces.Length > 0)
			{
				// An interface lists its base interfaces with Inherits, and a class or structure
				// lists its interfaces with Implements; either way they share one comma-separated
				// line.
				formatter.Write(type.IsInterface ? "Inherits " : "Implements ");
				for (int i = 0; i < interfaces.Length; i++)
				{
					formatter.Write((i > 0) ? ", " : string.Empty);
					this.Type(formatter, interfaces[i]);
				}
			}
			formatter.WriteOutdent();
		}
	}

	/// <summary>
	/// The word that opens and ("End " + word) closes the type.
	/// </summary>
	private static string TypeKind(System.Type type)
	{
		if (type.IsEnum)
		{
			return "Enum";
		}
		if (type.IsInterface)
		{
			return "Interface";
		}
		// A value type that is not an enum is a Structure; anything else reaching this point is a
		// Class.
		return type.IsValueType ? "Structure" : "Class";
	}

	private static bool IsDelegate(System.Type type)
	{
		// MulticastDelegate derives from Delegate but is an ordinary class, so it is excluded.
		// IsSubclassOf is false for a type compared with itself, so Delegate is excluded as well.
		return type.IsSubclassOf(typeof(Delegate)) && (type != typeof(MulticastDelegate));
	}

	private static bool IsSub(MethodInfo methodInfo)
	{
		// The return type is compared by full name, matching how the keyword table is keyed.
		return methodInfo.ReturnType.FullName == "System.Void";
	}

	/// <summary>
	/// "Sub M(Of T)(...)" or "Function M(...) As R", named after the method, or after the
	/// delegate type when one is given.
	/// </summary>
	private void Signature(IFormatter formatter, MethodInfo methodInfo, System.Type delegateType = null)
	{
		formatter.Write(IsSub(methodInfo) ? "Sub " : "Function ");
		this.WriteDeclaration(formatter, GetSimpleName((delegateType != null) ? delegateType.Name : methodInfo.Name));
		// A delegate's generic arguments come from the delegate type, since its Invoke method is
		// not generic itself.
		System.Type[] genericArguments = (delegateType != null) ? delegateType.GetGenericArguments() : methodInfo.GetGenericArguments();
		if (genericArguments.Length > 0)
		{
			this.WriteGenericArguments(formatter, genericArguments);
		}
		// The parameter list is always written, so a method without parameters gets "()".
		this.Parameters(formatter, methodInfo.GetParameters());
		if (!IsSub(methodInfo))
		{
			formatter.Write(" As ");
			this.Type(formatter, methodInfo.ReturnType);
		}
	}

	/// <summary>
	/// Interface members take no modifiers; others get their access, Shared, and the overriding
	/// keywords: a new virtual slot is Overridable, a reused one Overrides.
	/// </summary>
	private void MethodModifiers(IFormatter formatter, MethodBase methodBase)
	{
		// In metadata, interface members are marked public and abstract, so writing their flags
		// would add Public MustOverride, which VB does not use inside an interface.
		if ((methodBase.DeclaringType != null) && methodBase.DeclaringType.IsInterface)
		{
			return;
		}
		formatter.Write(memberAccess[(int) (methodBase.Attributes & MethodAttributes.MemberAccessMask)] + " ");
		if (methodBase.IsStatic)
		{
			formatter.Write("Shared ");
		}
		// Examples: an abstract method is MustOverride; a virtual method in a new slot is
		// Overridable; a virtual method reusing a slot is Overrides; a sealed override (virtual,
		// final, no new slot) is NotOverridable Overrides. A final virtual method in a new slot,
		// as an implicit interface implementation is, gets none of these words.
		bool newSlot = (methodBase.Attributes & MethodAttributes.NewSlot) != 0;
		if (methodBase.IsAbstract)
		{
			formatter.Write("MustOverride ");
		}
		else if (methodBase.IsVirtual && !methodBase.IsFinal)
		{
			formatter.Write(newSlot ? "Overridable " : "Overrides ");
		}
		else if (methodBase.IsVirtual && !newSlot)
		{
			formatter.Write("NotOverridable Overrides ");
		}
	}

	protected override void WriteGenericArguments(IFormatter formatter, System.Type[] arguments)
	{
		// Two arguments give "(Of K, V)", each written through Type, so nested generics and
		// keywords work too.
		formatter.Write("(Of ");
		for (int i = 0; i < arguments.Length; i++)
		{
			formatter.Write((i > 0) ? ", " : string.Empty);
			this.Type(formatter, arguments[i]);
		}
		formatter.Write(")");
	}

	/// <summary>
	/// "(ByVal a As T, ByRef b As T)", with Optional and its default, ParamArray and &lt;Out&gt;.
	/// </summary>
	private void Parameters(IFormatter formatter, ParameterInfo[] parameters)
	{
		formatter.Write("(");
		for (int i = 0; i < parameters.Length; i++)
		{
			ParameterInfo parameter = parameters[i];
			formatter.Write((i > 0) ? ", " : string.Empty);
			// Modifiers are written in the order Optional, ParamArray, then ByRef or ByVal.
			if (parameter.IsOptional)
			{
				formatter.Write("Optional ");
			}
			if (parameter.IsDefined(typeof(ParamArrayAttribute), false))
			{
				formatter.Write("ParamArray ");
			}
			// ByRef is taken from the by-ref parameter type, and Type then writes only the element
			// type, e.g. "ByRef x As Integer".
			if (parameter.ParameterType.IsByRef)
			{
				// An out parameter is written as ByRef marked with the <Out> attribute.
				formatter.Write(parameter.IsOut ? "<Out> ByRef " : "ByRef ");
			}
			else
			{
				formatter.Write("ByVal ");
			}
			formatter.Write(parameter.Name + " As ");
			this.Type(formatter, parameter.ParameterType);
			if (parameter.IsOptional)
			{
				// The default value follows the type, written by ParameterDefaultValue.
				this.ParameterDefaultValue(formatter, parameter);
			}
		}
		formatter.Write(")");
	}

	/// <summary>
	/// The body below the declaration, indented, and the End line.
	/// </summary>
	private void Body(IFormatter formatter, StatementCollection statements, MethodBase methodBase, string end)
	{
		// The statements start on a new line, one level in. The End keyword is written after the
		// outdent and without a line break, like a declaration.
		formatter.WriteLine();
		formatter.WriteIndent();
		this.WriteMethodBody(formatter, statements, methodBase);
		formatter.WriteOutdent();
		formatter.Write(end);
	}

	/// <summary>
	/// An indented block of statements.
	/// </summary>
	private void Block(IFormatter formatter, StatementCollection statements)
	{
		formatter.WriteIndent();
		this.WriteStatementList(formatter, statements);
		formatter.WriteOutdent();
	}

	/// <summary>
	/// Writes the keyword, then the expression when one is given, and always ends the line; most
	/// statements finish through here.
	/// </summary>
	private void Line(IFormatter formatter, string keyword, Expression expression)
	{
		formatter.Write(keyword);
		if (expression != null)
		{
			this.WriteExpression(formatter, expression);
		}
		formatter.WriteLine();
	}

	protected override void WriteCommentStatement(IFormatter formatter, CommentStatement statement)
	{
		formatter.Write("' " + statement.Comment.Text);
		formatter.WriteLine();
	}

	protected override void WriteMethodReturnStatement(IFormatter formatter, MethodReturnStatement statement)
	{
		// A bare Return is written without a trailing space.
		this.Line(formatter, (statement.Expression != null) ? "Return " : "Return", statement.Expression);
	}

	protected override void WriteConditionStatement(IFormatter formatter, ConditionStatement statement)
	{
		formatter.Write("If ");
		this.WriteExpression(formatter, statement.Condition);
		// "Then" stays on the If line, and the true branch is indented below it.
		this.Line(formatter, " Then", null);
		this.Block(formatter, statement.TrueStatements);
		// Else is written only when the false branch has statements.
		if (statement.FalseStatements.Count > 0)
		{
			this.Line(formatter, "Else", null);
			this.Block(formatter, statement.FalseStatements);
		}
		this.Line(formatter, "End If", null);
	}

	protected override void WriteTryCatchFinallyStatement(IFormatter formatter, TryCatchFinallyStatement statement)
	{
		this.Line(formatter, "Try", null);
		this.Block(formatter, statement.TryStatements);
		foreach (CatchClause clause in statement.CatchClauses)
		{
			formatter.Write("Catch");
			// A catch with no variable name writes only "Catch", and a catch with no exception
			// type leaves out the As clause.
			if (clause.LocalName.Length > 0)
			{
				formatter.Write(" " + clause.LocalName);
			}
			if (clause.CatchExceptionType != null)
			{
				formatter.Write(" As ");
				this.WriteTypeReference(formatter, clause.CatchExceptionType);
			}
			formatter.WriteLine();
			this.Block(formatter, clause.Statements);
		}
		// Finally is written only when it has statements.
		if (statement.FinallyStatements.Count > 0)
		{
			this.Line(formatter, "Finally", null);
			this.Block(formatter, statement.FinallyStatements);
		}
		this.Line(formatter, "End Try", null);
	}

	protected override void WriteAssignStatement(IFormatter formatter, AssignStatement statement)
	{
		this.WriteExpression(formatter, statement.Left);
		// The right side follows " = " and ends the line, e.g. "x = 1".
		this.Line(formatter, " = ", statement.Right);
	}

	protected override void WriteExpressionStatement(IFormatter formatter, ExpressionStatement statement)
	{
		this.Line(formatter, string.Empty, statement.Expression);
	}

	/// <summary>
	/// A while loop is "Do While c ... Loop". VB's For cannot hold an arbitrary test and step, so
	/// a for loop is written as its init, then the Do loop with the step at the end of its body.
	/// </summary>
	protected override void WriteIterationStatement(IFormatter formatter, IterationStatement statement)
	{
		if (statement.InitStatement != null)
		{
			// The init statement is written once, before the loop, as a statement of its own.
			this.WriteStatement(formatter, statement.InitStatement);
		}
		this.Line(formatter, "Do While ", statement.TestExpression);
		formatter.WriteIndent();
		this.WriteStatementList(formatter, statement.Statements);
		if (statement.IncrementStatement != null)
		{
			// The step is the last statement inside the loop, so each pass runs it after the body,
			// as a for loop does.
			this.WriteStatement(formatter, statement.IncrementStatement);
		}
		formatter.WriteOutdent();
		this.Line(formatter, "Loop", null);
	}

	protected override void WriteThrowExceptionStatement(IFormatter formatter, ThrowExceptionStatement statement)
	{
		this.Line(formatter, (statement.Expression != null) ? "Throw " : "Throw", statement.Expression);
	}

	protected override void WriteVariableDeclarationStatement(IFormatter formatter, VariableDeclarationStatement statement)
	{
		formatter.Write("Dim ");
		// Only the name and the type are written; an initial value is assigned by a later
		// statement.
		this.WriteDeclaration(formatter, statement.Name);
		formatter.Write(" As ");
		this.WriteTypeReference(formatter, statement.Type);
		formatter.WriteLine();
	}

	protected override void WriteAttachEventStatement(IFormatter formatter, AttachEventStatement statement)
	{
		this.EventHandlerLine(formatter, "AddHandler ", statement.Event, statement.Listener);
	}

	protected override void WriteRemoveEventStatement(IFormatter formatter, RemoveEventStatement statement)
	{
		this.EventHandlerLine(formatter, "RemoveHandler ", statement.Event, statement.Listener);
	}

	private void EventHandlerLine(IFormatter formatter, string keyword, EventReferenceExpression eventReference, Expression listener)
	{
		formatter.Write(keyword);
		this.WriteExpression(formatter, eventReference);
		// For example "AddHandler obj.Click, handler".
		this.Line(formatter, ", ", listener);
	}

	protected override void WriteGotoStatement(IFormatter formatter, GotoStatement statement)
	{
		// The target label's text is written as given.
		this.Line(formatter, "GoTo " + statement.Label.Label, null);
	}

	/// <summary>
	/// The cases have no default and end in a GoTo or Return, so none needs an Exit Select.
	/// </summary>
	protected override void WriteSwitchStatement(IFormatter formatter, SwitchStatement statement)
	{
		this.Line(formatter, "Select Case ", statement.Expression);
		formatter.WriteIndent();
		foreach (SwitchCase switchCase in statement.Cases)
		{
			// Each case gets one Case line with its test, and its block sits one level below it,
			// two levels below Select Case.
			this.Line(formatter, "Case ", switchCase.TestExpression);
			this.Block(formatter, switchCase.Statements);
		}
		formatter.WriteOutdent();
		this.Line(formatter, "End Select", null);
	}

	/// <summary>
	/// "New T(n - 1) {}", since VB gives the upper bound rather than the length.
	/// </summary>
	protected override void WriteArrayCreateExpression(IFormatter formatter, ArrayCreateExpression expression)
	{
		formatter.Write("New ");
		this.WriteTypeReference(formatter, expression.CreateType);
		formatter.Write("(");
		if (expression.SizeExpression != null)
		{
			this.WriteExpression(formatter, expression.SizeExpression);
			// A size n is written as "New Integer(n - 1) {...}". With no size the parentheses stay
			// empty, and the initializers give the elements.
			formatter.Write(" - 1");
		}
		this.WriteList(formatter, ") {", expression.Initializers, "}");
	}

	protected override void WriteBaseReferenceExpression(IFormatter formatter, BaseReferenceExpression expression)
	{
		formatter.Write("MyBase");
	}

	/// <summary>
	/// A comparison with Nothing is written with Is and IsNot, since "=" is not defined for
	/// references. A division of integers is "\"; "/" always gives a floating-point number.
	/// </summary>
	protected override void WriteBinaryOperatorExpression(IFormatter formatter, BinaryOperatorExpression expression)
	{
		bool identity = (expression.Operator == BinaryOperatorType.IdentityEquality) || (expression.Operator == BinaryOperatorType.IdentityInequality);
		// This applies only when one side is a null literal; other reference comparisons go to the
		// base writer.
		if (identity && (IsNothing(expression.Left) || IsNothing(expression.Right)))
		{
			this.WriteOperation(formatter, expression.Left, (expression.Operator == BinaryOperatorType.IdentityEquality) ? " Is " : " IsNot ", expression.Right);
		}
		else if (this.IsIntegerDivision(expression))
		{
			this.WriteOperation(formatter, expression.Left, " \\ ", expression.Right);
		}
		else
		{
			base.WriteBinaryOperatorExpression(formatter, expression);
		}
	}

	private static bool IsNothing(Expression expression)
	{
		PrimitiveExpression primitive = expression as PrimitiveExpression;
		return (primitive != null) && (primitive.Value == null);
	}

	protected override void WriteBinaryOperator(IFormatter formatter, BinaryOperatorType operatorType)
	{
		switch (operatorType)
		{
			// Operators that VB spells differently are written here; any other operator is written
			// by the base writer.
			case BinaryOperatorType.Modulus:
				formatter.Write("Mod");
				break;
			// Reference comparisons that do not involve Nothing use the same signs as value
			// comparisons, "<>" and "=".
			case BinaryOperatorType.IdentityInequality:
				formatter.Write("<>");
				break;
			case BinaryOperatorType.IdentityEquality:
			case BinaryOperatorType.ValueEquality:
				formatter.Write("=");
				break;
			case BinaryOperatorType.BitwiseOr:
				formatter.Write("Or");
				break;
			case BinaryOperatorType.BitwiseAnd:
				formatter.Write("And");
				break;
			case BinaryOperatorType.BitwiseExclusiveOr:
				formatter.Write("Xor");
				break;
			// The Boolean operators map to the short-circuit OrElse and AndAlso, which keep the
			// right side unevaluated when the left decides; Or and And are kept for the bitwise
			// forms.
			case BinaryOperatorType.BooleanOr:
				formatter.Write("OrElse");
				break;
			case BinaryOperatorType.BooleanAnd:
				formatter.Write("AndAlso");
				break;
			default:
				base.WriteBinaryOperator(formatter, operatorType);
				break;
		}
	}

	protected override void WriteUnaryOperator(IFormatter formatter, UnaryOperatorType operatorType)
	{
		// Any operator other than Not is written as negation, "-".
		formatter.Write((operatorType == UnaryOperatorType.Not) ? "Not " : "-");
	}

	/// <summary>
	/// Strings double their quotes, a char is "c"c, and booleans are True and False; the rest as
	/// the base writes them.
	/// </summary>
	protected override void WritePrimitiveExpression(IFormatter formatter, PrimitiveExpression expression)
	{
		object value = expression.Value;
		if ((value is string) || (value is char))
		{
			// A quote inside the value is doubled: the text He said "hi" becomes "He said ""hi""",
			// and the char a becomes "a"c.
			formatter.Write("\"" + value.ToString().Replace("\"", "\"\"") + "\"" + ((value is char) ? "c" : string.Empty));
		}
		else if (value is bool)
		{
			formatter.Write(((bool) value) ? "True" : "False");
		}
		else
		{
			base.WritePrimitiveExpression(formatter, expression);
		}
	}

	protected override void WriteAsTypeExpression(IFormatter formatter, AsTypeExpression expression)
	{
		// An as-cast gives Nothing when it fails, as TryCast does; a plain cast throws, as CType
		// does.
		this.Conversion(formatter, "TryCast(", expression.Expression, expression.TargetType);
	}

	protected override void WriteCastExpression(IFormatter formatter, CastExpression expression)
	{
		this.Conversion(formatter, "CType(", expression.Expression, expression.TargetType);
	}

	private void Conversion(IFormatter formatter, string keyword, Expression expression, Reflector.CodeModel.TypeReference targetType)
	{
		formatter.Write(keyword);
		this.WriteExpression(formatter, expression);
		formatter.Write(", ");
		this.WriteTypeReference(formatter, targetType);
		formatter.Write(")");
	}

	protected override void WriteConditionExpression(IFormatter formatter, ConditionExpression expression)
	{
		// The three-argument If evaluates only the chosen branch, like the conditional operator;
		// IIf would evaluate both branches.
		formatter.Write("If(");
		this.WriteExpression(formatter, expression.Condition);
		formatter.Write(", ");
		this.WriteExpression(formatter, expression.TrueExpression);
		formatter.Write(", ");
		this.WriteExpression(formatter, expression.FalseExpression);
		formatter.Write(")");
	}

	protected override void WriteDelegateCreateExpression(IFormatter formatter, DelegateCreateExpression expression)
	{
		formatter.Write("New ");
		this.WriteTypeReference(formatter, expression.DelegateType);
		// For example "New EventHandler(AddressOf Me.OnClick)".
		formatter.Write("(AddressOf ");
		this.MemberAccess(formatter, expression.Target, expression.Method);
		formatter.Write(")");
	}

	/// <summary>
	/// "target.Member", the member as a link; without a target just the member.
	/// </summary>
	private void MemberAccess(IFormatter formatter, Expression target, MemberInfo member)
	{
		if (target != null)
		{
			this.WriteTargetExpression(formatter, target);
			formatter.Write(".");
		}
		// The link shows the bare member name and carries the qualified text from
		// MemberInformation.
		formatter.WriteReference(member.Name, MemberInformation.GetQualifiedText(member), member);
	}

	protected override void WriteFieldReferenceExpression(IFormatter formatter, FieldReferenceExpression expression)
	{
		this.MemberAccess(formatter, expression.Target, expression.Field);
	}

	/// <summary>
	/// Indexers, array elements, calls and delegate calls all take their arguments in
	/// parentheses.
	/// </summary>
	private void Arguments(IFormatter formatter, Expression target, ExpressionCollection arguments)
	{
		this.WriteExpression(formatter, target);
		this.WriteList(formatter, "(", arguments, ")");
	}

	protected override void WriteIndexerExpression(IFormatter formatter, IndexerExpression expression)
	{
		this.Arguments(formatter, expression.Target, expression.Indices);
	}

	protected override void WriteArrayIndexerExpression(IFormatter formatter, ArrayIndexerExpression expression)
	{
		this.Arguments(formatter, expression.Target, expression.Indices);
	}

	protected override void WriteMethodInvokeExpression(IFormatter formatter, MethodInvokeExpression expression)
	{
		this.Arguments(formatter, expression.Method, expression.Parameters);
	}

	protected override void WriteMethodReferenceExpression(IFormatter formatter, MethodReferenceExpression expression)
	{
		this.MemberAccess(formatter, expression.Target, expression.Method);
	}

	protected override void WriteEventReferenceExpression(IFormatter formatter, EventReferenceExpression expression)
	{
		this.MemberAccess(formatter, expression.Target, expression.Event);
	}

	protected override void WriteDelegateInvokeExpression(IFormatter formatter, DelegateInvokeExpression expression)
	{
		this.Arguments(formatter, expression.Target, expression.Parameters);
	}

	protected override void WriteObjectCreateExpression(IFormatter formatter, ObjectCreateExpression expression)
	{
		formatter.Write("New ");
		// The created type is wrapped as a type reference expression so that Arguments can write
		// it as the target, e.g. "New T(a, b)".
		this.Arguments(formatter, new TypeReferenceExpression(expression.CreateType), expression.Parameters);
	}

	protected override void WritePropertyReferenceExpression(IFormatter formatter, PropertyReferenceExpression expression)
	{
		this.MemberAccess(formatter, expression.Target, expression.Property);
	}

	protected override void WriteThisReferenceExpression(IFormatter formatter, ThisReferenceExpression expression)
	{
		formatter.Write("Me");
	}

	/// <summary>
	/// VB has no pointers: an address taken for a ByRef argument or receiver is the variable
	/// itself, and so is a dereferenced one.
	/// </summary>
	protected override void WriteAddressOfExpression(IFormatter formatter, AddressOfExpression expression)
	{
		this.WriteExpression(formatter, expression.Expression);
	}

	protected override void WriteAddressDereferenceExpression(IFormatter formatter, AddressDereferenceExpression expression)
	{
		this.WriteExpression(formatter, expression.Expression);
	}

	protected override void WriteTypeOfExpression(IFormatter formatter, TypeOfExpression expression)
	{
		this.WriteTypeOperator(formatter, "GetType", expression.Type);
	}

	protected override void WriteNull(IFormatter formatter)
	{
		formatter.Write("Nothing");
	}
}
