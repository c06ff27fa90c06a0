/*
 * Loads all the principals the dialog can show in the constructor, in a single round trip, and
 * keeps them in m_principals. These are the members of one site group or all site users, plus all
 * site groups when groups are allowed. Every change in the find box rebuilds the list view from
 * that in-memory list; the server is not asked again. Each row carries its principal, and a close
 * with OK copies the selected rows' principals into ResolvedUsers.
 */
using LanmeRix.SharePoint.Client.Controls.Properties;
using Microsoft.SharePoint.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace LanmeRix.SharePoint.Client.Controls.Forms
{
    /// <summary>
    /// Address book of a people field: lists the site's users (only the members of the field's
    /// group when it names one) and, when the field takes groups, the site's groups. The text typed
    /// in Find narrows the list; OK returns the chosen principals.
    /// </summary>
    public class PeoplePickerSelectPeople : BaseForm
    {
        private readonly List<Principal> m_principals = new List<Principal>();
        private readonly TextBox tbFind = new TextBox { Width = 300 };
        private readonly ListView lvResults = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false };

        public List<Principal> ResolvedUsers { get; } = new List<Principal>();

        public PeoplePickerSelectPeople(ClientContext cc, bool allowMultiple, FieldUserSelectionMode mode, int selectionGroup)
        {
            Web web = cc.Web;
            // A selectionGroup of zero or less means there is no group restriction, so all site
            // users are loaded. An id that names no group fails at ExecuteQuery.
            UserCollection users = selectionGroup > 0 ? web.SiteGroups.GetById(selectionGroup).Users : web.SiteUsers;
            cc.Load(users);
            if (mode == FieldUserSelectionMode.PeopleAndGroups)
                cc.Load(web.SiteGroups);
            // Both Load calls must come before this single ExecuteQuery, because the collections'
            // contents can be read only after it has run.
            cc.ExecuteQuery();
            m_principals.AddRange(users);
            if (mode == FieldUserSelectionMode.PeopleAndGroups)
                m_principals.AddRange(web.SiteGroups);

            Text = Resources.FORM_HEADER_PEOPLEPICKER;
            Size = new System.Drawing.Size(560, 360);
            lvResults.MultiSelect = allowMultiple;
            lvResults.Columns.Add(Resources.CH_DISPLAYNAME, 160);
            lvResults.Columns.Add(Resources.CH_EMAIL, 160);
            lvResults.Columns.Add(Resources.CH_ACCOUNTNAME, 200);
            tbFind.TextChanged += (s, e) => Find();

            var top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            top.Controls.Add(new Label { Text = Resources.LABEL_FIND, AutoSize = true, Anchor = AnchorStyles.Left });
            top.Controls.Add(tbFind);
            var bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.RightToLeft };
            var btnCancel = new Button { Text = Resources.BUTTON_CANCEL, DialogResult = DialogResult.Cancel };
            var btnOK = new Button { Text = Resources.BUTTON_OK, DialogResult = DialogResult.OK };
            bottom.Controls.Add(btnCancel);
            bottom.Controls.Add(btnOK);
            Controls.Add(lvResults);
            Controls.Add(top);
            Controls.Add(bottom);
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            // The first call runs with an empty find text. IndexOf finds that in every string, so
            // each principal with at least one non-null title, e-mail or login name is listed.
            Find();
        }

        /// <summary>
        /// Shows the principals whose name, e-mail or account contains the text in Find.
        /// </summary>
        private void Find()
        {
            lvResults.Items.Clear();
            // A principal is kept when its title, its e-mail (users only) or its login name
            // contains the text, ignoring case; "adm" matches the title "Site Administrator". Null
            // entries never match.
            foreach (Principal p in m_principals.Where(p => new[] { p.Title, (p as User)?.Email, p.LoginName }
                         .Any(t => t != null && t.IndexOf(tbFind.Text, StringComparison.OrdinalIgnoreCase) >= 0)))
            {
                // The principal is stored in Tag so that OnFormClosing can return it without
                // searching again.
                lvResults.Items.Add(new ListViewItem(new[] { p.Title, (p as User)?.Email, p.LoginName }) { Tag = p });
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            // Cleared first, so a close that is not OK leaves the list empty rather than holding
            // an earlier result.
            ResolvedUsers.Clear();
            if (DialogResult == DialogResult.OK)
                ResolvedUsers.AddRange(lvResults.SelectedItems.Cast<ListViewItem>().Select(i => (Principal)i.Tag));
        }
    }
}
