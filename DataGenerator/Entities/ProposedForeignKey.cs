/*
 * Describes one candidate relation between a referencing column and a referenced column, each
 * carried as a ColumnStats. It holds the scoring values (credibility, correlation, match type,
 * type equality) and data-processing progress such as the start time, duration and estimated time.
 * Key gives a text identity for the pair, built from the two column locations. DebuggerDisplay and
 * Key are recomputed on every read from the current column objects, so they change whenever those
 * objects change.
 */
using DataGenerator.Common.Enums;
using SharedComponents.Common.Enums;
using SharedComponents.WpfEntities;
using System;
using System.Diagnostics;

namespace DataGenerator.Entities
{
    [DebuggerDisplay("{DebuggerDisplay}")]
    public class ProposedForeignKey
    {
        public string DebuggerDisplay => $"{Credibility}|{FkColumn.Column.Table?.FullName}.{FkColumn.Column.Name}-{PkColumn.Column.Table?.FullName}.{PkColumn.Column.Name}|{Correlation}|{MatchType}";
        public ColumnStats PkColumn { get; set; }
        public ColumnStats FkColumn { get; set; }
        public double Credibility { get; set; }
        public double Correlation { get; set; }
        /// <summary>
        /// Two columns with no table both give a null schema here, and that counts as the same
        /// schema.
        /// </summary>
        public bool SameSchema => PkColumn.Column.Table?.Schema == FkColumn.Column.Table?.Schema;
        public MissingFkMatch MatchType { get; set; }
        public bool SameTypes { get; set; }

        public bool IsDataProcessed { get; internal set; }
        public DateTime? StartProcessingDate { get; set; }
        public TimeSpan? ProcessingTime { get; set; }
        public EstimatedProcessingTime EstimatedTime { get; internal set; }
        public string Key => GetKey();

        /// <summary>
        /// Builds "source.column-target.column". When the referencing column belongs to a view, the
        /// view's full name is used instead of its table's, so a view column and a table column
        /// with the same name get different keys.
        /// </summary>
        private string GetKey()
        {
            if(FkColumn.Column.View != null)
            {
                return $"{FkColumn.Column.View.FullName}.{FkColumn.Column.Name}-{PkColumn.Column.Table?.FullName}.{PkColumn.Column.Name}";
            }
            return $"{FkColumn.Column.Table?.FullName}.{FkColumn.Column.Name}-{PkColumn.Column.Table?.FullName}.{PkColumn.Column.Name}";
        }

    }
}
