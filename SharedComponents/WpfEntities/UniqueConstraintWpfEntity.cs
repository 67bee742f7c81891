/*
 * Describes one unique constraint as its list of columns plus flags for primary-key or
 * unique-index origin; Columns starts empty, so IsOneColumnConstraint becomes true only once
 * exactly one column is added.
 */
using System.Collections.Generic;

namespace SharedComponents.WpfEntities {
public class UniqueConstraintWpfEntity
{
    public List<ColumnWpfEntity> Columns { get; set; }

    public bool IsOneColumnConstraint => Columns.Count == 1;

    /// <summary>
    /// Null if its not from index only isunique constraint
    /// </summary>
    public int? Group { get; set; }
    public bool IsPrimaryKeyConstraint { get; set; }
    public bool IsUniqueIndexConstraint { get; set; }
    public string Name { get; set; }

    public UniqueConstraintWpfEntity()
    {
        Columns= new List<ColumnWpfEntity>();
    }
}
}
