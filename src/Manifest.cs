/*
 * Holds one update manifest's name, version, Sha, build date and change log as settable values,
 * with no checks on what is stored.
 */
using System;

namespace telmeren.Updater
{
    /// <summary>
    /// Represents the update manifest containing version and build information
    /// </summary>
    public class Manifest
    {
        private string name;
        private string version;
        private string sha;
        private DateTime buildDate;
        private string changeLog;

        /// <summary>
        /// Sets nothing, so every string starts null and BuildDate starts at DateTime.MinValue
        /// until assigned.
        /// </summary>
        public Manifest()
        {
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string Version
        {
            get { return version; }
            set { version = value; }
        }

        /// <summary>
        /// Stored exactly as given, with no format or length check.
        /// </summary>
        public string Sha
        {
            get { return sha; }
            set { sha = value; }
        }

        public DateTime BuildDate
        {
            get { return buildDate; }
            set { buildDate = value; }
        }

        public string ChangeLog
        {
            get { return changeLog; }
            set { changeLog = value; }
        }
    }
}
