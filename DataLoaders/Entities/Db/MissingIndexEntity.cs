using System.Diagnostics;

namespace DataLoaders.Entities.Db
{
    /// <summary>
    /// Index recommended by SQL Server (sys.dm_db_missing_index_* views) with its create script.
    /// </summary>
    [DebuggerDisplay("{Statement}|{EstimatedImpact}")]
    public class MissingIndexEntity
    {
        /// <summary>
        /// Statement, the column lists and Script are kept as the text they are loaded with.
        /// Nothing here parses them or derives EstimatedImpact from the cost, impact or seek and
        /// scan figures.
        /// </summary>
        public string Statement { get; set; }
        public string Schema { get; set; }
        public string TableName { get; set; }
        public double AvgTotalUserCost { get; set; }
        public double AvgUserImpact { get; set; }
        public double EstimatedImpact { get; set; }
        public long UserSeeks { get; set; }
        public long UserScans { get; set; }
        public string EqualityColumns { get; set; }
        public string InequalityColumns { get; set; }
        public string IncludedColumns { get; set; }
        public string Script { get; set; }
    }
}
