/*
 * Holds the view and parent for the view detail's definition panel. View is copied once from the
 * parent at construction, so if ParentVM.View is replaced later, this copy does not follow.
 */
using SharedComponents.WpfEntities;
using DataGenerator.ViewModel.StartUp;

namespace DataGenerator.ViewModel.Details
{
    public class ViewDetailDefinitionViewModel : BaseViewModel
    {
        #region Properties

        public ViewWpfEntity View { get; set; }
        public ViewDetailViewModel ParentVM { get; set; }
        #endregion Properties

        #region Constructors

        public ViewDetailDefinitionViewModel(ViewDetailViewModel parentVM) {
            ParentVM = parentVM;
            View = ParentVM.View;
        }
        #endregion Constructors
    }
}
