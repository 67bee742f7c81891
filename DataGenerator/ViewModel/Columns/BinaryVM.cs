/*
 * Column view model for binary columns. It offers five binary generator templates, with random as
 * the default, and keeps one persisted flag, ReuseAndGenerateOnUpdate, that changes how record
 * sizes are estimated. Every assignment to the flag, whether from the constructor,
 * SetConfiguration or a binding, notifies each selected random binary generator and then raises
 * PropertyChanged. The flag round-trips through BinaryConfigurationEntity via
 * GetConfigurationEntity and SetConfiguration.
 * CalculateAverageBinaryRecordSizeIncludingReusedFiles reads the flag to choose between a
 * reuse-file estimate and the generator's own insert estimate.
 */
using DataGenerator.Common.Helper;
using DataGenerator.Entities.Configuration;
using DataGenerator.Entities.Configuration.Columns;
using DataGenerator.Helpers;
using DataGenerator.ViewModel.Details;
using DataGenerator.ViewModel.Generators.BinaryGen;
using SharedComponents.WpfEntities;
using System.Collections.Generic;

namespace DataGenerator.ViewModel.Columns
{
    public class BinaryViewModel : ColumnDetailViewModel
    {
        public const double DEFAULT_BINARY_ZIP_COMPRESSION_RATIO = 0.94;

        /// <summary>
        /// Backing field, written only through the ReuseAndGenerateOnUpdate setter, so the
        /// generator notification always fires.
        /// </summary>
        private bool _ReuseAndGenerateOnUpdate;

        #region Constructors

        public BinaryViewModel(ColumnWpfEntity column) : base(column)
        {
            // Binary columns get no uniqueness option.
            IsUniqueVisible = false;
            // This goes through the property setter, so reuse mode is on for a new column and the
            // selected random generators are notified right away.
            this.ReuseAndGenerateOnUpdate = true;
        }

        #endregion Constructors

        #region Properties

        protected override List<GeneratorTemplate> AllGeneratorTemplatesInternal
        {
            get
            {
                // A new list is built on every get; each generator view model is created only to
                // read its TemplateDetails, in the order listed.
                List<GeneratorTemplate> templates = new List<GeneratorTemplate>
                {
                    new BinaryFromColumnGeneratorViewModel(this).TemplateDetails,
                    new BinaryDictionaryGeneratorViewModel(this).TemplateDetails,
                    new BinaryFixedValueGeneratorViewModel(this).TemplateDetails,
                    new BinaryFixedPathGeneratorViewModel(this).TemplateDetails,
                    new BinaryRandomGeneratorViewModel(this).TemplateDetails
                };

                return templates;
            }
        }

        public override GeneratorTemplate DefaultGeneratorTemplate => GetDefaultGeneratorTemplate<BinaryRandomGeneratorViewModel>();

        public bool ReuseAndGenerateOnUpdate
        {
            get { return _ReuseAndGenerateOnUpdate; }
            // There is no equality check, so assigning the same value still notifies the
            // generators and raises PropertyChanged; the generators are notified first.
            set
            {
                _ReuseAndGenerateOnUpdate = value;
                OnReuseAndGenerateOnUpdateChange();
                OnPropertyChanged("ReuseAndGenerateOnUpdate");
            }
        }

        #endregion Properties

        #region Public/Protected/Internal Methods

        /// <summary>
        /// Persists only the reuse flag, which SetConfiguration reads back.
        /// </summary>
        public override ColumnConfigurationEntity GetConfigurationEntity() => new BinaryConfigurationEntity()
        {
            ReuseAndGenerateOnUpdate = this.ReuseAndGenerateOnUpdate
        };

        public override void SetConfiguration(DetailConfigurationEntity configuration)
        {
            // Base state is applied first; a configuration of another type returns early and
            // leaves the current flag unchanged.
            base.SetConfiguration(configuration);

            var config = configuration as BinaryConfigurationEntity;
            if (config == null)
            {
                return;
            }

            this.ReuseAndGenerateOnUpdate = config.ReuseAndGenerateOnUpdate;
        }

        /// <summary>
        /// Returns per-record insert, update and other sizes. With reuse on, the insert carries
        /// only the placeholder text, the file bytes plus 7% are spread over the generator's rows
        /// as OtherSize, and the update is the primary-key WHERE clause plus 5. Example:
        /// averageFileSize 10000 and 100 rows give OtherSize (10000*1.07)/100 = 107.
        /// </summary>
        public AverageRecordSizeWpfEntity CalculateAverageBinaryRecordSizeIncludingReusedFiles(long averageFileSize, Generators.Base.BaseColumnGeneratorViewModel gen)
        {
            if (this.ReuseAndGenerateOnUpdate)
            {
                //it reuses and generates - that means the update size is different from insert size
                int generatorNumberOfRows = gen.NumberOfRows.GetValueOrDefault();
                AverageRecordSizeWpfEntity result = new AverageRecordSizeWpfEntity()
                {
                    InsertSize = GlobalReuseFileStorage.ReturnPlaceHolder(this.Column).Length,
                    OtherSize = (long)((averageFileSize * 1.07) / generatorNumberOfRows), //1.07 it includes the 7% that is needed during import - export to folder - import ... deffered so it changes memory
                    UpdateSize = new ScriptSizeEstimator().CalculateSizeOfUpdateWhereClauseForPk(this.Column.Table),
                };
                //This is to count the scenario, when the record is not found and gets skiped
                result.UpdateSize += 5; // OR ()
                return result;
            }
            else
            {
                // Without reuse the generator supplies the estimate; it must implement
                // INullAndDefaultGeneratorViewModel, otherwise the cast throws
                // InvalidCastException.
                return ((Generators.Base.INullAndDefaultGeneratorViewModel)gen).CalculateAverageInsertSizeIncludingNullsAndDefaults(averageFileSize);
            }
        }

        #endregion Public/Protected/Internal Methods

        #region Private Methods

        private void OnReuseAndGenerateOnUpdateChange()
        {
            CallOnReuseAndGenerateOnUpdateChange(SelectedGeneratorsVMs);
        }

        private void CallOnReuseAndGenerateOnUpdateChange(System.Collections.ObjectModel.ObservableCollection<Generators.Base.BaseColumnGeneratorViewModel> generators)
        {
            foreach (var generator in generators)
            {
                // Only random binary generators react to the flag; the other selected generators
                // are skipped.
                var gen = generator as BinaryRandomGeneratorViewModel;
                if (gen != null)
                {
                    gen.OnReuseAndGenerateOnUpdateChange();
                }
            }
        }
        #endregion
    }
}
