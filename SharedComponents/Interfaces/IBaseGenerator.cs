namespace SharedComponents.Interfaces
{
    /// <summary>
    /// Generator of values (column or custom generator)
    /// </summary>
    public interface IBaseGenerator
    {
        /// <summary>
        /// Called to drop values from an earlier run.
        /// </summary>
        void ClearGeneratedData();
    }
}
