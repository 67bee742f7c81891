/*
 * Base for the helpers behind a from-column generator. It holds no data of its own; it reads and
 * writes the generator's Data, Column and Duplicates. It subscribes to PropertyChanged on the
 * table of the generator's column so subclasses can react to row-count changes. Subclasses decide
 * how data is reloaded and what the count label shows. The base class reports load errors,
 * triggers reloads when the duplicate count changes or the generator is selected, and computes a
 * random skip offset.
 */
using DataGenerator.Entities.Generators;
using DataGenerator.ViewModel.Details;
using DataGenerator.ViewModel.Generators.Base;
using SharedComponents.Common.Enums;
using SharedComponents.WpfEntities;
using SharedComponents.WpfEntities.Base;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace DataGenerator.Helpers
{
    public abstract class FromColumnManager<ParentVMType> : IFromColumnManager, IDisposable
        where ParentVMType : ColumnDetailViewModel
    {

        public abstract void UpdateCountLabel();
        public abstract void ReloadData(int numberOfDuplicates);
        protected abstract void Table_PropertyChanged(object sender, PropertyChangedEventArgs e);

        /// <summary>
        /// ReloadData overrides that check this flag, such as the one in ExistingDataManager,
        /// return without reloading while it is true.
        /// </summary>
        public bool ChangeValueWithoutReload { get; set; } 

        protected FromColumnGeneratorViewModel<ParentVMType> Generator { get; private set; }
        /// <summary>
        /// Values from the last requested load. Subclasses compare them with Data to decide whether
        /// a new load is needed.
        /// </summary>
        protected int PreviousNumberOfDuplicates { get; set; }
        protected SelectorType? PreviousSelector { get; set; }
        protected ColumnWpfEntity PreviousColumn { get; set; }
        protected string ErrorLoadingDuplicates { get; set; }
        /// <summary>
        /// The most recent background load, or null before the first one. It is public so callers
        /// can wait for it.
        /// </summary>
        public Task ReloadingDataTask { get; protected set; }


        public List<SelectorType> SelectorTypeItems
        {
            get
            {
                return new List<SelectorType>() { SelectorType.Random, SelectorType.EveryNthRecord };
            }
        }

        public FromColumnEntity Data
        {
            get
            {
                return Generator.Data;
            }
        }

        protected ColumnWpfEntity Column
        {
            get
            {
                return Generator.Column;
            }
        }

        protected List<string> Duplicates
        {
            get
            {
                return Generator.Duplicates;
            }
            set
            {
                Generator.Duplicates = value;
            }
        }

        public FromColumnManager(FromColumnGeneratorViewModel<ParentVMType> generator)
        {
            Generator = generator;
            // The handler stays attached until Dispose or RemoveSelectedGenerator detaches it.
            Column.Table.PropertyChanged += Table_PropertyChanged;
        }

        public void NumberOfDuplicatesChanged()
        {
            ReloadData(Data.NumberOfDuplicates);
        }

        public void Dispose()
        {
            Column.Table.PropertyChanged -= Table_PropertyChanged;
        }

        public virtual List<string> GetErrorMessages()
        {
            List<string> errors = new List<string>();
            if (!string.IsNullOrEmpty(ErrorLoadingDuplicates))
            {
                errors.Add(ErrorLoadingDuplicates);
            }
            return errors;
        }
        public virtual List<string> GetWarningMessages()
        {
            return new List<string>();
        }

        public virtual void RemoveSelectedGenerator()
        {
            Column.Table.PropertyChanged -= Table_PropertyChanged;
        }

        public virtual void AddedToSelectedGenerators()
        {
            ReloadData(Data.NumberOfDuplicates);
        }

        /// <summary>
        /// Picks a starting offset so that a window of numberOfDuplicates rows fits inside the
        /// existing rows. With 100 rows and 30 needed, Rand.Next(0, 70) returns a value from 0 to
        /// 69. An unknown row count or too few rows gives 0. Generator.Rand must already be set.
        /// </summary>
        protected int GetRandomSkipRowsNumber(int numberOfDuplicates)
        {
            if (!Column.Table.NumberOfExistingRows.HasValue)
            {
                return 0;
            }
            int skipRows = (int)Column.Table.NumberOfExistingRows.Value - numberOfDuplicates;
            if(skipRows < 1)
            {
                return 0;
            }
            return Generator.Rand.Next(0, skipRows);
        }
    }
}
