/*
 * Base for random column generators: on top of the null-and-default generator it adds nothing
 * beyond the localized random generator name.
 */
using DataGenerator.Resources.Languages;
using DataGenerator.ViewModel.Details;
using DataGenerator.Entities.Generators;

namespace DataGenerator.ViewModel.Generators.Base
{
    public abstract class RandomGeneratorViewModel<ParentVMType, TEntity> : NullAndDefaultGeneratorViewModel<ParentVMType, TEntity>
                            where ParentVMType : ColumnDetailViewModel
                            where TEntity : NullAndDefaultEntity, new()
    {
        public override string GeneratorName => Languages.genRandom;

        public RandomGeneratorViewModel(ParentVMType columnDetailContentVM) : base(columnDetailContentVM)
        {
        }
    }
}
