// Stand-in for SharpShell's context-menu server: the SharpContextMenu base class of a shell context menu
// and the COMServerAssociation attribute that names the items it is registered for. Explorer, the host,
// hands the server the paths of the selected items and asks it for its menu; QueryContextMenu does
// that for a program that plays Explorer.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace SharpShell.Attributes
{
    public enum AssociationType
    {
        AllFiles
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class COMServerAssociationAttribute : Attribute
    {
        public COMServerAssociationAttribute(AssociationType associationType, params string[] associations)
        {
        }
    }
}

namespace SharpShell.SharpContextMenu
{
    public abstract class SharpContextMenu
    {
        /// <summary>
        /// The paths of the items selected when the menu was asked for.
        /// </summary>
        protected IEnumerable<string> SelectedItemPaths { get; private set; } = Enumerable.Empty<string>();

        protected abstract bool CanShowMenu();

        protected abstract ContextMenuStrip CreateMenu();

        /// <summary>
        /// What Explorer does on a right-click: hands over the selected paths, asks whether the menu
        /// applies to them and, when it does, returns the menu to show; otherwise null.
        /// </summary>
        public ContextMenuStrip QueryContextMenu(IEnumerable<string> selectedItemPaths)
        {
            SelectedItemPaths = selectedItemPaths.ToList();
            return CanShowMenu() ? CreateMenu() : null;
        }
    }
}
