/*
 * Event data naming a changed field by GUID, display name and internal name, together with its new
 * value.
 */
using System;

using Microsoft.SharePoint.Client;

namespace LanmeRix.SharePoint.Client.Controls
{
    public class ChangedEventArgs : EventArgs
    {
        public Guid FieldGuid { get; set; }
        public string FieldName { get; set; }
        public string FieldInternalName { get; set; }
        public object FieldValue { get; set; }
    }
}
