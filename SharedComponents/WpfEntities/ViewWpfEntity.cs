/*
 * Holds a database view's metadata for the same tree as tables: its definition, output columns,
 * the tables it reads with their per-column usage, and the names of tables that could not be fully
 * analyzed. IsFullyAnalyzed, NumberOfUsedColumns and Tooltip are worked out on each read from
 * NotFullyAnalyzedTables and Tables, and none of them raises a change notification of its own.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using SharedComponents.Common.Helpers;
using SharedComponents.WpfEntities.Base;
using System.Diagnostics;
using DataGenerator.Resources.Languages;
using SharedComponents.Interfaces;

namespace SharedComponents.WpfEntities {
    [DebuggerDisplay("{FullName}")]

public class ViewWpfEntity: CheckNameWpfEntity, ITreeViewElement, INameDbEntity {

    private ObservableCollection<ITreeViewElement> _TreeNodes;
    private bool _IsExpanded;
    private bool _IsSelected;
    private string _DisplayName;
    /// <summary>
    /// Number of rows in table copy in database
    /// </summary>
    private long? _NumberOfExistingRows;


    /// <summary>
    /// Same bracketed form as TableWpfEntity.FullDbKey; the constructor leaves Db unset, so it must
    /// be assigned before this is read.
    /// </summary>
    public string FullDbKey => "["+Db.Server + "].["+Db.Name + "].["+Schema + "].["+Name+"]";

    public DatabaseWpfEntity Db { get; set; }

    /// <summary>
    /// Always null, unlike tables and columns, which build a key from their type and name.
    /// </summary>
    public string Key => null; 
    public ObservableCollection<ITreeViewElement> TreeNodes {
        get => _TreeNodes;
        set {
            _TreeNodes = value;
            OnPropertyChanged(nameof(TreeNodes));
        }
    }
    
    public bool IsExpanded {
        get => _IsExpanded;
        set {
            _IsExpanded = value;
            OnPropertyChanged(nameof(IsExpanded));
        }
    }

    public bool IsSelected {
        get => _IsSelected;
        set {
            _IsSelected = value;
            OnPropertyChanged(nameof(IsSelected));
        }
    }
    public string DisplayName
    {
        get => _DisplayName;
        set {
            _DisplayName = value;
            OnPropertyChanged(nameof(DisplayName));
        }
    }
    
    /// <summary>
    /// True exactly when NotFullyAnalyzedTables is empty, and that list is checked again on each
    /// read.
    /// </summary>
    public bool IsFullyAnalyzed => NotFullyAnalyzedTables.Count == 0; 

    /// <summary>
    /// Number of columns which are used in view output structure. In case that view is combination of multiple columns with asterix
    /// then this value could be biger than number of columns in the view.
    /// If asterix is used one of columns could be used multiple times.
    /// </summary>
    public int NumberOfUsedColumns=> Tables.Values.Sum(x=> x.Columns.Count(c => c.Value.IsUsedByView));

    public long? NumberOfExistingRows {
        get => _NumberOfExistingRows;
        set {
            _NumberOfExistingRows = value;
            OnPropertyChanged(nameof(NumberOfExistingRows));
        }
    }

    #region Tree View

    /// <summary>
    /// Rebuilt on each read and null while every table is analyzed.
    /// </summary>
    public string Tooltip => GetTooltip();
    #endregion
    public string Schema { get; set; }

    public string FullName => SharedHelper.GetFullName(Schema, Name);
    public string Definition { get; set; }
    public Dictionary<string, ViewTableWpfEntity> Tables { get; set; }

    public List<string> NotFullyAnalyzedTables { get; set; }

    public List<ColumnWpfEntity> OutputColumnns { get; set; }

    public List<ForeignKeyWpfEntity> ProposedFks { get; set; }

    public string MissingFkCompareName { get; set; }

    public ViewWpfEntity()
    {
        ProposedFks= new List<ForeignKeyWpfEntity>();
        NotFullyAnalyzedTables = new List<string>();
        TreeNodes = new ObservableCollection<ITreeViewElement>();
        OutputColumnns = new List<ColumnWpfEntity>();
        // Tables uses the default case-sensitive string comparer, unlike the case-insensitive
        // column dictionaries.
        Tables = new Dictionary<string, ViewTableWpfEntity>();
    }


    /// <summary>
    /// Example: with dbo.A and dbo.B pending, it returns the ttViewTableNotFullyAnalyzed text, a
    /// newline, dbo.A, a newline and dbo.B. string.Join puts separators only between items, so the
    /// text has no trailing newline.
    /// </summary>
    private string GetTooltip() {
        if (NotFullyAnalyzedTables.Count < 1) {
            return null;
        }

        return Languages.ttViewTableNotFullyAnalyzed + Environment.NewLine +
               string.Join(Environment.NewLine, NotFullyAnalyzedTables);
    }
}

}
