namespace Reflector.CodeModel
{
	#region Class CastExpression
	/// <summary>
	/// Represents the object that specifies a cast operation.
	/// </summary>
	public class CastExpression : Expression
	{
		#region Fields
		
		private TypeReference targetType;
		private Expression expression;
		
		#endregion
		
		#region Constructors
		
		/// <summary>
		/// Initializes a new instance of the <see cref="CastExpression"/> class.
		/// </summary>
		/// <param name="targetType">Target type.</param>
		/// <param name="expression">Target expression.</param>
		public CastExpression(TypeReference targetType, Expression expression)
		{ 
			// There is no parameterless constructor, so a cast is always created with both its
			// parts.
			this.TargetType = targetType;
			this.Expression = expression;
		}
		
		#endregion
	
		#region Properties
		
		/// <summary>
		/// Gets or sets the target type.
		/// </summary>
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
