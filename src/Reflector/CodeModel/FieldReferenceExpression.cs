namespace Reflector.CodeModel
{
	using System.Reflection;
	
	#region Class FieldReferenceExpression
	/// <summary>
	/// Represents the object that refers to a field.
	/// </summary>
	public class FieldReferenceExpression : Expression
	{
		#region Fields
		
		private Expression target;
		private FieldInfo field;
		
		#endregion
		
		#region Constructors
		
		/// <summary>
		/// Initializes a new instance of the <see cref="FieldReferenceExpression"/> class.
		/// </summary>
		public FieldReferenceExpression(FieldInfo fieldInfo) 
		{
			// Target stays null until set; GetExpressionType uses only the field's type.
			field = fieldInfo;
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
		/// Gets or sets the field.
		/// </summary>
		/// <value>The field.</value>
		public FieldInfo Field
		{
			get { return this.field; }
			set { this.field = value; }
		}
		#endregion
	}
	
	#endregion
}
