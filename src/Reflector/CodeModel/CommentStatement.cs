namespace Reflector.CodeModel
{
	#region Class CommentStatement
	/// <summary>
	/// Represents a comment statement.
	/// </summary>
	public class CommentStatement : Statement
	{
		#region Fields
		
		private Comment comment;
		
		#endregion
		
		#region Constructors
		
		/// <summary>
		/// Initializes a new instance of the <see cref="CommentStatement"/> class.
		/// </summary>
		public CommentStatement() {}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="CommentStatement"/> class.
		/// </summary>
		/// <param name="text">The text.</param>
		public CommentStatement(string text) 
		{
			// The text constructor always creates a new Comment; the parameterless one leaves it
			// null.
			this.comment = new Comment(text);
		}
		
		#endregion
		
		#region Properties

		/// <summary>
		/// Gets or sets the comment.
		/// </summary>
		/// <value>The comment.</value>
		public Comment Comment
		{
			get { return this.comment; }
			set { this.comment = value; }
		}
		
		#endregion
	}
	
	#endregion
}
