/*
 * Data access for Connection records that adds a query for the most recently used ones to the
 * inherited CRUD and name check.
 */
using DataGenerator.DataAccess.Models;
using System.Collections.Generic;
using System.Linq;

namespace DataGenerator.DataAccess.Common
{
    public class ConnectionDal : CrudNameDal<Connection>
    {
        public List<Connection> GetMostRecentConnections(int numberOfConnections)
        {
            using (var context = new DbModel())
            {
                // Orders by LastUsed descending and selects only the listed columns, so other
                // properties are left at their defaults. Take runs after ToList, so every row is
                // read and trimmed in memory: 10 rows with numberOfConnections 3 returns the 3
                // newest. Results are new untracked objects.
                return context.Connections.OrderByDescending(c => c.LastUsed)
                    .Select(c => new
                    {
                        c.ConnectionString,
                        c.Id,
                        c.LastUsed,
                        c.IsAnalysisMode,
                        c.Name
                    })
                    .ToList().Take(numberOfConnections).ToList()
                    .Select(x => new Connection()
                    {
                        ConnectionString = x.ConnectionString,
                        Id = x.Id,
                        LastUsed = x.LastUsed,
                        Name = x.Name,
                        IsAnalysisMode = x.IsAnalysisMode
                    }).ToList();
            }
        }
    }
}
