/*
 * Shows a user control in a modal Metro window; on closing, a hosted progress view model must
 * confirm cancellation before the window closes.
 */
using DataGenerator.ViewModel.Progress;
using MahApps.Metro.Controls;
using System.ComponentModel;
using System.Windows.Controls;

namespace DataGenerator.Views.Windows
{
    /// <summary>
    /// Interaction logic for ModalWindow.xaml
    /// </summary>
    public partial class ModalWindow : MetroWindow
    {
        /// <summary>
        /// Chains to the parameterless constructor so InitializeComponent creates contentPresenter
        /// before it is assigned.
        /// </summary>
        public ModalWindow(UserControl content) : this()
        {
            this.contentPresenter.Content = content;
        }

        public ModalWindow()
        {
            this.InitializeComponent();
        }

        private void ModalWindowClosing(object sender, CancelEventArgs e)
        {
            // Content without a ProgressViewModel data context closes with no prompt.
            if ((this.contentPresenter.Content as UserControl)?.DataContext is ProgressViewModel vm)
            {
                // Declining sets e.Cancel, which keeps the window open and the execution running.
                if (vm.ConfirmCancelExecution())
                    vm.CancelExecution();
                else
                    e.Cancel = true;
            }
        }
    }
}
