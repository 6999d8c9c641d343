namespace Reflector.CodeModel
{
	using System.Reflection;
	
	#region Class EventReferenceExpression
	/// <summary>
	/// Represents the referring to an event.
	/// </summary>
	public class EventReferenceExpression : Expression
	{
		#region Fields
		
		private Expression target;
		/// <summary>
		/// Target stays null until set; the constructor sets only the event.
		/// </summary>
		private EventInfo evt;
		
		#endregion
		
		#region Constructors
		
		/// <summary>
		/// Initializes a new instance of the <see cref="EventReferenceExpression"/> class.
		/// </summary>
		public EventReferenceExpression(EventInfo eventInfo) 
		{
			this.evt = eventInfo;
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
		/// Gets or sets the event.
		/// </summary>
		/// <value>The event.</value>
		public EventInfo Event
		{
			get { return this.evt; }
			set { this.evt = value; }
		}
		
		#endregion
	}
	
	#endregion
}
