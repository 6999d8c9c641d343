namespace Reflector.CodeModel
{
	#region Class TypeReferenceExpression
	/// <summary>
	/// Represents a type used as the target of a static member.
	/// </summary>
	public class TypeReferenceExpression : Expression
	{
		#region Fields
		
		private TypeReference type;
		
		#endregion

		#region Constructors
		
		/// <summary>
		/// Initializes a new instance of the <see cref="TypeReferenceExpression"/> class.
		/// </summary>
		/// <param name="type">The type.</param>
		public TypeReferenceExpression(TypeReference type)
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
