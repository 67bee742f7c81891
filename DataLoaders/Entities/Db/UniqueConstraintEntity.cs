/*
 * Lists a unique constraint's columns and flags whether it comes from a primary key or a unique
 * index.
 */
using System.Collections.Generic;
using Newtonsoft.Json;


namespace DataLoaders.Entities.Db
{
    public class UniqueConstraintEntity
    {
        public UniqueConstraintEntity()
        {
            Columns = new List<ColumnEntity>();
        }

        public List<ColumnEntity> Columns { get; set; }

        /// <summary>
        /// True only for exactly one column, and it throws if Columns has been set to null.
        /// </summary>
        [JsonIgnore]
        public bool IsOneColumnConstraint => Columns.Count == 1;
        public int? Group { get; set; }
        public bool IsPrimaryKeyConstraint { get; set; }
        public bool IsUniqueIndexConstraint { get; set; }
        public string Name { get; set; }
    }
}
