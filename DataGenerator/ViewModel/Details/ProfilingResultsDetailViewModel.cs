/*
 * Filters a profiling session's query statements by query group, table, user name and client
 * process ID, and feeds the matches to the view. Assigning Results rebuilds the table and process
 * ID choice lists, reruns the search and formats the session duration. Each filter setter stores
 * its value, reruns the search over all queries, updates the clear button and then notifies the
 * view. ClearFilters resets every filter while ManageClearButtonVisibility is held off by a flag,
 * then collapses the button itself.
 */
using DataGenerator.ViewModel.StartUp;
using SharedComponents.WpfEntities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace DataGenerator.ViewModel.Details
{
  /// <summary>
  /// View model for profiling results
  /// </summary>
  public class ProfilingResultsDetailViewModel : BaseDetailViewModel
  {
    #region Fields
    /// <summary>
    /// True only while ClearFilters runs, so resetting the filters one by one does not toggle the
    /// clear button after each reset; each reset still reruns Search.
    /// </summary>
    bool _isClearingFilter;
    int? _SelectedProcessId;
    ProfilingTableWpfEntity _SelectedTable;
    string _SessionDuration;
    string _UserFilter;
    int? _GroupFilter;
    ProfilingQueryStatementWpfEntity _SelectedQuery;
    List<ProfilingQueryStatementWpfEntity> _SearchResults;
    ProfilingResultWpfEntity _Results;
    Visibility _ClearFiltersBtnVisibility;
    #endregion

    #region Propeties

    /// <summary>
    /// All tables names used in all queries
    /// </summary>
    public List<ProfilingTableWpfEntity> AllTables { get; set; }

    /// <summary>
    /// All process IDs from all queries, exept current process ID
    /// </summary>
    public List<int?> AllProcessIds { get; set; }

    /// <summary>
    /// The selected process ID
    /// </summary>
    public int? SelectedProcessId
    {
      get
      {
        return _SelectedProcessId;
      }
      set
      {
        _SelectedProcessId = value;
        // Search always starts again from all queries with every current filter, so filters
        // combine as one set rather than narrowing the previous results.
        Search();
        ManageClearButtonVisibility();
        OnPropertyChanged(nameof(SelectedProcessId));
      }
    }

    /// <summary>
    /// The selected table
    /// </summary>
    public ProfilingTableWpfEntity SelectedTable
    {
      get
      {
        return _SelectedTable;
      }
      set
      {
        _SelectedTable = value;
        Search();
        ManageClearButtonVisibility();
        OnPropertyChanged(nameof(SelectedTable));
      }
    }

    /// <summary>
    /// The main window header
    /// </summary>
    public override string Header
    {
      get
      {
        return Results.Name;
      }
    }

    /// <summary>
    /// The session duration
    /// </summary>
    public string SessionDuration
    {
      get
      {
        return _SessionDuration;
      }
      set
      {
        _SessionDuration = value;
        OnPropertyChanged(nameof(SessionDuration));
      }
    }

    /// <summary>
    /// The user name or NT user name filter
    /// </summary>
    public string UserFilter
    {
      get
      {
        return _UserFilter;
      }
      set
      {
        _UserFilter = value;
        Search();
        ManageClearButtonVisibility();
        OnPropertyChanged(nameof(UserFilter));
      }
    }

    /// <summary>
    /// The query group filter
    /// </summary>
    public int? GroupFilter
    {
      get
      {
        return _GroupFilter;
      }
      set
      {
        _GroupFilter = value;
        Search();
        ManageClearButtonVisibility();
        OnPropertyChanged(nameof(GroupFilter));
      }
    }

    /// <summary>
    /// The selected query
    /// </summary>
    public ProfilingQueryStatementWpfEntity SelectedQuery
    {
      get
      {
        return _SelectedQuery;
      }
      set
      {
        _SelectedQuery = value;
        OnPropertyChanged(nameof(SelectedQuery));
      }
    }

    /// <summary>
    /// The results of the search based on the filters
    /// </summary>
    public List<ProfilingQueryStatementWpfEntity> SearchResults
    {
      get
      {
        return _SearchResults;
      }
      set
      {
        _SearchResults = value;
        OnPropertyChanged(nameof(SearchResults));
      }
    }

    /// <summary>
    /// The profiling results
    /// </summary>
    public ProfilingResultWpfEntity Results
    {
      get
      {
        return _Results;
      }
      set
      {
        _Results = value;
        // Runs before the change notification, so the choice lists, SearchResults and
        // SessionDuration are already rebuilt when bindings read Results.
        OnResultsChanged();
        OnPropertyChanged(nameof(Results));
      }
    }

    /// <summary>
    /// The clear filters button visibitity value
    /// </summary>
    public Visibility ClearFiltersBtnVisibility
    {
      get
      {
        return _ClearFiltersBtnVisibility;
      }
      set
      {
        _ClearFiltersBtnVisibility = value;
        OnPropertyChanged(nameof(ClearFiltersBtnVisibility));
      }
    }

    #endregion


    
    /// <summary>
    /// Constructor
    /// </summary>
    public ProfilingResultsDetailViewModel()
      : base()
    {
      // All filters start null or empty, so there is nothing to clear yet.
      ClearFiltersBtnVisibility = Visibility.Collapsed;
    }

    #region Methods

    /// <summary>
    /// Clears all filters
    /// </summary>
    public void ClearFilters()
    {
      _isClearingFilter = true;

      GroupFilter = null;
      SelectedTable = null;
      SelectedProcessId = null;
      // Empty rather than null; Search and ManageClearButtonVisibility treat both the same through
      // IsNullOrEmpty.
      UserFilter = string.Empty;
      // Needed because the visibility updates were skipped while the flag was set.
      ClearFiltersBtnVisibility = Visibility.Collapsed;

      _isClearingFilter = false;
    }

    /// <summary>
    /// Manage the clear filters button visibility
    /// </summary>
    void ManageClearButtonVisibility()
    {
      if(_isClearingFilter)
      {
        return;
      }

      // Manage clear button
      if(GroupFilter != null ||
        SelectedTable != null ||
        SelectedProcessId != null ||
        !string.IsNullOrEmpty(UserFilter))
      {
        ClearFiltersBtnVisibility = Visibility.Visible;
      }
      else
      {
        ClearFiltersBtnVisibility = Visibility.Collapsed;
      }
    }

    /// <summary>
    /// Search based on filters
    /// </summary>
    void Search()
    {
      // With no results or no query list, the grid gets an empty list rather than null.
      if(Results?.AllQueries == null)
      {
        SearchResults = new List<ProfilingQueryStatementWpfEntity>();
        return;
      }

      // The Where clauses compose lazily and run once at ToList, and every active filter must
      // match. For example, GroupFilter 2 with UserFilter "adm" keeps only group 2 queries where a
      // user name contains "adm".
      var filteredData = Results.AllQueries.AsQueryable();

      if(GroupFilter != null)
      {
        filteredData = filteredData.Where(x => x.QueryGroup == GroupFilter);
      }

      if(SelectedTable != null)
      {
        // Queries are matched by their Tables dictionary keys against the selected table's full
        // name, the same keys GetAllTables collects.
        filteredData = filteredData.Where(x => x.Tables.ContainsKey(SelectedTable.Table.FullName));
      }

      if(!string.IsNullOrEmpty(UserFilter))
      {
        // The NT user name is only checked when present; a case-sensitive substring match in
        // either name keeps the query.
        filteredData = filteredData.Where(x => (x.NTUserName != null && x.NTUserName.Contains(UserFilter)) || x.UserName.Contains(UserFilter));
      }

      if(SelectedProcessId != null)
      {
        // Comparison of nullable ints, so queries with no process ID drop out whenever a process
        // is selected.
        filteredData = filteredData.Where(x => x.ClientProcessId == SelectedProcessId);
      }

      SearchResults = filteredData.ToList();
    }

    /// <summary>
    /// Logic when results changed
    /// </summary>
    private void OnResultsChanged()
    {
      // A zero duration skips the rebuild, leaving the earlier lists, search results and
      // SessionDuration as they were.
      if(Results == null ||
        Results.Duration == TimeSpan.Zero)
      {
        return;
      }

      GetAllTables();

      GetAllProcessIds();

      Search();

      // Only the minutes and seconds parts are shown, so a duration of 1 h 2 min 5 s displays as
      // "02:05".
      SessionDuration = string.Format("{0:00}:{1:00}", Results.Duration.Minutes, Results.Duration.Seconds);
    }

    /// <summary>
    /// Gets all process ids
    /// </summary>
    void GetAllProcessIds()
    {
      if(Results.AllQueries == null)
      {
        AllProcessIds = new List<int?>();
        return;
      }

      // Starts with a null entry so the selector offers a "no process" choice that switches the
      // filter off. Repeats are skipped in first-seen order: process IDs 52, 52, 60 give [null,
      // 52, 60].
      var ids = new List<int?> { null };

      foreach(var query in Results.AllQueries)
      {
        if(!ids.Contains(query.ClientProcessId))
        {
          ids.Add(query.ClientProcessId);
        }
      }

      AllProcessIds = ids;
    }

    /// <summary>
    /// Gets all tables
    /// </summary>
    void GetAllTables()
    {
      if(Results.AllQueries == null)
      {
        AllTables = new List<ProfilingTableWpfEntity>();
        return;
      }

      // Keyed by the table key, so a table used by several queries appears once, as the first
      // entity seen for it.
      var tables = new Dictionary<string, ProfilingTableWpfEntity>();

      foreach(var query in Results.AllQueries)
      {
        foreach(var table in query.Tables)
        {
          if(!tables.ContainsKey(table.Key))
          {
            tables.Add(table.Key, table.Value);
          }
        }
      }

      AllTables = tables.Values.ToList();
    }
    #endregion
  }
}
