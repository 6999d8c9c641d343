namespace Reflector.CodeModel
{
	#region Class CatchClause
	/// <summary>
	/// Represents a catch clause.
	/// </summary>
	public class CatchClause
	{
		#region Fields
		
		private StatementCollection statements = new StatementCollection();
		/// <summary>
		/// Null until set; LocalName starts as an empty string rather than null.
		/// </summary>
		private TypeReference catchExceptionType = null;
		private string localName = string.Empty;
		
		#endregion

		#region Constructors
		
		/// <summary>
		/// Initializes a new instance of the <see cref="CatchClause"/> class.
		/// </summary>
		public CatchClause() {}

		#endregion

		#region Properties
		
		/// <summary>
		/// Gets or sets the local name.
		/// </summary>
		/// <value>The local name.</value>
		public string LocalName
		{
			get { return this.localName; }
			set { this.localName = value; }
		}
		
		/// <summary>
		/// Gets or sets the catch exception type.
		/// </summary>
		/// <value>The catch exception type.</value>
		public TypeReference CatchExceptionType
		{
			get { return this.catchExceptionType; }
			set { this.catchExceptionType = value; }
		}
		
		/// <summary>
		/// Gets the statements of the catch clause.
		/// </summary>
		/// <value>The statements of the catch clause.</value>
		public StatementCollection Statements
		{
			get { return this.statements; }
		}
	
		#endregion
	}
	
	#endregion
}
