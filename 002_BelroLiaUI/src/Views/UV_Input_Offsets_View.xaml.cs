using System;
using System.Windows;
using System.Windows.Controls;
using BelroLia.UI.UtilityFunctions;

namespace BelroLia.UI.Views
{
    /// <summary>
    /// Interaction logic for UV_InputOffsetsView.xaml
    /// </summary>
    public partial class UV_InputOffsetsView : UserControl
    {
        /// <summary>
        /// Added to layer0 while pinned so the main content keeps clear of the docked pane. It
        /// shares the "column1" size group with layer1's pane column, which gives the reserved
        /// space the pane's width.
        /// </summary>
        private ColumnDefinition column1CloneForLayer0;

        /// <summary>
        /// Initializes a new instance of <see cref="UV_InputOffsetsView"/>
        /// </summary>
        public UV_InputOffsetsView()
        {
            InitializeComponent();

            column1CloneForLayer0 = new ColumnDefinition() { SharedSizeGroup = "column1" };

            // Pin state lives in Utilities.NetworkSetpointsPinned and so outlives this view, so it
            // is applied on Loaded, once the named elements exist.
            Loaded += AfterLoaded;
        }

        private void AfterLoaded(object sender, EventArgs e)
        {
            if (Utilities.NetworkSetpointsPinned)
            {
                layer1.Visibility = Visibility.Visible;
                // Removing and re-adding layer1 makes it the last child of parentGrid, which puts
                // it above layer0.
                parentGrid.Children.Remove(layer1);
                parentGrid.Children.Add(layer1);
                DockPane(1);
            }
        }
        /// <summary>
        /// Locks the side panes in place
        /// </summary>
        /// <param name="paneNumber">The pane number to lock down</param>
        public void DockPane(int paneNumber)
        {
            if (paneNumber == 1)
            {
                pane1Button.Visibility = Visibility.Collapsed;
                pane1PinImage.SetResourceReference(System.Windows.Controls.Image.SourceProperty, "Image.pinVertical");
                // The same ColumnDefinition instance is added here and removed in UndockPane.
                // It is only added when not already present, so DockPane may run again while
                // docked.
                if (!layer0.ColumnDefinitions.Contains(column1CloneForLayer0))
                    layer0.ColumnDefinitions.Add(column1CloneForLayer0);
                Utilities.NetworkSetpointsPinned = true;
            }
        }

        /// <summary>
        /// Unlocks the side panes
        /// </summary>
        /// <param name="paneNumber">The pane number to unlock</param>
        public void UndockPane(int paneNumber)
        {
            if (paneNumber == 1)
            {
                layer1.Visibility = Visibility.Collapsed;
                pane1Button.Visibility = Visibility.Visible;
                pane1PinImage.SetResourceReference(System.Windows.Controls.Image.SourceProperty, "Image.pinHorizontal");
                layer0.ColumnDefinitions.Remove(column1CloneForLayer0);
                Utilities.NetworkSetpointsPinned = false;
            }
        }

        /// <summary>
        /// Pins/unpins the side panes
        /// </summary>
        /// <param name="sender">The object that triggered the pin click event</param>
        /// <param name="e">The event args for the click event</param>
        public void pane1Pin_Click(object sender, RoutedEventArgs e)
        {
            // A collapsed pane button is the marker of the pinned state, so the click toggles
            // against it.
            if (pane1Button.Visibility == Visibility.Collapsed)
            {
                UndockPane(1);
            }
            else
                DockPane(1);
        }

        /// <summary>
        /// Hovers the side panes out when the pane button is hovered over
        /// </summary>
        /// <param name="sender">The pane button</param>
        /// <param name="e">The MouseOver event args</param>
        public void pane1Button_MouseEnter(object sender, RoutedEventArgs e)
        {
            layer1.Visibility = Visibility.Visible;
            parentGrid.Children.Remove(layer1);
            parentGrid.Children.Add(layer1);
        }

        /// <summary>
        /// Closes the hover panes when the main grid is hovered over
        /// </summary>
        /// <param name="sender">The main grid</param>
        /// <param name="e">The MouseOver event args</param>
        public void layer0_MouseEnter(object sender, RoutedEventArgs e)
        {
            // Only an unpinned pane closes on hover. A pinned pane stays open.
            if (pane1Button.Visibility == Visibility.Visible)
            {
                layer1.Visibility = Visibility.Collapsed;
            }
        }
    }
}
