using System.Collections.Generic;

namespace DataGenerator.Entities
{
    /// <summary>
    /// Table or view offered in a combo box, with its columns to choose from
    /// </summary>
    public class ElementWithColumnsCombo
    {
        public string Header { get; set; }
        public string FullName { get; set; }
        public string Name { get; set; }
        public string Schema { get; set; }
        public long NumberOfExistingRows { get; set; }
        /// <summary>
        /// Starts as an empty list, so it is not null unless it is reassigned.
        /// </summary>
        public List<ColumnShortInfoEntity> Columns { get; set; } = new List<ColumnShortInfoEntity>();
    }
}
