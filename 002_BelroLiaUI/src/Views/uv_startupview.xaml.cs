/*
 * Code-behind for a startup view that has only the pinnable side pane. Its docked state comes from
 * the static NetworkSetpointsPinned flag shared with UV_InfoView, so pinning in one view carries
 * over to the other. DockPane and UndockPane add or remove one kept column and flip that flag.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace BelroLia.UI.Views {
    public partial class UV_StartupView : UserControl {
        /// <summary>
        /// The same instance is added and removed, so Contains and Remove match it.
        /// </summary>
        ColumnDefinition column1CloneForLayer0;
        public UV_StartupView() {
            InitializeComponent();
            column1CloneForLayer0 = new ColumnDefinition {
                SharedSizeGroup = "column1"
            };
            Loaded += AfterLoaded;
        }

        /// <summary>
        /// Restores docking from the shared flag once the tree exists. The remove and re-add puts
        /// layer1 on top, and the guard avoids a second Add on repeated Loaded events.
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

        public void pane1Pin_Click(object sender, RoutedEventArgs e) {
            // A collapsed button means the pane is docked.
            if (pane1Button.Visibility == Visibility.Collapsed) {
                UndockPane(1);
            } else {
                DockPane(1);
            }
        }
        //Called when the mouse enters the button bar button
        public void pane1Button_MouseEnter(object sender, RoutedEventArgs e) {
            layer1.Visibility = Visibility.Visible;
            parentGrid.Children.Remove(layer1);
            parentGrid.Children.Add(layer1);
        }
        //Called when the mouse enters layer 0, so we close layer 1 when in layer0
        public void layer0_MouseEnter(object sender, RoutedEventArgs e) {
            // An overlay closes on leaving it only while the pane is unpinned.
            if (pane1Button.Visibility == Visibility.Visible) {
                layer1.Visibility = Visibility.Collapsed;
            }
        }

        //A method to dock the pane
        public void DockPane(int paneNumber) {
            // Only pane 1 is handled.
            if (paneNumber == 1) {
                pane1Button.Visibility = Visibility.Collapsed;
                pane1PinImage.SetResourceReference(Image.SourceProperty, "Image.pinVertical");
                layer0.ColumnDefinitions.Add(column1CloneForLayer0);
                UtilityFunctions.Utilities.NetworkSetpointsPinned = true;
            }
        }

        //A method to undock the pane
        public void UndockPane(int paneNumber) {
            if (paneNumber == 1) {
                layer1.Visibility = Visibility.Collapsed;
                pane1Button.Visibility = Visibility.Visible;
                pane1PinImage.SetResourceReference(Image.SourceProperty, "Image.pinHorizontal");
                // Remove leaves the collection unchanged if the column is absent.
                layer0.ColumnDefinitions.Remove(column1CloneForLayer0);
                UtilityFunctions.Utilities.NetworkSetpointsPinned = false;
            }
        }
    }
}
