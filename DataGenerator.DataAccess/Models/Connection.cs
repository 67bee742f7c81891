/*
 * A saved connection entry holding a connection string, last-use time, raw configuration bytes, an
 * analysis-mode flag and default values as text.
 */
using System;

namespace DataGenerator.DataAccess.Models
{
    public class Connection : NameModel
    {
        public string ConnectionString { get; set; }
        public DateTime LastUsed { get; set; }
        public byte[] Configuration { get; set; }
        public bool IsAnalysisMode { get; set; }
        public string DefaultValues { get; set; }
    }
}
