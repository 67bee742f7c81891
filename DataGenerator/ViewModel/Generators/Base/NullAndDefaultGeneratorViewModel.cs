/*
 * Adds null and default-value handling to column generators. Both percentages are stored as
 * strings on Data and validated as integers from 0 to 100. Each percentage counts only while its
 * region is visible, which requires a column that is not unique and that is either nullable or has
 * a default. AddValues first picks random row positions for nulls and defaults, then fills every
 * other row from the supplied function; for unique columns it retries against the parent's shared
 * set of generated unique values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataGenerator.Entities;
using DataGenerator.Entities.Generators;
using DataGenerator.Helpers;
using DataGenerator.ViewModel.Details;
using DataGenerator.Resources.Messages;
using SharedComponents.WpfEntities;
using SharedComponents.Common.Helpers;

namespace DataGenerator.ViewModel.Generators.Base
{
    public abstract class NullAndDefaultGeneratorViewModel<ParentVMType, TEntity> : BaseColumnGeneratorViewModel<ParentVMType, TEntity>, INullAndDefaultGeneratorViewModel
            where ParentVMType : ColumnDetailViewModel
            where TEntity : NullAndDefaultEntity, new()
    {
        private bool _IsNullOrDefaultVisible;
        private bool _IsNullRegionVisible;
        private bool _IsDefaultRegionVisible;

        protected HashSet<int> NullIndexes { get; set; }

        /// <summary>
        /// Holds the row positions chosen for the column default in the latest batch. It is public
        /// so consumers can tell these rows apart from null rows, since both appear as null entries
        /// in the value list.
        /// </summary>
        public HashSet<int> DefaultIndexes { get; private set; }

        public bool IsNullOrDefaultVisible
        {
            get
            {
                return _IsNullOrDefaultVisible;
            }

            set
            {
                _IsNullOrDefaultVisible = value;
                OnPropertyChanged("IsNullOrDefaultVisible");
            }
        }

        public bool IsNullRegionVisible
        {
            get
            {
                return _IsNullRegionVisible;
            }

            set
            {
                _IsNullRegionVisible = value;
                OnPropertyChanged("IsNullRegionVisible");
            }
        }

        public bool IsDefaultRegionVisible
        {
            get
            {
                return _IsDefaultRegionVisible;
            }

            set
            {
                _IsDefaultRegionVisible = value;
                OnPropertyChanged("IsDefaultRegionVisible");
            }
        }

        public NullAndDefaultGeneratorViewModel(ParentVMType columnDetailContentVM) : base(columnDetailContentVM)
        {
            // Percentages start from the configured defaults and are stored as strings, like
            // user-entered values.
            Data.PercentOfNullValues = DefaultValues.NullPercentage.ToString();
            Data.PercentOfDefaultValues = DefaultValues.DefaultPercentage.ToString();
        }

        public override void ManageRegionsVisibility()
        {
            base.ManageRegionsVisibility();
            // Unique columns hide both regions, which makes their null and default percentages 0.
            IsNullRegionVisible = Column.IsNullable && !ParentVM.IsUnique;
            IsDefaultRegionVisible = Column.HasDefaultValue && !ParentVM.IsUnique;
            IsNullOrDefaultVisible = IsNullRegionVisible || IsDefaultRegionVisible;
        }

        public virtual int GetPercentOfNullValues()
        {
            // A hidden region counts as 0 percent, and text that does not parse also yields 0.
            if (IsNullRegionVisible == false)
                return 0;
            int.TryParse(Data.PercentOfNullValues, out var nullsPercentage);
            return nullsPercentage;
        }

        public virtual int GetPercentOfDefaultValues()
        {
            if (IsDefaultRegionVisible == false)
                return 0;
            int.TryParse(Data.PercentOfDefaultValues, out var defaultsPercentage);
            return defaultsPercentage;
        }

        public AverageRecordSizeWpfEntity CalculateAverageInsertSizeIncludingNullsAndDefaults(long size)
        {
            double percentOfDefaultValues = 0;
            // Default values count toward the estimate only with full script notation; null values
            // always count.
            if (Settings.UseFullScriptNotation)
            {
                percentOfDefaultValues = GetPercentOfDefaultValues();
            }

            double percentOfNullValues = GetPercentOfNullValues();

            double generatedValuesPercent = 100 - (percentOfDefaultValues + percentOfNullValues);

            // Computes a weighted average over 100 percent, with each null share weighted by 4.
            // Example: size 10 with 20% nulls and 10% defaults under full notation gives 10*70 +
            // 4*20 = 780, divided to 7.8. Without full notation, defaults count as 0, giving 10*80
            // + 80 = 880, or 8.8. Results of zero or below are passed on undivided.
            double averageRecordSize = size * generatedValuesPercent + 4 * percentOfNullValues;
            if (averageRecordSize > 0)
            {
                averageRecordSize /= 100;
            }
            averageRecordSize = CalculateAverageRecordSizeIncludingZipOption(averageRecordSize);
            return new AverageRecordSizeWpfEntity((long)averageRecordSize);
        }

        protected bool TryAddNullAndDefaultValues(List<string> values, int i)
        {
            // Null rows and default rows both add a null entry. Returning true tells the caller to
            // skip generating a value for that row.
            if (NullIndexes.Contains(i))
            {
                values.Add(GetNullValue());
                return true; ;
            }
            if (DefaultIndexes.Contains(i))
            {
                values.Add(null);
                return true; ;
            }
            return false;
        }

        protected string GetNullValue()
        {
            return null;
        }

        protected void PrepareNullAndDefaultIndexes(int numberOfRows)
        {
            NullIndexes = new HashSet<int>();
            DefaultIndexes = new HashSet<int>();

            int percentOfNullValues = GetPercentOfNullValues();
            int percentofDefaultValues = GetPercentOfDefaultValues();

            // The counts are capped so that nulls never exceed the row count and defaults fit into
            // the rows left after nulls, which guarantees the probing loop below always finds a
            // free row. Example: 10 rows with 70% nulls and 50% defaults give 7 nulls and at most
            // 3 defaults.
            int numberOfNullIndexes = Math.Min(GetNumberOfIndexesRounded(numberOfRows, percentOfNullValues), numberOfRows);
            int numberOfDefaultIndexes = Math.Min(GetNumberOfIndexesRounded(numberOfRows, percentofDefaultValues), numberOfRows - numberOfNullIndexes);

            List<int> rangeOfRows = Enumerable.Range(0, numberOfRows).ToList();
            for (int i = 0; i < numberOfNullIndexes + numberOfDefaultIndexes; i++)
            {
                // A random start position is probed forward, wrapping to 0, until a row not yet
                // taken is found. The first picks go to nulls and the rest go to defaults.
                int rangeIndex = Rand.Next(rangeOfRows.Count);
                var valueFromRange = rangeOfRows[rangeIndex];
                while (NullIndexes.Contains(valueFromRange) || DefaultIndexes.Contains(valueFromRange))
                {
                    if (rangeIndex < rangeOfRows.Count - 1)
                    {
                        rangeIndex++;
                    }
                    else
                    {
                        rangeIndex = 0;
                    }
                    valueFromRange = rangeOfRows[rangeIndex];
                }

                if (i < numberOfNullIndexes)
                {
                    NullIndexes.Add(valueFromRange);
                }
                else
                {
                    DefaultIndexes.Add(valueFromRange);
                }
            }
        }

        protected void AddValues(List<string> values, int numberOfRows, Func<int, ValueWithKey> generateValueFunction)
        {
            PrepareNullAndDefaultIndexes(numberOfRows);

            for (int i = 0; i < numberOfRows; i++)
            {
                if (TryAddNullAndDefaultValues(values, i))
                {
                    continue;
                }
                // For unique columns the Key is tested for uniqueness while the list receives the
                // Value. Duplicates are regenerated, and once the attempt count exceeds
                // Settings.MaxTryForUnique the failure is reported through CommonHelper.Exception.
                if (ParentVM.IsUnique)
                {
                    int numberOfTimesToGenerateUnique = 0;
                    do
                    {
                        numberOfTimesToGenerateUnique++;
                        ValueWithKey valueWithKey = generateValueFunction(i);
                        if (ParentVM.GeneratedUniqueValues.Contains(valueWithKey.Key))
                        {
                            if (numberOfTimesToGenerateUnique > Settings.MaxTryForUnique)
                            {
                                CommonHelper.Exception(Messages.ErrorUnableToGenerateUniqueValues, Column.Name, Column.Table.Name);
                            }
                            continue;
                        }
                        ParentVM.GeneratedUniqueValues.Add(valueWithKey.Key);
                        values.Add(valueWithKey.Value);
                        break;
                    } while (true);
                }
                else
                {
                    ValueWithKey valueWithKey = generateValueFunction(i);
                    values.Add(valueWithKey.Value);
                }
            }
        }

        protected ValueWithKey GetNewValueWithHash(string newValue)
        {
            var valueWithKey = new ValueWithKey(newValue);
            // For unique columns the key is the SHA-256 hash of the value, so the shared set of
            // generated unique values holds hashes for values built this way.
            if (ParentVM.IsUnique)
            {
                valueWithKey.Key = CommonHelper.GetStringSha256Hash(valueWithKey.Value);
            }
            return valueWithKey;
        }

        private int GetNumberOfIndexesRounded(int numberOfRows, int percentage)
        {
            // Rounds the fractional part probabilistically. Example: 10 rows at 25% gives 2.5; the
            // floor is 2, and the fraction 0.5 is compared with Rand.Next(1, 100) / 100. One row
            // is added when the fraction is larger, so the result is 2 or 3.
            decimal preciseNumberOfIndexes = (numberOfRows * ((decimal)percentage / 100));
            int rounded = (int)Math.Floor(preciseNumberOfIndexes);
            decimal diff = preciseNumberOfIndexes - rounded;
            if (diff > 0)
            {
                var rand = (decimal)Rand.Next(1, 100) / 100;
                if (diff > rand)
                {
                    rounded += 1;
                }
            }
            return rounded;
        }


        public override string this[string columnName]
        {
            get
            {
                // Both percentage fields are validated as integers from 0 to 100; other properties
                // fall through to the base validation.
                if (columnName == nameof(Data.PercentOfNullValues))
                {
                    return (string)Check(columnName, true).Int(0, 100);
                }

                if (columnName == nameof(Data.PercentOfDefaultValues))
                {
                    return (string)Check(columnName, true).Int(0, 100);
                }
                return base[columnName];
            }
        }

    }
}
