/*
 * Drives the insert-data screen. It holds the database model loaded for a connection and builds
 * the object tree through a TreeNodeBuilder. It also keeps one detail view model per tree node,
 * keyed by that node's Key, for tables, columns, triggers, custom generators, the global node and
 * the profiling node. Initialize must run first: it sets Database, creates the tree builder, fills
 * the cache from an optional saved configuration, and then builds the tree, the summary and the
 * missing-table list. Check changes flow through CheckedTableChanged and CheckedViewChanged into
 * SelectedTables and SelectedViews, which feed the delete script, the summary, the select-all
 * tri-state and the missing tables, while _isSelectingAll and _isInitializingAllViewModels
 * suppress that work during bulk changes. Profiling runs a SqlProfiler session on a worker thread
 * and shows its analysis as a tree node, and script generation hands this whole view model to an
 * InsertScriptToTextGenerationProcess.
 */
using DataGenerator.Common.Enums;
using DataGenerator.Common.Helper;
using DataGenerator.Entities.Configuration.Columns;
using DataGenerator.Helpers;
using DataGenerator.Processes;
using DataGenerator.Resources.Messages;
using DataGenerator.ViewModel.Columns;
using DataGenerator.ViewModel.Details;
using DataGenerator.ViewModel.Generators.Base;
using DataGenerator.ViewModel.StartUp;
using DataGenerator.Views.Operations;
using SharedComponents.Common;
using SharedComponents.Common.Enums;
using SharedComponents.Common.Extensions;
using SharedComponents.Common.Helpers;
using SharedComponents.Common.Logging;
using SharedComponents.WpfEntities;
using SharedComponents.WpfEntities.Base;
using DataLoaders;
using DataLoaders.Sql;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Collections.Concurrent;

namespace DataGenerator.ViewModel.Operations
{
    /// <summary>
    /// Most setters below run their side effect (tree rebuild, delete script, telemetry) before
    /// raising OnPropertyChanged, so bound controls are notified only after that work has finished.
    /// </summary>
    public class InsertViewModel : BaseViewModel
    {
        #region Constants

        /// <summary>
        /// Row count that PreselectTable writes into a preselected table before checking it; a
        /// preselected view gets no row count.
        /// </summary>
        private const int DEFAULT_NUMBER_OF_ROWS_FOR_PRESELECTED = 10000;
        #endregion


        #region Fields
        /// <summary>
        /// Set by DeselectAllNodes(bool) and consumed by the next SelectedTreeItemChanged call:
        /// when true, one null selection is ignored, so the detail pane keeps its view model while
        /// the tree is cleared and a node is selected again.
        /// </summary>
        private bool _showDetailViewOnDeselect;
        /// <summary>
        /// Remembers that EnableCmdShell already ran; Initialize resets it to false, so a newly
        /// loaded database enables it again on the next profiling start.
        /// </summary>
        private bool _isCmdShellEnabled;
        /// <summary>
        /// Live profiler between StartProfilingAsync and StopProfilingAsync; the finally block of
        /// StopProfilingAsync sets it back to null.
        /// </summary>
        private SqlProfiler _profiler;

        /// <summary>
        /// View returned by GetView, created once and cleared in Initialize so that a newly loaded
        /// database gets a fresh control.
        /// </summary>
        private UserControl _cachedView;

        /// <summary>
        /// True only while SelectAllTables or SelectAllViews loops over every entity. While it is
        /// set, the per-table handlers skip SelectedTables edits, the missing-table and summary
        /// recalculations and the select-all tri-state, and AllTablesSelectedChanged rebuilds that
        /// state once afterwards.
        /// </summary>
        private bool _isSelectingAll;
        /// <summary>
        /// Set as the last step of the constructor. Before that, ReloadTreeData,
        /// OnShowGlobalChanged and the telemetry in several setters do nothing, so the default
        /// values assigned in the constructor cause no tree build and no telemetry.
        /// </summary>
        private bool _isInitialized;
        /// <summary>
        /// True while Initialize builds the detail view model cache, so GetMissingTables and
        /// ReloadTreeSummary return early until every model exists; Initialize calls both again
        /// after clearing it.
        /// </summary>
        private bool _isInitializingAllViewModels;
        /// <summary>
        /// Detail view models keyed by ITreeViewElement.Key, recreated in
        /// CreateCachedDetailVieWModels. Entries are added with Dictionary.Add, so a duplicate key
        /// throws. GetCachedDetailVM uses the indexer and throws for an unknown key, while
        /// GetBaseCachedDetailVM and GetSelectedNodeDetailsVM return null.
        /// </summary>
        private Dictionary<string, BaseDetailViewModel> _cachedDetailVMs;

        /// <summary>
        /// Builds the root nodes and caches grouping elements; it is created in Initialize with
        /// this view model, so every tree operation needs Initialize to have run.
        /// </summary>
        private TreeNodeBuilder _treeBuilder;
        #endregion

        #region Binding Properties

        /// <summary>
        /// Recreated in Initialize for each loaded database.
        /// </summary>
        public PrimaryKeyHelper PkHelper { get; private set; }

        /// <summary>
        /// Exposes the tree builder's element cache; LoadGroupConfiguration restores saved expand
        /// and selection state onto these elements.
        /// </summary>
        public Dictionary<string, ITreeViewElement> CachedGrouppedTablesAndViews
        {
            get { return _treeBuilder.CachedElements; }
        }

        /// <summary>
        /// Holds every TreeSorting value, in the order Enum.GetValues returns them; filled in the
        /// constructor.
        /// </summary>
        public List<TreeSorting> SortingItems { get; set; }

        private TreeSorting _SelectedSorting;
        /// <summary>
        /// Each change rebuilds the tree through ReloadTreeData, which returns immediately while
        /// the constructor is still running.
        /// </summary>
        public TreeSorting SelectedSorting
        {
            get { return _SelectedSorting; }
            set
            {
                _SelectedSorting = value;
                ReloadTreeData();
                OnPropertyChanged("SelectedSorting");
            }
        }

        private bool _SortDesc;
        /// <summary>
        /// The descending flag is kept separate from SelectedSorting; each change rebuilds the tree
        /// the same way.
        /// </summary>
        public bool SortDesc
        {
            get { return _SortDesc; }
            set
            {
                _SortDesc = value;
                ReloadTreeData();
                OnPropertyChanged("SortDesc");
            }
        }

        private bool? _AllTablesSelected;
        /// <summary>
        /// Tri-state select-all value: true checks every table and view, false unchecks them, and
        /// null marks a mixed state. Internal code writes _AllTablesSelected directly so that
        /// AllTablesSelectedChanged, and with it a bulk selection, runs only on an outside
        /// assignment.
        /// </summary>
        public bool? AllTablesSelected
        {
            get { return _AllTablesSelected; }
            set
            {
                _AllTablesSelected = value;
                AllTablesSelectedChanged();
                OnPropertyChanged("AllTablesSelected");
            }
        }

        private bool _UseTruncate;
        /// <summary>
        /// Each change regenerates the delete script from SelectedTables, including the assignment
        /// in the constructor, which is why DeleteVM and SelectedTables are created before it
        /// there.
        /// </summary>
        public bool UseTruncate
        {
            get
            {
                return _UseTruncate;
            }
            set
            {
                _UseTruncate = value;
                DeleteVM.GenerateDeleteScript(SelectedTables);
                OnPropertyChanged("UseTruncate");
            }
        }

        private bool _ShowProfilingResultsGroupped;
        /// <summary>
        /// The tree is rebuilt and telemetry recorded only when profiling results exist; otherwise
        /// the flag is just stored for the next time results are shown.
        /// </summary>
        public bool ShowProfilingResultsGroupped
        {
            get { return _ShowProfilingResultsGroupped; }
            set
            {
                _ShowProfilingResultsGroupped = value;

                if (ProfilingResultTreeNode != null)
                {
                    Telemetry.Feature("ShowProfilingResultsGroupped", TelemetryGroup.Profiler);
                    ReloadTreeData();
                }
                OnPropertyChanged("ShowProfilingResultsGroupped");
            }
        }

        /// <summary>
        /// Set by PreselectTable; it stays null when the name matches no table, including when it
        /// matches a view.
        /// </summary>
        public TableWpfEntity PreselectedTable { get; set; }

        public DefaultsViewModel DefaultValues { get; internal set; }

        /// <summary>
        /// When true, GenerateScriptAsync runs the InsertGenerationProcess already assigned instead
        /// of creating a new text-generation process.
        /// </summary>
        public bool IsGenerateAndExecuteProcessing { get; set; }

        private bool _ExecuteAfterGeneration;
        /// <summary>
        /// Turning this on enables the RemoveScriptAfterExecution option, and turning it off
        /// disables and clears that option, so the dependent check box follows execution.
        /// </summary>
        public bool ExecuteAfterGeneration
        {
            get { return _ExecuteAfterGeneration; }
            set
            {
                _ExecuteAfterGeneration = value;
                IsRemoveScriptAfterExecutionEnabled = value;
                if (!value)
                {
                    RemoveScriptAfterExecution = false;
                }
                OnPropertyChanged("ExecuteAfterGeneration");
            }
        }

        private bool _IsRemoveScriptAfterExecutionEnabled;
        public bool IsRemoveScriptAfterExecutionEnabled
        {
            get { return _IsRemoveScriptAfterExecutionEnabled; }
            set
            {
                _IsRemoveScriptAfterExecutionEnabled = value;
                OnPropertyChanged("IsRemoveScriptAfterExecutionEnabled");
            }
        }

        private bool _RemoveScriptAfterExecution;
        public bool RemoveScriptAfterExecution
        {
            get { return _RemoveScriptAfterExecution; }
            set
            {
                _RemoveScriptAfterExecution = value;
                OnPropertyChanged("RemoveScriptAfterExecution");
            }
        }

        private bool _ShowAutoAndNullabeNSColumns;
        public bool ShowAutoAndNullabeNSColumns
        {
            get { return _ShowAutoAndNullabeNSColumns; }
            set
            {
                _ShowAutoAndNullabeNSColumns = value;
                ReloadTreeData();
                OnPropertyChanged("ShowAutoAndNullabeNSColumns");
            }
        }

        private bool _ShowOnlySelectedAndRequiredColumns;
        public bool ShowOnlySelectedAndRequiredColumns
        {
            get { return _ShowOnlySelectedAndRequiredColumns; }
            set
            {
                _ShowOnlySelectedAndRequiredColumns = value;
                ReloadTreeData();
                OnPropertyChanged("ShowOnlySelectedAndRequiredColumns");
            }
        }

        private bool _ShowTableDetailInfo;
        /// <summary>
        /// The Telemetry.Feature call passes ShowTableDetailInfo, which is read before the backing
        /// field is assigned.
        /// </summary>
        public bool ShowTableDetailInfo
        {
            get { return _ShowTableDetailInfo; }
            set
            {
                if (_isInitialized)
                {
                    Telemetry.Feature("ShowTableDetailInfo", TelemetryGroup.UI, ShowTableDetailInfo);
                }

                _ShowTableDetailInfo = value;
                OnPropertyChanged("ShowTableDetailInfo");
            }
        }

