using System.Windows.Controls;

namespace BelroLia.UI.Views
{
    public partial class GID_TesterView : UserControl
    {
        
        /// <summary>
        /// Extra column for layer0 sharing the "column1" size group with layer1's pane column, so
        /// when docked the main area leaves exactly the pane's width free.
        /// </summary>
        private ColumnDefinition column1CloneForLayer0;

        public GID_TesterView()
        {
            InitializeComponent();

            column1CloneForLayer0 = new ColumnDefinition { SharedSizeGroup = "column1" };

            this.Loaded += AfterLoaded;
        }

        private void AfterLoaded(object sender, System.EventArgs e)
        {

            
            // Restores the remembered pinned state; the pane must be visible and on top before
            // docking.
            if (UtilityFunctions.Utilities.NetworkSetpointsPinned && pane1Button.Visibility != System.Windows.Visibility.Collapsed)
            {
                layer1.Visibility = System.Windows.Visibility.Visible;
                parentGrid.Children.Remove(layer1); //remove and add to move it from the background and force it to be on top of layer0
                parentGrid.Children.Add(layer1); //remove and add to move it from the background and force it to be on top of layer0
                DockPane(1);
            }


        }

        public void pane1Pin_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // A collapsed pane1Button means the pane is currently docked, so the pin toggles it
            // off.
            if (pane1Button.Visibility == System.Windows.Visibility.Collapsed) 
                UndockPane(1);
            else
                DockPane(1);
        }

        public void pane1Button_MouseEnter(object sender, System.Windows.RoutedEventArgs e)
        {
            //move layer1 to be on top of layout0 and show it
            layer1.Visibility = System.Windows.Visibility.Visible;
            parentGrid.Children.Remove(layer1); //remove and add to move it from the background and force it to be on top of layer0
            parentGrid.Children.Add(layer1); //remove and add to move it from the background and force it to be on top of layer0
        }

        /// <summary>
        /// Leaving the pane for the main area hides it only while unpinned; pane1Button is visible
        /// only then.
        /// </summary>
        public void layer0_MouseEnter(object sender, System.Windows.RoutedEventArgs e)
        {
            //hide layer1 while the pane is not pinned
            if (pane1Button.Visibility == System.Windows.Visibility.Visible)
                layer1.Visibility = System.Windows.Visibility.Hidden;

        }

        public void DockPane(int paneNumber)
        {
            if(paneNumber == 1)
            {
                pane1Button.Visibility = System.Windows.Visibility.Collapsed;
                pane1PinImage.SetResourceReference(System.Windows.Controls.Image.SourceProperty, "Image.pinVertical");
                // Adding the shared column makes layer0 shrink beside the pane instead of sitting
                // under it; adding it twice would put the same definition in two places, so this
                // relies on pane1Button being collapsed only once.
                layer0.ColumnDefinitions.Add(column1CloneForLayer0);
                UtilityFunctions.Utilities.NetworkSetpointsPinned = true;
            }

        }
        public void UndockPane(int paneNumber)
        {
            if (paneNumber == 1)
            {
                layer1.Visibility = System.Windows.Visibility.Hidden; 
                pane1Button.Visibility = System.Windows.Visibility.Visible;
                pane1PinImage.SetResourceReference(System.Windows.Controls.Image.SourceProperty, "Image.pinHorizontal");
                // Removing the column lets layer0 span the full width again under the hover pane.
                layer0.ColumnDefinitions.Remove(column1CloneForLayer0);
                UtilityFunctions.Utilities.NetworkSetpointsPinned = false;
            }
        }
    }
}
