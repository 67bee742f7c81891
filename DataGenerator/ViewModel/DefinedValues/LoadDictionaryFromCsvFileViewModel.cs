/*
 * Loads dictionary values from delimited text files by giving the file-loading base a configurable
 * separator, which this class uses to split each line it is handed.
 */
using System;
using DataGenerator.Resources.Languages;
using DataGenerator.Resources.Messages;

namespace DataGenerator.ViewModel.DefinedValues
{
    public class LoadDictionaryFromCsvFileViewModel : LoadDictionaryFromFileViewModel
    {
        #region Varables

        private string _Separator;
        #endregion

        #region Properties

        public string Separator
        {
            get => _Separator;
            set
            {
                _Separator = value;
                OnPropertyChanged();
            }
        }

        protected override string DialogFilter => "Comma Separated Values | *.csv;| Text Files with separators | *.txt;";

        public override string Header => Languages.lblLoadDictionaryFromCsvFile;


        #endregion

        #region Constructor

        public LoadDictionaryFromCsvFileViewModel() : base()
        {
            // Comma is the starting separator; the user may replace it with any string, including
            // one of several characters.
            Separator = ",";
        }
        #endregion
        
        #region Methods

        protected override string[] GetValuesInLine(string line)
        {
            // StringSplitOptions.None keeps empty fields, so with "," the line "a,,b" gives three
            // values, the middle one empty.
            return line.Split(new string[] { Separator }, StringSplitOptions.None);
        }
        #endregion

        #region Validation

        public override string this[string columnName]
        {
            get
            {
                if(columnName== nameof(Separator))
                {
                   // An empty separator is reported as a validation error on this column.
                   return Check(columnName).Required();
                }
                return base[columnName];
            }
        }
        #endregion


    }
}
