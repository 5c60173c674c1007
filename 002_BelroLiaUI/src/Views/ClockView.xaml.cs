using System.Windows.Controls;

namespace BelroLia.UI.Views
{
    public partial class ClockView : UserControl
    {
        public ClockView()
        {
            InitializeComponent();
        }
    }
}
