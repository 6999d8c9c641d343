namespace Reflector.CodeModel
{
	#region Class PropertySetValueReferenceExpression
	/// <summary>
	/// Represents the value passed to a property setter.
	/// </summary>
	public class PropertySetValueReferenceExpression : Expression
	{
		#region Constructors
		
		/// <summary>
		/// Initializes a new instance of the <see cref="PropertySetValueReferenceExpression"/> class.
		/// </summary>
		public PropertySetValueReferenceExpression() {}
		
		#endregion
	}
	
	#endregion
}
