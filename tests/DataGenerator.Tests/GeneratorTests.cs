using System.Runtime.CompilerServices;
using DataGenerator.DataAccess.Helpers;
using DataGenerator.DataAccess.Models;
using DataGenerator.Helpers;
using SharedComponents.Common.Enums;
using SharedComponents.DataContainers.Common;
using SharedComponents.WpfEntities;
using Xunit;

namespace DataGenerator.Tests
{
    public class GeneratorTests
    {
        [Fact]
        public void UniqueManager_RejectsRepeatedCombinationOfMultiColumnConstraint()
        {
            var table = Table("A", "B");
            table.UniqueConstraints.Add(Constraint(table, false, "A", "B"));
            var manager = new UniqueManager(Data(table));

            // The first row passes, and AddTempHashes records its combination. After that the same
            // pair fails and is listed in FailedConstraints, while a new pair still passes.
            Assert.True(manager.AreConstraintsFullfilled(Row(table, "1", "2")));
            manager.AddTempHashes();
            Assert.False(manager.AreConstraintsFullfilled(Row(table, "1", "2")));
            Assert.Single(manager.FailedConstraints);
            Assert.True(manager.AreConstraintsFullfilled(Row(table, "1", "3")));
        }

        [Fact]
        public void UniqueManager_IgnoresUncheckedAndNullColumnsInCombination()
        {
            var table = Table("A", "B");
            table.UniqueConstraints.Add(Constraint(table, false, "A", "B"));
            // With B unchecked, only A counts. So (1, 3) repeats (1, 2), and (1, null) fails the
            // same way.
            table.Columns["B"].IsChecked = false;
            var manager = new UniqueManager(Data(table));

            Assert.True(manager.AreConstraintsFullfilled(Row(table, "1", "2")));
            manager.AddTempHashes();
            Assert.False(manager.AreConstraintsFullfilled(Row(table, "1", "3")));
            Assert.False(manager.AreConstraintsFullfilled(Row(table, "1", null)));
        }

        [Fact]
        public void ConstraintManagers_TakeOnlyTheirMultiColumnConstraints()
        {
            var table = Table("A", "B");
            var pk = Constraint(table, true, "A", "B");
            var unique = Constraint(table, false, "A", "B");
            // Single-column constraints are taken by neither manager. Of the two-column ones, the
            // unique manager keeps only the non-primary-key one and the primary key manager keeps
            // only the primary key.
            table.UniqueConstraints.AddRange(new[] { pk, unique, Constraint(table, false, "A"), Constraint(table, true, "A") });

            Assert.Equal(new[] { unique }, new MultipleColumnUniqueConstraintManager(Data(table)).Constraints.Keys);
            Assert.Equal(new[] { pk }, new MultiColumnPkConstraintManager(Data(table)).Constraints.Keys);
        }

        [Fact]
        public void Dictionary_AddingValue_WidensMinMax_ByValueOrByStringLength()
        {
            var numbers = new DictionaryInfoWpfEntity { DataType = ColumnDataType.Int, Min = "5", Max = "10" };
            var strings = new DictionaryInfoWpfEntity { DataType = ColumnDataType.NVarChar, Min = "2", Max = "5" };

            // For Int, 3 lowers min from 5 to 3, while 7 is inside the range. "x" is not a number,
            // so it changes nothing and returns false. For NVarChar the length counts: 12
            // characters raise max from 5 to 12.
            Assert.True(DictionaryHelper.ChangeMinMaxOnAdd(new DictionaryValue { Value = "3" }, numbers));
            Assert.False(DictionaryHelper.ChangeMinMaxOnAdd(new DictionaryValue { Value = "7" }, numbers));
            Assert.False(DictionaryHelper.ChangeMinMaxOnAdd(new DictionaryValue { Value = "x" }, numbers));
            Assert.True(DictionaryHelper.ChangeMinMaxOnAdd(new DictionaryValue { Value = "abcdefghijkl" }, strings));
            Assert.Equal(("3", "10", "2", "12"), (numbers.Min, numbers.Max, strings.Min, strings.Max));
        }

