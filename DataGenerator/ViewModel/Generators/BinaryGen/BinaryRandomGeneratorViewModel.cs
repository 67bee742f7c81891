/*
 * Generates random binary values with sizes between Data.MinSize and Data.MaxSize, given in
 * kilobytes as strings. Values come out either as hex text or, when the parent column reuses
 * files, through GlobalReuseFileStorage, which keeps a bounded number of files and reuses them.
 * _numberOfAlreadyGeneratedFiles counts files since the last ClearGeneratedData and decides when
 * new bytes stop being made and existing file indexes are picked at random. Size estimates share
 * reused file sizes among other random binary generators in the selected tables that reuse files
 * with the same size range. Defaults come from the column's maximum length and are checked by the
 * indexer.
 */
using DataGenerator.Entities;
using DataGenerator.Entities.Generators;
using DataGenerator.Helpers;
using DataGenerator.Resources.Languages;
using DataGenerator.Resources.Messages;
using DataGenerator.ViewModel.Columns;
using DataGenerator.ViewModel.Generators.Base;
using SharedComponents.Common.Helpers;
using SharedComponents.WpfEntities;
using System.Collections.Generic;
using System.Linq;

namespace DataGenerator.ViewModel.Generators.BinaryGen
{
    public class BinaryRandomGeneratorViewModel : RandomGeneratorViewModel<BinaryViewModel, BinaryRandomEntity>
    {
        public const int BYTES_IN_KB = 1024;
        private const int DEFAULT_NUMBER_OF_REUSE_FILES = 10;

        /// <summary>
        /// Reset to 0 by ClearGeneratedData. Below the reuse count, each new value gets the next
        /// file index; at or above it, indexes are random and no new bytes are generated.
        /// </summary>
        private int _numberOfAlreadyGeneratedFiles;

        public override GeneratorTemplate TemplateDetails
        {
            get { return GetTemplateDetails(Languages.genBinaryRandomDescription); }
        }

        public BinaryRandomGeneratorViewModel(BinaryViewModel columnDetailContentVM)
                : base(columnDetailContentVM)
        {
            InitializeDefaultValues();
            // Aligns NumberOfFilesForReuse with the parent's reuse flag as it is at construction.
            OnReuseAndGenerateOnUpdateChange();
        }

        public override AverageRecordSizeWpfEntity GetAverageRecordSizeInBytes()
        {
            // Sizes are converted from KB to bytes and averaged. For example, MinSize "1" and
            // MaxSize "3" give (3072 + 1024) / 2 = 2048.
            long minSize = (long)(double.Parse(Data.MinSize) * BYTES_IN_KB);
            long filesSizeAverage = ((long)(double.Parse(Data.MaxSize) * BYTES_IN_KB) + minSize) / 2;

            long averageFileSize = filesSizeAverage;
            // With reuse, the estimate becomes the total size of the reused files, spread over the
            // columns sharing them. For example, with 10 files for this generator and one other
            // sharing generator with 4, there are 2 columns and a difference of 6, so avg*6 +
            // avg*4/2 = avg*8. With no sharing it is avg*10/1. If the other generator has 12
            // files, the difference is 0 and the result is avg*10/2.
            int? numFiles = GetNumberOfFilesForReuse();
            if (numFiles.HasValue && ParentVM.ReuseAndGenerateOnUpdate)
            {
                ReuseSizeHelper colsReusingFiles = GetNumberOfColumnsReusingFiles();
                if (colsReusingFiles.NumberOfColumns > 1 && colsReusingFiles.FilesDifference > 0)
                {
                    averageFileSize = filesSizeAverage * colsReusingFiles.FilesDifference;
                    averageFileSize += filesSizeAverage * (numFiles.Value - colsReusingFiles.FilesDifference)
                              / colsReusingFiles.NumberOfColumns;
                }
                else
                {
                    averageFileSize = filesSizeAverage * numFiles.Value / colsReusingFiles.NumberOfColumns;
                }
            }

            return ParentVM.CalculateAverageBinaryRecordSizeIncludingReusedFiles(averageFileSize, this);
        }
        
        /// <summary>
        /// NumberOfColumns starts at 1 for this generator and counts the sharing columns.
        /// FilesDifference is how many more files this generator has than the largest count among
        /// the others, or 0 if it has no more.
        /// </summary>
        private class ReuseSizeHelper
        {
            public ReuseSizeHelper(int count)
            {
                NumberOfColumns = count;
            }

            public int NumberOfColumns { get; set; }
            public int FilesDifference { get; set; }
        }

