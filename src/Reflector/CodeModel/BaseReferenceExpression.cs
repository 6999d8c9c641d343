namespace Reflector.CodeModel
{
	#region Class BaseReferenceExpression
	/// <summary>
	/// Represents the object that specifies the super object.
	/// </summary>
	public class BaseReferenceExpression : Expression 
	{ 
		/// <summary>
		/// GetExpressionType resolves this to the containing method's declaring type's base type.
		/// </summary>
		public BaseReferenceExpression() {}
	}
	
	#endregion
}
