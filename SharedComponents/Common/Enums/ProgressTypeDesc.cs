/*
 * Maps each progress type to its localized display text from the Languages resources.
 * ProgressStepWpfEntity uses it to keep its TypeDesc in step with Type.
 */
using DataGenerator.Resources.Languages;

namespace SharedComponents.Common.Enums
{
    public static class ProgressTypeDesc
    {
        /// <summary>
        /// There are twelve cases, each returning one resource string of the same name.
        /// </summary>
        public static string GetDescription(this ProgressType type)
        {
            switch (type)
            {
                case ProgressType.CreateBackup:
                    return Languages.enumProgressTypeCreateBackup;
                case ProgressType.SchemaCompare:
                    return Languages.enumProgressTypeSchemaCompare;
                case ProgressType.GeneratingPrimaryKeys:
                    return Languages.enumProgressTypeGeneratingPrimaryKeys;
                case ProgressType.GeneratingRows:
                    return Languages.enumProgressTypeGeneratingRows;
                case ProgressType.GeneratingCustomData:
                    return Languages.enumProgressTypeGeneratingCustomData;
                case ProgressType.ExecutingDelete:
                    return Languages.enumProgressTypeExecutingDelete;
                case ProgressType.ExecutingInserts:
                    return Languages.enumProgressTypeExecutingInserts;
                case ProgressType.ExecutingUpdates:
                    return Languages.enumProgressTypeExecutingUpdates;
                case ProgressType.RebuildIndexes:
                    return Languages.enumProgressTypeRebuildIndexes;
                case ProgressType.UpdatingBinaries:
                    return Languages.enumProgressTypeUpdatingBinaries;
                case ProgressType.InitializeExeecution:
                    return Languages.enumProgressTypeInitializeExeecution;
                case ProgressType.FinalizeExecution:
                    return Languages.enumProgressTypeFinalizeExecution;

                // Unlisted values return an empty string, so a new ProgressType member shows blank
                // text until a case is added here.
                default:
                    return string.Empty;
            }
        }
    }
}
