namespace Reflector.CodeModel
{
	#region Class TypeOfExpression
	/// <summary>
	/// Represents the object that gets the type object of a type.
	/// </summary>
	public class TypeOfExpression : Expression
	{
		#region Fields
		
		private TypeReference type;
		
		#endregion

		#region Constructors
		
		/// <summary>
		/// Initializes a new instance of the <see cref="TypeOfExpression"/> class.
		/// </summary>
		/// <param name="type">The type.</param>
		public TypeOfExpression(TypeReference type)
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
