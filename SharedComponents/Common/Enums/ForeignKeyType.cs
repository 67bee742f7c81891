namespace SharedComponents.Common.Enums
{
    /// <summary>
    /// Relationship of a foreign key, set by DataLoader
    /// </summary>
    public enum ForeignKeyType
    {
        /// <summary>
        /// Parent rows have any number of child rows (1-*)
        /// </summary>
        OneToMany,

        /// <summary>
        /// The primary key is also the foreign key to one table: a parent row has at most one child row (1-0)
        /// </summary>
        OneToZero,

        /// <summary>
        /// The table references itself (H)
        /// </summary>
        Hierarchy
    }
}
