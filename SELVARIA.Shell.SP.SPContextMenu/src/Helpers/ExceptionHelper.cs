/*
 * Logs an exception through SharpShellHelper.Error and then shows it in a modal crash dialog,
 * using the Metro-styled form when SharpShellHelper.UseMetro is set and the plain form otherwise;
 * each form is disposed once ShowDialog returns.
 */
using System;
using MetroFramework;
using MetroFramework.Forms;
using SELVARIA.Shell.SP.SPContextMenu.CrashReporter;
using System.Windows.Forms;

namespace SELVARIA.Shell.SP.SPContextMenu.Helpers
{
    public static class ExceptionHelper
        {
            public static void HandleException(Exception ex)
            {
                SharpShellHelper.Error(ex.ToString(), ex);

            if (SharpShellHelper.UseMetro)
                {

                using (CatchErrorMetroForm frm = new CatchErrorMetroForm(ex))
                {
                    frm.ShowDialog();
                }
            }
                else
                {
                using (CatchErrorForm frm = new CatchErrorForm(ex))
                {
                    frm.ShowDialog();
                }
            }
            }
        }

    }
