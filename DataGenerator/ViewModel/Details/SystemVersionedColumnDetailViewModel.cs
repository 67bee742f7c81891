using System.Collections.Generic;
using DataGenerator.Helpers;
using SharedComponents.WpfEntities;

namespace DataGenerator.ViewModel.Details
{
  /// <summary>
  /// Column detail for system-versioned columns
  /// </summary>
  public class SystemVersionedColumnDetailViewModel : ColumnDetailViewModel
  {
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="column">Column</param>
    public SystemVersionedColumnDetailViewModel(ColumnWpfEntity column) : base(column)
    {
    }

    /// <summary>
    /// All generator templates
    /// </summary>
    protected override List<GeneratorTemplate> AllGeneratorTemplatesInternal => new List<GeneratorTemplate>();

    /// <inheritdoc />
    public override GeneratorTemplate DefaultGeneratorTemplate => null;
  }
}
