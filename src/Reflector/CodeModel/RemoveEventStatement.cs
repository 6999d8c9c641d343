namespace Reflector.CodeModel
{
	#region Class RemoveEventStatement
	/// <summary>
	/// Represents the removing of an event listener.
	/// </summary>
	public class RemoveEventStatement : Statement
	{
		#region Fields
		
		/// <summary>
		/// As in AttachEventStatement, Event holds an event reference and Listener any
		/// expression, typically a delegate creation.
		/// </summary>
		private EventReferenceExpression evt;
		private Expression listener;
		
		#endregion

		#region Constructors
		
		/// <summary>
		/// Initializes a new instance of the <see cref="RemoveEventStatement"/> class.
		/// </summary>
		public RemoveEventStatement() {}
		
		#endregion
	
		#region Properties
		
		/// <summary>
		/// Gets or sets the event.
		/// </summary>
		/// <value>The event.</value>
		public EventReferenceExpression Event
		{
			get { return this.evt; }
			set { this.evt = value; }
		}
		
		/// <summary>
		/// Gets or sets the listener.
		/// </summary>
		/// <value>The listener.</value>
		public Expression Listener
		{
			get { return this.listener; }
			set { this.listener = value; }
		}
		
		#endregion
	}
	
	#endregion
}
