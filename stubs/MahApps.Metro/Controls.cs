// Stand-in for MahApps.Metro, which the package registry does not serve.
// It holds only what DataGenerator's code and XAML use: a plain WPF window, its right-hand
// window commands, a content control and the TextBox watermark attached property.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    /// <summary>A window whose right-hand commands are shown at the top of its content.</summary>
    public class MetroWindow : Window
    {
        public static readonly DependencyProperty RightWindowCommandsProperty =
            DependencyProperty.Register(nameof(RightWindowCommands), typeof(WindowCommands), typeof(MetroWindow),
                new PropertyMetadata(null, OnRightWindowCommandsChanged));

        private readonly DockPanel _root = new DockPanel();
        private readonly ContentPresenter _body = new ContentPresenter();

        public MetroWindow()
        {
            DockPanel.SetDock(_body, Dock.Bottom);
            _root.LastChildFill = true;
        }

        public WindowCommands RightWindowCommands
        {
            get { return (WindowCommands)GetValue(RightWindowCommandsProperty); }
            set { SetValue(RightWindowCommandsProperty, value); }
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            if (newContent == _root)
                return;
            _body.Content = newContent;
            Rebuild();
        }

        private static void OnRightWindowCommandsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MetroWindow)d).Rebuild();
        }

        private void Rebuild()
        {
            if (RightWindowCommands == null || _body.Content == null)
                return;
            _root.Children.Clear();
            DockPanel.SetDock(RightWindowCommands, Dock.Top);
            RightWindowCommands.HorizontalAlignment = HorizontalAlignment.Right;
            _root.Children.Add(RightWindowCommands);
            _root.Children.Add(_body);
            Content = _root;
        }
    }

    /// <summary>The buttons shown at the right of the window's title area.</summary>
    public class WindowCommands : ItemsControl
    {
        public WindowCommands()
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            ItemsPanel = new ItemsPanelTemplate(panel);
        }
    }

    /// <summary>A content control; the real one animates content changes, this one swaps them.</summary>
    public class TransitioningContentControl : ContentControl
    {
    }

    /// <summary>The watermark text shown in an empty TextBox.</summary>
    public static class TextBoxHelper
    {
        public static readonly DependencyProperty WatermarkProperty =
            DependencyProperty.RegisterAttached("Watermark", typeof(string), typeof(TextBoxHelper), new PropertyMetadata(null, OnWatermarkChanged));

        public static string GetWatermark(DependencyObject obj) => (string)obj.GetValue(WatermarkProperty);

        public static void SetWatermark(DependencyObject obj, string value) => obj.SetValue(WatermarkProperty, value);

        private static void OnWatermarkChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is TextBox textBox)
                textBox.ToolTip = e.NewValue;
        }
    }
}
