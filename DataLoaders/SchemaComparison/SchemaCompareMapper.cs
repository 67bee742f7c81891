/*
 * Converts a loaded database model into flat comparison objects that SchemaComparer diffs. The
 * public Map copies tables and views, and each table hands its child collections to private Map
 * overloads chosen by argument type: columns, foreign keys, indexes, triggers, check constraints
 * and unique constraints. Long text such as view definitions, trigger bodies, computed column
 * definitions and check expressions is passed through CommonHelper.GetStringSha256Hash, and column
 * lists become comma-separated name strings, so each comparison object holds only simple values.
 * No state is shared, and every call builds new lists.
 */
using DataLoaders.Entities.Db;
using SharedComponents.Common.Helpers;
using System.Collections.Generic;
using System.Linq;

namespace DataLoaders.SchemaComparison
{
    public static class SchemaCompareMapper
    {
        /// <summary>
        /// Only Tables and Views are set on the result; each output list follows the enumeration
        /// order of the source collection's Values.
        /// </summary>
        public static CompareDatabase Map(DatabaseEntity db)
        {
            CompareDatabase newDb = new CompareDatabase();
            newDb.Tables = Map(db.Tables.Values);
            newDb.Views = Map(db.Views.Values);
            return newDb;
        }

        /// <summary>
        /// Copies each table's scalar properties and hands every child collection to the overload
        /// that matches its element type.
        /// </summary>
        static List<CompareTable> Map(IEnumerable<TableEntity> tables)
        {
            List<CompareTable> newTables = new List<CompareTable>();

            foreach(var table in tables)
            {
                CompareTable newTable = new CompareTable();
                newTable.CheckConstraints = Map(table.CheckConstraints);
                // Columns is read through .Values, so this resolves to the
                // IEnumerable<ColumnEntity> overload rather than one of the List overloads.
                newTable.Columns = Map(table.Columns.Values);
                newTable.ForeignKeys = Map(table.ForeignKeys);
                newTable.FullName = table.FullName;
                newTable.Indexes = Map(table.Indexes);
                newTable.IsMemoryOptimized = table.IsMemoryOptimized;
                newTable.Name = table.Name;
                newTable.Schema = table.Schema;
                newTable.TemporalType = table.TemporalType;
                newTable.Triggers = Map(table.Triggers);
                newTable.UniqueConstraints = Map(table.UniqueConstraints);
                newTables.Add(newTable);
            }

            return newTables;
        }

        /// <summary>
        /// A view keeps only its names and a hash of its definition, so the definition text itself
        /// is not stored in the comparison object.
        /// </summary>
        static List<CompareView> Map(IEnumerable<ViewEntity> views)
        {
            List<CompareView> newViews = new List<CompareView>();

            foreach (var view in views)
            {
                CompareView newView = new CompareView();
                newView.FullName = view.FullName;
                newView.Schema = view.Schema;
                newView.DefinitionHash = CommonHelper.GetStringSha256Hash(view.Definition);
                newViews.Add(newView);
            }

            return newViews;
        }

        /// <summary>
        /// Keeps only constraints that are neither primary-key nor unique-index backed. Those two
        /// kinds still reach the comparison through the index mapping, which copies IsPrimaryKey
        /// and IsUniqueConstraint, so skipping them here keeps one object from appearing under two
        /// element types.
        /// </summary>
        static List<CompareUniqueConstraint> Map(List<UniqueConstraintEntity> uniqueConstraints)
        {
            List<CompareUniqueConstraint> newConstraints = new List<CompareUniqueConstraint>();

            foreach (var unqConst in uniqueConstraints)
            {
                //exclude primary key and unque index this is listed with index
                if (!unqConst.IsPrimaryKeyConstraint && !unqConst.IsUniqueIndexConstraint)
                {
                    CompareUniqueConstraint newConst = new CompareUniqueConstraint();
                    // Names are joined in the constraint's column order: columns Id then Code give
                    // "Id, Code", and swapping them gives "Id, Code" reversed as "Code, Id", which
                    // compares as a different string.
                    newConst.Columns = string.Join(", ", unqConst.Columns.Select(x => x.Name));
                    newConst.Group = unqConst.Group;
                    newConst.Name = unqConst.Name;
                    newConstraints.Add(newConst);
                }
            }

            return newConstraints;
        }

