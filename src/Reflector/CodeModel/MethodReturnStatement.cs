namespace Reflector.CodeModel
{
	#region Class MethodReturnStatement
	/// <summary>
	/// Represents a method return statement.
	/// </summary>
	public class MethodReturnStatement : Statement
	{
		#region Fields
		
		/// <summary>
		/// Null when the method returns no value.
		/// </summary>
		private Expression expression;
		
		#endregion

		#region Constructors
		
		/// <summary>
		/// Initializes a new instance of the <see cref="MethodReturnStatement"/> class.
		/// </summary>
		public MethodReturnStatement() {}
		
		#endregion
	
		#region Properties
		
		/// <summary>
		/// Gets or sets the returned expression.
		/// </summary>
		/// <value>The returned expression.</value>
		public Expression Expression
		{
			get { return this.expression; }
			set { this.expression = value; }
		}
		
		#endregion
	}
	
	#endregion
}
