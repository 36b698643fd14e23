using System;

namespace SharePointConnector
{
	/// <summary>
	/// An item with a weight and a bonus flag that is used to pick the preferred of two items.
	/// </summary>
	internal sealed class PriorityItem : ICloneable
	{
		private int Index;
        
		private bool Added;

		/// <summary>
		/// A constructor for <see cref="PriorityItem"/>.
		/// </summary>
		/// <param name="index">An integer specifying the weight.</param>
		/// <param name="added">A boolean specifying whether the bonus applies.</param>
		public PriorityItem(int index, bool added) 
		{ 
			this.Index = index; 
			this.Added = added; 
		}

		/// <summary>
		///	Get the weight of this item.
		/// </summary>
		/// <returns>An integer specifying the item's weight.</returns>
		public int GetWeight()
		{
			return this.Index;
		}

		/// <summary>
		/// Set the weight of this item.
		/// </summary>
		/// <param name="index">An integer to be set as the weight.</param>
		public void SetWeight(int index) {
			this.Index = index;
		}

		/// <summary> 
		/// Returns the weight, increased by the given amount when the bonus applies.
		/// </summary>
		/// <param name="idx">The amount added when the bonus applies.</param>
		/// <returns>The effective weight.</returns>
		public int GetEffectiveWeight(int idx) {
			// This gives the same value PickBetter computes for each item before comparing. For
			// example, weight 3 with the bonus and idx 2 gives 5.
			if (Added) {
				return idx + Index;
			} else {
				return Index;
			}
		}
		
		/// <summary>
		/// Whether the bonus applies to this item.
		/// </summary>
		/// <returns>A boolean that represents whether the bonus applies.</returns>
		public bool HasBonus() {
			return this.Added;
		}

		/// <summary>
		/// Sets whether the bonus applies.
		/// </summary>
		/// <param name="added">The boolean that represents whether the bonus applies.</param>
		public void SetBonus(bool added) {
			this.Added = added;
		}

		/// <summary>
		/// Picks the item with the lower effective weight; ties are decided by the bonus flag and the inverse option.
		/// </summary>
		/// <param name="childNode1">First item.</param>
		/// <param name="childNode2">Second item.</param>
		/// <param name="idx">The amount added to the weight of an item whose bonus applies.</param>
		/// <param name="inverse">A boolean that reverses the decision on ties.</param>
		/// <returns>The preferred item.</returns>
		public static PriorityItem PickBetter(PriorityItem childNode1, PriorityItem childNode2, int idx, bool inverse) {
			// Sentinel is checked by reference before anything else, and childNode1 is returned
			// whichever argument is the Sentinel. When childNode1 is the Sentinel, the result is
			// the Sentinel itself.
			if (childNode1 == Sentinel || childNode2 == Sentinel) {
				return childNode1;
			}
			// A null childNode2 leaves childNode1 as the result. childNode1 must not be null: the
			// only null check is on childNode2, and GetWeight is called on childNode1 next.
			if (childNode2 == null) {
				return childNode1;
			}
			// This adjustment must match GetEffectiveWeight. Weights are added in unchecked int
			// arithmetic, so a weight near int.MaxValue plus idx wraps to a negative value and
			// then compares as the lower weight.
			int index1 = childNode1.GetWeight();
			if (childNode1.HasBonus()) {
				index1 += idx;
			}
			int index2 = childNode2.GetWeight();
			if (childNode2.HasBonus()) {
				index2 += idx;
			}

			// The lower effective weight wins. For example, weights 3 (with bonus) and 5 (without)
			// with idx 2 give 5 and 5, which is a tie. With idx 1 they give 4 and 5, and
			// childNode1 wins.
			if (index1 > index2) {
				return childNode2;
			} else if (index1 == index2) {
				// On a tie only childNode1's bonus flag is consulted. Without inverse, childNode1
				// wins unless it has the bonus. With inverse, childNode1 wins only if it has the
				// bonus. In the 5-and-5 example, childNode2 is returned without inverse and
				// childNode1 with it.
				if (!inverse) {
					if (!childNode1.HasBonus()) {
						return childNode1;
					} else {
						return childNode2;
					}
				} else {
					if (!childNode1.HasBonus()) {
						return childNode2;
					} else {
						return childNode1;
					}
				}
			} else {
				return childNode1;
			}
		}

		/// <summary>
		/// Checks whether neither item is the sentinel, or both are the same item.
		/// </summary>
		/// <param name="node1"> A PriorityItem object.</param>
		/// <param name="node2"> Another PriorityItem object.</param>
		/// <returns>Whether the items are valid or identical.</returns>
		public static bool IsEqualOrValid(PriorityItem node1, PriorityItem node2) {
			// This is true when neither argument is the Sentinel, or when both are the same
			// reference, including both being the Sentinel. A null argument counts as not the
			// Sentinel.
			return (node1 != Sentinel && node2 != Sentinel) || node1 == node2;
		}
		
		/// <summary>
		/// Clones an object.
		/// </summary>
		/// <returns>The object.</returns>
		public object Clone() {
			// The copy is a new object, so a clone of Sentinel has weight -1 but is not treated as
			// the Sentinel by PickBetter or IsEqualOrValid.
			return new PriorityItem(this.Index, this.Added);
		}

		/// <summary>
		/// Marks a missing item.
		/// </summary>
		public static PriorityItem Sentinel = new PriorityItem(-1, false);
	}
}
