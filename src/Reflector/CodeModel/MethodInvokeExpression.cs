namespace Reflector.CodeModel
{
	#region Class MethodInvokeExpression
	/// <summary>
	/// Represents the object that access a method.
	/// </summary>
	public class MethodInvokeExpression : Expression
	{
		public MethodReferenceExpression Method 
		{
			// GetExpressionType gives the method's return type, and void for a constructor.
			get { return this.method; }
			set { this.method = value; }
		}
		
		public ExpressionCollection Parameters 
		{
			get{ return this.parameters; }
		}
		
		#region Fields

		private ExpressionCollection parameters = new ExpressionCollection();
		private MethodReferenceExpression method;
		
		#endregion
	}
	
	#endregion
}