        /// <summary>
        /// Scans checked columns of all selected tables whose detail view model reuses files, and
        /// counts every other random binary generator with the same size range as sharing. The list
        /// starts with 0 so Max works when none are found. NumberOfFilesForReuse values must parse
        /// as integers.
        /// </summary>
        private ReuseSizeHelper GetNumberOfColumnsReusingFiles()
        {
            List<int> filesNumberReusedByOtherCols = new List<int> { 0 };
            ReuseSizeHelper sizeHelper = new ReuseSizeHelper(1);

            foreach (var tablesSelectedVM in ParentVM.InsertVM.SelectedTables)
            {
                foreach (var checkedColumn in tablesSelectedVM.Columns.Values)
                {
                    if (checkedColumn.IsChecked)
                    {
                        BinaryViewModel detailVM = ParentVM.InsertVM.GetCachedDetailVM<BinaryViewModel>(checkedColumn);
                        if (detailVM != null && detailVM.ReuseAndGenerateOnUpdate)
                        {
                            foreach (var generator in detailVM.SelectedGeneratorsVMs)
                            {
                                if (generator != this)
                                {
                                    BinaryRandomGeneratorViewModel binRandomGen = generator as BinaryRandomGeneratorViewModel;
                                    if (binRandomGen != null && IsBinaryRandomReusingTheSameFiles(binRandomGen))
                                    {
                                        sizeHelper.NumberOfColumns++;
                                        filesNumberReusedByOtherCols.Add(int.Parse(binRandomGen.Data.NumberOfFilesForReuse));
                                    }
                                }
                            }
                        }
                    }
                }
            }

            var numberOfFilesDifference = int.Parse(Data.NumberOfFilesForReuse) - filesNumberReusedByOtherCols.Max();
            if (numberOfFilesDifference > 0)
            {
                sizeHelper.FilesDifference = numberOfFilesDifference;
            }

            return sizeHelper;
        }

        /// <summary>
        /// Sharing is judged by comparing the size strings as text, so "1" and "1.0" count as
        /// different ranges.
        /// </summary>
        private bool IsBinaryRandomReusingTheSameFiles(BinaryRandomGeneratorViewModel binRandomGen)
        {
            return Data.MinSize == binRandomGen.Data.MinSize &&
                   Data.MaxSize == binRandomGen.Data.MaxSize;
        }

        public override List<string> GenerateValues(int numberOfRows)
        {
            List<string> values = new List<string>(numberOfRows);
            int minBytes = (int)(double.Parse(Data.MinSize) * BYTES_IN_KB);
            int maxBytes = (int)(double.Parse(Data.MaxSize) * BYTES_IN_KB);
            int? numberOfFilesForReuse = GetNumberOfFilesForReuse();

            // Each row index is passed on as the batch index used when saving a reused file.
            var generateFunc = new System.Func<int, ValueWithKey>(
                i => {
                    var stringValue = GenerateFileWithRandomSize(minBytes, maxBytes, i, numberOfFilesForReuse);
                    return GetNewValueWithHash(stringValue);
                });

            AddValues(values, numberOfRows, generateFunc);
            return values;
        }

        private int? GetNumberOfFilesForReuse()
        {
            // An empty or null setting means no reuse count; otherwise the text must parse as an
            // integer.
            return string.IsNullOrEmpty(Data.NumberOfFilesForReuse) ? (int?)null : int.Parse(Data.NumberOfFilesForReuse);
        }

        public override int GetNumberOfUniqueValues()
        {
            return int.MaxValue;
        }

        public void OnReuseAndGenerateOnUpdateChange()
        {
            // With reuse on, the count defaults to "10"; with reuse off it is null, which also
            // disables validation of this field.
            Data.NumberOfFilesForReuse = ParentVM.ReuseAndGenerateOnUpdate ? DEFAULT_NUMBER_OF_REUSE_FILES.ToString() : null;
        }

        public override void ClearGeneratedData()
        {
            base.ClearGeneratedData();
            _numberOfAlreadyGeneratedFiles = 0;
        }

        public override List<string> GetWarningMessages()
        {
            List<string> result = base.GetWarningMessages();

            if (IsUsingALotOfMemory())
            {
                result.Add(string.Format(Messages.WarningBinaryRandomLogOfMemory, Column.Name));
            }

            return result;
        }

        /// <summary>
        /// Multiplies the row count by the average size in kilobytes, as entered, not in bytes, and
        /// compares the product with the warning threshold.
        /// </summary>
        private bool IsUsingALotOfMemory()
        {
            double averageSize = GetAverageFileSize();
            if (NumberOfRows * averageSize > DefaultValues.BinaryWarningUsageThreshold)
            {
                return true;
            }

            return false;
        }

        private double GetAverageFileSize()
        {
            return (double.Parse(Data.MaxSize) + double.Parse(Data.MinSize)) / 2;
        }

