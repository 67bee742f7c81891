namespace DataGenerator.Common.Enums
{
    /// <summary>
    /// Sorting of the tables in the tree (all values are offered in the sorting combo box)
    /// </summary>
    public enum TreeSorting
    {
        /// <summary>
        /// Every member is listed in the combo box, so adding one adds an option.
        /// </summary>
        Name,
        SchemaThenName,
        ExistingRows,
        Columns,
        PrimaryKeys,
        ForeignKeys,
        CheckConstraints,
        Indexes,
        Triggers,
        Usage,
        Size
    }
}
