namespace SharedComponents.DataContainers.Common
{
    /// <summary>
    /// Item of a combo box: id and displayed name
    /// </summary>
    public class ComboEntity
    {
        /// <summary>
        /// Id is the value behind the item; Name is what the list shows.
        /// </summary>
        public ComboEntity(int id, string name)
        {
            Id = id;
            Name = name;
        }

        public int Id { get; set; }

        public string Name { get; set; }
    }
}
