using System.Collections.Generic;
using DataGenerator.Resources.Languages;
using DataGenerator.ViewModel.StartUp;
using DataLoaders.SchemaComparison;

namespace DataGenerator.ViewModel.Progress
{
    /// <summary>
    /// Window displaying differences between database schema and saved configuration
    /// </summary>
    public class SchemaDifferenceViewModel : BaseViewModel
    {
        #region Properties

        /// <summary>
        /// True if user accepted user daialog
        /// </summary>
        public bool Accepted { get; set; }

        /// <summary>
        /// Main header - different labels for info or confirmation
        /// </summary>
        public string Header { get; set; }

        private List<SchemaDifferenceEntity> _Differences;
        public List<SchemaDifferenceEntity> Differences
        {
            get
            {
                return _Differences;
            }
            set
            {
                _Differences = value;
                // Only replacing the list notifies the view. Adding to or removing from the
                // current list does not refresh the binding.
                OnPropertyChanged("Differences");
            }
        }

        /// <summary>
        /// True if window has yes/no buttons
        /// </summary>
        public bool ConfirmationWindow { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// .ctor
        /// </summary>
        /// <param name="confirmation">True if window will have yes/no buttons</param>
        public SchemaDifferenceViewModel(bool confirmation)
        {
            ConfirmationWindow = confirmation;
        }

        #endregion

        #region Protected methods

        protected override void InitializeModalWindow()
        {
            // The base call runs first, so the title, width and header set below override anything
            // it assigns.
            base.InitializeModalWindow();

            // Header has no change notification, so it only shows correctly because it is set
            // here, before the window is shown, from the flag fixed in the constructor.
            if (ConfirmationWindow)
            {
                Header = Languages.lblDifferentDatabaseSchemaConfirmationHeader;
            }
            else
            {
                Header = Languages.lblDifferentDatabaseSchemaInfoHeader;
            }

            ModalTitle = Languages.titleSchemaDifference;
            ModalWidth = 1400;
        }

        #endregion
    }
}
