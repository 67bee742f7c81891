/*
 * Records a table that other tables or views need, with those parents and related foreign keys,
 * and builds a tooltip naming each parent.
 */
using System.Collections.Generic;
using DataGenerator.Resources.Languages;
using SharedComponents.WpfEntities.Base;
using System.Text;

namespace SharedComponents.WpfEntities
{
    [System.Diagnostics.DebuggerDisplay("{Table.FullName}")]
    public class MissingTableWpfEntity
    {
        public TableWpfEntity Table { get; set; }

        public List<ITreeViewElement> Parents { get; set; } = new List<ITreeViewElement>();

        public string Tooltip => GetMissingTableTooltip();

        public List<ForeignKeyWpfEntity> Fks { get; set; } = new List<ForeignKeyWpfEntity>();

        public MissingTableWpfEntity(TableWpfEntity table)
        {
            Table = table;
        }

        /// <summary>
        /// Returns an empty string when there are no parents. Otherwise it builds a heading line
        /// followed by one full-name line per parent table or view; other element types are
        /// skipped.
        /// </summary>
        private string GetMissingTableTooltip()
        {
            if (Parents?.Count < 1) return string.Empty;

            StringBuilder sb = new StringBuilder();

            sb.AppendLine(Languages.ttMissingTableRequiredBy);

            foreach (var parent in Parents)
            {
                if (parent is TableWpfEntity)
                {
                    var t = parent as TableWpfEntity;
                    sb.AppendLine(t.FullName);
                }
                else if (parent is ViewWpfEntity)
                {
                    var v = parent as ViewWpfEntity;
                    sb.AppendLine(v.FullName);
                }
            }

            // Drops the last two characters, which is the line break AppendLine added after the
            // final line when Environment.NewLine is two characters long.
            return sb.ToString().Substring(0, sb.Length - 2);
        }
    }
}
