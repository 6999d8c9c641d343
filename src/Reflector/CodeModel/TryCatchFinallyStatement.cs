namespace Reflector.CodeModel
{
	#region Class TryCatchFinallyStatement
	/// <summary>
	/// Represents a try, catch and finally statement.
	/// </summary>
	public class TryCatchFinallyStatement : Statement
	{
		#region Fields
		
		private StatementCollection tryStatements = new StatementCollection();
		private CatchClauseCollection catchClauses = new CatchClauseCollection();
		private StatementCollection finallyStatements = new StatementCollection();
		
		#endregion

		#region Constructors
		
		/// <summary>
		/// Initializes a new instance of the <see cref="TryCatchFinallyStatement"/> class.
		/// </summary>
		public TryCatchFinallyStatement() {}
		
		#endregion
	
		#region Properties
		
		/// <summary>
		/// Gets the try statements.
		/// </summary>
		/// <value>The try statements.</value>
		public StatementCollection TryStatements
		{
			get { return this.tryStatements; }
		}
		
		/// <summary>
		/// Gets the catch clauses.
		/// </summary>
		/// <value>The catch clauses.</value>
		public CatchClauseCollection CatchClauses
		{
			get { return this.catchClauses; }
		}
		
		/// <summary>
		/// Gets the finally statements.
		/// </summary>
		/// <value>The finally statements.</value>
		public StatementCollection FinallyStatements
		{
			get { return this.finallyStatements; }
		}
		
		#endregion
	}
	
	#endregion
}
