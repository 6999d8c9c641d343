namespace Reflector.CodeModel
{
	using System.Collections;
	
	#region Class SwitchCaseCollection
	/// <summary>
	/// Represents the collection of switch cases.
	/// </summary>
	public class SwitchCaseCollection : CollectionBase
	{
		#region Constructors
		
		/// <summary>
		/// Initializes a new instance of the <see cref="SwitchCaseCollection"/> class.
		/// </summary>
		public SwitchCaseCollection() {}

		#endregion

		#region Indexers
		
		/// <summary>
		/// Gets the switch case.
		/// </summary>
		/// <value>The switch case.</value>
		public SwitchCase this[int index] 
		{
			get { return ((SwitchCase)(List[index])); }
		}
		
		#endregion
		
		#region Methods
		
		/// <summary>
		/// Adds the specified value.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>The index.</returns>
		public int Add(SwitchCase value) 
		{
			return List.Add(value);
		}
		
		#endregion
	}
	
	#endregion
}
