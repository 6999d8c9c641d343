namespace Reflector.CodeModel
{
	using System;
	
	#region ExpressionCollection
	/// <summary>
	/// Typed list of expressions built on CollectionBase.
	/// </summary>
	public class ExpressionCollection : System.Collections.CollectionBase
	{
		#region Constructors
		
		/// <summary>
		/// Initializes a new instance of the <see cref="ExpressionCollection"/> class.
		/// </summary>
		public ExpressionCollection() {}

		#endregion

		#region Indexers
		
		/// <summary>
		/// Gets or sets the expression.
		/// </summary>
		/// <value>The expression.</value>
		public Expression this[int index] 
		{
			get { return ((Expression)(List[index])); }
			set { List[index] = value; }
		}
		
		#endregion
		
		#region Methods
		
		/// <summary>
		/// Adds the specified value.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>The index.</returns>
		public int Add(Expression value) 
		{
			return List.Add(value);
		}
		
		/// <summary>
		/// Adds the range.
		/// </summary>
		/// <param name="value">The value.</param>
		public void AddRange(Expression[] value) 
		{
			if (value == null) throw new ArgumentNullException("value");
			for (int i = 0; i < value.Length; i++) {
				this.Add(value[i]);
			}
		}
		
		/// <summary>
		/// Adds the range.
		/// </summary>
		/// <param name="value">The value.</param>
		public void AddRange(ExpressionCollection value) 
		{
			// The count is read once, so adding a collection to itself copies only the original
			// items.
			if (value == null) throw new ArgumentNullException("value");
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
		public bool Contains(Expression value) 
		{
			return List.Contains(value);
		}
		
		/// <summary>
		/// Copies to the specified array.
		/// </summary>
		/// <param name="array">The target array.</param>
		/// <param name="index">The target index.</param>
		public void CopyTo(Expression[] array, int index) 
		{
			List.CopyTo(array, index);
		}
		
		/// <summary>
		/// Gets the index of the specified value.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns></returns>
		public int IndexOf(Expression value) 
		{
			return List.IndexOf(value);
		}
		
		/// <summary>
		/// Inserts the specified value.
		/// </summary>
		/// <param name="index">The index.</param>
		/// <param name="value">The value.</param>
		public void Insert(int index, Expression value) 
		{
			List.Insert(index, value);
		}
		
		/// <summary>
		/// Removes the specified value.
		/// </summary>
		/// <param name="value">The value.</param>
		public void Remove(Expression value) 
		{
			List.Remove(value);
		}
		
		#endregion
	}
	
	#endregion
}
