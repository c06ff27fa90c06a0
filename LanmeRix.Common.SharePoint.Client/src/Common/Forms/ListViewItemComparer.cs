using System;
using System.Collections;
using System.Windows.Forms;

namespace LanmeRix.Common.Forms
{
    /// <summary>
    /// Sorts ListView items by the text of one column, in the order set on the ListView's Sorting
    /// (a ListView does not apply Sorting itself once a comparer is set). The column sorted by the
    /// previous comparer is kept, so a caller can tell a second click on the same column header.
    /// </summary>
    public class ListViewItemComparer : IComparer
    {
        private static int s_LastSortedColumn = -1;
        private readonly int m_Column;

        /// <summary>
        /// The column of the comparer made before this one, or -1 for the first.
        /// </summary>
        public int LastSortedColumn { get; }

        public ListViewItemComparer(int column)
        {
            m_Column = column;
            LastSortedColumn = s_LastSortedColumn;
            s_LastSortedColumn = column;
        }

        public int Compare(object x, object y)
        {
            var a = (ListViewItem)x;
            var b = (ListViewItem)y;
            int result = string.Compare(a.SubItems[m_Column].Text, b.SubItems[m_Column].Text, StringComparison.CurrentCulture);
            return a.ListView?.Sorting == SortOrder.Descending ? -result : result;
        }
    }
}
