using DataGenerator.Helpers;
using DataGenerator.ViewModel.Details;
using System.Collections.Generic;
using SharedComponents.WpfEntities;

namespace DataGenerator.ViewModel.Columns
{
    public class NotSupportedViewModel : ColumnDetailViewModel
    {
        public NotSupportedViewModel(ColumnWpfEntity column)
            : base(column)
        {
            // This sets a flag on the shared column entity, not only on this view model.
            this.Column.IsNotSupported = true;
        }

        #region Properties

        /// <summary>
        /// There are no generators for this column, so callers get null here rather than an empty
        /// list.
        /// </summary>
        protected override List<GeneratorTemplate> AllGeneratorTemplatesInternal => null;
        public override GeneratorTemplate DefaultGeneratorTemplate => null;
        #endregion


        #region Public/Protected/Internal Methods

        /// <summary>
        /// A no-op. Base initialization never runs for this column.
        /// </summary>
        public override void InitializeGenerator(TableWpfEntity table, DataGeneratorWpfEntity dataGeneratorData)
        {
            //We do not need to call base, because this VM is not initialized with generator and generator config.
        }

        #endregion Public/Protected/Internal Methods
    }
}
