using System.Collections.Generic;
using System.Linq;
using DataGenerator.ViewModel.StartUp;
using SharedComponents.Common.Enums;
using SharedComponents.WpfEntities;

namespace DataGenerator.ViewModel.Details
{
  /// <summary>
  /// References view model
  /// </summary>
  public class TableDetailReferencesViewModel : BaseViewModel
  {
    #region Protected members
    /// <summary>
    /// Holds the foreign-key references followed by the dependant references; see
    /// GetReferencesData.
    /// </summary>
    private List<ReferenceWpfEntity> _References;
    #endregion

    #region Properties

    /// <summary>
    /// The table
    /// </summary>
    public TableWpfEntity Table { get; set; }

    /// <summary>
    /// Parent VM
    /// </summary>
    public TableDetailViewModel ParentVM { get; set; }

    /// <summary>
    /// The list of references
    /// </summary>
    public List<ReferenceWpfEntity> References
    {
      get
      {
        return _References;
      }
      set
      {
        _References = value;
        OnPropertyChanged(nameof(References));
      }
    }

    #endregion

    #region Constructor

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="parentVM">Detail view model</param>
    public TableDetailReferencesViewModel(TableDetailViewModel parentVM)
    {
      ParentVM = parentVM;
      // Table is read from the parent once here, so assigning ParentVM.Table later does not update
      // this view model.
      Table = ParentVM.Table;

      // Must run after Table is set, because both reference builders read Table.
      References = GetReferencesData();
    }
    #endregion

    #region Logic

    /// <summary>
    /// Gets the references
    /// </summary>
    private List<ReferenceWpfEntity> GetReferencesData()
    {
      var references = GetForeignKeyReferenceData();

      // Dependant references are appended after the foreign-key ones, so the foreign-key entries
      // always come first in the list.
      var dependents = GetDependantData();

      references.AddRange(dependents);

      return references;
    }

    /// <summary>
    /// Gets the dependant data
    /// </summary>
    private List<ReferenceWpfEntity> GetDependantData()
    {
      var references = new List<ReferenceWpfEntity>();

      // A null DependentTables list yields no dependant references instead of failing.
      if(Table.DependentTables == null)
      {
        return references;
      }

      foreach(var dependent in Table.DependentTables)
      {
        // Do not include itself
        if(dependent.Table == Table)
        {
          continue;
        }

        var reference = new ReferenceWpfEntity(dependent.Table);
        reference.Type = ReferenceType.Dependant;
        reference.RelatedColumns.AddRange(dependent.DependentColumns);
        references.Add(reference);
      }

      return references;
    }

    /// <summary>
    /// Gets the foreign key data
    /// </summary>
    private List<ReferenceWpfEntity> GetForeignKeyReferenceData()
    {
      var references = new List<ReferenceWpfEntity>();

      // ForeignKeys must not be null. Foreign keys that share a Group form one composite
      // reference: two keys with Group 3 give a single entry with two related columns. Keys with a
      // null Group each become their own entry.
      var fkTables = Table.ForeignKeys
        .GroupBy(x => x.Group)
        .Select(g => new
        {
          Key = g.Key,
          Values = g.ToList()
        }).ToList();

      foreach(var fkGroup in fkTables)
      {
        // No group assigned
        if(fkGroup.Key == null)
        {
          // add each as separate reference
          foreach(var fk in fkGroup.Values)
          {
            AddFkReference(new List<ForeignKeyWpfEntity> { fk }, references);
          }
        }
        // Grouped by group ID
        else
        {
          AddFkReference(fkGroup.Values, references);
        }
      }

      return references;
    }

    /// <summary>
    /// Adds FK reference
    /// </summary>
    /// <param name="fks">List of FKs</param>
    /// <param name="references">Collection of references</param>
    private void AddFkReference(IEnumerable<ForeignKeyWpfEntity> fks, List<ReferenceWpfEntity> references)
    {
      // fks must be non-empty, or First throws; groups from GroupBy are never empty. The target
      // table and the Self/Child type come from the first key only, so the whole group is treated
      // as pointing at that key's tables.
      var firstFk = fks.First();

      var reference = new ReferenceWpfEntity(firstFk.EndOneTable);

      if(firstFk.EndOneTable == firstFk.EndTwoTable)
      {
        reference.Type = ReferenceType.Self;
      }
      else
      {
        // Direction to master
        reference.Type = ReferenceType.Child;
      }

      // Related columns keep the order of the keys in the group.
      reference.RelatedColumns.AddRange(fks.Select(x => x.EndTwoColumn));

      references.Add(reference);
    }

    #endregion
  }
}
