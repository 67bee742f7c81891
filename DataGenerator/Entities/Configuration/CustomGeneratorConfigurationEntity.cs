/*
 * Saved state of one custom generator. It holds its type and serialized data as strings, its local
 * and optional global order, tree expansion and selection flags, and the start-from and generate
 * quantities. Each quantity is stored both as a percent of rows and as a row count, next to the
 * selected CustomGeneratorQuantity.
 */
using SharedComponents.Common.Enums;
using System;

namespace DataGenerator.Entities.Configuration
{
    public class CustomGeneratorConfigurationEntity : DetailConfigurationEntity
    {
        public string CustomGeneratorType { get; set; }
        public string Name { get; set; }
        public int LocalOrder { get; set; }
        /// <summary>
        /// Nullable, unlike LocalOrder, so a generator can be saved with no global position.
        /// </summary>
        public int? GlobalOrder { get; set; }
        public bool IsExpanded { get; set; }
        public bool IsSelected { get; set; }
        public GeneratorOrder SelectedOrder { get; set; }
        public CustomGeneratorQuantity SelectedQuantityStartFrom { get; set; }
        public CustomGeneratorQuantity SelectedQuantityGenerate { get; set; }
        public int QuantityGeneratePercentOfRowsValue { get; set; }
        public int QuantityStartFromPercentOfRowsValue { get; set; }
        /// <summary>
        /// Null stores "no seed".
        /// </summary>
        public int? Seed { get; set; }
        public string CustomGeneratorData { get; set; }
        public Guid UniqueKey { get; set; }
        public int QuantityStartFromRowsValue { get; set; }
        public int QuantityGenerateRowsValue { get; set; }
    }
}
