namespace Reflector.CodeModel
{
	#region Class UnaryOperatorExpression
	/// <summary>
	/// Represents a unary operator expression.
	/// </summary>
	public class UnaryOperatorExpression : Expression
	{
		#region Fields
		
		private UnaryOperatorType op;
		private Expression expression;
		
		#endregion

		#region Constructors
		
		/// <summary>
		/// Initializes a new instance of the <see cref="UnaryOperatorExpression"/> class.
		/// </summary>
		/// <param name="op">The operator.</param>
		/// <param name="expression">The operand.</param>
		public UnaryOperatorExpression(UnaryOperatorType op, Expression expression)
		{
			this.op = op;
			this.expression = expression;
		}
		
		#endregion
	
		#region Properties
		
		/// <summary>
		/// Gets or sets the operator.
		/// </summary>
		/// <value>The operator.</value>
		public UnaryOperatorType Operator
		{
			get { return this.op; }
			set { this.op = value; }
		}
		
		/// <summary>
		/// Gets or sets the operand.
		/// </summary>
		/// <value>The operand.</value>
		public Expression Expression
		{
			get { return this.expression; }
			set { this.expression = value; }
		}
		
		#endregion
	}
	
	#endregion
}
