using System;
using System.Windows.Forms;

using Microsoft.SharePoint.Client;

using LanmeRix.SharePoint.Client.Controls.FieldControls;

namespace LanmeRix.SharePoint.Client.Controls
{
    /// <summary>
    /// One row of the item form: the field's caption beside its editor. Reports each change of the
    /// editor with the field's identity and the editor's value.
    /// </summary>
    public class SPFieldControl : TableLayoutPanel
    {
        private readonly Field m_field;
        private readonly IFieldControl m_editor;

        public event EventHandler<ChangedEventArgs> OnChanged;

        /// <summary>
        /// While set, changes of the editor are not reported.
        /// </summary>
        public bool SuppressOnChangeEvent { get; set; }

        public SPFieldControl(ListItem li, Field field)
        {
            m_field = field ?? throw new ArgumentNullException(nameof(field));
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            // Caption and editor columns of fixed width; the cap keeps a flow layout from stretching a row.
            MaximumSize = new System.Drawing.Size(500, 0);
            ColumnCount = 2;
            ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 175F));
            ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 325F));
            Controls.Add(SPFieldControlFactory.CreateFieldLabelControl(field), 0, 0);

            m_editor = SPFieldControlFactory.CreateFieldControl(((ClientContext)li.Context).Site, field);
            m_editor.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
            m_editor.OnChanged += Editor_OnChanged;
            Controls.Add((Control)m_editor, 1, 0);
        }

        /// <summary>
        /// Shows a value read from the item in the editor.
        /// </summary>
        public void SetField(object value)
        {
            m_editor.SelectedValue = value;
        }

        private void Editor_OnChanged(object sender, EventArgs e)
        {
            if (!SuppressOnChangeEvent)
            {
                OnChanged?.Invoke(this, new ChangedEventArgs
                {
                    FieldGuid = m_field.Id,
                    FieldName = m_field.Title,
                    FieldInternalName = m_field.InternalName,
                    FieldValue = m_editor.SelectedValue
                });
            }
        }

        /// <summary>
        /// Each field takes a row of its own in the item form's flow.
        /// </summary>
        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            (Parent as FlowLayoutPanel)?.SetFlowBreak(this, true);
        }
    }
}
