using System.Windows.Controls;

namespace BelroLia.UI.Views
{
    public partial class ToolsView : UserControl
    {
        public ToolsView()
        {
            InitializeComponent();
        }
    }
}
