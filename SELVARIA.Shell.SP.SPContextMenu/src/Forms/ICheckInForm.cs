using System;
using System.Windows.Forms;

namespace SELVARIA.Shell.SP.SPContextMenu.Forms
{
    /// <summary>
    /// A modal check-in prompt: the comment, whether to check in a major version and whether to
    /// keep the check-out. The caller disposes it.
    /// </summary>
    public interface ICheckInForm : IDisposable
    {
        DialogResult ShowDialog();

        bool PublishAsMajor { get; }

        bool KeepCheckout { get; }

        string Comment { get; }
    }
}
