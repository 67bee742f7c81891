/*
 * Lets a foreign-key column copy values from one of the two key columns of its relation. The table
 * choice is limited to the relation's two ends, and the column list is always the single key
 * column on the chosen end. Each reload of the column list subscribes to PropertyChanged of the
 * chosen table and drops the previous subscription. A change in that table's existing row count
 * then refreshes the count label, and removing the generator drops the subscription.
 */
using DataGenerator.ViewModel.Columns;
using DataGenerator.ViewModel.Generators.Base;
using SharedComponents.Common.Enums;
using SharedComponents.WpfEntities;
using System.Collections.Generic;
using System.ComponentModel;

namespace DataGenerator.ViewModel.Generators.ForeignKeyGen
{
    public class ForeignKeyFromColumnGeneratorViewModel : FromColumnGeneratorViewModel<ForeignKeyViewModel>
    {
        #region Members
        /// <summary>
        /// The table whose PropertyChanged is currently handled. It is kept so the handler can be
        /// detached before another table is attached.
        /// </summary>
        private TableWpfEntity _previouslySelectedTable = null;
        #endregion

        #region Properties

        public override List<ColumnDataType> ValidMatchingTypes => new List<ColumnDataType>();

        #endregion

        #region Methods

        public ForeignKeyFromColumnGeneratorViewModel(ForeignKeyViewModel columnDetailContentVM)
            : base(columnDetailContentVM)
        { }

        protected override void SetQuantityRestrictions()
        {
            // Default and upper bound for NumberOfDuplicates. ConfigureForFk copies the default
            // into the data.
            DefaultNumberOfDuplicates = 1000;
            // over that it doesn't make sense to use such generator
            MaxNumberOfDuplicates = 10000;
        }
        
        public override void RemoveSelectedGenerator()
        {
            base.RemoveSelectedGenerator();
            // Passing false detaches from the current table without attaching again.
            ManageFkTablePropertyChange(false);
        }

        protected void FkTable_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(TableWpfEntity.NumberOfExistingRows))
            {
                DataManager.UpdateCountLabel();
            }
        }

        protected override void SetDefaultConfiguration()
        {
            ConfigureThenReload(ConfigureForFk);
        }

        protected override void ReloadTableColumns()
        {
            ManageFkTablePropertyChange(true);
            DataManager.UpdateCountLabel();
            
            // EndOneTable is compared first, so when both ends name the same table the EndOne
            // column is shown.
            if (Data.Table == ParentVM.Fk.EndOneTable)
            {
                TableColumns = new List<ColumnWpfEntity>() { ParentVM.Fk.EndOneColumn };
            }
            else
            {
                TableColumns = new List<ColumnWpfEntity>() { ParentVM.Fk.EndTwoColumn };
            }
        }

        /// <summary>
        /// Detach always runs before attach, so through this method the handler stays attached to
        /// at most one table at a time.
        /// </summary>
        private void ManageFkTablePropertyChange(bool attachNewTable)
        {
            if (_previouslySelectedTable != null)
            {
                _previouslySelectedTable.PropertyChanged -= FkTable_PropertyChanged;
            }

            _previouslySelectedTable = Data.Table;

            if (attachNewTable)
            {
                Data.Table.PropertyChanged += FkTable_PropertyChanged;
            }
        }

        protected override List<TableWpfEntity> LoadTableItems()
        {
            return new List<TableWpfEntity>() { ParentVM.Fk.EndOneTable, ParentVM.Fk.EndTwoTable };
        }

        private void ConfigureForFk()
        {
            // Runs inside ConfigureThenReload. The source becomes the database and the first end's
            // table and column are picked. ChangeValueWithoutReload is set before the table and
            // column are assigned.
            Data.Source = DataSource.DATABASE;
            DataManager.ChangeValueWithoutReload = true;
            Data.NumberOfDuplicates = DefaultNumberOfDuplicates;
            Data.Table = ParentVM.Fk.EndOneTable;
            Data.Column = ParentVM.Fk.EndOneColumn;
        }

        #endregion
    }
}
