using System.Windows.Controls;

namespace BelroLia.UI.Views
{
    public partial class DownloadView : UserControl
    {
        public DownloadView()
        {
            InitializeComponent();
        }
    }
}
