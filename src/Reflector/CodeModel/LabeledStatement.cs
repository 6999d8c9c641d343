namespace Reflector.CodeModel
{
	#region Class LabeledStatement
	/// <summary>
	/// Represents a labeled statement.
	/// </summary>
	public class LabeledStatement : Statement
	{
		#region Fields
		
		private string label;
		private Statement statement;
		
		#endregion
		
		#region Constructors
		
		/// <summary>
		/// Initializes a new instance of the <see cref="LabeledStatement"/> class.
		/// </summary>
		public LabeledStatement() {}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="LabeledStatement"/> class.
		/// </summary>
		/// <param name="label">The label value.</param>
		public LabeledStatement(string label)
		{ 
			this.label = label;
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="LabeledStatement"/> class.
		/// </summary>
		/// <param name="label">The label value.</param>
		/// <param name="statement">Target statement.</param>
		public LabeledStatement(string label, Statement statement)
		{ 
			this.label = label;
			this.statement = statement;
		}
		
		#endregion
		
		#region Properties

		/// <summary>
		/// Value that identifies a label.
		/// </summary>
		public string Label
		{
			get
			{
				// A null label reads back as an empty string.
				if (this.label != null) return this.label;
				return string.Empty;
			}
			set { this.label = value; }
		}
		
		/// <summary>
		/// Statement that follows the label.
		/// </summary>
		public Statement Statement
		{
			get { return this.statement; }
			set { this.statement = value; }
		}

		#endregion
	}
	
	#endregion
}
