using System.Collections.Generic;

namespace DataGenerator.Helpers
{
    /// <summary>
    /// Class which is used for storing of metadata information for multicolumn foreign key constraints
    /// </summary>
    public class MultiColumnForeignKeyHelper
    {
        /// <summary>
        /// Gets or sets attempt number for current generation
        /// </summary>
        public int? Attempt { get; set; }

        /// <summary>
        /// Gets or sets batch number for current generation
        /// </summary>
        public int? BatchNumber { get; set; }

        /// <summary>
        /// Gets or sets selected indexes of the generation stored in this class
        /// </summary>
        public List<int?> SelectedIndexes { get; set; }
    }
}
