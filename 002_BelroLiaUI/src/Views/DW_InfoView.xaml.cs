using BelroLia.UI.UtilityFunctions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Linq;
using System;

namespace BelroLia.UI.Views
{
    /// <summary>
    /// Interaction logic for DW_InfoView.xaml
    /// </summary>
    public partial class DW_InfoView : UserControl
    {
        /// <summary>
        /// Extra column added to layer0 while the pane is pinned; it shares the "column1" size
        /// group with layer1's Auto column, so the data area leaves room for the pane. One instance
        /// is kept so the same object can be removed on unpin.
        /// </summary>
        private ColumnDefinition column1CloneForLayer0;

        public DW_InfoView()
        {
            InitializeComponent();
            column1CloneForLayer0 = new ColumnDefinition() { SharedSizeGroup = "column1" };
            // Pinned state can only be restored after load, once the named elements and shared
            // size scope are in the live tree.
            Loaded += AfterLoaded;

            // Colours the rows once at start; after that only visibility changes recolour a table.
            callAlternateBAckground();

            //Recolor the rows of a table when one of its rows changes visibility
            SubscribeToVisibleChanged(tableUnit);
            // Only Grid children present now get the handler; rows added later are not recoloured
            // on visibility change.
            SubscribeToVisibleChanged(tableCompressor);
            SubscribeToVisibleChanged(tableWater);
            SubscribeToVisibleChanged(tableDigitalInputs);
            SubscribeToVisibleChanged(tableAnalogInputs);
            SubscribeToVisibleChanged(tableHeatingCooling);
            SubscribeToVisibleChanged(tableFan);
            SubscribeToVisibleChanged(tableDigitalOutputs);
            SubscribeToVisibleChanged(tableAnalogOutputs);
            SubscribeToVisibleChanged(tablePWMOutputs);
            SubscribeToVisibleChanged(tableApplicationInfo);
        }
        /// <summary>
        /// Restores the pin across views through the shared Utilities.NetworkSetpointsPinned flag,
        /// which the other DW views also read and write.
        /// </summary>
        private void AfterLoaded(object sender, EventArgs e)
        {
            //If names were pinned, pin it
            if (Utilities.NetworkSetpointsPinned)
            {
                layer1.Visibility = Visibility.Visible;
                // Removing and re-adding layer1 moves it to the end of parentGrid's children, so
                // it draws above layer0.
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
        /// <summary>
        /// Hover preview: shows the pane over the data without adding the layer0 column.
        /// </summary>
        public void pane1Button_MouseEnter(object sender, RoutedEventArgs e)
        {
            layer1.Visibility = Visibility.Visible;
            parentGrid.Children.Remove(layer1);
            parentGrid.Children.Add(layer1);
        }
        public void layer0_MouseEnter(object sender, RoutedEventArgs e)
        {
            // Only hides the pane when unpinned; while pinned the button is Collapsed and the pane
            // stays.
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
                // The check above keeps a second call from adding column1CloneForLayer0 again,
                // which WPF rejects since a ColumnDefinition can have only one owner.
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
        //Skip hidden rows and alternate the background color of the visible ones
        private void alternateBackground(StackPanel panel)
        {
            // Counts visible rows only, so the stripe pattern stays unbroken: with rows A, B
            // hidden, C, the brushes are One, Two, skip, One.
            int visibleCount = 0;
            foreach (UIElement element in panel.Children)
            {
                // Hidden and Collapsed rows are both skipped and keep whatever background they
                // last had.
                if (element is Grid grid && grid.Visibility == Visibility.Visible)
                {
                    if (visibleCount % 2 == 0)
                    {
                        // Direct cast throws if the resource is missing or not a SolidColorBrush.
                        grid.Background = (SolidColorBrush)Application.Current.Resources["Brush.BackgroundTableOne"];
                    }
                    else
                    {
                        grid.Background = (SolidColorBrush)Application.Current.Resources["Brush.BackgroundTableTwo"];
                    }
                    visibleCount++;
                }
            }
        }
        private void callAlternateBAckground()
        {
            alternateBackground(tableUnit);
            alternateBackground(tableCompressor);
            alternateBackground(tableWater);
            alternateBackground(tableDigitalInputs);
            alternateBackground(tableAnalogInputs);
            alternateBackground(tableHeatingCooling);
            alternateBackground(tableFan);
            alternateBackground(tableDigitalOutputs);
            alternateBackground(tableAnalogOutputs);
            alternateBackground(tablePWMOutputs);
            alternateBackground(tableApplicationInfo);
        }
        private void SubscribeToVisibleChanged(StackPanel panel)
        {
            foreach (UIElement element in panel.Children)
            {
                if (element is Grid grid)
                {
                    grid.IsVisibleChanged += Grid_IsVisibleChanged;
                }
            }
        }
        /// <summary>
        /// Fires for IsVisible, which also flips when an ancestor such as an Expander collapses,
        /// not only when the row's own Visibility changes.
        /// </summary>
        private void Grid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Find the parent StackPanel of the changed Grid
            StackPanel parentStackPanel = FindParentStackPanel(sender as FrameworkElement);

            // Execute your function with the found StackPanel
            if (parentStackPanel != null)
            {
                ExecuteBackgroundFunctionForVisibleGrids(parentStackPanel);
            }
        }

        /// <summary>
        /// Walks up the visual tree and returns the first StackPanel, including the element itself
        /// if it is one; the row's immediate parent is its table StackPanel. Returns null if none
        /// is found or a non-FrameworkElement parent breaks the chain.
        /// </summary>
        private StackPanel FindParentStackPanel(FrameworkElement element)
        {
            while (element != null)
            {
                if (element is StackPanel sp)
                {
                    return sp;
                }
                element = VisualTreeHelper.GetParent(element) as FrameworkElement;
            }
            return null; // Parent StackPanel not found
        }
        /// <summary>
        /// Recolours only if at least one row is visible; a table with every row hidden is left as
        /// it was.
        /// </summary>
        private void ExecuteBackgroundFunctionForVisibleGrids(StackPanel panel)
        {
            foreach (UIElement element in panel.Children)
            {
                if (element is Grid grid && grid.Visibility == Visibility.Visible)
                {
                    alternateBackground(panel);
                    break; // Exit the loop once the first visible grid is found
                }
            }
        }
        //Apply max height depending on how many subgroups are expanded
        private void Expander_Expanded1(object sender, RoutedEventArgs e)
        {
            // Handles both Expanded and Collapsed, so the count already reflects the toggle just
            // made.
            int expandedCount = Column1.Children
            .OfType<Expander>()
            .Count(ex => ex.IsExpanded);

            // Splits roughly the same column height among the open groups: 1 open gets 395, 2 get
            // 195 each, 3 get 130, 4 get 115. With none open the heights are left unchanged.
            if (expandedCount == 1)
            {
                border1.MaxHeight = 395;
                border2.MaxHeight = 395;
                border3.MaxHeight = 395;
                border4.MaxHeight = 395;
            }
            else if (expandedCount == 2)
            {
                border1.MaxHeight = 195;
                border2.MaxHeight = 195;
                border3.MaxHeight = 195;
                border4.MaxHeight = 195;
            }
            else if (expandedCount == 3)
            {
                border1.MaxHeight = 130;
                border2.MaxHeight = 130;
                border3.MaxHeight = 130;
                border4.MaxHeight = 130;
            }
            else if (expandedCount == 4)
            {
                border1.MaxHeight = 115;
                border2.MaxHeight = 115;
                border3.MaxHeight = 115;
                border4.MaxHeight = 115;
            }
        }
        private void Expander_Expanded2(object sender, RoutedEventArgs e)
        {
            // border7 is never limited here, and border6 is left unchanged in the Outputs-only
            // branch.
            if (FanGroup.IsExpanded && Outputs.IsExpanded && HeatnCool.IsExpanded)
            {
                border5.MaxHeight = 195;
                border6.MaxHeight = 195;
            }
            else if (FanGroup.IsExpanded && !Outputs.IsExpanded && HeatnCool.IsExpanded)
            {
                border5.MaxHeight = 220;
                border6.MaxHeight = 220;
            }
            else if (Outputs.IsExpanded && !FanGroup.IsExpanded && HeatnCool.IsExpanded)
            {
                border5.MaxHeight = 390;
            }
            else
            {
                border5.MaxHeight = 445;
                border6.MaxHeight = 400;
            }
        }
        private void Expander_Expanded3(object sender, RoutedEventArgs e)
        {
            int expandedCount = Column3.Children
            .OfType<Expander>()
            .Count(ex => ex.IsExpanded);

            // Same split as Column1 except 4 open groups get 100 each.
            if (expandedCount == 1)
            {
                border8.MaxHeight = 395;
                border9.MaxHeight = 395;
                border10.MaxHeight = 395;
                border11.MaxHeight = 395;
            }
            else if (expandedCount == 2)
            {
                border8.MaxHeight = 195;
                border9.MaxHeight = 195;
                border10.MaxHeight = 195;
                border11.MaxHeight = 195;
            }
            else if (expandedCount == 3)
            {
                border8.MaxHeight = 130;
                border9.MaxHeight = 130;
                border10.MaxHeight = 130;
                border11.MaxHeight = 130;
            }
            else if (expandedCount == 4)
            {
                border8.MaxHeight = 100;
                border9.MaxHeight = 100;
                border10.MaxHeight = 100;
                border11.MaxHeight = 100;
            }
        }
    }
}
