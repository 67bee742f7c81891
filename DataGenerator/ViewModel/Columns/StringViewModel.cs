/*
 * Provides the column-detail view model for string columns. It lists the five string generator
 * templates (from column, dictionary, fixed value, regular expression and random) and picks the
 * random generator as the default.
 */
using DataGenerator.Helpers;
using DataGenerator.ViewModel.Generators.Base;
using DataGenerator.ViewModel.Generators.StringGen;
using SharedComponents.WpfEntities;
using System.Collections.Generic;

namespace DataGenerator.ViewModel.Columns
{
    public class StringViewModel : Details.ColumnDetailViewModel
    {
        /// <summary>
        /// Each read creates new generator view models owned by this instance and collects their
        /// TemplateDetails.
        /// </summary>
        protected override List<GeneratorTemplate> AllGeneratorTemplatesInternal => new List<GeneratorTemplate>
        {
            new StringFromColumnGeneratorViewModel(this).TemplateDetails,
            new StringDictionaryGeneratorViewModel(this).TemplateDetails,
            new StringFixedValueGeneratorViewModel(this).TemplateDetails,
            new StringRegExpGeneratorViewModel(this).TemplateDetails,
            new StringRandomGeneratorViewModel(this).TemplateDetails
        };

        /// <summary>
        /// Default is the template of the random string generator.
        /// </summary>
        public override GeneratorTemplate DefaultGeneratorTemplate => GetDefaultGeneratorTemplate<StringRandomGeneratorViewModel>();

        // methods

        public StringViewModel(ColumnWpfEntity column) : base(column)
        {
        }
    }
}
