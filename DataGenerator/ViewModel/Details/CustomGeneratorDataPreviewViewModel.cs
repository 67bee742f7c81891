/*
 * Supplies the data-preview grid for a custom generator. The preview table is taken from the
 * parent detail view model, and the grid columns are copied from the custom generator's outputs.
 * Previews run through a CustomGeneratorPreviewProcess, which is built from InsertVM and this view
 * model.
 */
using DataGenerator.Processes;
using DataLoaders.Entities.Db;
using SharedComponents.WpfEntities;
using System.Collections.Generic;

namespace DataGenerator.ViewModel.Details
{
    public class CustomGeneratorDataPreviewViewModel : BaseDataPreviewViewModel
    {

        public CustomGeneratorDetailViewModel ParentVM { get; set; }

        public CustomGeneratorDataPreviewViewModel(CustomGeneratorDetailViewModel parentVM)
        {
            Table = parentVM.CgInfo.Table;
            ParentVM = parentVM;
        }

        protected override void GetColumnsForGrid()
        {
            var columns = ParentVM.CgInfo.CustomGenerator?.Outputs;
            this.Columns = MapColumn(columns);
        }

        protected override PreviewProcess GetPreviewProcess()
        {
            return new CustomGeneratorPreviewProcess(InsertVM, this);
        }

        private List<ColumnEntity> MapColumn(List<ColumnWpfEntity> columns)
        {
            // If the custom generator or its outputs are missing, this returns an empty column
            // list instead of null, so the grid simply shows no columns.
            if (columns == null)
            {
                return new List<ColumnEntity>();
            }
            var res = new List<ColumnEntity>();
            foreach (var c in columns)
            {
                res.Add(new ColumnEntity()
                {
                    Name = c.Name,
                    Type = c.Type
                });
            }
            return res;
        }
    }
}
