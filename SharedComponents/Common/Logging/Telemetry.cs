using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using SharedComponents.Common.Enums;
using SharedComponents.Common.Extensions;

namespace SharedComponents.Common.Logging
{
    public static class Telemetry
    {
        public enum TelemetryType
        {
            /// <summary>
            /// All sends events and exceptions. OnlyExceptions sends only exception reports,
            /// because Info needs All. None sends nothing, though file logging still runs.
            /// </summary>
            All = 0,
            OnlyExceptions = 1,
            None = 2
        }

        public static TelemetryType Type { get; set; } = TelemetryType.All;

        public static bool LogAlsoToFile { get; set; } = false;

        /// <summary>
        /// Skips exactly one exception report and then resets itself; the file log still gets that
        /// exception.
        /// </summary>
        public static bool BlockOneErrorSubmit { get; set; } = false;

        private static readonly Object _fileLock = new object();

        private const int SHORT_MESSAGE_THRESHOLD = 40;
        /// <summary>
        /// 500 ms: the arguments are days, hours, minutes, seconds and milliseconds.
        /// </summary>
        private static TimeSpan LONG_RUNNING_TASK_THRESHOLD = new TimeSpan(0, 0, 0, 0, 500);

        private static TelemetryConfiguration _config;
        private static TelemetryClient _client = null;

        public static void Initialize(string key, string clientKey = null)
        {
            // With None the client is never created; Info and Exception return on Type before they
            // use it.
            if (Type == TelemetryType.None) return;

            try
            {
                _config = TelemetryConfiguration.CreateDefault();
                _config.InstrumentationKey = key;

                _client = new TelemetryClient(_config);
                _client.Context.User.Id = Environment.UserName;
                _client.Context.User.AccountId = clientKey;
                // Each Initialize call starts a new session id.
                _client.Context.Session.Id = Guid.NewGuid().ToString();
            }
            catch (Exception ex)
            {
                // Any setup failure turns telemetry off for the rest of the run.
                Type = TelemetryType.None;
            }
        }

        public static void Feature(string eventName, TelemetryGroup group, bool value)
        {
            var data = new TelemetryData();

            data.Add("Value", value);

            Info(eventName, group.ToString(), data, featureFlag: true);
        }

        public static void Feature(string eventName, TelemetryGroupExt group, bool value)
        {
            var data = new TelemetryData();

            data.Add("Value", value);

            Info(eventName, group.ToString(), data, featureFlag: true);
        }

        public static void Feature(string eventName, TelemetryGroupExt group, TelemetryData data = null)
        {
            Info(eventName, group.ToString(), data, featureFlag: true);
        }

        public static void Feature(string eventName, TelemetryGroup group, TelemetryData data = null)
        {
            Info(eventName, group.ToString(), data, featureFlag: true);
        }

        public static void Info(string eventName, TelemetryGroupExt group, TelemetryData data = null)
        {
            Info(eventName, group.ToString(), data);
        }

        public static void Info(string eventName, TelemetryGroup group, TelemetryData data = null)
        {
            Info(eventName, group.ToString(), data);
        }

        private static void Info(string eventName, string group, TelemetryData data = null, bool featureFlag = false)
        {
            // Checked before anything else, so under OnlyExceptions or None the caller's stopwatch
            // keeps running.
            if (Type != TelemetryType.All) return;

            try
            {
                if (data == null)
                {
                    data = new TelemetryData();
                }

                if (featureFlag)
                {
                    // Marks events from the Feature overloads. All entries go into the caller's
                    // own data object.
                    data.Add("Feature", 1);
                }

                // Stops the stopwatch before sending, so the reported time ends here.
                AddDurationInfo(data);
                data.Add("Section", group);

                // Before Initialize, _client is null; the call throws into the catch and the event
                // is dropped.
                _client.TrackEvent(eventName, data.Data);
            }
            catch (Exception ex)
            {
                // Discard telemetry error
            }
        }

        public static void LogLongRunning(string eventName, TelemetryGroupExt group, TelemetryData data)
        {
            if (data == null || data.Sw == null) return;
            // Elapsed is read before Info stops the stopwatch. Runs under 500 ms and data without
            // a stopwatch are not logged.
            if (data.Sw.Elapsed < LONG_RUNNING_TASK_THRESHOLD) return;

            data.Add("LongRunning", true);

            Info(eventName, group, data);
        }

        private static void AddDurationInfo(TelemetryData data)
        {
            if (data.Sw == null) return;

            // Stopping freezes Elapsed, so data reused for a later event reports the same time
            // unless the stopwatch is restarted.
            data.Sw.Stop();

            // 1.25 s is written as 0:00:01.250.
            data.Add("Time", data.Sw.Elapsed.Format());
        }

        public static void Dispose()
        {
            if (_client != null)
            {
                try
                {
                    // Only flushes; the client itself is kept.
                    _client.Flush();
                }
                catch (Exception ex)
                {
                    //Do not dispose on clients just for telemetry
                }
            }
        }

        public static void Exception(Exception exception, TelemetryGroupExt group, string name = null, TelemetryData data = null)
        {
            Exception(exception, group.ToString(), name, data);
        }

        public static void Exception(Exception exception, TelemetryGroup group, string name = null, TelemetryData data = null)
        {
            Exception(exception, group.ToString(), name, data);
        }

        public static void Exception(Exception exception, TelemetryGroupExt group, TelemetryData data)
        {
            Exception(exception, group.ToString(), null, data);
        }

        public static void Exception(Exception exception, TelemetryGroup group, TelemetryData data)
        {
            Exception(exception, group.ToString(), null, data);
        }

