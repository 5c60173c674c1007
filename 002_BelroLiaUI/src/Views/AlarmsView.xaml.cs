/*
 * Code-behind for a view whose side pane can float over the main content or be pinned beside it.
 * Hovering pane1Button raises layer1, and hovering layer0 hides it again while unpinned. The pin
 * button switches between DockPane and UndockPane. Those two methods write
 * Utilities.NetworkSetpointsPinned, and AfterLoaded reads it so the pinned choice is restored.
 */
using BelroLia.UI.UtilityFunctions;
using System.Windows;
using System.Windows.Controls;
using System;
using System.Windows.Controls.Primitives;
using BelroLia.UI.UtilityFunctions;

namespace BelroLia.UI.Views
{
    public partial class AlarmsView : UserControl
    {
        /// <summary>
        /// A column in the "column1" shared size group. It sits in layer0 only while the pane is
        /// docked, so layer0 gains a column sized with the other columns of that group.
        /// </summary>
        ColumnDefinition column1CloneForLayer0;

        public AlarmsView()
        {
            InitializeComponent();

            column1CloneForLayer0 = new ColumnDefinition()
            {
                SharedSizeGroup = "column1"
            };

            this.Loaded += AfterLoaded;
        }

        #region Event Handlers

        private void AfterLoaded(object sender, EventArgs e)
        {
            if (Utilities.NetworkSetpointsPinned)
            {
                layer1.Visibility = Visibility.Visible;
                // Removing and re-adding moves layer1 to the end of parentGrid's children, so it
                // is drawn above layer0.
                parentGrid.Children.Remove(layer1);
                parentGrid.Children.Add(layer1);
                DockPane(1);
            }
        }

        public void pane1Pin_Click(object sender, RoutedEventArgs e)
        {
            // A collapsed hover button marks the docked state, so this click unpins the pane.
            if (pane1Button.Visibility == Visibility.Collapsed)
            {
                UndockPane(1);
            }
            else
            {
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
            // Only an unpinned pane closes when the pointer moves onto the main layer; a docked
            // pane stays.
            if (pane1Button.Visibility == Visibility.Visible)
            {
                layer1.Visibility = Visibility.Collapsed;
            }
        }

        #endregion

        public void DockPane(int paneNumber)
        {
            if (paneNumber == 1)
            {
                pane1Button.Visibility = Visibility.Collapsed;
                pane1PinImage.SetResourceReference(Image.SourceProperty, "Image.pinVertical");
                // Adding a ColumnDefinition that already belongs to a grid throws in WPF, so it is
                // added only when absent.
                if (!layer0.ColumnDefinitions.Contains(column1CloneForLayer0))
                    layer0.ColumnDefinitions.Add(column1CloneForLayer0);
                Utilities.NetworkSetpointsPinned = true;
            }
        }

        public void UndockPane(int paneNumber)
        {
            if (paneNumber == 1)
            {
                layer1.Visibility = Visibility.Collapsed;
                pane1Button.Visibility = Visibility.Visible;

                pane1PinImage.SetResourceReference(Image.SourceProperty, "Image.pinHorizontal");
                // Remove returns false instead of throwing when the column is absent, so undocking
                // an already undocked pane changes nothing.
                layer0.ColumnDefinitions.Remove(column1CloneForLayer0);

                Utilities.NetworkSetpointsPinned = false;
            }
        }

        private void AlarmList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
    }
}
