/*
 * Code-behind for an info view with two jobs: a side pane (layer1) that can be pinned beside the
 * main content (layer0) or shown as a hover overlay, and striped rows in eleven table StackPanels.
 * Pinning adds a shared-size column to layer0 and stores the choice in the static
 * UtilityFunctions.Utilities.NetworkSetpointsPinned flag, which UV_StartupView also reads and
 * writes. Striping runs once in the constructor and again whenever a row Grid's visibility
 * changes. The Expander handlers cap the heights of bordered areas by how many sections in a
 * column are open.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BelroLia.UI.Views {
    public partial class UV_InfoView : UserControl {
        ColumnDefinition column1CloneForLayer0;
        public UV_InfoView() {
            InitializeComponent();
            // One column instance is kept for the life of the control, so the Contains check in
            // AfterLoaded and Remove in UndockPane find the same object that DockPane added. When
            // in layer0, it takes the width of the "column1" shared-size group.
            column1CloneForLayer0 = new ColumnDefinition {
                SharedSizeGroup = "column1" 
            };
            // Pinned state is restored in AfterLoaded, not here.
            Loaded += AfterLoaded;
            // Stripes are painted before any handlers are attached; the subscriptions below only
            // cover Grid rows that are direct children of each panel now, so rows added later are
            // not tracked.
            callAlternateBackground();
            SubscribeToVisibleChanged(tableUnit);
            SubscribeToVisibleChanged(tableRefrigerationCoils);
            SubscribeToVisibleChanged(tableWater);
            SubscribeToVisibleChanged(tableDigitalInputs);
            SubscribeToVisibleChanged(tableAnalogInputs);
            SubscribeToVisibleChanged(tableHeatingCooling);
            SubscribeToVisibleChanged(tableDampers);
            SubscribeToVisibleChanged(tableDigitalOutputs);
            SubscribeToVisibleChanged(tableAnalogOutputs);
            SubscribeToVisibleChanged(tablePWMOutputs);
            SubscribeToVisibleChanged(tableApplicationInfo);
        }

        /// <summary>
        /// Restores a pinned pane from the shared flag. Removing and re-adding layer1 makes it the
        /// last child of parentGrid, so it is drawn above its siblings. The Contains guard stops
        /// the column from being added twice when Loaded fires again.
        /// </summary>
        private void AfterLoaded(object sender, System.EventArgs e) {
            if (UtilityFunctions.Utilities.NetworkSetpointsPinned) {
                layer1.Visibility = Visibility.Visible;
                parentGrid.Children.Remove(layer1);
                parentGrid.Children.Add(layer1);
                if (!layer0.ColumnDefinitions.Contains(column1CloneForLayer0)) {
                    DockPane(1);
                }
            }
        }

        /// <summary>
        /// A collapsed pane1Button means the pane is currently docked, so the click toggles to the
        /// other state.
        /// </summary>
        public void pane1Pin_Click(object sender, RoutedEventArgs e) {
            if (pane1Button.Visibility == Visibility.Collapsed) {
                UndockPane(1);
            } else {
                DockPane(1);
            }
        }
        //Called when the mouse enters the button bar button
        public void pane1Button_MouseEnter(object sender, RoutedEventArgs e) {
            // Shows the pane as an overlay and moves it to the top of the drawing order.
            layer1.Visibility = Visibility.Visible;
            parentGrid.Children.Remove(layer1);
            parentGrid.Children.Add(layer1);
        }
        //Called when the mouse enters layer 0, so we close layer 1 when in layer0
        public void layer0_MouseEnter(object sender, RoutedEventArgs e) {
            // Hides the overlay only when unpinned; a docked pane stays open.
            if (pane1Button.Visibility == Visibility.Visible) {
                layer1.Visibility = Visibility.Collapsed;
            }
        }

        //A method to dock the pane
        public void DockPane(int paneNumber) {
            // Only pane 1 is handled; any other number does nothing.
            if (paneNumber == 1) {
                pane1Button.Visibility = Visibility.Collapsed;
                pane1PinImage.SetResourceReference(Image.SourceProperty, "Image.pinVertical");
                layer0.ColumnDefinitions.Add(column1CloneForLayer0);
                // Setting the static flag makes other views that read it open with the pane
                // docked.
                UtilityFunctions.Utilities.NetworkSetpointsPinned = true;
            }
        }

        //A method to undock the pane
        public void UndockPane(int paneNumber) {
            if (paneNumber == 1) {
                layer1.Visibility = Visibility.Collapsed;
                pane1Button.Visibility = Visibility.Visible;
                pane1PinImage.SetResourceReference(Image.SourceProperty, "Image.pinHorizontal");
                // Remove returns false without error if the column is not present.
                layer0.ColumnDefinitions.Remove(column1CloneForLayer0);
                UtilityFunctions.Utilities.NetworkSetpointsPinned = false;
            }
        }
        #region Alternate background colors, subscribing to the visible property so it gets called if that happens.
        /// <summary>
        /// The counter advances only for visible Grid rows, so hidden rows do not break the stripe.
        /// For example, with rows A visible, B collapsed and C visible, A gets TableOne, C gets
        /// TableTwo, and B keeps whatever brush it had. Brushes are read once by value, so a later
        /// resource change shows only after this runs again.
        /// </summary>
        private void alternateBackground(StackPanel panel) {
            int x = 0;
            foreach (UIElement row in panel.Children) {
                if (row is Grid g && g.Visibility == Visibility.Visible) {
                    if (x % 2 == 0) {
                        g.Background = (SolidColorBrush)Application.Current.Resources["Brush.BackgroundTableOne"];
                    } else {
                        g.Background = (SolidColorBrush)Application.Current.Resources["Brush.BackgroundTableTwo"];
                    }
                    x++;
                }
            }
        }
        /// <summary>
        /// Public, so a caller can restripe all tables after changing rows.
        /// </summary>
        public void callAlternateBackground() {
            alternateBackground(tableUnit);
            alternateBackground(tableRefrigerationCoils);
            alternateBackground(tableWater);
            alternateBackground(tableDigitalInputs);
            alternateBackground(tableAnalogInputs);
            alternateBackground(tableHeatingCooling);
            alternateBackground(tableDampers);
            alternateBackground(tableDigitalOutputs);
            alternateBackground(tableAnalogOutputs);
            alternateBackground(tablePWMOutputs);
            alternateBackground(tableApplicationInfo);
        }

        private void SubscribeToVisibleChanged(StackPanel panel) {
            foreach (UIElement row in panel.Children) {
                if (row is Grid g) {
                    g.IsVisibleChanged += Grid_IsVisibleChanged;
                }
            }
        }

        /// <summary>
        /// IsVisibleChanged fires on both showing and hiding, and also when an ancestor's
        /// visibility changes, so collapsing a container can restripe once for each subscribed row.
        /// </summary>
        private void Grid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
            var parentStackPanel = FindParentStackPanel(sender as FrameworkElement);
            if (parentStackPanel != null) {
                ExecuteBackgroundFunctionForVisibleGrids(parentStackPanel);
            }
        }

        /// <summary>
        /// Starts at the row itself, which is a Grid, so the first match is the nearest StackPanel
        /// ancestor. Returns null for a null or non-FrameworkElement sender, or when the walk
        /// reaches a parent that is not a FrameworkElement.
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
        /// Restripes only if at least one Grid row is visible, and returns after the first match so
        /// the panel is striped once.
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

        #region Code to dynamically show or hide boundary on an expander.
        /// <summary>
        /// Counts open Expanders that are direct children of Column1 and gives the same cap to four
        /// borders, roughly 370 divided by the count: one open gives 370, two give 185, three 120,
        /// four 90. A count of zero or above four leaves the previous caps.
        /// </summary>
        private void Expander_Expanded1(object sender, RoutedEventArgs e) {
            int expandedCount = Column1.Children.OfType<Expander>().Count(ex => ex.IsExpanded);
            if (expandedCount == 1) {
                border1.MaxHeight = 370;
                border3.MaxHeight = 370;
                border4.MaxHeight = 370;
                border5.MaxHeight = 370;
            } else if (expandedCount == 2) {
                border1.MaxHeight = 185;
                border3.MaxHeight = 185;
                border4.MaxHeight = 185;
                border5.MaxHeight = 185;
            } else if (expandedCount == 3) {
                border1.MaxHeight = 120;
                border3.MaxHeight = 120;
                border4.MaxHeight = 120;
                border5.MaxHeight = 120;
            } else if (expandedCount == 4) {
                border1.MaxHeight = 90;
                border3.MaxHeight = 90;
                border4.MaxHeight = 90;
                border5.MaxHeight = 90;
            }
        }

        private void Expander_Expanded2(object sender, RoutedEventArgs e) {
            // Border6 gets less room as Refr and Outputs open: both open gives 200, Refr only 285,
            // Outputs only 330, neither 415.
            if (Refr.IsExpanded && Outputs.IsExpanded) {
                border6.MaxHeight = 200;
            } else if (Refr.IsExpanded) {
                border6.MaxHeight = 285;
            } else if (Outputs.IsExpanded) {
                border6.MaxHeight = 330;
            } else {
                border6.MaxHeight = 415;
            }
        }
        private void Expander_Expanded3(object sender, RoutedEventArgs e) {
            // Same scheme as Column1, applied to the open Expanders in Column3 and borders 7, 8, 9
            // and 11.
            int expandedCount = Column3.Children.OfType<Expander>().Count(ex => ex.IsExpanded);
            if (expandedCount == 1) {
                border7.MaxHeight = 370;
                border8.MaxHeight = 370;
                border9.MaxHeight = 370;
                border11.MaxHeight = 370;
            } else if (expandedCount == 2) {
                border7.MaxHeight = 185;
                border8.MaxHeight = 185;
                border9.MaxHeight = 185;
                border11.MaxHeight = 185;
            } else if (expandedCount == 3) {
                border7.MaxHeight = 120;
                border8.MaxHeight = 120;
                border9.MaxHeight = 120;
                border11.MaxHeight = 120;
            } else if (expandedCount == 4) {
                border7.MaxHeight = 90;
                border8.MaxHeight = 90;
                border9.MaxHeight = 90;
                border11.MaxHeight = 90;
            }
        }
        #endregion
    }
}
