/*
 * Column view model for boolean columns: it hides the uniqueness option and offers four boolean
 * generator templates (from-column, dictionary, fixed value and random), with the random generator
 * as the default.
 */
using DataGenerator.Helpers;
using DataGenerator.ViewModel.Details;
using DataGenerator.ViewModel.Generators.BoolGen;
using SharedComponents.WpfEntities;
using System.Collections.Generic;

namespace DataGenerator.ViewModel.Columns
{
    public class BoolViewModel : ColumnDetailViewModel
    {
        public BoolViewModel(ColumnWpfEntity column)
            : base(column)
        {
            IsUniqueVisible = false;
        }

        protected override List<GeneratorTemplate> AllGeneratorTemplatesInternal
        {
            get
            {
                // Each get builds a fresh list from newly created generator view models, so
                // callers never share one instance.
                List<GeneratorTemplate> templates = new List<GeneratorTemplate>
                {
                    new BoolFromColumnGeneratorViewModel(this).TemplateDetails,
                    new BoolDictionaryGeneratorViewModel(this).TemplateDetails,
                    new BoolFixedValueGeneratorViewModel(this).TemplateDetails,
                    new BoolRandomGeneratorViewModel(this).TemplateDetails
                };

                return templates;
            }
        }

        public override GeneratorTemplate DefaultGeneratorTemplate => GetDefaultGeneratorTemplate<BoolRandomGeneratorViewModel>();
    }
}
