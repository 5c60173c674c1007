using System.Windows.Controls;

namespace BelroLia.UI.Views
{
    public partial class SchedulingView : UserControl
    {
        public SchedulingView()
        {
            InitializeComponent();
        }
    }
}
