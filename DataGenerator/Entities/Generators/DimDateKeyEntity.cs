/*
 * Holds the begin and end of a date range for a date key generator, both nullable and both calling
 * OnPropertyChanged.
 */
using System;

namespace DataGenerator.Entities.Generators
{
    public class DimDateKeyEntity : BaseGeneratorEntity
    {
        private DateTimeOffset? _Begin;
        /// <summary>
        /// Begin and Finish may be null, and nothing here keeps Begin before Finish.
        /// </summary>
        public DateTimeOffset? Begin { get => _Begin; set { _Begin = value; OnPropertyChanged("Begin"); } }

        private DateTimeOffset? _Finish;
        public DateTimeOffset? Finish { get => _Finish; set { _Finish = value; OnPropertyChanged("Finish"); } }
    }
}
