/*
 * Fills a WinForms LinkLabel with a SharePoint list's title and a link to its default view.
 */
using System.Windows.Forms;
using LanmeRix.Common.Helpers;
using Microsoft.SharePoint.Client;

namespace LanmeRix.Common.SharePoint.Client
{
    public static class ListHelper
    {
        public static void SetDocumentLibraryLinkLabel(LinkLabel lbDocLib, string SPHost, List list)
        {
            if (lbDocLib != null)
            {
                if (list != null && !string.IsNullOrEmpty(SPHost))
                {
                    lbDocLib.Text = list.Title;

                    // DefaultViewUrl is server-relative, so SPHost must be scheme and host with no
                    // trailing slash, as GetSPHost returns it; Title and DefaultViewUrl must
                    // already be loaded.
                    string link = SPHost + list.DefaultViewUrl;
                    lbDocLib.Links.Clear();
                    lbDocLib.Links.Add(0, list.Title.Length, link);
                    // Removing the handler before adding it keeps repeated calls from attaching it
                    // twice.
                    lbDocLib.LinkClicked -= ControlHelper.lbDocLib_LinkClicked;
                    lbDocLib.LinkClicked += ControlHelper.lbDocLib_LinkClicked;
                }
                else
                {
                    lbDocLib.Text = "Error";
                }
            }
        }
    }
}
