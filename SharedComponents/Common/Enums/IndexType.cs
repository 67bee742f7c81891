namespace SharedComponents.Common.Enums
{
    /// <summary>
    /// Type of an index (values of sys.indexes.type)
    /// </summary>
    public enum IndexType
    {
        /// <summary>
        /// Numbers match sys.indexes.type, so members must not be renumbered.
        /// </summary>
        Clustered = 1,
        NonClustered = 2,
        XMLIndex = 3,
        NonClusteredColumnStore = 6,
        NonClusteredHash = 7
    }
}
