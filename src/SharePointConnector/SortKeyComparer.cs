/*
 * Orders objects so that those with isPriority come before those without. Between equal
 * priorities, lowercased sort keys are compared with AttributeMatcher.NU. Arguments that are not
 * SortKeyComparer instances compare as equal.
 */
using System.Collections;

namespace SharePointConnector
{
	internal class SortKeyComparer : IComparer
	{
		private readonly bool isPriority;
		private readonly string sortKey;

		public int Compare(object x, object y)
		{
			if (x is SortKeyComparer && y is SortKeyComparer)
			{
				SortKeyComparer left = (SortKeyComparer)x;
				SortKeyComparer right = (SortKeyComparer)y;
				if (left.isPriority && !right.isPriority)
				{
					return -1;
				}
				if (!left.isPriority && right.isPriority)
				{
					return 1;
				}
				string leftKey = left.SortKey().ToLower();
				string rightKey = right.SortKey().ToLower();
				return AttributeMatcher.NU(leftKey, rightKey);
			}
			return 0;
		}

		public string SortKey()
		{
			return sortKey;
		}
	}
}
