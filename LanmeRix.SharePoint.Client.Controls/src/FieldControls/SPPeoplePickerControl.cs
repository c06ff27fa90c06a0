/*
 * Editor for a SharePoint user field. It shows the chosen users as labels in a flow panel and
 * keeps them as an array of FieldUserValue. SelectedValue and the address-book dialog both replace
 * that array and then call PopulatePanel to rebuild the labels. The dialog path raises OnChanged
 * only when its result differs from the current users as an unordered multiset, which
 * ScrambledEquals decides.
 */
using LanmeRix.SharePoint.Client.Controls.Forms;
using Microsoft.SharePoint.Client;
using LanmeRix.SharePoint.Client.Controls.Properties;
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SP = Microsoft.SharePoint.Client;

namespace LanmeRix.SharePoint.Client.Controls.FieldControls
{
    public class SPPeoplePickerControl : UserControl, IFieldControl
    {
        public event EventHandler<EventArgs> OnChanged;

        /// <summary>
        /// The field supplies the required flag, the single or multiple mode, and the selection
        /// settings passed to the dialog.
        /// </summary>
        private readonly SP.FieldUser SPField;
        private Button btnCheckNames;
        private Button btnAddressBook;
        /// <summary>
        /// The field's context cast to ClientContext, handed to the people-picker dialog.
        /// </summary>
        private readonly SP.ClientContext m_cc;

        private FlowLayoutPanel pnlUsers;

        /// <summary>
        /// The single source of the current value. It may be null, and in single mode it holds at
        /// most one entry, which may itself be null.
        /// </summary>
        private SP.FieldUserValue[] m_UserValueList;
        public SPPeoplePickerControl(SP.FieldUser f)
        {
            if (f == null)
            {
                throw new ArgumentNullException("f");
            }
            InitializeComponent();
            SPField = f;
            m_cc = f.Context as SP.ClientContext;
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SPPeoplePickerControl));
            this.btnCheckNames = new System.Windows.Forms.Button();
            this.btnAddressBook = new System.Windows.Forms.Button();
            this.pnlUsers = new System.Windows.Forms.FlowLayoutPanel();
            this.SuspendLayout();
            // 
            // btnCheckNames
            // 
            this.btnCheckNames.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCheckNames.Image = ((System.Drawing.Image)(resources.GetObject("btnCheckNames.Image")));
            this.btnCheckNames.Location = new System.Drawing.Point(230, 0);
            this.btnCheckNames.Name = "btnCheckNames";
            this.btnCheckNames.Size = new System.Drawing.Size(23, 23);
            this.btnCheckNames.TabIndex = 4;
            this.btnCheckNames.UseVisualStyleBackColor = true;
            // 
            // btnAddressBook
            // 
            this.btnAddressBook.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnAddressBook.Image = global::LanmeRix.SharePoint.Client.Controls.Properties.Resources.addressbook;
            this.btnAddressBook.Location = new System.Drawing.Point(259, 0);
            this.btnAddressBook.Name = "btnAddressBook";
            this.btnAddressBook.Size = new System.Drawing.Size(23, 23);
            this.btnAddressBook.TabIndex = 5;
            this.btnAddressBook.UseVisualStyleBackColor = true;
            this.btnAddressBook.Click += new System.EventHandler(this.btnAddressBook_Click);
            // 
            // pnlUsers
            // 
            this.pnlUsers.AutoSize = true;
            this.pnlUsers.Location = new System.Drawing.Point(3, 3);
            this.pnlUsers.Name = "pnlUsers";
            this.pnlUsers.Size = new System.Drawing.Size(221, 20);
            this.pnlUsers.TabIndex = 6;
            // 
            // SPPeoplePickerControl
            // 
            this.Controls.Add(this.pnlUsers);
            this.Controls.Add(this.btnAddressBook);
            this.Controls.Add(this.btnCheckNames);
            this.Name = "SPPeoplePickerControl";
            this.Size = new System.Drawing.Size(285, 28);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public bool Required
        {
            get
            {
                return SPField.Required;
            }
        }

