// Stand-in for the Extended WPF Toolkit's BusyIndicator (the toolkit is not served here): a
// content control that lays a grey cover with BusyContent over its content while IsBusy is true.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public class BusyIndicator : ContentControl
    {
        public static readonly DependencyProperty IsBusyProperty =
            DependencyProperty.Register(nameof(IsBusy), typeof(bool), typeof(BusyIndicator), new PropertyMetadata(false));

        public static readonly DependencyProperty BusyContentProperty =
            DependencyProperty.Register(nameof(BusyContent), typeof(object), typeof(BusyIndicator), new PropertyMetadata("Please wait..."));

        public BusyIndicator()
        {
            Template = CreateTemplate();
        }

        public bool IsBusy
        {
            get => (bool)GetValue(IsBusyProperty);
            set => SetValue(IsBusyProperty, value);
        }

        public object BusyContent
        {
            get => GetValue(BusyContentProperty);
            set => SetValue(BusyContentProperty, value);
        }

        private static ControlTemplate CreateTemplate()
        {
            var content = new FrameworkElementFactory(typeof(ContentPresenter));

            var busyText = new FrameworkElementFactory(typeof(ContentPresenter));
            busyText.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(BusyContentProperty));
            busyText.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
            busyText.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);

            var cover = new FrameworkElementFactory(typeof(Border));
            cover.SetValue(Border.BackgroundProperty, new SolidColorBrush(Color.FromArgb(0x80, 0xC0, 0xC0, 0xC0)));
            cover.SetValue(VisibilityProperty, Visibility.Collapsed);
            cover.Name = "cover";
            cover.AppendChild(busyText);

            var grid = new FrameworkElementFactory(typeof(Grid));
            grid.AppendChild(content);
            grid.AppendChild(cover);

            var template = new ControlTemplate(typeof(BusyIndicator)) { VisualTree = grid };
            // In this stub the cover shows as soon as IsBusy turns true and holds only
            // BusyContent. The toolkit's BusyIndicator instead waits its DisplayAfter delay before
            // showing its overlay, and it also shows an indeterminate progress bar.
            var busy = new Trigger { Property = IsBusyProperty, Value = true };
            busy.Setters.Add(new Setter(VisibilityProperty, Visibility.Visible, "cover"));
            template.Triggers.Add(busy);
            return template;
        }
    }
}
