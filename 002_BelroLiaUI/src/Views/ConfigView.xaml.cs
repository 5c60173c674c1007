using System.Windows.Controls;

namespace BelroLia.UI.Views
{
    public partial class ConfigView : UserControl
    {
        public ConfigView()
        {
            InitializeComponent();
        }
    }
}
