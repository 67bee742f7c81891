/*
 * View-model contract: a settable selected dictionary, a SelectDictionary action and a read-only
 * order-importance flag.
 */
using DataGenerator.DataAccess.Helpers;

namespace DataGenerator.ViewModel.Generators.Base
{
    public interface IDictionaryGeneratorViewModel
    {
        DictionaryInfoWpfEntity SelectedDictionary { get; set; }
        bool IsOrderImportant { get; }

        void SelectDictionary();
    }
}
