// Stand-in for the Windows event log (System.Diagnostics.EventLog), which cannot be had here.
// Sources and their logs are registered in sources.txt, and each entry is appended as a line
// (time, type, source, message) to <log>.log, both in the folder eventlog in the temp folder.
// Only the members the program calls are here.
using System.IO;

namespace System.Diagnostics {
    public enum EventLogEntryType { Error = 1, Warning = 2, Information = 4 }

    public static class EventLog {
        static readonly string folder = Path.Combine(Path.GetTempPath(), "eventlog");

        static string logOf(string source) {
            string sources = Path.Combine(folder, "sources.txt");
            if (File.Exists(sources)) {
                foreach (string line in File.ReadAllLines(sources)) {
                    string[] pair = line.Split('\t');
                    if (pair[0] == source) return pair[1];
                }
            }
            return null;
        }

        public static bool SourceExists(string source) { return logOf(source) != null; }

        public static void CreateEventSource(string source, string logName) {
            if (SourceExists(source)) throw new ArgumentException("The source " + source + " is already registered.");
            Directory.CreateDirectory(folder);
            File.AppendAllText(Path.Combine(folder, "sources.txt"), source + "\t" + logName + "\n");
        }

        public static void WriteEntry(string source, string message) {
            WriteEntry(source, message, EventLogEntryType.Information);
        }

        /// <summary>
        /// An unregistered source writes to the Application log.
        /// </summary>
        public static void WriteEntry(string source, string message, EventLogEntryType type) {
            string log = logOf(source) ?? "Application";
            Directory.CreateDirectory(folder);
            File.AppendAllText(Path.Combine(folder, log + ".log"), DateTime.Now.ToString("s") + "\t" + type + "\t" + source + "\t" + message + "\n");
        }
    }
}
