/*
 * Generates column values from a chosen dictionary in one of two modes. In random mode, each
 * entry's Distribution percentage becomes a slice of the integer range, and a random draw picks
 * the entry whose slice it hits; the base class mixes in nulls and defaults. In ordered mode,
 * entries are taken in sequence across batches, each batch continuing where the previous one
 * stopped, until ClearGeneratedData resets the position. A dictionary picked in the modal window
 * or restored from a saved configuration is applied through ChangeDictionary, which must run
 * before generation because it builds the ranges that random draws rely on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataGenerator.DataAccess.DefinedValues;
using DataGenerator.DataAccess.Helpers;
using DataGenerator.Entities;
using DataGenerator.Entities.Generators;
using DataGenerator.Helpers;
using DataGenerator.ViewModel.Details;
using DataGenerator.ViewModel.DefinedValues;
using SharedComponents.Common.Enums;
using SharedComponents.Common.Helpers;
using SharedComponents.WpfEntities;
using System.Windows;
using DataGenerator.Common.Helper;
using DataGenerator.Resources.Languages;
using DataGenerator.Resources.Messages;
using SharedComponents;

namespace DataGenerator.ViewModel.Generators.Base
{
    public abstract class DictionaryGeneratorViewModel<ParentVMType> : NullAndDefaultGeneratorViewModel<ParentVMType, DictionaryEntity>, IDictionaryGeneratorViewModel
        where ParentVMType : ColumnDetailViewModel
    {
        /// <summary>
        /// Counts the dictionary entries already consumed by ordered generation. It advances by the
        /// full requested row count even when fewer entries remained, and ClearGeneratedData sets
        /// it back to zero.
        /// </summary>
        private int _alreadyUsedValues;
        private Visibility _NullAndDefaultSectionVisibility;
        private string _SelectedDictionaryWithRowNumber;
        private DictionaryInfoWpfEntity _SelectedDictionary;
        public abstract List<ColumnDataType> AllowedDictionaryDataTypes { get; }

        public bool IsOrderImportant => Data.IsOrderImportant;

        /// <summary>
        /// Holds one range per dictionary entry; the ranges are contiguous and start at 0. Entries
        /// with an explicit distribution come first and entries without one follow.
        /// ChangeDictionary rebuilds this list.
        /// </summary>
        protected List<IndexRange> DistributedDictionaryIndexes { get; set; }

        public override string GeneratorName => Languages.genDictionary;

        public override GeneratorTemplate TemplateDetails => GetTemplateDetails(Languages.genDictionaryDescription);

        public Visibility NullAndDefaultSectionVisibility
        {
            get
            {
                return _NullAndDefaultSectionVisibility;
            }

            set
            {
                _NullAndDefaultSectionVisibility = value;
                OnPropertyChanged("NullAndDefaultSectionVisibility");
            }
        }


        public string SelectedDictionaryWithRowNumber
        {
            get
            {
                return _SelectedDictionaryWithRowNumber;
            }

            set
            {
                _SelectedDictionaryWithRowNumber = value;
                OnPropertyChanged("SelectedDictionaryWithRowNumber");
            }
        }


        public DictionaryInfoWpfEntity SelectedDictionary
        {
            get
            {
                return _SelectedDictionary;
            }

            set
            {
                _SelectedDictionary = value;
                OnPropertyChanged("SelectedDictionary");
            }
        }

        /// <summary>
        /// The configured default order type sets the starting mode: Ordered sets IsOrderImportant,
        /// and any other value sets IsRandom.
        /// </summary>
        public DictionaryGeneratorViewModel(ParentVMType columnDetailContentVM) : base(columnDetailContentVM)
        {
            if (DefaultValues.DictionaryOrderType == GeneratorOrder.Ordered)
            {
                Data.IsOrderImportant = true;
            }
            else
            {
                Data.IsRandom = true;
            }
        }

        public override void SetConfiguration(BaseGeneratorEntity entity)
        {
            base.SetConfiguration(entity);
            // An id above zero means a dictionary was saved. It is reloaded through the data
            // layer; if it no longer exists, it is reported as a configuration error with the
            // saved name and column instead of being applied.
            if (Data != null && Data.SelectedDictionaryId > 0)
            {
                var selectedDictionary = GetDictionaryById(Data.SelectedDictionaryId);
                if (selectedDictionary == null)
                {
                    ConfigurationDataManager.AddError(Messages.ErrorDeletedDictionary, Data.Name, ParentVM.Column.FullName);
                }
                else
                {
                    ChangeDictionary(selectedDictionary, Data.UseDistinctValues, Data.HideEmptyValues);
                }
            }
        }

        public override AverageRecordSizeWpfEntity GetAverageRecordSizeInBytes()
        {
            // Takes the mean value length, counting null values as 0 and truncating the result to
            // int. When no dictionary is selected, the estimate starts from 0.
            int averageValueLength = (int)(SelectedDictionary?.Values.Average(x => x.Value?.Length ?? 0) ?? 0);
            return CalculateAverageInsertSizeIncludingNullsAndDefaults(averageValueLength);
        }

        public override void ManageRegionsVisibility()
        {
            base.ManageRegionsVisibility();
            // The null/default section is shown only in random mode, because ordered generation
            // adds no nulls or defaults.
            NullAndDefaultSectionVisibility = Converter.ParseVisibility(!Data.IsOrderImportant);
        }

        public virtual void SelectDictionary()
        {
            var vm = PrepareDictionariesVM();
            var result = this.OpenModalWindow(vm);
            // Nothing changes unless the modal window returns true.
            if (result != true)
            {
                return;
            }

            ChangeDictionary(vm.SelectedDictionary, vm.UseDistinctValues, vm.HideEmptyValues);
            // In ordered mode the row count is prefilled with the dictionary size, but only when
            // this is not the last generator and no row count has been entered yet.
            if (ShouldSuggestNumberOfRows())
            {
                NumberOfRows = SelectedDictionary.Values.Count;
            }
        }

        public override List<string> GenerateValues(int numberOfRows)
        {
            if (Data.IsOrderImportant)
            {
                return GenerateValuesForOrderImportant(numberOfRows);
            }
            return GenerateValuesForRandom(numberOfRows);
        }

        /// <summary>
        /// Ordered mode inserts no nulls or defaults, so both percentages report 0 there, which
        /// also keeps the size estimate from counting them.
        /// </summary>
        public override int GetPercentOfDefaultValues()
        {
            if (Data.IsOrderImportant)
            {
                return 0;
            }
            return base.GetPercentOfDefaultValues();
        }

        public override int GetPercentOfNullValues()
        {
            if (Data.IsOrderImportant)
            {
                return 0;
            }
            return base.GetPercentOfNullValues();
        }

        public override void ClearGeneratedData()
        {
            base.ClearGeneratedData();
            _alreadyUsedValues = 0;
        }



        public override int GetNumberOfUniqueValues()
        {
            return SelectedDictionary.Values.Distinct().Count();
        }

        protected override void DataPropertyChanged(string propertyName)
        {
            base.DataPropertyChanged(propertyName);
            // Visibility is re-evaluated after every data change, so switching between ordered and
            // random mode updates the shown sections immediately.
            ManageRegionsVisibility();
        }

        private DictionaryInfoWpfEntity GetDictionaryById(int selectedDictionaryId)
        {
            var dal = new DictionaryDal();
            return dal.GetInfoById(selectedDictionaryId);
        }

        protected virtual DictionariesViewModel PrepareDictionariesVM()
        {
            return new DictionariesViewModel(AllowedDictionaryDataTypes)
            {
                TargetColumn = Column,
                IsRandomDictionary = Data.IsRandom,
                PreviouslySelectedDictionary = SelectedDictionary
            };
        }

        protected virtual List<string> GenerateValuesForRandom(int numberOfRows)
        {
            var res = new List<string>();
            // Each row gets a fresh weighted draw; AddValues decides which rows become null or
            // default and handles uniqueness retries.
            Func<int, ValueWithKey> generateValueFunction = (int i) => new ValueWithKey(GetNewRandomDictionaryValue());
            AddValues(res, numberOfRows, generateValueFunction);
            return res;
        }

        protected string GetNewRandomDictionaryValue()
        {
            // A draw bounded by the last range's end falls into exactly one range, because the
            // ranges are contiguous from 0. Example: entry A at 50% plus entries B and C without a
            // distribution give A [0, 1073741823), B [1073741823, 1610612734) and C [1610612734,
            // 2147483645), so a draw of 1700000000 returns C.
            var r = Rand.Next(DistributedDictionaryIndexes.Last().To);
            var randomRange = GetIndexRange(r);
            var pickedUpValue = SelectedDictionary.Values[randomRange.Index];
            return pickedUpValue.Value;
        }

        protected virtual List<string> GenerateValuesForOrderImportant(int numberOfRows)
        {
            // Ordered values are never replaced by nulls or defaults, and uniqueness is checked
            // afterwards rather than by retrying.
            List<string> values = TakeValuesFromDictionaryForOrderImportant(numberOfRows);

            EnsureUniquenessForOrderImportant(values);
            return values;
        }

        protected List<string> TakeValuesFromDictionaryForOrderImportant(int numberOfRows)
        {
            // Example: with 10 entries and batches of 4, successive calls return entries 0-3, then
            // 4-7, then only 8-9. The counter ends at 12, so any later call returns an empty list.
            var toSkip = _alreadyUsedValues;
            var values = SelectedDictionary.Values
                .Skip(toSkip)
                .Take(numberOfRows)
                .Select(x => x.Value)
                .ToList();
            _alreadyUsedValues += numberOfRows;
            return values;
        }

        /// <summary>
        /// Hook that lets subclasses map an ordered value to the form that is checked for
        /// uniqueness; here the value itself is used.
        /// </summary>
        protected virtual string GetNewValueForUniqueOrderImportantGeneration(string value)
        {
            return value;
        }

        public override List<string> GetWarningMessages()
        {
            var warnings = base.GetWarningMessages();
            if (ParentVM.GeneratorManager.SelectedOrder == GeneratorOrder.Random && Data.IsOrderImportant)
            {
                warnings.Add(string.Format(Messages.WarningOrderedDictionaryInRandomGenerators, Column.Name));
            }
            return warnings;
        }

        /// <summary>
        /// Scans the ranges in order; a number outside every range raises IndexOutOfRangeException.
        /// </summary>
        private IndexRange GetIndexRange(int index)
        {
            foreach (var range in DistributedDictionaryIndexes)
            {
                if (index >= range.From && index < range.To)
                {
                    return range;

                }
            }
            throw new IndexOutOfRangeException();
        }

        private List<IndexRange> GetDistributedDictionaryIndexes(DictionaryInfoWpfEntity dict)
        {
            // sum collects the explicit percentages so that the remainder can be split evenly
            // among the entries that have no distribution.
            double sum = 0;
            int numberOfNulls = 0;
            int previousTo = 0;
            var res = new List<IndexRange>(dict.Values.Count);
            for (int i = 0; i < dict.Values.Count; i++)
            {
                if (dict.Values[i].Distribution == null)
                {
                    numberOfNulls++;
                    continue;
                }
                sum += dict.Values[i].Distribution.Value;
                var rangeSize = GetRangeSize(dict.Values[i].Distribution.Value);
                var ir = new IndexRange(i, previousTo, rangeSize);
                previousTo = ir.To;
                res.Add(ir);
            }
            FillIndexRangesByValuesWithNullDistribution(dict, res, sum, numberOfNulls);

            return res;
        }

        private void FillIndexRangesByValuesWithNullDistribution(DictionaryInfoWpfEntity dict, List<IndexRange> ranges, double sum, int numberOfNulls)
        {
            var previousTo = ranges.LastOrDefault()?.To ?? 0;
            // Each entry without a distribution gets an equal share of what is left of 100
            // percent. With 50 percent assigned and two such entries, each gets 25 percent, and
            // their ranges continue from the end of the last explicit range.
            double value = (100 - sum) / numberOfNulls;
            var rangeSize = GetRangeSize(value);
            for (int i = 0; i < dict.Values.Count; i++)
            {
                if (dict.Values[i].Distribution != null)
                {
                    continue;
                }
                var ir = new IndexRange(i, previousTo, rangeSize);
                previousTo = ir.To;
                ranges.Add(ir);
            }
        }

        private void ChangeDictionary(DictionaryInfoWpfEntity selectedDictionary, bool useDistinctValues, bool hideEmptyValues)
        {
            // SelectedDictionary is set first because both the label and the range building below
            // read it.
            SelectedDictionary = selectedDictionary;
            Data.SelectedDictionaryId = SelectedDictionary.Id;
            Data.UseDistinctValues = useDistinctValues;
            Data.HideEmptyValues = hideEmptyValues;
            Data.Name = selectedDictionary.Name;
            var lblDistinct = useDistinctValues ? Languages.lblDistinct : string.Empty;
            // The label shows the dictionary name, the distinct marker when distinct values are
            // used, and the entry count in parentheses.
            SelectedDictionaryWithRowNumber = $"{SelectedDictionary.Name} {lblDistinct}({SelectedDictionary.Values.Count})";
            DistributedDictionaryIndexes = GetDistributedDictionaryIndexes(SelectedDictionary);
        }

        private int GetRangeSize(double value)
        {
            // Maps a percentage onto 0..int.MaxValue and truncates the result: 25 gives 536870911,
            // and 100 gives int.MaxValue.
            return (int)(int.MaxValue * value / 100);
        }

        private void EnsureUniquenessForOrderImportant(List<string> values)
        {
            // Only unique columns are checked. A value already in the parent's shared set of
            // generated unique values is reported through CommonHelper.Exception, and each checked
            // value is added to that set.
            if (ParentVM.IsUnique)
            {
                foreach (var item in values)
                {
                    var v = GetNewValueForUniqueOrderImportantGeneration(item);
                    if (ParentVM.GeneratedUniqueValues.Contains(v))
                    {
                        CommonHelper.Exception(Messages.ErrorUnableToGenerateUniqueValues, Column.Name, Column.Table.Name);
                    }
                    ParentVM.GeneratedUniqueValues.Add(v);
                }
            }
        }

        private bool ShouldSuggestNumberOfRows()
        {
            if (IsLastGenerator == false && Data.IsOrderImportant)
            {
                if (NumberOfRows == null)
                {
                    return true;
                }
            }
            return false;
        }

        //inner class
        protected class IndexRange
        {
            /// <summary>
            /// Index is the entry's position in the dictionary's Values. The span includes From and
            /// excludes To, so To equals From plus size.
            /// </summary>
            public IndexRange(int index, int from, int size)
            {
                From = from;
                To = from + size;
                Index = index;
            }

            public int Index { get; private set; }

            public int From { get; set; }

            public int To { get; set; }
        }
    }
}
