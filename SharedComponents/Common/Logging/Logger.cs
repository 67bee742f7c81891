using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using SharedComponents.Common.Enums;

namespace SharedComponents.Common.Logging
{
    public static class Logger
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(Logger));

        /// <summary>
        /// Both the local log write and the telemetry call happen under one lock, so concurrent
        /// callers don't interleave.
        /// </summary>
        public static void Exception(Exception ex, TelemetryGroup section)
        {
            lock (_logger)
            {
                _logger.Error(ex.Message, ex);
                Telemetry.Exception(ex, section);
            }
        }

        public static void LogInfo(List<string> logs)
        {
            if (logs == null || logs.Count == 0)
                return;

            lock (_logger)
            {
                // An empty or null list writes nothing. Example: ["a","b"] is logged as
                // "ExtendedLoga|b", with no separator after the prefix.
                var formattedLog = string.Join("|", logs);

                _logger.Error("ExtendedLog" + formattedLog);
            }
        }

        public static void Info(string message)
        {
            lock (_logger)
            {
                _logger.Info(message);
            }
        }

        /// <summary>
        /// Only one level is unwrapped and only the first inner exception is kept. An aggregate
        /// with no inner exceptions, or a non-aggregate, is returned unchanged.
        /// </summary>
        public static Exception GetFirstAggregateException(Exception ex)
        {
            if (ex == null)
                return ex;

            if (ex is AggregateException)
            {
                var aggexception = ex as AggregateException;

                if (aggexception.InnerExceptions?.Count > 0)
                {
                    ex = aggexception.InnerExceptions.First();
                }
            }

            return ex;
        }
    }
}
