using System.Windows.Controls;

namespace BelroLia.UI.Views
{
    public partial class ToolsMenuView : UserControl
    {
        public ToolsMenuView()
        {
            InitializeComponent();
        }
    }
}
