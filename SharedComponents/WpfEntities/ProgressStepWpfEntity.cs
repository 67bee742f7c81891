/*
 * A bindable progress step that keeps localized descriptions in step with its type and status.
 */
using System.Diagnostics;
using SharedComponents.Common.Enums;
using SharedComponents.WpfEntities.Base;

namespace SharedComponents.WpfEntities
{
    public class ProgressStepWpfEntity : BaseWpfEntity
    {
        public Stopwatch Time { get; set; }
        private ProgressType _Type;
        public ProgressType Type
        {
            get => _Type;
            // Assigning Type recomputes TypeDesc first, so listeners get a TypeDesc notification
            // before the Type notification.
            set
            {
                _Type = value;
                TypeDesc = value.GetDescription();
                OnPropertyChanged(nameof(Type));
            }
        }

        private string _TypeDesc;

        public string TypeDesc
        {
            get => _TypeDesc;
            private set
            {
                _TypeDesc = value;
                OnPropertyChanged(nameof(TypeDesc));
            }
        }

        private ProgressStepStatus _Status;
        public ProgressStepStatus Status
        {
            get => _Status;
            // Assigning Status refreshes StatusDesc through the same ordering as Type.
            set
            {
                _Status = value;
                StatusDesc = value.GetDescription();
                OnPropertyChanged(nameof(Status));
            }
        }

        private string _StatusDesc;

        public string StatusDesc
        {
            get => _StatusDesc;
            private set
            {
                _StatusDesc = value;
                OnPropertyChanged(nameof(StatusDesc));
            }
        }

        public ProgressStepWpfEntity(ProgressType type)
        {
            // The stopwatch is created here but not started.
            Time = new Stopwatch();
            Type = type;
            Status = ProgressStepStatus.NotStarted;
        }
    }
}
