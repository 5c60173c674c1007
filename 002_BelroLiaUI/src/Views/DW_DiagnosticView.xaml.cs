/*
 * Drives a diagnostic view that has a pinnable side pane, groups of expanders whose bordered
 * sections change size, and table panels with striped rows. Docking adds a shared-size column to
 * layer0 and stores the pinned state in the static Utilities.NetworkSetpointsPinned. AfterLoaded
 * reads that flag to restore the docked pane each time the view loads. The hover handlers show
 * layer1 as an overlay while it is unpinned. Row stripes are set once in the constructor and are
 * set again whenever a row grid's visibility changes.
 */
using BelroLia.Model;
using BelroLia.UI.UtilityFunctions;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BelroLia.UI.Views;

/// <summary>
/// Interaction logic for DW_DiagnosticView.xaml
/// </summary>
public partial class DW_DiagnosticView : UserControl
{
    /// <summary>
    /// One column instance that DockPane adds to layer0's column definitions and UndockPane
    /// removes, so the same object is always the one added and removed.
    /// </summary>
    private ColumnDefinition column1CloneForLayer0;
    public DW_DiagnosticView()
    {
        InitializeComponent();
        // The "column1" shared size group lets this column take the same width as other columns in
        // that group.
        column1CloneForLayer0 = new ColumnDefinition() { SharedSizeGroup = "column1" };

        this.Loaded += AfterLoaded;

        // Stripes are set here for the rows' starting visibility; the subscriptions below keep
        // them right as rows are shown or hidden.
        callAlternateBackground();
        SubscribeToVisibleChanged(tableUnit);
        SubscribeToVisibleChanged(tableHotGasReheat);
        SubscribeToVisibleChanged(tableVacuumMode);
        SubscribeToVisibleChanged(tableMiscellaneous);
        SubscribeToVisibleChanged(tableHeatCoolSetUp);
        SubscribeToVisibleChanged(tableCompressorPoints);
        SubscribeToVisibleChanged(tableElectronicValve);
        SubscribeToVisibleChanged(tableFanPoints);
        SubscribeToVisibleChanged(tableFactoryConfiguration);
    }




    private void AfterLoaded(object sender, System.EventArgs e)
    {
        // The flag is static, so a pane pinned in an earlier instance of this view is docked again
        // when the view is recreated.
        if (Utilities.NetworkSetpointsPinned)
        {
            layer1.Visibility = Visibility.Visible;
            // Removing layer1 and adding it again makes it the last child of parentGrid, so it
            // draws above earlier siblings that have the same ZIndex.
            this.parentGrid.Children.Remove(layer1);
            this.parentGrid.Children.Add(layer1);
            DockPane(1);
        }
    }

    public void pane1Pin_Click(object sender, RoutedEventArgs e)
    {
        // The side button is collapsed while the pane is pinned, so its visibility records the
        // pinned state.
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
        this.parentGrid.Children.Remove(layer1);
        this.parentGrid.Children.Add(layer1);
    }

    public void layer0_MouseEnter(object sender, RoutedEventArgs e)
    {
        // layer1 is hidden only while unpinned, because the button is visible only then; a docked
        // pane stays open.
        if (pane1Button.Visibility == Visibility.Visible)
        {
            layer1.Visibility = Visibility.Hidden;
        }
    }

    /// <summary>
    /// Only pane number 1 is handled; any other number leaves the view unchanged.
    /// </summary>
    public void DockPane(int paneNumber)
    {
        switch (paneNumber)
        {
            case 1:
                pane1Button.Visibility = Visibility.Collapsed;
                pane1PinImage.SetResourceReference(Image.SourceProperty, "Image.pinVertical");
                // The column is added only when not already present.
                if (!this.layer0.ColumnDefinitions.Contains(column1CloneForLayer0))
                    this.layer0.ColumnDefinitions.Add(column1CloneForLayer0);
                Utilities.NetworkSetpointsPinned = true;
                break;

            default:
                break;
        }
    }

