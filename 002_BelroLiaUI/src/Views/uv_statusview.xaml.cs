/*
 * Code-behind for a status view that stripes the visible Grid rows of one table. Stripes are set
 * in the constructor, and each row's IsVisibleChanged restripes its nearest StackPanel ancestor,
 * so hidden rows are skipped in the pattern.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BelroLia.UI.Views {
    public partial class UV_StatusView : UserControl {
        public UV_StatusView() {
            InitializeComponent();
            callAlternateBackground();
            SubscribeToVisibleChanged(tableSystemInfo);
        }
        #region Alternate background colors, subscribing to the visible property so it gets called if that happens.
        private void alternateBackground(StackPanel panel) {
            int x = 0;
            foreach (UIElement row in panel.Children) {
                // Only visible Grids advance the counter; hidden rows keep their old brush.
                if (row is Grid g && g.Visibility == Visibility.Visible) {
                    if (x % 2 == 0) {
                        // A resource reference, unlike a one-time value, lets the row follow later
                        // changes to the brush resource without restriping.
                        g.SetResourceReference(Grid.BackgroundProperty, "Brush.BackgroundTableOne");
                    } else {
                        g.SetResourceReference(Grid.BackgroundProperty, "Brush.BackgroundTableTwo");
                    }
                    x++;
                }
            }
        }
        private void callAlternateBackground() {
            alternateBackground(tableSystemInfo);
        }
        /// <summary>
        /// Only Grids that are direct children at construction are subscribed.
        /// </summary>
        private void SubscribeToVisibleChanged(StackPanel panel) {
            foreach (UIElement row in panel.Children) {
                if (row is Grid g) {
                    g.IsVisibleChanged += Grid_IsVisibleChanged;
                }
            }
        }

        /// <summary>
        /// Also fires when an ancestor's visibility changes, not only the row's own.
        /// </summary>
        private void Grid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
            var parentStackPanel = FindParentStackPanel(sender as FrameworkElement);
            if (parentStackPanel != null) {
                ExecuteBackgroundFunctionForVisibleGrids(parentStackPanel);
            }
        }

        /// <summary>
        /// Returns the nearest StackPanel above the row, or null if the walk runs out.
        /// </summary>
        private StackPanel FindParentStackPanel(FrameworkElement element) {
            while (element != null) {
                if (element is StackPanel stackPanel) {
                    return stackPanel;
                }
                element = VisualTreeHelper.GetParent(element) as FrameworkElement;
            }
            return null;
        }

        /// <summary>
        /// Restripes once if any row is visible; with none visible, it does nothing.
        /// </summary>
        private void ExecuteBackgroundFunctionForVisibleGrids(StackPanel panel) {
            foreach (UIElement child in panel.Children) {
                if (child is Grid grid && grid.Visibility == Visibility.Visible) {
                    alternateBackground(panel);
                    return;
                }
            }
        }
        #endregion
    }
}
