using System.Diagnostics;

namespace DataLoaders.Entities.Db
{
    /// <summary>
    /// Synonym as loaded from the database (counterpart of SynonymWpfEntity).
    /// </summary>
    [DebuggerDisplay("{Name}")]
    public class SynonymEntity
    {
        /// <summary>
        /// DatabaseMapper.MapSynonyms copies every one of these fields unchanged into
        /// SynonymWpfEntity.
        /// </summary>
        public int Id { get; set; }
        public string Name { get; set; }
        public string Schema { get; set; }
        public int SchemaId { get; set; }
        public string BaseObjectName { get; set; }
    }
}
