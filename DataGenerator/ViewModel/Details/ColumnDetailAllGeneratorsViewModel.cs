using DataGenerator.ViewModel.StartUp;
using SharedComponents.WpfEntities;
using System;

namespace DataGenerator.ViewModel.Details
{
  /// <summary>
  /// All generators visualizing in column detail
  /// </summary>
  public class ColumnDetailAllGeneratorsViewModel : BaseViewModel
  {
    /// <summary>
    /// Parent VM
    /// </summary>
    public ColumnDetailViewModel ParentVM { get; set; }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="parentVM">Parent VM</param>
    public ColumnDetailAllGeneratorsViewModel(ColumnDetailViewModel parentVM)
    {
      ParentVM = parentVM;
    }

    /// <summary> Selects a new Generator based on the passed generator type </summary>
    /// <param name="generatorType">Generator template type</param>
    public void SelectNewGenerator(Type generatorType)
    {
      var newGenerator = ParentVM.InitializeGeneratorTemplate(generatorType);

      // Index 0 puts the new generator first, which shifts every existing one down.
      ParentVM.SelectedGeneratorsVMs.Insert(0, newGenerator);

      // Must follow the insert so order values match the new positions before rows are
      // recalculated.
      ParentVM.SetGeneratorsOrderProperties();

      ParentVM.GeneratorManager.RecalculateNumberOfRows();

      newGenerator.AddedToSelectedGenerators();
    }
  }
}
