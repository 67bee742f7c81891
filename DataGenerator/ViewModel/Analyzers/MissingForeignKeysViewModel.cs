/*
 * Finds columns that look like foreign keys without a declared constraint, proposes matching
 * primary keys and exposes filtered lists and SQL scripts to a bound view.
 * PrepareDataForFirstTimeAsync loads the cached database, builds the analyzer, reads primary key
 * info and gathers suspect columns. AnalyzeAsync validates user hints, clears earlier results,
 * runs the analysis while a timer polls progress, then rebuilds the visible lists. Each
 * Searchable* list is rebuilt from the analyzer's collections whenever its search term changes.
 * Most members dereference Analyzer, so they depend on the first preparation having succeeded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Threading;
using DataGenerator.Common;
using DataGenerator.Common.Helper;
using DataGenerator.Entities;
using DataGenerator.Helpers;
using DataGenerator.Resources.Messages;
using DataGenerator.ViewModel.StartUp;
using Fare;
using DataGenerator.DataAccess;
using DataLoaders;
using SharedComponents.Common.Enums;
using SharedComponents.Common.Logging;
using SharedComponents.Common.Logic;
using SharedComponents.WpfEntities;
using SharedComponents.WpfEntities.Base;

namespace DataGenerator.ViewModel.Analyzers
{
    public class MissingForeignKeysViewModel : BaseViewModel
    {
        #region dataMembers

        /// <summary>
        /// Set from the database cache during first preparation; GetColumnsSuspectedToBeFk
        /// refreshes the row counts of its tables.
        /// </summary>
        private DatabaseWpfEntity _db;
        /// <summary>
        /// Holds the control from the first GetView call so later calls reuse the same view
        /// instance.
        /// </summary>
        private System.Windows.Controls.UserControl _cachedView;
        /// <summary>
        /// A new timer is created for each AnalyzeAsync run and is stopped once results are
        /// displayed.
        /// </summary>
        DispatcherTimer _dataAnalysisTimer;

        /// <summary>
        /// Source of every collection this view model filters; stays null until
        /// PrepareDataForFirstTime finds a cached database, and PrepareDataForFirstTimeAsync uses
        /// that null as its "not yet prepared" test.
        /// </summary>
        MissingForeignKeyAnalyzer _Analyzer;
        public MissingForeignKeyAnalyzer Analyzer
        {
            get { return _Analyzer; }
            set
            {
                _Analyzer = value;
                OnPropertyChanged("Analyzer");
            }
        }

        private string _DifferenceScript;
        public string DifferenceScript
        {
            get { return _DifferenceScript; }
            set
            {
                _DifferenceScript = value;
                OnPropertyChanged("DifferenceScript");
            }
        }

        /// <summary>
        /// Filtered snapshot of Analyzer.NotMatched, rebuilt by SearchNotMatchedChanged.
        /// </summary>
        private List<SuspectedColumn> _SearchableNotMatched;
        public List<SuspectedColumn> SearchableNotMatched
        {
            get { return _SearchableNotMatched; }
            set
            {
                _SearchableNotMatched = value;
                OnPropertyChanged("SearchableNotMatched");
            }
        }

        /// <summary>
        /// Multi-line list of propositions still running, rewritten on each timer tick.
        /// </summary>
        private string _DataAnalysisPropositionsInProgress;
        public string DataAnalysisPropositionsInProgress
        {
            get { return _DataAnalysisPropositionsInProgress; }
            set
            {
                _DataAnalysisPropositionsInProgress = value;
                OnPropertyChanged("DataAnalysisPropositionsInProgress");
            }
        }

        private string _DataAnalysisProgress;
        /// <summary>
        /// Text of the form "processed/total" during analysis; set back to null when AnalyzeAsync
        /// finishes.
        /// </summary>
        public string DataAnalysisProgress
        {
            get { return _DataAnalysisProgress; }
            set
            {
                _DataAnalysisProgress = value;
                OnPropertyChanged("DataAnalysisProgress");
            }
        }
        /// <summary>
        /// Tri-state select-all value: null stands for a mixed selection (see
        /// ManageSelectAllPrimaryKeysState).
        /// </summary>
        private bool? _AllTablesSelected;
        public bool? AllTablesSelected
        {
            get { return _AllTablesSelected; }
            set
            {
                _AllTablesSelected = value;
                OnPropertyChanged("AllTablesSelected");
            }
        }

        private string _SuspectCountSummary;
        public string SuspectCountSummary
        {
            get { return _SuspectCountSummary; }
            set
            {
                _SuspectCountSummary = value;
                OnPropertyChanged("SuspectCountSummary");
            }
        }

        private SuspectsGroup _SelectedSuspectGroup;
        public SuspectsGroup SelectedSuspectGroup
        {
            get { return _SelectedSuspectGroup; }
            set
            {
                _SelectedSuspectGroup = value;
                OnPropertyChanged("SelectedSuspectGroup");
            }
        }

        /// <summary>
        /// Holds copies of the analyzer's groups, so threshold pruning in
        /// SearchGrouppedPropositionsChanged never shrinks Analyzer.GrouppedPropositions itself.
        /// </summary>
        private List<GrouppedProposedForeignKey> _SearchableGrouppedPropositions;
        public List<GrouppedProposedForeignKey> SearchableGrouppedPropositions
        {
            get { return _SearchableGrouppedPropositions; }
            set
            {
                _SearchableGrouppedPropositions = value;
                OnPropertyChanged("SearchableGrouppedPropositions");
            }
        }

        private List<SuspectsGroup> _SearchableSuspectGroups;
        public List<SuspectsGroup> SearchableSuspectGroups
        {
            get { return _SearchableSuspectGroups; }
            set
            {
                _SearchableSuspectGroups = value;
                OnPropertyChanged("SearchableSuspectGroups");
            }
        }

        private PrimaryKeyInfo _SelectedPrimaryKeyInfo;
        public PrimaryKeyInfo SelectedPrimaryKeyInfo
        {
            get { return _SelectedPrimaryKeyInfo; }
            set
            {
                _SelectedPrimaryKeyInfo = value;
                OnPropertyChanged("SelectedPrimaryKeyInfo");
            }
        }

        /// <summary>
        /// The setter regenerates both the difference script and the proposition script before
        /// raising the notification, so bound script views update together with the selection.
        /// </summary>
        private ProposedForeignKey _SelectedProposition;
        public ProposedForeignKey SelectedProposition
        {
            get { return _SelectedProposition; }
            set
            {
                _SelectedProposition = value;
                SelectedPropositionChanged();
                OnPropertyChanged("SelectedProposition");
            }
        }

        private string _Script;
        public string Script
        {
            get { return _Script; }
            set
            {
                _Script = value;
                OnPropertyChanged("Script");
            }
        }

        private List<PrimaryKeyInfo> _SearchablePrimaryKeysInfo;
        public List<PrimaryKeyInfo> SearchablePrimaryKeysInfo
        {
            get { return _SearchablePrimaryKeysInfo; }
            set
            {
                _SearchablePrimaryKeysInfo = value;
                OnPropertyChanged("SearchablePrimaryKeysInfo");
            }
        }

        /// <summary>
        /// The setter recomputes PropositionsCountHeader from the current filtered list.
        /// </summary>
        private GrouppedProposedForeignKey _SelectedGrouppedProposition;
        public GrouppedProposedForeignKey SelectedGrouppedProposition
        {
            get { return _SelectedGrouppedProposition; }
            set
            {
                _SelectedGrouppedProposition = value;
                SelectedGrouppedPropositionChanged();
                OnPropertyChanged("SelectedGrouppedProposition");
            }
        }

        private string _PropositionsCountHeader;
        public string PropositionsCountHeader
        {
            get { return _PropositionsCountHeader; }
            set
            {
                _PropositionsCountHeader = value;
                OnPropertyChanged("PropositionsCountHeader");
            }
        }

        /// <summary>
        /// This and the other Search* setters rerun their filter before raising PropertyChanged, so
        /// the matching Searchable* list follows every edit of the term.
        /// </summary>
        private string _SearchNotMatched;
        public string SearchNotMatched
        {
            get { return _SearchNotMatched; }
            set
            {
                _SearchNotMatched = value;
                SearchNotMatchedChanged();
                OnPropertyChanged("SearchNotMatched");
            }
        }

        private string _SearchGrouppedPropositions;
        public string SearchGrouppedPropositions
        {
            get { return _SearchGrouppedPropositions; }
            set
            {
                _SearchGrouppedPropositions = value;
                SearchGrouppedPropositionsChanged();
                OnPropertyChanged("SearchGrouppedPropositions");
            }
        }

        private string _SearchSuspectGroups;
        public string SearchSuspectGroups
        {
            get { return _SearchSuspectGroups; }
            set
            {
                _SearchSuspectGroups = value;
                SearchSuspectGroupsChanged();
                OnPropertyChanged("SearchSuspectGroups");
            }
        }

        private string _SearchPrimaryKeys;
        public string SearchPrimaryKeys
        {
            get { return _SearchPrimaryKeys; }
            set
            {
                _SearchPrimaryKeys = value;
                SearchPrimaryKeysChanged();
                OnPropertyChanged("SearchPrimaryKeys");
            }
        }

        /// <summary>
        /// Switching this flag regenerates Script so that the index option is added to or removed
        /// from the proposition script.
        /// </summary>
        private bool _ScriptWithIndex;

        public bool ScriptWithIndex
        {
            get { return _ScriptWithIndex; }
            set { _ScriptWithIndex = value;
                ScriptWithIndexChanged();
                OnPropertyChanged("ScriptWithIndex"); }
        }
        #endregion
        public override System.Windows.Controls.UserControl GetView()
        {
            if (_cachedView == null)
                _cachedView = base.GetView();
            return _cachedView;
        }

        /// <summary>
        /// Clears the suspect groups and their search term, resets the analyzer's suspect data,
        /// then also clears all analysis results through ReseteDataAnalyze.
        /// </summary>
        public void ResetDataGetSuspects()
        {
            SearchableSuspectGroups = new List<SuspectsGroup>();
            SearchSuspectGroups = string.Empty;
            Analyzer.ResetDataGetSuspects();
            ReseteDataAnalyze();
        }

        /// <summary>
        /// Setting a search term to empty runs its Changed handler, which reloads the matching
        /// Searchable* list from the analyzer at that moment.
        /// </summary>
        private void ReseteDataAnalyze()
        {
            SearchableNotMatched = new List<SuspectedColumn>();
            SearchNotMatched = string.Empty;
            SearchableGrouppedPropositions = new List<GrouppedProposedForeignKey>();
            SearchGrouppedPropositions = string.Empty;
            DataAnalysisPropositionsInProgress = null;
            DataAnalysisProgress = null;
            Analyzer.ReseteDataAnalyze();
        }


        /// <summary>
        /// The early return makes preparation run once per instance; if no connection string or
        /// cached database was available, Analyzer stays null and the next call tries again.
        /// </summary>
        public async Task PrepareDataForFirstTimeAsync()
        {
            if (Analyzer != null)
            {
                return;
            }

            await RunAsnycWithProgressRing(PrepareDataForFirstTime, TelemetryGroup.MissingFk);
        }

        /// <summary>
        /// The steps run in a fixed order. Validation comes first, so a rejected input leaves
        /// previous results untouched. The timer starts before the analysis so progress text is
        /// shown while it runs. Results are formatted only after the awaited work completes.
        /// </summary>
        public async Task AnalyzeAsync()
        {
            if (!ValidateAnalyzeData())
                return;
            StartNewTimer();
            ReseteDataAnalyze();
            await RunAsnycWithProgressRing(() => Analyzer.Analyze(), TelemetryGroup.MissingFk);
            FormatAndDisplayAnalyzeResults();
            DataAnalysisProgress = null;
            _dataAnalysisTimer.Stop();
        }

        /// <summary>
        /// A null value, as in a mixed selection, is only stored; true or false is pushed to the
        /// IsChecked flag of every primary key.
        /// </summary>
        public void AllTablesSelectedChanged(bool? newValue)
        {
            AllTablesSelected = newValue;

            if (!AllTablesSelected.HasValue)
                return;

            Analyzer.PrimaryKeysInfo.ForEach(x => x.IsChecked = AllTablesSelected.Value);
        }

        public async Task GetColumnsSuspectedToBeFkAsync()
        {
            await RunAsnycWithProgressRing(GetColumnsSuspectedToBeFk, TelemetryGroup.MissingFk);
        }

        /// <summary>
        /// Runs synchronously; the analyzer computes suspects first, because the summary, the
        /// suspect-group filter and the updated table row counts all read its new state.
        /// </summary>
        public void GetColumnsSuspectedToBeFk()
        {
            Analyzer.GetColumnsSuspectedToBeFk();
            SuspectCountSummary = GetSuspectGroupCountSummary();
            SearchSuspectGroupsChanged();
            DataLoader.FillTablesWithNewCountValues(_db.Tables);
            SearchPrimaryKeysChanged();
        }

        /// <summary>
        /// On an empty PrimaryKeysInfo the first All is true, so the method returns true. Otherwise
        /// it returns true when every key is checked, false when none is, and null for any mix.
        /// </summary>
        public bool? ManageSelectAllPrimaryKeysState()
        {
            if (Analyzer.PrimaryKeysInfo.All(x=>x.IsChecked))
                return true;
            else if (Analyzer.PrimaryKeysInfo.All(x=>!x.IsChecked))
                return false;

            return null;
        }

        /// <summary>
        /// After the analyzer updates its correlation threshold, the grouped list is rebuilt
        /// because SearchGrouppedPropositionsChanged applies CorrelationThresholdFilter.
        /// </summary>
        public void FilterCorrelation()
        {
            Analyzer.FilterCorrelation();
            SearchGrouppedPropositionsChanged();
        }

        /// <summary>
        /// The first failing check stops validation and its ShowError result is returned;
        /// duplicated hints are checked before related table names.
        /// </summary>
        private bool ValidateAnalyzeData()
        {
            var duplicatedHints = Analyzer.GetDuplicatedHints();
            if (!string.IsNullOrEmpty(duplicatedHints))
                return ShowError(Messages.ErrorHintInMultipleTables, duplicatedHints);

            var tablesNamesErrorMessage = Analyzer.ValidateUserRelatedTableName();
            if (!string.IsNullOrEmpty(tablesNamesErrorMessage))
                return ShowError(tablesNamesErrorMessage);

            return true;
        }

        #region private methods

        /// <summary>
        /// DispatcherTimer ticks on the dispatcher thread, so the progress properties set in Tick
        /// are updated there every 400 ms.
        /// </summary>
        private void StartNewTimer()
        {
            _dataAnalysisTimer = new DispatcherTimer();
            _dataAnalysisTimer.Interval = new TimeSpan(00, 00, 0, 0, 400);
            _dataAnalysisTimer.Tick += DataAnalysisTimer_Tick;
            _dataAnalysisTimer.Start();
        }

        /// <summary>
        /// Propositions that are neither processed nor started count toward the total only.
        /// Example: with 10 proposed, 4 processed and 3 started, progress reads "4/10" and three
        /// entries are candidates for the in-progress text.
        /// </summary>
        private void DataAnalysisTimer_Tick(object sender, EventArgs e)
        {
            if (Analyzer.IsDataAnalyzing == false)
                return;

            var processedProps = 0;
            var processingProps = new List<ProposedForeignKey>();

            foreach (var prop in Analyzer.Proposed)
            {
                if (prop.IsDataProcessed)
                {
                    processedProps++;
                }
                else if (prop.StartProcessingDate != null)
                {
                    // Elapsed time is recomputed on every tick from the stored start time.
                    prop.ProcessingTime = DateTime.Now - prop.StartProcessingDate;
                    processingProps.Add(prop);
                }
            }

            var text = BuildProcessingPropositionsInfo(processingProps);

            DataAnalysisProgress = $"{processedProps}/{Analyzer.Proposed.Count}";
            DataAnalysisPropositionsInProgress = text.ToString();
        }

        /// <summary>
        /// Lists the 9 longest-running propositions, longest first. With 12 running, 9 lines are
        /// written plus "And 3 more ...".
        /// </summary>
        private StringBuilder BuildProcessingPropositionsInfo(List<ProposedForeignKey> processingProps)
        {
            var take = 9;

            var topProps = processingProps.OrderByDescending(x=>x.ProcessingTime).Take(take).ToList();
            var displayText = new StringBuilder();

            foreach (var prop in topProps)
            {
                // ProcessingTime has a value here because Tick set it for every entry it passed
                // in.
                var diff = prop.ProcessingTime.Value;
                // Only the Minutes and Seconds components are shown, so a run of 1 h 5 min prints
                // as "(05:00)".
                displayText.AppendLine($"({diff.Minutes:00}:{diff.Seconds:00}) FK-{prop.FkColumn.Column.FullName} - PK-{prop.PkColumn.Column.FullName}");
            }

            if (processingProps.Count > take)
            {
                displayText.AppendLine($"And {processingProps.Count - take} more ...");
            }

            return displayText;
        }

        private void SelectedGrouppedPropositionChanged()
        {
            GetFormattedPropositionCountHeader();
        }

        /// <summary>
        /// Format is "groups (total propositions)"; for groups holding 2, 5 and 1 propositions the
        /// header reads "3 (8)".
        /// </summary>
        private void GetFormattedPropositionCountHeader()
        {
            PropositionsCountHeader = $"{SearchableGrouppedPropositions.Count} ({SearchableGrouppedPropositions.Select(x => x.Propositions.Count).Sum()})";
        }

        /// <summary>
        /// Matching is a case-insensitive substring test on the column's full name; an empty term
        /// restores the whole list.
        /// </summary>
        private void SearchNotMatchedChanged()
        {
            if (string.IsNullOrEmpty(SearchNotMatched))
            {
                SearchableNotMatched = Analyzer.NotMatched.ToList();
                return;
            }

            var searchTerm = SearchNotMatched.ToLower();
            SearchableNotMatched = Analyzer.NotMatched.Where(x=>x.Column.FullName.ToLower().Contains(searchTerm)).ToList();
        }

        /// <summary>
        /// Works on a copy so that RemoveAll does not alter the analyzer's data. It filters groups
        /// by FK column name, then drops propositions below the threshold and removes groups left
        /// empty. With a threshold of 0.8, a group holding 0.9 and 0.5 keeps one proposition, and a
        /// group holding only 0.3 disappears.
        /// </summary>
        private void SearchGrouppedPropositionsChanged()
        {
            List<GrouppedProposedForeignKey> filteredGrouppedPropositions = GetCopyOfGrouppedPropositions();

            if (!string.IsNullOrEmpty(SearchGrouppedPropositions))
            {
                var searchTerm = SearchGrouppedPropositions.ToLower();
                filteredGrouppedPropositions = filteredGrouppedPropositions.Where(x => x.FkColumn.FullName.ToLower().Contains(searchTerm)).ToList();
            }

            if (Analyzer.CorrelationThresholdFilter != null)
            {
                foreach (var groupProp in filteredGrouppedPropositions)
                    groupProp.Propositions.RemoveAll(x => x.Correlation < Analyzer.CorrelationThresholdFilter);

                filteredGrouppedPropositions.RemoveAll(x => x.Propositions.Count == 0);
            }

            SearchableGrouppedPropositions = filteredGrouppedPropositions;
            GetFormattedPropositionCountHeader();
        }

        /// <summary>
        /// Groups and their lists are new objects, but FkColumn, FkStats and each
        /// ProposedForeignKey are the same instances as in the analyzer.
        /// </summary>
        private List<GrouppedProposedForeignKey> GetCopyOfGrouppedPropositions()
        {
            var result = new List<GrouppedProposedForeignKey>(Analyzer.GrouppedPropositions.Count);

            foreach (var prop in Analyzer.GrouppedPropositions)
            {
                var newProp = new GrouppedProposedForeignKey();
                newProp.FkColumn = prop.FkColumn;
                newProp.FkStats = prop.FkStats;
                newProp.Propositions = new List<ProposedForeignKey>();

                foreach (var item in prop.Propositions)
                {
                    newProp.Propositions.Add(item);
                }

                result.Add(newProp);
            }

            return result;
        }

        /// <summary>
        /// Matches the search term against each group's MatchedNames, ignoring case.
        /// </summary>
        private void SearchSuspectGroupsChanged()
        {
            if (string.IsNullOrEmpty(SearchSuspectGroups))
            {
                SearchableSuspectGroups = Analyzer.SuspectsGroups.ToList();
                return;
            }

            var searchTerm = SearchSuspectGroups.ToLower();
            SearchableSuspectGroups = Analyzer.SuspectsGroups.Where(x=>x.MatchedNames.ToLower().Contains(searchTerm)).ToList();
        }

        /// <summary>
        /// Filters primary keys by a case-insensitive substring of the column's full name.
        /// </summary>
        private void SearchPrimaryKeysChanged()
        {
            if (string.IsNullOrEmpty(SearchPrimaryKeys))
            {
                SearchablePrimaryKeysInfo = Analyzer.PrimaryKeysInfo.ToList();
                return;
            }

            var searchTerm = SearchPrimaryKeys.ToLower();
            SearchablePrimaryKeysInfo = Analyzer.PrimaryKeysInfo.Where(x=>x.Column.FullName.ToLower().Contains(searchTerm)).ToList();
        }

        private void SelectedPropositionChanged()
        {
            GenerateDifferenceScript();
            GeneratePropositionScript();
        }

        /// <summary>
        /// Builds the script from the selected proposition's PK and FK columns; clearing the
        /// selection clears the script.
        /// </summary>
        private void GenerateDifferenceScript()
        {
            if (SelectedProposition == null)
            {
                DifferenceScript = string.Empty;
                return;
            }

            var commandGenerator = new DataLoaders.Sql.SqlCommandsGenerator();
            DifferenceScript = commandGenerator.GetCorrelationDifferencesScript(SelectedProposition.PkColumn.Column, SelectedProposition.FkColumn.Column);
        }

        private void ScriptWithIndexChanged()
        {
            GeneratePropositionScript();
        }

        /// <summary>
        /// The analyzer builds the script from the current selection and the ScriptWithIndex flag.
        /// </summary>
        private void GeneratePropositionScript()
        {
            Script = Analyzer.GeneratePropositionScript(SelectedProposition, ScriptWithIndex);
        }

        /// <summary>
        /// Reapplies the current search terms and threshold to the fresh analysis results.
        /// </summary>
        private void FormatAndDisplayAnalyzeResults()
        {
            SearchNotMatchedChanged();
            SearchGrouppedPropositionsChanged();
        }

        /// <summary>
        /// Format is "groups (suspects)".
        /// </summary>
        private string GetSuspectGroupCountSummary()
        {
            return $"{Analyzer.SuspectsGroups.Count} ({Analyzer.Suspects.Count})";
        }


        /// <summary>
        /// Primary key info is loaded before AllTablesSelected and the primary key filter because
        /// both read PrimaryKeysInfo. Setting AllTablesSelected here only stores the flag and
        /// leaves each key's IsChecked unchanged.
        /// </summary>
        private void PrepareDataForFirstTime()
        {
            if (string.IsNullOrEmpty(Settings.Connection.ConnectionString))
                return;

            _db = DataLoader.GetCachedDatabase(Settings.Connection.ConnectionString);
            if (_db == null)
                return;

            Analyzer = new MissingForeignKeyAnalyzer(_db, Settings.Connection.ConnectionString, Settings.Timeout);
            Analyzer.GetPrimaryKeyInfo();
            AllTablesSelected = true;

            SearchPrimaryKeysChanged();
            GetColumnsSuspectedToBeFk();
        }
        #endregion
    }

}
