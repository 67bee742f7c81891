using DataGenerator.Processes;
using DataLoaders.Entities.Db;
using System.Collections.Generic;

namespace DataGenerator.ViewModel.Details
{
  /// <summary>
  /// View model for generated data preview for a column.
  /// </summary>
  public class ColumnDataPreviewViewModel : BaseDataPreviewViewModel
  {
    /// <summary>
    /// Parent VM
    /// </summary>
    public ColumnDetailViewModel ParentVM { get; set; }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="parentVM">Parent VM</param>
    public ColumnDataPreviewViewModel(ColumnDetailViewModel parentVM)
    {
      // The preview uses the column's whole table, but GetColumnsForGrid limits the grid to this
      // one column.
      Table = parentVM.Column.Table;
      ParentVM = parentVM;
    }

    /// <inheritdoc />
    protected override void GetColumnsForGrid()
    {
      // Only Name and Type are copied into the single grid column.
      Columns = new List<ColumnEntity>
      {
        new ColumnEntity
        {
          Name = ParentVM.Column.Name,
          Type = ParentVM.Column.Type
        }
      };
    }

    protected override PreviewProcess GetPreviewProcess()
    {
      return new ColumnPreviewProcess(InsertVM, this);
    }
  }
}
