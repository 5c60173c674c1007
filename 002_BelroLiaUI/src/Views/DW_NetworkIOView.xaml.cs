using BelroLia.UI.UtilityFunctions;
using System.Windows;
using System.Windows.Controls;
using System;

namespace BelroLia.UI.Views
{
    /// <summary>
    /// Interaction logic for DW_NetworkIOView.xaml
    /// </summary>
    public partial class DW_NetworkIOView : UserControl
    {
        private ColumnDefinition column1CloneForLayer0;

        public DW_NetworkIOView()
        {
            InitializeComponent();
            // Extra column added to layer0 while pinned; shares the "column1" size group with
            // layer1's Auto column so the content leaves room for the pane. Kept as one instance
            // so the same object can be removed on unpin.
            column1CloneForLayer0 = new ColumnDefinition() { SharedSizeGroup = "column1" };
            Loaded += AfterLoaded;
        }
        /// <summary>
        /// Reads the pin flag shared with the other DW views, so a pin made elsewhere carries over.
        /// </summary>
        private void AfterLoaded(object sender, EventArgs e)
        {
            //If names were pinned, pin it
            if (Utilities.NetworkSetpointsPinned)
            {
                layer1.Visibility = Visibility.Visible;
                // Re-adding layer1 puts it last among parentGrid's children, drawing it above
                // layer0.
                parentGrid.Children.Remove(layer1);
                parentGrid.Children.Add(layer1);
                DockPane(1);
            }
        }
        /// <summary>
        /// pane1Button is Collapsed while pinned, so a click on a pinned pane undocks it and any
        /// other click docks it.
        /// </summary>
        public void pane1Pin_Click(object sender, RoutedEventArgs e)
        {
            // If the button is collapsed (Pinned)...
            if (pane1Button.Visibility == Visibility.Collapsed)
            {
                // ...unpin the window
                UndockPane(1);
            }
            // Otherwise, it's visible (Unpinned)...
            else
            {
                //...pin the window
                DockPane(1);
            }
        }
        public void pane1Button_MouseEnter(object sender, RoutedEventArgs e)
        {
            layer1.Visibility = Visibility.Visible;
            parentGrid.Children.Remove(layer1);
            parentGrid.Children.Add(layer1);
        }
        public void layer0_MouseEnter(object sender, RoutedEventArgs e)
        {
            // Hover closes the pane only when unpinned.
            if (pane1Button.Visibility == Visibility.Visible)
            {
                layer1.Visibility = Visibility.Hidden;
            }
        }
        public void DockPane(int paneNumber)
        {
            //If Pane # is 1, show pane 1's outer layer, and dock its inner layer to greater layer
            if (paneNumber == 1)
            {
                pane1Button.Visibility = Visibility.Collapsed;
                //Update Pin image
                pane1PinImage.SetResourceReference(Image.SourceProperty, "Image.pinVertical");
                //Add column to pin
                if (!layer0.ColumnDefinitions.Contains(column1CloneForLayer0))
                    layer0.ColumnDefinitions.Add(column1CloneForLayer0);
                Utilities.NetworkSetpointsPinned = true;
            }
        }
        public void UndockPane(int paneNumber)
        {
            //if pane number is 1, hide task/unit selection, and undock its inner layer from greater layer
            if (paneNumber == 1)
            {
                layer1.Visibility = Visibility.Hidden;
                pane1Button.Visibility = Visibility.Visible;
                //Update Pin image
                pane1PinImage.SetResourceReference(Image.SourceProperty, "Image.pinHorizontal");
                //Remove column to unpin
                layer0.ColumnDefinitions.Remove(column1CloneForLayer0);
                Utilities.NetworkSetpointsPinned = false;
            }
        }
    }
}
