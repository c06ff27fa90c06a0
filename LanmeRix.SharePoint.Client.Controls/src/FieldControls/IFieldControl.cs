/*
 * Shared contract for the field editors in these files: a required flag taken from the field, the
 * edited value as an untyped object, a change event, and anchor, name, colour and validation
 * settings.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace LanmeRix.SharePoint.Client.Controls.FieldControls
{
    public interface IFieldControl
    {
        bool Required
        {
            get;
        }

        [DefaultValue(AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right)]
        AnchorStyles Anchor { get; set; }
        event EventHandler<EventArgs> OnChanged;
        bool CausesValidation { get; set; }
        object SelectedValue { get; set; }
        string Name { get; set; }
        Color BackColor { get; set; }
    }
}
