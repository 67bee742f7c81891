/*
 * Opens a DbModel once and prints the Id of the first regular expression, or an empty line when
 * that table has no rows.
 */
using Microsoft.Data.Sqlite;
using System;
using System.Linq;

namespace DataGenerator.DataAccess.Common
{
    public class CommonDal : BaseDal
    {
        public static void InitDataGeneratorDatabase()
        {
            using (var context = new DbModel())
            {
                Console.WriteLine(context.RegularExpressions.FirstOrDefault()?.Id);
            }
        }
    }
}
