namespace Reflector.CodeModel
{
	#region Class SwitchCase
	/// <summary>
	/// Represents a case of a switch statement.
	/// </summary>
	public class SwitchCase
	{
		#region Fields
		
		private Expression testExpression;
		private StatementCollection statements = new StatementCollection();
		
		#endregion

		#region Constructors
		
		/// <summary>
		/// Initializes a new instance of the <see cref="SwitchCase"/> class.
		/// </summary>
		public SwitchCase() {}
		
		#endregion
	
		#region Properties
		
		/// <summary>
		/// Gets or sets the test expression.
		/// </summary>
		/// <value>The test expression.</value>
		public Expression TestExpression
		{
			get { return this.testExpression; }
			set { this.testExpression = value; }
		}
		
		/// <summary>
		/// Gets the statements.
		/// </summary>
		/// <value>The statements.</value>
		public StatementCollection Statements
		{
			get { return this.statements; }
		}
		
		#endregion
	}
	
	#endregion
}
