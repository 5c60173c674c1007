using System.Windows.Controls;

namespace BelroLia.UI.Views
{
    public partial class HolidayView : UserControl
    {
        public HolidayView()
        {
            InitializeComponent();
        }
    }
}
