using System.Windows.Controls;

namespace BelroLia.UI.Views
{
    public partial class ConfigImportExportView : UserControl
    {
        public ConfigImportExportView()
        {
            InitializeComponent();
        }
    }
}
