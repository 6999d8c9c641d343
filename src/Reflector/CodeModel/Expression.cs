/*
 * Works out the reflected Type that a code-model expression tree evaluates to, using the method
 * that contains it. The public GetExpressionType hands the node to a private overload that tests
 * it against each expression class in turn. Some nodes read their type straight from a reflected
 * member or type reference. Others recurse into child expressions and derive the result from the
 * children's types. Argument names are matched against the method's parameters, and this and base
 * resolve through the method's declaring type, while unhandled node classes or unsupported shapes
 * raise NotSupportedException.
 */
namespace Reflector.CodeModel
{
	using System;
	using System.Reflection;
	
	#region Class Expression
	/// <summary>
	/// Represents the base class of all expressions.
	/// </summary>
	public class Expression
	{
		#region Constructors
		
		/// <summary>
		/// Initializes a new instance of the <see cref="Expression"/> class.
		/// </summary>
		public Expression() {}
		
		#endregion
		
		#region Methods
		
		/// <summary>
		/// Gets the type this expression evaluates to inside the specified method.
		/// </summary>
		/// <param name="methodBase">The method that contains the expression.</param>
		/// <returns>The type of the expression.</returns>
		public Type GetExpressionType(MethodBase methodBase)
		{
			// Starts the recursion at this node; methodBase supplies parameter types and the
			// declaring type used for this and base.
			return this.GetExpressionType(this, methodBase);
		}
		
