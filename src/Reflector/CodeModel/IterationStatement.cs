namespace Reflector.CodeModel
{
	#region Class IterationStatement
	/// <summary>
	/// Represents a iteration statement in a method.
	/// </summary>
	public class IterationStatement : Statement
	{
		#region Fields
		
		/// <summary>
		/// Init, test and increment may each stay null; the body list is always allocated.
		/// </summary>
		private Statement init;
		private Expression test;
		private Statement increment;
		private StatementCollection statements = new StatementCollection();
		
		#endregion

		#region Constructors
		
		/// <summary>
		/// Initializes a new instance of the <see cref="IterationStatement"/> class.
		/// </summary>
		public IterationStatement() {}

		#endregion

		#region Properties
		
		/// <summary>
		/// Gets or sets the init statement.
		/// </summary>
		/// <value>The init statement.</value>
		public Statement InitStatement
		{
			get { return this.init; }
			set { this.init = value; }
		}
		
		/// <summary>
		/// Gets or sets the test expression.
		/// </summary>
		/// <value>The test expression.</value>
		public Expression TestExpression
		{
			get { return this.test; }
			set { this.test = value; }
		}
		
		/// <summary>
		/// Gets or sets the increment statement.
		/// </summary>
		/// <value>The increment statement.</value>
		public Statement IncrementStatement
		{
			get { return this.increment; }
			set { this.increment = value; }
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
