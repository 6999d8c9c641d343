namespace Reflector.CodeModel
{
	#region Class GotoStatement
	/// <summary>
	/// JumpTo statement implementation.
	/// </summary>
	public class GotoStatement : Statement
	{
		#region Fields
		
		private LabeledStatement label;
		
		#endregion
		
		#region Constructors
		
		/// <summary>
		/// Initializes a new instance of the <see cref="GotoStatement"/> class.
		/// </summary>
		public GotoStatement(LabeledStatement label) 
		{
			// The label is fixed once built, because the property has no setter.
			this.label = label;
		}
		
		#endregion
	
		#region Properties
		
		/// <summary>
		/// LabeledStatement.
		/// </summary>
		public LabeledStatement Label
		{
			get { return this.label; }
		}
	
		#endregion
	}
	
	#endregion
}
