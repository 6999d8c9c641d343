namespace Reflector.CodeModel
{
	#region Class AsTypeExpression
	/// <summary>
	/// Represents the object as-type.
	/// </summary>
	public class AsTypeExpression : Expression
	{
		#region Fields
		
		/// <summary>
		/// GetExpressionType returns this type's Type; the inner expression is not looked at.
		/// </summary>
		private TypeReference targetType = null;
		private Expression expression = null;
		
		#endregion
		
		#region Constructors
		
		/// <summary>
		/// Initializes a new instance of the <see cref="AsTypeExpression"/> class.
		/// </summary>
		public AsTypeExpression() {}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="AsTypeExpression"/> class.
		/// </summary>
		public AsTypeExpression(TypeReference targetType, Expression expression)
		{ 
			this.targetType = targetType;
			this.expression = expression;
		}
		
		#endregion
	
		#region Properties

		/// <summary>
		/// Gets or sets the target type.
		/// </summary>
		/// <value>The target type.</value>
		public TypeReference TargetType
		{
			get { return this.targetType; }
			set { this.targetType = value; }
		}
		
		/// <summary>
		/// Gets or sets the target expression.
		/// </summary>
		public Expression Expression
		{
			get { return this.expression; }
			set { this.expression = value; }
		}
	
		#endregion
	}
	
	#endregion
}
