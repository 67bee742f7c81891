/*
 * Diffs two mapped databases and returns a sorted list of create, delete and change records.
 * Compare first diffs the tables and the views by key. Then, for each table whose key exists in
 * both databases, it diffs that table's columns, foreign keys, check constraints, indexes,
 * triggers and unique constraints through the generic CompareElements. The two extension methods
 * append "name:value|" text to a CompareElementDiff. Because elements are matched only by Key, a
 * changed key shows up as one delete plus one create.
 */
using SharedComponents.Common.Enums;
using System.Collections.Generic;
using System.Linq;

namespace DataLoaders.SchemaComparison
{
    public static class SchemaComparer
    {
        /// <summary>
        /// For hashed properties only a "name:Changed| " marker goes into OldValues, and NewValues
        /// gets nothing appended. Two nulls count as equal, while one null counts as a change.
        /// </summary>
        public static void ComparePropertyHash<T>( this ICompareElement<T> element, CompareElementDiff diff, object oldProp, object newProp, string propName) where T : ICompareElement<T>
        {
            if(oldProp==null && newProp == null)
            {
                return;
            }

            if (oldProp == null || newProp == null || !oldProp.Equals(newProp))
            {
                diff.OldValues += propName + ":Changed| ";
                diff.NewValues += string.Empty;
            }
            
        }

        /// <summary>
        /// When the values differ, "name:value|" is appended to both sides. For example, MaxLength
        /// 50 versus 100 adds "MaxLength:50|" and "MaxLength:100|". A null side formats as empty,
        /// giving "MaxLength:|".
        /// </summary>
        public static void CompareProperty<T>(this ICompareElement<T> element, CompareElementDiff diff,  object oldProp, object newProp, string propName) where T : ICompareElement<T>
        {
            if (oldProp == null && newProp == null)
            {
                return;
            }

            // Equals is called on oldProp's runtime type, so boxed values of different numeric
            // types, such as int 5 and long 5, count as different.
            if (oldProp == null || newProp == null || !oldProp.Equals(newProp))
            {
                diff.OldValues += string.Format( "{0}:{1}|", propName,  oldProp);
                diff.NewValues += string.Format("{0}:{1}|", propName, newProp);

            }
        }

        public static List<SchemaDifferenceEntity> Compare(CompareDatabase oldDb, CompareDatabase newDb)
        {
            // ToDictionary throws ArgumentException if two new tables share a Key.
            Dictionary<string, CompareTable> newTableDic = newDb.Tables.ToDictionary(k => k.Key, v => v);
            // A null parent makes each table or view record point to itself as Object.
            List<SchemaDifferenceEntity> schmDiffs = CompareElements(null, DbElementType.Table, oldDb.Tables, newDb.Tables);
            var viewChanges = CompareElements(null, DbElementType.View, oldDb.Views, newDb.Views);
            if (viewChanges.Count > 0)
                schmDiffs.AddRange(viewChanges);


            // Child elements are diffed only for tables present on both sides, so a created or
            // deleted table yields one table record and none for its children.
            foreach (var oldTable in oldDb.Tables)
            {
                if (newTableDic.ContainsKey(oldTable.Key))
                {
                    var newTable = newTableDic[oldTable.Key];

                    var colChanges = CompareElements( oldTable, DbElementType.Column, oldTable.Columns, newTable.Columns);
                    if (colChanges.Count > 0)
                        schmDiffs.AddRange(colChanges);

                    var fkChanges = CompareElements( oldTable, DbElementType.ForeignKey, oldTable.ForeignKeys, newTable.ForeignKeys);
                    if (fkChanges.Count > 0)
                        schmDiffs.AddRange(fkChanges);

                    var checkChanges = CompareElements( oldTable, DbElementType.CheckConstraint, oldTable.CheckConstraints, newTable.CheckConstraints);
                    if (checkChanges.Count > 0)
                        schmDiffs.AddRange(checkChanges);

                    var indexChanges = CompareElements( oldTable, DbElementType.Index, oldTable.Indexes, newTable.Indexes);
                    if (indexChanges.Count > 0)
                        schmDiffs.AddRange(indexChanges);

                    var triggerChanges = CompareElements( oldTable, DbElementType.Trigger, oldTable.Triggers, newTable.Triggers);
                    if (triggerChanges.Count > 0)
                        schmDiffs.AddRange(triggerChanges);

                    var unqChanges = CompareElements( oldTable, DbElementType.UniqueConstraint, oldTable.UniqueConstraints, newTable.UniqueConstraints);
                    if (unqChanges.Count > 0)
                        schmDiffs.AddRange(unqChanges);
                }
            }

            // Records are sorted by the underlying order of the enums; OrderBy is stable, so
            // records with the same element type and operation keep their insertion order.
            schmDiffs = schmDiffs.OrderBy(x => x.ElementType).ThenBy(x => x.Operation).ToList();
            return schmDiffs;
        }

        /// <summary>
        /// Matches the old and new lists by Key in two passes. The first pass finds changed and
        /// deleted elements, and the second finds created ones. parentObject is the owning table
        /// for child elements, or null for top-level ones. If oldElements is null, the result is an
        /// empty list.
        /// </summary>
        static List<SchemaDifferenceEntity> CompareElements<T>(ICompareElement parentObject, DbElementType elementType, List<T> oldElements, List<T> newElements) where T:ICompareElement<T>
        {
            List<SchemaDifferenceEntity> changes = new List<SchemaDifferenceEntity>();
            if (oldElements == null)
                return changes;

            // Both dictionaries throw ArgumentException on a duplicate Key; oldDic is used only in
            // the second pass.
            Dictionary<string, T> oldDic = oldElements.ToDictionary(k => k.Key, v => v);
            Dictionary<string, T> newDic = newElements.ToDictionary(k => k.Key, v => v);

            foreach(var oldElem in oldElements)
            {
                if(newDic.ContainsKey(oldElem.Key))
                {
                    var newElem = newDic[oldElem.Key];
                    var diff = oldElem.GetDifferences(newElem);
                    if (diff.HasDifferences)
                    {
                        SchemaDifferenceEntity schDiff = new SchemaDifferenceEntity(SchemaChangeType.Change, elementType);
                        schDiff.Differences = diff.Trim();
                        schDiff.Element = oldElem;
                        schDiff.Object = parentObject == null ? oldElem : parentObject;
                        changes.Add(schDiff);
                    }
                }
                else //deleted
                {
                    SchemaDifferenceEntity schDiff = new SchemaDifferenceEntity(SchemaChangeType.Delete, elementType);
                    schDiff.Object = parentObject == null ? oldElem : parentObject;
                    schDiff.Element = oldElem;
                    changes.Add(schDiff);
                }
            }



            foreach (var newElem in newElements)
            {
                // Example: old keys {A, B} and new keys {B, C} give Delete for A, Change for B
                // only if GetDifferences reports any, and Create for C.
                if (!oldDic.ContainsKey(newElem.Key))
                {
                    SchemaDifferenceEntity shm = new SchemaDifferenceEntity(SchemaChangeType.Create, elementType);
                    shm.Object = parentObject == null ? newElem : parentObject;
                    shm.Element = newElem;
                    changes.Add(shm);
                }
            }


            return changes;
        }
    }
}
