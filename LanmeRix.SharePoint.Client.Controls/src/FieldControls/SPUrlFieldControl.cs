/*
 * Editor for a SharePoint URL field, stacked top to bottom: a test link, the URL box, a type
 * description label and the description box. The value is read back as a new FieldUrlValue built
 * from the two boxes. The URL box validates its own text, and only a URL that passes is written
 * into the link and reported through OnChanged. Description edits report a change on every
 * keystroke.
 */
using LanmeRix.Common.Extentions;
using LanmeRix.Common.Helpers;
using Microsoft.SharePoint.Client;
using LanmeRix.SharePoint.Client.Controls.Properties;
using System;
using System.ComponentModel;
using System.Windows.Forms;
using SP = Microsoft.SharePoint.Client;

namespace LanmeRix.SharePoint.Client.Controls.FieldControls
{
    public class SPUrlFieldControl : FlowLayoutPanel, IFieldControl
    {
        private readonly SP.FieldUrl SPField;
        /// <summary>
        /// Always holds a single link whose data is the current URL, kept in step by the
        /// constructor, the SelectedValue setter and Tburl_Validated.
        /// </summary>
        private readonly LinkLabel lbWebAddy;
        public bool Required
        {
            get
            {
                return SPField.Required;
            }
        }

        public event EventHandler<EventArgs> OnChanged;
        /// <summary>
        /// Each read builds a fresh FieldUrlValue, so changing the returned object does not touch
        /// the boxes.
        /// </summary>
        public object SelectedValue
        {
            get
            {
                return new SP.FieldUrlValue() { Url = tburl.Text, Description = tburldesc.Text };
            }

            set
            {
                // A null value changes nothing. Any other value is cast to FieldUrlValue and
                // throws if it is of another type.
                if (value != null)
                {
                    SP.FieldUrlValue urlValue = (SP.FieldUrlValue)value;
                    tburl.Text = urlValue.Url;
                    tburldesc.Text = urlValue.Description;
                    // The old link is cleared before the new one is added, so the link collection
                    // never grows past one entry.
                    lbWebAddy.Links.Clear();
                    lbWebAddy.Links.Add(23, 18, tburl.Text);
                }
            }
        }
        private readonly TextBox tburl;
        private readonly TextBox tburldesc;
        public SPUrlFieldControl(SP.FieldUrl f)
        {
            // The panel's top-down direction is set before the children are added below, and the
            // order of the Add calls is the order they appear on screen.
            InitializeComponent();
            SPField = f;
            tburl = new TextBox();
            // The URL box raises the change notice from Validated rather than TextChanged, so it
            // fires only for a URL that passed validation.
            tburl.Validating += Tburl_Validating;
            tburl.Validated += Tburl_Validated;
            tburl.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            tburldesc = new TextBox();
            tburldesc.TextChanged += tburldesc_TextChanged;
            tburldesc.Anchor = AnchorStyles.Left | AnchorStyles.Right;

            lbWebAddy = new LinkLabel()
            {
                Text = Resources.FIELD_URL_TEXT_TEST,
                AutoSize = true
            };
            lbWebAddy.LinkClicked += ControlHelper.lbDocLib_LinkClicked;
            lbWebAddy.Links.Clear();
            // The URL box is still empty here, so the link starts with empty data.
            lbWebAddy.Links.Add(23, 18, tburl.Text);
            var lbTypeDesc = new Label() { AutoSize = true, Text = Resources.SPURLFIELD_TYPEDESCRIPTION };
            Controls.Add(lbWebAddy);
            Controls.Add(tburl);
            Controls.Add(lbTypeDesc);
            Controls.Add(tburldesc);
        }

        private void Tburl_Validated(object sender, EventArgs e)
        {
            // The link follows the URL that passed validation.
            lbWebAddy.Links[0].LinkData = tburl.Text;
            OnChanged?.Invoke(this, e);
        }

        private void Tburl_Validating(object sender, CancelEventArgs e)
        {
            // An empty URL always passes. The required flag is not checked here. An earlier error
            // is cleared first.
            tburl.ClearToolTip();
            if (tburl.Text.Length > 0)
            {
                var valid = UrlHelper.IsValidUrl(tburl.Text);
                if (valid == false)
                {
                    tburl.ShowToolTipError(Resources.MSG_INVALID_URL, Resources.MSH_INVALID_URL_MSG);
                }
                // Cancelling keeps focus in the URL box until the text is emptied or becomes a
                // valid URL.
                e.Cancel = !valid;
            }
        }

        private void tburldesc_TextChanged(object sender, EventArgs e)
        {
            OnChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Holds only the panel's own layout setting; the children are created in the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            // 
            // SPUrlFieldControl
            // 
            FlowDirection = FlowDirection.TopDown;
            ResumeLayout(false);
        }

        #region IFieldControl

        /// <summary>
        /// Explicit interface members that forward to the panel's own properties.
        /// </summary>
        bool IFieldControl.CausesValidation
        {
            get
            {
                return this.CausesValidation;
            }
            set
            {
                this.CausesValidation = value;
            }
        }

        string IFieldControl.Name
        {
            get
            {
                return this.Name;
            }
            set
            {
                this.Name = value;
            }
        }

        #endregion
    }
}
