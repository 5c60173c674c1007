using System.Collections.Generic;

namespace BelroLia.UI.DataServices
{
    /// <summary>
    /// The loaded GID table's labels and their GIDs, filled by LoadGidTable. A label the table does
    /// not hold gives GID 0, the address the view models treat as "no point".
    /// </summary>
    public static class GidData
    {
        private static readonly Dictionary<string, int> _gids = new Dictionary<string, int>();

        public static void AddGid(string label, int gid)
        {
            _gids[label] = gid;
        }

        public static bool Contains(string label)
        {
            return _gids.ContainsKey(label);
        }

        public static int GetGid(string label)
        {
            return _gids.TryGetValue(label, out int gid) ? gid : 0;
        }

        public static int GetCount()
        {
            return _gids.Count;
        }

        public static void ClearData()
        {
            _gids.Clear();
        }
    }
}
