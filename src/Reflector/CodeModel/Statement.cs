namespace Reflector.CodeModel
{
	#region Class Statement
	/// <summary>
	/// Represents the base class of all statements.
	/// </summary>
	public class Statement
	{
		#region Constructors
		
		/// <summary>
		/// Initializes a new instance of the <see cref="Statement"/> class.
		/// </summary>
		public Statement() {}
		
		#endregion
	}
	
	#endregion
}
