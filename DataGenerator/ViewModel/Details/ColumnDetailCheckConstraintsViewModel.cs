using DataGenerator.ViewModel.StartUp;
using SharedComponents.Common.Enums;
using SharedComponents.WpfEntities;

namespace DataGenerator.ViewModel.Details
{
  /// <summary>
  /// Check contraints visualizing in column detail
  /// </summary>
  public class ColumnDetailCheckConstraintsViewModel : BaseViewModel
  {
    /// <summary>
    /// Parent VM
    /// </summary>
    public ColumnDetailViewModel ParentVM { get; set; }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="parentVM">Parent VM</param>
    public ColumnDetailCheckConstraintsViewModel(ColumnDetailViewModel parentVM)
    {
      // Matches CreateDetailPanelVM, which passes the detail as the only constructor argument.
      ParentVM = parentVM;
    }
  }
}
