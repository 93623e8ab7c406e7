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
        public static void Write(string fileName, string msg)
        {
        }
        public static void Dump(string fileName, string text)
        {
        }
        public static string LogFile => _file;
    }
}