        /// <summary>
        /// Replaced by IsScriptGenerationDataValid and, unless IsGenerateAndExecuteProcessing is
        /// set, by GenerateScriptAsync; its IsExecuting flag is what blocks a second generation
        /// while one is running.
        /// </summary>
        public InsertGenerationProcess InsertGenerationProcess { get; set; }
        public DeleteViewModel DeleteVM { get; set; }

        /// <summary>
        /// Result of the last profiler analysis; null before any analysis and after
        /// DeleteProfilingResults, and several members test it for null before using it.
        /// </summary>
        public ProfilingResultWpfEntity ProfilingResultTreeNode { get; set; }

        public ProfilingResultWpfEntity CachedProfilingResultsWhenReloadingData { get; set; }
        
        /// <summary>
        /// Created in the constructor before ShowGlobal is assigned. Its Key is the cache key of
        /// the GlobalDetailViewModel, and its DisableAllIndexes flag gates IsDisablingIndexes.
        /// </summary>
        public GlobalWpfEntity GlobalTreeNode { get; set; }

        private object _SelectedTreeItem;
        /// <summary>
        /// Assigned by SelectedTreeItemChanged and SelectTreeNode; it can hold any object the tree
        /// reports, not only tree elements.
        /// </summary>
        public object SelectedTreeItem
        {
            get { return _SelectedTreeItem; }
            set
            {
                _SelectedTreeItem = value;
                OnPropertyChanged("SelectedTreeItem");
            }
        }

        private BaseDetailViewModel _DetailsVM;
        /// <summary>
        /// Content of the detail pane; SelectedTreeItemChanged assigns it only when the resolved
        /// model differs from the current one.
        /// </summary>
        public BaseDetailViewModel DetailsVM
        {
            get { return _DetailsVM; }
            set
            {
                this._DetailsVM = value;
                OnPropertyChanged("DetailsVM");
            }
        }

        private bool _IncludeBackup;
        public bool IncludeBackup
        {
            get
            {
                return _IncludeBackup;
            }
            set
            {
                _IncludeBackup = value;
                OnPropertyChanged("IncludeBackup");
            }
        }


        private bool _IncludeDeleteScript;
        public bool IncludeDeleteScript
        {
            get
            {
                return _IncludeDeleteScript;
            }
            set
            {
                _IncludeDeleteScript = value;
                OnPropertyChanged("IncludeDeleteScript");
            }
        }

        private bool _ShowDeleteScript;
        public bool ShowDeleteScript
        {
            get { return _ShowDeleteScript; }
            set
            {
                if (_isInitialized && ShowDeleteScript)
                {
                    Telemetry.Feature("ShowDeleteScript", TelemetryGroup.UI);
                }

                _ShowDeleteScript = value;
                OnPropertyChanged("ShowDeleteScript");
            }
        }

        private string _TreeSummary;
        public string TreeSummary
        {
            get { return _TreeSummary; }
            set
            {
                _TreeSummary = value;
                OnPropertyChanged("TreeSummary");
            }
        }

        /// <summary>
        /// Set in Initialize; most methods read its Tables and Views, so they need Initialize to
        /// have run.
        /// </summary>
        public DatabaseWpfEntity Database { get; set; }

        private bool _ShowTreeSummary;
        public bool ShowTreeSummary
        {
            get { return _ShowTreeSummary; }
            set
            {
                if (_isInitialized)
                {
                    Telemetry.Feature("ShowDeleteScript", TelemetryGroup.UI, ShowTreeSummary);
                }

                _ShowTreeSummary = value;
                OnPropertyChanged("ShowTreeSummary");
            }
        }

        private MissingTableWpfEntity _SelectedMissingTable;
        public MissingTableWpfEntity SelectedMissingTable
        {
            get { return _SelectedMissingTable; }
            set
            {
                _SelectedMissingTable = value;
                OnPropertyChanged("SelectedMissingTable");
            }
        }

        private ObservableCollection<CustomGeneratorInfoWpfEntity> _CustomGeneratorsInfo;
        public ObservableCollection<CustomGeneratorInfoWpfEntity> CustomGeneratorsInfo
        {
            get { return _CustomGeneratorsInfo; }
            set
            {
                _CustomGeneratorsInfo = value;
                OnPropertyChanged("CustomGeneratorsInfo");
            }
        }

        private List<ViewWpfEntity> _SelectedViews;
        public List<ViewWpfEntity> SelectedViews
        {
            get { return _SelectedViews; }
            set
            {
                _SelectedViews = value;
                OnPropertyChanged("SelectedViews");
            }

        }

        private List<TableWpfEntity> _SelectedTables;
        /// <summary>
        /// The list instance is edited in place (Clear, Add, AddRange, Remove) rather than
        /// replaced, so those edits raise no SelectedTables change notification.
        /// </summary>
        public List<TableWpfEntity> SelectedTables
        {
            get { return _SelectedTables; }
            set
            {
                _SelectedTables = value;
                OnPropertyChanged("SelectedTables");
            }
        }

        private bool _ShowGlobal;
        /// <summary>
        /// Shows or hides the global node through OnShowGlobalChanged, which does nothing until
        /// construction has finished.
        /// </summary>
        public bool ShowGlobal
        {
            get { return _ShowGlobal; }
            set
            {
                if (_isInitialized)
                {
                    Telemetry.Feature("ShowGlobal", TelemetryGroup.UI, ShowGlobal);
                }

                _ShowGlobal = value;
                OnShowGlobalChanged();
                OnPropertyChanged("ShowGlobal");
            }
        }

        private bool _ShowDbExplorerSearch;
        public bool ShowDbExplorerSearch
        {
            get { return _ShowDbExplorerSearch; }
            set
            {
                if (_isInitialized)
                {
                    Telemetry.Feature("ShowDbExplorerSearch", TelemetryGroup.UI, ShowDbExplorerSearch);
                }

                _ShowDbExplorerSearch = value;
                OnPropertyChanged("ShowDbExplorerSearch");
            }
        }

        private string _DbExplorerSearch;
        /// <summary>
        /// Each change rebuilds the whole tree with the new search text.
        /// </summary>
        public string DbExplorerSearch
        {
            get { return _DbExplorerSearch; }
            set
            {
                _DbExplorerSearch = value;
                ReloadTreeData();
                OnPropertyChanged("DbExplorerSearch");
            }
        }

        private bool _ShowFullNames;
        /// <summary>
        /// Rewrites DisplayName on every table and view, so it needs Database. The constructor does
        /// not assign it, and Initialize calls OnShowFullNamesChanged itself once Database is set.
        /// </summary>
        public bool ShowFullNames
        {
            get { return _ShowFullNames; }
            set
            {
                if (_isInitialized)
                {
                    Telemetry.Feature("ShowFullNames", TelemetryGroup.UI, ShowFullNames);
                }

                _ShowFullNames = value;
                OnShowFullNamesChanged();
                OnPropertyChanged("ShowFullNames");
            }
        }

        private bool _ShowSchema;
        /// <summary>
        /// Like the other display toggles, a change rebuilds the tree and, after construction,
        /// records the new state in telemetry.
        /// </summary>
        public bool ShowSchema
        {
            get { return _ShowSchema; }
            set
            {
                if (_isInitialized)
                {
                    Telemetry.Feature("ShowSchema", TelemetryGroup.UI, ShowSchema);
                }

                _ShowSchema = value;
                ReloadTreeData();
                OnPropertyChanged("ShowSchema");
            }
        }

        private bool _ShowViews;
        public bool ShowViews
        {
            get { return _ShowViews; }
            set
            {
                if (_isInitialized)
                {
                    Telemetry.Feature("ShowViews", TelemetryGroup.UI, ShowViews);
                }

                _ShowViews = value;
                ReloadTreeData();
                OnPropertyChanged("ShowViews");
            }
        }

        private bool _GroupTablesAndViews;
        /// <summary>
        /// Switches the tree between grouped and ungrouped layout by rebuilding it.
        /// </summary>
        public bool GroupTablesAndViews
        {
            get { return _GroupTablesAndViews; }
            set
            {
                if (_isInitialized)
                {
                    Telemetry.Feature("GroupTablesAndViews", TelemetryGroup.UI, GroupTablesAndViews);
                }

                _GroupTablesAndViews = value;
                ReloadTreeData();
                OnPropertyChanged("GroupTablesAndViews");
            }
        }

        private ObservableCollection<ITreeViewElement> _TreeNodes;
        /// <summary>
        /// Root nodes returned by TreeNodeBuilder.BuildTree, replaced as a whole on each
        /// ReloadTreeData; the recursive selection helpers start from these roots.
        /// </summary>
        public ObservableCollection<ITreeViewElement> TreeNodes
        {
            get { return _TreeNodes; }
            set
            {
                _TreeNodes = value;
                OnPropertyChanged("TreeNodes");
            }
        }

