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
			// GetExpressionType casts the referenced member to MethodInfo, so a constructor here
			// makes it throw.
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
