using System;
using System.IO;
using System.Windows;

namespace Concept.ClashesManager.Core
{
    public static class Logger
    {
        /// <summary>
        /// The folder sits under the per-user local application data directory, and LogFile points
        /// at log.txt inside it.
        /// </summary>
        private static readonly string _folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ClashesManager");
        private static readonly string _file = Path.Combine(_folder, "log.txt");
        /// <summary>
        /// Appends one line, prefixed with the local time, to fileName inside the folder.
        /// </summary>
        public static void Write(string fileName, string msg)
        {
            Directory.CreateDirectory(_folder);
            File.AppendAllText(Path.Combine(_folder, fileName), $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {msg}{Environment.NewLine}");
        }

        /// <summary>
        /// Replaces the content of fileName inside the folder with text.
        /// </summary>
        public static void Dump(string fileName, string text)
        {
            Directory.CreateDirectory(_folder);
            File.WriteAllText(Path.Combine(_folder, fileName), text);
        }
        public static string LogFile => _file;
    }
}
