namespace Reflector.CodeModel
{
	#region Class AddressOfExpression
	/// <summary>
	/// Initialized an instance of an <see cref="Expression"></see>.
	/// </summary>
	public class AddressOfExpression : Expression
	{
		#region Fields
		
		/// <summary>
		/// Null by default; GetExpressionType builds the pointer type from this inner expression's
		/// type.
		/// </summary>
		private Expression expression = null;
		
		#endregion
		
		#region Constructors
		
		/// <summary>
		/// Initializes a new instance of the <see cref="AddressOfExpression"/> class.
		/// </summary>
		public AddressOfExpression() {}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="AddressOfExpression"/> class.
		/// </summary>
		public AddressOfExpression(Expression expression)
		{ 
			this.expression = expression;
		}
		
		#endregion

		#region Properties
		
		/// <summary>
		/// Expression.
		/// </summary>
		public Expression Expression
		{
			get { return this.expression; }
			set { this.expression = value; }
		}
	
		#endregion
	}
	
	#endregion
}
