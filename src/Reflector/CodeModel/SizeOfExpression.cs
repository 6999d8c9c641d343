namespace Reflector.CodeModel
{
	#region Class SizeOfExpression
	/// <summary>
	/// Represents the object that gets the size of a type.
	/// </summary>
	public class SizeOfExpression : Expression
	{
		#region Fields
		
		private TypeReference type;
		
		#endregion

		#region Constructors
		
		/// <summary>
		/// Initializes a new instance of the <see cref="SizeOfExpression"/> class.
		/// </summary>
		/// <param name="type">The type.</param>
		public SizeOfExpression(TypeReference type)
		{
			this.type = type;
		}
		
		#endregion
	
		#region Properties
		
		/// <summary>
		/// Gets or sets the type.
		/// </summary>
		/// <value>The type.</value>
		public TypeReference Type
		{
			get { return this.type; }
			set { this.type = value; }
		}
		
		#endregion
	}
	
	#endregion
}
