/*
 * Supplies Time column values from a chosen dictionary and rewrites each picked entry in the
 * shortest time notation at the parent's selected precision. Unique-value counting applies the
 * same normalisation, so the count matches what generation can emit. The size estimate comes from
 * the parent's date-time size calculation, adjusted for nulls and defaults.
 */
using DataGenerator.Common.Helper;
using SharedComponents.Common.Helpers;
using DataGenerator.DataAccess.Models;
using DataGenerator.Resources.Languages;
using SharedComponents.Common.Enums;
using SharedComponents.WpfEntities;
using System.Collections.Generic;

namespace DataGenerator.ViewModel.Generators.TimeGen
{
    public class TimeDictionaryGeneratorViewModel : Base.DictionaryGeneratorViewModel<Columns.TimeViewModel>
    {
        public override List<ColumnDataType> AllowedDictionaryDataTypes => new List<ColumnDataType>
        {
             ColumnDataType.Time
        };

        public TimeDictionaryGeneratorViewModel(Columns.TimeViewModel columnDetailContentVM) : base(columnDetailContentVM) { }

        public override AverageRecordSizeWpfEntity GetAverageRecordSizeInBytes()
        {
            int averageRecordSizeInBytes = ParentVM.CalculateAverageDateTimeRecordSizeIncludingPrecision();
            return CalculateAverageInsertSizeIncludingNullsAndDefaults(averageRecordSizeInBytes);
        }

        public override int GetNumberOfUniqueValues()
        {
            HashSet<string> uniqueSet = new HashSet<string>();
            // Entries that normalise to the same string at the current precision count as one
            // value.
            foreach (DictionaryValue value in SelectedDictionary.Values)
            {
                string parsedValue = Converter.ParseToShortestTimeNotation(value.Value, ParentVM.SelectedPrecision);
                if (!uniqueSet.Contains(parsedValue)) { uniqueSet.Add(parsedValue); }
            }

            return uniqueSet.Count;
        }

        public override List<string> GenerateValues(int numberOfRows)
        {
            List<string> ret = base.GenerateValues(numberOfRows);

            // The base picks raw dictionary strings; each one is rewritten in place so the output
            // follows the precision.
            for (int i = 0; i < ret.Count; i++)
            {
                ret[i] = Converter.ParseToShortestTimeNotation(ret[i], ParentVM.SelectedPrecision);
            }

            return ret;
        }
    }
}
