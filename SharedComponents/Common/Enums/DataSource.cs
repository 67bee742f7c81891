namespace SharedComponents.Common.Enums
{
    /// <summary>
    /// Where the values of a generator come from
    /// </summary>
    public enum DataSource
    {
        /// <summary>
        /// Generated for the SQL Server insert (every generator unless it copies values)
        /// </summary>
        SqlServer,

        /// <summary>
        /// Existing rows of a table in the database
        /// </summary>
        DATABASE,

        /// <summary>
        /// Values generated for another column
        /// </summary>
        GENERATED
    }
}
