/*
 * Compares two ListView items by the text in one column, so a list view can sort its rows. Set
 * SortColumn and Order before sorting. Column 3 is turned into dates through
 * SSCMVSIPUtils.ConvertToDateTime. Every other column is compared as text, ignoring case. The
 * result is negated for descending order and forced to zero when no order is set.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
	public class SSCMVSIPListViewColumnSorter : IComparer
	{
		private int ColumnToSort;
		private SortOrder OrderOfSort;
		private CaseInsensitiveComparer ObjectCompare;

		public SSCMVSIPListViewColumnSorter()
		{
			ColumnToSort = 0;
			OrderOfSort = SortOrder.None;
			ObjectCompare = new CaseInsensitiveComparer();
		}

		public int Compare(Object x, Object y)
		{
			int compareResult;
			ListViewItem listviewX, listviewY;


			listviewX = (ListViewItem)x;
			listviewY = (ListViewItem)y;

			// Both items need a subitem at index ColumnToSort, or the indexer throws.
			string text0 = listviewX.SubItems[ColumnToSort].Text;
			string text1 = listviewY.SubItems[ColumnToSort].Text;

			if (ColumnToSort == 3) // Date/Time Sort
			{
				// Blank cells become DateTime.MinValue, so they come before every real date in
				// ascending order.
				DateTime dtm0 = (text0 == "") ? DateTime.MinValue : SSCMVSIPUtils.ConvertToDateTime(text0);
				DateTime dtm1 = (text1 == "") ? DateTime.MinValue : SSCMVSIPUtils.ConvertToDateTime(text1);
				compareResult = DateTime.Compare(dtm0, dtm1);
			}
			else // String Sort
			{
				compareResult = ObjectCompare.Compare(text0, text1);
			}

			// Calculate correct return value based on object comparison
			if (OrderOfSort == SortOrder.Ascending)
			{
				return compareResult;
			}
			else if (OrderOfSort == SortOrder.Descending)
			{
				 return (-compareResult);
			}
			else return 0;
		}

		public int SortColumn
		{
			set {ColumnToSort = value;}
			get {return ColumnToSort;}
		}

		public SortOrder Order
		{
			set {OrderOfSort = value;}
			get {return OrderOfSort;}
		}
	}
}
