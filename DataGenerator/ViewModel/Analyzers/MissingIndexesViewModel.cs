/*
 * Lists missing-index suggestions for the current database. AnalyzeAsync runs Analyze through the
 * base class's progress-ring helper. Analyze gets the database id, loads the suggestions, and
 * rounds their impact and cost figures. It then builds a create-index script for each suggestion
 * and publishes the list sorted by impact, highest first.
 */
using DataGenerator.ViewModel.StartUp;
using DataLoaders;
using DataLoaders.Entities.Db;
using DataLoaders.Sql;
using SharedComponents.Common.Enums;
using SharedComponents.Common.Logging;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DataGenerator.Helpers;

namespace DataGenerator.ViewModel.Analyzers {
   public class MissingIndexesViewModel : BaseViewModel {

      #region Fields
      /// <summary>
      /// The field initializer fixes the connection string current when the view model is created,
      /// while Analyze reads Settings again for the database id.
      /// </summary>
      private readonly DbInformationDal _informationDal = new DbInformationDal(Settings.Connection.ConnectionString);
      private List<MissingIndexEntity> _MissingIndexes;
      private MissingIndexEntity _SelectedMissingIndex;
      #endregion

      #region Properties
      public List<MissingIndexEntity> MissingIndexes {
         get { return _MissingIndexes; }
         set {
            _MissingIndexes = value;
            OnPropertyChanged(nameof(MissingIndexes));
         }
      }

      public MissingIndexEntity SelectedMissingIndex {
         get { return _SelectedMissingIndex; }
         set {
            _SelectedMissingIndex = value;
            OnPropertyChanged(nameof(SelectedMissingIndex));
         }
      }
      #endregion

      #region Methods
      #region Public methods
      /// <summary>
      /// Awaits the shared progress-ring wrapper, which runs Analyze and is tagged with the
      /// analysis telemetry group.
      /// </summary>
      public async Task AnalyzeAsync() {
         await RunAsnycWithProgressRing(Analyze, TelemetryGroup.Analysis);
      }
      #endregion

      #region Private methods
      private void Analyze() {
         Telemetry.Feature("MissIndex", TelemetryGroup.ProArea);

         int databaseId = DataLoader.GetDatabaseId(Settings.Connection.ConnectionString);

         List<MissingIndexEntity> missingIndexes = _informationDal.GetMissingIndexes(databaseId);
         foreach(MissingIndexEntity missingIndex in missingIndexes) {
            // Math.Round to two decimals uses round-half-to-even by default. The sort below works
            // on these rounded values, so impacts that tie once rounded keep the loader's order,
            // because OrderByDescending is stable.
            missingIndex.EstimatedImpact = System.Math.Round(missingIndex.EstimatedImpact, 2);
            missingIndex.AvgTotalUserCost = System.Math.Round(missingIndex.AvgTotalUserCost, 2);
            missingIndex.Script = GenerateMissingIndexScript(missingIndex);
         }

         MissingIndexes = missingIndexes.OrderByDescending(x => x.EstimatedImpact).ToList();
      }

      /// <summary>
      /// The key columns are equality columns followed by inequality columns; the included columns
      /// and the statement are passed through unchanged.
      /// </summary>
      private string GenerateMissingIndexScript(MissingIndexEntity missingIndex) {
         string indexColumns = GetIndexColumns(missingIndex);
         return new SqlCommandsGenerator().GenerateIndexScript(indexColumns, missingIndex.IncludedColumns, missingIndex.Statement);
      }

      /// <summary>
      /// Joins the two column lists with ", ", putting equality columns first. For example,
      /// equality "[A], [B]" and inequality "[C]" give "[A], [B], [C]". Only inequality "[C]" gives
      /// "[C]", and both empty give an empty string.
      /// </summary>
      private string GetIndexColumns(MissingIndexEntity missingIndex) {
         string indexColumns = string.Empty;
         if (!string.IsNullOrEmpty(missingIndex.EqualityColumns)) {
            indexColumns = missingIndex.EqualityColumns;
         }

         if (!string.IsNullOrEmpty(missingIndex.InequalityColumns)) {
            if (string.IsNullOrEmpty(indexColumns)) {
               indexColumns = missingIndex.InequalityColumns;
            } else {
               indexColumns = indexColumns + ", " + missingIndex.InequalityColumns;
            }
         }

         return indexColumns;
      }
      #endregion
      #endregion
   }
}
