namespace Reflector.CodeModel
{
	#region Class ExpressionStatement
	/// <summary>
	/// Represents a statement that is isolated representation of an expression.
	/// </summary>
	public class ExpressionStatement : Statement
	{
		#region Fields
		
		private Expression expression;
		
		#endregion
		
		#region Constructors
		
		/// <summary>
		/// Initializes a new instance of the <see cref="ExpressionStatement"/> class.
		/// </summary>
		public ExpressionStatement() {}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="ExpressionStatement"/> class.
		/// </summary>
		public ExpressionStatement(Expression expression) 
		{ 
			// Wraps an expression used on its own as a statement, such as a call whose result is
			// discarded.
			this.expression = expression;
		}
		
		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the expression.
		/// </summary>
		/// <value>The expression.</value>
		public Expression Expression
		{
			get { return this.expression; }
			set { this.expression = value; }
		}
		
		#endregion
	}
	
	#endregion
}
