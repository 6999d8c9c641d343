namespace Reflector.CodeModel
{
	#region Class ConditionStatement
	/// <summary>
	/// Represents a condition statement.
	/// </summary>
	public class ConditionStatement : Statement
	{
		#region Fields
		
		private Expression condition;
		/// <summary>
		/// Both statement lists are always allocated and read-only properties, so branches are
		/// filled by adding to them.
		/// </summary>
		private StatementCollection trueStatements = new StatementCollection();
		private StatementCollection falseStatements = new StatementCollection();
		
		#endregion

		#region Properties
		
		/// <summary>
		/// Gets or sets the condition expression.
		/// </summary>
		/// <value>The condition expression.</value>
		public Expression Condition
		{
			get { return this.condition; }
			set { this.condition = value; }
		}
		
		/// <summary>
		/// Gets true condition statements.
		/// </summary>
		public StatementCollection TrueStatements
		{
			get { return this.trueStatements; }
		}
		
		/// <summary>
		/// Gets false condition statements.
		/// </summary>
		public StatementCollection FalseStatements
		{
			get { return this.falseStatements; }
		}
		#endregion
	}
	
	#endregion
}
