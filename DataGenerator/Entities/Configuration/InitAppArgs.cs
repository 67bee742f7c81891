/*
 * Arguments used to start the application against a database: connection details, target table,
 * telemetry and cache date.
 */
using SharedComponents.Common.Logging;
using System;

namespace DataGenerator.Entities.Configuration
{
    public class InitAppArgs
    {
        public string ConnectionString { get; set; }
        public string FullTableName { get; set; }
        public string ConnectionName { get; set; }
        public TelemetryData ConnectionTelemetryData { get; set; }
        /// <summary>
        /// Only code in the same assembly can set this flag.
        /// </summary>
        public bool ErrorConnectingToDb { get; internal set; }
        public int DatabaseId { get; set; }
        public DateTime? CacheDate { get; set; }
        /// <summary>
        /// MemberwiseClone makes a shallow copy, so the clone shares the same TelemetryData
        /// instance.
        /// </summary>
        internal InitAppArgs Clone()
        {
            return this.MemberwiseClone() as InitAppArgs;
        }
    }
}
