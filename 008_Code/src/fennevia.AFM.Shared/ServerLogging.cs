/*
 * Writes messages to the event log under the source AFMService and also to the console; the
 * overloads default the entry type to Information, or to Error when an exception is given.
 */
using System.Diagnostics;

namespace fennevia.AFM.Shared
{
    public class ServerLogging
    {
        /// <summary>
        /// Static and process-wide; it is false by default, so trace messages reach only the
        /// console until it is set.
        /// </summary>
        public static bool LogTraceMessages { get; set; }

        public static void LogTraceEvent(string message)
        {
            if (LogTraceMessages)
            {
                ServerLogging.LogEvent(message);
            }
            else
            {
                System.Console.WriteLine("TRACE: {0}", message);
            }
        }

        public static void LogEvent(string message)
        {
            ServerLogging.LogEvent(message, null, EventLogEntryType.Information);
        }

        public static void LogEvent(string message, EventLogEntryType logType)
        {
            ServerLogging.LogEvent(message, null, logType);
        }

        public static void LogEvent(string message, System.Exception ex)
        {
            ServerLogging.LogEvent(message, ex, EventLogEntryType.Error);
        }

        public static void LogEvent(string message, System.Exception ex, EventLogEntryType logType)
        {
            if (ex != null)
            {
                // The exception's full ToString text, including its stack trace and inner
                // exceptions, is appended after a blank line.
                message += "\n\n" + ex.ToString();
            }

            EventLog.WriteEntry("AFMService", message, logType);

            System.Console.WriteLine(message);
        }
    }
}
