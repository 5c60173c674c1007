/*
 * Code-behind for a WPF user control whose constructor builds its layout from the paired XAML
 * markup.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;

namespace BelroLia.UI.Views
{
    public partial class UnitView : UserControl
    {
        public UnitView()
        {
            // Named XAML elements stay null until this call returns.
            InitializeComponent();
        }
        private void StatusNavView_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
