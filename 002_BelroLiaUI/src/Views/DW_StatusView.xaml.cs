/*
 * Gives the rows of the tableSystemInfo panel alternating backgrounds and restripes the panel
 * whenever a row's visibility changes. The row handler walks up to the enclosing StackPanel and
 * reapplies the striping there.
 */
namespace BelroLia.UI.Views
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// Interaction logic for DW_StatusView.xaml
    /// </summary>
    public partial class DW_StatusView : UserControl
    {
        public DW_StatusView()
        {
            // InitializeComponent must come first, so that tableSystemInfo exists before it is
            // striped and subscribed.
            InitializeComponent();

            callAlternateBackground();

            SubscribeToVisibleChanged(tableSystemInfo);
        }
        // Alternating Background Colors Methods
        private void alternateBackground(StackPanel panel)
        {
            int cont = 0;
            foreach (var child in panel.Children)
            {
                // Hidden rows and children that are not Grids are skipped and do not advance the
                // counter, so the stripes alternate among the visible rows only.
                if (child is Grid element && element.Visibility == Visibility.Visible)
                {
                    // SetResourceReference keeps the Background tied to the resource key, so a
                    // later change of the brush stored under that key recolors the row.
                    if (cont % 2 == 0)
                        element.SetResourceReference(StackPanel.BackgroundProperty, "Brush.BackgroundTableOne");
                    else
                        element.SetResourceReference(StackPanel.BackgroundProperty, "Brush.BackgroundTableTwo");

                    cont += 1;
                }
            }
        }

        private void callAlternateBackground()
        {
            alternateBackground(tableSystemInfo);
        }

        // Subscription Visible Changed Methods
        private void SubscribeToVisibleChanged(StackPanel panel)
        {
            foreach (var child in panel.Children)
            {
                if (child is Grid element)
                {
                    element.IsVisibleChanged += new DependencyPropertyChangedEventHandler(Grid_IsVisibleChanged);
                }
            }
        }

        /// <summary>
        /// Raised when IsVisible changes, which also happens when an ancestor is shown or hidden.
        /// </summary>
        private void Grid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Find the parent StackPanel
            StackPanel stackPanel = FindParentStackPanel(sender as FrameworkElement);

            if (stackPanel != null)
            {
                // Execute your background function for visible grids within the StackPanel
                ExecuteBackgroundFunctionForVisibleGrids(stackPanel);
            }
        }

        private StackPanel FindParentStackPanel(FrameworkElement element)
        {
            // Traverse the visual tree to find the parent StackPanel
            while (element != null)
            {
                if (element is StackPanel panel)
                {
                    return panel;
                }

                // The walk ends with null at the first parent that is not a FrameworkElement.
                element = System.Windows.Media.VisualTreeHelper.GetParent(element) as FrameworkElement;
            }

            return null;
        }

        private void ExecuteBackgroundFunctionForVisibleGrids(StackPanel panel)
        {
            foreach (var child in panel.Children)
            {
                // If no row is visible, the colors stay as they are; otherwise the break makes
                // sure the panel is striped only once.
                if (child is Grid element && element.Visibility == Visibility.Visible)
                {
                    alternateBackground(panel);

                    break;
                }
            }
        }
    }
}
