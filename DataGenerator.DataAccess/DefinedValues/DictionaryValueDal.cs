/*
 * Reads the values of a dictionary and clears their stored Distribution column with a direct SQL
 * update.
 */
using System.Collections.Generic;
using System.Linq;
using DataGenerator.DataAccess.Common;
using DataGenerator.DataAccess.Models;
using Microsoft.EntityFrameworkCore;
using static System.String;
using Microsoft.Data.Sqlite;

namespace DataGenerator.DataAccess.DefinedValues
{
    public class DictionaryValueDal : CrudDal<DictionaryValue>
    {
        public List<DictionaryValue> GetValuesFor(Dictionary dict)
        {
            using (var context = new DbModel())
            {
                // Matches on dict.Id only, so only the Id of the passed dictionary matters.
                return context.DictionaryValues.Where(d => d.DictionaryId == dict.Id).ToList();
            }
        }

        public void ClearDistribution(int dictionaryId)
        {
            // The table name is built as the type name plus "s" and the columns come from nameof.
            // The id goes in as a parameter, so for id 5 every row with DictionaryId 5 gets a NULL
            // Distribution, and a dictionary with no rows changes nothing.
            string sql = $@"UPDATE {nameof(DictionaryValue)}s 
                                SET {nameof(DictionaryValue.Distribution)} = NULL 
                                WHERE {nameof(DictionaryValue.DictionaryId)} = @dictionaryId";

            // Runs outside EF on its own SQLite connection to DbModel.DATABASE_FILE, so entities
            // already loaded elsewhere keep their old Distribution until they are read again.
            var sqlBuilder = new SqliteConnectionStringBuilder();
            sqlBuilder.DataSource = DbModel.DATABASE_FILE;
            using (var connection = new SqliteConnection(sqlBuilder.ConnectionString))
            {
                connection.Open();

                using (var command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    command.Parameters.AddWithValue("@dictionaryId", dictionaryId);
                    command.ExecuteNonQuery();
                }
            }
        }
    }
}
