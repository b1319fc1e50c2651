// Stand-in support: the values the stand-ins answer with, read from one plain settings file.
using System;
using System.IO;
using System.Linq;

namespace Ixvera.StandIns
{
    public static class StandInSettings
    {
        public static string FilePath =>
            Environment.GetEnvironmentVariable("RR_STANDIN_SETTINGS")
            ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "standin.settings");

        /// <summary>
        /// The value after "key=", or null when the file has no such line. The file is read on
        /// every call, so a run may change it.
        /// </summary>
        public static string Get(string key)
        {
            return File.ReadAllLines(FilePath)
                .Where(line => line.StartsWith(key + "="))
                .Select(line => line.Substring(key.Length + 1).Trim())
                .FirstOrDefault();
        }

        /// <summary>
        /// A path value, taken relative to the settings file.
        /// </summary>
        public static string GetPath(string key)
        {
            return Path.Combine(Path.GetDirectoryName(Path.GetFullPath(FilePath)), Get(key));
        }
    }
}
