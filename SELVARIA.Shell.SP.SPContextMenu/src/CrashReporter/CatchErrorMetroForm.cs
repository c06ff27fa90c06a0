/*
 * Shows an exception in a Metro-styled form, whose layout comes from CatchErrorForm.Build given
 * this form, the exception and Metro control types.
 */
using System;
using MetroFramework.Controls;
using SELVARIA.Shell.SP.SPContextMenu.Forms.Metro;

namespace SELVARIA.Shell.SP.SPContextMenu.CrashReporter
{
    /// <summary>
    /// The Metro twin of CatchErrorForm.
    /// </summary>
    public class CatchErrorMetroForm : BaseMetroForm
    {
        public CatchErrorMetroForm(Exception ex)
        {
            CatchErrorForm.Build<MetroLabel, MetroTextBox, MetroButton>(this, ex);
        }
    }
}
