/*
 * Converts a loaded database model into its WPF counterpart, mapping tables with their columns,
 * triggers and constraints first, then views, synonyms, schemas, relations and back-references to
 * the database. Column objects are created once per table, and every later step (indexes,
 * constraints, foreign keys, dependent tables, view tables) looks them up by name, so the result
 * shares those instances. Lookups by full name into the mapped tables dictionary throw if a
 * referenced table was not mapped. A reverse map also builds a bare TableEntity from a WPF table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataLoaders.Entities.Db;
using SharedComponents.Common.Enums;
using SharedComponents.WpfEntities;

namespace DataLoaders.Mappers
{
    public class DatabaseMapper
    {
        /// <summary>
        /// Runs the steps in a fixed order: tables first, because views, schemas and relations look
        /// tables up in dbWpf.Tables by full name, and the Db back-references last, once Schemas
        /// exists.
        /// </summary>
        public DatabaseWpfEntity Map(DatabaseEntity db)
        {
            var dbWpf = new DatabaseWpfEntity();

            dbWpf.LoadDate = db.LoadDate;
            dbWpf.ConnectionString = db.ConnectionString;
            dbWpf.Server = db.Server;
            dbWpf.Size = db.Size;
            dbWpf.Id = db.Id;
            // Shares the same dictionary instance rather than copying it.
            dbWpf.AllDbObjects = db.AllDbObjects;
            dbWpf.MissingIndexStatsPersmissions = db.MissingIndexStatsPersmissions;
            dbWpf.Name = db.Name;
            dbWpf.Tables = MapTables(db.Tables);
            // Takes dbWpf so view tables can link to the table entities mapped on the line above.
            dbWpf.Views = MapViews(db.Views, dbWpf);
            dbWpf.Synonyms = MapSynonyms(db.Synonyms);
            // Needs Tables and Views already set, and must run before FillDbInfo, which walks the
            // Schemas created here.
            CreateSchemas(dbWpf);
            MapRelations(dbWpf, db);
            FillDbInfo(dbWpf);

            return dbWpf;
        }

        /// <summary>
        /// Sets the Db back-reference on every synonym, schema, table and view; ToList copies the
        /// dictionary values only to use List.ForEach.
        /// </summary>
        private void FillDbInfo(DatabaseWpfEntity dbWpf)
        {
            dbWpf.Synonyms.ForEach(x => x.Db = dbWpf);
            dbWpf.Schemas.ForEach(x => x.Db = dbWpf);
            dbWpf.Tables.Values.ToList().ForEach(x => x.Db = dbWpf);
            dbWpf.Views.Values.ToList().ForEach(x => x.Db = dbWpf);
        }

        /// <summary>
        /// Copies each synonym's plain fields, keeping the input order.
        /// </summary>
        private List<SynonymWpfEntity> MapSynonyms(List<SynonymEntity> synonyms)
        {
            var output = new List<SynonymWpfEntity>();

            foreach (var syn in synonyms)
            {
                var synWpf = new SynonymWpfEntity();
                synWpf.BaseObjectName = syn.BaseObjectName;
                synWpf.Id = syn.Id;
                synWpf.Name = syn.Name;
                synWpf.Schema = syn.Schema;
                synWpf.SchemaId = syn.SchemaId;

                output.Add(synWpf);
            }

            return output;
        }

        /// <summary>
        /// Builds one schema per distinct name, seeded from AllDbObjects so schemas holding only
        /// other object kinds still appear with no tables or views, then files each table and view
        /// under its schema. Names compare case-sensitively. For example, objects in sales and dbo
        /// plus a table dbo.A give dbo holding A and an empty sales.
        /// </summary>
        private void CreateSchemas(DatabaseWpfEntity dbWpf)
        {
            var schemas = new Dictionary<string, SchemaWpfEntity>();

            foreach (var obj in dbWpf.AllDbObjects.Values)
            {
                if (!schemas.ContainsKey(obj.SchemaName)) AddSchema(schemas, obj.SchemaName);
            }

            foreach (var table in dbWpf.Tables.Values)
            {
                if (!schemas.ContainsKey(table.Schema)) AddSchema(schemas, table.Schema);

                schemas[table.Schema].Tables.Add(table.FullName, table);
            }

            foreach (var view in dbWpf.Views.Values)
            {
                if (!schemas.ContainsKey(view.Schema)) AddSchema(schemas, view.Schema);

                schemas[view.Schema].Views.Add(view.FullName, view);
            }

            // Orders schemas by name with the default culture-sensitive string comparison, so the
            // example above lists dbo before sales.
            dbWpf.Schemas = schemas.Values.OrderBy(x => x.Name).ToList();
        }

        /// <summary>
        /// Callers check ContainsKey first, since Dictionary.Add throws on a duplicate name.
        /// </summary>
        private void AddSchema(Dictionary<string, SchemaWpfEntity> schemas, string schemaName)
        {
            var schema = new SchemaWpfEntity();
            schema.Name = schemaName;

            schemas.Add(schemaName, schema);
        }

        /// <summary>
        /// Carries only name, schema, memory-optimized flag and temporal type; every other
        /// TableEntity property keeps whatever its constructor sets.
        /// </summary>
        public TableEntity Map(TableWpfEntity tableWpf)
        {
            return new TableEntity
            {
                Name = tableWpf.Name,
                Schema = tableWpf.Schema,
                IsMemoryOptimized = tableWpf.IsMemoryOptimized,
                TemporalType = tableWpf.TemporalType
            };
        }

        /// <summary>
        /// For each source table, attaches dependent tables and foreign keys to its mapped
        /// counterpart and also gathers every foreign key into one database-wide list; the same
        /// ForeignKeyWpfEntity instance lands in both lists.
        /// </summary>
        private void MapRelations(DatabaseWpfEntity dbWpf, DatabaseEntity db)
        {
            var allFk = new List<ForeignKeyWpfEntity>();

            foreach (var table in db.Tables.Values)
            {
                MapDependantTables(dbWpf, table);
                MapFK(dbWpf, table, ref allFk);
            }

            dbWpf.ForeignKeys = allFk;
            // Sorts by end two table full name using culture-sensitive CompareTo; List.Sort is
            // unstable, so keys sharing an end two table have no guaranteed order.
            dbWpf.ForeignKeys.Sort((x1, x2) => x1.EndTwoTable.FullName.CompareTo(x2.EndTwoTable.FullName));
        }

        /// <summary>
        /// Resolves both ends through dbWpf.Tables by full name, then through each end table's
        /// Columns by column name, which ignores case; a missing table or column throws
        /// KeyNotFoundException. Each key is attached to the table whose ForeignKeys list held it.
        /// </summary>
        private static void MapFK(DatabaseWpfEntity dbWpf, TableEntity table, ref List<ForeignKeyWpfEntity> allFk)
        {
            var tableWpf = dbWpf.Tables[table.FullName];
            foreach (var fk in table.ForeignKeys)
            {
                var fkWpf = new ForeignKeyWpfEntity();

                fkWpf.Relationship = fk.Relationship;
                fkWpf.Name = fk.Name;
                fkWpf.Group = fk.Group;

                fkWpf.EndOneTable = dbWpf.Tables[fk.EndOneTable.FullName];
                fkWpf.EndTwoTable = dbWpf.Tables[fk.EndTwoTable.FullName];

                fkWpf.EndOneColumn = fkWpf.EndOneTable.Columns[fk.EndOneColumn.Name];
                fkWpf.EndTwoColumn = fkWpf.EndTwoTable.Columns[fk.EndTwoColumn.Name];

                fkWpf.CascadeDelete = fk.CascadeDelete;

                allFk.Add(fkWpf);
                tableWpf.ForeignKeys.Add(fkWpf);
            }
        }

        /// <summary>
        /// Rebuilds each dependent entry against mapped objects: the table by full name, and its
        /// columns by name within that dependent table's own columns, not the owning table's.
        /// </summary>
        private void MapDependantTables(DatabaseWpfEntity dbWpf, TableEntity table)
        {
            var tableWpf = dbWpf.Tables[table.FullName];

            foreach (var t in table.DependentTables)
            {
                var depTableWpf = new DependentTableWpfEntity();

                depTableWpf.Table = dbWpf.Tables[t.Table.FullName];
                depTableWpf.DependentColumns = GetColumns(t.DependentColumns, depTableWpf.Table.Columns);

                tableWpf.DependentTables.Add(depTableWpf);
            }
        }

        /// <summary>
        /// Maps each view with its tables and output columns, keyed by the mapped view's FullName;
        /// a repeated key makes Add throw.
        /// </summary>
        private Dictionary<string, ViewWpfEntity> MapViews(Dictionary<string, ViewEntity> views, DatabaseWpfEntity db)
        {
            var output = new Dictionary<string, ViewWpfEntity>();

            foreach (var view in views.Values)
            {
                var viewWpf = new ViewWpfEntity();
                viewWpf.Definition = view.Definition;
                viewWpf.Name = view.Name;
                viewWpf.NumberOfExistingRows = view.NumberOfExistingRows;
                viewWpf.Schema = view.Schema;
                viewWpf.Tables = MapViewTables(view.Tables, db, viewWpf);

                foreach (var viewcol in view.OutputColumnns)
                {
                    // A null table makes IsColumnChecked skip the unique constraint test, so a
                    // nullable view column is never checked, while a non-nullable plain one still
                    // is.
                    var viewColWpf = MapColumn(viewcol, null);
                    // View output columns are linked through View; this method does not set Table.
                    viewColWpf.View = viewWpf;
                    viewWpf.OutputColumnns.Add(viewColWpf);
                }

                output.Add(viewWpf.FullName, viewWpf);
            }

            return output;
        }

        /// <summary>
        /// Matches each table the view references against the mapped tables by FullNameWithoutDb. A
        /// match yields a wrapper holding every column of that table, with IsUsedByView set on the
        /// ones the view names; a name the table lacks, or a table not found at all, records the
        /// table once in NotFullyAnalyzedTables, and unfound tables are left out of the result. For
        /// example, a view reading Id and Foo from dbo.Orders, whose columns are Id and Total,
        /// gives Id used, Total unused and dbo.Orders marked not fully analyzed.
        /// </summary>
        private Dictionary<string, ViewTableWpfEntity> MapViewTables(Dictionary<string, ViewTableEntity> tables, DatabaseWpfEntity db, ViewWpfEntity view)
        {
            var output = new Dictionary<string, ViewTableWpfEntity>();

            foreach (var viewTable in tables.Values)
            {
                var viewTableWpf = new ViewTableWpfEntity() { View = view };
       
                if (db.Tables.ContainsKey(viewTable.FullNameWithoutDb))
                {
                    viewTableWpf.Table = db.Tables[viewTable.FullNameWithoutDb];
                    
                    foreach (var tableColumn in viewTableWpf.Table.Columns.Values)
                    {
                        var viewColumnWpf = new ViewColumnWpfEntity();
                        viewColumnWpf.Column = tableColumn;
                        viewTableWpf.Columns.Add(tableColumn.Name, viewColumnWpf);
                    }
  
                    foreach (var viewColName in viewTable.Columns)
                    {
                        if (!viewTableWpf.Columns.ContainsKey(viewColName))
                        {
                            // The Contains check keeps each table name in the list at most once,
                            // even when several of its columns are missing.
                            if (!view.NotFullyAnalyzedTables.Contains(viewTable.FullNameWithoutDb))
                            {
                                view.NotFullyAnalyzedTables.Add(viewTable.FullNameWithoutDb);
                            }
                        }
                        else
                        {
                            viewTableWpf.Columns[viewColName].IsUsedByView = true;
                        }
                    }

                    output.Add(viewTableWpf.Table.FullName, viewTableWpf);
                }
                else
                {
                    if (!view.NotFullyAnalyzedTables.Contains(viewTable.FullNameWithoutDb))
                    {
                        view.NotFullyAnalyzedTables.Add(viewTable.FullNameWithoutDb);
                    }
                }
            }
            
            return output;
        }

        /// <summary>
        /// Builds each WPF table keyed by the source table's full name. Columns are mapped first
        /// because unique constraints, check constraints and indexes resolve their columns from
        /// tableWpf.Columns by name; foreign keys and dependent tables are filled later by
        /// MapRelations, once every table exists.
        /// </summary>
        private Dictionary<string, TableWpfEntity> MapTables(Dictionary<string, TableEntity> tables)
        {
            var output = new Dictionary<string, TableWpfEntity>();

            foreach (var table in tables.Values)
            {
                var tableWpf = new TableWpfEntity();
                // Passes the source table so IsColumnChecked can consult its unique constraints.
                tableWpf.Columns = Map(table.Columns, tableWpf, table);
                tableWpf.Name = table.Name;
                tableWpf.Schema = table.Schema;
                tableWpf.SchemaId = table.SchemaId;
                tableWpf.TriggersList.Triggers = Map(table.Triggers, tableWpf);
                tableWpf.UniqueConstraints = Map(table.UniqueConstraints, tableWpf.Columns);
                tableWpf.NumberOfExistingRows = table.NumberOfExistingRows;
                tableWpf.CheckConstraints = Map(table.CheckConstraints, tableWpf.Columns, tableWpf);
                tableWpf.Indexes = Map(table.Indexes, tableWpf.Columns, tableWpf);
                tableWpf.TemporalType = table.TemporalType;
                tableWpf.IsMemoryOptimized = table.IsMemoryOptimized;
                tableWpf.ObjectId = table.ObjectId;

                output.Add(table.FullName, tableWpf);
            }

            return output;
        }

        /// <summary>
        /// Copies index settings and usage statistics unchanged, and resolves key and included
        /// columns to the table's shared column objects.
        /// </summary>
        private List<IndexWpfEntity> Map(List<IndexEntity> indexes, Dictionary<string, ColumnWpfEntity> columns, TableWpfEntity table)
        {
            var output = new List<IndexWpfEntity>();

            foreach (var index in indexes)
            {
                var indexWpf = new IndexWpfEntity();
                indexWpf.Name = index.Name;
                indexWpf.Columns = GetColumns(index.Columns, columns);
                indexWpf.IncludedColumns = GetColumns(index.IncludedColumns, columns);
                indexWpf.Table = table;
                indexWpf.Description = index.Description;
                indexWpf.IsDisabled = index.IsDisabled;
                indexWpf.IsPrimaryKey = index.IsPrimaryKey;
                indexWpf.IsUnique = index.IsUnique;
                indexWpf.IsUniqueConstraint = index.IsUniqueConstraint;
                indexWpf.IndexType = index.IndexType;
                indexWpf.UserSeeks = index.UserSeeks;
                indexWpf.UserScans = index.UserScans;
                indexWpf.UserLookups = index.UserLookups;
                indexWpf.UserUpdates = index.UserUpdates;
                indexWpf.LastUserSeek = index.LastUserSeek;
                indexWpf.LastUserScan = index.LastUserScan;
                indexWpf.LastUserLookup = index.LastUserLookup;
                indexWpf.LastUserUpdate = index.LastUserUpdate;
                indexWpf.LeafInsertCount = index.LeafInsertCount;
                indexWpf.LeafUpdateCount = index.LeafUpdateCount;
                indexWpf.LeafDeleteCount = index.LeafDeleteCount;
                indexWpf.IndexSizeMB = index.IndexSizeMB;

                output.Add(indexWpf);
            }

            return output;
        }

        /// <summary>
        /// Besides resolving columns, adds each check back to every column it covers, so table and
        /// columns hold the same check instances.
        /// </summary>
        private List<CheckConstraintWpfEntity> Map(List<CheckConstraintEntity> checkConstraints, Dictionary<string, ColumnWpfEntity> columns, TableWpfEntity table)
        {
            var output = new List<CheckConstraintWpfEntity>();

            foreach (var check in checkConstraints)
            {
                var checkWpf = new CheckConstraintWpfEntity();
                checkWpf.Expression = check.Expression;
                checkWpf.Name = check.Name;
                checkWpf.Table = table;
                checkWpf.Columns = GetColumns(check.Columns, columns);

                foreach (var columnWpf in checkWpf.Columns)
                {
                    columnWpf.CheckConstraints.Add(checkWpf);
                }

                checkWpf.Group = check.Group;

                output.Add(checkWpf);
            }

            return output;
        }

        /// <summary>
        /// Resolves the constraint's columns to shared column objects; when IsOneColumnConstraint
        /// is true, the first column is flagged IsOneColumnUniqueConstraint.
        /// </summary>
        private List<UniqueConstraintWpfEntity> Map(List<UniqueConstraintEntity> uniqueConstraints, Dictionary<string, ColumnWpfEntity> columns)
        {
            var output = new List<UniqueConstraintWpfEntity>();

            foreach (var unique in uniqueConstraints)
            {
                var uniqueWpf = new UniqueConstraintWpfEntity();
                uniqueWpf.Columns = GetColumns(unique.Columns, columns);

                if (uniqueWpf.IsOneColumnConstraint)
                {
                    uniqueWpf.Columns[0].IsOneColumnUniqueConstraint = true;
                }

                uniqueWpf.IsPrimaryKeyConstraint = unique.IsPrimaryKeyConstraint;
                uniqueWpf.IsUniqueIndexConstraint = unique.IsUniqueIndexConstraint;
                uniqueWpf.Name = unique.Name;
                uniqueWpf.Group = unique.Group;

                output.Add(uniqueWpf);
            }

            return output;
        }

        /// <summary>
        /// Returns the mapped column instances themselves, in input order and with repeats kept.
        /// Lookup goes through the dictionary's comparer, which ignores case for table columns, and
        /// an unknown name throws KeyNotFoundException.
        /// </summary>
        private List<ColumnWpfEntity> GetColumns(List<ColumnEntity> columns, Dictionary<string, ColumnWpfEntity> columnsWpf)
        {
            var output = new List<ColumnWpfEntity>();

            foreach (var column in columns)
            {
                output.Add(columnsWpf[column.Name]);
            }

            return output;
        }

        private List<TriggerWpfEntity> Map(List<TriggerEntity> triggers, TableWpfEntity tableWpf)
        {
            var output = new List<TriggerWpfEntity>();

            foreach (var trigger in triggers)
            {
                var triggerWpf = new TriggerWpfEntity();
                triggerWpf.Body = trigger.Body;
                triggerWpf.IsAfter = trigger.IsAfter;
                triggerWpf.IsDelete = trigger.IsDelete;
                triggerWpf.IsDisabled = trigger.IsDisabled;
                triggerWpf.IsInsert = trigger.IsInsert;
                triggerWpf.IsInsteadOf = trigger.IsInsteadOf;
                triggerWpf.IsUpdate = trigger.IsUpdate;
                triggerWpf.Name = trigger.Name;
                triggerWpf.Table = tableWpf;
                // Enabled triggers start checked and disabled ones unchecked.
                triggerWpf.IsChecked = !trigger.IsDisabled;

                output.Add(triggerWpf);
            }

            return output;
        }

        /// <summary>
        /// Keys columns with OrdinalIgnoreCase so later lookups by name ignore case; two columns
        /// differing only in case would make Add throw ArgumentException.
        /// </summary>
        private Dictionary<string, ColumnWpfEntity> Map(Dictionary<string, ColumnEntity> columns, TableWpfEntity tableWpf, TableEntity table)
        {
            var output = new Dictionary<string, ColumnWpfEntity>(StringComparer.OrdinalIgnoreCase);

            foreach (var column in columns.Values)
            {
                var columnWpf = MapColumn(column, table);
                // MapColumn leaves Table unset, so the WPF table is linked here.
                columnWpf.Table = tableWpf;
                output.Add(columnWpf.Name, columnWpf);
            }

            return output;
        }

        /// <summary>
        /// Copies the column's fields and derives IsChecked from the column and its source table,
        /// which is null for view columns.
        /// </summary>
        private ColumnWpfEntity MapColumn(ColumnEntity column, TableEntity table)
        {
            var columnWpf = new ColumnWpfEntity
            {
                DefaultValue = column.DefaultValue,
                IdentityCurrent = column.IdentityCurrent,
                IdentitySeed = column.IdentitySeed,
                IdentityStep = column.IdentityStep,
                IsForeignKey = column.IsForeignKey,
                IsIdentity = column.IsIdentity,
                IsNullable = column.IsNullable,
                IsPrimaryKey = column.IsPrimaryKey,
                MaxLength = column.MaxLength,
                IsMaxStringLength = column.IsMaxStringLength
            };

            columnWpf.Name = column.Name;
            columnWpf.Precision = column.Precision;
            columnWpf.Scale = column.Scale;
            columnWpf.Type = column.Type;
            columnWpf.GeneratedAlwaysType = column.GeneratedAlwaysType;
            columnWpf.HasIndex = column.HasIndex;
            columnWpf.DefaultValueObjectId = column.DefaultValueObjectId;
            columnWpf.IsChecked = IsColumnChecked(column, table);
            columnWpf.ComputedColumnDefinition = column.ComputedColumnDefinition;
            columnWpf.IsRowVersion = column.IsRowVersion;

            return columnWpf;
        }

        /// <summary>
        /// Applies the rules in order: row version, computed, Udtt and generated-always columns are
        /// never checked; any other non-nullable column is; a nullable one is checked only when a
        /// single-column unique constraint covers it. For example, a nullable Email with a unique
        /// constraint on Email alone is checked, a nullable Notes is not, and a non-nullable
        /// computed column is not, because the computed test comes first.
        /// </summary>
        private bool IsColumnChecked(ColumnEntity column, TableEntity table)
        {
            if (column.IsRowVersion) return false;
            if (!string.IsNullOrEmpty(column.ComputedColumnDefinition)) return false;
            if (column.Type == ColumnDataType.Udtt) return false;
            if (column.GeneratedAlwaysType != GeneratedAlwaysType.None) return false;

            if (!column.IsNullable) return true;

            if (IsNullableWithUniqueConstraint(column, table)) return true;

            return false;
        }

        /// <summary>
        /// Returns false when there is no table or no unique constraint list. Otherwise compares
        /// FullName strings case-sensitively, so both the column and the constraint's first column
        /// need Table set, or ColumnEntity.FullName throws.
        /// </summary>
        private bool IsNullableWithUniqueConstraint(ColumnEntity column, TableEntity table)
        {
            if (table?.UniqueConstraints == null) return false;

            return table.UniqueConstraints.Any(x => x.IsOneColumnConstraint && x.Columns.First().FullName == column.FullName);
        }
    }
}
