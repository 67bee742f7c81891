namespace SharedComponents.Interfaces
{
    /// <summary>
    /// Database object with a full name ([schema].[name])
    /// </summary>
    public interface INameDbEntity
    {
        /// <summary>
        /// Has the form [schema].[name], e.g. [dbo].[Orders].
        /// </summary>
        string FullName { get; }
    }
}
