/*
 * Backs a view's detail screen with the view and a swappable panel view model; the header combines
 * the localized view label with the view's full name.
 */
using DataGenerator.Resources.Languages;
using SharedComponents.WpfEntities;
using DataGenerator.ViewModel.StartUp;
using System;

namespace DataGenerator.ViewModel.Details
{
    public class ViewDetailViewModel : BaseDetailViewModel
    {
        #region Properties

        private BaseViewModel _DetailPanelVM;
        public BaseViewModel DetailPanelVM
        {
            get { return _DetailPanelVM; }
            // The string literal must match the property name for bindings to refresh.
            set { _DetailPanelVM = value; OnPropertyChanged("DetailPanelVM"); }
        }

        public ViewWpfEntity View { get; set; }
        public override string Header => Languages.headerView.ToUpper() + " - " + View.FullName;
        #endregion Properties

        #region Constructors
        public ViewDetailViewModel(ViewWpfEntity view) {
            View = view;
        }
        #endregion Constructors
    }
}