        [Fact]
        public void Dictionary_ChangingOrDeletingAnExtreme_RecomputesFromRemainingValues()
        {
            var updated = Dict(ColumnDataType.Decimal, "1", "9", "4", "5", "9");
            var deleted = Dict(ColumnDataType.Decimal, "1", "9", "1", "3", "5");

            // Min and max are recomputed from Values as passed. With 4, 5, 9, replacing min 1 by 4
            // gives min 4. With 1, 3, 5, deleting max 9 gives max 5. Deleting 3, which is inside
            // the range, changes nothing.
            Assert.True(DictionaryHelper.ChangeMinMaxOnUpdate("1", "4", updated));
            Assert.True(DictionaryHelper.ChangeMinMaxOnDelete("9", deleted));
            Assert.False(DictionaryHelper.ChangeMinMaxOnDelete("3", deleted));
            Assert.Equal(("4", "9", "1", "5"), (updated.Min, updated.Max, deleted.Min, deleted.Max));
        }

        [Fact]
        public void Dictionary_IsWithinRange_OnlyWhenAllValuesFitTheColumn()
        {
            var dict = new DictionaryInfoWpfEntity { DataType = ColumnDataType.Date, Min = "2020-01-01", Max = "2020-12-31" };

            // A null bound is open on that side. A bound that falls inside the dictionary's 2020
            // range fails. A dictionary with no min or max fits any range.
            Assert.True(DictionaryHelper.IsDictionaryWithinMinMaxRange("2019-01-01", "2021-01-01", dict));
            Assert.True(DictionaryHelper.IsDictionaryWithinMinMaxRange(null, null, dict));
            Assert.False(DictionaryHelper.IsDictionaryWithinMinMaxRange("2020-06-01", null, dict));
            Assert.False(DictionaryHelper.IsDictionaryWithinMinMaxRange(null, "2020-06-01", dict));
            Assert.True(DictionaryHelper.IsDictionaryWithinMinMaxRange("0", "1", new DictionaryInfoWpfEntity { DataType = ColumnDataType.Bit }));
            Assert.True(DictionaryHelper.IsDictionaryWithinMinMaxRange("0", "1", new DictionaryInfoWpfEntity { DataType = ColumnDataType.Int }));
        }

        private static TableWpfEntity Table(params string[] columns)
        {
            var table = new TableWpfEntity { Schema = "dbo", Name = "T" };
            foreach (string name in columns)
            {
                table.Columns.Add(name, new ColumnWpfEntity { Name = name, IsChecked = true, Table = table });
            }
            return table;
        }

        private static UniqueConstraintWpfEntity Constraint(TableWpfEntity table, bool isPk, params string[] columns)
        {
            return new UniqueConstraintWpfEntity { IsPrimaryKeyConstraint = isPk, Columns = columns.Select(c => table.Columns[c]).ToList() };
        }

        private static RowEntity Row(TableWpfEntity table, string a, string b)
        {
            var row = new RowEntity(table);
            row.AddValue(table.Columns["A"], a, OperationType.Insert);
            row.AddValue(table.Columns["B"], b, OperationType.Insert);
            return row;
        }

        /// <summary>
        /// Batch data of the table without its constructor (it reads the custom generators through the main window view model)
        /// </summary>
        private static TableScriptData Data(TableWpfEntity table)
        {
            // Every field except Table stays at its default. The managers under test may read only
            // Table.
            var data = (TableScriptData)RuntimeHelpers.GetUninitializedObject(typeof(TableScriptData));
            data.Table = table;
            return data;
        }

        private static Dictionary Dict(ColumnDataType type, string min, string max, params string[] values)
        {
            return new Dictionary { DataType = type, Min = min, Max = max, Values = values.Select(v => new DictionaryValue { Value = v }).ToList() };
        }

        /// <summary>
        /// Opens the steps of CheckUniqueConstraintsOnMultipleColumns that load without WPF (its regeneration loop needs InsertViewModel)
        /// </summary>
        private class UniqueManager : MultipleColumnUniqueConstraintManager
        {
            public UniqueManager(TableScriptData data) : base(data) { }

            /// <summary>
            /// These members hide the protected ones with public wrappers, so a test can drive one
            /// step at a time.
            /// </summary>
            public new bool AreConstraintsFullfilled(RowEntity row) => base.AreConstraintsFullfilled(row);

            public new void AddTempHashes() => base.AddTempHashes();
        }
    }
}
