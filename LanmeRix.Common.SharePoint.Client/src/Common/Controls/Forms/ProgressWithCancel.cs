using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;

namespace LanmeRix.Common.Controls.Forms
{
    /// <summary>
    /// Modal progress window that runs the work on a BackgroundWorker once it is shown, so
    /// ShowDialog returns only when the work has ended. The work gets the worker as sender and
    /// reports ReportProgress(count, text): count (of the maximum) moves the bar and text is shown
    /// above it. Cancel, or closing the window, sets CancellationPending for the work to see. When
    /// the work ends, OnWorkCompleted is raised on the UI thread, then the window closes.
    /// </summary>
    public class ProgressWithCancel : Form
    {
        public delegate void Completed(object sender, RunWorkerCompletedEventArgs e);

        public event Completed OnWorkCompleted;

        private readonly BackgroundWorker m_Worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
        private readonly Label lbStatus;
        private readonly ProgressBar pbProgress;
        private readonly Button btnCancel;
        private Exception m_Error;

        public ProgressWithCancel(string title, int maximum, DoWorkEventHandler work, Icon icon)
        {
            Text = title;
            Icon = icon;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(400, 100);

            lbStatus = new Label { Location = new Point(12, 12), Size = new Size(376, 20), AutoEllipsis = true };
            pbProgress = new ProgressBar { Location = new Point(12, 36), Size = new Size(376, 20), Maximum = maximum };
            btnCancel = new Button { Text = "Cancel", Location = new Point(313, 66), Size = new Size(75, 23) };
            btnCancel.Click += (s, e) => CancelWork();
            Controls.AddRange(new Control[] { lbStatus, pbProgress, btnCancel });

            m_Worker.DoWork += work;
            m_Worker.ProgressChanged += Worker_ProgressChanged;
            m_Worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
            Shown += (s, e) => m_Worker.RunWorkerAsync();
            FormClosing += ProgressWithCancel_FormClosing;
        }

        /// <summary>
        /// Shows the window until the work has ended. An exception thrown by the work is thrown
        /// again here, after OnWorkCompleted, so it reaches the caller's own error handling.
        /// </summary>
        public new DialogResult ShowDialog()
        {
            DialogResult result = base.ShowDialog();
            if (m_Error != null)
            {
                ExceptionDispatchInfo.Capture(m_Error).Throw();
            }
            return result;
        }

        private void CancelWork()
        {
            m_Worker.CancelAsync();
            btnCancel.Enabled = false;
        }

        private void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            pbProgress.Value = e.ProgressPercentage;
            lbStatus.Text = e.UserState as string;
        }

        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            m_Error = e.Error;
            OnWorkCompleted?.Invoke(this, e);
            Close();
        }

        /// <summary>
        /// The window stays open while the work runs: closing it only asks the work to stop.
        /// </summary>
        private void ProgressWithCancel_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (m_Worker.IsBusy)
            {
                e.Cancel = true;
                CancelWork();
            }
        }
    }
}
