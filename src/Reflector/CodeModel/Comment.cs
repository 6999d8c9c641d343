namespace Reflector.CodeModel
{
	#region Class Comment
	/// <summary>
	/// Represents a comment.
	/// </summary>
	public class Comment
	{
		#region Fields
		
		private string text;
		
		#endregion
		
		#region Constructors
		
		/// <summary>
		/// Initializes a new instance of the <see cref="Comment"/> class.
		/// </summary>
		public Comment() {}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="Comment"/> class.
		/// </summary>
		/// <param name="text">The text.</param>
		public Comment(string text) 
		{
			// Text can be null; no check is made.
			this.text = text;
		}
		#endregion
		
		#region Properties
		
		/// <summary>
		/// Gets or sets the text comment.
		/// </summary>
		/// <value>The text comment.</value>
		public string Text
		{
			get { return this.text; }
			set { this.text = value; }
		}
		
		#endregion
	}
	
	#endregion
}
