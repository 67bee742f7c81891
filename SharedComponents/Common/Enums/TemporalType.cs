namespace SharedComponents.Common.Enums
{
    /// <summary>
    /// Temporal type of a table (values of sys.tables.temporal_type)
    /// </summary>
    public enum TemporalType
    {
        /// <summary>
        /// Numbers match sys.tables.temporal_type; a non-temporal table (0) has no member.
        /// </summary>
        HistoryTable = 1,
        SystemVersioned = 2
    }
}
