namespace SharePointConnector
{
	/// <summary>
	/// Counter that can be reset and copied.
	/// </summary>
	internal abstract class ResettableCounter : ValueHolderBase
	{
		/// <summary>
		/// Copied by Clone and cleared by Reset; the two are kept apart from the state that
		/// subclasses keep.
		/// </summary>
		private long count;

		protected abstract void ResetCore();

		public abstract ResettableCounter CreateCopy();

		#region Init

		/// <summary>
		/// Initializes a new instance of ResettableCounter class.
		/// </summary>
		/// <param name="b">Value passed to the base holder.</param>
		protected ResettableCounter(object b):base(b,-99,false)
		{
		}

		#endregion Init

		#region Clone()

		public ResettableCounter Clone()
		{
			// The subclass makes the copy and this method carries over the count.
			ResettableCounter d=CreateCopy();
			d.count=this.count;
			return d;
		}

		#endregion Clone()

		#region Reset()

		public void Reset()
		{
			this.count=0;
			// The count is cleared before the subclass resets its own state.
			ResetCore();
		}

		#endregion Reset()

		#region Increment()

		public void Increment()
		{
			// No overflow check; past long.MaxValue it wraps to a negative value.
			this.count++;
		}

		#endregion Increment()

		#region GetValue()

		public long GetValue()
		{
			return this.count;
		}

		#endregion GetValue()

		#region ClearCounter()

		protected void ClearCounter()
		{
			this.count=0;
		}

		#endregion ClearCounter()
	}
}
