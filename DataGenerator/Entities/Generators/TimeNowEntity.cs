/*
 * Choice between local and UTC current time for a time column. Each setter raises change
 * notification.
 */
namespace DataGenerator.Entities.Generators
{
    public class TimeNowEntity : NullAndDefaultEntity
    {
        private bool _UseLocalNow;
        public bool UseLocalNow
        {
            get { return _UseLocalNow; }
            set
            {
                // The two flags are independent, and nothing here keeps them from both being true
                // or both false.
                _UseLocalNow = value;
                OnPropertyChanged(nameof(UseLocalNow));
            }
        }

        private bool _UseUtcNow;
        public bool UseUtcNow
        {
            get { return _UseUtcNow; }
            set
            {
                _UseUtcNow = value;
                OnPropertyChanged(nameof(UseUtcNow));
            }
        }
    }
}
