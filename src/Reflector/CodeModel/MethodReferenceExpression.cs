namespace Reflector.CodeModel
{
	using System.Reflection;
	
	#region Class MethodReferenceExpression
	/// <summary>
	/// Represents the object that refers to a method.
	/// </summary>
	public class MethodReferenceExpression : Expression
	{
		#region Fields
		
		/// <summary>
		/// Target stays null until set; the constructor sets only the method.
		/// </summary>
		private Expression target;
		private MethodBase method;
		
		#endregion

		#region Constructors
		
		/// <summary>
		/// Initializes a new instance of the <see cref="MethodReferenceExpression"/> class.
		/// </summary>
		/// <param name="method">The method.</param>
		public MethodReferenceExpression(MethodBase method)
		{
			this.method = method;
		}
		
		#endregion
	
		#region Properties
		
		/// <summary>
		/// Gets or sets the target.
		/// </summary>
		/// <value>The target.</value>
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
