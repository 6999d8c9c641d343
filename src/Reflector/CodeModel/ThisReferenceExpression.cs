namespace Reflector.CodeModel
{
	#region Class ThisReferenceExpression
	/// <summary>
	/// Represents the object that specifies the current object.
	/// </summary>
	public class ThisReferenceExpression : Expression
	{
		#region Constructors
		
		/// <summary>
		/// Initializes a new instance of the <see cref="ThisReferenceExpression"/> class.
		/// </summary>
		public ThisReferenceExpression() {}
		
		#endregion
	}
	
	#endregion
}
