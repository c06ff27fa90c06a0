using System.Collections.Generic;
using System.Windows.Forms;

namespace LanmeRix.Common.Controls
{
    /// <summary>
    /// A ListView that can host controls (e.g. a LinkLabel) over sub-item cells in Details view.
    /// The controls are placed again whenever the list paints, so they follow scrolling, resizing
    /// and column width changes.
    /// </summary>
    public class ListViewEx : ListView
    {
        private const int WM_PAINT = 0x000F;

        private readonly List<EmbeddedControl> m_EmbeddedControls = new List<EmbeddedControl>();

        private class EmbeddedControl
        {
            public Control Control;
            public int Column;
            public int Row;
        }

        /// <summary>
        /// Places control over the cell of the given column (sub-item index) and row (item index).
        /// </summary>
        public void AddEmbeddedControl(Control c, int column, int row)
        {
            m_EmbeddedControls.Add(new EmbeddedControl { Control = c, Column = column, Row = row });
            Controls.Add(c);
            c.BringToFront();
            PlaceEmbeddedControls();
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_PAINT)
            {
                PlaceEmbeddedControls();
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// A control is hidden outside Details view and while its row is scrolled up under the
        /// column headers.
        /// </summary>
        private void PlaceEmbeddedControls()
        {
            foreach (EmbeddedControl ec in m_EmbeddedControls)
            {
                if (View == View.Details && ec.Row < Items.Count && TopItem != null)
                {
                    var bounds = Items[ec.Row].SubItems[ec.Column].Bounds;
                    ec.Control.Bounds = bounds;
                    ec.Control.Visible = bounds.Top >= TopItem.Bounds.Top;
                }
                else
                {
                    ec.Control.Visible = false;
                }
            }
        }
    }
}