    public void UndockPane(int paneNumber)
    {
        switch (paneNumber)
        {

            case 1:
                layer1.Visibility = Visibility.Hidden;
                pane1Button.Visibility = Visibility.Visible;
                pane1PinImage.SetResourceReference(Image.SourceProperty, "Image.pinHorizontal");
                this.layer0.ColumnDefinitions.Remove(column1CloneForLayer0);
                Utilities.NetworkSetpointsPinned = false;
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Sets the heights of stackpanel1's three borders: large when the opened expander is the only
    /// one open, smaller when another is already open. For example, border1 gets 585 alone but 250
    /// when shared, and border3 stays at 90 in both cases.
    /// </summary>
    private void Expander_Expanded1(object sender, RoutedEventArgs e)
    {
        Expander expander = sender as Expander;
        bool noOtherExpanded = !stackpanel1.Children.OfType<Expander>().Any(ex => ex != expander && ex.IsExpanded);

        if (noOtherExpanded)
        {
            border1.MaxHeight = 585;
            border2.MaxHeight = 470;
            border3.MaxHeight = 90;
        }
        else
        {
            border1.MaxHeight = 250;
            border2.MaxHeight = 245;
            border3.MaxHeight = 90;
        }
    }


    private void Expander_Collapsed1(object sender, RoutedEventArgs e)
    {
        // When Collapsed is raised the sender is no longer expanded, so a count of 1 means exactly
        // one other expander is still open. Example: two open, one closes, so the count is 1 and
        // the large heights return. When none are left open, the heights do not change.
        bool noOtherExpanded = stackpanel1.Children.OfType<Expander>().Count(ex => ex.IsExpanded) == 1;

        if (noOtherExpanded)
        {
            border1.MaxHeight = 585;
            border2.MaxHeight = 470;
            border3.MaxHeight = 90;
        }
    }

    /// <summary>
    /// Works like the first group, but on stackpanel2, where border4 stays at 140 and border5 and
    /// border6 shrink when shared.
    /// </summary>
    private void Expander_Expanded2(object sender, RoutedEventArgs e)
    {
        Expander expander = sender as Expander;
        bool noOtherExpanded = !stackpanel2.Children.OfType<Expander>().Any(ex => ex != expander && ex.IsExpanded);

        if (noOtherExpanded)
        {
            border4.MaxHeight = 140;
            border5.MaxHeight = 365;
            border6.MaxHeight = 585;
        }
        else
        {
            border4.MaxHeight = 140;
            border5.MaxHeight = 200;
            border6.MaxHeight = 245;
        }
    }

    private void Expander_Collapsed2(object sender, RoutedEventArgs e)
    {
        bool noOtherExpanded = stackpanel2.Children.OfType<Expander>().Count(ex => ex.IsExpanded) == 1;

        if (noOtherExpanded)
        {
            border4.MaxHeight = 140;
            border5.MaxHeight = 365;
            border6.MaxHeight = 585;
        }
    }

    /// <summary>
    /// Works like the first group for stackpanel3; border8 stays at 95.
    /// </summary>
    private void Expander_Expanded3(object sender, RoutedEventArgs e)
    {
        Expander expander = sender as Expander;
        bool noOtherExpanded = !stackpanel3.Children.OfType<Expander>().Any(ex => ex != expander && ex.IsExpanded);

        if (noOtherExpanded)
        {
            border7.MaxHeight = 585;
            border8.MaxHeight = 95;
            border9.MaxHeight = 585;
        }
        else
        {
            border7.MaxHeight = 245;
            border8.MaxHeight = 95;
            border9.MaxHeight = 245;
        }
    }

    private void Expander_Collapsed3(object sender, RoutedEventArgs e)
    {
        bool noOtherExpanded = stackpanel3.Children.OfType<Expander>().Count(ex => ex.IsExpanded) == 1;

        if (noOtherExpanded)
        {
            border7.MaxHeight = 585;
            border8.MaxHeight = 95;
            border9.MaxHeight = 585;
        }
    }

    /// <summary>
    /// Only visible Grid children are counted, so a hidden row does not break the alternation.
    /// Example: rows A, B, C with B hidden give A TableOne and C TableTwo. Children that are not
    /// grids are skipped and not counted.
    /// </summary>
    private void alternateBackground(StackPanel panel)
    {
        int rowNumber = 0;

        foreach (UIElement element in panel.Children)
        {
            if (element is Grid grid && grid.Visibility == Visibility.Visible)
            {
                if (rowNumber % 2 == 0)
                {
                    grid.Background = (SolidColorBrush)Application.Current.Resources["Brush.BackgroundTableOne"];
                }
                else
                {
                    grid.Background = (SolidColorBrush)Application.Current.Resources["Brush.BackgroundTableTwo"];

                }
                rowNumber++;
            }

        }
    }

    private void callAlternateBackground()
    {
        alternateBackground(tableUnit);
        alternateBackground(tableHotGasReheat);
        alternateBackground(tableVacuumMode);
        alternateBackground(tableMiscellaneous);
        alternateBackground(tableHeatCoolSetUp);
        alternateBackground(tableCompressorPoints);
        alternateBackground(tableElectronicValve);
        alternateBackground(tableFanPoints);
        alternateBackground(tableFactoryConfiguration);
    }

    /// <summary>
    /// Only grids that are direct children of the panel when this runs get the handler.
    /// </summary>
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
    /// A row's visibility change restripes its whole table, because each stripe depends on how many
    /// visible rows come before it.
    /// </summary>
    private void Grid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        StackPanel parentStackPanel = FindParentStackPanel(sender as FrameworkElement);
        if (parentStackPanel != null)
        {
            ExecuteBackgroundFunctionForVisibleGrids(parentStackPanel);
        }
    }

    /// <summary>
    /// The walk starts at the element itself and moves up visual parents. It stops with null if a
    /// parent is not a FrameworkElement.
    /// </summary>
    private StackPanel FindParentStackPanel(FrameworkElement element)
    {
        while (element != null)
        {
            if (element is StackPanel parentStackPanel)
            {
                return parentStackPanel;
            }
            element = VisualTreeHelper.GetParent(element) as FrameworkElement;
        }

        return null;
    }

    /// <summary>
    /// Restripes only if at least one row grid is visible; the break makes sure the panel is
    /// restriped only once.
    /// </summary>
    private void ExecuteBackgroundFunctionForVisibleGrids(StackPanel panel)
    {
        foreach (UIElement element in panel.Children)
        {
            if (element is Grid grid && grid.Visibility == Visibility.Visible)
            {
                alternateBackground(panel);
                break;
            }
        }
    }
}
