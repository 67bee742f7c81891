using System;
using System.Collections.Generic;
using System.Diagnostics;
using SharedComponents.Common.Extensions;

namespace SharedComponents.Common.Logging
{
    /// <summary>
    /// Flat string map of telemetry values. Each key may be added once, since Dictionary.Add throws
    /// on a repeat.
    /// </summary>
    public class TelemetryData
    {
        private const int MAX_LENGTH = 800;

        public Stopwatch Sw { get; set; }
        public List<string> AdditionalNotSendLogs { get; set; } = new List<string>();
        public Dictionary<string, string> Data { get; set; } = new Dictionary<string, string>();

        public TelemetryData()
        {
            
        }

        public TelemetryData(string name, object value)
        {
            Add(name, value);
        }

        public TelemetryData(bool measureTime)
        {
            if (measureTime)
            {
                Sw = Stopwatch.StartNew();
            }
        }

        /// <summary>
        /// When merging, existing keys keep their current value and incoming duplicates are
        /// skipped.
        /// </summary>
        public void Add(TelemetryData newData)
        {
            if (newData?.Data == null) return;

            foreach (var keyPair in newData.Data)
            {
                if (!Data.ContainsKey(keyPair.Key))
                {
                    Data.Add(keyPair.Key, keyPair.Value);
                }
            }
        }

        /// <summary>
        /// By default null, false and empty values are dropped. Booleans are stored as "1" or "0".
        /// </summary>
        public void Add(string key, object value, bool onlyIfOtherThanDefault = true)
        {
            if (value == null)
            {
                if (!onlyIfOtherThanDefault)
                    Data.Add(key, string.Empty);

                return;
            }

            if (value is bool?)
                value = (bool) value;

            if (value is bool)
            {
                if ((bool) value)
                {
                    Data.Add(key, 1.ToString());
                }
                else if (!onlyIfOtherThanDefault)
                {
                    Data.Add(key, 0.ToString());
                }
            }
            else
            {
                // TimeSpan values are formatted and stored without the length cap.
                if (value is TimeSpan)
                {
                    value = ((TimeSpan) value).Format();
                    Data.Add(key, value.ToString());

                    return;
                }

                string valueText = null;
                if (value is string)
                {
                    valueText = value as string;
                }
                else
                {
                    valueText = value?.ToString();
                }


                if (string.IsNullOrEmpty(valueText) && onlyIfOtherThanDefault)
                    return;

                // Longer text is cut to its first 800 characters.
                if (valueText.Length > MAX_LENGTH)
                {
                    value = valueText.Substring(0, MAX_LENGTH);
                }

                Data.Add(key, value.ToString());
            }
        }
    }
}
