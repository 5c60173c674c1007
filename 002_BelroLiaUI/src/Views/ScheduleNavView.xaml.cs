using System.Windows.Controls;

namespace BelroLia.UI.Views
{
    public partial class ScheduleNavView : UserControl
    {
        public ScheduleNavView()
        {
            InitializeComponent();
        }
    }
}
