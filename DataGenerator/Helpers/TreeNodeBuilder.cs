/*
 * Builds the database explorer tree held in InsertVM.TreeNodes: an optional global node, an
 * optional profiling-results node, then tables and views either under schema nodes or flat,
 * optionally wrapped in table-list and view-list nodes. The constructor fills a cache of those
 * list nodes and sets the table/view filter, which BuildTree then reads. BuildTree applies the
 * search text, the column-visibility options and the chosen sorting, and assigns each node's
 * TreeNodes collection as it goes. ShowGlobal, ShowProfilingResults and CollapseProfilingNode edit
 * the existing root collection in place, relying on the global node sitting at index 0 and the
 * profiling node right after it.
 */
using DataGenerator.Common.Enums;
using DataGenerator.ViewModel.Operations;
using SharedComponents.Common.Extensions;
using SharedComponents.WpfEntities;
using SharedComponents.WpfEntities.Base;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace DataGenerator.Helpers
{
  public class TreeNodeBuilder
  {
    /// <summary>
    /// Holds one table-list node and one view-list node for the schema-less layout plus one pair
    /// per schema, keyed by each entity's Key; the same instances are reused on every rebuild.
    /// </summary>
    public Dictionary<string, ITreeViewElement> CachedElements { get; set; }

    public InsertViewModel InsertVM { get; set; }

    /// <summary>
    /// Assigned a deferred LINQ query when filtering by selection, so IsChecked is re-read each
    /// time the sequence is enumerated during a build.
    /// </summary>
    private IEnumerable<TableWpfEntity> _filteredTables;

    private IEnumerable<ViewWpfEntity> _filteredViews;

    public TreeNodeBuilder(InsertViewModel insertVM)
    {
      this.InsertVM = insertVM;
      // InsertVM must be set first because the cache is built from InsertVM.Database.Schemas.
      CreateCachedElements();
      // Starts unfiltered so BuildTree never enumerates a null table or view sequence.
      FilterOnlySelectedTables(false);
    }

    public void RecalculateCustomGeneratorsLocalOrder(TableWpfEntity table)
    {
      if (table.CustomGeneratorsList.CustomGenerators.Count == 0)
      {
        return;
      }

      // When the single generator is already the single tree node (same reference), the existing
      // collection is left in place rather than replaced.
      if (IsOnlyOneAlreadyAddedCustomGeneratorNode(table))
      {
        return;
      }

      // OrderBy is stable, so generators with LocalOrder 3, 1, 2 become 1, 2, 3 and equal orders
      // keep their list order.
      IEnumerable<ITreeViewElement> ordered = table.CustomGeneratorsList.CustomGenerators.OrderBy(x => x.LocalOrder);
      table.CustomGeneratorsList.TreeNodes = new ObservableCollection<ITreeViewElement>(ordered);
    }

    public void FilterOnlySelectedTables(bool onlySelectedTables)
    {
      if (onlySelectedTables)
      {
        _filteredTables = InsertVM.Database.Tables.Values.Where(x => x.IsChecked);
        _filteredViews = InsertVM.Database.Views.Values.Where(x => x.IsChecked);
      }
      else
      {
        _filteredTables = InsertVM.Database.Tables.Values;
        _filteredViews = InsertVM.Database.Views.Values;
      }
    }

    public ObservableCollection<ITreeViewElement> BuildTree()
    {
      var nodes = GetBaseElements();

      if (InsertVM.ShowSchema)
      {
        var schemasOrdered = FillSchemaTreeNodes(InsertVM.Database.Schemas);
        nodes.AddRange(schemasOrdered);
      }
      else
      {
        var tables = GetAndFillTableNodes(_filteredTables);
        var views = GetAndFillViewNodes(_filteredViews);
        // A null schema makes the grouping step use the schema-less cached list nodes.
        AddElementsAsGroupped(nodes, tables, views, null);
      }

      return new ObservableCollection<ITreeViewElement>(nodes);
    }

    public void ShowProfilingResults(bool showResults)
    {
      // Profiling results belong at index 1 when a global node leads the tree, otherwise at index
      // 0.
      int index = GetExpectedIndexOfProfilingResults();
      var existingProfilingResult = GetProfilingResultFromTree(index);

      if (showResults && existingProfilingResult == null)
      {
        // Children are built before insertion so the node appears already populated.
        BuildProfilingResultsTreeNodes();
        InsertVM.TreeNodes.Insert(index, InsertVM.ProfilingResultTreeNode);
      }
      else if (!showResults && existingProfilingResult != null)
      {
        // Removal happens only when a ProfilingResultWpfEntity actually sits at the expected
        // index, so another node there is never removed.
        InsertVM.TreeNodes.RemoveAt(index);
      }
    }

    public void ShowGlobal(bool showGlobal)
    {
      // Presence is judged solely by the type of the first root node.
      var existingGlobalNode = InsertVM.TreeNodes.FirstOrDefault() as GlobalWpfEntity;

      if (showGlobal && existingGlobalNode == null)
      {
        InsertVM.TreeNodes.Insert(0, InsertVM.GlobalTreeNode);
      }
      else if (!showGlobal && existingGlobalNode != null)
      {
        InsertVM.TreeNodes.RemoveAt(0);
      }
    }

    public void CollapseProfilingNode()
    {
      int index = GetExpectedIndexOfProfilingResults();
      var existingProfilingResult = GetProfilingResultFromTree(index);
      if (existingProfilingResult == null)
      {
        return;
      }

      InsertVM.CollapseNode(existingProfilingResult, false);
    }

    /// <summary>
    /// Every schema gets its TreeNodes rebuilt, but schemas left with no visible tables or views
    /// are dropped from the returned list; the returned order follows InsertVM.Database.Schemas.
    /// </summary>
    private List<SchemaWpfEntity> FillSchemaTreeNodes(List<SchemaWpfEntity> schemas)
    {
      var schemasToReturn = new List<SchemaWpfEntity>();

      foreach (var schema in schemas)
      {
        var tablesInSchema = _filteredTables.Where(x => x.Schema == schema.Name).ToList();
        var viewsInSchema = _filteredViews.Where(x => x.Schema == schema.Name).ToList();

        var tableNodes = GetAndFillTableNodes(tablesInSchema);
        var viewNodes = GetAndFillViewNodes(viewsInSchema);

        var schemaNodes = AddElementsAsGroupped(null, tableNodes, viewNodes, schema);
        schema.TreeNodes = new ObservableCollection<ITreeViewElement>(schemaNodes);

        if (schema.TreeNodes.Count > 0)
        {
          schemasToReturn.Add(schema);
        }
      }

      return schemasToReturn;
    }

    private ProfilingResultWpfEntity GetProfilingResultFromTree(int index)
    {
      // Guards both bounds, and the as-cast yields null when a different node type occupies the
      // index.
      if (index < 0)
      {
        return null;
      }

      if (InsertVM.TreeNodes.Count <= index)
      {
        return null;
      }

      return InsertVM.TreeNodes[index] as ProfilingResultWpfEntity;
    }

    private int GetExpectedIndexOfProfilingResults()
    {
      var expectedGlobalNode = InsertVM.TreeNodes.FirstOrDefault() as GlobalWpfEntity;
      if (expectedGlobalNode != null)
      {
        return 1;
      }

      return 0;
    }

    private bool ShouldShowProfilingColumn(ProfilingColumnWpfEntity column)
    {
      // With the option off every profiling column is shown; with it on, only columns whose
      // underlying column is checked or that the query uses.
      if (!InsertVM.ShowOnlySelectedAndRequiredColumns)
      {
        return true;
      }

      return column.Column.IsChecked || column.IsUsedByQuery;
    }

    private List<ITreeViewElement> AddElementsAsGroupped(List<ITreeViewElement> nodes, List<TableWpfEntity> tableNodes, List<ViewWpfEntity> viewNodes, SchemaWpfEntity schema)
    {
      // Called with null for schema content, in which case a fresh list is started.
      nodes = nodes ?? new List<ITreeViewElement>();

      if (InsertVM.GroupTablesAndViews)
      {
        if (tableNodes?.Count > 0)
        {
          // Reuses the cached list node rather than creating one, setting both its entity list and
          // its child collection from the same tables; empty groups are never added.
          var listOfTables = GetCachedElement<ListOfTablesWpfEntity>(schema);
          listOfTables.Tables = new List<TableWpfEntity>(tableNodes);
          listOfTables.TreeNodes = new ObservableCollection<ITreeViewElement>(tableNodes);

          nodes.Add(listOfTables);
        }

        if (viewNodes?.Count > 0)
        {
          var listOfViews = GetCachedElement<ListOfViewsWpfEntity>(schema);
          listOfViews.Schema = schema;
          listOfViews.Views = new List<ViewWpfEntity>(viewNodes);
          listOfViews.TreeNodes = new ObservableCollection<ITreeViewElement>(viewNodes);
          nodes.Add(listOfViews);
        }
      }
      else
      {
        // Ungrouped, tables are appended before views at the same level.
        if (tableNodes?.Count > 0)
        {
          nodes.AddRange(tableNodes);
        }

        if (viewNodes?.Count > 0)
        {
          nodes.AddRange(viewNodes);
        }
      }

      return nodes;
    }

    private T GetCachedElement<T>(SchemaWpfEntity schema) where T : class
    {
      // With no schema the key is just the type name, because concatenating a null string yields
      // an empty prefix. The lookup relies on each cached entity's Key matching this
      // concatenation; a schema missing when the cache was built throws KeyNotFoundException.
      return CachedElements[schema?.Name + typeof(T).Name] as T;
    }

    private void CreateCachedElements()
    {
      // Keeps the cache from being rebuilt, which would replace the list nodes already placed in
      // the tree.
      if (CachedElements != null)
      {
        return;
      }

      CachedElements = new Dictionary<string, ITreeViewElement>();

      // This schema-less pair serves the flat layout used when schemas are hidden.
      var listOfTables = new ListOfTablesWpfEntity();
      CachedElements.Add(listOfTables.Key, listOfTables);
      var listOfViews = new ListOfViewsWpfEntity();
      CachedElements.Add(listOfViews.Key, listOfViews);

      foreach (var schema in InsertVM.Database.Schemas)
      {
        listOfTables = new ListOfTablesWpfEntity(schema);
        CachedElements.Add(listOfTables.Key, listOfTables);

        listOfViews = new ListOfViewsWpfEntity(schema);
        CachedElements.Add(listOfViews.Key, listOfViews);
      }
    }

    private List<ViewWpfEntity> GetAndFillViewNodes(IEnumerable<ViewWpfEntity> views)
    {
      var viewsWithNodes = new List<ViewWpfEntity>();

      // With views hidden, an empty list is returned, so no view nodes or view groups appear at
      // all.
      if (!InsertVM.ShowViews)
      {
        return viewsWithNodes;
      }

      foreach (var view in views)
      {
        if (!ValidSearchFilter(view.Name))
        {
          // Views filtered out by search are also collapsed and deselected, so they don't reappear
          // expanded or remain the selection.
          view.IsExpanded = false;
          view.IsSelected = false;
          continue;
        }

        List<ITreeViewElement> tablesInView = new List<ITreeViewElement>();

        foreach (var table in view.Tables.Values)
        {
          var columnOrTriggerNodes = new List<ITreeViewElement>();
          foreach (var col in table.Columns.Values)
          {
            if (ShouldSkipColumnAutoOrNs(col.Column))
            {
              continue;
            }

            if (col.IsUsedByView)
            {
              columnOrTriggerNodes.Add(col);
              continue;
            }

            if (InsertVM.ShowOnlySelectedAndRequiredColumns)
            {
              if (col.Column.IsChecked)
              {
                columnOrTriggerNodes.Add(col);
                continue;
              }

              continue;
            }

            columnOrTriggerNodes.Add(col);
          }

          // The null-conditional makes a null Triggers collection compare as false, so no trigger
          // node is added.
          if (table.Table.TriggersList.Triggers?.Count > 0)
          {
            columnOrTriggerNodes.Add(table.Table.TriggersList);
          }

          table.TreeNodes = new ObservableCollection<ITreeViewElement>(columnOrTriggerNodes);
          tablesInView.Add(table);
        }

        view.TreeNodes = new ObservableCollection<ITreeViewElement>(tablesInView);

        viewsWithNodes.Add(view);
      }

      viewsWithNodes = SortViewNodes(viewsWithNodes);

      return viewsWithNodes;
    }

    private List<TableWpfEntity> GetAndFillTableNodes(IEnumerable<TableWpfEntity> tables)
    {
      var tablesWithNodes = new List<TableWpfEntity>();

      foreach (var table in tables)
      {
        if (!ValidSearchFilter(table.Name))
        {
          table.IsExpanded = false;
          table.IsSelected = false;
          continue;
        }

        // Child order is fixed: the action node first, then columns, then the custom generators
        // list (added even when empty), then triggers if any.
        var tableNodes = GetColumnNodesForTable(table);
        RecalculateCustomGeneratorsLocalOrder(table);
        tableNodes.Add(table.CustomGeneratorsList);
        FillTableNodesWithTriggers(table, tableNodes);
        table.TreeNodes = new ObservableCollection<ITreeViewElement>(tableNodes);
        (tableNodes[0] as TableActionNodeWpfEntity).SetIsCheckedToDefault();

        tablesWithNodes.Add(table);
      }

      tablesWithNodes = SortTableNodes(tablesWithNodes);

      return tablesWithNodes;
    }

    private void FillTableNodesWithTriggers(TableWpfEntity table, List<ITreeViewElement> tableNodes)
    {
      // Without triggers no trigger node is added at all.
      if (table.TriggersList.Triggers.IsEmpty())
      {
        return;
      }

      tableNodes.Add(table.TriggersList);
      table.TriggersList.TreeNodes = new ObservableCollection<ITreeViewElement>(table.TriggersList.Triggers);
    }

    private List<ITreeViewElement> GetColumnNodesForTable(TableWpfEntity table)
    {
      List<ITreeViewElement> columnNodes = GetChildNodesWithActionNode(table);

      foreach (var c in table.Columns.Values)
      {
        // The selection test runs before the auto/unsupported test; a column must pass both to
        // appear.
        if (InsertVM.ShowOnlySelectedAndRequiredColumns)
        {
          if (!c.IsChecked)
          {
            continue;
          }
        }

        if (ShouldSkipColumnAutoOrNs(c))
        {
          continue;
        }

        columnNodes.Add(c);
      }

      return columnNodes;
    }

    private List<ITreeViewElement> GetChildNodesWithActionNode(TableWpfEntity table)
    {
      return new List<ITreeViewElement>
      {
        new TableActionNodeWpfEntity(table)
      };
    }

    private bool ShouldSkipColumnAutoOrNs(ColumnWpfEntity column)
    {
      if (InsertVM.ShowAutoAndNullabeNSColumns)
      {
        return false;
      }

      if (column.IsAutoGenerated)
      {
        return true;
      }

      if (column.IsNullable && column.IsNotSupported)
      {
        return true;
      }

      return false;
    }

    private List<TableWpfEntity> SortTableNodes(List<TableWpfEntity> nodes)
    {
      // Each sorting choice maps to one table property; a value not listed here falls out of the
      // switch and returns null.
      switch (InsertVM.SelectedSorting)
      {
        case TreeSorting.Name:
          return SortTableNodes(nodes, x => x.Name);

        case TreeSorting.SchemaThenName:
          return SortTableNodes(nodes, x => x.FullName);

        case TreeSorting.ExistingRows:
          return SortTableNodes(nodes, x => x.NumberOfExistingRows);

        case TreeSorting.Columns:
          return SortTableNodes(nodes, x => x.Columns.Count);

        case TreeSorting.PrimaryKeys:
          return SortTableNodes(nodes, x => x.NumberOfPrimaryKeys);

        case TreeSorting.ForeignKeys:
          return SortTableNodes(nodes, x => x.NumberOfForeignKeys);

        case TreeSorting.CheckConstraints:
          return SortTableNodes(nodes, x => x.CheckConstraints.Count);

        case TreeSorting.Indexes:
          return SortTableNodes(nodes, x => x.Indexes.Count);

        case TreeSorting.Triggers:
          return SortTableNodes(nodes, x => x.TriggersList.Triggers.Count);

        case TreeSorting.Usage:
          return SortTableNodes(nodes, x => x.TableUsage);

        case TreeSorting.Size:
          return SortTableNodes(nodes, x => x.TableSizeMB);
      }

      return null;
    }

    private List<TableWpfEntity> SortTableNodes<T>(List<TableWpfEntity> tables, System.Func<TableWpfEntity, T> selector)
    {
      if (InsertVM.SortDesc)
      {
        // Ties are broken by name in ascending order even for descending sorts; row counts 5
        // (Zeta), 10, 5 (Alpha) descending give 10, Alpha, Zeta.
        return tables.OrderByDescending(selector).ThenBy(x => x.Name).ToList();
      }

      return tables.OrderBy(selector).ThenBy(x => x.Name).ToList();
    }

    private List<ViewWpfEntity> SortViewNodes<T>(List<ViewWpfEntity> views, System.Func<ViewWpfEntity, T> selector)
    {
      if (InsertVM.SortDesc)
      {
        return views.OrderByDescending(selector).ThenBy(x => x.Name).ToList();
      }

      return views.OrderBy(selector).ThenBy(x => x.Name).ToList();
    }

    private List<ViewWpfEntity> SortViewNodes(List<ViewWpfEntity> nodes)
    {
      // Only SchemaThenName and ExistingRows have a view counterpart; every other choice sorts
      // views by name.
      switch (InsertVM.SelectedSorting)
      {
        case TreeSorting.SchemaThenName:
          return SortViewNodes(nodes, x => x.FullName);

        case TreeSorting.ExistingRows:
          return SortViewNodes(nodes, x => x.NumberOfExistingRows);

        default:
          return SortViewNodes(nodes, x => x.Name);
      }
    }

    private bool ValidSearchFilter(string name)
    {
      // An empty or null search shows every node.
      if (string.IsNullOrEmpty(InsertVM.DbExplorerSearch))
      {
        return true;
      }

      // Matching is case-insensitive substring search: "ord" matches "Orders" and
      // "CustomerOrders".
      return name.ToLower().Contains(InsertVM.DbExplorerSearch.ToLower());
    }

    private List<ITreeViewElement> GetBaseElements()
    {
      var nodes = new List<ITreeViewElement>();

      if (InsertVM.ShowGlobal)
      {
        nodes.Add(InsertVM.GlobalTreeNode);
      }

      // Profiling results cached across a data reload are restored before the root list is
      // assembled, so they survive the rebuild.
      if (InsertVM.CachedProfilingResultsWhenReloadingData != null)
      {
        InsertVM.ProfilingResultTreeNode = InsertVM.CachedProfilingResultsWhenReloadingData;
      }

      if (InsertVM.ProfilingResultTreeNode != null)
      {
        // The profiling children are rebuilt on every build so they follow the current grouping
        // and column options.
        BuildProfilingResultsTreeNodes();
        nodes.Add(InsertVM.ProfilingResultTreeNode);
      }

      return nodes;
    }

    private void BuildProfilingResultsTreeNodes()
    {
      if (InsertVM.ShowProfilingResultsGroupped)
      {
        IEnumerable<ITreeViewElement> grouppedResults = GetProfilingGrouppedResults();
        InsertVM.ProfilingResultTreeNode.TreeNodes = new ObservableCollection<ITreeViewElement>(grouppedResults);
        return;
      }

      IEnumerable<ITreeViewElement> uniqueResults = GetProfilingUniqueTables();
      InsertVM.ProfilingResultTreeNode.TreeNodes = new ObservableCollection<ITreeViewElement>(uniqueResults);
    }

    private IEnumerable<ITreeViewElement> GetProfilingGrouppedResults()
    {
      foreach (ProfilingGrouppedQueryWpfEntity queryResult in InsertVM.ProfilingResultTreeNode.GruppedQueries)
      {
        // Each query's children are its tables, and each table's children are the columns that
        // pass the profiling column filter; the query entities themselves are returned.
        queryResult.TreeNodes = new ObservableCollection<ITreeViewElement>(queryResult.Tables.Values);
        foreach (var table in queryResult.Tables.Values)
        {
          List<ITreeViewElement> columnNodes = new List<ITreeViewElement>();
          foreach (ProfilingColumnWpfEntity column in table.Columns.Values)
          {
            if (ShouldShowProfilingColumn(column))
            {
              columnNodes.Add(column);
            }
          }

          table.TreeNodes = new ObservableCollection<ITreeViewElement>(columnNodes);
        }
      }

      return InsertVM.ProfilingResultTreeNode.GruppedQueries;
    }

    private bool IsOnlyOneAlreadyAddedCustomGeneratorNode(TableWpfEntity table)
    {
      if (table.CustomGeneratorsList.CustomGenerators.Count == 1)
      {
        if (table.CustomGeneratorsList.TreeNodes?.Count == 1)
        {
          // Casting to object forces a reference comparison, so any overloaded equality operator
          // is bypassed.
          return (object)table.CustomGeneratorsList.CustomGenerators[0] == (object)table.CustomGeneratorsList.TreeNodes[0];
        }
      }

      return false;
    }

    private IEnumerable<ITreeViewElement> GetProfilingUniqueTables()
    {
      var tables = new Dictionary<string, ProfilingTableWpfEntity>();
      var columns = new Dictionary<string, Dictionary<string, ProfilingColumnWpfEntity>>();

      foreach (ProfilingGrouppedQueryWpfEntity queryResult in InsertVM.ProfilingResultTreeNode.GruppedQueries)
      {
        // Only checked queries contribute to the merged table list.
        if (!queryResult.IsChecked)
        {
          continue;
        }

        foreach (var table in queryResult.Tables)
        {
          if (!tables.ContainsKey(table.Key))
          {
            // The first table entity seen for a key represents that table; later queries only
            // contribute columns.
            tables.Add(table.Key, table.Value);
            columns.Add(table.Key, new Dictionary<string, ProfilingColumnWpfEntity>());
          }

          foreach (var column in table.Value.Columns)
          {
            if (columns[table.Key].ContainsKey(column.Key))
            {
              var existingProfilingColumn = columns[table.Key][column.Key];
              // IsUsedByQuery is OR-ed across queries: a column unused in query A but used in
              // query B ends up true, and once true it is never reset.
              if (!existingProfilingColumn.IsUsedByQuery)
              {
                existingProfilingColumn.IsUsedByQuery = column.Value.IsUsedByQuery;
              }
            }
            else
            {
              // Merged columns are new entities that share the underlying Column, so the per-query
              // column entities are not altered.
              var profilingColumn = new ProfilingColumnWpfEntity();
              profilingColumn.Column = column.Value.Column;
              profilingColumn.IsUsedByQuery = column.Value.IsUsedByQuery;
              columns[table.Key].Add(column.Key, profilingColumn);
            }
          }
        }
      }

      foreach (var table in tables)
      {
        var columnsThatNeedsToStay = columns[table.Key].Values.Where(c => ShouldShowProfilingColumn(c)).ToList();
        // This overwrites the children of the first query's table entity, so those entities show
        // merged columns until the grouped view rebuilds them.
        table.Value.TreeNodes = new ObservableCollection<ITreeViewElement>(columnsThatNeedsToStay);
      }

      return tables.Values;
    }
  }
}
