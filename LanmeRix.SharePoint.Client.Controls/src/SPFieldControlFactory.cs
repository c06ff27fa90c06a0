/*
 * Builds Windows Forms editors and captions for SharePoint client fields. CreateFieldControl picks
 * an IFieldControl class from the field's kind and hands it a typed view of the field.
 * CreateFieldLabelControl builds a caption panel with a tooltip and a required-field marker. The
 * two methods share no state and can be called in any order.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;

using LanmeRix.SharePoint.Client.Controls.FieldControls;
using LanmeRix.Common.Extentions;

namespace LanmeRix.SharePoint.Client.Controls
{
    static class SPFieldControlFactory
    {
        /// <summary>
        /// Both arguments are checked first, and a null throws before any field property is read.
        /// The site is only passed on to lookup controls, but it is required for every field.
        /// </summary>
        public static IFieldControl CreateFieldControl(Microsoft.SharePoint.Client.Site site, Field field)
        {
            if (site == null)
                throw new ArgumentException("site");
            if (field == null)
                throw new ArgumentException("field");

            // Every branch of the switch, including default, assigns this, so the settings after
            // the switch always have a control.
            IFieldControl control
                ;

            switch (field.FieldTypeKind)
            {
                case FieldType.Invalid:
                    // Invalid kinds are told apart by TypeAsString: the two taxonomy type names
                    // get a managed metadata control, and any other type string gets the
                    // unsupported placeholder.
                    if (field.TypeAsString == "TaxonomyFieldType" ||
                        field.TypeAsString == "TaxonomyFieldTypeMulti")
                    {
                        control =
                            new SPManagedMetadataControl(field.Context.CastTo<TaxonomyField>(field));
                    }
                    else
                    {
                        control = new SPFieldUnsupportedControl(field);
                    }
                    break;

                case FieldType.Boolean:
                    control = new SPBooleanControl(field);
                    break;

                case FieldType.Number:
                    // CastTo gives a typed client object for the same field, so each control can
                    // read the settings of its own field type.
                    control = new SPNumberControl(field.Context.CastTo<FieldNumber>(field));
                    break;

                case FieldType.Currency:
                    control = new SPCurrencyControl(field.Context.CastTo<FieldCurrency>(field));
                    break;

                case FieldType.DateTime:
                    control = new SPDateTimePickerControl(field.Context.CastTo<FieldDateTime>(field));
                    break;

                case FieldType.Text:
                    control = new SPTextBoxControl(field.Context.CastTo<FieldText>(field));
                    break;

                case FieldType.Note:
                    // Note fields use a rich text control that is switched to multiline at
                    // creation.
                    control = new SPRichTextControl(field.Context.CastTo<FieldMultiLineText>(field))
                    {
                        Multiline = true
                    };
                    break;

                case FieldType.Lookup:
                    control = new SPLookupControl(field.Context.CastTo<FieldLookup>(field), site);
                    break;

                case FieldType.Choice:
                    control = new SPChoiceControl(field.Context.CastTo<FieldChoice>(field));
                    break;

                case FieldType.MultiChoice:
                    control = new SPMultiChoiceControl(field.Context.CastTo<FieldMultiChoice>(field));
                    break;

                case FieldType.File:
                    control = new SPFileControl(field);
                    break;

                case FieldType.URL:
                    control = new SPUrlFieldControl(field.Context.CastTo<FieldUrl>(field));
                    break;

                case FieldType.User:
                    control = new SPPeoplePickerControl(field.Context.CastTo<FieldUser>(field));
                    break;

                // Field kinds with no case here, such as Calculated or Counter, fall back to a
                // placeholder control instead of throwing.
                default:
                    control = new SPFieldUnsupportedControl(field);
                    break;
            }

            // The control is named after the display title, not the internal name, so two fields
            // with the same title get controls with the same Name.
            control.Name = field.Title;
            control.CausesValidation = true;

            return control;
        }

        /// <summary>
        /// Returns an auto-sizing panel that grows and shrinks with its content, holding the title
        /// label and, for required fields, a marker label to its right.
        /// </summary>
        public static FlowLayoutPanel CreateFieldLabelControl(Field field)
        {
            if (field == null) throw new ArgumentNullException("field");

            FlowLayoutPanel panel = new FlowLayoutPanel()
            {
                FlowDirection = System.Windows.Forms.FlowDirection.LeftToRight,
                AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink,
                AutoSize = true
            };

            Label label = new Label()
            {
                AutoSize = true,
                Text = field.Title
            };

            // A null description becomes an empty string, so the tooltip always gets a non-null
            // body text.
            var description = string.Empty;
            if (field.Description != null) description = field.Description;

            label.ShowToolTip(field.Title, description, ToolTipIcon.None);
            
            panel.Controls.Add(label);
            if (field.Required)
            {
                Label rq = new Label()
                {
                    AutoSize = true,
                    Text = Properties.Resources.LABEL_REQUESID_FIELD_ASTRIK,
                    ForeColor = Color.Red
                };

                // The bold font is built from the label's inherited font, so only the style
                // changes and the size and family stay the same.
                rq.Font = new Font(rq.Font, FontStyle.Bold);

                panel.Controls.Add(rq);
            }

            return panel;
        }
    }
}
