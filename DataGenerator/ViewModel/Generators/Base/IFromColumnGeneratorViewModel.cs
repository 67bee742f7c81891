/*
 * View-model contract exposing a from-column data manager and a step that configures it for data
 * duplication.
 */
using DataGenerator.Helpers;

namespace DataGenerator.ViewModel.Generators.Base
{
    public interface IFromColumnGeneratorViewModel
    {
        IFromColumnManager DataManager { get; }

        void ConfigureForDataDuplication();
    }
}
