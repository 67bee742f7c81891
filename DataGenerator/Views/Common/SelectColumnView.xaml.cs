/*
 * A WPF user control that copies its bindable Header value into the txtHeader text element and
 * hands itself to any SelectColumnViewModel that becomes its data context by setting that model's
 * View.
 */
using System.Windows;
using System.Windows.Controls;
using DataGenerator.ViewModel.Common;

namespace DataGenerator.Views.Common
{
    /// <summary>
    /// Interaction logic for SelectColumnView.xaml
    /// </summary>
    public partial class SelectColumnView : UserControl
    {
        /// <summary>
        /// The default is an empty string; HeaderChanged runs only when the value changes, so the
        /// default alone never writes to txtHeader.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty = 
            DependencyProperty.Register("Header", typeof(string), typeof(SelectColumnView),
                new PropertyMetadata(string.Empty, HeaderChanged));

        public string Header
        {
            get { return (string) GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        private static void HeaderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (! (d is SelectColumnView selectColumnView))
            {
                return;
            }

            // A null new value clears the shown text instead of leaving the previous header.
            selectColumnView.txtHeader.Text = e.NewValue?.ToString() ?? string.Empty;
        }

        public SelectColumnView()
        {
            InitializeComponent();

            DataContextChanged += SelectColumnView_DataContextChanged;
        }

        private void SelectColumnView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A null or differently typed data context is ignored, and a previous view model keeps
            // its View reference.
            if (!(e.NewValue is SelectColumnViewModel viewModel))
            {
                return;
            }

            viewModel.View = this;
        }
    }
}
