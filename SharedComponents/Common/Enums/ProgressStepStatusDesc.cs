/*
 * Maps each progress-step status to its localized display text from the Languages resources.
 */
using DataGenerator.Resources.Languages;

namespace SharedComponents.Common.Enums
{
    public static class ProgressStepStatusDesc
    {
        public static string GetDescription(this ProgressStepStatus status)
        {
            switch (status)
            {
                case ProgressStepStatus.NotStarted:
                    return Languages.enumProgressStepStatusNotStarted;
                case ProgressStepStatus.Working:
                    return Languages.enumProgressStepStatusWorking;
                case ProgressStepStatus.Completed:
                    return Languages.enumProgressStepStatusCompleted;
                case ProgressStepStatus.Canceled:
                    return Languages.enumProgressStepStatusCanceled;
                case ProgressStepStatus.Error:
                    return Languages.enumProgressStepStatusError;
                // Any value outside the five listed statuses gives an empty string instead of
                // throwing.
                default: return string.Empty;
            }
        }
    }
}