        /// <summary>
        /// The trigger body is reduced to a hash, and each timing and event flag is copied on its
        /// own, so a change to any one of them stays separately visible.
        /// </summary>
        static List<CompareTrigger> Map(List<TriggerEntity> triggers)
        {
            List<CompareTrigger> newTriggers = new List<CompareTrigger>();

            foreach (var trg in triggers)
            {
                CompareTrigger newTrigger = new CompareTrigger();
                newTrigger.BodyHash = CommonHelper.GetStringSha256Hash(trg.Body);
                newTrigger.IsAfter = trg.IsAfter;
                newTrigger.IsDelete = trg.IsDelete;
                newTrigger.IsDisabled = trg.IsDisabled;
                newTrigger.IsInsert = trg.IsInsert;
                newTrigger.IsInsteadOf = trg.IsInsteadOf;
                newTrigger.IsUpdate = trg.IsUpdate;
                newTrigger.Name = trg.Name;
                newTriggers.Add(newTrigger);
            }

            return newTriggers;
        }

        /// <summary>
        /// Key columns and included columns are flattened the same way; an index with no included
        /// columns gets an empty string, because string.Join over an empty sequence returns "".
        /// </summary>
        static List<CompareIndex> Map(List<IndexEntity> indexes)
        {
            List<CompareIndex> newIndexes = new List<CompareIndex>();

            foreach (var idx in indexes)
            {
                CompareIndex newIdx = new CompareIndex();
                newIdx.Columns = string.Join(", ", idx.Columns.Select(x => x.Name));
                newIdx.IncludedColumns = string.Join(", ", idx.IncludedColumns.Select(x => x.Name));
                newIdx.IndexType = idx.IndexType;
                newIdx.IsDisabled = idx.IsDisabled;
                newIdx.IsPrimaryKey = idx.IsPrimaryKey;
                newIdx.IsUnique = idx.IsUnique;
                newIdx.IsUniqueConstraint = idx.IsUniqueConstraint;
                newIdx.Name = idx.Name;
                newIndexes.Add(newIdx);
            }

            return newIndexes;
        }

        /// <summary>
        /// Both ends of the key are stored only as the referenced columns' FullName strings, so
        /// EndOneColumn and EndTwoColumn must be set on every key or this throws
        /// NullReferenceException.
        /// </summary>
        static List<CompareForeignKey> Map(List<ForeignKeyEntity> foreignKeys)
        {
            List< CompareForeignKey> newKeys= new List<CompareForeignKey>();

            foreach (var key in foreignKeys)
            {
                CompareForeignKey newKey = new CompareForeignKey();
                newKey.CascadeDelete = key.CascadeDelete;
                newKey.EndOneColumn = key.EndOneColumn.FullName;
                newKey.EndTwoColumn = key.EndTwoColumn.FullName;
                newKey.Group = key.Group;
                newKey.Name = key.Name;
                newKeys.Add(newKey);
            }
            return newKeys;
        }

        /// <summary>
        /// Every column's computed definition is passed to the hash helper, whether or not the
        /// column is computed; identity values, lengths, precision and scale are copied unchanged.
        /// </summary>
        static List<CompareColumn> Map(IEnumerable<ColumnEntity> columns)
        {
            List<CompareColumn> newColumns =new List<CompareColumn>();

            foreach (var column in columns)
            {
                CompareColumn newCol = new CompareColumn();
                newCol.ComputedColumnDefinitionHash = CommonHelper.GetStringSha256Hash( column.ComputedColumnDefinition); 
                newCol.DefaultValue = column.DefaultValue;
                newCol.GeneratedAlwaysType = column.GeneratedAlwaysType;
                newCol.IdentityCurrent = column.IdentityCurrent;
                newCol.IdentitySeed = column.IdentitySeed;
                newCol.IdentityStep = column.IdentityStep;
                newCol.IsIdentity = column.IsIdentity;
                newCol.IsNullable = column.IsNullable;
                newCol.IsPrimaryKey = column.IsPrimaryKey;
                newCol.IsRowVersion = column.IsRowVersion;
                newCol.MaxLength = column.MaxLength;
                newCol.Name = column.Name;
                newCol.Precision = column.Precision;
                newCol.Scale = column.Scale;
                newCol.Type = column.Type;
                newColumns.Add(newCol);
            }


            return newColumns;
        }
        /// <summary>
        /// Builds each check constraint's column list in the same "A, B" form as the index and
        /// unique constraint mappings, and replaces its expression with a hash.
        /// </summary>
        static List<CompareCheckConstraint> Map(List<CheckConstraintEntity> checkConstraints)
        {
            List<CompareCheckConstraint> newCheccConst = new List<CompareCheckConstraint>();

            foreach(var con in checkConstraints)
            {
                CompareCheckConstraint newConst = new CompareCheckConstraint();
                newConst.Columns = string.Join(", ", con.Columns.Select(x => x.Name));
                newConst.ExpressionHash = CommonHelper.GetStringSha256Hash( con.Expression);
                newConst.Group = con.Group;
                newConst.Name = con.Name;
                newCheccConst.Add(newConst);
            }
            return newCheccConst;
        }
    }
}
