namespace SharedComponents.Common.Enums
{
    /// <summary>
    /// Kind of database object found by the search (from sys.objects type)
    /// </summary>
    public enum DbSearchObject
    {
        /// <summary>
        /// Table is 0, so an unset value reads as Table.
        /// </summary>
        Table,
        View,
        PK,
        FK,
        UniqueC,
        CheckC,
        DefaultC,
        Trigger,
        Function,
        StorProc,
        Synonym,
        Other
    }
}
