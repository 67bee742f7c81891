namespace SharedComponents.Common.Enums
{
    /// <summary>
    /// Kind of database element a schema difference is about
    /// </summary>
    public enum DbElementType
    {
        /// <summary>
        /// Numbered in declared order, with Table at 0 as the default.
        /// </summary>
        Table,
        View,
        Column,
        Index,
        ForeignKey,
        CheckConstraint,
        UniqueConstraint,
        Trigger
    }
}
