/*
 * Holds preview data: each row is a list of cells, and each cell carries a column name, its value
 * as text and flags for default and null values.
 */
using System.Collections.Generic;

namespace DataLoaders.Helpers
{
    public class PreviewCellData
    {
        public PreviewCellData(string columnName, string value)
        {
            Value = value;
            ColumnName = columnName;
        }

        public string ColumnName { get; set; }
        public string Value { get; set; }
        public bool IsDefaultValue { get; set; }
        public bool IsNullValue { get; set; }
    }

    public class PreviewRowData
    {
        public List<PreviewCellData> Cells { get; set; }  = new List<PreviewCellData>();
    }
}
