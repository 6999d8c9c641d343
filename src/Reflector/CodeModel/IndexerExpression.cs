namespace Reflector.CodeModel
{
	#region Class IndexerExpression
	/// <summary>
	/// Represents the object that specifies array indexers.
	/// </summary>
	public class IndexerExpression : Expression
	{
		#region Fields
		
		private Expression target;
		private ExpressionCollection indices;
		
		#endregion

		#region Constructors
		
		/// <summary>
		/// Initializes a new instance of the <see cref="IndexerExpression"/> class.
		/// </summary>
		public IndexerExpression() {}
		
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
			get
			{
				// Created on first read, so Indices is never null for callers.
				if (this.indices == null) this.indices = new ExpressionCollection();
				return this.indices;
			}
		}
		
		#endregion
	}
	
	#endregion
}
