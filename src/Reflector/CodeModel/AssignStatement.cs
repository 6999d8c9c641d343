namespace Reflector.CodeModel
{
	#region Class AssignStatement
	/// <summary>
	/// Represents the assignment statement.
	/// </summary>
	public class AssignStatement : Statement
	{
		#region Fields
		
		/// <summary>
		/// Both sides stay null until set by the two-argument constructor or the properties.
		/// </summary>
		private Expression left;
		private Expression right;
		
		#endregion


		#region Constructors
		
		/// <summary>
		/// Initializes a new instance of the <see cref="AssignStatement"/> class.
		/// </summary>
		public AssignStatement() {}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="AssignStatement"/> class.
		/// </summary>
		/// <param name="left">Left expression.</param>
		/// <param name="right">Right expression.</param>
		public AssignStatement(Expression left, Expression right)
		{ 
			this.left = left;
			this.right = right;
		}
		
		#endregion
	
		#region Properties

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
		/// Gets or sets the right expression.
		/// </summary>
		/// <value>The right expression.</value>
		public Expression Right
		{
			get { return this.right; }
			set { this.right = value; }
		}
		#endregion
	}

	#endregion
}
