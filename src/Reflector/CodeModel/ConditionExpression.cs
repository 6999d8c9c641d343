namespace Reflector.CodeModel
{
	#region Class ConditionExpression
	/// <summary>
	/// Initializes a new instance of an <see cref="Expression"></see> that conditionally specifies the true expression or the false expression.
	/// </summary>
	public class ConditionExpression : Expression
	{
		#region Fields
		
		/// <summary>
		/// This class has no constructor of its own, so all three parts start null.
		/// </summary>
		private Expression condition;
		private Expression trueExpression;
		private Expression falseExpression;

		#endregion
		
		#region Properties
		
		/// <summary>
		/// Gets or sets the condition expression.
		/// </summary>
		/// <value>The condition expression.</value>
		public Expression Condition
		{
			get { return this.condition; }
			set { this.condition = value; }
		}
		
		/// <summary>
		/// Gets or sets the true expression.
		/// </summary>
		public Expression TrueExpression
		{
			get { return this.trueExpression; }
			set { this.trueExpression = value; }
		}
		
		/// <summary>
		/// Gets or sets the false expression.
		/// </summary>
		public Expression FalseExpression
		{
			get { return this.falseExpression; }
			set { this.falseExpression = value; }
		}
		
		#endregion
	}
	
	#endregion
}
