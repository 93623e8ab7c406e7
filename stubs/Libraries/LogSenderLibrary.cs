// Stand-in for the outside library LogSenderLibrary: the real KafkaSender sends a usage event to Kafka; this one
// appends the event as one line to a local log file (no network).
using System;
using System.IO;

namespace LogSenderLibrary.Senders
{
    public class KafkaSender
    {
        /// <summary>The file the events go to; CONCEPT_USAGE_LOG overrides the default in the temp folder.</summary>
        public static string LogPath { get; set; } =
            Environment.GetEnvironmentVariable("CONCEPT_USAGE_LOG") ?? Path.Combine(Path.GetTempPath(), "concept-usage.log");

        public void SendLogEventFromTemplate(string eventName, string docTitle, bool result, DateTime build)
        {
            File.AppendAllText(LogPath, $"{DateTime.Now:s}\t{Environment.UserName}\t{eventName}\t{docTitle}\t{result}\t{build:s}{Environment.NewLine}");
        }
    }
}
