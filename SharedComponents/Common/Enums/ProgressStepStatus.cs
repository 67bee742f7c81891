/*
 * ProgressStepStatus gives a step's state, from NotStarted through Working to one of Completed,
 * Canceled or Error.
 */
namespace SharedComponents.Common.Enums
{
    public enum ProgressStepStatus
    {
        NotStarted,
        Working,
        Completed,
        Canceled,
        Error
    }

    /// <summary>
    /// Members get int values from zero in declaration order, so inserting one shifts every later
    /// value.
    /// </summary>
    public enum ProgressType
    {
        CreateBackup,
        SchemaCompare,
        GeneratingPrimaryKeys,
        GeneratingRows,
        GeneratingCustomData,
        InitializeExeecution,
        ExecutingDelete,
        ExecutingInserts,
        ExecutingUpdates,
        RebuildIndexes,
        UpdatingBinaries,
        FinalizeExecution
    }
}
