/*
 * Backs a small modal window that saves the current connection under a new name. PrepareWindow
 * fills the name from the current connection. SaveNewConnection passes the name to the main window
 * view model and closes the window only if that call succeeds.
 */
using DataGenerator.DataAccess.Models;
using DataGenerator.Properties;
using DataGenerator.Resources.Languages;
using SharedComponents.Common.Enums;

namespace DataGenerator.ViewModel.StartUp
{
    public class SaveAsNewConnectionViewModel : BaseViewModel
    {
        private string _Name;

        public string Name
        {
            get => _Name;
            set
            {
                _Name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        // methods

        public void PrepareWindow(MainWindowViewModel mainWindowVM)
        {
            // Null when there is no current connection.
            Name = mainWindowVM.StartVM.CurrentConnection?.Name;
        }

        public void SaveNewConnection()
        {
            try
            {
                // If the save throws, the window stays open and the error is shown under the
                // Connections telemetry group.
                MainWindowViewModel.Instance.SaveAsNewConnection(Name);
                CloseModalWindow();
            }
            catch (System.Exception ex)
            {
                ShowError(ex, TelemetryGroup.Connections);
            }
        }

        protected override void InitializeModalWindow()
        {
            base.InitializeModalWindow();
            ModalTitle = Languages.titleSaveAsNewConnection;
            ModalWidth = 500;
            // Fixed size of 500 by 86 for the modal window.
            ModalHeigth = 86;
        }
    }
}
