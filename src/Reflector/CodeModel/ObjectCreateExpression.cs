namespace Reflector.CodeModel
{
	#region Class ObjectCreateExpression
	/// <summary>
	/// Represents the object that creates a new object.
	/// </summary>
	public class ObjectCreateExpression : Expression
	{
		#region Fields
		
		private TypeReference createType;
		private ExpressionCollection parameters = new ExpressionCollection();
		
		#endregion

		#region Constructors
		
		/// <summary>
		/// Initializes a new instance of the <see cref="ObjectCreateExpression"/> class.
		/// </summary>
		public ObjectCreateExpression() {}
		
		#endregion
	
		#region Properties
		
		/// <summary>
		/// Gets or sets the type to create.
		/// </summary>
		/// <value>The type to create.</value>
		public TypeReference CreateType
		{
			get { return this.createType; }
			set { this.createType = value; }
		}
		
		/// <summary>
		/// Gets the constructor parameters.
		/// </summary>
		/// <value>The constructor parameters.</value>
		public ExpressionCollection Parameters
		{
			get { return this.parameters; }
		}
		
		#endregion
	}
	
	#endregion
}
