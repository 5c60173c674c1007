namespace BelroLia.UI.Views
{
    using BelroLia.UI.UtilityFunctions;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Imaging;

    /// <summary>
    /// Interaction logic for DW_StartupView.xaml
    /// </summary>
    public partial class DW_StartupView : UserControl
    {
        /// <summary>
        /// Kept as a field so UndockPane removes the very instance DockPane added to layer0.
        /// </summary>
        private ColumnDefinition column1CloneForLayer0;

        public DW_StartupView()
        {
            InitializeComponent();
            
            //clone column1 definition, which is defined in in the xaml. If you don't clone it, an error states that the column1 object is already used.
            column1CloneForLayer0 = new ColumnDefinition() { SharedSizeGroup = "column1" };

            // The pin state is shared with the setpoints view via
            // Utilities.NetworkSetpointsPinned, so pinning on either screen carries over.
            this.Loaded += new RoutedEventHandler(AfterLoaded);
        }

        private void AfterLoaded(object sender, EventArgs e)
        {
            // Reordering the children puts layer1 last, so it draws over layer0 before the column
            // is reserved.
            if (Utilities.NetworkSetpointsPinned)
            {
                this.layer1.Visibility = System.Windows.Visibility.Visible;

                //remove Layer1 and then add it back so Xaml UI shows on top of fields in Layer0
                this.parentGrid.Children.Remove(layer1);
                this.parentGrid.Children.Add(layer1);

                DockPane(1);
            }
        }

        public void pane1Pin_Click(Object sender, RoutedEventArgs e)
        {
            // A collapsed hover button means the pane is docked, so the click undocks; otherwise
            // it docks.
            if (this.pane1Button.Visibility == System.Windows.Visibility.Collapsed)
                UndockPane(1);
            else
                DockPane(1);
        }

        //if user hovers over and then back into buttons (pane), set visibility back to visible (show .xaml UI)
        public void pane1Button_MouseEnter(Object sender, RoutedEventArgs e)
        {
            this.layer1.Visibility = System.Windows.Visibility.Visible;

            //remove Layer1 and then add it back so Xaml UI shows on top of fields in Layer0
            this.parentGrid.Children.Remove(layer1);
            this.parentGrid.Children.Add(layer1);
        }

        //if user is hovering and mouse is on background (layer0) .. this happens whenever user mouses over layer0 border
        //close pane
        public void layer0_MouseEnter(Object sender, RoutedEventArgs e)
        {
            // Hides the pane on leaving it only while unpinned.
            if (this.pane1Button.Visibility == System.Windows.Visibility.Visible)
                this.layer1.Visibility = System.Windows.Visibility.Collapsed;
        }

        public void DockPane(int paneNumber)
        {
            switch (paneNumber)
            {
                case 1:
                    this.pane1Button.Visibility = System.Windows.Visibility.Collapsed;
                    // The icon is set by relative pack URI here, not by resource reference as on
                    // the setpoints view, so theme resources do not apply to it.
                    this.pane1PinImage.Source = new BitmapImage(new Uri("/Images/Icons/pin.gif", UriKind.Relative));
                    // The shared-size column makes layer0 leave room for the docked pane.
                    if (!this.layer0.ColumnDefinitions.Contains(column1CloneForLayer0))
                        this.layer0.ColumnDefinitions.Add (column1CloneForLayer0);
                    Utilities.NetworkSetpointsPinned = true;
                    break;
            }
        }

        public void UndockPane(int paneNumber)
        {
            switch (paneNumber)
            {
                case 1:
                    this.layer1.Visibility = System.Windows.Visibility.Collapsed;
                    this.pane1Button.Visibility = System.Windows.Visibility.Visible;
                    this.pane1PinImage.Source = new BitmapImage(new Uri("/Images/Icons/pinHorizontal.gif", UriKind.Relative));
                    // Remove matches by instance, so the field must still hold the column that was
                    // added.
                    this.layer0.ColumnDefinitions.Remove(column1CloneForLayer0);
                    Utilities.NetworkSetpointsPinned = false;
                    break;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        { 
        }
    }
}
