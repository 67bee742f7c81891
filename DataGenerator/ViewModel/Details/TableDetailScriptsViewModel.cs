/*
 * Holds the table and parent for the table detail's scripts panel. Table is copied once from the
 * parent at construction, so if ParentVM.Table is replaced later, this copy does not follow.
 */
using SharedComponents.WpfEntities;
using DataGenerator.ViewModel.StartUp;

namespace DataGenerator.ViewModel.Details
{
    public class TableDetailScriptsViewModel : BaseViewModel
    {
        #region Properties

        public TableWpfEntity Table { get; set; }
        public TableDetailViewModel ParentVM { get; set; }
        #endregion Properties

        #region Constructors
        public TableDetailScriptsViewModel(TableDetailViewModel parentVM) {
            ParentVM = parentVM;
            Table = ParentVM.Table;
        }
        #endregion Constructors
    }
}
