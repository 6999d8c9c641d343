namespace Reflector.CodeModel
{
	#region Class VariableReferenceExpression
	/// <summary>
	/// Represents the object that refers to a local variable.
	/// </summary>
	public class VariableReferenceExpression : Expression
	{
		#region Fields
		
		private VariableDeclarationStatement variable;
		
		#endregion

		#region Constructors
		
		/// <summary>
		/// Initializes a new instance of the <see cref="VariableReferenceExpression"/> class.
		/// </summary>
		/// <param name="variable">The variable declaration.</param>
		public VariableReferenceExpression(VariableDeclarationStatement variable)
		{
			this.variable = variable;
		}
		
		#endregion
	
		#region Properties
		
		/// <summary>
		/// Gets or sets the variable declaration.
		/// </summary>
		/// <value>The variable declaration.</value>
		public VariableDeclarationStatement Variable
		{
			get { return this.variable; }
			set { this.variable = value; }
		}
		
		#endregion
	}
	
	#endregion
}