        public object SelectedValue
        {
            get
            {
                // In multiple mode the whole array is returned, and it may be null. In single mode
                // only the first entry is returned, or null when there is none.
                if (SPField.AllowMultipleValues)
                {
                    return m_UserValueList;
                }

                return (m_UserValueList != null && m_UserValueList.Length > 0) ? m_UserValueList[0] : null;
            }
            set
            {
                string lookupValue = string.Empty;
                // set value
                if (SPField.AllowMultipleValues)
                {
                    // In multiple mode the value must be a FieldUserValue array. Any other
                    // non-null object makes the "as" cast yield null, which clears the list, while
                    // null leaves the previous list in place.
                    if (value != null)
                    {
                        m_UserValueList = value as SP.FieldUserValue[];
                        if (m_UserValueList != null)
                        {
                            foreach (SP.FieldUserValue item in m_UserValueList)
                            {
                                lookupValue += ";" + item.LookupValue;
                            }
                        }

                        if (lookupValue.StartsWith(";"))
                        {
                            lookupValue = lookupValue.Substring(1, lookupValue.Length - 1);
                        }
                    }
                }
                else
                {
                    // In single mode a value whose string form is null or empty leaves the
                    // previous list untouched. Any other value makes a one-slot array, which stays
                    // null unless the value is a FieldUserValue; PopulatePanel skips that null
                    // slot.
                    if (!string.IsNullOrEmpty(value?.ToString()))
                    {
                        m_UserValueList = new SP.FieldUserValue[1];

                        SP.FieldUserValue userValue = value as SP.FieldUserValue;
                        if (userValue != null)
                        {
                            m_UserValueList[0] = userValue;
                            lookupValue = m_UserValueList[0].LookupValue;
                        }
                    }
                }

                PopulatePanel();
            }
        }

        /// <summary>
        /// Replaces every label with one per non-null user, showing LookupValue and keeping the
        /// value in Tag.
        /// </summary>
        private void PopulatePanel()
        {
            // The children are copied to a list first because disposing a child removes it from
            // the collection being walked.
            foreach (Control old in pnlUsers.Controls.Cast<Control>().ToList())
            {
                old.Dispose();
            }
            pnlUsers.Controls.Clear();
            if (m_UserValueList == null)
            {
                return;
            }
            foreach (SP.FieldUserValue lookupValue in m_UserValueList)
            {
                if (lookupValue == null)
                {
                    continue;
                }
                Label lb = new Label()
                {
                    AutoSize = true,
                    Text = lookupValue.LookupValue,
                    Tag = lookupValue
                };
                pnlUsers.Controls.Add(lb);
            }
        }

        /// <summary>
        /// The dialog reports principals, but the control stores FieldUserValue entries built from
        /// each principal's LoginName. When nothing differs the list is left as it is and no event
        /// fires. OnChanged is raised before the panel is rebuilt.
        /// </summary>
        private void btnAddressBook_Click(object sender, EventArgs e)
        {
            using (PeoplePickerSelectPeople ppsp = new PeoplePickerSelectPeople(m_cc, SPField.AllowMultipleValues, SPField.SelectionMode, SPField.SelectionGroup))
            {
                if (ppsp.ShowDialog() == DialogResult.OK)
                {
                    List<Microsoft.SharePoint.Client.Principal> results = ppsp.ResolvedUsers;

                    // only update if changed
                    if (m_UserValueList == null)
                    {
                        // An empty array stands in for null so the copy below and the comparison
                        // both have a list to work on.
                        m_UserValueList = new SP.FieldUserValue[0];
                    }
                    List<Microsoft.SharePoint.Client.FieldUserValue> oldValues = new List<Microsoft.SharePoint.Client.FieldUserValue>(m_UserValueList);
                    if (!ScrambledEquals(results, oldValues)) // changed
                    {
                        // set new value
                        m_UserValueList = new Microsoft.SharePoint.Client.FieldUserValue[results.Count];
                        for (int i = 0; i < results.Count; i++)
                        {
                            m_UserValueList[i] = SP.FieldUserValue.FromUser(results[i].LoginName);
                        }

                        OnChanged?.Invoke(this, null);
                        PopulatePanel();
                    }
                }
            }
        }
        /// <summary>
        /// Compares the principals' LoginName against the values' LookupValue as multisets,
        /// ignoring order but counting duplicates. Example: logins [a, a, b] give counts a:2, b:1.
        /// Values [a, b, a] bring both counts to 0, so the result is true. Values [a, b] leave a:1,
        /// so the result is false. A value with a name missing from the counts returns false at
        /// once. Two empty lists compare equal.
        /// </summary>
        public static bool ScrambledEquals(List<SP.Principal> list1, List<SP.FieldUserValue> list2)
        {
            var cnt = new Dictionary<string, int>();
            foreach (SP.Principal s in list1)
            {
                if (cnt.ContainsKey(s.LoginName))
                {
                    cnt[s.LoginName]++;
                }
                else
                {
                    cnt.Add(s.LoginName, 1);
                }
            }
            foreach (SP.FieldUserValue s in list2)
            {
                if (cnt.ContainsKey(s.LookupValue))
                {
                    cnt[s.LookupValue]--;
                }
                else
                {
                    return false;
                }
            }
            return cnt.Values.All(c => c == 0);
        }

        #region IFieldControl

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
