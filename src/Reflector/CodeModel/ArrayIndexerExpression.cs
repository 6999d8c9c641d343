namespace Reflector.CodeModel
{
	#region Class ArrayIndexerExpression
	/// <summary>
	/// Represents the object that specifies array indexers.
	/// </summary>
	public class ArrayIndexerExpression : Expression
	{
		#region Fields
		
		private Expression target = null;
		/// <summary>
		/// Always allocated, so Indices is never null; GetExpressionType needs exactly one index.
		/// </summary>
		private ExpressionCollection indices = new ExpressionCollection();
		
		#endregion

		#region Constructors
		
		/// <summary>
		/// Initializes a new instance of the <see cref="ArrayIndexerExpression"/> class.
		/// </summary>
		public ArrayIndexerExpression() {}
		
		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the target object.
		/// </summary>
		/// <value>Target object.</value>
		public Expression Target
		{
			get { return this.target; }
			set { this.target = value; }
		}
		
		/// <summary>
		/// Gets the target indices.
		/// </summary>
		/// <value>THe target indices.</value>
		public ExpressionCollection Indices
		{
			get { return this.indices; }
		}
		
		#endregion
	}
	
	#endregion
}
