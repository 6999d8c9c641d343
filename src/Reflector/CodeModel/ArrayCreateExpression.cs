namespace Reflector.CodeModel
{
	#region Class ArrayCreateExpression
	/// <summary>
	/// Represents the object that specifies new operations for arrays.
	/// </summary>
	public class ArrayCreateExpression : Expression
	{
		#region Fields
		
		/// <summary>
		/// Null until set; GetExpressionType has no case for this node, so asking for its type
		/// throws.
		/// </summary>
		private TypeReference createType;
		private Expression sizeExpression;
		private ExpressionCollection initializers = new ExpressionCollection();
		/// <summary>
		/// Size holds a fixed count, while SizeExpression can hold a computed size.
		/// </summary>
		private int size = 0;
		
		#endregion
		
		#region Constructors
		
		/// <summary>
		/// Initializes a new instance of the <see cref="ArrayCreateExpression"/> class.
		/// </summary>
		public ArrayCreateExpression() {}

		#endregion

		#region Properties

		/// <summary>
		/// Gets or set the type of the array.
		/// </summary>
		public TypeReference CreateType
		{
			get { return this.createType; }
			set { this.createType = value; }
		}
		
		/// <summary>
		/// Gets the array initializations.
		/// </summary>
		public ExpressionCollection Initializers
		{
			get { return this.initializers; }
		}
		
		/// <summary>
		/// Gets or sets the size of the array.
		/// </summary>
		public int Size
		{
			get { return this.size; }
			set { this.size = value; }
		}
		
		/// <summary>
		/// Gets or sets the size expression of the array.
		/// </summary>
		public Expression SizeExpression
		{
			get { return this.sizeExpression; }
			set { this.sizeExpression = value; }
		}

		#endregion
	}
	
	#endregion
}
