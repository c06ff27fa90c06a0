/*
 * Holds one version row of an item and orders such rows by their numeric version label.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LanmeRix.Common.SharePoint.Client
{
    public class ListItemVersionHistory
    {
        public string ID;
        public DateTime Modified;
        public string Modifiedby;
        public string Size;
        public string Comments;
        public string VersionLabel;
        public bool IsCurrentVersion;
        public Uri Url;
    }

    public class ListItemVersionHistoryComparer : IComparer<ListItemVersionHistory>
    {
        /// <summary>
        /// Compares labels number by number after padding the shorter one with zeros, so 1.5 vs
        /// 1.10 gives -1 and 2 vs 2.0 gives 0. A null on either side counts as equal, and int.Parse
        /// throws on a part that is not a number.
        /// </summary>
        public int Compare(ListItemVersionHistory x1, ListItemVersionHistory x2)
        {
            if ((x1 == null) || (x2 == null))
                return 0;

            List<int> x1lv = new List<int>(x1.VersionLabel.Split('.').Select(int.Parse).ToList());
            List<int> x2lv = new List<int>(x2.VersionLabel.Split('.').Select(int.Parse).ToList());

            while (x1lv.Count < x2lv.Count) x1lv.Add(0);
            while (x2lv.Count < x1lv.Count) x2lv.Add(0);

            for (int i = 0; i < x1lv.Count; i++)
            {
                if (x1lv[i] < x2lv[i]) return -1;
                if (x1lv[i] > x2lv[i]) return 1;

            }

            return 0;
        }
    }
}
