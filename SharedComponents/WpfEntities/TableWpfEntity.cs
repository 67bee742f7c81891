/*
 * Holds one database table's metadata for a WPF tree and grid: its columns, keys, constraints,
 * triggers and indexes, plus generation settings such as the row count and the scripts around data
 * insertion. Most settable properties raise OnPropertyChanged so bound controls follow edits.
 * Usage, size and key counts come from Indexes and Columns, and some of them are cached on their
 * first nonzero read, so those collections should be filled before the figures are read.
 * RefreshAdditionalInfo turns these figures into the AdditionalInfo summary and rebuilds Tooltip
 * from DependentTables, and it has to be called again after the data changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using SharedComponents.Common.Enums;
using SharedComponents.Common.Extensions;
using SharedComponents.Common.Helpers;
using SharedComponents.WpfEntities.Base;
using System.Diagnostics;
using System.Collections.ObjectModel;
using DataGenerator.Resources.Languages;
using SharedComponents.Interfaces;

namespace SharedComponents.WpfEntities {
[DebuggerDisplay("{FullName}")]
public class TableWpfEntity: CheckNameWpfEntity, ITreeViewElement, INameDbEntity {
    #region Private
    string _DisplayName;
    string _TableUsageWithReadAndWrite;
    long _TableUsage;
    double _TableSizeMB;
    int _NumberOfForeignKeys;
    int _NumberOfPrimaryKeys;
    string _Tooltip;
    ObservableCollection<ITreeViewElement> _TreeNodes;
    bool _IsExpanded;
    bool _IsSelected;
    int? _NumberOfRows;
    string _AdditionalInfo;
    long? _NumberOfExistingRows;
    string _ScriptBeforeExecution;
    string _ScriptAfterExecution;
    #endregion

    public int ObjectId {get;set;}

    /// <summary>
    /// Prefixes the runtime type name, so a derived type yields a different key for the same
    /// FullName; the part after the dot is whatever SharedHelper.GetFullName returns.
    /// </summary>
    public string Key => GetType().Name + "." + FullName;
    
    public DatabaseWpfEntity Db {get;set;}

    /// <summary>
    /// Brackets each part: server S1, database D, schema dbo and name T give [S1].[D].[dbo].[T].
    /// The constructor leaves Db unset, so it must be assigned first or this read throws.
    /// </summary>
    public string FullDbKey => "["+Db.Server + "].["+Db.Name + "].["+Schema + "].["+Name+"]";
    public string DisplayName {
        get => _DisplayName;
        set {
            _DisplayName = value;
            OnPropertyChanged(nameof(DisplayName));
        }
    }

    public string TableUsageWithReadAndWrite {
        get {
            // Computed once and then kept, because the interpolated text is never empty; later
            // index changes are not reflected. Example: two indexes with usage 10 and 5, reads 7
            // and 3, and writes 2 and 1 give 15(R:10/W:3).
            if (string.IsNullOrEmpty(_TableUsageWithReadAndWrite))
            {
                var overallUsage = Indexes.Sum(x => x.IndexUseage);
                var overallReads = Indexes.Sum(x => x.UserReads);
                var overallWrites = Indexes.Sum(x => x.UserUpdates);
                _TableUsageWithReadAndWrite =
                    $"{overallUsage}(R:{overallReads}/W:{overallWrites})";
            }

            return _TableUsageWithReadAndWrite;
        }
    }

    public long TableUsage {
        get {
            // Zero doubles as the not-yet-computed marker, so a table whose indexes sum to 0 is
            // summed again on every read, while a nonzero sum stays fixed after later index
            // changes.
            if (_TableUsage == 0) _TableUsage = Indexes.Sum(x => x.IndexUseage);
            return _TableUsage;
        }
    }

    public double TableSizeMB {
        get {
            // Cached the same way as TableUsage, here summing IndexSizeMB.
            if (_TableSizeMB == 0) _TableSizeMB = Indexes.Sum(x => x.IndexSizeMB);
            return _TableSizeMB;
        }
    }

    public int NumberOfForeignKeys {
        get {
            // Counts columns flagged as foreign keys. As with the usage figures, zero means
            // recount on the next read, and a nonzero count is kept.
            if (_NumberOfForeignKeys == 0) {
                _NumberOfForeignKeys = Columns.Values.Count(c => c.IsForeignKey);                
            }
    
            return _NumberOfForeignKeys;
        }
            
    }

    public int NumberOfPrimaryKeys {
        get {
            if (_NumberOfPrimaryKeys == 0)
            {
                // Cached the same way as NumberOfForeignKeys.
                _NumberOfPrimaryKeys = Columns.Values.Count(c => c.IsPrimaryKey);                
            }

            return _NumberOfPrimaryKeys;
        }
    }

    public string Tooltip {
        get => _Tooltip;
        set {
            _Tooltip = value;
            OnPropertyChanged(nameof(Tooltip));
        }
    }
    #region TreeView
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
    #endregion
    public int? NumberOfRows
    {
        get => _NumberOfRows;
        set {
            _NumberOfRows = value;
            OnPropertyChanged(nameof(NumberOfRows));
        }
    }

    public string AdditionalInfo {
        get => _AdditionalInfo;

        // Only RefreshAdditionalInfo writes this, so the summary stays stale until that method
        // runs.
        private set {
            _AdditionalInfo = value;
            OnPropertyChanged(nameof(AdditionalInfo));
        }
    }

    /// <summary>
    /// Number of rows in table copy in database
    /// </summary>
    public long? NumberOfExistingRows{
        get => _NumberOfExistingRows;
        set {
            _NumberOfExistingRows = value;
            OnPropertyChanged(nameof(NumberOfExistingRows));
        }
    }

    /// <summary>
    /// Additional script which is executed before insertion of table data.
    /// </summary>
    public string ScriptBeforeExecution {
        get => _ScriptBeforeExecution;
        set {
            _ScriptBeforeExecution = value;
            OnPropertyChanged(nameof(ScriptBeforeExecution));
        }
    }

    /// <summary>
    /// Additional script which is executed after insertion of table data.
    /// </summary>
    public string ScriptAfterExecution {
        get => _ScriptAfterExecution;
        set {
            _ScriptAfterExecution = value;
            OnPropertyChanged(nameof(ScriptAfterExecution));
        }
    }

    public int SchemaId { get; set; }
    public string Schema { get; set; }

    public string FullName => SharedHelper.GetFullName(Schema, Name);
    /// <summary>
    /// Definition of every column in the table. Key=ColumnName
    /// </summary>
    public Dictionary<string, ColumnWpfEntity> Columns { get; set; }

    public List<DependentTableWpfEntity> DependentTables { get; set; }

    public List<ForeignKeyWpfEntity> ForeignKeys { get; set; }

    public TriggersListWpfEntity TriggersList { get; set; }

    public List<UniqueConstraintWpfEntity> UniqueConstraints { get; set; }

    public List<CheckConstraintWpfEntity> CheckConstraints { get; set; }

    public string FolderPath { get; set; }

    public CustomGeneratorsListWpfEntity CustomGeneratorsList { get; set; }

    public List<IndexWpfEntity> Indexes { get; set; }

    public bool IsMemoryOptimized { get; set; }
    /// <summary>
    /// Only system-versioned temporal tables count as having a history table, which adds the H
    /// marker in RefreshAdditionalInfo.
    /// </summary>
    public bool HasHistoryTable => TemporalType == TemporalType.SystemVersioned;

    public TemporalType TemporalType { get; set; }
    /// <summary>
    /// Takes the minimum across indexes via MinOrDefault. Unlike the cached figures above, this and
    /// the sums below are recomputed on each read.
    /// </summary>
    public DateTime? LastUserRead => Indexes.MinOrDefault(x => x.LastUserRead);
    public DateTime? LastUserWrite => Indexes.MinOrDefault(x=>x.LastUserUpdate);
    public long UserReads => Indexes.Sum(x => x.UserReads);
    public long UserWrites => Indexes.Sum(x => x.UserUpdates);
    public long UserSeeks => Indexes.Sum(x => x.UserSeeks);
    public long UserScans => Indexes.Sum(x => x.UserScans);
    public long UserLookups => Indexes.Sum(x => x.UserLookups);
    public long LeafInsertCount => Indexes.Sum(x => x.LeafInsertCount);
    public long LeafUpdateCount => Indexes.Sum(x => x.LeafUpdateCount);
    public long LeafDeleteCount => Indexes.Sum(x => x.LeafDeleteCount);

    /// <summary>
    /// Fks generated based on columns in this table
    /// </summary>
    public List<ForeignKeyWpfEntity> ProposedFks { get; set; }
    
    /// <summary>
    /// Fks generated which depend on columns in this table
    /// </summary>
    public List<ForeignKeyWpfEntity> ProposedFksDependand { get; set; }

    public string MissingFkCompareName { get; set; }

    /// <summary>
    /// Every collection starts empty, so the derived properties and RefreshAdditionalInfo can run
    /// before any metadata is loaded; Db, Schema and Name are left unset.
    /// </summary>
    public TableWpfEntity()
    {
        ProposedFks= new List<ForeignKeyWpfEntity>();
        ProposedFksDependand = new List<ForeignKeyWpfEntity>();
        TreeNodes = new ObservableCollection<ITreeViewElement>();
        Indexes= new List<IndexWpfEntity>();
        CheckConstraints = new List<CheckConstraintWpfEntity>();
        UniqueConstraints = new List<UniqueConstraintWpfEntity>();
        TriggersList= new TriggersListWpfEntity();
        ForeignKeys = new List<ForeignKeyWpfEntity>();
        // Case-insensitive keys: a lookup of ID finds a column stored as Id, and adding both names
        // would collide.
        Columns = new Dictionary<string, ColumnWpfEntity>(StringComparer.OrdinalIgnoreCase);
        DependentTables= new List<DependentTableWpfEntity>();
        // The generator list is handed this table instance.
        CustomGeneratorsList= new CustomGeneratorsListWpfEntity(this);
    }

    /// <summary>
    /// Raises a change for NumberOfRows so bindings re-query the indexer below, whose NumberOfRows
    /// rule takes IsChecked as input.
    /// </summary>
    protected override void CheckChanged()
    {
        OnPropertyChanged(nameof(NumberOfRows));
    }

    /// <summary>
    /// Reading NumberOfForeignKeys, NumberOfPrimaryKeys, TableUsage and TableSizeMB here also fills
    /// their caches. Example: a memory-optimized, system-versioned table with 5 columns, 3 of them
    /// non-nullable and 4 checked, starts with MO  H  Col: 3/4/5.
    /// </summary>
    public void RefreshAdditionalInfo() {
        var sb = new StringBuilder(40);
        if (IsMemoryOptimized)
            sb.Append("MO  ");

        if (HasHistoryTable)
            sb.Append("H  ");

        // Col shows required/checked/total, and a single column can count toward both of the first
        // two.
        var numberOfRequired = 0;
        var numberOfChecked = 0;
        foreach (var col in this.Columns.Values) {
            if (!col.IsNullable)
                numberOfRequired++;
            if (col.IsChecked)
                numberOfChecked++;
        }
        sb.Append($"Col: {numberOfRequired}/{numberOfChecked}/{this.Columns.Count}   ");

        // T shows checked triggers over all triggers.
        var nmbOfTriggers= this.TriggersList.Triggers.Count(x => x.IsChecked);
        sb.Append($"T: {nmbOfTriggers}/{this.TriggersList.Triggers.Count}   ");
        sb.Append($"Check: {this.CheckConstraints.Count}   ");
        sb.Append($"IX: {this.Indexes.Count}   ");
        sb.Append($"FK: {this.NumberOfForeignKeys}   ");
        sb.Append($"PK: {this.NumberOfPrimaryKeys}   ");
        sb.Append($"Use: {this.TableUsage}   ");
        sb.Append($"S: {this.TableSizeMB}");

        this.AdditionalInfo = sb.ToString();

        this.Tooltip =  this.CreateTooltip();

    }

    /// <summary>
    /// Returns null when there are no dependent tables. Otherwise it puts the label on its own
    /// line, then one table name per line, adding (Nullable) for nullable relations; dependents A
    /// and nullable B end as A, newline, B (Nullable).
    /// </summary>
    private string CreateTooltip() {

        if (this.DependentTables == null ||
            this.DependentTables.Count == 0) return null;

        var tooltip= Languages.lblDependantTables;
        tooltip+= Environment.NewLine;
        foreach (var item in this.DependentTables) {
            tooltip+= item.Table.Name;
            if (item.IsNullableRelation)
                tooltip += " (Nullable)";
            // Leaves out the newline after the final entry so the text does not end in an empty
            // line.
            if (this.DependentTables.Last() != item)
                tooltip += Environment.NewLine;
        }
        return tooltip;
    }

    /// <summary>
    /// Only NumberOfRows has its own rule here: the Check chain, given IsChecked, applies Required
    /// and then Int(1), and its result is cast to string. Every other property falls through to the
    /// base indexer.
    /// </summary>
    public override string this[string columnName] {
        get {
            if (columnName == nameof(NumberOfRows))
                return (string) Check(columnName, IsChecked)
                    .Required()
                    .Int(1);

            return base[columnName];

        }
    }
}
}
