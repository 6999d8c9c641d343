namespace Reflector.CodeModel
{
	#region Class ThrowExceptionStatement
	/// <summary>
	/// Represents a throw exception statement.
	/// </summary>
	public class ThrowExceptionStatement : Statement
	{
		#region Fields
		
		/// <summary>
		/// Null rethrows the exception being handled.
		/// </summary>
		private Expression expression;
		
		#endregion

		#region Constructors
		
		/// <summary>
		/// Initializes a new instance of the <see cref="ThrowExceptionStatement"/> class.
		/// </summary>
		public ThrowExceptionStatement() {}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="ThrowExceptionStatement"/> class.
		/// </summary>
		/// <param name="expression">The thrown expression.</param>
		public ThrowExceptionStatement(Expression expression)
		{
			this.expression = expression;
		}
		
		#endregion
	
		#region Properties
		
		/// <summary>
		/// Gets or sets the thrown expression.
		/// </summary>
		/// <value>The thrown expression.</value>
		public Expression Expression
		{
			get { return this.expression; }
			set { this.expression = value; }
		}
		
		#endregion
	}
	
	#endregion
}
