/*
 * Bounds for a random time value. Each setter raises change notification.
 */
using System;

namespace DataGenerator.Entities.Generators
{
    public class TimeRandomEntity : NullAndDefaultEntity
    {
        /// <summary>
        /// Both bounds are nullable, and this class does not check that MinValue is at most
        /// MaxValue.
        /// </summary>
        private TimeSpan? _MinValue;
        public TimeSpan? MinValue
        {
            get { return _MinValue; }
            set
            {
                _MinValue = value;
                OnPropertyChanged(nameof(MinValue));
            }
        }

        private TimeSpan? _MaxValue;
        public TimeSpan? MaxValue
        {
            get { return _MaxValue; }
            set
            {
                _MaxValue = value;
                OnPropertyChanged(nameof(MaxValue));
            }
        }
    }
}
