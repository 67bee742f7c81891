/*
 * Finds integer and uniqueidentifier columns that look like foreign keys but have no declared
 * constraint, and proposes the primary key column each one probably references. GetPrimaryKeyInfo
 * builds PrimaryKeysInfo from tables with a single primary key and their declared references, and
 * the caller marks entries IsChecked. GetColumnsSuspectedToBeFk then normalizes every name and
 * collects Suspects by name rules, and Analyze matches those suspects against the checked keys
 * with several name heuristics. When UseDataAnalysis is on, Analyze also queries column statistics
 * in parallel, then scores, groups and deduplicates the propositions. The name caches built during
 * suspect collection are read by Analyze, and the two statistics caches are shared across worker
 * threads under _analyzerLock.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using DataGenerator.Common.Enums;
using DataGenerator.Entities;
using DataLoaders.Sql;
using PluralizeService.Core;
using SharedComponents.Common.Dal;
using SharedComponents.Common.Enums;
using SharedComponents.Common.Extensions;
using SharedComponents.Common.Logging;
using SharedComponents.DataContainers.Common;
using SharedComponents.WpfEntities;
using SharedComponents.WpfEntities.Base;
using ColumnDataType = SharedComponents.Common.Enums.ColumnDataType;

namespace SharedComponents.Common.Logic
{
    /// <summary>
    /// Properties with backing fields raise OnPropertyChanged so a bound view sees new settings and
    /// results; plain auto-properties do not.
    /// </summary>
    public class MissingForeignKeyAnalyzer : BaseNotifyObject
    {
        /// <summary>
        /// Held around PluralizationProvider calls and the writes to _pluralNames and
        /// _singularPluralDict in GetPluralNameFromSingular.
        /// </summary>
        private readonly object _pluralizeLock = new object();
        /// <summary>
        /// Guards _columnStatsCache and _correlationCache, which worker threads of the parallel
        /// loop in FillDataStats read and write.
        /// </summary>
        private readonly object _analyzerLock = new object();
        private readonly SharedDal _infoDal;

        /// <summary>
        /// Tables whose PrimaryKeysInfo entry is unchecked, keyed by FullName.
        /// BaseNotValidToBeSuspected rejects every column of these tables as a suspect.
        /// </summary>
        private Dictionary<string, TableWpfEntity> _excludedTables;
        private DatabaseWpfEntity _db;
        /// <summary>
        /// Built from ExcludedColumnsCommaSeparated through GetCompareName, so entries are lower
        /// case, have no underscores and are distinct.
        /// </summary>
        private List<string> _excludedColumns;
        /// <summary>
        /// Prefix and suffix words, normalized like column compare names. A column becomes a
        /// name-based suspect only if its compare name starts or ends with one of them.
        /// </summary>
        private List<string> _prePostFixes;
        private List<string> _userRelatedColumnNameEndings;
        /// <summary>
        /// Maps a normalized hint name to the table of the checked key that declared it. When two
        /// keys declare the same hint, the earlier entry in PrimaryKeysInfo order keeps it.
        /// </summary>
        private Dictionary<string, TableWpfEntity> _hints;
        private Dictionary<ColumnWpfEntity, ColumnStats> _columnStatsCache;
        /// <summary>
        /// Keyed by "fkFullName-pkFullName", and holds the not-correlated count returned by the
        /// data layer for that pair.
        /// </summary>
        private Dictionary<string, double> _correlationCache;
        private List<PrimaryKeyInfo> _selectedPrimaryKeysInfo;
        /// <summary>
        /// Names known to be plural, either found plural on input or produced by pluralizing, so
        /// they are not pluralized again.
        /// </summary>
        private HashSet<string> _pluralNames;
        private Dictionary<string, string> _singularPluralDict;
        /// <summary>
        /// Maps each table's compare name to its singular form, or to itself when the name is not
        /// plural.
        /// </summary>
        private Dictionary<string, string> _singularTableName;
        /// <summary>
        /// Set only by ValidateUserRelatedTableName, and only when the named table exists uniquely
        /// and has exactly one primary key column.
        /// </summary>
        private TableWpfEntity _userRelatedTableHint;
        private int _MaxParallelism;
        private string _UserTableName;
        private string _PrePostFixesCommaSeparated;
        private string _UserRelatedColumnNameEndingsCommaSeparated;
        private string _ExcludedColumnsCommaSeparated;
        private bool _AnalyzeCancelled;
        private List<GrouppedProposedForeignKey> _GrouppedProposed;
        private List<SuspectsGroup> _SuspectsGroups;
        private List<PrimaryKeyInfo> _PrimaryKeysInfo;
        private List<SuspectedColumn> _NotMatched;
        private int _CorrelationThreshold;
        private bool _UseDataAnalysis;
        private bool _UseExistingFkAsSuspects;
        private bool _IsAnalyzed;
        /// <summary>
        /// Only these column types can be suspects; any other type fails BaseNotValidToBeSuspected.
        /// </summary>
        private List<ColumnDataType> _validFkTypes = new List<ColumnDataType>
        {
            ColumnDataType.BigInt,
            ColumnDataType.Int,
            ColumnDataType.SmallInt,
            ColumnDataType.TinyInt,
            ColumnDataType.UniqueIdentifier
        };

        private const int DATA_STATS_BATCH_SIZE = 8;
        /// <summary>
        /// Multiplies the row-count product when the FK column has no index, which pushes unindexed
        /// pairs toward longer estimate buckets.
        /// </summary>
        private const int ESTIMATED_TIME_PENALTY_FOR_NOT_HAVING_INDEX = 4;
        /// <summary>
        /// Limits on the product of FK and PK row counts. For example, 5,000 × 3,000 = 15,000,000
        /// exceeds the short limit and is Medium, and without an index it becomes 60,000,000, which
        /// is still Medium.
        /// </summary>
        private const long ESTIMATED_TIME_SHORT_MAX_THRESHOLD = 10000000;
        private const long ESTIMATED_TIME_MEDIUM_MAX_THRESHOLD = 50000000000;
        private const long ESTIMATED_TIME_LONG_MAX_THRESHOLD = 1000000000000;

        /// <summary>
        /// Each default list is split on commas and normalized through GetCompareName before use,
        /// so spaces and case do not matter.
        /// </summary>
        public const string DEFAULT_MISSING_FK_PRE_POST_FIXES = "id, by, code, type, key, index, user, status";
        public const string DEFAULT_MISSING_FK_EXCLUDED_COLUMNS = "rowguid, guid, rowversion";
        public const string DEFAULT_MISSING_FK_USER_ENDINGS = "by, byid, user, userid, iduser, identityid";
        /// <summary>
        /// Name of a synthetic column that heads the single group collecting view propositions. It
        /// is not a real database column.
        /// </summary>
        public const string GROUPPED_PROPOSITION_FOR_VIEWS_NAME = "Views|Group";

        /// <summary>
        /// Null after ReseteDataAnalyze. FilterCorrelation sets it, and so does Analyze when data
        /// analysis is on; both copy CorrelationThreshold.
        /// </summary>
        public int? CorrelationThresholdFilter { get; set; }
        /// <summary>
        /// Filled by GetColumnsSuspectedToBeFk and read by Analyze. It may contain several columns
        /// that share a compare name.
        /// </summary>
        public List<SuspectedColumn> Suspects { get; set; }
        public List<ProposedForeignKey> Proposed { get; set; }
        /// <summary>
        /// One proposition per distinct Key, keeping the first one encountered in Proposed.
        /// </summary>
        public List<ProposedForeignKey> ProposedDistinct { get; private set; }
        /// <summary>
        /// When true, view output columns can also be suspects, a view column can resolve to a
        /// synthetic key on the view's "id" column, and views get one extra group.
        /// </summary>
        public bool AnalyzeViews { get; set; }

        /// <summary>
        /// Upper bound on concurrent database queries in FillDataStats. The constructor sets it to
        /// 80.
        /// </summary>
        public int MaxParallelism
        {
            get { return _MaxParallelism; }
            set { _MaxParallelism = value; OnPropertyChanged(); }
        }
        public string UserTableName
        {
            get { return _UserTableName; }
            set { _UserTableName = value; OnPropertyChanged(); }
        }
        public string PrePostFixesCommaSeparated
        {
            get { return _PrePostFixesCommaSeparated; }
            set { _PrePostFixesCommaSeparated = value; OnPropertyChanged(); }
        }
        public string UserRelatedColumnNameEndingsCommaSeparated
        {
            get { return _UserRelatedColumnNameEndingsCommaSeparated; }
            set { _UserRelatedColumnNameEndingsCommaSeparated = value; OnPropertyChanged(); }
        }
        public string ExcludedColumnsCommaSeparated
        {
            get { return _ExcludedColumnsCommaSeparated; }
            set { _ExcludedColumnsCommaSeparated = value; OnPropertyChanged(); }
        }
        /// <summary>
        /// Setting this to true makes the next ThrowIfCancelled check in the data-analysis loop
        /// throw. FillDataStats always resets it to false when it ends.
        /// </summary>
        public bool AnalyzeCancelled
        {
            get { return _AnalyzeCancelled; }
            set { _AnalyzeCancelled = value; OnPropertyChanged(); }
        }
        public List<GrouppedProposedForeignKey> GrouppedPropositions
        {
            get { return _GrouppedProposed; }
            set { _GrouppedProposed = value; OnPropertyChanged(); }
        }
        public List<SuspectsGroup> SuspectsGroups
        {
            get { return _SuspectsGroups; }
            set { _SuspectsGroups = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Produced by GetPrimaryKeyInfo and must be set before either reset method runs, because
        /// PrepareTablesToAnalyze iterates it. Hints, credibility and user-table detection also
        /// read the entries that are not checked.
        /// </summary>
        public List<PrimaryKeyInfo> PrimaryKeysInfo
        {
            get { return _PrimaryKeysInfo; }
            set { _PrimaryKeysInfo = value; OnPropertyChanged(); }
        }

        public List<SuspectedColumn> NotMatched
        {
            get { return _NotMatched; }
            set { _NotMatched = value; OnPropertyChanged(); }
        }

        public int CorrelationThreshold
        {
            get { return _CorrelationThreshold; }
            set { _CorrelationThreshold = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// When true, Analyze runs the parallel statistics queries and scales each credibility by
        /// its correlation percentage.
        /// </summary>
        public bool UseDataAnalysis
        {
            get { return _UseDataAnalysis; }
            set { _UseDataAnalysis = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// When true, columns named like any declared foreign key column become suspects as well.
        /// </summary>
        public bool UseExistingFkAsSuspects
        {
            get { return _UseExistingFkAsSuspects; }
            set { _UseExistingFkAsSuspects = value; OnPropertyChanged(); }
        }

        public bool IsAnalyzed
        {
            get { return _IsAnalyzed; }
            set { _IsAnalyzed = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// True only while FillDataStats runs inside Analyze.
        /// </summary>
        public bool IsDataAnalyzing { get; set; }
        /// <summary>
        /// Maps each grouped FK column, including the synthetic views column, to its propositions
        /// ordered as in the group.
        /// </summary>
        public Dictionary<ColumnWpfEntity, List<ProposedForeignKey>> GrouppedPropositionsDictionary { get; set; }

        /// <summary>
        /// Stores the database model, opens a data layer with the given connection string and
        /// timeout, and applies the default settings. Changing a setting afterwards raises a
        /// property change notification.
        /// </summary>
        public MissingForeignKeyAnalyzer(DatabaseWpfEntity db, string connString, int dbTimeout)
        {
            _db = db;
            _infoDal = new SharedDal(connString, dbTimeout);
            UseExistingFkAsSuspects = true;
            ExcludedColumnsCommaSeparated = DEFAULT_MISSING_FK_EXCLUDED_COLUMNS;
            PrePostFixesCommaSeparated =
                DEFAULT_MISSING_FK_PRE_POST_FIXES;
            UserRelatedColumnNameEndingsCommaSeparated = DEFAULT_MISSING_FK_USER_ENDINGS;
            CorrelationThreshold = 70;
            MaxParallelism = 80;
        }

        /// <summary>
        /// Starts a new suspect search. It clears the plural and singular caches and the suspect
        /// groups, then rebuilds the word lists from the current comma-separated settings before
        /// also resetting the analysis state.
        /// </summary>
        public void ResetDataGetSuspects()
        {
            _pluralNames = new HashSet<string>();
            _singularTableName = new Dictionary<string, string>(1000);
            _singularPluralDict = new Dictionary<string, string>(1000);
            SuspectsGroups = new List<SuspectsGroup>();
            // Rebuilt on every reset so edits to the comma-separated settings take effect.
            // Normalization makes "Row_Guid" and "rowguid" the same entry.
            _prePostFixes = PrePostFixesCommaSeparated.GetDistinctListFromCommaSeparated(GetCompareName);
            _excludedColumns = ExcludedColumnsCommaSeparated.GetDistinctListFromCommaSeparated(GetCompareName);
            ReseteDataAnalyze();
        }

        /// <summary>
        /// Clears every analysis output and both statistics caches, and rereads the user-related
        /// endings. It then splits PrimaryKeysInfo into the selected keys and the excluded tables
        /// according to the current IsChecked values.
        /// </summary>
        public void ReseteDataAnalyze()
        {
            IsAnalyzed = false;
            CorrelationThresholdFilter = null;
            _columnStatsCache = new Dictionary<ColumnWpfEntity, ColumnStats>();
            _correlationCache = new Dictionary<string, double>();
            Proposed = new List<ProposedForeignKey>();
            NotMatched = new List<SuspectedColumn>();
            GrouppedPropositions = new List<GrouppedProposedForeignKey>();
            _userRelatedColumnNameEndings = UserRelatedColumnNameEndingsCommaSeparated.GetDistinctListFromCommaSeparated(GetCompareName);
            PrepareTablesToAnalyze();
        }

        /// <summary>
        /// Returns an empty string for a null proposition. Otherwise the SQL generator receives the
        /// PK column first and the FK column second.
        /// </summary>
        public string GenerateDifferenceScript(ProposedForeignKey proposition)
        {
            if (proposition == null)
            {
                return string.Empty;
            }
            var sqlGen = new SqlCommandsGenerator();
            return sqlGen.GetCorrelationDifferencesScript(proposition.PkColumn.Column, proposition.FkColumn.Column);
        }

        /// <summary>
        /// Reports hint names that more than one checked key declares. Duplicates within a single
        /// entry are removed first, so they are not reported. For example, entry A with "Owner,
        /// owner_id" gives "owner" and "ownerid", and entry B with "OwnerId" gives "ownerid" again,
        /// so the result is "ownerid".
        /// </summary>
        public string GetDuplicatedHints()
        {
            var duplicates = new List<string>();
            var foundHints = new HashSet<string>();
            foreach (var ent in _selectedPrimaryKeysInfo)
            {
                // Empty segments are dropped, and GetCompareName trims and lowercases the rest, so
                // " Owner_Id" and "ownerid" collide.
                var compareHints = ent.HintsCommaSeparated?.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                if (compareHints != null)
                {
                    for (var i = 0; i < compareHints.Count; i++)
                        compareHints[i] = GetCompareName(compareHints[i]);
                    compareHints = compareHints.Distinct().ToList();
                    foreach (var compHint in compareHints)
                    {
                        if (foundHints.Contains(compHint))
                        {
                            duplicates.Add(compHint);
                        }
                        else
                        {
                            foundHints.Add(compHint);
                        }
                    }
                }
            }
            // Each duplicate is listed once, separated by ", ". With no duplicates the result is
            // an empty string.
            return duplicates.Count > 0 ? string.Join(", ", duplicates.Distinct().ToList()) : string.Empty;
        }

        public void FilterCorrelation()
        {
            CorrelationThresholdFilter = CorrelationThreshold;
        }

        /// <summary>
        /// Returns an empty string for a null proposition. Otherwise the argument order is FK
        /// column, then PK column, then whether an index script is added.
        /// </summary>
        public string GeneratePropositionScript(ProposedForeignKey proposition, bool withIndex)
        {
            string sqlScript = string.Empty;
            if (proposition == null)
            {
                return sqlScript;
            }
            var sqlGen = new SqlCommandsGenerator();
            return sqlGen.GenerateForeignKeyScript(proposition.FkColumn.Column, proposition.PkColumn.Column, withIndex);
        }

        /// <summary>
        /// Runs the whole matching pipeline on the current Suspects. It requires
        /// GetColumnsSuspectedToBeFk to have run first, since it relies on Suspects and on the
        /// singular and plural name caches that call fills.
        /// </summary>
        public void Analyze()
        {
            TelemetryData data = new TelemetryData(true);
            // Rereads IsChecked and the user endings, so selection changes made after suspect
            // collection are used here.
            ReseteDataAnalyze();
            // Hints must exist before GetProposedForeignKeys and AnalyzeUserRelatedSuspects, which
            // both call GetTableByHint.
            PrepareHints();
            Proposed = GetProposedForeignKeys();
            // The user-related, extended and reverted passes append to the same list. The extended
            // and reverted passes read the propositions already present, so they must run after
            // the base matching.
            AnalyzeUserRelatedSuspects(Proposed);
            AnalyzeExtendedColumnNames(Proposed);
            AnalyzeRevertedColumnNames(Proposed);
            // Computed after every name-based pass so that a suspect matched by any pass is
            // excluded.
            NotMatched = GetNotMachedSuspects(Proposed);
            // Row counts must be filled before CalculateEstimatedTime, which multiplies them.
            FillDataWithNumberOfExistingRows();
            // Estimates must be set before FillDataStats, which orders its work by them.
            CalculateEstimatedTime(Proposed);
            if (UseDataAnalysis)
            {
                IsDataAnalyzing = true;
                CorrelationThresholdFilter = CorrelationThreshold;
                FillDataStats(Proposed);
                IsDataAnalyzing = false;
            }
            // Credibility uses Correlation, so it runs after the data statistics. Grouping sorts
            // by credibility, so it runs after this.
            CalculateCredibility(Proposed);
            GroupPropositionsByFk(Proposed);
            LogAnalyzeTelemetry(data);
            ProposedDistinct = GetDistincttPropositions(Proposed);
            IsAnalyzed = true;
        }

        /// <summary>
        /// Stores the normalized name on every table, column, view and view output column. All
        /// later name matching compares these MissingFkCompareName values rather than raw names.
        /// </summary>
        private void FillCompareNames()
        {
            foreach (var table in _db.Tables.Values)
            {
                table.MissingFkCompareName = GetCompareName(table.Name);
                foreach (var col in table.Columns.Values)
                {
                    col.MissingFkCompareName = GetCompareName(col.Name);
                }
            }

            foreach (var view in _db.Views.Values)
            {
                view.MissingFkCompareName = GetCompareName(view.Name);
                foreach (var col in view.OutputColumnns)
                {
                    col.MissingFkCompareName = GetCompareName(col.Name);
                }
            }
        }

        /// <summary>
        /// Keeps the first proposition seen for each Key. Later propositions with the same Key are
        /// dropped.
        /// </summary>
        private List<ProposedForeignKey> GetDistincttPropositions(List<ProposedForeignKey> proposed)
        {
            var propositions = new Dictionary<string, ProposedForeignKey>();
            foreach (var prop in proposed)
            {
                if (!propositions.ContainsKey(prop.Key))
                {
                    propositions.Add(prop.Key, prop);
                }
            }
            return propositions.Values.ToList();
        }

        /// <summary>
        /// Sends counts of tables, suspect groups, proposition groups and unmatched suspects,
        /// together with the main settings, as one feature event.
        /// </summary>
        private void LogAnalyzeTelemetry(TelemetryData data)
        {
            data.Add("Tables", _db.Tables.Count, true);
            data.Add("GroupSuspects", SuspectsGroups.Count, true);
            data.Add("GroupProposed", GrouppedPropositions.Count, true);
            data.Add("NotMatched", NotMatched.Count, true);
            data.Add("DataAnalysis", UseDataAnalysis, true);
            data.Add("PrePostFixes", PrePostFixesCommaSeparated, true);
            data.Add("ExcColumns", ExcludedColumnsCommaSeparated, true);
            Telemetry.Feature("Analyze", TelemetryGroup.AnalyzersMissingForeignKeys, data);
        }

        /// <summary>
        /// Builds _hints from the checked keys' HintsCommaSeparated. Names that normalize to an
        /// empty string are skipped. When a name is already present, the later key is ignored;
        /// GetDuplicatedHints reports such names.
        /// </summary>
        private void PrepareHints()
        {
            _hints = new Dictionary<string, TableWpfEntity>();
            foreach (var piEnt in _selectedPrimaryKeysInfo)
            {
                if (!string.IsNullOrEmpty(piEnt.HintsCommaSeparated))
                {
                    var hints = piEnt.HintsCommaSeparated.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    if (hints != null)
                    {
                        foreach (var hint in hints)
                        {
                            string hintCompare = GetCompareName(hint);
                            if (!string.IsNullOrEmpty(hintCompare))
                                if (!_hints.ContainsKey(hintCompare))
                                {
                                    _hints.Add(hintCompare, piEnt.Column.Table);
                                }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sorts each PrimaryKeysInfo entry into either the selected list or the excluded tables.
        /// GetPrimaryKeyInfo yields at most one entry per table, so the FullName keys added here
        /// are distinct.
        /// </summary>
        private void PrepareTablesToAnalyze()
        {
            _selectedPrimaryKeysInfo = new List<PrimaryKeyInfo>();
            _excludedTables = new Dictionary<string, TableWpfEntity>();
            foreach (var ent in PrimaryKeysInfo)
            {
                if (ent.IsChecked)
                {
                    _selectedPrimaryKeysInfo.Add(ent);
                }
                else
                {
                    _excludedTables.Add(ent.Column.Table.FullName, ent.Column.Table);
                }
            }
        }

        /// <summary>
        /// Groups propositions by FK column and orders each group's propositions by credibility,
        /// highest first. The groups themselves are ordered by the group's MaxCredibility, highest
        /// first.
        /// </summary>
        private void GroupPropositionsByFk(List<ProposedForeignKey> proposed)
        {
            GrouppedPropositions = (from p in proposed
                                    group p by p.FkColumn.Column
                                     into g
                                    select new GrouppedProposedForeignKey
                                    {
                                        FkColumn = g.Key,
                                        Propositions = (from d in g
                                                        orderby d.Credibility descending
                                                        select d).ToList()
                                    } into dto
                                    orderby dto.MaxCredibility descending
                                    select dto)
            .ToList();
            // For table columns, the group's statistics come from its top-ranked proposition,
            // whose FkColumn holds the cached stats after data analysis. View columns (Table null)
            // are skipped.
            foreach (var grp in GrouppedPropositions)
            {
                if (grp.FkColumn.Table != null)
                {
                    grp.FkStats = grp.Propositions.First().FkColumn;
                }
            }
            // Appended after sorting, so the views group, when present, is always last.
            AddGroupPropositionForViews();
            // The synthetic views column is a new instance, so it cannot collide with a real FK
            // column key.
            GrouppedPropositionsDictionary = GrouppedPropositions.ToDictionary(k => k.FkColumn, v => v.Propositions);
        }

        /// <summary>
        /// Only when AnalyzeViews is set, this merges the groups of view columns (Table null) into
        /// one group. Only the first group per compare name, ignoring case, is kept, so same-named
        /// output columns across views contribute once.
        /// </summary>
        private void AddGroupPropositionForViews()
        {
            if (!AnalyzeViews)
            {
                return;
            }
            var grouppedForViews = new GrouppedProposedForeignKey();
            grouppedForViews.FkColumn = new ColumnWpfEntity { Name = GROUPPED_PROPOSITION_FOR_VIEWS_NAME };
            var dict = new Dictionary<string, GrouppedProposedForeignKey>(StringComparer.OrdinalIgnoreCase);
            foreach (var o in GrouppedPropositions)
            {
                if (o.FkColumn.Table == null)
                {
                    if (!dict.ContainsKey(o.FkColumn.MissingFkCompareName))
                    {
                        dict.Add(o.FkColumn.MissingFkCompareName, o);
                    }
                }
            }
            // The merged list is ordered by ascending credibility and then by FK column name.
            grouppedForViews.Propositions = (from p in dict.Values.SelectMany(x => x.Propositions)
                                             orderby p.Credibility, p.FkColumn.Column.Name
                                             select p).ToList();
            GrouppedPropositions.Add(grouppedForViews);
        }

        /// <summary>
        /// Scores each proposition starting at 1. It adds the number of declared FKs with the same
        /// FK name and PK, 2 for an indexed FK, 4 for the same schema and 4 for the same type. With
        /// data analysis, the score is scaled by Correlation/100 and then rounded to two decimals.
        /// For example, 3 matching declared FKs with an index, the same schema and the same type
        /// give 14, and a correlation of 87.5 turns that into 12.25.
        /// </summary>
        private void CalculateCredibility(List<ProposedForeignKey> proposed)
        {
            var existingFkPkReferencesForCredibility = GetExistingFkPkReferencesForCredibility();
            foreach (var prop in proposed)
            {
                prop.Credibility = 1;
                var fkpkKey = GetFkPkCredibilityKey(prop.FkColumn.Column, prop.PkColumn.Column);
                if (existingFkPkReferencesForCredibility.ContainsKey(fkpkKey))
                {
                    prop.Credibility += existingFkPkReferencesForCredibility[fkpkKey];
                }
                if (prop.FkColumn.Column.HasIndex)
                {
                    prop.Credibility += 2;
                }
                if (prop.SameSchema)
                {
                    prop.Credibility += 4;
                }
                if (prop.SameTypes)
                {
                    prop.Credibility += 4;
                }
                if (UseDataAnalysis)
                {
                    prop.Credibility = prop.Credibility * (prop.Correlation / 100);
                }
                prop.Credibility = Math.Round(prop.Credibility, 2);
            }
        }

        /// <summary>
        /// The key uses the FK column's compare name, not its table, so every same-named column
        /// referencing that PK adds to one count. A PK without a table gives an empty table part,
        /// for example ".id".
        /// </summary>
        private string GetFkPkCredibilityKey(ColumnWpfEntity fk, ColumnWpfEntity pk)
        {
            var pkTableCompare = pk.Table?.FullName + "." + pk.MissingFkCompareName;
            return fk.MissingFkCompareName + "-" + pkTableCompare;
        }

        /// <summary>
        /// Counts declared references across all PrimaryKeysInfo entries, checked or not, keyed
        /// like GetFkPkCredibilityKey.
        /// </summary>
        private Dictionary<string, int> GetExistingFkPkReferencesForCredibility()
        {
            var existingFkPkReferencesForCredibility = new Dictionary<string, int>();
            foreach (var pkInfo in PrimaryKeysInfo)
            {
                foreach (var fkCol in pkInfo.ReferencedBy)
                {
                    var key = GetFkPkCredibilityKey(fkCol, pkInfo.Column);
                    if (existingFkPkReferencesForCredibility.ContainsKey(key))
                    {
                        existingFkPkReferencesForCredibility[key]++;
                    }
                    else
                    {
                        existingFkPkReferencesForCredibility.Add(key, 1);
                    }
                }
            }
            return existingFkPkReferencesForCredibility;
        }

        /// <summary>
        /// Fetches column statistics and correlation counts for every table proposition in
        /// parallel, then copies them onto the propositions. The sorted list is a new local copy,
        /// so the order of Proposed is not changed.
        /// </summary>
        private void FillDataStats(List<ProposedForeignKey> proposed)
        {
            proposed = proposed.OrderByDescending(x => x.EstimatedTime).ToList();
            try
            {
                var po = new ParallelOptions { MaxDegreeOfParallelism = MaxParallelism };
                Parallel.ForEach(proposed, po, prop =>
                {
                    // View propositions run no queries but are still marked processed.
                    if (prop.FkColumn.Column.Table != null)
                    {
                        ThrowIfCancelled();
                        prop.StartProcessingDate = DateTime.Now;
                        CacheColumnStats(prop.FkColumn.Column);
                        ThrowIfCancelled();
                        CacheColumnStats(prop.PkColumn.Column);
                        ThrowIfCancelled();
                        CacheCorrelation(prop);
                    }
                    prop.IsDataProcessed = true;
                });
                // Runs only when the loop completes. After a cancellation the propositions keep
                // their placeholder stats and their existing Correlation.
                FillDataStatsFromCache(proposed);
            }
            catch (AggregateException ae)
            {
                if (ae.InnerExceptions.Any(x => !(x is OperationCanceledException)))
                {
                    throw;
                }
            }
            catch (OperationCanceledException)
            {
                return;
            }
            finally
            {
                // Cleared in every case, so the next Analyze does not stop at its first check.
                AnalyzeCancelled = false;
            }
        }

        /// <summary>
        /// Buckets each proposition by the product of FK and PK row counts, after a zero product is
        /// raised to 1 and the no-index penalty is applied. Propositions whose counts were never
        /// filled (view columns) fall into Short.
        /// </summary>
        private void CalculateEstimatedTime(List<ProposedForeignKey> proposed)
        {
            foreach (var prop in proposed)
            {
                var linkSpecs = prop.FkColumn.NumberOfAllValues * prop.PkColumn.NumberOfAllValues;
                if (linkSpecs == 0)
                {
                    linkSpecs = 1;
                }
                if (!prop.FkColumn.Column.HasIndex)
                {
                    linkSpecs = linkSpecs * ESTIMATED_TIME_PENALTY_FOR_NOT_HAVING_INDEX;
                }
                if (linkSpecs <= ESTIMATED_TIME_SHORT_MAX_THRESHOLD)
                {
                    prop.EstimatedTime = EstimatedProcessingTime.Short;
                    continue;
                }
                if (linkSpecs <= ESTIMATED_TIME_MEDIUM_MAX_THRESHOLD)
                {
                    prop.EstimatedTime = EstimatedProcessingTime.Medium;
                    continue;
                }
                if (linkSpecs <= ESTIMATED_TIME_LONG_MAX_THRESHOLD)
                {
                    prop.EstimatedTime = EstimatedProcessingTime.Long;
                    continue;
                }
                prop.EstimatedTime = EstimatedProcessingTime.VeryLong;
            }
        }

        /// <summary>
        /// Copies the table row counts onto both sides of each table proposition; a null count
        /// becomes 0. Tables are looked up in _db.Tables by FullName.
        /// </summary>
        private void FillDataWithNumberOfExistingRows()
        {
            foreach (var prop in Proposed)
            {
                if (prop.FkColumn.Column.Table != null)
                {
                    prop.FkColumn.NumberOfAllValues = _db.Tables[prop.FkColumn.Column.Table.FullName].NumberOfExistingRows.GetValueOrDefault();
                    prop.PkColumn.NumberOfAllValues = _db.Tables[prop.PkColumn.Column.Table.FullName].NumberOfExistingRows.GetValueOrDefault();
                }
            }
        }

        /// <summary>
        /// The first thread to reach a pair reserves its key with a placeholder value under the
        /// lock, and other threads return at once. The real count is written later, and it is read
        /// only after the parallel loop has finished.
        /// </summary>
        private void CacheCorrelation(ProposedForeignKey prop)
        {
            string key = GetProposedFkCorrelationKey(prop);
            lock (_analyzerLock)
            {
                if (_correlationCache.ContainsKey(key))
                {
                    return;
                }
                //just fill something in, to block others to enter the class
                _correlationCache.Add(key, 0);
            }
            // The query runs outside the lock so that queries for other pairs can proceed at the
            // same time.
            double NOT_IN_COUNT = _infoDal.GetColummNotCorrelatedCount(prop.PkColumn, prop.FkColumn);
            lock (_analyzerLock)
            {
                _correlationCache[key] = NOT_IN_COUNT;
            }
        }

        /// <summary>
        /// Resolves UserTableName to one table and returns an error message, or an empty string on
        /// success. Only the first space-separated token is used. One dot part is matched as a
        /// table name; two or three parts use the first two as schema and name. Brackets are
        /// trimmed and case is ignored. For example, "[dbo].[Users] x" matches schema "dbo" and
        /// table "Users".
        /// </summary>
        public string ValidateUserRelatedTableName()
        {
            // Cleared first, so any failure, including an empty name, leaves no user table hint.
            _userRelatedTableHint = null;
            if (string.IsNullOrEmpty(UserTableName))
            {
                return string.Empty;
            }
            List<TableWpfEntity> tables = new List<TableWpfEntity>();
            string tableFullName = UserTableName.Trim().Split(' ').FirstOrDefault();
            var tablePath = tableFullName.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            if (tablePath.Length == 1)
            {
                tables = _db.Tables.Values.ToList().FindAll(t => t.Name.ToLower() == tablePath[0].Trim('[', ']').ToLower()).ToList();
            }
            else if (tablePath.Length == 2 || tablePath.Length == 3)
            {
                tables = _db.Tables.Values.ToList().FindAll(t => t.Schema.ToLower() == tablePath[0].Trim('[', ']').ToLower() && t.Name.ToLower() == tablePath[1].Trim('[', ']').ToLower()).ToList();
            }
            else
            {
                return DataGenerator.Resources.Messages.Messages.ErrorMissingFkInvalidUserTableName;
            }
            if (tables.Count > 1)
            {
                return DataGenerator.Resources.Messages.Messages.ErrorMissingFkMoreThenOneUserTableName;
            }
            if (tables.Count == 0)
            {
                return DataGenerator.Resources.Messages.Messages.ErrorMissingFkNotFoundUserTableName;
            }
            // The user table must have exactly one primary key column, which
            // GetPkColumnFromUserTable relies on when it picks that column.
            if (tables[0].Columns.Count(c => c.Value.IsPrimaryKey) != 1)
            {
                return DataGenerator.Resources.Messages.Messages.ErrorMissingFUserTableWithInvalidPkNumber;
            }
            _userRelatedTableHint = tables[0];
            return string.Empty;
        }

        /// <summary>
        /// For each suspect, a hint match is used exclusively and skips all other rules. Otherwise
        /// the hierarchical rule runs once and the exact, column-table, synonym and convention
        /// rules run against every checked key. A suspect can therefore collect several
        /// propositions, including the same pair under different match types.
        /// </summary>
        private List<ProposedForeignKey> GetProposedForeignKeys()
        {
            var proposed = new List<ProposedForeignKey>();
            foreach (var suspect in Suspects)
            {
                var tableHint = GetTableByHint(suspect);
                if (tableHint != null)
                {
                    PrimaryKeyInfo pkColHint = GetPkInfo(tableHint);
                    // GetPkInfo returns null when the hinted table's key is not in
                    // PrimaryKeysInfo, and AddProposedFk then adds nothing.
                    AddProposedFk(proposed, suspect, pkColHint, MissingFkMatch.Hint);
                    continue;
                }
                AnalyzeHierarchicalMatches(proposed, suspect);
                foreach (var pkInfo in _selectedPrimaryKeysInfo)
                {
                    AnalyzeExactMatches(proposed, suspect, pkInfo);
                    AnalyzeColumnTableMatches(proposed, suspect, pkInfo);
                    AnalyzeSynonymMatches(proposed, suspect, pkInfo);
                    AnalyzeConventionMatches(proposed, suspect, pkInfo);
                }
            }
            return proposed;
        }

        /// <summary>
        /// Replaces each proposition's placeholder ColumnStats with the cached instance, so
        /// propositions that share a column also share one stats object. It then computes the
        /// correlation.
        /// </summary>
        private void FillDataStatsFromCache(List<ProposedForeignKey> proposed)
        {
            foreach (var prop in proposed)
            {
                if (prop.FkColumn.Column.Table != null)
                {
                    prop.FkColumn = _columnStatsCache[prop.FkColumn.Column];
                    prop.PkColumn = _columnStatsCache[prop.PkColumn.Column];
                    prop.Correlation = GetPropositionDataCorrelation(prop);
                }
            }
        }

        /// <summary>
        /// Returns the percentage of distinct FK values not counted as uncorrelated, floored to two
        /// decimals. For example, with 400 unique values and 30 uncorrelated, (370/400)·10000 =
        /// 9250, which floors to 92.5. With no unique FK values, the result is 100 if the PK also
        /// has none and 0 otherwise.
        /// </summary>
        private double GetPropositionDataCorrelation(ProposedForeignKey prop)
        {
            if (prop.FkColumn.NumberOfUniqueValues == 0)
            {
                return prop.PkColumn.NumberOfUniqueValues == 0 ? 100 : 0;
            }
            string key = GetProposedFkCorrelationKey(prop);
            double value = _correlationCache[key];
            return Math.Floor(((prop.FkColumn.NumberOfUniqueValues - value) / prop.FkColumn.NumberOfUniqueValues) * 100 * 100) / 100;
        }

        /// <summary>
        /// Adds the empty stats object to the cache under the lock before querying, so a concurrent
        /// caller for the same column returns immediately. The fields are filled after the query,
        /// outside the lock.
        /// </summary>
        private void CacheColumnStats(ColumnWpfEntity column)
        {
            var stats = new ColumnStats(column);
            lock (_analyzerLock)
            {
                if (_columnStatsCache.ContainsKey(column))
                {
                    return;
                }
                _columnStatsCache.Add(column, stats);
            }
            var columnData = _infoDal.GetColumnStats(column);
            stats.NumberOfNulls = columnData.NumberOfNulls;
            stats.NumberOfUniqueValues = columnData.NumberOfUniqueValues;
            stats.NumberOfValues = columnData.NumberOfValues;
            // The total counts null and non-null values together.
            stats.NumberOfAllValues = columnData.NumberOfNulls + columnData.NumberOfValues;
        }

        /// <summary>
        /// Checked between queries in each worker. Every worker that sees the flag logs its own
        /// cancel event before throwing.
        /// </summary>
        private void ThrowIfCancelled()
        {
            if (AnalyzeCancelled)
            {
                Telemetry.Info("Cancel", TelemetryGroup.AnalyzersMissingForeignKeys);
                throw new OperationCanceledException();
            }
        }

        /// <summary>
        /// Uses full names, so two same-named columns in different tables get separate correlation
        /// entries.
        /// </summary>
        private string GetProposedFkCorrelationKey(ProposedForeignKey prop)
        {
            return prop.FkColumn.Column.FullName + "-" + prop.PkColumn.Column.FullName;
        }

        /// <summary>
        /// Rebuilds Suspects and SuspectsGroups. Compare names and singular table names must be
        /// filled before any suspect rule runs. Exact-name suspects and suspects from declared FK
        /// names are added only for compare names not already present.
        /// </summary>
        public void GetColumnsSuspectedToBeFk()
        {
            ResetDataGetSuspects();
            FillCompareNames();
            FillSingularTableNames();
            Suspects = GetSuspectsFromPrePostFixes();
            var exactNamedSuspects = GetExactNameSuspects(Suspects);
            Suspects.AddRange(exactNamedSuspects);
            if (UseExistingFkAsSuspects)
            {
                var suspectsFromExistingFk = GetSuspectsFromExistingFkNames(Suspects);
                Suspects.AddRange(suspectsFromExistingFk);
            }
            SuspectsGroups = GetFkGrouppedByColumnName();
        }

        /// <summary>
        /// Adds columns whose whole compare name equals some table's compare name, such as an int
        /// column "Customer" when a table "Customer" exists. Names already in the passed list are
        /// skipped, but every column sharing a new name is added.
        /// </summary>
        private List<SuspectedColumn> GetExactNameSuspects(List<SuspectedColumn> suspects)
        {
            var exactMatchSuspects = new List<SuspectedColumn>();
            foreach (var table in _db.Tables.Values)
            {
                foreach (var column in table.Columns.Values)
                {
                    if (!BaseNotValidToBeSuspected(column, column.MissingFkCompareName)
                     && suspects.Find(x => x.CompareName == column.MissingFkCompareName) == null
                     && _singularTableName.ContainsKey(column.MissingFkCompareName))
                    {
                        var newSuspect = new SuspectedColumn(column);
                        newSuspect.CompareName = column.MissingFkCompareName;
                        exactMatchSuspects.Add(newSuspect);
                    }
                }
            }
            return exactMatchSuspects;
        }

        /// <summary>
        /// Fills _singularTableName for every table, singularizing plural compare names. When
        /// tables in different schemas share a compare name, only one entry is kept, and it has the
        /// same value.
        /// </summary>
        private void FillSingularTableNames()
        {
            foreach (var tbl in _db.Tables.Values)
            {
                var value = tbl.MissingFkCompareName;
                if (PluralizationProvider.IsPlural(tbl.MissingFkCompareName))
                {
                    value = PluralizationProvider.Singularize(tbl.MissingFkCompareName);
                }
                if (!_singularTableName.ContainsKey(tbl.MissingFkCompareName))
                {
                    _singularTableName.Add(tbl.MissingFkCompareName, value);
                }
            }
        }

        /// <summary>
        /// Adds columns whose compare name equals the compare name of some declared referencing
        /// column, unless the name is already suspected, is exactly a prefix or suffix word, or
        /// fails the base rules.
        /// </summary>
        private List<SuspectedColumn> GetSuspectsFromExistingFkNames(List<SuspectedColumn> suspects)
        {
            var suspectsFromExistingFk = new List<SuspectedColumn>();
            var existingFkNames = GetExistingFkNames();
            foreach (var table in _db.Tables.Values)
            {
                foreach (var column in table.Columns.Values)
                {
                    if (suspects.Find(x => x.CompareName == column.MissingFkCompareName) == null
                     && !IsNotValidToBeSuspectedFromExistingFkName(column, column.MissingFkCompareName, existingFkNames))
                    {
                        var newSuspect = new SuspectedColumn(column);
                        newSuspect.CompareName = column.MissingFkCompareName;
                        suspectsFromExistingFk.Add(newSuspect);
                    }
                }
            }
            return suspectsFromExistingFk;
        }

        /// <summary>
        /// Collects table columns, and view output columns when AnalyzeViews is set, whose names
        /// pass IsNotValidToBeSuspected.
        /// </summary>
        private List<SuspectedColumn> GetSuspectsFromPrePostFixes()
        {
            var suspects = new List<SuspectedColumn>();
            foreach (var tbl in _db.Tables.Values)
            {
                foreach (var col in tbl.Columns.Values)
                {
                    AddSuspectColumnIfValid(suspects, col);
                }
            }
            if (AnalyzeViews)
            {
                foreach (var view in _db.Views.Values)
                {
                    foreach (var col in view.OutputColumnns)
                    {
                        AddSuspectColumnIfValid(suspects, col);
                    }
                }
            }
            return suspects;
        }

        private void AddSuspectColumnIfValid(List<SuspectedColumn> suspects, ColumnWpfEntity column)
        {
            var suspect = new SuspectedColumn(column);
            suspect.CompareName = column.MissingFkCompareName;
            if (IsNotValidToBeSuspected(column, suspect.CompareName))
            {
                return;
            }
            suspects.Add(suspect);
        }

        /// <summary>
        /// Collects the compare names of every declared referencing column across all
        /// PrimaryKeysInfo entries, checked or not.
        /// </summary>
        private HashSet<string> GetExistingFkNames()
        {
            var existingFkNames = new HashSet<string>();
            foreach (var pkInfo in PrimaryKeysInfo)
            {
                foreach (var fkCol in pkInfo.ReferencedBy)
                {
                    if (!existingFkNames.Contains(fkCol.MissingFkCompareName))
                    {
                        existingFkNames.Add(fkCol.MissingFkCompareName);
                    }
                }
            }
            return existingFkNames;
        }

        /// <summary>
        /// Maps each FK compare name to the PK columns it references, and each of those to the
        /// referencing columns. The map combines declared foreign keys with the propositions found
        /// so far.
        /// </summary>
        private Dictionary<string, Dictionary<ColumnWpfEntity, List<ColumnWpfEntity>>> GetFkNamesWithPkReferences(List<ProposedForeignKey> proposed)
        {
            var fkNameWithPkReferences = new Dictionary<string, Dictionary<ColumnWpfEntity, List<ColumnWpfEntity>>>();
            foreach (var pkInfo in PrimaryKeysInfo)
            {
                foreach (var fkCol in pkInfo.ReferencedBy)
                {
                    AddFkNameWithPkReference(fkNameWithPkReferences, pkInfo.Column, fkCol);
                }
            }
            foreach (var p in proposed)
            {
                AddFkNameWithPkReference(fkNameWithPkReferences, p.PkColumn.Column, p.FkColumn.Column);
            }
            return fkNameWithPkReferences;
        }

        /// <summary>
        /// Names that are excluded columns, or exactly a prefix or suffix word, are not recorded,
        /// so they can never serve as an extended-name root.
        /// </summary>
        private void AddFkNameWithPkReference(Dictionary<string, Dictionary<ColumnWpfEntity, List<ColumnWpfEntity>>> fkNameWithPkReferences, ColumnWpfEntity pkColumn, ColumnWpfEntity col)
        {
            string fkColCompareName = col.MissingFkCompareName;
            if (IsExcludedFromExtendedWords(fkColCompareName))
            {
                return;
            }
            if (fkNameWithPkReferences.ContainsKey(fkColCompareName))
            {
                if (fkNameWithPkReferences[fkColCompareName].ContainsKey(pkColumn))
                {
                    fkNameWithPkReferences[fkColCompareName][pkColumn].Add(col);
                }
                else
                {
                    fkNameWithPkReferences[fkColCompareName].Add(pkColumn, new List<ColumnWpfEntity> { col });
                }
            }
            else
            {
                fkNameWithPkReferences.Add(fkColCompareName, new Dictionary<ColumnWpfEntity, List<ColumnWpfEntity>> { { pkColumn, new List<ColumnWpfEntity> { col } } });
            }
        }

        private bool IsExcludedFromExtendedWords(string compareName)
        {
            if (_excludedColumns.Contains(compareName))
            {
                return true;
            }

            if (_prePostFixes.Contains(compareName))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Proposes a suspect whose compare name ends or starts with a known FK name, for example
        /// "approvercustomerid" ending with "customerid". Because of the else branch, a name that
        /// both starts and ends with the root is handled once.
        /// </summary>
        private void AnalyzeExtendedColumnNames(List<ProposedForeignKey> proposed)
        {
            var fkNameWithPkReferences = GetFkNamesWithPkReferences(proposed);
            foreach (var suspect in Suspects)
            {
                foreach (var pkRef in fkNameWithPkReferences)
                {
                    if (suspect.CompareName.EndsWith(pkRef.Key, StringComparison.Ordinal))
                    {
                        TryAddFkWithExtendedName(proposed, suspect, pkRef.Value);
                    }
                    else if (suspect.CompareName.StartsWith(pkRef.Key, StringComparison.Ordinal))
                    {
                        TryAddFkWithExtendedName(proposed, suspect, pkRef.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Proposes only PKs that at least two columns with that FK name reference, and skips pairs
        /// already proposed.
        /// </summary>
        private void TryAddFkWithExtendedName(List<ProposedForeignKey> proposed, SuspectedColumn suspect, Dictionary<ColumnWpfEntity, List<ColumnWpfEntity>> pkWithReferences)
        {
            foreach (var pkRef in pkWithReferences)
            {
                if (pkRef.Value.Count >= 2)
                {
                    PrimaryKeyInfo pkColHint = GetPkInfo(pkRef.Key.Table);
                    if (!PropositionExists(proposed, suspect, pkColHint))
                    {
                        AddProposedFk(proposed, suspect, pkColHint, MissingFkMatch.ExtendedNames);
                    }
                }
            }
        }

        /// <summary>
        /// Compares column objects by reference, so the match type of an existing proposition does
        /// not matter.
        /// </summary>
        private bool PropositionExists(List<ProposedForeignKey> proposed, SuspectedColumn suspect, PrimaryKeyInfo pk)
        {
            return proposed.Where(x => x.PkColumn.Column == pk.Column && x.FkColumn.Column == suspect.Column).FirstOrDefault() != null;
        }

        /// <summary>
        /// Handles names with the word order reversed. For "idcustomer" with the prefix "id", the
        /// remainder is "customer". An existing proposition whose FK name starts with "customer"
        /// and ends with "id", such as "customerid", then lends its PK table. The matching keys are
        /// gathered into a separate list first, so appending to proposed inside the loop is
        /// allowed.
        /// </summary>
        private void AnalyzeRevertedColumnNames(List<ProposedForeignKey> proposed)
        {
            foreach (var suspect in Suspects)
            {
                foreach (var prePostFix in _prePostFixes)
                {
                    if (suspect.CompareName.StartsWith(prePostFix, StringComparison.Ordinal))
                    {
                        foreach (PrimaryKeyInfo pkInfo in GetPkInfosMatchingRevertedFkNames(proposed, suspect, prePostFix))
                        {
                            if (!PropositionExists(proposed, suspect, pkInfo))
                            {
                                AddProposedFk(proposed, suspect, pkInfo, MissingFkMatch.RevertedFkName);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns at most one PrimaryKeyInfo per PK column, gathered from existing propositions
        /// whose FK name is the suspect's remainder followed by the prefix word.
        /// </summary>
        private List<PrimaryKeyInfo> GetPkInfosMatchingRevertedFkNames(List<ProposedForeignKey> proposed, SuspectedColumn suspect, string prePostFix)
        {
            List<PrimaryKeyInfo> pkInfos = new List<PrimaryKeyInfo>();
            var namePostfix = suspect.CompareName.Substring(prePostFix.Length);
            foreach (var prop in proposed)
            {
                PrimaryKeyInfo pkInfo;
                string fkName = prop.FkColumn.Column.MissingFkCompareName;
                if (fkName.StartsWith(namePostfix, StringComparison.Ordinal) && fkName.EndsWith(prePostFix, StringComparison.Ordinal))
                {
                    pkInfo = GetPkInfo(prop.PkColumn.Column.Table);
                    if (!pkInfos.Any(x => x.Column == pkInfo.Column))
                    {
                        pkInfos.Add(pkInfo);
                    }
                }
            }
            return pkInfos;
        }

        /// <summary>
        /// A column whose compare name contains "parentid" or "parentkey" is proposed as
        /// referencing its own table's key, or for a view column, the view's "id" column.
        /// </summary>
        private void AnalyzeHierarchicalMatches(List<ProposedForeignKey> proposed, SuspectedColumn suspect)
        {
            if (!IsHierarchicalMatch(suspect))
            {
                return;
            }
            PrimaryKeyInfo pkInfo = GetPkInfo(suspect.Column);
            AddProposedFk(proposed, suspect, pkInfo, MissingFkMatch.Hierarchical);
        }

        /// <summary>
        /// Each user-table PK candidate is proposed for every suspect without a hint whose name
        /// ends with a user-related ending. The break limits this to one proposition per suspect
        /// per candidate, even when several endings match.
        /// </summary>
        private void AnalyzeUserRelatedSuspects(List<ProposedForeignKey> proposed)
        {
            var pkColsInfo = GetPkColumnFromUserTable(proposed);
            if (pkColsInfo == null || pkColsInfo.Count == 0)
            {
                return;
            }
            foreach (ColumnWpfEntity pk in pkColsInfo)
            {
                var pkHint = GetPkInfo(pk);
                foreach (var suspect in Suspects)
                {
                    if (GetTableByHint(suspect) == null)
                    {
                        foreach (string ending in _userRelatedColumnNameEndings)
                        {
                            if (suspect.CompareName.EndsWith(ending, StringComparison.Ordinal))
                            {
                                AddProposedFk(proposed, suspect, pkHint, MissingFkMatch.UserRelated);
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns at most two PK columns. The validated user table's key comes first, followed by
        /// the best-referenced other candidate, or the top two candidates when no user table is
        /// set. A candidate is a PK that more than one declared FK references with a user-like
        /// name. For example, Users.Id referenced by CreatedBy, ModifiedBy and OwnerUserId ranks
        /// above Accounts.Id referenced by ApprovedBy and ClosedBy.
        /// </summary>
        private List<ColumnWpfEntity> GetPkColumnFromUserTable(List<ProposedForeignKey> proposed)
        {
            ColumnWpfEntity userTableHint = null;
            var returnList = new List<ColumnWpfEntity>();
            if (_userRelatedTableHint != null)
            {
                // First() can rely on the hint table having exactly one primary key column, which
                // ValidateUserRelatedTableName enforces before setting the hint.
                userTableHint = _userRelatedTableHint.Columns.Values.First(c => c.IsPrimaryKey);
                returnList.Add(userTableHint);
            }
            var existingUserRelatedPks = GetExistingUserRelatedPks();
            if (existingUserRelatedPks.Count > 0)
            {
                // Ranked by how many user-like references each PK has. The user table's own key is
                // excluded so it is not returned twice, and single references are ignored.
                var withFks = existingUserRelatedPks.OrderByDescending(x => x.Value.Count).Where(x => x.Key != userTableHint && x.Value.Count > 1).Select(x => x.Key).ToList();
                if (withFks.Count > 0)
                {
                    if (_userRelatedTableHint != null)
                    {
                        returnList.Add(withFks[0]);
                    }
                    else
                    {
                        returnList.AddRange(withFks.Take(2));
                    }
                }
            }
            return returnList;
        }

        /// <summary>
        /// Groups declared referencing columns whose compare names end with a user-related ending
        /// by the PK they reference, across all PrimaryKeysInfo entries.
        /// </summary>
        private Dictionary<ColumnWpfEntity, List<ColumnWpfEntity>> GetExistingUserRelatedPks()
        {
            var withFkCount = new Dictionary<ColumnWpfEntity, List<ColumnWpfEntity>>();
            foreach (var pk in PrimaryKeysInfo)
            {
                foreach (var fk in pk.ReferencedBy)
                {
                    if (IsColumnPointingToUserTable(fk.MissingFkCompareName))
                    {
                        if (withFkCount.ContainsKey(pk.Column))
                        {
                            withFkCount[pk.Column].Add(fk);
                        }
                        else
                        {
                            withFkCount.Add(pk.Column, new List<ColumnWpfEntity> { fk });
                        }
                    }
                }
            }
            return withFkCount;
        }

        private bool IsColumnPointingToUserTable(string colName)
        {
            foreach (string ending in _userRelatedColumnNameEndings)
            {
                if (colName.EndsWith(ending))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// For each prefix or suffix word, removes it from the suspect name and treats the
        /// remainder as a table name. For example, "customerid" with "id" gives "customer". This
        /// matches table "customer" whose key column is named "id", and the plural "customers" as
        /// ConventionPlural.
        /// </summary>
        private void AnalyzeConventionMatches(List<ProposedForeignKey> proposed, SuspectedColumn suspect, PrimaryKeyInfo pk)
        {
            foreach (var pf in _prePostFixes)
            {
                var convName = GetTableNameByConvention(suspect.CompareName, pf);
                AnalyzeConventionMatch(convName, pf, proposed, suspect, pk);
            }
        }

        private void AnalyzeConventionMatch(string conventionName, string prePostFix, List<ProposedForeignKey> proposed, SuspectedColumn suspect, PrimaryKeyInfo pk)
        {
            // Skips an empty remainder (the word is absent or is the whole name) and a remainder
            // that is itself a prefix or suffix word.
            if (string.IsNullOrEmpty(conventionName) || _prePostFixes.Contains(conventionName))
            {
                return;
            }
            var tname = pk.Column.Table.MissingFkCompareName;
            if (tname == conventionName)
            {
                // The PK name is only lowercased, not stripped of underscores, so a key column
                // named "Customer_Id" never equals the word "id" here.
                if (pk.Column.Name.ToLower() == prePostFix)
                {
                    AddProposedFk(proposed, suspect, pk, MissingFkMatch.Convention);
                }
            }
            conventionName = GetPluralNameFromSingular(conventionName);
            if (conventionName == null)
            {
                return;
            }
            if (tname == conventionName)
            {
                if (pk.Column.Name.ToLower() == prePostFix)
                {
                    AddProposedFk(proposed, suspect, pk, MissingFkMatch.ConventionPlural);
                }
            }
        }

        /// <summary>
        /// Returns a cached plural for a singular name. A name already in _pluralNames returns
        /// null; this includes a plural input seen before, which on its first call returned itself.
        /// Cache reads happen outside the lock, while provider calls and cache writes happen inside
        /// it.
        /// </summary>
        private string GetPluralNameFromSingular(string conventionName)
        {
            if (_pluralNames.Contains(conventionName))
            {
                return null;
            }
            if (_singularPluralDict.ContainsKey(conventionName))
            {
                return _singularPluralDict[conventionName];
            }
            lock (_pluralizeLock)
            {
                if (PluralizationProvider.IsPlural(conventionName))
                {
                    _pluralNames.Add(conventionName);
                    return conventionName;
                }
                else
                {
                    var plural = PluralizationProvider.Pluralize(conventionName);
                    _pluralNames.Add(plural);
                    _singularPluralDict.Add(conventionName, plural);
                    return plural;
                }
            }
        }

        /// <summary>
        /// Removes a prefix or suffix word from the raw column name, splits the rest into exactly
        /// two words and returns them swapped and lowercased. For example, "idOrderItem" with "id"
        /// gives "OrderItem", then ["Order","Item"], then "itemorder". The prefix test uses the
        /// compare name but the cut uses the raw name.
        /// </summary>
        private string GetRevertedTableNameByConvention(SuspectedColumn suspect, string prePostFix)
        {
            string convName = string.Empty;
            if (suspect.CompareName.StartsWith(prePostFix, StringComparison.Ordinal))
            {
                convName = suspect.Column.Name.Substring(prePostFix.Length);
            }
            else if (suspect.CompareName.EndsWith(prePostFix, StringComparison.Ordinal))
            {
                convName = suspect.Column.Name.Substring(0, suspect.Column.Name.Length - prePostFix.Length);
            }
            if (string.IsNullOrEmpty(convName))
            {
                return string.Empty;
            }
            List<string> words = GetWordsFromString(convName);
            if (words?.Count != 2)
            {
                return string.Empty;
            }
            return (words[1] + words[0]).ToLower();
        }

        /// <summary>
        /// Splits on underscores when present. Otherwise it splits at the single uppercase letter
        /// after the first character. For example, "OrderItem" gives ["Order","Item"], while
        /// "OrderLineItem" or "orderitem" gives null.
        /// </summary>
        private List<string> GetWordsFromString(string name)
        {
            if (name.Contains('_'))
            {
                var wordsUnderscore = name.Split(new[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
                return wordsUnderscore?.ToList();
            }
            int? upperIndex = null;
            for (int i = 1; i < name.Length; i++)
            {
                if (char.IsUpper(name[i]))
                {
                    if (upperIndex != null)
                    {
                        return null;
                    }
                    upperIndex = i;
                }
            }
            if (upperIndex == null)
            {
                return null;
            }
            return new List<string> { name.Substring(0, (int)upperIndex), name.Substring((int)upperIndex) };
        }

        /// <summary>
        /// Tests the start before the end, so "idcustomerid" with "id" becomes "customerid". A name
        /// that neither starts nor ends with the word gives an empty string.
        /// </summary>
        private string GetTableNameByConvention(string suspectName, string prePostFix)
        {
            string convName = string.Empty;
            if (suspectName.StartsWith(prePostFix, StringComparison.Ordinal))
            {
                convName = suspectName.Substring(prePostFix.Length);
            }
            else if (suspectName.EndsWith(prePostFix, StringComparison.Ordinal))
            {
                convName = suspectName.Substring(0, suspectName.Length - prePostFix.Length);
            }
            return convName;
        }

        /// <summary>
        /// Uses a substring test, so the word may appear anywhere in the compare name.
        /// </summary>
        private bool IsHierarchicalMatch(SuspectedColumn suspect)
        {
            foreach (var name in GetHierarchicalNames())
            {
                if (suspect.CompareName.Contains(name))
                {
                    return true;
                }
            }
            return false;
        }

        private List<string> GetHierarchicalNames()
        {
            return new List<string> { "parentid", "parentkey" };
        }

        /// <summary>
        /// Proposes a key when its table's singular compare name ends with the suspect's whole
        /// compare name, skipping the suspect's own table. For example, a column "order" matches
        /// table "SalesOrder". The lookup expects every table in _singularTableName, which
        /// FillSingularTableNames ensures.
        /// </summary>
        private void AnalyzeColumnTableMatches(List<ProposedForeignKey> proposed, SuspectedColumn suspect, PrimaryKeyInfo pk)
        {
            if (suspect.Column.Table == pk.Column.Table)
            {
                return;
            }
            if (_singularTableName[pk.Column.Table.MissingFkCompareName].EndsWith(suspect.CompareName, StringComparison.Ordinal))
            {
                AddProposedFk(proposed, suspect, pk, MissingFkMatch.ColumnTable);
            }
        }

        /// <summary>
        /// Fires when the suspect's compare name equals the PK column's compare name, for example
        /// "customer_id" against a key named "CustomerId".
        /// </summary>
        private void AnalyzeExactMatches(List<ProposedForeignKey> proposed, SuspectedColumn suspect, PrimaryKeyInfo pk)
        {
            if (suspect.CompareName == pk.Column.MissingFkCompareName)
            {
                AddProposedFk(proposed, suspect, pk, MissingFkMatch.Exact);
            }
        }

        /// <summary>
        /// Proposes a key when the suspect's name equals the name of a column already declared as
        /// referencing it. Each distinct declared name is checked once, and names equal to the
        /// lowercased PK column name are skipped.
        /// </summary>
        private void AnalyzeSynonymMatches(List<ProposedForeignKey> proposed, SuspectedColumn suspect, PrimaryKeyInfo pk)
        {
            HashSet<string> checkedFkNames = new HashSet<string>();
            foreach (var fk in pk.ReferencedBy)
            {
                var fkName = fk.MissingFkCompareName;
                if (!checkedFkNames.Contains(fkName))
                {
                    checkedFkNames.Add(fkName);
                    var pkName = pk.Column.Name.ToLower();
                    if (fkName == pkName)
                    {
                        continue;
                    }
                    if (suspect.CompareName == fkName)
                    {
                        AddProposedFk(proposed, suspect, pk, MissingFkMatch.Synonym);
                    }
                }
            }
        }

        /// <summary>
        /// A suspect counts as matched when any proposition uses its column object as the FK,
        /// whatever the match type.
        /// </summary>
        private List<SuspectedColumn> GetNotMachedSuspects(List<ProposedForeignKey> proposed)
        {
            var notMatcheds = new List<SuspectedColumn>();
            foreach (var suspect in Suspects)
            {
                if (proposed.Find(x => x.FkColumn.Column == suspect.Column) == null)
                {
                    notMatcheds.Add(suspect);
                }
            }
            return notMatcheds;
        }

        /// <summary>
        /// Ignores a null key, which happens when no PrimaryKeyInfo could be resolved. Each
        /// proposition gets its own fresh ColumnStats wrappers until FillDataStatsFromCache swaps
        /// in the cached ones.
        /// </summary>
        private void AddProposedFk(List<ProposedForeignKey> proposed, SuspectedColumn suspect, PrimaryKeyInfo pk, MissingFkMatch matchType)
        {
            if (pk == null)
            {
                return;
            }
            var prop = new ProposedForeignKey();
            prop.MatchType = matchType;
            prop.FkColumn = new ColumnStats(suspect.Column);
            prop.PkColumn = new ColumnStats(pk.Column);
            prop.SameTypes = suspect.Column.Type == pk.Column.Type;
            proposed.Add(prop);
        }

        /// <summary>
        /// A table column resolves to its table's entry in PrimaryKeysInfo. A view column resolves,
        /// only when AnalyzeViews is set, to a new PrimaryKeyInfo built on the view's output column
        /// named "id", ignoring case. That entry is not added to PrimaryKeysInfo.
        /// </summary>
        private PrimaryKeyInfo GetPkInfo(ColumnWpfEntity column)
        {
            if (column.Table == null)
            {
                //view
                if (AnalyzeViews)
                {
                    var view = GetViewByOutputColumn(column);
                    if (view == null)
                    {
                        return null;
                    }
                    var id = view.OutputColumnns.Find(x => x.Name.ToLower() == "id");
                    if (id == null)
                    {
                        return null;
                    }
                    PrimaryKeyInfo pkInfo = new PrimaryKeyInfo();
                    pkInfo.Column = id;
                    pkInfo.IsView = true;
                    return pkInfo;
                }
                else
                {
                    return null;
                }
            }
            return GetPkInfo(column.Table);
        }

        /// <summary>
        /// Searches views in order and returns the first whose output columns contain this column
        /// object.
        /// </summary>
        private ViewWpfEntity GetViewByOutputColumn(ColumnWpfEntity column)
        {
            foreach (var view in _db.Views.Values)
            {
                if (view.OutputColumnns.Contains(column))
                {
                    return view;
                }
            }
            return null;
        }

        /// <summary>
        /// Searches all PrimaryKeysInfo entries, checked or not. It returns null for tables left
        /// out by GetPrimaryKeyInfo, such as tables with a composite key or a key that is also a
        /// foreign key.
        /// </summary>
        private PrimaryKeyInfo GetPkInfo(TableWpfEntity table)
        {
            var pkColumn = table.Columns.Values.FirstOrDefault(x => x.IsPrimaryKey);
            return PrimaryKeysInfo.FirstOrDefault(x => x.Column == pkColumn);
        }

        /// <summary>
        /// Looks up the suspect's compare name exactly among the prepared hint names.
        /// </summary>
        private TableWpfEntity GetTableByHint(SuspectedColumn suspect)
        {
            if (_hints.ContainsKey(suspect.CompareName))
            {
                return _hints[suspect.CompareName];
            }
            return null;
        }

        /// <summary>
        /// Groups suspects by compare name and lists the largest groups first.
        /// </summary>
        private List<SuspectsGroup> GetFkGrouppedByColumnName()
        {
            var dict = new Dictionary<string, SuspectsGroup>();
            foreach (var s in Suspects)
            {
                if (dict.ContainsKey(s.CompareName))
                {
                    dict[s.CompareName].Columns.Add(s);
                }
                else
                {
                    dict.Add(s.CompareName, new SuspectsGroup(s));
                }
            }
            return dict.Values.OrderByDescending(x => x.Columns.Count).ToList();
        }

        /// <summary>
        /// Rejects primary keys, declared foreign keys, types outside _validFkTypes, excluded names
        /// and columns of unchecked tables. Columns without a table (view columns) skip the table
        /// check.
        /// </summary>
        private bool BaseNotValidToBeSuspected(ColumnWpfEntity column, string compareName)
        {
            if (column.IsPrimaryKey)
            {
                return true;
            }

            if (column.IsForeignKey)
            {
                return true;
            }

            if (!_validFkTypes.Contains(column.Type))
            {
                return true;
            }

            if (_excludedColumns?.Contains(compareName) == true)
            {
                return true;
            }

            if (column.Table != null &&
            _excludedTables.ContainsKey(column.Table.FullName))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds the name rule to the base rules. The compare name must start or end with a prefix
        /// or suffix word without being exactly one.
        /// </summary>
        private bool IsNotValidToBeSuspected(ColumnWpfEntity column, string compareName)
        {
            if (BaseNotValidToBeSuspected(column, compareName))
            {
                return true;
            }
            
            if (IsNotValidName(compareName))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Adds two rules to the base rules. The compare name must not be exactly a prefix or
        /// suffix word, and it must be the name of some declared referencing column.
        /// </summary>
        private bool IsNotValidToBeSuspectedFromExistingFkName(ColumnWpfEntity column, string compareName, HashSet<string> existingFkNames)
        {
            if (BaseNotValidToBeSuspected(column, compareName))
            {
                return true;
            }

            if (_prePostFixes.Any(x => x == compareName))
            {
                return true;
            }

            if (!existingFkNames.Contains(compareName))
            {
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Returns true for an invalid name. Words are tried in list order: equality makes the name
        /// invalid, and a start or end match makes it valid at the first word that decides. For
        /// example, "customerid" is valid through "id", while "name" matches no word and is
        /// invalid.
        /// </summary>
        private bool IsNotValidName(string name)
        {
            foreach (var str in _prePostFixes)
            {
                if (name == str)
                {
                    return true;
                }
                if (name.StartsWith(str) || name.EndsWith(str))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Builds PrimaryKeysInfo from tables with exactly one primary key column, skipping keys
        /// that are also foreign keys. Each entry lists the columns that declared foreign keys
        /// point from into it. Most-referenced keys come first, and that order decides which entry
        /// wins in PrepareHints.
        /// </summary>
        public void GetPrimaryKeyInfo()
        {
            var pkInfos = new List<PrimaryKeyInfo>();
            foreach (var table in _db.Tables.Values)
            {
                if (table.Columns.Values.Count(x => x.IsPrimaryKey) == 1)
                {
                    foreach (var col in table.Columns.Values)
                    {
                        if (col.IsPrimaryKey && !col.IsForeignKey)
                        {
                            var pkInfo = new PrimaryKeyInfo();
                            pkInfo.Column = col;
                            foreach (var fk in _db.ForeignKeys)
                            {
                                if (fk.EndOneColumn == col)
                                {
                                    pkInfo.ReferencedBy.Add(fk.EndTwoColumn);
                                }
                            }
                            pkInfos.Add(pkInfo);
                        }
                    }
                }
            }
            PrimaryKeysInfo = pkInfos.OrderByDescending(x => x.ReferencedBy.Count).ToList();
        }

        /// <summary>
        /// Removes underscores, trims and lowercases. For example, "Customer_ID " becomes
        /// "customerid". Every name comparison in the analyzer uses this form.
        /// </summary>
        public static string GetCompareName(string name)
        {
            return name.Replace("_", string.Empty).Trim().ToLower();
        }
    }
}
