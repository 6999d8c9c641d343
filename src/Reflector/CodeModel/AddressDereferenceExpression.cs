namespace Reflector.CodeModel
{
	#region Class AddressDereferenceExpression
	/// <summary>
	/// Initialized an instance of an <see cref="Expression"></see>.
	/// </summary>
	public class AddressDereferenceExpression : Expression
	{
		#region Fields
		
		/// <summary>
		/// Null by default; GetExpressionType needs it set, since it recurses into the inner
		/// expression.
		/// </summary>
		private Expression expression = null;
		
		#endregion
		
		#region Constructors
		
		/// <summary>
		/// Initializes a new instance of the <see cref="AddressDereferenceExpression"/> class.
		/// </summary>
		public AddressDereferenceExpression() {}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="AddressDereferenceExpression"/> class.
		/// </summary>
		public AddressDereferenceExpression(Expression expression)
		{ 
			this.expression = expression;
		}
		
		#endregion

		#region Properties
		
		/// <summary>
		/// Expression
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
