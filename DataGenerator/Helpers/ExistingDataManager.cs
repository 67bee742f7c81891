/*
 * Feeds a from-column generator with values read from existing rows of a source column in the
 * database. A reload runs on a background task only when the generator is selected and the
 * duplicate count, selector or source column differs from the last request. The load picks a
 * random starting offset and writes the values into the generator's Duplicates. If it fails, it
 * stores a message that GetErrorMessages reports. Warnings and errors cover too few existing rows,
 * an empty result and use on a unique column.
 */
using DataGenerator.Entities.Generators;
using DataGenerator.ViewModel.Details;
using DataGenerator.ViewModel.Generators.Base;
using DataLoaders;
using DataLoaders.Entities.Db;
using DataLoaders.Sql;
using SharedComponents.Common.Enums;
using SharedComponents.Common.Logging;
using SharedComponents.WpfEntities;
using SharedComponents.WpfEntities.Base;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace DataGenerator.Helpers
{
    public class ExistingDataManager<ParentVMType> : FromColumnManager<ParentVMType> where ParentVMType : ColumnDetailViewModel
    {

        public ExistingDataManager(FromColumnGeneratorViewModel<ParentVMType> generator) : base(generator)
        {
        }

        public override void UpdateCountLabel()
        {
            // Shows the source table's existing row count. When that count is unknown, the label
            // keeps its previous text.
            if (Data.Table?.NumberOfExistingRows != null)
            {
                Generator.CountLabel = $"of {Data.Table.NumberOfExistingRows}"; 
            }
        }
        public override void ReloadData(int numberOfDuplicates)
        {
            if (ChangeValueWithoutReload)
            {
                return;
            }

            if (!Generator.IsSelectedGenerator)
            {
                return;
            }
            GetRowsFromDbAsync(numberOfDuplicates);
            // These are recorded after GetRowsFromDbAsync has compared against them, so the next
            // call sees what this one requested. They are updated even when no reload was needed.
            PreviousNumberOfDuplicates = Data.NumberOfDuplicates;
            PreviousSelector = Data.Selector;
            PreviousColumn = Data.Column;
        }


        protected override void Table_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "NumberOfExistingRows")
            {
                UpdateCountLabel();
            }
        }


        protected void GetRowsFromDbAsync(int numberOfDuplicates)
        {
            if(!Generator.IsSelectedGenerator)
            {
                return;
            }

            // Blocks the calling thread until any earlier load finishes, so two loads never write
            // Duplicates at the same time.
            ReloadingDataTask?.Wait();

            if (!IsDataRequiredToReload())
            {
                return;
            }
            // Rand is prepared on the calling thread before the task uses it for the offset and
            // the query.
            Generator.Rand = Generator.ParentVM.CreateNewRandomIfNeeded(Generator.Rand);

            ReloadingDataTask = Task.Run
            (
                () => 
                {
                    ErrorLoadingDuplicates = String.Empty;
                    try
                    {
                        // The random offset reads a window of rows from somewhere in the table. If
                        // that offset returns nothing, the query is repeated from the start.
                        int skipRows = GetRandomSkipRowsNumber(numberOfDuplicates);
                        ColumnEntity c = DataLoader.GetColumn(Data.Column);
                        ExecutionDal dal = new ExecutionDal(Settings.Connection.ConnectionString);
                        Duplicates = dal.GetColumnData(Generator.Rand, c, Data.Selector, numberOfDuplicates, skipRows);
                        if(skipRows > 0 && Duplicates.Count == 0)
                        {
                            Duplicates = dal.GetColumnData(Generator.Rand, c, Data.Selector, numberOfDuplicates, 0);
                        }
                    }
                    catch (Exception ex)
                    {
                        // The exception is logged and turned into a message instead of
                        // propagating, so the task itself does not fault.
                        Telemetry.Exception(ex, TelemetryGroupExt.DataLoaderException);
                        ErrorLoadingDuplicates = string.Format(Resources.Messages.Messages.ErrorLoadingDuplicatesFromDb, Column.FullName);
                    }

                    return;
                }
            );
        }

        private bool IsDataRequiredToReload()
        {
            if(Data.Column == null)
            {
                return false;
            }
            // Example: changing only the selector from Random to EveryNthRecord triggers a reload,
            // while repeating the same values does not.
            return PreviousNumberOfDuplicates != Data.NumberOfDuplicates ||
                    PreviousSelector != Data.Selector ||
                    PreviousColumn != Data.Column;
        }

        public override List<string> GetWarningMessages()
        {
            List<string> warnings = new List<string>();
            int numberOfDuplicates = Data.NumberOfDuplicates;
            // Only as many values as this generator produces are needed. With 50 duplicates
            // requested, 20 generator rows and 10 existing rows, 20 is compared and a warning is
            // added. An unknown existing row count compares as false and gives no warning.
            if(Generator.NumberOfRows.HasValue && numberOfDuplicates > Generator.NumberOfRows)
            {
                numberOfDuplicates = Generator.NumberOfRows.Value;
            }
            if (numberOfDuplicates > Data.Column.Table.NumberOfExistingRows)
            {
                warnings.Add((string.Format(Resources.Messages.Messages.WarningDuplicateExistingGeneratorNotEnoughRecords, Column.Name, Data.NumberOfDuplicates, Data.NumberOfRows))); 
            }
            return warnings;
        }

        public override List<string> GetErrorMessages()
        {
            // Load errors from the base class come first, followed by the unique-flag error and
            // the empty-result error.
            List<string> errors = base.GetErrorMessages();
            ValidateUniqueFlag(errors);
            ValidateAnyRecordsInTable(errors);
            return errors;
        }

        private void ValidateAnyRecordsInTable(List<string> errors)
        {
            // An empty Duplicates list at the time of validation is reported as an error, whatever
            // caused it.
            if (Duplicates.Count > 0)
            {
                return;
            }
            errors.Add(string.Format(Resources.Messages.Messages.ErrorDuplicateExistingNotEnoughRows, Column.FullName, Data.Column.FullName));
        }

        private void ValidateUniqueFlag(List<string> errors)
        {
            // Using this generator on a column marked unique is always reported as an error.
            if (!Generator.ParentVM.IsUnique)
            {
                return;
            }

            errors.Add(string.Format(Resources.Messages.Messages.ErrorDuplicateExistingUniqueFlag, Column.FullName));
        }
    }

}
