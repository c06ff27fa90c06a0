/*
 * Hosts one editor for a SharePoint choice field inside an auto-sizing panel, picked once in the
 * constructor from the field's EditFormat: a drop-down for Dropdown, a radio-button group for
 * RadioButtons, and an error label otherwise. Change events from either editor are re-raised as
 * OnChanged with the panel as sender. SelectedValue checks EditFormat again on every get and set
 * to reach the editor that was built, so it throws NotSupportedException for any other format.
 */
using LanmeRix.SharePoint.Client.Controls.Properties;
using Microsoft.SharePoint.Client;
using System;
using System.Linq;
using System.Windows.Forms;

namespace LanmeRix.SharePoint.Client.Controls.FieldControls
{
    public class SPChoiceControl : Panel, IFieldControl
    {
        private readonly FieldChoice m_field;
        private readonly Control m_choiceControl;
        /// <summary>
        /// At most one of these two fields is set, matching EditFormat; the other stays null.
        /// </summary>
        private readonly SpChoiceDropDownControlBase cbChoicesDropDown;
        private readonly SPChoiceRadioButtonControl spRBC;

        private SPChoiceControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// GrowAndShrink lets the panel fit its single child control.
        /// </summary>
        private void InitializeComponent()
        {
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        }

        public SPChoiceControl(FieldChoice fchoice) : this()
        {
            if (fchoice == null)
                throw new ArgumentNullException(nameof(fchoice));

            m_field = fchoice;

            if (fchoice.EditFormat == ChoiceFormatType.Dropdown)
            {
                cbChoicesDropDown = new SpChoiceDropDownControlBase(fchoice);
                // The order of the items follows the field's choice list.
                cbChoicesDropDown.Items.AddRange(fchoice.Choices.ToArray());
                cbChoicesDropDown.SelectedValueChanged += CbChoicesDropDown_SelectedValueChanged;
                // Copies the panel's width as it is now; the Left and Right anchors set below then
                // keep the drop-down's edges moving with the panel's.
                cbChoicesDropDown.Width = this.Width;
                m_choiceControl = cbChoicesDropDown;
            }
            else if (fchoice.EditFormat == ChoiceFormatType.RadioButtons)
            {
                spRBC = new SPChoiceRadioButtonControl(fchoice);
                // Adding to Choices makes the radio control create one button per distinct choice
                // text.
                spRBC.Choices.AddRange(fchoice.Choices);
                spRBC.OnChange += SpRBC_OnChange;
                m_choiceControl = spRBC;
            }
            else
            {
                // The label raises no OnChanged, and SelectedValue throws for this format.
                m_choiceControl = new Label { Text = Resources.ERROR_UNKNOWN_CHOICEFORMAT };
            }
            m_choiceControl.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
            Controls.Add(m_choiceControl);
        }

        private void SpRBC_OnChange(object sender, EventArgs e)
        {
            OnChanged?.Invoke(this, e);
        }

        private void CbChoicesDropDown_SelectedValueChanged(object sender, EventArgs e)
        {
            OnChanged?.Invoke(this, e);
        }

        public bool Required => m_field.Required;

        public object SelectedValue
        {
            get
            {
                if (m_field.EditFormat == ChoiceFormatType.Dropdown)
                {
                    return (cbChoicesDropDown.SelectedValue);
                }
                if (m_field.EditFormat == ChoiceFormatType.RadioButtons)
                {
                    return (spRBC.SelectedItem);
                }
                throw new NotSupportedException("Unknown EditFormat");
            }
            set
            {
                // A drop-down takes the value as is; for radio buttons a non-string value throws
                // InvalidCastException, and null or unknown text matches no button and changes
                // nothing.
                if (m_field.EditFormat == ChoiceFormatType.Dropdown)
                {
                    ((SpChoiceDropDownControlBase)m_choiceControl).SelectedValue = value;
                }
                else if (m_field.EditFormat == ChoiceFormatType.RadioButtons)
                {
                    ((SPChoiceRadioButtonControl)m_choiceControl).SelectedItem = (string)value;
                }
                else throw new NotSupportedException("Unknown EditFormat");
            }
        }

        public event EventHandler<EventArgs> OnChanged;

        bool IFieldControl.CausesValidation
        {
            get { return CausesValidation; }
            set { CausesValidation = value; }
        }

        string IFieldControl.Name
        {
            get { return Name; }
            set { Name = value; }
        }
    }
}
