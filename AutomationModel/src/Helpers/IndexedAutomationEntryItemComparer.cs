using System.Collections.Generic;
using AutomationModel.Entries;

namespace AutomationModel.Helpers
{
    /// <summary>
    /// Orders indexed entries in tree order by their index path: "0,2" comes before "0,10", and a
    /// container ("0,3") before its children ("0,3,1"). An entry without index comes first.
    /// </summary>
    public class IndexedAutomationEntryItemComparer : IComparer<IndexedAutomationEntry>
    {
        public int Compare(IndexedAutomationEntry x, IndexedAutomationEntry y)
        {
            List<int> left = x?.GetIndex();
            List<int> right = y?.GetIndex();
            if (left == null || right == null)
            {
                return (left == null ? 0 : 1) - (right == null ? 0 : 1);
            }
            for (int i = 0; i < left.Count && i < right.Count; i++)
            {
                if (left[i] != right[i])
                {
                    return left[i] < right[i] ? -1 : 1;
                }
            }
            return left.Count.CompareTo(right.Count);
        }
    }
}
