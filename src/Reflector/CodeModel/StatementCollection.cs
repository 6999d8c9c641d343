namespace Reflector.CodeModel
{
	using System;
	using System.Collections;
	
	#region Class StatementCollection
	/// <summary>
	/// Represents the collection of statements.
	/// </summary>
	public class StatementCollection : CollectionBase
	{
		#region Constructors
		
		/// <summary>
		/// Initializes a new instance of the <see cref="StatementCollection"/> class.
		/// </summary>
		public StatementCollection() {}

		#endregion

		#region Indexers
		
		/// <summary>
		/// Gets or sets the statement.
		/// </summary>
		/// <value>The statement.</value>
		public Statement this[int index] 
		{
			get { return ((Statement)(List[index])); }
			set { List[index] = value; }
		}
		
		#endregion
		
		#region Methods
		
		/// <summary>
		/// Adds the specified value.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>The index.</returns>
		public int Add(Statement value) 
		{
			return List.Add(value);
		}
		
		/// <summary>
		/// Adds the range.
		/// </summary>
		/// <param name="value">The value.</param>
		public void AddRange(StatementCollection value) 
		{
			// The count is read once, so adding a collection to itself copies only the original
			// items.
			if (value == null) throw new ArgumentNullException("value");
			for (int i = 0, c = value.Count; i < c; i++) {
				this.Add(value[i]);
			}
		}
		
		/// <summary>
		/// Inserts the specified value.
		/// </summary>
		/// <param name="index">The index.</param>
		/// <param name="value">The value.</param>
		public void Insert(int index, Statement value) 
		{
			List.Insert(index, value);
		}
		
		/// <summary>
		/// Removes the specified value.
		/// </summary>
		/// <param name="value">The value.</param>
		public void Remove(Statement value) 
		{
			List.Remove(value);
		}
		
		#endregion
	}
	
	#endregion
}