        private List<MissingTableWpfEntity> _MissingTables;
        /// <summary>
        /// Tables that selected tables or checked views depend on but that are not checked; null
        /// when SelectedTables is null.
        /// </summary>
        public List<MissingTableWpfEntity> MissingTables
        {
            get { return _MissingTables; }
            set
            {
                _MissingTables = value;
                OnPropertyChanged("MissingTables");
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// The order of assignments matters. Collections and DeleteVM exist before UseTruncate,
        /// whose setter uses them, and GlobalTreeNode exists before ShowGlobal. _AllTablesSelected
        /// is written to the field so no bulk deselect runs, and _isInitialized is set last so the
        /// setters here neither build the tree nor log telemetry.
        /// </summary>
        public InsertViewModel()
            : base()
        {
            SelectedViews = new List<ViewWpfEntity>();
            SelectedTables = new List<TableWpfEntity>();
            CustomGeneratorsInfo = new ObservableCollection<CustomGeneratorInfoWpfEntity>();
            DeleteVM = new DeleteViewModel();

            UseTruncate = true;
            ExecuteAfterGeneration = true;
            IncludeDeleteScript = false;

            ShowSchema = false;
            ShowTreeSummary = true;

            GroupTablesAndViews = false;
            ShowViews = true;
            ShowDbExplorerSearch = true;
            GlobalTreeNode = new GlobalWpfEntity();
            ShowGlobal = true;
            ShowProfilingResultsGroupped = true;
            ShowAutoAndNullabeNSColumns = true;
            ShowTableDetailInfo = true;
            _AllTablesSelected = false;

            // Enum.GetValues returns the values ordered by their numeric value, so the lowest
            // TreeSorting member becomes the default sort.
            SortingItems = ((TreeSorting[])Enum.GetValues(typeof(TreeSorting))).ToList();
            SelectedSorting = SortingItems.First();

            _isInitialized = true;
        }

        #endregion

        #region Methods
        /// <summary>
        /// Reuses one control across calls; Initialize clears the cache so the next call creates it
        /// again.
        /// </summary>
        public override UserControl GetView()
        {
            if (_cachedView == null)
            {
                _cachedView = base.GetView();
            }
            return _cachedView;
        }

        /// <summary>
        /// Asks the user first and stops if declined, then switches the generator of every eligible
        /// column of the table to duplicate existing data.
        /// </summary>
        public void ConfigureTableToReuseExistingData(TableWpfEntity table)
        {
            if (!ConfirmReuseData(table))
            {
                return;
            }

            ConfigureColumnToDuplicateExstingData(table.Columns.Values);
        }

        /// <summary>
        /// Requires the profiling licence. IsProfiling is raised first and earlier results are
        /// dropped; then, on a worker thread, the command shell is enabled at most once per
        /// Initialize and a SqlProfiler session is started. Any exception resets IsProfiling and is
        /// shown to the user.
        /// </summary>
        public async Task StartProfilingAsync()
        {
            if (!CheckLicenceWithMessage(LicenceManager.DgProfiling))
            {
                return;
            }

            try
            {
                MainWindowViewModel.Instance.IsProfiling = true;

                // Options are built on the calling thread before Task.Run, from the current
                // connection string and the configured traces path.
                ProfilerOptionsWpfEntity options = GetProfilingOptions();

                DeleteProfilingResults();

                await Task.Run(() =>
                {
                    EnableCmdShell();
                    _profiler = new SqlProfiler(options);
                    _profiler.StartSession();
                });
            }
            catch (Exception ex)
            {
                MainWindowViewModel.Instance.IsProfiling = false;
                ShowError(ex, TelemetryGroup.Profiler);
            }
        }

        /// <summary>
        /// Stops and analyzes the session on a worker thread, then, after the await, logs telemetry
        /// and puts the result node into the tree. Errors are shown, and the finally block always
        /// releases the profiler and clears the analyzing flag.
        /// </summary>
        public async Task StopProfilingAsync()
        {
            try
            {
                MainWindowViewModel.Instance.IsProfiling = false;

                MainWindowViewModel.Instance.IsAnalyzingProfilerResults = true;

                await Task.Run(() =>
                {
                    _profiler.StopSession();

                    // The result is assigned on the worker thread; the tree and the detail model
                    // are only touched after the await, in ManageProfilingResultsInTreeView.
                    ProfilingResultTreeNode = _profiler.AnalyzeSession(Database);
                });

                LogProfilingTelemetry();

                ManageProfilingResultsInTreeView();
            }
            catch (Exception ex)
            {
                ShowError(ex, TelemetryGroup.Profiler);
            }
            finally
            {
                _profiler = null;
                MainWindowViewModel.Instance.IsAnalyzingProfilerResults = false;
            }
        }


        /// <summary>
        /// Caches a detail model for the new generator (Add throws if its Key is already present),
        /// clears the selection on every other node and rebuilds the tree so the generator appears.
        /// </summary>
        public void AddNewCustomGeneratorToCache(CustomGeneratorInfoWpfEntity cgInfo)
        {
            CreateAndCacheCustomGeneratorDetailViewModel(cgInfo);
            DeselectAllBeside(TreeNodes, cgInfo);
            ReloadTreeData();
        }

        /// <summary>
        /// Returns true when there is nothing to remove or the user confirmed the removal, and
        /// false when the user declined, in which case the results stay.
        /// </summary>
        public bool RemoveProfilingResults()
        {
            if (ProfilingResultTreeNode == null)
            {
                return true;
            }

            if (MessageManager.ShowConfirmation(Messages.QuestionRemoveProfilingResults, string.Empty))
            {
                DeleteProfilingResults();

                return true;
            }

            return false;
        }

        /// <summary>
        /// Removes the generator from its table's list, from the detail cache and from the table's
        /// generator tree nodes; the tree itself is not rebuilt here.
        /// </summary>
        public void DeleteCustomGenerator(CustomGeneratorInfoWpfEntity cgInfo)
        {
            cgInfo.Table.CustomGeneratorsList.CustomGenerators.Remove(cgInfo);
            _cachedDetailVMs.Remove(cgInfo.Key);
            cgInfo.Table.CustomGeneratorsList.TreeNodes.Remove(cgInfo);
        }

        /// <summary>
        /// Is fired on load of tree to construct the tree
        /// also calls after selecting item different tree sorting
        /// </summary>
        public void ReloadTreeData()
        {
            // Skips the setter calls made during construction; the tree can only be built once
            // Initialize has created _treeBuilder.
            if (!_isInitialized)
            {
                return;
            }

            // Replaces the root collection; the setter's change notification makes the bound tree
            // show the new nodes.
            TreeNodes = _treeBuilder.BuildTree();
        }

        /// <summary>
        /// Keeps the current selection while generator nodes are reordered: it remembers the
        /// selected node, clears selection with the flag that makes SelectedTreeItemChanged ignore
        /// the resulting null, recalculates the order and then selects the same node again by Key.
        /// </summary>
        public void ReloadCustomGeneratorListNodesWithoutReloadingView(TableWpfEntity table)
        {
            ITreeViewElement selectedNode = this.SelectedTreeItem as ITreeViewElement;

            DeselectAllNodes(true);

            _treeBuilder.RecalculateCustomGeneratorsLocalOrder(table);

            SelectNode(selectedNode);
        }

        /// <summary>
        /// The cached ProfilingResultsDetailViewModel keeps its last Results until the next
        /// analysis replaces them.
        /// </summary>
        public void DeleteProfilingResults()
        {
            ProfilingResultTreeNode = null;

            _treeBuilder.ShowProfilingResults(showResults: false);
        }

        /// <summary>
        /// Every root is collapsed recursively, but only the roots lose their selection; deeper
        /// nodes keep theirs.
        /// </summary>
        public void CollapseAll()
        {
            foreach (ITreeViewElement item in TreeNodes)
            {
                CollapseNode(item, true);
            }
        }

        /// <summary>
        /// Recursive calls pass false, so unselectRoot affects only the node it was called with.
        /// </summary>
        public void CollapseNode(ITreeViewElement node, bool unselectRoot)
        {
            node.IsExpanded = false;
            if (unselectRoot)
            {
                node.IsSelected = false;
            }

            if (node.TreeNodes == null)
            {
                return;
            }

            foreach (ITreeViewElement item in node.TreeNodes)
            {
                CollapseNode(item, false);
            }
        }

        /// <summary>
        /// A null node is ignored; otherwise the first node whose Key matches, searched
        /// depth-first, is marked selected.
        /// </summary>
        public void SelectNode(ITreeViewElement selectedNode)
        {
            if (selectedNode == null)
            {
                return;
            }

            SelectNode(TreeNodes, selectedNode);
        }

        /// <summary>
        /// Depth-first search that checks a node before its children and returns the first selected
        /// node, or null when none is selected.
        /// </summary>
        public ITreeViewElement GetSelectedNode()
        {
            return GetSelectedNode(TreeNodes);
        }

        /// <summary>
        /// Stores the flag for SelectedTreeItemChanged before clearing selection, because clearing
        /// can make the tree report a null selection.
        /// </summary>
        public void DeselectAllNodes(bool showDetailViewOnDeselect)
        {
            _showDetailViewOnDeselect = showDetailViewOnDeselect;
            DeselectAllNodes(TreeNodes);
        }

        /// <summary>
        /// Receives the tree's new selection. A null that follows a flagged deselect is ignored
        /// once; any other call clears the flag. The detail model is taken from the cache by Key,
        /// or created fresh for keyless nodes, and DetailsVM changes only when that model differs.
        /// </summary>
        public void SelectedTreeItemChanged(object newValue)
        {
            if (_showDetailViewOnDeselect && newValue == null)
            {
                _showDetailViewOnDeselect = false;
                return;
            }
            _showDetailViewOnDeselect = false;

            SelectedTreeItem = newValue;
            BaseDetailViewModel detailsVM = GetSelectedNodeDetailsVM(newValue);

            if (detailsVM == DetailsVM)
            {
                return;
            }

            DetailsVM = detailsVM;
        }

        /// <summary>
        /// Only foreign-key columns can change which referenced tables are missing, since checking
        /// decides whether a nullable FK counts in IsRequiredFK; other columns only refresh the
        /// table's extra info.
        /// </summary>
        public void CheckedColumnChanged(ColumnWpfEntity column)
        {
            if (column.IsForeignKey)
            {
                GetMissingTables();
            }

            column.Table.RefreshAdditionalInfo();
        }

        /// <summary>
        /// A trigger's check state changes the trigger counts in the summary line.
        /// </summary>
        public void CheckedTriggerChanged(TriggerWpfEntity trigger)
        {
            ReloadTreeSummary();
            trigger.Table.RefreshAdditionalInfo();
        }

        /// <summary>
        /// Returns cached models in the same order as the columns; a column without a cache entry
        /// makes the indexer throw.
        /// </summary>
        public List<ColumnDetailViewModel> GetCachedColumnVM(List<ColumnWpfEntity> columns)
        {
            List<ColumnDetailViewModel> result = new List<ColumnDetailViewModel>();
            foreach (var item in columns)
            {
                ColumnDetailViewModel columnVM = GetCachedColumnVM(item);
                result.Add(columnVM);
            }
            return result;
        }

        /// <summary>
        /// Matches a table by FullName first and falls back to a view; when neither matches,
        /// nothing changes. The match is checked, expanded and selected without clearing other
        /// selections, its check handler runs, and then the tree is filtered to selected nodes with
        /// a footer warning.
        /// </summary>
        public void PreselectTable(string fullTableName)
        {
            if (string.IsNullOrEmpty(fullTableName))
            {
                return;
            }

            PreselectedTable = Database.Tables.Values.FirstOrDefault(x => x.FullName == fullTableName);

            if (PreselectedTable == null)
            {
                ViewWpfEntity view = Database.Views.Values.FirstOrDefault(x => x.FullName == fullTableName);
                if (view != null)
                {
                    view.IsChecked = true;
                    view.IsExpanded = true;
                    SelectTreeNode(view, false);
                    CheckedViewChanged(view);
                    ShowOnlySelectedNodesForPreselectedTable();
                }
            }
            else
            {
                // The row count is set before the check mark; with the handler wired in
                // Initialize, this change makes every column and custom generator of the table
                // recalculate.
                PreselectedTable.NumberOfRows = DEFAULT_NUMBER_OF_ROWS_FOR_PRESELECTED;
                PreselectedTable.IsChecked = true;
                PreselectedTable.IsExpanded = true;

                SelectTreeNode(PreselectedTable, false);
                CheckedTableChanged(PreselectedTable);
                ShowOnlySelectedNodesForPreselectedTable();
            }
        }

        /// <summary>
        /// Optionally clears every selection, marks the node selected, assigns SelectedTreeItem
        /// directly rather than through SelectedTreeItemChanged, and asks the view to scroll to it
        /// when the view is an InsertView.
        /// </summary>
        public void SelectTreeNode(ITreeViewElement node, bool deselectOtherNodes = true)
        {
            if (deselectOtherNodes)
            {
                DeselectAllNodes(TreeNodes);
            }

            if (node != null)
            {
                node.IsSelected = true;
            }

            SelectedTreeItem = node;

            (View as InsertView)?.GotoToSelectedTable();
        }

        /// <summary>
        /// Null input yields null; an unknown Key throws KeyNotFoundException; a cached model of a
        /// different type yields null through the as cast.
        /// </summary>
        public T GetCachedDetailVM<T>(ITreeViewElement detailEntity)
            where T : BaseDetailViewModel
        {
            if (detailEntity == null)
            {
                return null;
            }

            return _cachedDetailVMs[detailEntity.Key] as T;
        }

        /// <summary>
        /// Variant that does not throw: an unknown Key returns null. detailEntity itself must not
        /// be null.
        /// </summary>
        public BaseDetailViewModel GetBaseCachedDetailVM(ITreeViewElement detailEntity)
        {
            if (!_cachedDetailVMs.ContainsKey(detailEntity.Key))
            {
                return null;
            }

            return _cachedDetailVMs[detailEntity.Key];
        }

        public ColumnDetailViewModel GetCachedColumnVM(ColumnWpfEntity column)
        {
            return GetCachedDetailVM<ColumnDetailViewModel>(column);
        }

        /// <summary>
        /// Creates a fresh generation process so validation sees the current settings; the process
        /// stays assigned, and GenerateScriptAsync reuses it when IsGenerateAndExecuteProcessing is
        /// true.
        /// </summary>
        public bool IsScriptGenerationDataValid()
        {
            InsertGenerationProcess = new InsertScriptToTextGenerationProcess(this);

            return InsertGenerationProcess.Validator.ValidateAndShow();
        }

        /// <summary>
        /// Refuses to start while the previous process reports IsExecuting, and shows an error
        /// instead.
        /// </summary>
        public async Task GenerateScriptAsync()
        {
            if (InsertGenerationProcess?.IsExecuting == true)
            {
                ShowError(Messages.ErrorPreviousProcessIsStillExecuting);
                return;
            }
            if (!IsGenerateAndExecuteProcessing)
            {
                InsertGenerationProcess = new InsertScriptToTextGenerationProcess(this);
            }
            await InsertGenerationProcess.ExecuteAsync();
        }

        /// <summary>
        /// Reloads the current identity values from the database into Database, then pushes them
        /// into the detail model of every identity column.
        /// </summary>
        public async Task RefreshCurrentIdentityAsync()
        {
            await DataLoader.RefreshCurrentIdentity(Database);
            RefreshIdentityValuesInGenerators();
        }


        /// <summary>
        /// Must run before any member that uses Database or the tree. It sets up the database,
        /// helpers and display names, then builds the cache from config with summary and
        /// missing-table work suppressed. Afterwards it builds the tree, summary and missing tables
        /// once, wires row-count change handlers and clears the initialization data cache.
        /// </summary>
        public void Initialize(Entities.SaveConfigurationEntity config, DatabaseWpfEntity database)
        {
            Database = database;
            PkHelper = new PrimaryKeyHelper(database);
            OnShowFullNamesChanged();
            _isInitializingAllViewModels = true;
            _cachedView = null;
            _treeBuilder = new TreeNodeBuilder(this);
            _isCmdShellEnabled = false;

            // Saved ribbon and settings are applied before the detail models are built; a null
            // config leaves the current ones in place.
            if (config != null)
            {
                ConfigurationDataManager manager = new ConfigurationDataManager();
                manager.SetRibbonConfiguration(config.Ribbon);
                manager.SetSettingsConfiguration(config.Settings);
            }

            CreateCachedDetailVieWModels(config);
            _isInitializingAllViewModels = false;
            ReloadTreeData();

            ReloadTreeSummary();
            GetMissingTables();

            // Wired only after the cache exists, because the handler looks up the cached model of
            // every column and custom generator.
            BindToNumberOfRowsChange();

            InitializationDbDataCache.CleanCache();
        }

        /// <summary>
        /// Merges two sources: the required FK targets of SelectedTables, and the unchecked base
        /// tables of each checked view in SelectedViews. Each missing table appears once, with
        /// every table or view that needs it in Parents. Example: view V over tables A and B with
        /// only A checked gives one entry for B, whose parent is V.
        /// </summary>
        public void GetMissingTables()
        {
            if (_isSelectingAll || _isInitializingAllViewModels)
            {
                return;
            }

            if (SelectedTables == null)
            {
                MissingTables = null;
                return;
            }

            List<MissingTableWpfEntity> missingTables = GetMissingRelatedTables(SelectedTables);

            foreach (var view in SelectedViews)
            {
                if (!view.IsChecked)
                {
                    continue;
                }

                foreach (ViewTableWpfEntity viewTable in view.Tables.Values)
                {
                    if (viewTable.Table.IsChecked)
                    {
                        continue;
                    }

                    // Reuses an entry created from an FK, so a table needed by both an FK and a
                    // view is listed only once.
                    MissingTableWpfEntity missingTable = missingTables.Find(x => x.Table == viewTable.Table);

                    if (missingTable == null)
                    {
                        missingTable = new MissingTableWpfEntity(viewTable.Table);
                        missingTables.Add(missingTable);
                    }

                    if (!missingTable.Parents.Contains(view))
                    {
                        missingTable.Parents.Add(view);
                    }
                }
            }

            MissingTables = missingTables;
        }

        public DataGeneratorWpfEntity GetDataGeneratorInfo()
        {
            return new DataGeneratorWpfEntity()
            {
                DataBase = Database,
            };
        }

        /// <summary>
        /// Checking a view expands it and checks its base tables and their used columns; unchecking
        /// collapses it and releases tables that no other selected view uses. Both paths then
        /// update the select-all state and the summary.
        /// </summary>
        public void CheckedViewChanged(ViewWpfEntity view)
        {
            if (view.IsChecked == true)
            {
                view.IsExpanded = true;
                MoveToSelectedViews(view);
            }
            else
            {
                CollapseNode(view, false);
                RemoveFromSelectedViews(view);
            }

            ManageStateOfSelectAllTables();

            ReloadTreeSummary();
        }

        /// <summary>
        /// Profiling and view tree nodes wrap a real TableWpfEntity, so their check is handled as
        /// the underlying table's; these two handlers, unlike CheckedTableChanged, do not reload
        /// the summary.
        /// </summary>
        public void CheckedProfilingTableChanged(ProfilingTableWpfEntity profilingTable)
        {
            ManageChangeOfCheckedTable(profilingTable.Table);

            if (!profilingTable.Table.IsChecked)
            {
                CollapseNode(profilingTable, false);
            }
        }

        public void CheckedViewTableChanged(ViewTableWpfEntity viewTable)
        {
            ManageChangeOfCheckedTable(viewTable.Table);

            if (!viewTable.Table.IsChecked)
            {
                CollapseNode(viewTable, false);
            }
        }

        /// <summary>
        /// Updates the selection lists, collapses the node when it is unchecked and refreshes the
        /// summary counts.
        /// </summary>
        public void CheckedTableChanged(TableWpfEntity table)
        {
            ManageChangeOfCheckedTable(table);
          
            if (!table.IsChecked)
            {
                CollapseNode(table, false);
            }

            ReloadTreeSummary();
        }

        /// <summary>
        /// Applies the filter and collapses the profiling node before the rebuild, so the rebuilt
        /// tree already reflects both.
        /// </summary>
        public void ShowOnlySelectedTablesAndViews(bool onlySelected)
        {
            _treeBuilder.FilterOnlySelectedTables(onlySelected);
            _treeBuilder.CollapseProfilingNode();
            ReloadTreeData();
        }

        /// <summary>
        /// Walks the list from the end because each RemoveFromMissingTables call removes an entry
        /// from MissingTables.
        /// </summary>
        public void AddAllMissingTables()
        {
            for (int i = MissingTables.Count - 1; i >= 0; i--)
            {
                RemoveFromMissingTables(MissingTables[i]);
            }
            ReloadTreeData();
            ReloadTreeSummary();
        }

        /// <summary>
        /// Checks one missing table, then rebuilds the tree and the summary.
        /// </summary>
        public void AddSelectedMissingTables(MissingTableWpfEntity missingTable)
        {
            if (missingTable == null)
            {
                return;
            }

            RemoveFromMissingTables(missingTable);

            ReloadTreeData();
            ReloadTreeSummary();
        }


        /// <summary>
        /// Refuses when any missing table is needed by a view, because entries created from views
        /// carry no foreign keys. Otherwise it switches every FK column that points at a missing
        /// table to reuse existing data and recalculates the list.
        /// </summary>
        public void ReuseAllExistingFkDataForMissingTables()
        {
            if (!ValidateMissingTablesReuseExistingFkDataOnlyForTables(MissingTables))
            {
                return;
            }

            List<ForeignKeyWpfEntity> fks = MissingTables?.SelectMany(x => x.Fks).ToList();

            ReuseExistingDataForFks(fks);
        }

        /// <summary>
        /// Same as ReuseAllExistingFkDataForMissingTables, for a single entry; a null entry is
        /// ignored.
        /// </summary>
        public void ReuseExistingFkDataForMissingTable(MissingTableWpfEntity missingTable)
        {
            if (missingTable == null)
            {
                return;
            }

            if (!ValidateMissingTablesReuseExistingFkDataOnlyForTables(new List<MissingTableWpfEntity>() { missingTable }))
            {
                return;
            }

            ReuseExistingDataForFks(missingTable.Fks);
        }

        /// <summary>
        /// Looks the table up by FullName in Database.Tables, where an unknown name throws, and
        /// selects it, clearing other selections.
        /// </summary>
        public void GoToSelectedMissingTable(MissingTableWpfEntity missingTable)
        {
            if (missingTable == null)
            {
                return;
            }

            TableWpfEntity table = Database.Tables[missingTable.Table.FullName];

            SelectTreeNode(table);
        }

        /// <summary>
        /// Example: 3 of 10 tables checked, 1 of 2 views checked, 2 of 5 triggers checked, with
        /// tables in schemas dbo and sales, gives "Tables: 3/10    Views: 1/2    Triggers: 2/5
        /// Schemas: 2".
        /// </summary>
        public void ReloadTreeSummary()
        {
            if (_isSelectingAll || _isInitializingAllViewModels)
            {
                return;
            }

            HashSet<string> schemes = new HashSet<string>();
            int countCheckedTables = 0;
            int countCheckedViews = 0;
            int countTriggers = 0;
            int countCheckedTriggers = 0;

            foreach (TableWpfEntity table in Database.Tables.Values)
            {
                if (table.IsChecked)
                {
                    countCheckedTables++;                    
                }

                // Schemas are counted over all tables, checked or not; views add none.
                if (!schemes.Contains(table.Schema))
                {
                    schemes.Add(table.Schema);
                }

                countTriggers += table.TriggersList.Triggers.Count;

                countCheckedTriggers += table.TriggersList.Triggers.Count(t => t.IsChecked);
            }

            countCheckedViews = Database.Views.Values.Count(v => v.IsChecked);

            string result = string.Format("Tables: {0}/{1}    ", countCheckedTables, Database.Tables.Count);
            result += string.Format("Views: {0}/{1}    ", countCheckedViews, Database.Views.Count);
            result += string.Format("Triggers: {0}/{1}    ", countCheckedTriggers, countTriggers);
            result += string.Format("Schemas: {0}", schemes.Count);

            TreeSummary = result;
        }

        /// <summary>
        /// True only when the global option is on and at least one selected table has an index that
        /// qualifies.
        /// </summary>
        public bool IsDisablingIndexes()
        {
            if (!GlobalTreeNode.DisableAllIndexes)
            {
                return false;
            }

            return GetAllIndexesToDisable().Count > 0;
        }

        /// <summary>
        /// Keeps indexes of SelectedTables that are enabled and are not primary-key, unique or
        /// unique-constraint indexes, and whose type is nonclustered, nonclustered columnstore,
        /// nonclustered hash or XML; other index types are left alone.
        /// </summary>
        public List<IndexHelperDto> GetAllIndexesToDisable()
        {            
            List<IndexType> allowedIndexTypes = GetIndexTypesAllowedToDisable();

            List<IndexHelperDto> result = new List<IndexHelperDto>();
            // only not disabled indexes
            foreach (TableWpfEntity table in SelectedTables)
            {
                List<IndexHelperDto> indexes = table.Indexes
                  .Where(i => !i.IsDisabled && !i.IsPrimaryKey && !i.IsUnique && !i.IsUniqueConstraint && allowedIndexTypes.Contains(i.IndexType))
                  .Select(i => new IndexHelperDto()
                  {
                      Index = i.Name,
                      TableFullName = i.Table.FullName
                  })
                  .ToList();

                result.AddRange(indexes);                    
            }

            return result;
        }

        /// <summary>
        /// Returns true at the first checked column of a selected table whose cached model is a
        /// BinaryViewModel with ReuseAndGenerateOnUpdate set; other column models give null from
        /// the as cast and are skipped.
        /// </summary>
        public bool IsReusingBinaries()
        {
            foreach (var table in SelectedTables)
            {
                foreach (ColumnWpfEntity col in table.Columns.Values)
                {
                    if (col.IsChecked)
                    {
                        BinaryViewModel vm = GetCachedDetailVM<BinaryViewModel>(col);
                        if (vm != null && vm.ReuseAndGenerateOnUpdate == true)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Filters the tree to selected nodes and shows a footer warning explaining why the tree is
        /// filtered.
        /// </summary>
        private void ShowOnlySelectedNodesForPreselectedTable()
        {
            ShowOnlySelectedTablesAndViews(true);
            MainWindowViewModel.Instance.FooterManager.ShowMessage(Messages.InfoPreselectedTableFilteredResults, FooterInfoType.WARNING, true, true);
        }

        /// <summary>
        /// Needs ProfilingResultTreeNode to be set, so it is called only after a successful
        /// analysis.
        /// </summary>
        private void LogProfilingTelemetry()
        {
            TelemetryData properties = new TelemetryData("Duration", ProfilingResultTreeNode.Duration.Format());
            properties.Add("Tables", ProfilingResultTreeNode.NumberOfUniqueTables);
            properties.Add("NotAnalyzed", ProfilingResultTreeNode.NumberOfNotAnalyzedCompletly);
            properties.Add("Statements", ProfilingResultTreeNode.NumberOfQueryStatements);
            properties.Add("QueryGroups", ProfilingResultTreeNode.NumberOfQueryGroups);

            Telemetry.Feature("SessionEnd", TelemetryGroup.Profiler, properties);
        }

        /// <summary>
        /// Subscribes to every table of the current database once per Initialize call.
        /// </summary>
        private void BindToNumberOfRowsChange()
        {
            foreach (TableWpfEntity table in Database.Tables.Values)
            {
                table.PropertyChanged += Table_PropertyChanged;
            }
        }

        /// <summary>
        /// Reacts only to NumberOfRows: each column generator and custom generator of the table
        /// recalculates its values. Every column and custom generator must have a cached model,
        /// because GetCachedDetailVM throws for an unknown key.
        /// </summary>
        private void Table_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "NumberOfRows")
            {
                TableWpfEntity table = sender as TableWpfEntity;

                foreach (var column in table.Columns.Values)
                {
                    this.GetCachedColumnVM(column).GeneratorManager.RecalculateNumberOfRows();
                }

                foreach (var cg in table.CustomGeneratorsList.CustomGenerators)
                {
                    this.GetCachedDetailVM<CustomGeneratorDetailViewModel>(cg).OnTableNumberOfRowsChanged();
                }
            }
        }

        /// <summary>
        /// Reads the connection string and traces path at call time.
        /// </summary>
        private static ProfilerOptionsWpfEntity GetProfilingOptions()
        {
            return new ProfilerOptionsWpfEntity()
            {
                ConnectionString = Settings.Connection.ConnectionString,
                TracesPath = ScriptHelper.GetProfilingTracesPath()
            };
        }

        /// <summary>
        /// Recursively clears IsSelected on every node; null child collections end the recursion.
        /// </summary>
        private void DeselectAllNodes(IEnumerable<ITreeViewElement> nodes)
        {
            if (nodes == null)
            {
                return;
            }

            foreach (var item in nodes)
            {
                item.IsSelected = false;
                DeselectAllNodes(item.TreeNodes);
            }
        }

        /// <summary>
        /// Null is the mixed state and must not start a bulk change. Because per-table handlers
        /// skip SelectedTables while _isSelectingAll is set, the list is rebuilt here from all
        /// tables, or cleared, after both loops, and then the delete script, missing tables and
        /// summary follow.
        /// </summary>
        private void AllTablesSelectedChanged()
        {
            if (!AllTablesSelected.HasValue)
            {
                return;
            }

            SelectAllTables(AllTablesSelected.Value);
            SelectAllViews(AllTablesSelected.Value);

            if (AllTablesSelected.Value)
            {
                SelectedTables.Clear();
                SelectedTables.AddRange(Database.Tables.Values);
            }
            else
            {
                SelectedTables.Clear();
            }

            DeleteVM.GenerateDeleteScript(SelectedTables);
            GetMissingTables();

            ReloadTreeSummary();
        }

        /// <summary>
        /// The flag is set only after EnableCmdShell returns, so a failed attempt is tried again on
        /// the next profiling start.
        /// </summary>
        private void EnableCmdShell()
        {
            if (_isCmdShellEnabled)
            {
                return;
            }

            using (ExecutionDal modifyDal = new ExecutionDal(Settings.Connection.ConnectionString))
            {
                modifyDal.EnableCmdShell(); 
                _isCmdShellEnabled = true;
            }                
        }

        /// <summary>
        /// Index types that GetAllIndexesToDisable may pick.
        /// </summary>
        private List<IndexType> GetIndexTypesAllowedToDisable()
        {
            return new List<IndexType>()
            {
                IndexType.NonClusteredColumnStore,
                IndexType.NonClusteredHash,
                IndexType.NonClustered,
                IndexType.XMLIndex,
            };
        }

        /// <summary>
        /// Moves the table into or out of SelectedTables. Outside a bulk selection, it then updates
        /// the select-all state and regenerates the delete script.
        /// </summary>
        private void ManageChangeOfCheckedTable(TableWpfEntity table)
        {
            if (table.IsChecked)
            {
                MoveToSelectedTables(table);
            }
            else
            {
                RemoveFromSelectedTables(table);
            }

            if (!_isSelectingAll)
            {
                ManageStateOfSelectAllTables();

                DeleteVM.GenerateDeleteScript(SelectedTables);
            }
        }

        /// <summary>
        /// Skipped during bulk selection; the Contains guard keeps a table from being added twice
        /// through this path.
        /// </summary>
        private void MoveToSelectedTables(TableWpfEntity table)
        {
            if (_isSelectingAll)
            {
                return;
            }

            if (SelectedTables.Contains(table))
            {
                return;
            }

            SelectedTables.Add(table);

            GetMissingTables();
        }

        /// <summary>
        /// Skipped during bulk selection; a table that is not in the list is ignored.
        /// </summary>
        private void RemoveFromSelectedTables(TableWpfEntity table)
        {
            if (_isSelectingAll)
            {
                return;
            }

            if (!SelectedTables.Contains(table))
            {
                return;
            }

            SelectedTables.Remove(table);

            GetMissingTables();
        }

        /// <summary>
        /// Switches each table and view between its FullName and its Name for display.
        /// </summary>
        private void OnShowFullNamesChanged()
        {
            foreach (TableWpfEntity table in Database.Tables.Values)
            {
                if (ShowFullNames)
                {
                    table.DisplayName = table.FullName;
                }
                else
                {
                    table.DisplayName = table.Name;
                }
            }

            foreach (ViewWpfEntity view in Database.Views.Values)
            {
                if (ShowFullNames)
                {
                    view.DisplayName = view.FullName;
                }
                else
                {
                    view.DisplayName = view.Name;
                }

            }
        }

        /// <summary>
        /// Adds the view, checks its related tables and columns, and recalculates missing tables.
        /// </summary>
        private void MoveToSelectedViews(ViewWpfEntity view)
        {
            SelectedViews.Add(view);
            SelectElementsRelatedToView(view);
            GetMissingTables();
        }

        /// <summary>
        /// Removes the view before releasing its tables, so IsTableUsedInOtherSelectedView only
        /// sees the remaining views.
        /// </summary>
        private void RemoveFromSelectedViews(ViewWpfEntity view)
        {
            SelectedViews.Remove(view);
            DeselectElementsRelatedToView(view);
            GetMissingTables();
        }
        /// <summary>
        /// A base table that another selected view also uses stays checked; tables used only by
        /// this view are removed from SelectedTables and unchecked together with their view-used
        /// columns.
        /// </summary>
        private void DeselectElementsRelatedToView(ViewWpfEntity view)
        {
            foreach (ViewTableWpfEntity viewTable in view.Tables.Values)
            {
                if (IsTableUsedInOtherSelectedView(viewTable))
                {
                    continue;
                }

                SelectedTables.Remove(viewTable.Table);

                ChangeIsCheckedForTableAndColumnsInView(viewTable, false);
            }
        }

        /// <summary>
        /// The view itself is excluded by reference, and tables are compared by entity reference.
        /// </summary>
        private bool IsTableUsedInOtherSelectedView(ViewTableWpfEntity viewTable)
        {
            return SelectedViews.Where(v => v != viewTable.View && v.Tables.Values.Select(x => x.Table).Contains(viewTable.Table)).Any();
        }
        /// <summary>
        /// Only columns the view uses are changed, and disabled columns keep their state; ToList
        /// snapshots the filtered columns before they are modified.
        /// </summary>
        private void ChangeIsCheckedForTableAndColumnsInView(ViewTableWpfEntity viewTable, bool icChecked)
        {
            viewTable.Table.IsChecked = icChecked;

            foreach (ViewColumnWpfEntity viewColumn in viewTable.Columns.Values.Where(c => c.IsUsedByView).ToList())
            {
                if (viewColumn.Column.IsEnabled)
                {
                    viewColumn.Column.IsChecked = icChecked;
                }
            }
        }

        /// <summary>
        /// The flag brackets the loop so the handlers reached through IsChecked skip their per-view
        /// bookkeeping.
        /// </summary>
        private void SelectAllViews(bool selectValue)
        {
            this._isSelectingAll = true;

            foreach (var view in Database.Views.Values)
            {
                view.IsChecked = selectValue;
            }

            this._isSelectingAll = false;
        }

        /// <summary>
        /// The flag stays set until the end, so the GetMissingTables call inside returns at once;
        /// AllTablesSelectedChanged recomputes SelectedTables, the delete script and the missing
        /// tables after both loops.
        /// </summary>
        private void SelectAllTables(bool selectValue)
        {
            this._isSelectingAll = true;

            foreach (TableWpfEntity table in Database.Tables.Values)
            {
                table.IsChecked = selectValue;
            }

            GetMissingTables();

            DeleteVM.GenerateDeleteScript(SelectedTables);

            this._isSelectingAll = false;
        }

        /// <summary>
        /// Checks every base table of the view together with the columns the view uses, and adds
        /// each table to SelectedTables.
        /// </summary>
        private void SelectElementsRelatedToView(ViewWpfEntity view)
        {
            foreach (ViewTableWpfEntity viewTable in view.Tables.Values)
            {
                SelectedTables.Add(viewTable.Table);

                ChangeIsCheckedForTableAndColumnsInView(viewTable, true);
            }
        }

        /// <summary>
        /// Does nothing during construction, when no tree builder exists yet.
        /// </summary>
        private void OnShowGlobalChanged()
        {
            if (!_isInitialized)
            {
                return;
            }

            _treeBuilder.ShowGlobal(ShowGlobal);
        }

        /// <summary>
        /// returns cached detail from dictionary only for global scheme - 
        /// cached objects are not fithered on show/hide objects e.g. only existing Column details objects are in dictionary 
        /// </summary>
        private BaseDetailViewModel GetSelectedNodeDetailsVM(object node)
        {
            // Objects that are not tree elements give null; keyless nodes (views and custom
            // generator lists) get a new uncached model; keyed nodes return their cached model, or
            // null when their Key is not cached.
            ITreeViewElement treeViewElement = node as ITreeViewElement;
            if (treeViewElement == null)
            {
                return null;
            }

            if (treeViewElement.Key == null)
            {
                return GetNewDetailVM(node);
            }

            if (!_cachedDetailVMs.ContainsKey(treeViewElement.Key))
            {
                return null;
            }

            return _cachedDetailVMs[treeViewElement.Key];
        }

        /// <summary>
        /// Matching is by Key, not by reference, and the search stops at the first match.
        /// </summary>
        private bool SelectNode(IEnumerable<ITreeViewElement> treeNodes, ITreeViewElement selectNode)
        {
            if (treeNodes == null)
            {
                return false;
            }

            foreach (ITreeViewElement item in treeNodes)
            {
                if (item.Key == selectNode.Key)
                {
                    item.IsSelected = true;
                    return true;
                }

                if (SelectNode(item.TreeNodes, selectNode))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A parent is checked before its children, so a selected parent hides any selected
        /// descendant.
        /// </summary>
        private ITreeViewElement GetSelectedNode(IEnumerable<ITreeViewElement> treeNodes)
        {
            if (treeNodes == null)
            {
                return null;
            }

            foreach (ITreeViewElement item in treeNodes)
            {
                if (item.IsSelected)
                {
                    return item;
                }

                ITreeViewElement result = GetSelectedNode(item.TreeNodes);

                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// Creates viewModel for selected view node, because its not cached.
        /// View nodes are not cached because they can be more columns with the same name, so the same column EntityWpf could be in more details.
        /// </summary>    
        private BaseDetailViewModel GetNewDetailVM(object node)
        {
            // Only views and custom generator lists get a new model; any other keyless node yields
            // null and leaves the detail pane empty.
            ViewWpfEntity viewEntity = node as ViewWpfEntity;

            if (viewEntity != null)
            {
                return new ViewDetailViewModel(viewEntity);  
            }

            CustomGeneratorsListWpfEntity cgItemsEntity = node as CustomGeneratorsListWpfEntity;

            if (cgItemsEntity != null)
            {
                return new CustomGeneratorListDetailViewModel(cgItemsEntity);
            }

            return null;
        }

        /// <summary>
        /// Only identity columns whose cached model is an IdentityViewModel are refreshed.
        /// </summary>
        private void RefreshIdentityValuesInGenerators()
        {
            foreach (TableWpfEntity table in Database.Tables.Values)
            {
                foreach (ColumnWpfEntity column in table.Columns.Values)
                {
                    if (column.IsIdentity)
                    {
                        IdentityViewModel identityViewModel = GetCachedColumnVM(column) as IdentityViewModel;

                        if (identityViewModel != null)
                        {
                            identityViewModel.RefreshIdentityValuesInGenerators();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each CreateAndCache helper uses Dictionary.Add, so Keys must be unique across every
        /// entity kind in the cache.
        /// </summary>
        private void CreateAndCacheTriggerDetailViewModel(TriggerWpfEntity trigger)
        {
            TriggerDetailViewModel detailViewModel = new TriggerDetailViewModel(trigger);
            this._cachedDetailVMs.Add(trigger.Key, detailViewModel);
        }

        /// <summary>
        /// Cached under the Key of a blank ProfilingResultWpfEntity.
        /// ManageProfilingResultsInTreeView later looks it up through the real result node, so both
        /// must produce the same Key.
        /// </summary>
        private void CreateAndCacheProfilingResultsDetailViewModel()
        {
            ProfilingResultsDetailViewModel detailViewModel = new ProfilingResultsDetailViewModel
            {
                Results = new ProfilingResultWpfEntity()
            };

            this._cachedDetailVMs.Add(detailViewModel.Results.Key, detailViewModel);
        }

        private void CreateAndCacheGlobalDetailViewModel()
        {
            GlobalDetailViewModel detailGlobalViewModel = new GlobalDetailViewModel(this.GlobalTreeNode);
            this._cachedDetailVMs.Add(GlobalTreeNode.Key, detailGlobalViewModel);
        }

        /// <summary>
        /// Returns the new model so RecreateCustomGenerators can apply the saved configuration to
        /// it.
        /// </summary>
        private CustomGeneratorDetailViewModel CreateAndCacheCustomGeneratorDetailViewModel(CustomGeneratorInfoWpfEntity cgInfo)
        {
            CustomGeneratorDetailViewModel detailViewModel = new CustomGeneratorDetailViewModel(cgInfo);
            this._cachedDetailVMs.Add(cgInfo.Key, detailViewModel);
            return detailViewModel;
        }

        private void CreateAndCacheTableDetailViewModel(TableWpfEntity table)
        {
            TableDetailViewModel detailViewModel = new TableDetailViewModel(table);
            this._cachedDetailVMs.Add(table.Key, detailViewModel);
        }

        /// <summary>
        /// The order of checks sets precedence. Row-version, computed and system-versioned columns
        /// come first, then foreign keys before identity, then the data-type groups, and unmatched
        /// columns get NotSupportedViewModel. Example: an int column that is also a foreign key
        /// gets ForeignKeyViewModel, not IntViewModel.
        /// </summary>
        private void CreateAndCacheColumnDetailViewModel(ColumnWpfEntity column)
        {
            ColumnDetailViewModel detailViewModel = null;

            // A TimeStamp column is treated like a row-version column even when IsRowVersion is
            // false.
            if (column.IsRowVersion || column.Type == ColumnDataType.TimeStamp)
            {
                detailViewModel = new RowVersionColumnDetailViewModel(column);
            }
            else if (column.IsComputedColumn)
            {
                detailViewModel = new ComputedColumnDetailViewModel(column);
            }
            else if (column.GeneratedAlwaysType != GeneratedAlwaysType.None)
            {
                detailViewModel = new SystemVersionedColumnDetailViewModel(column);
            }
            else if (column.IsForeignKey)
            {
                detailViewModel = new ForeignKeyViewModel(column);
            }
            else if (column.IsIdentity)
            {
                detailViewModel = new IdentityViewModel(column);
            }
            else if (column.Type == ColumnDataType.Bit)
            {
                detailViewModel = new BoolViewModel(column);
            }
            else if (IsStringColumn(column))
            {
                detailViewModel = new StringViewModel(column);
            }            
            else if (IsIntegerColumn(column))
            {
                detailViewModel = new IntViewModel(column);
            }
            else if (IsDateTimeColumn(column))
            {
                detailViewModel = new DateTimeViewModel(column);
            }
            else if (column.Type == ColumnDataType.Time)
            {
                detailViewModel = new TimeViewModel(column);
            }
            else if (IsBinaryColumn(column))
            {
                detailViewModel = new BinaryViewModel(column);
            }
            else if (IsNumericColumn(column))
            {
                detailViewModel = new NumericViewModel(column);
            }
            else if (column.Type == ColumnDataType.UniqueIdentifier)
            {
                detailViewModel = new GuidViewModel(column);
            }
            else
            {
                detailViewModel = new NotSupportedViewModel(column);
            }

            this._cachedDetailVMs.Add(column.Key, detailViewModel);
        }

        /// <summary>
        /// Points the cached detail model at the new result, shows the node, selects it and expands
        /// it only when it has children.
        /// </summary>
        private void ManageProfilingResultsInTreeView()
        {
            GetCachedDetailVM<ProfilingResultsDetailViewModel>(ProfilingResultTreeNode).Results = this.ProfilingResultTreeNode;
            _treeBuilder.ShowProfilingResults(showResults: true);

            SelectTreeNode(ProfilingResultTreeNode);

            if (ProfilingResultTreeNode.TreeNodes?.Count > 0)
            {
                ProfilingResultTreeNode.IsExpanded = true;
            }
        }

        /// <summary>
        /// Type groups used by CreateAndCacheColumnDetailViewModel; a type in none of them falls
        /// through to the remaining checks.
        /// </summary>
        private bool IsDateTimeColumn(ColumnWpfEntity column)
        {
            return
                column.Type == ColumnDataType.Date
                || column.Type == ColumnDataType.DateTime
                || column.Type == ColumnDataType.DateTime2
                || column.Type == ColumnDataType.DateTimeOffset
                || column.Type == ColumnDataType.SmallDateTime;
        }

        private bool IsBinaryColumn(ColumnWpfEntity column)
        {
            return column.Type == ColumnDataType.Binary
                || column.Type == ColumnDataType.VarBinary
                || column.Type == ColumnDataType.Image;
        }

        private bool IsStringColumn(ColumnWpfEntity column)
        {
            return
                column.Type == ColumnDataType.VarChar
                || column.Type == ColumnDataType.Char
                || column.Type == ColumnDataType.NChar
                || column.Type == ColumnDataType.NVarChar
                || column.Type == ColumnDataType.Text
                || column.Type == ColumnDataType.NText;
        }

        private bool IsIntegerColumn(ColumnWpfEntity column)
        {
            return column.Type == ColumnDataType.SmallInt
                || column.Type == ColumnDataType.Int
                || column.Type == ColumnDataType.BigInt
                || column.Type == ColumnDataType.TinyInt;
        }

        /// <summary>
        /// A null or zero count of existing rows adds a second warning; the messages are joined
        /// with a blank line between them.
        /// </summary>
        private bool ConfirmReuseData(TableWpfEntity table)
        {
            List<string> messages = new List<string>();
            messages.Add(Messages.QuestionApplyExistingDataForTable);
            if (table.NumberOfExistingRows == 0 || table.NumberOfExistingRows == null)
            {
                messages.Add(Messages.QuestionReuseDataWorksOnlyWithNotEmptyTables);
            }

            return MessageManager.ShowConfirmation(string.Join(Environment.NewLine + Environment.NewLine, messages), string.Empty);
        }

        private bool IsNumericColumn(ColumnWpfEntity column)
        {
            return column.Type == ColumnDataType.SmallMoney
                   || column.Type == ColumnDataType.Money
                   || column.Type == ColumnDataType.Real
                   || column.Type == ColumnDataType.Float
                   || column.Type == ColumnDataType.Decimal
                   || column.Type == ColumnDataType.Numeric;
        }


        /// <summary>
        /// Builds the cache in dependency order: the global and profiling models, then each table
        /// with its columns and triggers, then the saved configuration applied to those models,
        /// then the custom generators that need their table entities, and finally the selection
        /// state derived from the loaded check marks.
        /// </summary>
        private void CreateCachedDetailVieWModels(Entities.SaveConfigurationEntity config)
        {
            // Capacity is only a size hint: tables plus views plus table columns plus view tables.
            // Example: 10 tables with 50 columns and 2 views over 3 tables gives 65. Triggers and
            // custom generators are not counted, so the dictionary may grow beyond it.
            this._cachedDetailVMs = new Dictionary<string, BaseDetailViewModel>(GetEstimatedNumberOfCachedVMs());

            CreateAndCacheGlobalDetailViewModel();
            CreateAndCacheProfilingResultsDetailViewModel();

            foreach (TableWpfEntity table in Database.Tables.Values)
            {
                CreateAndCacheTableDetailViewModel(table);

                foreach (ColumnWpfEntity column in table.Columns.Values)
                {
                    CreateAndCacheColumnDetailViewModel(column);
                }

                foreach (TriggerWpfEntity trigger in table.TriggersList.Triggers)
                {
                    CreateAndCacheTriggerDetailViewModel(trigger);
                }
            }

            InitializeColumnDetailsViewModels(config);
            RecreateCustomGenerators(config);

            FillVariablesWithLoadedData();
        }

        /// <summary>
        /// Skips tables no longer in the database and generator types that are not loaded, and
        /// drops a generator whose creation returns null. The saved UniqueKey is copied onto the
        /// new info entity before it is cached.
        /// </summary>
        private void RecreateCustomGenerators(Entities.SaveConfigurationEntity config)
        {
            if (config?.GeneratorConfiguration?.Tables == null)
            {
                return;
            }

            foreach (Entities.Configuration.TableConfigurationEntity tableConfig in config.GeneratorConfiguration.Tables)
            {
                if (tableConfig.CustomGenerators == null || !Database.Tables.ContainsKey(tableConfig.FullName))
                {
                    continue;
                }

                TableWpfEntity tableEntity = Database.Tables[tableConfig.FullName];

                foreach (Entities.Configuration.CustomGeneratorConfigurationEntity customGenConfig in tableConfig.CustomGenerators)
                {
                    if (!CustomGeneratorsLoader.CustomGeneratorsTypes.ContainsKey(customGenConfig.CustomGeneratorType))
                    {
                        continue;
                    }

                    CustomGeneratorInfoWpfEntity cgInfo = new CustomGeneratorInfoWpfEntity(tableEntity, null);
                    cgInfo.UniqueKey = customGenConfig.UniqueKey;
                    Type type = CustomGeneratorsLoader.CustomGeneratorsTypes[customGenConfig.CustomGeneratorType];
                    cgInfo.CustomGenerator = CustomGeneratorsLoader.CreateAndInitializeCustomGenerator(type, tableEntity);

                    if (cgInfo.CustomGenerator != null)
                    {
                        tableEntity.CustomGeneratorsList.CustomGenerators.Add(cgInfo);
                        CreateAndCacheCustomGeneratorDetailViewModel(cgInfo).SetConfiguration(customGenConfig);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds SelectedTables from the tables that are now checked. It runs while
        /// _isInitializingAllViewModels is still set, so the summary and missing-table calls here
        /// return at once, and Initialize repeats them afterwards.
        /// </summary>
        private void FillVariablesWithLoadedData()
        {
            SelectedTables.Clear();

            List<TableWpfEntity> selectedTables = Database.Tables.Values.Where(x => x.IsChecked).ToList();
            SelectedTables.AddRange(selectedTables);

            ReloadTreeSummary();
            ManageStateOfSelectAllTables();

            DeleteVM.GenerateDeleteScript(selectedTables);
            GetMissingTables();
        }

        /// <summary>
        /// Table and view counts plus every column and every view's table count.
        /// </summary>
        private int GetEstimatedNumberOfCachedVMs()
        {
            int count = Database.Tables.Count + Database.Views.Count;

            foreach (var table in Database.Tables.Values)
            {
                count += table.Columns.Count;
            }

            foreach (var view in Database.Views.Values)
            {
                count += view.Tables.Count;
            }

            return count;
        }

        /// <summary>
        /// The global configuration is applied first (a null config passes null). Table configs are
        /// indexed by FullName, and ToDictionary throws on duplicate names. Each column's model
        /// receives its saved config only if it still matches, then initializes its generator with
        /// the table and the database wrapper, and after that the views' saved state is restored.
        /// </summary>
        private void InitializeColumnDetailsViewModels(Entities.SaveConfigurationEntity config)
        {
            GetCachedDetailVM<GlobalDetailViewModel>(GlobalTreeNode).SetConfiguration(config?.GeneratorConfiguration?.GlobalNode);

            Dictionary<string, Entities.Configuration.TableConfigurationEntity> tableConfigDictionary = config?.GeneratorConfiguration?.Tables?.ToDictionary(k => k.FullName, v => v);
            LoadSchemaConfiguration(config?.GeneratorConfiguration?.Schemas);
            LoadGroupConfiguration(config?.GeneratorConfiguration?.Groups);
            DataGeneratorWpfEntity dataGeneratorInfo = this.GetDataGeneratorInfo();

            foreach (TableWpfEntity table in Database.Tables.Values)
            {
                Entities.Configuration.TableConfigurationEntity tableConfig = LoadTableWithSavedData(tableConfigDictionary, table);

                foreach (var column in table.Columns.Values)
                {
                    ColumnDetailViewModel vm = GetCachedColumnVM(column);
                    vm.InitialConfiguration = GetConfigColumn(column, tableConfig);
                    vm.InitializeGenerator(table, dataGeneratorInfo);
                }

                table.RefreshAdditionalInfo();
            }

            LoadViewsSavedData(config);
        }

        private Entities.Configuration.Columns.ColumnConfigurationEntity GetConfigColumn(ColumnWpfEntity column, Entities.Configuration.TableConfigurationEntity tableConfig)
        {
            Entities.Configuration.Columns.ColumnConfigurationEntity result = null;

            if (tableConfig?.Columns == null)
            {
                return result;
            }

            result = tableConfig.Columns.Find(x => x.Name == column.Name);
            
            if (result == null)
            {
                return result;
            }
            
            if (result.Type != column.Type)
            {
                return null;
            }

            if (result.IsPk != column.IsPrimaryKey)
            {
                return null;
            }

            if (result.IsFk != column.IsForeignKey)
            {
                return null;
            }

            if (result.IsAutoGenerated != column.IsAutoGenerated)
            {
                return null;
            }

            if (result.IsNs != column.IsNotSupported)
            {
                return null;
            }

            return result;
        }

        /// <summary>
        /// Restores the check, expand and selection state of views, their tables and their columns,
        /// matched by full name or column name; items not in the saved data keep their current
        /// state.
        /// </summary>
        private void LoadViewsSavedData(Entities.SaveConfigurationEntity config)
        {
            if (config?.GeneratorConfiguration?.Views == null)
            {
                return;
            }

            // Views are indexed by FullName, and ToDictionary throws if the saved list repeats a
            // name.
            Dictionary<string, Entities.Configuration.ViewConfigurationEntity> savedViewsDictionary = config?.GeneratorConfiguration?.Views?.ToDictionary(k => k.FullName, v => v);

            foreach (ViewWpfEntity view in Database.Views.Values)
            {
                if (!savedViewsDictionary.ContainsKey(view.FullName))
                {
                    continue;
                }

                Entities.Configuration.ViewConfigurationEntity viewConfig = savedViewsDictionary[view.FullName];
                view.IsChecked = viewConfig.IsChecked;
                view.IsExpanded = viewConfig.IsExpanded;
                view.IsSelected = viewConfig.IsSelected;

                foreach (ViewTableWpfEntity viewTable in view.Tables.Values)
                {
                    Entities.Configuration.ViewTableConfigurationEntity tableConfig = viewConfig.Tables.Find(t => t.FullName == viewTable.Table.FullName);

                    if (tableConfig == null)
                    {
                        continue;
                    }

                    viewTable.IsExpanded = tableConfig.IsExpanded;
                    viewTable.IsSelected = tableConfig.IsSelected;

                    foreach (ITreeViewElement item in viewTable.TreeNodes)
                    {
                        if (item is ViewColumnWpfEntity)
                        {
                            ViewColumnWpfEntity viewColumn = item as ViewColumnWpfEntity;
                            Entities.Configuration.ViewColumnConfigurationEntity columnConfig = tableConfig.Columns.Find(c => c.Name == viewColumn.Column.Name);

                            if (columnConfig != null)
                            {
                                viewColumn.IsSelected = columnConfig.IsSelected;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Matches cached tree-builder elements to saved groups by Key and restores their expand
        /// and selection state.
        /// </summary>
        private void LoadGroupConfiguration(List<Entities.Configuration.GroupConfigurationEntity> groupConfigs)
        {
            if (groupConfigs == null)
            {
                return;
            }

            foreach (var item in _treeBuilder.CachedElements.Values)
            {
                Entities.Configuration.GroupConfigurationEntity groupConfig = groupConfigs.Find(x => x.Key == item.Key);
                if (groupConfig != null)
                {
                    item.IsExpanded = groupConfig.IsExpanded;
                    item.IsSelected = groupConfig.IsSelected;
                }
            }
        }

        /// <summary>
        /// Matches schemas by Name; a schema missing from the saved list keeps its current state.
        /// </summary>
        private void LoadSchemaConfiguration(List<Entities.Configuration.SchemaConfigurationEntity> schemaConfigs)
        {
            if (schemaConfigs == null)
            {
                return;
            }

            foreach (SchemaWpfEntity schema in Database.Schemas)
            {
                Entities.Configuration.SchemaConfigurationEntity schemaConfig = schemaConfigs.Find(x => x.Name == schema.Name);
                if (schemaConfig != null)
                {
                    schema.IsSelected = schemaConfig.IsSelected;
                    schema.IsExpanded = schemaConfig.IsExpanded;
                }
            }
        }

        /// <summary>
        /// Returns the saved table config, or null when there is none. When it exists, it is
        /// applied to the table's cached model, and each trigger gets the saved settings with the
        /// same name; unmatched triggers keep their defaults.
        /// </summary>
        private Entities.Configuration.TableConfigurationEntity LoadTableWithSavedData(
            Dictionary<string, Entities.Configuration.TableConfigurationEntity> tablesConfigs,
            TableWpfEntity table)
        {
            Entities.Configuration.TableConfigurationEntity tableConfig = null;

            if (tablesConfigs?.ContainsKey(table.FullName) == true)
            {
                tableConfig = tablesConfigs[table.FullName];
            }

            if (tableConfig == null)
            {
                return tableConfig;
            }

            this.GetCachedDetailVM<TableDetailViewModel>(table).SetConfiguration(tableConfig);

            foreach (TriggerWpfEntity trigger in table.TriggersList.Triggers)
            {
                TriggerDetailViewModel triggerDetailVm = this.GetCachedDetailVM<TriggerDetailViewModel>(trigger);
                Entities.Configuration.TriggerConfigurationEntity triggerConfig = tableConfig.Triggers?.FirstOrDefault(t => t.Name == trigger.Name);
                if (triggerConfig != null)
                {
                    triggerDetailVm.SetConfiguration(triggerConfig);
                }
            }

            return tableConfig;
        }

        /// <summary>
        /// Writes the backing field and raises the notification itself so AllTablesSelectedChanged
        /// does not run. Example: every table and view checked gives true, none gives false, and a
        /// mix gives null. With no tables and no views, All is true for both, so the state becomes
        /// true.
        /// </summary>
        private void ManageStateOfSelectAllTables()
        {
            if (_isSelectingAll)
            {
                return;
            }

            if (AreAllTablesAndViewSelected(true))
            {
                _AllTablesSelected = true;
            }
            else if (AreAllTablesAndViewSelected(false))
            {
                _AllTablesSelected = false;
            }
            else
            {
                _AllTablesSelected = null;
            }

            OnPropertyChanged("AllTablesSelected");
        }

        /// <summary>
        /// Both conditions must hold, so one checked view among unchecked tables already rules out
        /// false.
        /// </summary>
        private bool AreAllTablesAndViewSelected(bool selected)
        {
            return Database.Views.Values.All(x => x.IsChecked == selected) && Database.Tables.Values.All(x => x.IsChecked == selected);
        }

        /// <summary>
        /// Checks the table, removes the entry and then handles the table like a user check, so it
        /// joins SelectedTables and the missing list is recomputed.
        /// </summary>
        private void RemoveFromMissingTables(MissingTableWpfEntity missingTable)
        {
            missingTable.Table.IsChecked = true;
            MissingTables.Remove(missingTable);
            ManageChangeOfCheckedTable(missingTable.Table);
        }

        /// <summary>
        /// Nodes are compared by reference; every node except selectedNode loses its selection, at
        /// every depth.
        /// </summary>
        private void DeselectAllBeside(IEnumerable<ITreeViewElement> nodes, ITreeViewElement selectedNode)
        {
            if (nodes == null)
            {
                return;
            }

            foreach (var item in nodes)
            {
                if (selectedNode != item)
                {
                    item.IsSelected = false;
                }
                DeselectAllBeside(item.TreeNodes, selectedNode);
            }
        }

        #region Missing Tables        
        /// <summary>
        /// Only single-column foreign keys can be switched; the referencing FK columns are
        /// reconfigured and the missing list is recomputed.
        /// </summary>
        private void ReuseExistingDataForFks(List<ForeignKeyWpfEntity> fks)
        {
            if (!ValidateReuseExistingFkDataOnlyOnFkWithOneColumn(fks))
            {
                return;
            }

            List<ColumnWpfEntity> columns = GetFkColumnToConfigureToReuseExistingData(fks);

            ConfigureColumnToDuplicateExstingData(columns);

            GetMissingTables();
        }

        /// <summary>
        /// EndOneTable is the referenced table and EndTwoTable the referencing one. Example: Orders
        /// has a required FK to Customers and Customers is not selected, which gives one entry for
        /// Customers with Orders as parent and that FK in Fks. Distinct drops repeated entries
        /// before ToDictionary, which throws on duplicate keys.
        /// </summary>
        private List<MissingTableWpfEntity> GetMissingRelatedTables(List<TableWpfEntity> tables)
        {
            List<MissingTableWpfEntity> result = new List<MissingTableWpfEntity>();

            Dictionary<string, TableWpfEntity> existingTables = tables
                .Distinct()
                .ToDictionary(k => k.FullName, v => v);

            foreach (TableWpfEntity table in existingTables.Values)
            {
                foreach (ColumnWpfEntity column in table.Columns.Values)
                {
                    ForeignKeyWpfEntity fk = GetFk(column);

                    if (!IsRequiredFK(fk, column))
                    {
                        continue;
                    }

                    // primary key table - is missing
                    if (!existingTables.ContainsKey(fk.EndOneTable.FullName))
                    {
                        MissingTableWpfEntity missingTable = result.Find(x => x.Table.FullName == fk.EndOneTable.FullName);

                        if (missingTable == null)
                        {
                            missingTable = new MissingTableWpfEntity(fk.EndOneTable);
                            result.Add(missingTable);
                        }

                        if (!missingTable.Parents.Contains(fk.EndTwoTable))
                        {
                            missingTable.Parents.Add(fk.EndTwoTable);
                        }

                        if (!missingTable.Fks.Contains(fk))
                        {
                            missingTable.Fks.Add(fk);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Finds the FK of the column's table whose referencing column has the same name; it
        /// returns null when none matches, and IsRequiredFK checks IsForeignKey before using the
        /// result.
        /// </summary>
        private ForeignKeyWpfEntity GetFk(ColumnWpfEntity column)
        {
            return column.Table.ForeignKeys.Find(x => x.EndTwoColumn.Name == column.Name);
        }

        /// <summary>
        /// A nullable FK column counts only when it is checked. Otherwise the FK is required unless
        /// its generators avoid the referenced table's data. Example: a non-null FK whose generator
        /// has source SqlServer and is neither a dictionary nor a fixed-value generator is
        /// required; one using only fixed-value generators is not.
        /// </summary>
        public bool IsRequiredFK(ForeignKeyWpfEntity fk, ColumnWpfEntity column)
        {
            if (!column.IsForeignKey)
            {
                return false;
            }

            bool fixedvalueOrDb = !IsColumnReusingDbDataForFkOrUseFixedData(fk, column);

            if (column.IsNullable)
            {
                if (column.IsChecked)
                {
                    return fixedvalueOrDb;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return fixedvalueOrDb;
            }
        }

        /// <summary>
        /// Returns true only when the FK has no Group, at least one generator is selected, and no
        /// selected generator has source SqlServer unless it is a dictionary or fixed-value
        /// generator.
        /// </summary>
        private bool IsColumnReusingDbDataForFkOrUseFixedData(ForeignKeyWpfEntity fk, ColumnWpfEntity column)
        {
            if (fk.Group.HasValue)
            {
                // we have to reuse db data
                return false;
            }

            ColumnDetailViewModel vm = GetCachedColumnVM(column);
            if (vm.SelectedGeneratorsVMs.Count == 0)
            {
                // there is no generator used - wrong configuration
                return false;
            }
            foreach (BaseColumnGeneratorViewModel generator in vm.SelectedGeneratorsVMs)
            {
                if (generator.Source == DataSource.SqlServer
                    && !(generator is IDictionaryGeneratorViewModel)
                    && !(generator is IFixedValueGeneratorViewModel))
                {
                    return false;
                }
            }

            return true;
        }

        private void ConfigureColumnToDuplicateExstingData(IEnumerable<ColumnWpfEntity> columns)
        {
            foreach (ColumnWpfEntity column in columns)
            {
                if (column.IsAutoGenerated
                  || column.IsIdentity
                  || column.IsNotSupported)
                {
                    continue;
                }

                GetCachedColumnVM(column).ConfigureColumnToDuplicateExstingData();
            }
        }

        /// <summary>
        /// Maps each FK to its referencing column, in the same order.
        /// </summary>
        private List<ColumnWpfEntity> GetFkColumnToConfigureToReuseExistingData(List<ForeignKeyWpfEntity> fks)
        {
            return fks
                .Select(x => x.EndTwoColumn)
                .ToList();
        }

        #region Validation
        /// <summary>
        /// Collects every missing table with a view among its parents, lists their names in a
        /// warning and returns false; returns true when there are none.
        /// </summary>
        private bool ValidateMissingTablesReuseExistingFkDataOnlyForTables(List<MissingTableWpfEntity> missingTables)
        {
            List<MissingTableWpfEntity> missingTablesWithParentViews = new List<MissingTableWpfEntity>();
            foreach (var missingTable in missingTables)
            {
                foreach (var parent in missingTable.Parents)
                {
                    if (parent is ViewWpfEntity)
                    {
                        missingTablesWithParentViews.Add(missingTable);
                    }
                }
            }
            if (missingTablesWithParentViews.Count == 0)
            {
                return true;
            }

            string tables = string.Join(Environment.NewLine, missingTablesWithParentViews.Select(x => x.Table.FullName));
            MessageBox.Show(Messages.WarningMissingTableDueToParentView + Environment.NewLine + tables);

            return false;
        }

        /// <summary>
        /// A foreign key with a Group is treated as multi-column and cannot be switched per column.
        /// Each referencing table is listed once in the warning, and the method returns true only
        /// when no such key exists.
        /// </summary>
        private bool ValidateReuseExistingFkDataOnlyOnFkWithOneColumn(List<ForeignKeyWpfEntity> fks)
        {
            List<TableWpfEntity> tablesInvalidFk = new List<TableWpfEntity>();

            foreach (var fk in fks)
            {
                if (fk.Group.HasValue && !tablesInvalidFk.Contains(fk.EndTwoTable))
                {
                    tablesInvalidFk.Add(fk.EndTwoTable);
                    continue;
                }
            }

            if (tablesInvalidFk.Count == 0)
            {
                return true;
            }

            string tables = string.Join(Environment.NewLine, tablesInvalidFk.Select(x => x.FullName));
            MessageBox.Show(Messages.WarningMissingTableFkOnMultipleColumns + Environment.NewLine + tables);

            return false;
        }

        #endregion
        #endregion
        #endregion
    }
}
