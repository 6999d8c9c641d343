namespace Reflector.CodeModel
{
	using System.Reflection;
	
	#region Class PropertyReferenceExpression
	/// <summary>
	/// Represents the object that refers to a property.
	/// </summary>
	public class PropertyReferenceExpression : Expression
	{
		#region Fields
		
		/// <summary>
		/// Target stays null until set; the constructor sets only the property.
		/// </summary>
		private Expression target;
		private PropertyInfo property;
		
		#endregion

		#region Constructors
		
		/// <summary>
		/// Initializes a new instance of the <see cref="PropertyReferenceExpression"/> class.
		/// </summary>
		/// <param name="property">The property.</param>
		public PropertyReferenceExpression(PropertyInfo property)
		{
			this.property = property;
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
		/// Gets or sets the property.
		/// </summary>
		/// <value>The property.</value>
		public PropertyInfo Property
		{
			get { return this.property; }
			set { this.property = value; }
		}
		
		#endregion
	}
	
	#endregion
}
