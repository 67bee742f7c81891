namespace DataGenerator.Helpers
{
    /// <summary>
    /// Class for storing id and information if it was already removed or not.
    /// </summary>
    public class IdWithRemovedFlag
    {
        /// <summary>
        /// Construtor
        /// </summary>
        /// <param name="id">Id</param>
        /// <param name="isRemoved">Flag that determines whether id was already removed or not</param>
        public IdWithRemovedFlag(int id, bool isRemoved)
        {
            // Both properties are settable, so the removed flag can be flipped on an existing
            // instance that stays in its collection.
            Id = id;
            IsRemoved = isRemoved;
        }

        public int Id { get; set; }

        /// <summary>
        /// Flag that is used when the id is in two multicolumn unique constraints.
        /// For example values A,A for columns A and B and values B,B for columns B and C.
        /// Where A and B are valid dictionary values for example.
        /// </summary>
        public bool IsRemoved { get; set; }
    }
}
