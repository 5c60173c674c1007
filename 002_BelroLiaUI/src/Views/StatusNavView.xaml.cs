using System.Windows.Controls;

namespace BelroLia.UI.Views
{
    public partial class StatusNavView : UserControl
    {
        public StatusNavView()
        {
            InitializeComponent();
        }
    }
}