        /// <summary>
        /// When storage reuse applies, the chosen file index is recorded by SaveRandomFile and the
        /// counter advances. Otherwise the bytes are returned as hex text.
        /// </summary>
        private string GenerateFileWithRandomSize(int minBytes, int maxBytes, int batchIndex, int? numberOfFilesForReuse)
        {
            byte[] value = GetBinaryValue(minBytes, maxBytes, numberOfFilesForReuse);

            if (GlobalReuseFileStorage.ShouldReuseAndGenerateOnUpdate(this))
            {
                var fileIndex = GetIndexOfFileForReuse(numberOfFilesForReuse.Value);
                _numberOfAlreadyGeneratedFiles++;

                return GlobalReuseFileStorage.SaveRandomFile(value, this, batchIndex, fileIndex);
            }
            
            return CommonHelper.ByteArrayToHexViaLookup32(value);
        }

        /// <summary>
        /// The first n calls return 0, 1, …, n-1 in turn; after that, indexes are random in [0, n).
        /// For example, n = 3 gives 0, 1, 2, then random picks.
        /// </summary>
        private int GetIndexOfFileForReuse(int numberOfFilesForReuse)
        {
            int currentFileIndex = 0;
            if (_numberOfAlreadyGeneratedFiles >= numberOfFilesForReuse)
            {
                currentFileIndex = Rand.Next(0, numberOfFilesForReuse);
            }
            else
            {
                currentFileIndex = _numberOfAlreadyGeneratedFiles;
            }

            return currentFileIndex;
        }

        /// <summary>
        /// Returns null once the reuse quota is reached, so an existing file is used instead of new
        /// bytes. The +1 makes maxBytes itself a possible length, since Next excludes its upper
        /// bound.
        /// </summary>
        private byte[] GetBinaryValue(int minBytes, int maxBytes, int? numberOfFilesForReuse)
        {
            if (IsFileAlreadyGenerated(numberOfFilesForReuse))
            {
                return null;
            }

            byte[] value = new byte[Rand.Next(minBytes, maxBytes + 1)];
            Rand.NextBytes(value);

            return value;
        }

        private bool IsFileAlreadyGenerated(int? numberOfFilesForReuse)
        {
            if (ParentVM.ReuseAndGenerateOnUpdate && numberOfFilesForReuse.HasValue)
            {
                if (_numberOfAlreadyGeneratedFiles >= numberOfFilesForReuse.Value)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// When IsTypeWithMaxLength is false and the column's length in KB is below a default, that
        /// length is used instead. For example, MaxLength 512 gives "0.5".
        /// </summary>
        private void InitializeDefaultValues()
        {
            double columnMaxLengthKb = GetValueInKB(Column.MaxLength);
            if (!Column.IsTypeWithMaxLength && columnMaxLengthKb < DefaultValues.BinaryMinSizeInKb)
            {
                Data.MinSize = columnMaxLengthKb.ToString();
            }
            else
            {
                Data.MinSize = DefaultValues.BinaryMinSizeInKb.ToString();
            }

            if (!Column.IsTypeWithMaxLength && columnMaxLengthKb < DefaultValues.BinaryMaxSizeInKb)
            {
                Data.MaxSize = columnMaxLengthKb.ToString();
            }
            else
            {
                Data.MaxSize = DefaultValues.BinaryMaxSizeInKb.ToString();
            }
        }

        /// <summary>
        /// Touching MinSize also raises MaxSize, so its BiggerNumber check re-runs. A negative
        /// column length in KB removes the upper bound. The reuse count must be an integer of at
        /// least 1, checked only while reuse is on.
        /// </summary>
        public override string this[string columnName]
        {
            get
            {
                var colMaxLengthInKb = GetValueInKB(Column.MaxLength);
                if (columnName == "MinSize")
                {
                    base.OnPropertyChanged("MaxSize");
                    if (colMaxLengthInKb < 0)
                    {
                        return Check(columnName).Double();
                    }
                    return Check(columnName).Double(0, colMaxLengthInKb);
                }
                else if (columnName == "MaxSize")
                {
                    if (colMaxLengthInKb < 0)
                    {
                        return Check(columnName).Double().
                                BiggerNumber(Data.MinSize, "MinSize");
                    }
                    return Check(columnName).Double(0, colMaxLengthInKb).
                                BiggerNumber(Data.MinSize, "MinSize");
                }
                if (columnName == "NumberOfFilesForReuse")
                {
                    return Check(columnName, ParentVM.ReuseAndGenerateOnUpdate).
                           Int(1);
                }
                else
                {
                    return base[columnName];
                }
            }
        }

        /// <summary>
        /// For example, 2048 gives 2.0. Negative values stay negative, which the indexer treats as
        /// having no upper bound.
        /// </summary>
        private double GetValueInKB(int value)
        {
            return value / (double)BYTES_IN_KB;
        }

        /// <summary>
        /// Returns the size unchanged, so no zip adjustment applies to these values.
        /// </summary>
        protected override double CalculateAverageRecordSizeIncludingZipOption(double size)
        {
            return size;
        }
    }
}
