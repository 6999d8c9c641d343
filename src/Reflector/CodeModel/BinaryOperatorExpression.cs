namespace Reflector.CodeModel
{
	#region Class BinaryOperatorExpression
	/// <summary>
	/// Represents a binary operator.
	/// </summary>
	public class BinaryOperatorExpression : Expression
	{
		#region Fields
		
		private BinaryOperatorType binaryOperator;
		private Expression left;
		private Expression right;
		
		#endregion
	
		#region Constructors
		
		/// <summary>
		/// Initializes a new instance of the <see cref="BinaryOperatorExpression"/> class.
		/// </summary>
		public BinaryOperatorExpression() {}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="BinaryOperatorExpression"/> class.
		/// </summary>
		/// <param name="left">Left expression.</param>
		/// <param name="op">Operator type.</param>
		/// <param name="right">Right expression.</param>
		public BinaryOperatorExpression(Expression left, BinaryOperatorType op, Expression right)
		{ 
			// Assigned through the properties, so any logic added to the setters also runs at
			// construction.
			this.Right = right;
			this.Operator = op;
			this.Left = left;
		}

		#endregion
		
		#region Properties
		
		/// <summary>
		/// Gets or sets the right expression.
		/// </summary>
		/// <value>The right expression.</value>
		public Expression Right
		{
			get { return this.right; }
			set { this.right = value; }
		}
		
		/// <summary>
		/// Gets or sets the left expression.
		/// </summary>
		/// <value>The left expression.</value>
		public Expression Left
		{
			get { return this.left; }
			set { this.left = value; }
		}
		
		/// <summary>
		/// Gets or sets the binary operator.
		/// </summary>
		/// <value>The binary operator.</value>
		public BinaryOperatorType Operator
		{
			// GetExpressionType gives bool for comparison and logical operators and the left type,
			// widened as numbers are, for arithmetic ones; any other operator throws.
			get { return this.binaryOperator; }
			set { this.binaryOperator = value; }
		}
		
		#endregion
	}

	#endregion
}
