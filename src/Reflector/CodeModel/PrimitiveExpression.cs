namespace Reflector.CodeModel
{
	#region Class PrimitiveExpression
	/// <summary>
	/// Represents a literal value.
	/// </summary>
	public class PrimitiveExpression : Expression
	{
		#region Fields
		
		/// <summary>
		/// Null, or a boxed number, string or bool.
		/// </summary>
		private object value;
		
		#endregion

		#region Constructors
		
		/// <summary>
		/// Initializes a new instance of the <see cref="PrimitiveExpression"/> class.
		/// </summary>
		/// <param name="value">The value.</param>
		public PrimitiveExpression(object value)
		{
			this.value = value;
		}
		
		#endregion
	
		#region Properties
		
		/// <summary>
		/// Gets or sets the value.
		/// </summary>
		/// <value>The value.</value>
		public object Value
		{
			get { return this.value; }
			set { this.value = value; }
		}
		
		#endregion
	}
	
	#endregion
}
