/*
 * Column view model for GUID columns: it offers dictionary, fixed value and random generators,
 * with random as the default, and adds the from-column generator only when the column is not a
 * primary key.
 */
using DataGenerator.Helpers;
using DataGenerator.ViewModel.Details;
using DataGenerator.ViewModel.Generators.GuidGen;
using SharedComponents.WpfEntities;
using System.Collections.Generic;

namespace DataGenerator.ViewModel.Columns
{
    public class GuidViewModel : ColumnDetailViewModel
    {
        public GuidViewModel(ColumnWpfEntity column)
            : base(column)
        {

        }

        #region Properties

        protected override List<GeneratorTemplate> AllGeneratorTemplatesInternal => GetAllowedGeneratorTemplates();
        public override GeneratorTemplate DefaultGeneratorTemplate => GetDefaultGeneratorTemplate<GuidRandomGeneratorViewModel>();
        #endregion

        private List<GeneratorTemplate> GetAllowedGeneratorTemplates()
        {
            // Capacity 4 matches the largest possible list; a primary-key column gets only three
            // templates because the from-column one is left out.
            List<GeneratorTemplate> templates = new List<GeneratorTemplate>(4);

            if (!Column.IsPrimaryKey)
            {
                templates.Add(new GuidFromColumnGeneratorViewModel(this).TemplateDetails);
            }

            templates.Add(new GuidDictionaryGeneratorViewModel(this).TemplateDetails);
            templates.Add(new GuidFixedValueGeneratorViewModel(this).TemplateDetails);
            templates.Add(new GuidRandomGeneratorViewModel(this).TemplateDetails);

            return templates;
        }
    }
}
