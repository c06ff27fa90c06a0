using System;
using System.Windows.Forms;
using LanmeRix.Common.SharePoint.Client;
using LanmeRix.SharePoint.Client.Controls.Flow;
using Microsoft.SharePoint.Client;
using Newtonsoft.Json.Linq;

namespace FlowExample
{
    /// <summary>
    /// The flow form's example: shows the inputs of a list's Power Automate flow for one file of the
    /// list; Start checks the inputs, starts the flow and prints whether it was accepted.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Usage: FlowExample FILE_URL [FLOW_ID]. Without a flow id the list's first flow is shown.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length < 1 || args.Length > 2)
            {
                Console.WriteLine("usage: FlowExample FILE_URL [FLOW_ID]");
                return 2;
            }
            ClientContext ctx = ClientContextUtils.GetClientContextFromUrl(args[0]);
            ListItem item = ctx.GetListItemFromUrl(args[0]);
            ctx.Load(item.ParentList);
            ctx.Load(item.File);
            FlowSynchronizationResult flows = item.ParentList.SyncFlowInstances(true);
            ctx.Load(flows);
            ctx.ExecuteQuery();
            Guid flowId = new Guid(args.Length > 1 ? args[1] : (string)JObject.Parse(flows.SynchronizationData)["value"][0]["name"]);

            var form = new Form { Text = item.File.Name, Width = 640, Height = 420 };
            var flow = new FlowControl(item.ParentList, flowId, item.File) { Dock = DockStyle.Fill, AutoScroll = true };
            var start = new Button { Text = "Start", Dock = DockStyle.Bottom, CausesValidation = false };
            start.Click += (s, e) =>
            {
                if (form.ValidateChildren())
                    Console.WriteLine("Flow started: " + (flow.StartFlow() ? "yes" : "no"));
            };
            form.Controls.Add(flow);
            form.Controls.Add(start);
            Application.Run(form);
            return 0;
        }
    }
}
