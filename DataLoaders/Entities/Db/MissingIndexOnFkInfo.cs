/*
 * Pairs a column with a script text and exposes the row count of that column's table.
 */
using Newtonsoft.Json;
using SharedComponents.WpfEntities;
using System.Diagnostics;

namespace DataLoaders.Entities.Db
{
    [DebuggerDisplay("{Column.Table.FullName}.{Column.Name}|{NumberOfExistingRows}")]
    public class MissingIndexOnFkInfo
    {
        public MissingIndexOnFkInfo(ColumnWpfEntity column)
        {
            Column = column;
        }

        public ColumnWpfEntity Column { get; set; }

        /// <summary>
        /// Not serialized. A null row count reads as 0, and a null Column or Table throws.
        /// </summary>
        [JsonIgnore]
        public long NumberOfExistingRows => Column.Table.NumberOfExistingRows.GetValueOrDefault();
        public string Script { get; set; }
    }
}
