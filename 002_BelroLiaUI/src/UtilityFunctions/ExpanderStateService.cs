using System.Collections.Generic;

namespace BelroLia.UI.UtilityFunctions
{
    /// <summary>
    /// Whether each expander of each screen is open, kept by screen key and expander name; an
    /// expander never set reads closed.
    /// </summary>
    public class ExpanderStateService
    {
        private readonly Dictionary<(string View, string Expander), bool> _states = new Dictionary<(string, string), bool>();

        public bool GetState(string viewKey, string expanderName)
        {
            return _states.TryGetValue((viewKey, expanderName), out bool expanded) && expanded;
        }

        public void SetState(string viewKey, string expanderName, bool expanded)
        {
            _states[(viewKey, expanderName)] = expanded;
        }
    }
}
