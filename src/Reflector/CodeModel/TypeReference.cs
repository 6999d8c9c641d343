namespace Reflector.CodeModel
{
	#region Class TypeReference
	/// <summary>
	/// Represents a reference to a type.
	/// </summary>
	public class TypeReference
	{
		#region Fields
		
		private System.Type type;
		
		#endregion

		#region Constructors
		
		/// <summary>
		/// Initializes a new instance of the <see cref="TypeReference"/> class.
		/// </summary>
		/// <param name="type">The referenced type.</param>
		public TypeReference(System.Type type)
		{
			this.type = type;
		}
		
		#endregion
	
		#region Properties
		
		/// <summary>
		/// Gets or sets the referenced type.
		/// </summary>
		/// <value>The referenced type.</value>
		public System.Type Type
		{
			get { return this.type; }
			set { this.type = value; }
		}
		
		#endregion
	}
	
	#endregion
}
