namespace Reflector.CodeModel
{
	using System;
	using System.Collections;
	
	#region Class CatchClauseCollection
	/// <summary>
	/// Represents the collection of catch clauses.
	/// </summary>
	public class CatchClauseCollection : CollectionBase
	{
		#region Constructors
		
		/// <summary>
		/// Initializes a new instance of the <see cref="CatchClauseCollection"/> class.
		/// </summary>
		public CatchClauseCollection() {}

		#endregion

		#region Indexers
		
		/// <summary>
		/// Gets or sets the catch clause.
		/// </summary>
		/// <value>The catch clause.</value>
		public CatchClause this[int index] 
		{
			get { return ((CatchClause)(List[index])); }
			set { List[index] = value; }
		}
		
		#endregion
		
		#region Methods
		
		/// <summary>
		/// Adds the specified value.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>The index.</returns>
		public int Add(CatchClause value) 
		{
			return List.Add(value);
		}
		
		/// <summary>
		/// Adds the range.
		/// </summary>
		/// <param name="value">The value.</param>
		public void AddRange(CatchClause[] value) 
		{
			// A null array throws; null items inside the array are added as they are.
			if (value == null) throw new ArgumentNullException("value");
			for (int i = 0; i < value.Length; i++) {
				this.Add(value[i]);
			}
		}
		
		/// <summary>
		/// Adds the range.
		/// </summary>
		/// <param name="value">The value.</param>
		public void AddRange(CatchClauseCollection value) 
		{
			if (value == null) throw new ArgumentNullException("value");
			// The count is read once, so items added to the source during the loop are not copied.
			for (int i = 0, c = value.Count; i < c; i++) {
				this.Add(value[i]);
			}
		}
		
		/// <summary>
		/// Determines whether the collection contains the specified value.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>
		/// 	<c>true</c> if the collection contains the specified value; otherwise, <c>false</c>.
		/// </returns>
		public bool Contains(CatchClause value) 
		{
			return List.Contains(value);
		}
		
		/// <summary>
		/// Copies to the specified array.
		/// </summary>
		/// <param name="array">The target array.</param>
		/// <param name="index">The target index.</param>
		public void CopyTo(CatchClause[] array, int index) 
		{
			List.CopyTo(array, index);
		}
		
		/// <summary>
		/// Gets the index of the specified value.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns></returns>
		public int IndexOf(CatchClause value) 
		{
			return List.IndexOf(value);
		}
		
		/// <summary>
		/// Inserts the specified value.
		/// </summary>
		/// <param name="index">The index.</param>
		/// <param name="value">The value.</param>
		public void Insert(int index, CatchClause value) 
		{
			List.Insert(index, value);
		}
		
		/// <summary>
		/// Removes the specified value.
		/// </summary>
		/// <param name="value">The value.</param>
		public void Remove(CatchClause value) 
		{
			List.Remove(value);
		}
		
		#endregion
	}
	
	#endregion
}
