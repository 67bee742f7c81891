/*
 * Groups the candidate foreign-key matches proposed for a single column and summarizes them. The
 * summary reports the highest estimated processing time and the highest credibility among those
 * matches; with no propositions it falls back to Short and 0.
 */
using DataGenerator.Common.Enums;
using SharedComponents.WpfEntities;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace DataGenerator.Entities
{
    [DebuggerDisplay("{FkColumn.FullName}|{Propositions.Count}|{MaxCredibility}")]
    public class GrouppedProposedForeignKey
    {
        public ColumnWpfEntity FkColumn { get; set; }
        public List<ProposedForeignKey> Propositions { get; set; } = new List<ProposedForeignKey>();

        public ColumnStats FkStats { get; set; }

        /// <summary>
        /// The maximum follows the enum's value order, so the largest member among the propositions
        /// wins.
        /// </summary>
        public EstimatedProcessingTime MaxEstimatedTime => Propositions.Count > 0 ? Propositions.Max(x => x.EstimatedTime) : EstimatedProcessingTime.Short;
        public double MaxCredibility => Propositions.Count > 0 ? Propositions.Max(x => x.Credibility) : 0;
    }
}
