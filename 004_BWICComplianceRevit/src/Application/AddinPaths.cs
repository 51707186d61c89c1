using System;
using System.IO;
using System.Reflection;

namespace BWICCompliance.Revit.Application
{
    /// <summary>
    /// Where the add-in lives and where it keeps state.
    /// </summary>
    /// <remarks>
    /// Kept in one place so the ribbon, the commands and the library all agree — and so
    /// nothing ever hard-codes a path. State is under the user's local application data rather
    /// than beside the DLL, because the install may sit in Program Files, where the user
    /// account is not permitted to write.
    /// </remarks>
    internal static class AddinPaths
    {
        private const string ProductFolderName = "BWICCompliance";

        /// <summary>Folder holding the add-in DLLs.</summary>
        public static string InstallDirectory
        {
            get
            {
                var location = Assembly.GetExecutingAssembly().Location;
                // Location is empty for an assembly loaded from bytes, and GetDirectoryName
                // returns null for a root or null path; either way the app domain base directory
                // is used instead.
                return Path.GetDirectoryName(location) ?? AppDomain.CurrentDomain.BaseDirectory;
            }
        }

        /// <summary>Per-user data folder — logs, snapshots and the local library.</summary>
        public static string UserDataDirectory
        {
            get
            {
                // Evaluated on every read, so nothing is cached; callers that need a stable path
                // should read it once.
                return Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    ProductFolderName);
            }
        }

        /// <summary>Folder the log file is written to.</summary>
        public static string LogDirectory
        {
            get { return Path.Combine(UserDataDirectory, "logs"); }
        }

        /// <summary>Absolute path to this session's log file.</summary>
        /// <remarks>
        /// Revit version is part of the name because the add-in may run concurrently under
        /// several Revit versions and they must not contend for one handle.
        /// </remarks>
        public static string LogFilePath(string revitVersion)
        {
            // Example: Revit version "2024" gives
            // <LocalAppData>\BWICCompliance\logs\bwic-2024.log.
            return Path.Combine(LogDirectory, "bwic-" + revitVersion + ".log");
        }

        /// <summary>Folder used for library snapshots.</summary>
        public static string SnapshotDirectory
        {
            get { return Path.Combine(UserDataDirectory, "snapshots"); }
        }

        /// <summary>
        /// Path of the local SQLite store for the global library.
        /// </summary>
        public static string GlobalDatabasePath
        {
            get { return Path.Combine(UserDataDirectory, "library", "global.db"); }
        }

        /// <summary>
        /// Path of the local SQLite store for the company library.
        /// </summary>
        public static string CompanyDatabasePath
        {
            get { return Path.Combine(UserDataDirectory, "library", "company.db"); }
        }

        /// <summary>Folder holding the versioned rulesets.</summary>
        public static string RulesetDirectory
        {
            // Rulesets and advice ship with the install and are only read, so they sit beside the
            // DLL rather than under user data.
            get { return Path.Combine(InstallDirectory, "rulesets"); }
        }

        /// <summary>Folder holding the remedial guidance files.</summary>
        public static string AdviceDirectory
        {
            get { return Path.Combine(InstallDirectory, "advice"); }
        }

        /// <summary>
        /// Creates the per-user folders the add-in writes to, if they do not already exist.
        /// </summary>
        public static void EnsureUserDirectories()
        {
            // CreateDirectory also creates UserDataDirectory and succeeds silently when the folder
            // already exists. The library folder for the SQLite stores is not created here.
            Directory.CreateDirectory(LogDirectory);
            Directory.CreateDirectory(SnapshotDirectory);
        }
    }
}
