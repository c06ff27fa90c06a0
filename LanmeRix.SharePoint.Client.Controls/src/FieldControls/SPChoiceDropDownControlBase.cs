/*
 * Drop-down editor for choice fields, adding nothing to SPLookupControlBase beyond its field
 * constructor.
 */
using Microsoft.SharePoint.Client;

namespace LanmeRix.SharePoint.Client.Controls.FieldControls
{
    public class SpChoiceDropDownControlBase : SPLookupControlBase
    {
        public SpChoiceDropDownControlBase(Field f) : base(f)
        {
        }
    }
}
