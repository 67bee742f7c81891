/*
 * Pairs a generator view model type with a display name and a description. The second constructor
 * takes the type from an existing generator instance.
 */
using DataGenerator.ViewModel.Generators.Base;
using System;

namespace DataGenerator.Helpers
{
    public class GeneratorTemplate
    {
        public GeneratorTemplate(Type type, string name, string description)
        {
            GeneratorName = name;
            Type = type;
            Description = description;
        }

        public GeneratorTemplate(BaseColumnGeneratorViewModel generatorVM, string generatorName, string description) : this(generatorVM.GetType(), generatorName, description)
        {
        }

        public Type Type { get; set; }
        public string Description { get; set; }
        public string GeneratorName { get; set; }
    }

}
