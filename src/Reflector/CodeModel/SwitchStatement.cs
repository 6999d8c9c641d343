namespace Reflector.CodeModel
{
	#region Class SwitchStatement
	/// <summary>
	/// Represents a switch statement.
	/// </summary>
	public class SwitchStatement : Statement
	{
		#region Fields
		
		/// <summary>
		/// There is no default case: a value that matches no case falls through to the
		/// next statement.
		/// </summary>
		private Expression expression;
		private SwitchCaseCollection cases = new SwitchCaseCollection();
		
		#endregion

		#region Constructors
		
		/// <summary>
		/// Initializes a new instance of the <see cref="SwitchStatement"/> class.
		/// </summary>
		public SwitchStatement() {}
		
		#endregion
	
		#region Properties
		
		/// <summary>
		/// Gets or sets the switch expression.
		/// </summary>
		/// <value>The switch expression.</value>
		public Expression Expression
		{
			get { return this.expression; }
			set { this.expression = value; }
		}
		
		/// <summary>
		/// Gets the cases.
		/// </summary>
		/// <value>The cases.</value>
		public SwitchCaseCollection Cases
		{
			get { return this.cases; }
		}
		
		#endregion
	}
	
	#endregion
}
