/*
 * Manages a side pane (layer1) laid over a main area (layer0). The pane can be shown on hover or
 * pinned open. Pinning collapses the hover button, swaps the pin image and adds a shared-size
 * column to layer0 so it leaves room beside the pane. Unpinning hides the pane and removes that
 * column. The pin state is stored in Utilities.NetworkSetpointsPinned and read again on load.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using BelroLia.UI.UtilityFunctions;
using BelroLia.Model;
using BelroLia.UI.ViewModels;
using BelroLia.DataAccess;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Management;
using System.Data.SqlClient;

namespace BelroLia.UI.Views
{
    public partial class LogView : UserControl
    {
        /// <summary>
        /// One instance is kept so the same object can be added to and removed from layer0 by
        /// reference; its SharedSizeGroup ties its width to other "column1" columns.
        /// </summary>
        private ColumnDefinition column1CloneForLayer0;

        public LogView()
        {
            InitializeComponent();
            column1CloneForLayer0 = new ColumnDefinition() { SharedSizeGroup = "column1" };
            // Restoring the pin state waits for Loaded.
            Loaded += AfterLoaded;
        }

        private void AfterLoaded(object sender, EventArgs e)
        {
            if (Utilities.NetworkSetpointsPinned)
            {
                layer1.Visibility = Visibility.Visible;
                // Removing and re-adding moves layer1 to the end of parentGrid's children, so it
                // draws above earlier children.
                parentGrid.Children.Remove(layer1);
                parentGrid.Children.Add(layer1);

                DockPane(1);
            }
        }
        public void pane1Pin_Click(object sender, RoutedEventArgs e)
        {
            // A collapsed pane1Button means the pane is pinned, so the click undocks it.
            if (pane1Button.Visibility == Visibility.Collapsed)
                UndockPane(1);
            else
                DockPane(1);
        }

        public void pane1Button_MouseEnter(object sender, RoutedEventArgs e)
        {
            layer1.Visibility = Visibility.Visible;
            parentGrid.Children.Remove(layer1);
            parentGrid.Children.Add(layer1);
        }

        public void layer0_MouseEnter(object sender, RoutedEventArgs e)
        {
            // A visible button means the pane is unpinned, so only then does leaving it for layer0
            // hide it.
            if (pane1Button.Visibility == Visibility.Visible)
            {
                layer1.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Only pane number 1 is handled, and any other number changes nothing.
        /// </summary>
        public void DockPane(int paneNumber)
        {
            if (paneNumber == 1)
            {
                pane1Button.Visibility = Visibility.Collapsed;

                pane1PinImage.SetResourceReference(Image.SourceProperty, "Image.pinVertical");
                // Adding the same ColumnDefinition object twice throws, so it is added only when
                // absent.
                if (!layer0.ColumnDefinitions.Contains(column1CloneForLayer0))
                    layer0.ColumnDefinitions.Add(column1CloneForLayer0);
                Utilities.NetworkSetpointsPinned = true;
            }
        }

        public void UndockPane(int paneNumber)
        {
            if (paneNumber == 1)
            {
                layer1.Visibility = Visibility.Hidden;
                pane1Button.Visibility = Visibility.Visible;

                pane1PinImage.SetResourceReference(Image.SourceProperty, "Image.pinHorizontal");
                // If the column is absent, Remove returns false rather than throwing.
                layer0.ColumnDefinitions.Remove(column1CloneForLayer0);
                Utilities.NetworkSetpointsPinned = false;
            }
        }
    }
}
