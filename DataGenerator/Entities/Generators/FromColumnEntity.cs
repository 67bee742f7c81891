/*
 * Settings for a generator that takes values from another table's column, chosen by a selector
 * type and a number of duplicates. It inherits the null and default percentages from
 * NullAndDefaultEntity.
 */
using System.Diagnostics;
using SharedComponents.Common.Enums;
using SharedComponents.WpfEntities;

namespace DataGenerator.Entities.Generators
{
    [DebuggerDisplay("{DebuggerDisplay}")]
    public class FromColumnEntity : NullAndDefaultEntity
    {
        private SelectorType _Selector;
        public SelectorType Selector { get => _Selector; set { _Selector = value; OnPropertyChanged("Selector"); } }

        private int _NumberOfDuplicates;
        /// <summary>
        /// Virtual, so a derived entity can change how the duplicate count is read or stored.
        /// </summary>
        public virtual int NumberOfDuplicates { get => _NumberOfDuplicates; set { _NumberOfDuplicates = value; OnPropertyChanged("NumberOfDuplicates"); } }

        private TableWpfEntity _Table;
        public TableWpfEntity Table { get => _Table; set { _Table = value; OnPropertyChanged("Table"); } }

        private ColumnWpfEntity _Column;
        public ColumnWpfEntity Column { get => _Column; set { _Column = value; OnPropertyChanged("Column"); } }

        /// <summary>
        /// Joins the column full name, the duplicate count and the source with bars. With no
        /// Column, 3 duplicates and no Source, it reads "|3|".
        /// </summary>
        public string DebuggerDisplay => $"{Column?.FullName}|{NumberOfDuplicates}|{Source}";
    }
}
