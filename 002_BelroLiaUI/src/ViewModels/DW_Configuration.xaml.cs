/*
 * Declares an empty WPF window whose constructor does nothing.
 */
using System.Windows;

namespace BelroLia.UI.ViewModels
{
    internal class DW_Configuration : Window
    {
        public DW_Configuration()
        {
        }
    }
}