		private Type GetExpressionType(Expression expression, MethodBase methodBase)
		{
			ArgumentReferenceExpression argumentReference = expression as ArgumentReferenceExpression;
			// If no parameter has the referenced name, the loop ends without a result and the
			// node, matching none of the later tests, reaches the NotSupportedException at the
			// end.
			if (argumentReference != null) {
				ParameterInfo[] parameters = methodBase.GetParameters();
				for (int i = 0; i < parameters.Length; i++) {
					if (parameters[i].Name == argumentReference.ParameterName) return parameters[i].ParameterType;
				}
			}
			
			ObjectCreateExpression objectCreate = expression as ObjectCreateExpression;
			if (objectCreate != null) return objectCreate.CreateType.Type;
			
			ArrayIndexerExpression arrayIndexer = expression as ArrayIndexerExpression;
			if (arrayIndexer != null) {
				Type targetType = this.GetExpressionType(arrayIndexer.Target, methodBase);
				// A target that is not an array gives back its own type unchanged.
				if (!targetType.IsArray) return targetType;
				// Only a one-dimensional array indexed by a single value is handled: int[] indexed
				// once gives int, while int[,] or two indices throw.
				if (targetType.GetArrayRank() != 1 || arrayIndexer.Indices.Count != 1) throw new NotSupportedException();
				return targetType.GetElementType();
			}
			
			IndexerExpression indexer = expression as IndexerExpression;
			if (indexer != null) {
				Type targetType = this.GetExpressionType(indexer.Target, methodBase);
				// A named indexed property is itself the target and already has the result type;
				// any other target is indexed through its Item property.
				PropertyReferenceExpression indexedProperty = indexer.Target as PropertyReferenceExpression;
				if (indexedProperty != null && indexedProperty.Property.GetIndexParameters().Length != 0) return targetType;
				// Public and non-public instance properties named Item are searched for one whose
				// index parameter count equals the number of indices; the first match in
				// GetProperties order wins.
				foreach (PropertyInfo property in targetType.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
					if (property.Name == "Item" && property.GetIndexParameters().Length == indexer.Indices.Count) return property.PropertyType;
				}
				// With no matching Item property, arrays fall back to the same element-type rule
				// used for ArrayIndexerExpression.
				if (!targetType.IsArray) return targetType;
				if (targetType.GetArrayRank() != 1 || indexer.Indices.Count != 1) throw new NotSupportedException();
				return targetType.GetElementType();
			}
			
			DirectionExpression direction = expression as DirectionExpression;
			if (direction != null) {
				Type elementType = this.GetExpressionType(direction.Expression, methodBase);
				// The by-reference type is found by name through the element type's assembly, so
				// System.Int32 leads to a lookup of System.Int32&.
				return elementType.Assembly.GetType(elementType.FullName + "&");
			}
			
			FieldReferenceExpression fieldReference = expression as FieldReferenceExpression;
			if (fieldReference != null) return fieldReference.Field.FieldType;
			
			PropertyReferenceExpression propertyReference = expression as PropertyReferenceExpression;
			if (propertyReference != null) return propertyReference.Property.PropertyType;
			
			MethodInvokeExpression methodInvoke = expression as MethodInvokeExpression;
			// Only MethodInfo has a ReturnType; a constructor call, such as a base constructor
			// call, gives void.
			if (methodInvoke != null) return (methodInvoke.Method.Method is MethodInfo) ? ((MethodInfo) methodInvoke.Method.Method).ReturnType : typeof(void);
			
			TypeReferenceExpression typeReference = expression as TypeReferenceExpression;
			if (typeReference != null) return typeReference.Type.Type;
			
			// this resolves to the type that declares the containing method.
			if (expression is ThisReferenceExpression) return methodBase.DeclaringType;
			
			if (expression is BaseReferenceExpression) return methodBase.DeclaringType.BaseType;
			
			VariableReferenceExpression variableReference = expression as VariableReferenceExpression;
			if (variableReference != null) return variableReference.Variable.Type.Type;
			
			PrimitiveExpression primitive = expression as PrimitiveExpression;
			// The null literal has no value to ask, so it is taken as an object.
			if (primitive != null) return (primitive.Value != null) ? primitive.Value.GetType() : typeof(object);
			
			UnaryOperatorExpression unaryOperator = expression as UnaryOperatorExpression;
			if (unaryOperator != null) {
				// Only Not and Negate keep their operand's type; any other unary operator matches
				// none of the later tests and reaches the final throw.
				if (unaryOperator.Operator == UnaryOperatorType.Not || unaryOperator.Operator == UnaryOperatorType.Negate) {
					return this.GetExpressionType(unaryOperator.Expression, methodBase);
				}
			}
			
			BinaryOperatorExpression binaryOperator = expression as BinaryOperatorExpression;
			if (binaryOperator != null) {
				switch (binaryOperator.Operator) {
					case BinaryOperatorType.IdentityInequality:
					case BinaryOperatorType.IdentityEquality:
					case BinaryOperatorType.ValueEquality:
					case BinaryOperatorType.BooleanOr:
					case BinaryOperatorType.BooleanAnd:
					case BinaryOperatorType.LessThan:
					case BinaryOperatorType.LessThanOrEqual:
					case BinaryOperatorType.GreaterThan:
					case BinaryOperatorType.GreaterThanOrEqual:
						return typeof(bool);
						
					case BinaryOperatorType.Add:
					case BinaryOperatorType.Subtract:
					case BinaryOperatorType.Multiply:
					case BinaryOperatorType.Divide:
					case BinaryOperatorType.Modulus:
					case BinaryOperatorType.ShiftLeft:
					case BinaryOperatorType.ShiftRight:
					case BinaryOperatorType.BitwiseOr:
					case BinaryOperatorType.BitwiseAnd:
					case BinaryOperatorType.BitwiseExclusiveOr:
						// Arithmetic and bitwise results take the left operand's type, widened as the
						// evaluation stack widens numbers: to at least int and, unless this is a shift,
						// to a wider right operand, so int plus long gives long.
						Type leftType = this.GetExpressionType(binaryOperator.Left, methodBase);
						TypeCode leftCode = Type.GetTypeCode(leftType);
						// Type codes outside Char through Double, and non-primitive types such as
						// enums, whose type code is that of their underlying type, are returned
						// unchanged.
						if (leftCode < TypeCode.Char || leftCode > TypeCode.Double || !leftType.IsPrimitive) return leftType;
						// Char, SByte, Byte, Int16 and UInt16 codes lie below Int32, so byte plus
						// byte gives int.
						Type type = (leftCode < TypeCode.Int32) ? typeof(int) : leftType;
						if (binaryOperator.Operator == BinaryOperatorType.ShiftLeft || binaryOperator.Operator == BinaryOperatorType.ShiftRight) return type;
						Type rightType = this.GetExpressionType(binaryOperator.Right, methodBase);
						TypeCode rightCode = Type.GetTypeCode(rightType);
						// A primitive right operand with a higher type code, up to Double, wins:
						// int times double gives double, while long plus int stays long.
						return (rightCode > Type.GetTypeCode(type) && rightCode <= TypeCode.Double && rightType.IsPrimitive) ? rightType : type;
						
					default:
						// Any operator not listed above throws, with the node's ToString text as
						// the message.
						throw new NotSupportedException(binaryOperator.ToString());
				}
			}
			
			ConditionExpression condition = expression as ConditionExpression;
			// Only the true branch decides the type; the false branch is never examined.
			if (condition != null) return this.GetExpressionType(condition.TrueExpression, methodBase);
			
			if (expression is TypeOfExpression) return typeof(Type);
			
			AddressDereferenceExpression addressDereference = expression as AddressDereferenceExpression;
			if (addressDereference != null) {
				Type pointerType = this.GetExpressionType(addressDereference.Expression, methodBase);
				// A non-pointer operand is returned as is; int* dereferences to int.
				return pointerType.IsPointer ? pointerType.GetElementType() : pointerType;
			}
			
			AddressOfExpression addressOf = expression as AddressOfExpression;
			if (addressOf != null) {
				Type elementType = this.GetExpressionType(addressOf.Expression, methodBase);
				// Uses the same name-based lookup as the by-reference case, with * appended to
				// form the pointer type.
				return elementType.Assembly.GetType(elementType.FullName + "*");
			}
			
			if (expression is SizeOfExpression) return typeof(int);
			
			CastExpression cast = expression as CastExpression;
			if (cast != null) return cast.TargetType.Type;
			
			AsTypeExpression asType = expression as AsTypeExpression;
			if (asType != null) return asType.TargetType.Type;
			
			// Reached by any node class not tested above, with that class's full name as the
			// message.
			throw new NotSupportedException(expression.GetType().FullName);
		}
		
		#endregion
	}
	
	#endregion
}
