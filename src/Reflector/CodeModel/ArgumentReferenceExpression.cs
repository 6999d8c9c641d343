namespace Reflector.CodeModel
{
	#region Class ArgumentReferenceExpression
	/// <summary>
	/// Specifies the parameter of a method.
	/// </summary>
	public class ArgumentReferenceExpression : Expression
	{
		#region Fields
		
		/// <summary>
		/// Matched by name against the method's parameters in GetExpressionType.
		/// </summary>
		private string parameterName;
		
		#endregion
		
		#region Constructors
		
		/// <summary>
		/// Initializes a new instance of the <see cref="ArgumentReferenceExpression"/> class.
		/// </summary>
		public ArgumentReferenceExpression() {}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="ArgumentReferenceExpression"/> class.
		/// </summary>
		/// <param name="parameterName">Name of the parameter.</param>
		public ArgumentReferenceExpression(string parameterName) 
		{ 
			this.parameterName = parameterName;
		}

		#endregion
		
		#region Properties
		
		/// <summary>
		/// Gets or sets the name of the parameter, otherwise returns empty <see cref="string"/>.
		/// </summary>
		public string ParameterName
		{
			get
			{
				// A null name is read back as an empty string, so callers never get null.
				if (this.parameterName != null) return this.parameterName;
				return string.Empty;
			}
			set { this.parameterName = value; }
		}

		#endregion
	}
	
	#endregion
}
