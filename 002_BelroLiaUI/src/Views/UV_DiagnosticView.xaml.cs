/*
 * Code-behind for a WPF diagnostic view that manages a hover pane which can be pinned, adjusts
 * section heights as expanders open and close, and stripes the rows of nine tables. The pin state
 * lives in Utilities.NetworkSetpointsPinned. AfterLoaded reads it to re-dock the pane, and
 * DockPane and UndockPane write it. Docking adds a shared-size column to layer0, so the pane takes
 * up layout space instead of overlaying it. Row stripes are applied once in the constructor and
 * reapplied whenever a row grid in one of the tables changes visibility.
 */
using BelroLia.UI.UtilityFunctions;
using BelroLia.UI.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace BelroLia.UI.Views
{
    /// <summary>
    /// Interaction logic for UV_DiagnosticView.xaml
    /// </summary>
    public partial class UV_DiagnosticView : UserControl
    {
        /// <summary>
        /// One ColumnDefinition instance is reused for every dock and undock. Keeping the same
        /// instance lets Contains and Remove find it again.
        /// </summary>
        private ColumnDefinition column1CloneForLayer0;

        public UV_DiagnosticView()
        {
            InitializeComponent();
            // SharedSizeGroup "column1" gives this column the same width as other columns in that
            // group inside a shared size scope.
            column1CloneForLayer0 = new ColumnDefinition { SharedSizeGroup = "column1" };

            // Restoring the pin state waits for Loaded, so it is applied once the visual tree is
            // in place.
            Loaded += AfterLoaded;

            // This first pass stripes the grids by their starting visibility, because the
            // IsVisibleChanged subscriptions are attached only afterwards.
            callAlternateBackground();
            // Only direct Grid children of each panel are subscribed. Grids nested deeper, or
            // added later, are not tracked.
            SubscribeToVisibleChanged(tableHeatingCooling);
            SubscribeToVisibleChanged(tableDehumidification);
            SubscribeToVisibleChanged(tableDefrost);
            SubscribeToVisibleChanged(tableVoltage);
            SubscribeToVisibleChanged(tableCompressor);
            SubscribeToVisibleChanged(tableFan);
            SubscribeToVisibleChanged(tableWater);
            SubscribeToVisibleChanged(tableDamper);
            SubscribeToVisibleChanged(tableRunTimer);
        }

        /// <summary>
        /// The pane will become pinned if it was already pinned when it is opened
        /// </summary>
        private void AfterLoaded(object sender, EventArgs e)
        {
            if (Utilities.NetworkSetpointsPinned == true)
            {
                // Pin the pane
                layer1.Visibility = Visibility.Visible;
                // Removing and re-adding layer1 moves it to the end of parentGrid.Children. It
                // then renders above siblings in the same cell that have no higher ZIndex.
                parentGrid.Children.Remove(layer1);
                parentGrid.Children.Add(layer1);
                DockPane(1);
            }
        }

        /// <summary>
        /// Click handler to pin/unpin the pane
        /// </summary>
        public void pane1Pin_Click(object sender, RoutedEventArgs e)
        {
            // The hover button is collapsed exactly while the pane is docked, so its visibility
            // serves as the current pin state for toggling.
            if (pane1Button.Visibility == Visibility.Collapsed)
                UndockPane(1);
            else
                DockPane(1);
        }

        /// <summary>
        /// Mouse enter event handler to make the pane show on top and to make it visible
        /// </summary>
        public void pane1Button_MouseEnter(object sender, RoutedEventArgs e)
        {
            // Bring to front and make visible
            layer1.Visibility = Visibility.Visible;
            // The same reordering as in AfterLoaded lets the hover-shown pane draw over layer0.
            parentGrid.Children.Remove(layer1);
            parentGrid.Children.Add(layer1);
        }

        /// <summary>
        /// Mouse enter event handler to make the pane invisible
        /// </summary>
        public void layer0_MouseEnter(object sender, RoutedEventArgs e)
        {
            // Make invisible
            if (pane1Button.Visibility == Visibility.Visible)
                layer1.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Method to pin the pane
        /// </summary>
        public void DockPane(int paneNumber)
        {
            // Only pane 1 is handled, and any other number is ignored.
            if (paneNumber == 1)
            {
                pane1Button.Visibility = Visibility.Collapsed;
                // SetResourceReference keeps the image bound to the resource key, so it follows
                // later changes to that resource.
                pane1PinImage.SetResourceReference(Image.SourceProperty, "Image.pinVertical");
                // Adding a ColumnDefinition that a grid already owns throws. This guard makes
                // repeated docking, such as AfterLoaded followed by a click, harmless.
                if (!layer0.ColumnDefinitions.Contains(column1CloneForLayer0))
                    layer0.ColumnDefinitions.Add(column1CloneForLayer0);
                // The stored flag lets the next instance of this view come up docked in
                // AfterLoaded.
                Utilities.NetworkSetpointsPinned = true;
            }
        }

        /// <summary>
        /// Method to unpin the pane
        /// </summary>
        public void UndockPane(int paneNumber)
        {
            if (paneNumber == 1)
            {
                layer1.Visibility = Visibility.Collapsed;
                pane1Button.Visibility = Visibility.Visible;
                pane1PinImage.SetResourceReference(Image.SourceProperty, "Image.pinHorizontal");
                // Remove returns false when the column is absent, so undocking twice is harmless.
                layer0.ColumnDefinitions.Remove(column1CloneForLayer0);
                Utilities.NetworkSetpointsPinned = false;
            }
        }

        /// <summary>
        /// In the first panel, one open expander gets border1 460 and border3 200. With another
        /// expander also open, border1 shrinks to 285 and border3 to 130, while border2 stays at
        /// 170.
        /// </summary>
        private void Expander_Expanded1(object sender, RoutedEventArgs e)
        {
            var expander = sender as Expander;
            // The sender is already expanded when this runs, so it is excluded and only its
            // siblings are checked.
            var otherIsExpanded = stackpanel1.Children.OfType<Expander>().Any(ex => ((ex != expander) && ex.IsExpanded));

            if (!otherIsExpanded)
            {
                border1.MaxHeight = 460;
                border2.MaxHeight = 170;
                border3.MaxHeight = 200;
            }
            else
            {
                border1.MaxHeight = 285;
                border2.MaxHeight = 170;
                border3.MaxHeight = 130;
            }
        }
        private void Expander_Collapsed1(object sender, RoutedEventArgs e)
        {
            // Collapsed fires after IsExpanded becomes false, so the sender is not counted. A
            // count of 1 restores the heights for a single open expander, and a count of 0 leaves
            // the heights unchanged.
            var expandedCount = stackpanel1.Children.OfType<Expander>().Count(ex => ((ex.IsExpanded)));

            if (expandedCount == 1)
            {
                border1.MaxHeight = 460;
                border2.MaxHeight = 170;
                border3.MaxHeight = 200;
            }
        }

        /// <summary>
        /// In the second panel only border5 varies: 380 when it is alone and 320 when another
        /// expander is open.
        /// </summary>
        private void Expander_Expanded2(object sender, RoutedEventArgs e)
        {
            var expander = sender as Expander;
            var otherIsExpanded = stackpanel2.Children.OfType<Expander>().Any(ex => ((ex != expander) && ex.IsExpanded));

            if (!otherIsExpanded)
            {
                border4.MaxHeight = 90;
                border5.MaxHeight = 380;
                border6.MaxHeight = 175;
            }
            else
            {
                border4.MaxHeight = 90;
                border5.MaxHeight = 320;
                border6.MaxHeight = 175;
            }
        }
        /// <summary>
        /// Follows the same counting rule as Expander_Collapsed1.
        /// </summary>
        private void Expander_Collapsed2(object sender, RoutedEventArgs e)
        {
            var expandedCount = stackpanel2.Children.OfType<Expander>().Count(ex => ((ex.IsExpanded)));

            if (expandedCount == 1)
            {
                border4.MaxHeight = 90;
                border5.MaxHeight = 380;
                border6.MaxHeight = 175;
            }
        }
        /// <summary>
        /// Both branches assign identical values, so the third panel's heights are always 210, 170
        /// and 180.
        /// </summary>
        private void Expander_Expanded3(object sender, RoutedEventArgs e)
        {
            var expander = sender as Expander;
            var otherIsExpanded = stackpanel3.Children.OfType<Expander>().Any(ex => ((ex != expander) && ex.IsExpanded));

            if (!otherIsExpanded)
            {
                border7.MaxHeight = 210;
                border8.MaxHeight = 170;
                border9.MaxHeight = 180;
            }
            else
            {
                border7.MaxHeight = 210;
                border8.MaxHeight = 170;
                border9.MaxHeight = 180;
            }
        }
        private void Expander_Collapsed3(object sender, RoutedEventArgs e)
        {
            var expandedCount = stackpanel3.Children.OfType<Expander>().Count(ex => ((ex.IsExpanded)));

            if (expandedCount == 1)
            {
                border7.MaxHeight = 210;
                border8.MaxHeight = 170;
                border9.MaxHeight = 180;
            }
        }

        /// <summary>
        ///  The below functions call event handler to set alternate background of the display values grid using visibility check
        /// </summary>

        private void alternateBackground(StackPanel panel)
        {
            //Provide alternate background to display values grids
            int i = 0;
            // The counter i advances only on visible Grid children, so stripes alternate among the
            // rows that are shown. For example, with A visible, B collapsed and C visible, A gets
            // TableOne and C gets TableTwo, while B keeps its earlier brush.
            foreach (var child in panel.Children)
            {
                if (child is Grid g)
                {
                    if (g.Visibility == Visibility.Visible)
                    {
                        if (i % 2 == 0)
                        {
                            // The brushes are looked up in application resources on every pass,
                            // rather than cached.
                            g.Background = (SolidColorBrush)Application.Current.Resources["Brush.BackgroundTableOne"];
                        }
                        else
                        {
                            g.Background = (SolidColorBrush)Application.Current.Resources["Brush.BackgroundTableTwo"];
                        }
                        i++;
                    }
                }
            }
        }
        /// <summary>
        /// The same nine panels are subscribed in the constructor. A table added to one list needs
        /// adding to the other.
        /// </summary>
        private void callAlternateBackground()
        {
            alternateBackground(tableHeatingCooling);
            alternateBackground(tableDehumidification);
            alternateBackground(tableDefrost);
            alternateBackground(tableVoltage);
            alternateBackground(tableCompressor);
            alternateBackground(tableFan);
            alternateBackground(tableWater);
            alternateBackground(tableDamper);
            alternateBackground(tableRunTimer);
        }

        private void SubscribeToVisibleChanged(StackPanel panel)
        {
            foreach (var child in panel.Children)
            {
                if (child is Grid grid)
                {
                    grid.IsVisibleChanged += Grid_IsVisibleChanged;
                }
            }
        }

        /// <summary>
        /// IsVisible also changes when an ancestor is hidden or the view is loaded or unloaded, not
        /// only when the grid's own Visibility changes.
        /// </summary>
        private void Grid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var parentStackPanel = FindParentStackPanel(sender as FrameworkElement);
            if (parentStackPanel != null)
            {
                ExecuteBackgroundFunctionForVisibleGrids(parentStackPanel);
            }
        }
        /// <summary>
        /// The walk starts at the element itself. For a Grid sender, that returns the nearest
        /// StackPanel ancestor, which is normally its table panel. It returns null if the element
        /// has no StackPanel above it in the visual tree.
        /// </summary>
        private StackPanel FindParentStackPanel(FrameworkElement element)
        {
            while (element != null)
            {
                if (element is StackPanel panel)
                {
                    return panel;
                }
                element = VisualTreeHelper.GetParent(element) as FrameworkElement;
            }
            return null;
        }
        /// <summary>
        /// Restriping happens only if some row is visible, and break makes it run once. When every
        /// row is collapsed, the brushes are left as they were.
        /// </summary>
        private void ExecuteBackgroundFunctionForVisibleGrids(StackPanel panel)
        {
            foreach (var child in panel.Children)
            {
                if (child is Grid grid && grid.Visibility == Visibility.Visible)
                {
                    alternateBackground(panel);
                    break;
                }
            }
        }
    }
}
