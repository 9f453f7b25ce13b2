/*
 * Orders file patterns by the Name of the category on the first entry of their ParentDirectories.
 * If either side has a null or empty list, a null category or an empty name, the pair compares as
 * equal (0).
 */
using System;
using System.Collections.Generic;

namespace ChuckCore.Model.Patterns.Comparer
{
	internal class FilePatternComparerCategory : IComparer<CFilePattern>
	{
		#region IComparer<CFilePattern> Members

		public int Compare(CFilePattern x, CFilePattern y)
		{
			if (x.ParentDirectories == null)
			{
				return 0;
			}
			if (x.ParentDirectories.Count == 0)
			{
				return 0;
			}
			if (y.ParentDirectories == null)
			{
				return 0;
			}
			if (y.ParentDirectories.Count == 0)
			{
				return 0;
			}
			CCategoryPattern xCategory = x.ParentDirectories[0].Category;
			if (xCategory == null)
			{
				return 0;
			}
			CCategoryPattern yCategory = y.ParentDirectories[0].Category;
			if (yCategory == null)
			{
				return 0;
			}
			if (String.IsNullOrEmpty(xCategory.Name))
			{
				return 0;
			}
			if (String.IsNullOrEmpty(yCategory.Name))
			{
				return 0;
			}
			// String.CompareTo compares using the current culture; for example, "Browser" against
			// "Email" gives a negative result, so "Browser" comes first.
			return xCategory.Name.CompareTo(yCategory.Name);
		}

		#endregion
	}
}
