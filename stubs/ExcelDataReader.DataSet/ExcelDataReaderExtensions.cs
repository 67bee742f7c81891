// Stand-in for ExcelDataReader.DataSet, which the package registry does not serve.
// It holds only the AsDataSet() that DataGenerator calls, built on the reader's own Read / NextResult / GetValue.
using System;
using System.Data;

namespace ExcelDataReader
{
    public static class ExcelDataReaderExtensions
    {
        /// <summary>
        /// Reads every sheet into a table named after the sheet, one row per sheet row, columns Column0, Column1, …
        /// </summary>
        public static DataSet AsDataSet(this IExcelDataReader self)
        {
            var result = new DataSet();
            do
            {
                var table = new DataTable(self.Name);
                for (int i = 0; i < self.FieldCount; i++)
                {
                    table.Columns.Add("Column" + i, typeof(object));
                }

                while (self.Read())
                {
                    var row = table.NewRow();
                    for (int i = 0; i < self.FieldCount; i++)
                    {
                        row[i] = self.GetValue(i) ?? DBNull.Value;
                    }

                    table.Rows.Add(row);
                }

                result.Tables.Add(table);
            }
            while (self.NextResult());

            return result;
        }
    }
}
