using System.Windows.Controls;

namespace BelroLia.UI.Views
{
    public partial class ScheduleView : UserControl
    {
        public ScheduleView()
        {
            InitializeComponent();
        }
    }
}
