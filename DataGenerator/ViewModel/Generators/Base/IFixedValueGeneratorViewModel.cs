namespace DataGenerator.ViewModel.Generators.Base
{
    /// <summary>
    /// Marks generators that give one fixed value
    /// </summary>
    public interface IFixedValueGeneratorViewModel
    {
    }
}
