/*
 * Column view model for identity columns. Uniqueness is forced on and locked, and the templates
 * are dictionary and seed-and-step, with seed-and-step as the default. Both setting Reseed and
 * calling RefreshIdentityValuesInGenerators make each selected seed-and-step generator recompute
 * its current seed and step; other generator types are skipped.
 */
using DataGenerator.Helpers;
using DataGenerator.ViewModel.Details;
using DataGenerator.ViewModel.Generators.Base;
using DataGenerator.ViewModel.Generators.IdentityGen;
using SharedComponents.WpfEntities;
using System.Collections.Generic;

namespace DataGenerator.ViewModel.Columns
{
    public class IdentityViewModel : ColumnDetailViewModel
    {
        #region Fields

        /// <summary>
        /// Optional reseed value; null is allowed and still triggers the generator refresh.
        /// </summary>
        private int? _Reseed;

        #endregion Fields

        #region Constructors

        public IdentityViewModel(ColumnWpfEntity column)
            : base(column)
        {
            // Uniqueness is fixed on and cannot be toggled for identity columns.
            this.IsUnique = true;
            this.IsEnabledUnique = false;
        }

        #endregion Constructors

        #region Properties

        protected override List<GeneratorTemplate> AllGeneratorTemplatesInternal =>
            new List<GeneratorTemplate>()
            {
                new IdentityDictionaryGeneratorViewModel(this).TemplateDetails,
                new IdentitySeedAndStepGeneratorViewModel(this).TemplateDetails
            };

        public override GeneratorTemplate DefaultGeneratorTemplate =>
            GetDefaultGeneratorTemplate<IdentitySeedAndStepGeneratorViewModel>();

        public int? Reseed
        {
            get { return _Reseed; }
            set
            {
                _Reseed = value;
                OnReseedChanged();
                OnPropertyChanged("Reseed");
            }
        }

        #endregion Properties

        #region Public/Protected/Internal Methods

        /// <summary>
        /// Lets callers recompute seed and step in the selected generators without changing Reseed.
        /// </summary>
        public void RefreshIdentityValuesInGenerators()
        {
            foreach (var generator in this.SelectedGeneratorsVMs)
            {
                RefreshIdentityValuesInGenerator(generator);
            }
        }

        #endregion Public/Protected/Internal Methods

        #region Private Methods

        private void RefreshIdentityValuesInGenerator(BaseColumnGeneratorViewModel gen)
        {
            // Only seed-and-step generators hold values that depend on seed and step.
            var identityGen = gen as IdentitySeedAndStepGeneratorViewModel;
            if (identityGen != null)
            {
                identityGen.CurrentSeedAndStep();
            }
            //orther generators does not need refresh, because they do not have any reuslt caches
        }

        /// <summary>
        /// Runs on every assignment, including the same value, because the setter does no
        /// comparison.
        /// </summary>
        private void OnReseedChanged()
        {
            InvokeCurrentSeedAndStep(this.SelectedGeneratorsVMs);
        }

        private void InvokeCurrentSeedAndStep(IEnumerable<BaseColumnGeneratorViewModel> generators)
        {
            foreach (var generator in generators)
            {
                var gen = generator as IdentitySeedAndStepGeneratorViewModel;
                if (gen != null)
                {
                    gen.CurrentSeedAndStep();
                }
            }
        }

        #endregion Private Methods
    }
}
