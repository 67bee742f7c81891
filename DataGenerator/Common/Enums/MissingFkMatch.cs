namespace DataGenerator.Common.Enums
{
    /// <summary>
    /// Rule by which the missing foreign key analyzer matched a column to a primary key.
    /// </summary>
    public enum MissingFkMatch
    {
        /// <summary>
        /// Numbered from 0, so inserting a member renumbers all the later ones.
        /// </summary>
        Hint,
        Hierarchical,
        Exact,
        ColumnTable,
        Synonym,
        Convention,
        ConventionPlural,
        UserRelated,
        ExtendedNames,
        RevertedFkName
    }
}
