using BelroLia.DataAccess;
using BelroLia.Model;
using System.Collections.Generic;
using System.Windows.Controls;

namespace BelroLia.UI.Views
{
    public partial class HelpView : UserControl
    {
        private List<ParameterGid> parameterGids;
        private List<ParameterGid> parameterGids2;
        /// <summary>
        /// Static initializer reads Session.Instance.DeviceName once per AppDomain, so later device
        /// changes are not reflected here.
        /// </summary>
        private static string NameDevice = Session.Instance.DeviceName;
        internal TextBox txtSearch;
        internal ListBox listBox;
    }
}
