/*
 * Plain-text loader. It keeps the base line reading, so every line becomes one value of a
 * single-column dictionary.
 */
namespace DataGenerator.ViewModel.DefinedValues
{
    public class LoadDictionaryFromTxtFileViewModel : LoadDictionaryFromFileViewModel
    {
        public override string Header => DataGenerator.Resources.Languages.Languages.lblLoadDictionaryFromTxtFile;

        protected override string DialogFilter => "Text Files | *.txt;";

        public LoadDictionaryFromTxtFileViewModel()
        {
        }
    }
}
