namespace Reflector.CodeModel
{
	using System.Reflection;
	
	#region Class DelegateCreateExpression
	/// <summary>
	/// Represents the object that initializes a new instance of the delegate type.
	/// </summary>	
	public class DelegateCreateExpression : Expression
	{
		#region Fields
		
		private TypeReference delegateType;
		private Expression target;
		/// <summary>
		/// MethodBase allows either a method or a constructor here.
		/// </summary>
		private MethodBase method;
		
		#endregion
		
		#region Constructors
		
		/// <summary>
		/// Initializes a new instance of the <see cref="DelegateCreateExpression"/> class.
		/// </summary>
		public DelegateCreateExpression() {}

		#endregion
	
		#region Properties
		
		/// <summary>
		/// Gets or sets the delegate type.
		/// </summary>
		/// <value>The delegate type.</value>
		public TypeReference DelegateType
		{
			get { return this.delegateType; }
			set { this.delegateType = value; }
		}
		
		/// <summary>
		/// Gets or sets the target expression.
		/// </summary>
		/// <value>The target expression.</value>
		public Expression Target
		{
			get { return this.target; }
			set { this.target = value; }
		}
		
		/// <summary>
		/// Gets or sets the method.
		/// </summary>
		/// <value>The method.</value>
		public MethodBase Method
		{
			get { return this.method; }
			set { this.method = value; }
		}
		
		#endregion
	}
	
	#endregion
}
