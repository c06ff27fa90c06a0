using System;
using LanmeRix.SharePoint.Client.Controls.Flow.FieldControls;


namespace LanmeRix.SharePoint.Client.Controls.Flow
{
    public class FlowControlFactory
    {

        /// <summary>
        /// Builds the caption for one property: a panel that sizes itself to its contents and flows
        /// left to right, holding the title label and, when required, a red star right after it.
        /// </summary>
        public static System.Windows.Forms.FlowLayoutPanel CreateFlowControlLabel(dynamic prop, bool required)
        {
                       
            // prop is used as a key/value pair whose Value is a dictionary of schema attributes;
            // "title" is read without a presence check.
            string title = prop.Value["title"];
            System.Windows.Forms.FlowLayoutPanel flowLayoutPanelForLabelAndRequired = new System.Windows.Forms.FlowLayoutPanel()
            {
                FlowDirection = System.Windows.Forms.FlowDirection.LeftToRight,
                AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink,
                AutoSize = true
            };
            System.Windows.Forms.Label prop_label = new System.Windows.Forms.Label()
            {
                AutoSize = true,
                Text = title
            };
            flowLayoutPanelForLabelAndRequired.Controls.Add(prop_label);

            if (required)
            {
                System.Windows.Forms.Label required_lbl = new System.Windows.Forms.Label();
                // set Label's Text property to "*"
                required_lbl.Text = "*";

                // Set Label's Color to Red
                required_lbl.ForeColor = System.Drawing.Color.Red;

                flowLayoutPanelForLabelAndRequired.Controls.Add(required_lbl);
            }

            return flowLayoutPanelForLabelAndRequired;
        }

        /// <summary>
        /// Chooses the input control from the schema "type" of prop.Value. For strings, "format" is
        /// checked before "enum", so a string with both gets its control from the format alone. The
        /// control is named after prop.Key and gets the required flag.
        /// </summary>
        public static IFlowControl CreateFlowFieldControl(dynamic prop, bool required)
        {
            IFlowControl result = null;

            string type = prop.Value["type"];

            switch (type)
            {
                case "string":

                    // A string with a format never reaches the enum or plain text box branches
                    // below.
                    if (prop.Value.ContainsKey("format"))
                    {
                        if (prop.Value["format"] == "date")
                        {
                            result = new FlowDateTimePicker("yyyy-MM-dd");
                            break;
                        }

                        if (prop.Value["format"] == "email")
                        {
                            result = new FlowEmailTextBox();
                            break;
                        }

                        // Any other format jumps to default, so a format such as "uri" yields a
                        // label reading "Unsupported Type - string".
                        goto default;
                    }
                    else
                    {
                        if (prop.Value.ContainsKey("enum"))
                        {
                            // The whole property is passed, unlike the other constructors.
                            result = new FlowComboBox(prop);
                            break;
                        }

                        result = new FlowTextBox();
                    }
                    break;

                case "boolean":
                    result = new FlowBoolean();
                    break;

                case "number":
                    result = new FlowNumericTextBox();
                    break;
                case "object":
                    result = new FlowOpenFileDialog();
                    break;
                // Any unknown type becomes a read-only label naming that type, so the form still
                // shows the field.
                default:
                    FlowLabel lbl = new FlowLabel();
                    lbl.Text = "Unsupported Type - " + prop.Value["type"];
                    result = lbl;
                    break;
            }

            if (result != null)
            {
                ((System.Windows.Forms.Control)result).Name = prop.Key;
                ((System.Windows.Forms.Control)result).CausesValidation = true;
            }

            // Every switch branch assigns result, so it is set by this point.
            result.IsRequired = required;
            return result;
        }
    }
}
