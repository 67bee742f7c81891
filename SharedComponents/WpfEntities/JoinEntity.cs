/*
 * Groups the foreign keys that make up one join; the single-key constructor starts the list with
 * that key.
 */
using System.Collections.Generic;

namespace SharedComponents.WpfEntities
{
    public class JoinEntity
    {
        public JoinEntity()
        {
            Fks = new List<ForeignKeyWpfEntity>();
        }

        public JoinEntity(ForeignKeyWpfEntity fk) : this()
        {
            Fks.Add(fk);
        }

        public List<ForeignKeyWpfEntity> Fks { get; set; } = new List<ForeignKeyWpfEntity>();
    }
}
