using LanmeRix.SharePoint.Client.Controls.Properties;
using Microsoft.SharePoint.Client;
using System;
using System.Linq;
using System.Windows.Forms;

namespace LanmeRix.SharePoint.Client.Controls.FieldControls
{
    /// <summary>
    /// Panel that hosts either a drop-down or a radio-button group, depending on the choice field's
    /// EditFormat.
    /// </summary>
    public class SPChoiceControl : Panel, IFieldControl
    {
        private readonly FieldChoice f;
        private readonly Control C;
        private readonly SpChoiceDropDownControlBase cbChoicesDropDown;
        private readonly SPChoiceRadioButtonControl spRBC;

        private SPChoiceControl()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        }

        public SPChoiceControl(FieldChoice fchoice) : this()
        {
            if (fchoice == null)
                throw new ArgumentNullException(nameof(fchoice));

            f = fchoice;

            // Exactly one of cbChoicesDropDown or spRBC is set; the other stays null, and the
            // getters and setters branch on EditFormat again to pick the right one.
            if (fchoice.EditFormat == ChoiceFormatType.Dropdown)
            {
                cbChoicesDropDown = new SpChoiceDropDownControlBase(fchoice);
                // The cast to FieldMultiChoice exposes Choices; the order of the items follows the
                // field's choice list.
                cbChoicesDropDown.Items.AddRange(((FieldMultiChoice)fchoice).Choices.ToArray());
                cbChoicesDropDown.SelectedValueChanged += CbChoicesDropDown_SelectedValueChanged;
                // Width is taken from the panel at construction time; after that, the anchor below
                // handles resizing.
                cbChoicesDropDown.Width = this.Width;
                C = cbChoicesDropDown;
            }
            else if (fchoice.EditFormat == ChoiceFormatType.RadioButtons)
            {
                spRBC = new SPChoiceRadioButtonControl(fchoice);
                spRBC.Choices.AddRange(((FieldMultiChoice)fchoice).Choices);
                spRBC.OnChange += Flpc_OnChange;
                C = spRBC;
            }
            else
            {
                // For any other format a label is shown instead, and reading or writing
                // SelectedValue then throws NotSupportedException.
                C = new Label { Text = Resources.ERROR_UNKNOWN_CHOICEFORMAT };
            }
            // Anchoring to the left and right edges makes the child stretch with the auto-sized
            // panel.
            C.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
            Controls.Add(C);
        }

        private void Flpc_OnChange(object sender, EventArgs e)
        {
            OnChanged?.Invoke(this, e);
        }

        private void CbChoicesDropDown_SelectedValueChanged(object sender, EventArgs e)
        {
            OnChanged?.Invoke(this, e);
        }

        public bool Required => ((Field)f).Required;

        public object SelectedValue
        {
            get
            {
                if (f.EditFormat == ChoiceFormatType.Dropdown)
                {
                    return (cbChoicesDropDown.SelectedValue);
                }
                if (f.EditFormat == ChoiceFormatType.RadioButtons)
                {
                    return (spRBC.SelectedItem);
                }
                throw new NotSupportedException("Unknown EditFormat");
            }
            set
            {
                if (f.EditFormat == ChoiceFormatType.Dropdown)
                {
                    ((SpChoiceDropDownControlBase)C).SelectedValue = value;
                }
                else if (f.EditFormat == ChoiceFormatType.RadioButtons)
                {
                    ((SPChoiceRadioButtonControl)C).SelectedItem = (string)value;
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
