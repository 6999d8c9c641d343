namespace Reflector.CodeModel
{
	#region Class AttachEventStatement
	/// <summary>
	/// Represents the attaching of an event statement.
	/// </summary>
	public class AttachEventStatement : Statement
	{
		#region Fields
		
		/// <summary>
		/// Event holds an event reference, while Listener can be any expression, typically a
		/// delegate creation.
		/// </summary>
		private EventReferenceExpression evt;
		private Expression listener;
		
		#endregion

		#region Constructors
		
		/// <summary>
		/// Initializes a new instance of the <see cref="AttachEventStatement"/> class.
		/// </summary>
		public AttachEventStatement() {}
		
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
