/*
 * Sets up one database for the test run: the first caller makes a fresh temp folder, points
 * DatabaseAccess at a file in it and initialises it, and later callers return at once.
 */
using System;
using System.IO;
using LibEvremex.Database;
using LibEvremex.Database.Enum;

namespace Tests
{
    /// <summary>
    /// DatabaseAccess is static and initialises once per process, so every test shares one
    /// temporary database.
    /// </summary>
    public static class TestDatabase
    {
        private static readonly object Lock = new object();
        private static bool _initialized;

        public static void EnsureInitialized()
        {
            lock (Lock)
            {
                if (_initialized) return;
                // The GUID gives each process its own folder.
                var folder = Path.Combine(Path.GetTempPath(), "smartcontrol-tests-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(folder);
                DatabaseAccess.DatabasePath = Path.Combine(folder, "Evremex.db");
                var status = DatabaseAccess.Initialization(out string message);
                if (status != EDatabaseInitializationStatus.Ok) throw new InvalidOperationException(message);
                // Set only after success, so a failed initialisation throws and the next call
                // retries in a new folder.
                _initialized = true;
            }
        }
    }
}
