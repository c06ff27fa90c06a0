using System;
using System.Drawing;
using System.Windows.Forms;
using SELVARIA.Shell.SP.SPContextMenu;

namespace ContextMenuExample
{
    /// <summary>
    /// Plays Explorer for the extension: hands the paths on its command line to the context menu as
    /// Explorer does on a right-click and, when the menu applies to them, shows it in a window (at
    /// start and on each right-click) so that its items can be clicked.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Usage: ContextMenuExample PATH... (e.g. a WebDAV path such as
        /// \\example.sharepoint.com@SSL\DavWWWRoot\sites\team\Shared Documents\Plan.docx).
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            ContextMenuStrip menu = new SPContextMenu().QueryContextMenu(args);
            if (menu == null)
            {
                Console.WriteLine("The SharePoint menu is not offered for: " + string.Join(" ", args));
                return 1;
            }
            var form = new Form { Text = "Explorer (example)", Width = 640, Height = 400 };
            var files = new Label { Dock = DockStyle.Fill, Padding = new Padding(8), ContextMenuStrip = menu,
                Text = "Selected (right-click for the menu):" + Environment.NewLine + string.Join(Environment.NewLine, args) };
            form.Controls.Add(files);
            form.Shown += (s, e) => menu.Show(files, new Point(40, 60));
            Application.Run(form);
            return 0;
        }
    }
}
