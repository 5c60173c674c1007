/*
 * Code-behind for a setpoints view that manages a side pane (layer1) which can be docked beside or
 * float over the main layer (layer0), balances expander heights in two stack panels, and stripes
 * the rows of seven tables. Construction sets up a reusable shared-size column, hooks Loaded to
 * restore the saved pin state from Utilities.NetworkSetpointsPinned, stripes the tables once, and
 * subscribes each row Grid so that striping is recomputed whenever a row shows or hides. Docking
 * and undocking change the side button, the pin image, the extra column in layer0 and the shared
 * pinned flag together.
 */
using BelroLia.UI.UtilityFunctions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BelroLia.UI.Views
{
    public partial class UV_SetpointsView : UserControl
    {
        /// <summary>
        /// A single instance is created and reused, so the Contains and Remove calls in DockPane
        /// and UndockPane match it by reference; its "column1" shared-size group lets layer0 take
        /// the width of other columns in that group.
        /// </summary>
        private ColumnDefinition column1CloneForLayer0;

        public UV_SetpointsView()
        {
            // Must run before the calls below, because tableHeating and the other panels are
            // created by it; only Grid rows already present in those panels at this point get
            // subscribed.
            InitializeComponent();
            column1CloneForLayer0 = new ColumnDefinition { SharedSizeGroup = "column1" };
            this.Loaded += AfterLoaded;
            callAlternateBackground();
            SubscribeToVisibleChanged(tableHeating);
            SubscribeToVisibleChanged(tableCooling);
            SubscribeToVisibleChanged(tableDamper);
            SubscribeToVisibleChanged(tableDehumidificationReheat);
            SubscribeToVisibleChanged(tableFan);
            SubscribeToVisibleChanged(tableResets);
            SubscribeToVisibleChanged(tableKeypadDisplay);

        }

        /// <summary>
        /// Restores a pin set by an earlier instance: removing and re-adding layer1 makes it the
        /// last child of parentGrid, so among equal ZIndex it is drawn above its siblings before
        /// docking.
        /// </summary>
        private void AfterLoaded(object sender, EventArgs e)
        {
            if (Utilities.NetworkSetpointsPinned)
            {
                layer1.Visibility = Visibility.Visible;
                parentGrid.Children.Remove(layer1);
                parentGrid.Children.Add(layer1);
                DockPane(1);
            }
        }

        public void pane1Pin_Click(object sender, RoutedEventArgs e)
        {
            // The side button is collapsed only while docked, so a click on a pinned pane unpins
            // it and any other click docks it.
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
            // Same reordering as in AfterLoaded, so the hovered pane floats on top of layer0.
            layer1.Visibility = Visibility.Visible;
            parentGrid.Children.Remove(layer1);
            parentGrid.Children.Add(layer1);
        }

        public void layer0_MouseEnter(object sender, RoutedEventArgs e)
        {
            // The button is visible only while unpinned, so a docked pane stays shown when the
            // pointer moves into layer0.
            if (pane1Button.Visibility == Visibility.Visible)
            {
                layer1.Visibility = Visibility.Hidden;
            }
        }

        // This function specifically docks its pane into the window
        public void DockPane(int paneNumber)
        {
            // Only pane 1 exists here; any other number leaves everything unchanged.
            if (paneNumber == 1)
            {
                pane1Button.Visibility = Visibility.Collapsed;
                pane1PinImage.SetResourceReference(Image.SourceProperty, "Image.pinVertical"); // Setting the image.
                // The clone column is added only when layer0 lacks it, so a second dock without
                // an undock does not add it again.
                if (!layer0.ColumnDefinitions.Contains(column1CloneForLayer0))
                    layer0.ColumnDefinitions.Add(column1CloneForLayer0);
                Utilities.NetworkSetpointsPinned = true;
            }
        }

        // This function undocks its pane 
        public void UndockPane(int paneNumber)
        {
            if (paneNumber == 1)
            {
                layer1.Visibility = Visibility.Hidden;
                pane1Button.Visibility = Visibility.Visible;
                pane1PinImage.SetResourceReference(Image.SourceProperty, "Image.pinHorizontal"); // Setting the image.
                // Remove returns false without error when the column is already absent, so
                // undocking twice is harmless.
                layer0.ColumnDefinitions.Remove(column1CloneForLayer0);
                // Kept outside this control so the next instance's AfterLoaded can dock again.
                Utilities.NetworkSetpointsPinned = false;
            }
        }

        private void Expander_Expanded2(object sender, RoutedEventArgs e)
        {
            var expander = sender as Expander;
            // If sender is not an Expander, expander is null and any open expander counts.
            // Example: one expander already open and a second opening gives true, so the borders
            // shrink to 180, 180 and 140.
            bool isAnotherExpanderOpen = stackpanel2.Children.OfType<Expander>().Any(ex => ex != expander && ex.IsExpanded);

            if (isAnotherExpanderOpen)
            {
                border3.MaxHeight = 180; // Adjusted height
                border4.MaxHeight = 180;
                border5.MaxHeight = 140;
            }
            else
            {
                border3.MaxHeight = 450; // Original height
                border4.MaxHeight = 220;
                border5.MaxHeight = 140;
            }
        }

        private void Expander_Collapsed2(object sender, RoutedEventArgs e)
        {
            // Check if only one expander is still expanded
            var lastExpanded = stackpanel2.Children.OfType<Expander>().Count(ex => ex.IsExpanded) == 1;

            if (lastExpanded)
            {
                border3.MaxHeight = 450; // Reset to original size
                border4.MaxHeight = 220;
                border5.MaxHeight = 140;
            }
        }

        private void Expander_Expanded3(object sender, RoutedEventArgs e)
        {
            var expander = sender as Expander;
            // Same rule as Expander_Expanded2, applied to stackpanel3 with border6 and border7.
            bool isAnotherExpanderOpen = stackpanel3.Children.OfType<Expander>().Any(ex => ex != expander && ex.IsExpanded);

            if (isAnotherExpanderOpen)
            {
                border6.MaxHeight = 300; // Adjusted height
                border7.MaxHeight = 255;
            }
            else
            {
                border6.MaxHeight = 555; // Original height
                border7.MaxHeight = 420;
            }
        }

        private void Expander_Collapsed3(object sender, RoutedEventArgs e)
        {
            // Check if only one expander is still expanded
            var lastExpanded = stackpanel3.Children.OfType<Expander>().Count(ex => ex.IsExpanded) == 1;

            if (lastExpanded)
            {
                border6.MaxHeight = 555; // Reset to original size
                border7.MaxHeight = 420;
            }
        }

        private void alternateBackground(StackPanel panel)
        {
            // Counts only Grids whose own Visibility is Visible, so hidden rows do not break the
            // stripes. Example: rows A visible, B collapsed, C visible give A TableOne and C
            // TableTwo, while B keeps its old background.
            int iterator = 0;
            foreach (var child in panel.Children)
            {
                if (child is Grid grid && grid.Visibility == Visibility.Visible)
                {
                    if (iterator % 2 == 0)
                    {
                        grid.Background = (SolidColorBrush)Application.Current.Resources["Brush.BackgroundTableOne"];
                    }
                    else
                    {
                        grid.Background = (SolidColorBrush)Application.Current.Resources["Brush.BackgroundTableTwo"];
                    }

                    iterator += 1;
                }
            }
        }

        private void callAlternateBackground()
        {
            alternateBackground(tableHeating);
            alternateBackground(tableCooling);
            alternateBackground(tableDamper);
            alternateBackground(tableDehumidificationReheat);
            alternateBackground(tableFan);
            alternateBackground(tableResets);
            alternateBackground(tableKeypadDisplay);
        }

        private void SubscribeToVisibleChanged(StackPanel panel)
        {
            foreach (var child in panel.Children)
            {
                // Only direct Grid children of the panel are hooked; grids nested deeper are not.
                if (child is Grid grid)
                {
                    grid.IsVisibleChanged += Grid_IsVisibleChanged;
                }
            }
        }

        private void Grid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The walk starts at the grid itself, which is not a StackPanel, so it normally stops
            // at the table panel holding the row.
            var parentPanel = FindParentStackPanel(sender as FrameworkElement);
            if (parentPanel != null)
            {
                ExecuteBackgroundFunctionForVisibleGrids(parentPanel);
            }
        }

        private StackPanel FindParentStackPanel(FrameworkElement element)
        {
            while (element != null)
            {
                if (element is StackPanel stackPanel)
                {
                    return stackPanel;
                }
                // Stops and returns null when the parent is missing or is not a FrameworkElement.
                element = VisualTreeHelper.GetParent(element) as FrameworkElement;
            }
            return null;
        }

        private void ExecuteBackgroundFunctionForVisibleGrids(StackPanel panel)
        {
            foreach (var child in panel.Children)
            {
                // Restripes once if at least one row is visible, then breaks; if every row is
                // hidden, the backgrounds stay as they were.
                if (child is Grid grid && grid.Visibility == Visibility.Visible)
                {
                    alternateBackground(panel);
                    break;
                }
            }
        }
    }
}
