/*
 * For one row of a batch, records which generator produces it and that row's position among the
 * generator's rows in the batch. IsDefault starts false.
 */
using DataGenerator.ViewModel.Generators.Base;
using System.Diagnostics;
namespace DataGenerator.Helpers
{
    [DebuggerDisplay("{IndexInGenerator} - {Generator.GeneratorName} - IsDefault: {IsDefault}")]
    public class IndexInBatchData
    {

        public IndexInBatchData(int indexInGenerator, BaseColumnGeneratorViewModel generator)
        {
            IndexInGenerator = indexInGenerator;
            Generator = generator;
        }
        public BaseColumnGeneratorViewModel Generator { get; set; }
        public int IndexInGenerator { get; set; }
        public bool IsDefault { get; set; }
    }
}
