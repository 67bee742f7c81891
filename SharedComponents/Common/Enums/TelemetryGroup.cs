namespace SharedComponents.Common.Enums
{
    /// <summary>
    /// Section of the program a telemetry event or logged exception belongs to
    /// </summary>
    public enum TelemetryGroup
    {
        /// <summary>
        /// Names are sent as text through ToString as the Section property, so renaming a member
        /// changes the reported section.
        /// </summary>
        AppStart,
        AppEnd,
        HandledException,
        UnhandledSyncException,
        ERRORS,
        EXCEPTIONS_MUST_BE_HANDLED,
        Other,
        UI,
        Connections,
        Generating,
        GenerateData,
        GeneratorDetail,
        GeneratorFeatures,
        Count,
        Save,
        Preview,
        ExecuteScript,
        ScriptSizeEstimation,
        Deletes,
        DataType,
        DefinedValue,
        CreateDictionary,
        ImportData,
        Profiler,
        ProArea,
        Analysis,
        AnalyzersMissingForeignKeys,
        MissingFk,
        MissFkIndex,
        MissingIndexes,
        IndexUsage,
        SchemaComparer
    }
}
