namespace DataLoaders.Sql
{
    /// <summary>
    /// Index to disable or rebuild, with the full name of its table.
    /// </summary>
    public class IndexHelperDto
    {
        /// <summary>
        /// Bare index name; ALTER INDEX adds the brackets, while TableFullName is inserted as is.
        /// </summary>
        public string Index { get; set; }
        public string TableFullName { get; set; }
    }
}
