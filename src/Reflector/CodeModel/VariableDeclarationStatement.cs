namespace Reflector.CodeModel
{
	#region Class VariableDeclarationStatement
	/// <summary>
	/// Represents the declaration of a local variable.
	/// </summary>
	public class VariableDeclarationStatement : Statement
	{
		#region Fields
		
		/// <summary>
		/// The declaration object itself identifies the variable; references to it hold
		/// this object and are compared by reference.
		/// </summary>
		private TypeReference type;
		private string name;
		
		#endregion

		#region Constructors
		
		/// <summary>
		/// Initializes a new instance of the <see cref="VariableDeclarationStatement"/> class.
		/// </summary>
		public VariableDeclarationStatement() {}
		
		#endregion
	
		#region Properties
		
		/// <summary>
		/// Gets or sets the variable type.
		/// </summary>
		/// <value>The variable type.</value>
		public TypeReference Type
		{
			get { return this.type; }
			set { this.type = value; }
		}
		
		/// <summary>
		/// Gets or sets the variable name, otherwise returns empty <see cref="string"/>.
		/// </summary>
		/// <value>The variable name.</value>
		public string Name
		{
			get
			{
				if (this.name != null) return this.name;
				return string.Empty;
			}
			set { this.name = value; }
		}
		
		#endregion
	}
	
	#endregion
}
