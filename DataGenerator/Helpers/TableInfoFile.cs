using System;

namespace DataGenerator.Helpers
{
    /// <summary>
    /// Class used for json serialization.
    /// </summary>
    [Serializable]
    public class TableInfoFile
    {
        /// <summary>
        /// Inserting order of the table
        /// </summary>
        public int TableInsertOrder { get; set; }
       
        /// <summary>
        /// Number of records to be inserted
        /// </summary>
        public int NumberOfInserts { get; set; }
    }
}
