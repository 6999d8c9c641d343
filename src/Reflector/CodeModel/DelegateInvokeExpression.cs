namespace Reflector.CodeModel
{
	#region Class DelegateInvokeExpression
	/// <summary>
	/// Represents an invoke expression target.
	/// </summary>
	public class DelegateInvokeExpression : Expression
	{
		#region Fields
		
		private Expression target;
		/// <summary>
		/// Always allocated, so Parameters is never null.
		/// </summary>
		private ExpressionCollection parameters = new ExpressionCollection();
		#endregion
		
		#region Constructors
		
		/// <summary>
		/// Initializes a new instance of the <see cref="DelegateInvokeExpression"/> class.
		/// </summary>
		public DelegateInvokeExpression() {}
		
		#endregion
	
		#region Properties
		
		/// <summary>
		/// Gets or sets invoke target.
		/// </summary>
		/// <value>The invoke target.</value>
		public Expression Target
		{
			get { return this.target; }
			set { this.target = value; }
		}
		
		/// <summary>
		/// Gets the invoke parameters.
		/// </summary>
		/// <value>The invoke parameters.</value>
		public ExpressionCollection Parameters
		{
			get { return this.parameters; }
		}

		#endregion
	}
	
	#endregion
}
