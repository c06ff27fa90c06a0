/*
 * A WinForms panel that builds one input control for each titled property in a SharePoint list
 * flow's trigger schema, then posts the user's entries and the file's unique id to that flow's
 * callback URL. The constructor reads the flow instance's synchronization data and marks a
 * property required when it is named in the schema's required array. GetFlowValues gathers each
 * child control's value, GetJSONString turns them into JSON member text, and StartFlow wraps that
 * text in a rows payload and sends it.
 */
using LanmeRix.Common;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Field = Microsoft.SharePoint.Client.Field;

namespace LanmeRix.SharePoint.Client.Controls.Flow
{
    public class FlowControl : FlowLayoutPanel
    {
        public readonly List SPList;
        public readonly Microsoft.SharePoint.Client.ClientContext ClientContext;
        public readonly Guid FlowID;
        public readonly Microsoft.SharePoint.Client.File File;

        public FlowControl(List list, Guid flowID, Microsoft.SharePoint.Client.File file)
        {
            this.CausesValidation = true;
            FlowID = flowID;
            SPList = list;
            File = file;
            ClientContext = list.Context as ClientContext;

            // SynchronizationData is only filled after ExecuteQuery, so the constructor makes a
            // blocking server round trip.
            var flowInstance = list.SyncFlowInstance(flowID);
            ClientContext.Load(flowInstance);
            ClientContext.ExecuteQuery();
            var jss = new JavaScriptSerializer();
            dynamic blob = jss.DeserializeObject(flowInstance.SynchronizationData);

            // Walks properties.triggerSchema.properties.rows.items; a missing key makes the
            // dictionary indexer throw out of the constructor.
            var rowItems = blob["properties"]["triggerSchema"]["properties"]["rows"]["items"];
            var fieldProperties = rowItems["properties"];

            // A schema with only optional fields has no "required" array.
            object[] requiredFields = rowItems.ContainsKey("required") ? rowItems["required"] : new object[0];

            foreach (var prop in fieldProperties)
            {
                // Properties without a title get no control and are never sent.
                if (prop.Value.ContainsKey("title"))
                {
                    string propName = prop.Key;
                    bool required = requiredFields.Contains(propName);


                    FlowFieldItemControl flowItemControl = new FlowFieldItemControl(propName, prop, required);
                    this.Controls.Add(flowItemControl);
                }
            }
        }

        public Dictionary<string, List<dynamic>> GetFlowValues()
        {
            Dictionary<string, List<dynamic>> values = new Dictionary<string, List<dynamic>>();

            // Each child is cast to FlowFieldItemControl, so any other control added to the panel
            // throws here.
            foreach (FlowFieldItemControl item in this.Controls)
            {
                List<dynamic> itemValues = new List<dynamic>();
                if (item.IsFile)
                {
                    itemValues.Add(item.FlowValue);
                }
                else
                {
                    // Non-file values become JSON string literals: a value of 5 gives "5" with its
                    // quotes, and null gives "".
                    itemValues.Add(new JavaScriptSerializer().Serialize(item.FlowValue?.ToString() ?? string.Empty));
                }
                // A duplicate control Name makes Add throw.
                values.Add(item.Name, itemValues);
            }
            return values;
        }

        public bool StartFlow()
        {
            bool success = false;

            try
            {
                // get postURL for the flow
                JavaScriptSerializer jss = new JavaScriptSerializer();

                // All three requests go in one round trip; only the callback URL is read
                // afterwards.
                var info = SPList.SyncFlowInstance(FlowID);
                ClientContext.Load(info);
                var postURL = SPList.SyncFlowCallbackUrl(FlowID.ToString());
                ClientContext.Load(postURL);
                var workflows = SPList.SyncFlowInstances(true);
                ClientContext.Load(workflows);
                ClientContext.ExecuteQuery();
                dynamic postURLObj = jss.DeserializeObject(postURL.SynchronizationData);
                Uri url = new Uri(postURLObj["response"]["value"].ToString());

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                RestClient clientPost = new RestClient(url.Scheme + Uri.SchemeDelimiter + url.Host + ":" + url.Port.ToString());
                RestRequest requestPost = new RestRequest(url.PathAndQuery, Method.POST);
                string values = GetJSONString(GetFlowValues());
                // Builds {"rows":[{<values>,"entity":{"FileId":"<guid>"}}]} by string
                // concatenation; the comma after values is left out when there are none.
                string jsonPayload = "{\"rows\": [{" + (values.Length > 0 ? values + "," : string.Empty) + "\"entity\": {\"FileId\": \"" + File.UniqueId.ToString() + "\"}}]}";
                // Parsing the text back into an object lets AddJsonBody serialize a structure.
                // Invalid JSON from the values throws here and ends in the catch.
                dynamic payLoad = jss.DeserializeObject(jsonPayload);
                requestPost.AddJsonBody(payLoad);
                // Reading Result blocks the calling thread until the response arrives.
                var responsePost = clientPost.ExecuteAsync(requestPost);
                // Only a 202 Accepted response counts as a started flow.
                success = (responsePost.Result.IsSuccessful) && (responsePost.Result.StatusCode == HttpStatusCode.Accepted);

            }
            catch
            {
                // Any exception shows this message, and the method returns false.
                MessageBox.Show("An error occured while attempting to start the flow", "PowerAutomate", MessageBoxButtons.OK, MessageBoxIcon.Error);



            }
            return success;
        }

        /// <summary>
        /// Keys are written unescaped. A key with a single value {"Title": ["\"A\""]} gives
        /// "Title": "A".
        /// </summary>
        private static string GetJSONString(Dictionary<string, List<dynamic>> dict)
        {
            var items = dict.Select(d =>
                string.Format("\"{0}\": {1}", d.Key, string.Join(",", d.Value)));

            return string.Join(",", items);
        }

    }
}