        private static void Exception(Exception exception, string group, string name, TelemetryData additionalInfo = null)
        {
            // Logged to file first, so blocked or disabled reports still reach log.txt when
            // LogAlsoToFile is set.
            LogToFile(exception);

            if (BlockOneErrorSubmit)
            {
                BlockOneErrorSubmit = false;
                return;
            }

            if (Type == TelemetryType.None)
                return;

            try
            {
                // Only the first inner exception of an AggregateException is reported, and only
                // one level deep.
                exception = GetExceptionFromAggregateException(exception);

                var errorId = Guid.NewGuid().ToString();

                var exceptionTelemetry = new ExceptionTelemetry(exception)
                {
                    HandledAt = ExceptionHandledAt.Unhandled
                };

                if (string.IsNullOrEmpty(group))
                {
                    group = "Unknown group";
                }

                if (!string.IsNullOrEmpty(name))
                {
                    exceptionTelemetry.Properties.Add(new KeyValuePair<string, string>("Name", name));
                }

                if (!string.IsNullOrEmpty(HardwareAndAppInfo.VsVersion))
                {
                    exceptionTelemetry.Properties.Add(new KeyValuePair<string, string>("VsVersion", HardwareAndAppInfo.VsVersion));
                }

                exceptionTelemetry.Properties.Add(new KeyValuePair<string, string>("Version", HardwareAndAppInfo.AppVersion));
                exceptionTelemetry.Properties.Add(new KeyValuePair<string, string>("User", Environment.UserName));
                exceptionTelemetry.Properties.Add(new KeyValuePair<string, string>("Section", group));
                exceptionTelemetry.Properties.Add(new KeyValuePair<string, string>("IsVM", HardwareAndAppInfo.PcInfo.IsVirtualMachine.ToString()));
                exceptionTelemetry.Properties.Add(new KeyValuePair<string, string>("Is64BitOS", HardwareAndAppInfo.PcInfo.Is64BitOperatingSystem.ToString()));
                exceptionTelemetry.Properties.Add(new KeyValuePair<string, string>("Win", HardwareAndAppInfo.PcInfo.Windows));

                // These keys must differ from the ones added above. A repeated key makes Add
                // throw, and the catch then drops the whole report.
                if (additionalInfo != null)
                {
                    foreach (var data in additionalInfo.Data)
                    {
                        exceptionTelemetry.Properties.Add(data);
                    }
                }

                _client.TrackException(exceptionTelemetry);

                var shortMessage = GetExceptionShortMessage(exception);

                var eventTelemetry = new TelemetryData();

                if (!string.IsNullOrEmpty(name))
                {
                    eventTelemetry.Add("Name", name);
                }

                eventTelemetry.Add("ShortMessage", shortMessage);
                eventTelemetry.Add("ExceptionId", errorId);

                // The summary event goes through Info, so it is sent only under All. It carries
                // ExceptionId and at most 40 characters of the base message.
                Info("Exception", group, eventTelemetry);
            }
            catch (Exception ex)
            {
                // Discard telemetry error
            }
        }

        private static Exception GetExceptionFromAggregateException(Exception exception)
        {
            var aggexception = exception as AggregateException;
            if (aggexception == null)
                return exception;

            if (aggexception.InnerExceptions?.FirstOrDefault() is Exception innerEx)
                return innerEx;

            return exception;
        }

        public static void DeleteLogFile()
        {
            try
            {
                var logPath = GetFileLogPath();

                if (Directory.Exists(logPath))
                {
                    // Removes the whole Logs folder, not only log.txt; failures are ignored.
                    Directory.Delete(logPath, recursive: true);
                }
            }
            catch (Exception ex)
            {
                // Do Not create space, at the time of dispose
            }
        }

        private static void LogToFile(Exception exception)
        {
            var message = exception?.ToString();

            if (string.IsNullOrEmpty(message))
            {
                return;
            }

            LogToFile(message);
        }

        public static void LogToFile(string message)
        {
            // Does nothing unless LogAlsoToFile is set, so callers need not check it.
            if (!LogAlsoToFile) return;
            try
            {
                var logPath = GetFileLogPath();
                if (!Directory.Exists(logPath))
                {
                    Directory.CreateDirectory(logPath);
                }
                message = FormatLogFileMessage(message);
                var logfile = Path.Combine(logPath, "log.txt");

                // Serializes appends from threads of this process only.
                lock (_fileLock)
                {
                    File.AppendAllText(logfile, message);
                }
            }
            catch (Exception ex)
            {
                // Do not create time, do anything on catch
            }
        }

        private static string FormatLogFileMessage(string message)
        {
            // One entry per call, stamped with DateTime.Now in the current culture's format. A
            // message with newlines spans several lines.
            return
                $"{DateTime.Now} - {message}{Environment.NewLine}";
        }

        private static string GetFileLogPath()
        {
            var localPath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

            // The Logs folder under the user profile, shared by LogToFile and DeleteLogFile.
            return Path.Combine(localPath, "WeldarexTools", "Logs");
        }

        private static string GetExceptionShortMessage(Exception exception)
        {
            // Uses the innermost exception's message; anything longer than 40 characters is cut to
            // its first 40.
            if (exception.GetBaseException()?.Message.Length > SHORT_MESSAGE_THRESHOLD)
            {
                return exception.GetBaseException()?.Message.Substring(0, SHORT_MESSAGE_THRESHOLD);
            }

            return exception.GetBaseException()?.Message;
        }
    }
}
