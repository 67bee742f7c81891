/*
 * Variant of the from-column manager whose count label shows the NumberOfRows of the generator
 * column's table. The label refreshes whenever that property changes, and ReloadData does nothing.
 */
using DataGenerator.ViewModel.Details;
using DataGenerator.ViewModel.Generators.Base;
using SharedComponents.Common.Logging;
using SharedComponents.WpfEntities;
using System.ComponentModel;

namespace DataGenerator.Helpers
{
    public class GeneratedDataManager<ParentVMType> : FromColumnManager<ParentVMType> where ParentVMType : ColumnDetailViewModel
    {

        public GeneratedDataManager(FromColumnGeneratorViewModel<ParentVMType> generator) : base(generator)
        {
        }

        public override void ReloadData(int numberOfDuplicates)
        {
        }

        public override void UpdateCountLabel()
        {
            // A null row count leaves the label unchanged.
            if (Column.Table.NumberOfRows != null)
            {
                Generator.CountLabel = $"of {Column.Table.NumberOfRows}";
            }
        }

        protected override void Table_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "NumberOfRows")
            {
                UpdateCountLabel();
            }
        }
    }
}
