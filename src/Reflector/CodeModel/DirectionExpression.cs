namespace Reflector.CodeModel
{
	#region Class DirectionExpression
	/// <summary>
	/// Represents the direction axpression.
	/// </summary>
	public class DirectionExpression : Expression
	{
		#region Fields
		
		private Expression expression = null;
		/// <summary>
		/// Defaults to In when the parameterless constructor is used.
		/// </summary>
		private FieldDirection direction = FieldDirection.In;
		
		#endregion
		
		#region Constructors
		
		/// <summary>
		/// Initializes a new instance of the <see cref="DirectionExpression"/> class.
		/// </summary>
		public DirectionExpression() {}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="DirectionExpression"/> class.
		/// </summary>
		/// <param name="direction">The direction.</param>
		/// <param name="expression">The expression.</param>
		public DirectionExpression(FieldDirection direction, Expression expression) 
		{ 
			this.expression = expression;
			this.direction = direction;
		}
		
		#endregion
	
		#region Properties

		/// <summary>
		/// Gets or sets the expression.
		/// </summary>
		/// <value>The expression.</value>
		public Expression Expression
		{
			// GetExpressionType turns this inner type into its by-reference form whatever the
			// direction.
			get { return this.expression; }
			set { this.expression = value; }
		}
		
		/// <summary>
		/// Gets or sets the direction.
		/// </summary>
		/// <value>The direction.</value>
		public FieldDirection Direction
		{
			get { return this.direction; }
			set { this.direction = value; }
		}

		#endregion
	}
	
	#endregion
}
