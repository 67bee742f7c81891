/*
 * Holds the state of one batch of date values: where the batch starts, how many elements have been
 * added, how many days the range spans, and the day strings.
 */
using System;

namespace DataGenerator.Entities.Generators
{
    public class DimDateBatchEntity
    {
        public DateTimeOffset BatchStartDate { get; set; }
        public int AlreadyAddedElementsInBatch { get; set; }
        public int DaysInRange { get; set; }
        public string[] DaysList { get; set; }
    }
}
