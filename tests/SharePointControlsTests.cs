/*
 * Tests the SharePoint item form with its per-field editors, and the flow start form, by showing
 * each in one shared window and working their child controls as a user would. A test that needs
 * other data edits the JSON site store file at m_Store (a field's type, format or required flag,
 * or a flow's trigger schema) and then builds a new form so the change is read. Show gathers a
 * form's editors by name, and Value reads an editor's SelectedValue. Edit collects OnFieldChanged
 * events and writes them back to the item. Pick works the people field's address book dialog
 * through Ui.Run. Validation is always judged through the window's ValidateChildren.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LanmeRix.SharePoint.Client.Controls;
using LanmeRix.SharePoint.Client.Controls.FieldControls;
using LanmeRix.SharePoint.Client.Controls.Flow;
using LanmeRix.SharePoint.Client.Controls.Flow.FieldControls;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Jobs of the field editors and the flow form (003), each test on its own copy of the sample site
    /// store, in a window as the program shows them (the runner runs under Xvfb).
    /// </summary>
    public class SharePointControlsTests : SiteStoreTests
    {
        /// <summary>
        /// Site URL that every ClientContext built in Item opens.
        /// </summary>
        private const string Team = "http://sp.local/sites/team";
        /// <summary>
        /// xUnit builds a new class instance per test, so each test gets its own window, sized to
        /// hold the whole form.
        /// </summary>
        private readonly Form m_Form = new Form { Width = 800, Height = 900 };

        /// <summary>
        /// The window and the forms in it are disposed before the base class cleanup runs.
        /// </summary>
        public override void Dispose()
        {
            m_Form.Dispose();
            base.Dispose();
        }

        [Fact]
        public void ItemFormShowsAnEditorPerEditableFieldAndReportsChanges()
        {
            var form = new SPListItemControl(Item(1));
            var editors = Show(form);
            // Show keys editors by control name, which here is the field title, in the form's
            // control order; this pins both which fields get an editor and their order.
            Assert.Equal(new[] { "Name", "Title", "Summary", "Pages", "Budget", "Due Date", "Reviewed", "Status", "Priority", "Tags", "Project", "Owner", "Reviewers", "Link", "Department" }, editors.Keys);
            Assert.Equal("Report.docx", Value(editors["Name"]));
            Assert.Equal(12d, Value(editors["Pages"]));
            Assert.Equal("Review", Value(editors["Status"]));
            Assert.Equal(new[] { "Internal" }, Value(editors["Tags"]));
            // Lookup and people values are compared through LookupValue, the shown text, not the
            // id.
            Assert.Equal("Apollo", ((FieldLookupValue)Value(editors["Project"])).LookupValue);
            Assert.Equal(new[] { "Carol Diaz", "Team Members" }, ((FieldUserValue[])Value(editors["Reviewers"])).Select(u => u.LookupValue));
            Assert.Equal("Sales", ((TaxonomyFieldValue)Value(editors["Department"])).Label);

            // The handler is attached after the form is shown, and Single proves that one text
            // edit raises exactly one event, carrying the internal name and the new text.
            var changes = new List<ChangedEventArgs>();
            form.OnFieldChanged += (s, e) => changes.Add(e);
            editors["Title"].Text = "Annual report";
            Assert.Equal(("Title", "Annual report"), (changes.Single().FieldInternalName, changes.Single().FieldValue));

            // Disabling the form must reach every editor.
            form.Enabled = false;
            Assert.All(editors.Values, e => Assert.False(e.Enabled));

            // A date-only field shows the short date; a date-and-time field the time as well.
            var due = (DateTimePicker)editors["Due Date"];
            Assert.Equal(due.Value.ToShortDateString(), due.Text);
            // The form already shown keeps its date-only editor; only the form rebuilt below reads
            // the changed format.
            JObject store = JObject.Parse(System.IO.File.ReadAllText(m_Store));
            // The filter picks the DueDate field of the first list of the first site.
            store.SelectToken("$.sites[0].lists[0].fields[?(@.name == 'DueDate')]")["format"] = "DateTime";
            System.IO.File.WriteAllText(m_Store, store.ToString());
            due = (DateTimePicker)Show(new SPListItemControl(Item(1)))["Due Date"];
            Assert.Equal(due.Value.ToShortDateString() + " " + due.Value.ToShortTimeString(), due.Text);
        }

        [Fact]
        public void RequiredFieldsMustHaveAValue()
        {
            JObject store = JObject.Parse(System.IO.File.ReadAllText(m_Store));
            // Both fields become required, and the form is built for item 4, which has no tag
            // checked.
            foreach (JToken field in store.SelectTokens("$.sites[0].lists[0].fields[?(@.name == 'Tags' || @.name == 'Project')]"))
                field["required"] = true;
            System.IO.File.WriteAllText(m_Store, store.ToString());
            var editors = Show(new SPListItemControl(Item(4)));

            // The lookup editor's first child is its ComboBox; index -1 clears the choice.
            var project = (ComboBox)editors["Project"].Controls[0];
            project.SelectedIndex = 0;
            // A project is chosen but no tag is checked yet, so Tags fails.
            Assert.False(m_Form.ValidateChildren());
            editors["Tags"].Controls.OfType<CheckBox>().First().Checked = true;
            Assert.True(m_Form.ValidateChildren());
            project.SelectedIndex = -1;
            // Clearing the lookup alone makes validation fail again.
            Assert.False(m_Form.ValidateChildren());
            project.SelectedIndex = 0;
            // With both required fields filled, an empty Name still fails, so Name's own check is
            // in force.
            editors["Name"].Text = "";
            Assert.False(m_Form.ValidateChildren());
        }

        [Fact]
        public void NumbersAndCurrenciesStayInTheFieldsRange()
        {
            var editors = Show(new SPListItemControl(Item(1)));
            // Pages accepts 1000 but not 1001; Budget rejects a negative amount. Both bounds come
            // from the store's field data.
            editors["Pages"].Text = "1001";
            Assert.False(m_Form.ValidateChildren());
            editors["Pages"].Text = "1000";
            Assert.True(m_Form.ValidateChildren());
            editors["Budget"].Text = "-0.5";
            Assert.False(m_Form.ValidateChildren());
        }

        [Fact]
        public void TextStaysWithinTheFieldsLength()
        {
            ListItem item = Item(1);
            var editors = Show(new SPListItemControl(item));
            // 256 characters fail and 255 pass, so the bound is inclusive at 255.
            editors["Title"].Text = new string('x', 256);
            Assert.False(m_Form.ValidateChildren());
            editors["Title"].Text = new string('x', 255);
            Assert.True(m_Form.ValidateChildren());

            // A text box built for a field of another kind holds only its error label and checks nothing.
            Field summary = item.ParentList.Fields.Cast<Field>().Single(f => f.InternalName == "Summary");
            // The extra editor sits beside the shown form, so ValidateChildren reaches it too and
            // still passes.
            m_Form.Controls.Add(new SPTextBoxControl(summary.Context.CastTo<FieldText>(summary)));
            Assert.True(m_Form.ValidateChildren());
        }

        [Fact]
        public void UrlMustBeAWebAddressOrEmpty()
        {
            // The URL editor holds two text boxes: the first is the address, and the last (set in
            // the write-back test) is the description.
            TextBox url = Show(new SPListItemControl(Item(1)))["Link"].Controls.OfType<TextBox>().First();
            // An address without a scheme fails.
            url.Text = "sp.local/sites/team";
            Assert.False(m_Form.ValidateChildren());
            url.Text = "";
            Assert.True(m_Form.ValidateChildren());
            // The link opens the URL last typed.
            url.Text = "http://sp.local/sites/team/new";
            Assert.True(m_Form.ValidateChildren());
            // After validation, the only link of the label carries the typed address as its
            // LinkData.
            Assert.Equal(url.Text, url.Parent.Controls.OfType<LinkLabel>().Single().Links[0].LinkData);
        }

        /// <summary>
        /// Changed values are written back as the properties forms do (item[name] = value), then read again.
        /// </summary>
        [Fact]
        public void ValuesGoOutInTheTypesTheFormsWriteBack()
        {
            // The changes come back keyed by internal name, which is why the Owner edit appears
            // below as DocOwner.
            var changes = Edit(editors =>
            {
                ((ComboBox)editors["Status"].Controls[0]).SelectedItem = "Final";
                editors["Priority"].Controls[0].Controls.OfType<RadioButton>().Single(r => r.Text == "Low").Checked = true;
                editors["Tags"].Controls.OfType<CheckBox>().Single(c => c.Text == "Legal").Checked = true;
                ((ComboBox)editors["Project"].Controls[0]).SelectedIndex = 1;
                ((ComboBox)editors["Department"].Controls[0]).SelectedIndex = 1;
                editors["Link"].Controls.OfType<TextBox>().Last().Text = "Home";
                Pick(editors["Owner"], "Dave Reed");
                Pick(editors["Reviewers"], "Carol Diaz", "Team Owners");
            });
            // IsType pins exact runtime types: choices as string, multi-choice as string[], lookup
            // as FieldLookupValue, managed metadata as TaxonomyFieldValue, URL as FieldUrlValue,
            // people as FieldUserValue or an array of them.
            Assert.Equal("Final", Assert.IsType<string>(changes["Status"]));
            Assert.Equal("Low", Assert.IsType<string>(changes["Priority"]));
            // The tag that was already checked stays, and the new one is added after it.
            Assert.Equal(new[] { "Internal", "Legal" }, Assert.IsType<string[]>(changes["Tags"]));
            // SelectedIndex 1 picked the second lookup entry, whose id is 2.
            Assert.Equal(2, Assert.IsType<FieldLookupValue>(changes["Project"]).LookupId);
            Assert.Equal("Finance", Assert.IsType<TaxonomyFieldValue>(changes["Department"]).Label);
            Assert.Equal("Home", Assert.IsType<FieldUrlValue>(changes["Link"]).Description);
            Assert.IsType<FieldUserValue>(changes["DocOwner"]);
            Assert.IsType<FieldUserValue[]>(changes["Reviewers"]);

            // A new form on a freshly read item shows that the saved values survive the round
            // trip.
            var editors2 = Show(new SPListItemControl(Item(1)));
            Assert.Equal(new[] { "Final", "Low" }, new[] { Value(editors2["Status"]), Value(editors2["Priority"]) });
            Assert.Equal("Gemini", ((FieldLookupValue)Value(editors2["Project"])).LookupValue);
            Assert.Equal("Dave Reed", ((FieldUserValue)Value(editors2["Owner"])).LookupValue);
            Assert.Equal(new[] { "Carol Diaz", "Team Owners" }, ((FieldUserValue[])Value(editors2["Reviewers"])).Select(u => u.LookupValue));
            Assert.Equal("Finance", ((TaxonomyFieldValue)Value(editors2["Department"])).Label);

            // The same fields taking several values.
            JObject store = JObject.Parse(System.IO.File.ReadAllText(m_Store));
            // Switching the store types turns the same two fields into multi-value editors.
            store.SelectToken("$.sites[0].lists[0].fields[?(@.name == 'Project')]")["type"] = "LookupMulti";
            store.SelectToken("$.sites[0].lists[0].fields[?(@.name == 'Department')]")["type"] = "TaxonomyFieldTypeMulti";
            System.IO.File.WriteAllText(m_Store, store.ToString());
            changes = Edit(editors =>
            {
                foreach (string name in new[] { "Project", "Department" })
                {
                    // A multi-value editor is a pair of lists: selecting the first row of
                    // lvChoices and clicking btnAdd moves that value across.
                    Control lists = editors[name].Controls[0];
                    ((ListView)lists.Controls["lvChoices"]).Items[0].Selected = true;
                    ((Button)lists.Controls["btnAdd"]).PerformClick();
                }
            });
            // Values come in no fixed order, so they are sorted; the added value joins the one
            // already held, giving two.
            Assert.Equal(new[] { "Apollo", "Gemini" }, Assert.IsType<FieldLookupValue[]>(changes["Project"]).Select(v => v.LookupValue).OrderBy(v => v));
            Assert.Equal(new[] { "Finance", "Sales" }, Assert.IsType<TaxonomyFieldValueCollection>(changes["Department"]).Select(v => v.Label).OrderBy(v => v));
            Assert.Equal(new[] { "Apollo", "Gemini" }, ((FieldLookupValue[])Value(Show(new SPListItemControl(Item(1)))["Project"])).Select(v => v.LookupValue).OrderBy(v => v));
        }

        [Fact]
        public void FlowFormPostsTheFilledInputs()
        {
            ListItem item = Item(1);
            // The parent list and file are loaded before FlowControl gets them.
            item.Context.Load(item.ParentList);
            item.Context.Load(item.File);
            item.Context.ExecuteQuery();
            var flow = new FlowControl(item.ParentList, new Guid("7d9e1f2a-3b4c-4d5e-8f6a-7b8c9d0e1f01"), item.File) { Dock = DockStyle.Fill };
            m_Form.Controls.Add(flow);
            m_Form.Show();
            // Each FlowFieldItemControl wraps a container whose single IFlowControl child is the
            // input; inputs are keyed by item name, which matches the keys posted in the row.
            Dictionary<string, Control> inputs = flow.Controls.Cast<FlowFieldItemControl>()
                .ToDictionary(i => i.Name, i => i.Controls[0].Controls.OfType<IFlowControl>().Cast<Control>().Single());
            // Input kinds follow the trigger schema's order, one per titled property.
            Assert.Equal(new[] { typeof(FlowTextBox), typeof(FlowEmailTextBox), typeof(FlowDateTimePicker), typeof(FlowComboBox), typeof(FlowNumericTextBox), typeof(FlowBoolean), typeof(FlowOpenFileDialog) },
                         inputs.Values.Select(c => c.GetType()));

            // Before anything is filled in, required inputs fail validation.
            Assert.False(m_Form.ValidateChildren());
            inputs["message"].Text = "Please review";
            inputs["reviewer"].Text = "carol@sp.local";
            ((DateTimePicker)inputs["due"]).Value = new DateTime(2024, 7, 1);
            ((ComboBox)inputs["channel"]).SelectedItem = "Teams";
            inputs["pages"].Text = "12";
            ((CheckBox)inputs["urgent"]).Checked = true;
            // A four-byte file including 0 and 255 checks that the base64 round trip keeps edge
            // bytes.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".bin");
            System.IO.File.WriteAllBytes(file, new byte[] { 0, 1, 128, 255 });
            // Ui.Run gets the click that opens the file dialog and a callback that types the path
            // into the dialog's editable combo box and clicks Open.
            Ui.Run(((Button)inputs["attachment"].Controls["button1"]).PerformClick, d =>
            {
                d.Controls.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
                d.Controls.OfType<Button>().First(b => b.Text == "Open").PerformClick();
            });
            Assert.True(m_Form.ValidateChildren());
            // The endpoint log named by FLOW_ENDPOINT_LOG is read for its last line, taken to be
            // this post.
            Assert.True(flow.StartFlow());

            JObject post = JObject.Parse(System.IO.File.ReadLines(Environment.GetEnvironmentVariable("FLOW_ENDPOINT_LOG")).Last());
            Assert.Equal("/workflows/7d9e1f2a/triggers/manual/paths/invoke?api-version=2016-06-01", (string)post["path"]);
            // The inputs are sent as the first element of body.rows.
            JToken row = post["body"]["rows"][0];
            Assert.Equal(new[] { "Please review", "carol@sp.local", "Teams", "12" }, new[] { "message", "reviewer", "channel", "pages" }.Select(k => (string)row[k]));
            Assert.Equal(new DateTime(2024, 7, 1), (DateTime)row["due"]);
            Assert.True((bool)row["urgent"]);
            // The attachment goes as an object whose name is the full path and whose contentBytes
            // hold the base64 content.
            Assert.Equal(file, (string)row["attachment"]["name"]);
            Assert.Equal(new byte[] { 0, 1, 128, 255 }, Convert.FromBase64String((string)row["attachment"]["contentBytes"]));
            // The entity part carries the item's file id, which no input supplied.
            Assert.Equal("5f1e2d3c-4b5a-4978-8a6b-1c2d3e4f5a01", (string)row["entity"]["FileId"]);

            // A flow whose trigger asks for nothing (no titled input, no required array) starts with the file alone.
            JObject store = JObject.Parse(System.IO.File.ReadAllText(m_Store));
            // The recursive descent finds the first flow's row schema wherever it sits in the
            // store.
            JObject items = (JObject)store.SelectToken("$..flows[0].triggerSchema.properties.rows.items");
            items.Remove("required");
            // Only the entity property is kept, so no input is titled and none is required.
            items["properties"] = new JObject { ["entity"] = items["properties"]["entity"] };
            System.IO.File.WriteAllText(m_Store, store.ToString());
            // Rebuilding with the same FlowID gives a form with no input controls.
            flow = new FlowControl(item.ParentList, flow.FlowID, item.File);
            Assert.Empty(flow.Controls);
            Ui.Run(() => Assert.True(flow.StartFlow()));
            post = JObject.Parse(System.IO.File.ReadLines(Environment.GetEnvironmentVariable("FLOW_ENDPOINT_LOG")).Last());
            // The posted row equals exactly the entity object from the first post.
            Assert.True(JToken.DeepEquals(new JObject { ["entity"] = row["entity"] }, post["body"]["rows"][0]));
        }

        private static ListItem Item(int id)
        {
            // Each call opens its own context, so an item read after Edit sees the saved values
            // rather than anything held by an earlier form.
            var ctx = new ClientContext(Team);
            ListItem item = ctx.Web.Lists.GetByTitle("Documents").GetItemById(id);
            ctx.Load(item);
            ctx.ExecuteQuery();
            return item;
        }

        /// <summary>Shows the item form in the window; returns its editors by field title.</summary>
        private Dictionary<string, Control> Show(SPListItemControl form)
        {
            form.Dock = DockStyle.Fill;
            // Clearing leaves only the new form in the window, so validation covers this form
            // alone.
            m_Form.Controls.Clear();
            m_Form.Controls.Add(form);
            m_Form.Show();
            // Single throws unless each SPFieldControl holds exactly one IFieldControl, and
            // ToDictionary throws on two editors with the same name.
            return form.Controls.Cast<SPFieldControl>().Select(f => f.Controls.OfType<IFieldControl>().Cast<Control>().Single()).ToDictionary(e => e.Name);
        }

        private static object Value(Control editor)
        {
            return ((IFieldControl)editor).SelectedValue;
        }

        /// <summary>Edits item 1 in its form, saves the changes by internal name as the properties forms do, and returns them.</summary>
        private Dictionary<string, object> Edit(Action<Dictionary<string, Control>> edit)
        {
            ListItem item = Item(1);
            var form = new SPListItemControl(item);
            var editors = Show(form);
            var changes = new Dictionary<string, object>();
            // Assigning by key keeps only the last value per field, so repeated events for one
            // field write only its final value.
            form.OnFieldChanged += (s, e) => changes[e.FieldInternalName] = e.FieldValue;
            edit(editors);
            // All values are set first, then sent in one Update and ExecuteQuery round trip.
            foreach (var change in changes)
                item[change.Key] = change.Value;
            item.Update();
            item.Context.ExecuteQuery();
            return changes;
        }

        /// <summary>Chooses people and groups in the people field's address book.</summary>
        private static void Pick(Control peopleEditor, params string[] names)
        {
            Ui.Run(((Button)peopleEditor.Controls["btnAddressBook"]).PerformClick, d =>
            {
                foreach (ListViewItem row in d.Controls.OfType<ListView>().Single().Items)
                    row.Selected = names.Contains(row.Text);
                d.DialogResult = DialogResult.OK;
            });
        }
    }
}
