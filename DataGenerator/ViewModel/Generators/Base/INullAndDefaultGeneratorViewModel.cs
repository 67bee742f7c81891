/*
 * View-model contract for null and default values: a set of default indexes, two percentage
 * getters, and an average insert size computed from a long.
 */
using System.Collections.Generic;
using SharedComponents.WpfEntities;

namespace DataGenerator.ViewModel.Generators.Base
{
    public interface INullAndDefaultGeneratorViewModel
    {
        HashSet<int> DefaultIndexes { get; }

        int GetPercentOfNullValues();
        int GetPercentOfDefaultValues();

        AverageRecordSizeWpfEntity CalculateAverageInsertSizeIncludingNullsAndDefaults(long size);
    }
}
