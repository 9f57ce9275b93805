/*
 * Opens, creates and versions a local SQLite database, then reads and writes profiles, keyboard
 * bindings, joystick devices and joystick bindings through Dapper. Initialization must run first:
 * it resolves the file path that every later call shares through DatabasePath. On a brand-new file
 * it creates the schema, adds the fixed "(empty)" live profile and seeds default data. It then
 * checks the stored version number. Most writes go through the Select, Execute and Delete helpers,
 * which open a fresh connection per call and log and swallow query errors. Multi-step writes use
 * one connection and a transaction that is rolled back on failure.
 */
using System;
using System.IO;
using System.Collections.Generic;
using LibEvremex.Database.Enum;
using LibEvremex.Database.Model;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using Dapper;
using NLog;
using System.Text;

namespace LibEvremex.Database
{
    /// <summary>
    /// Static, so all callers share one database path and one initialization state for the whole
    /// process.
    /// </summary>
    public static class DatabaseAccess
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// The single value in database_version must equal this number, or Initialization reports
        /// UnSupportedVersion.
        /// </summary>
        private const int SUPPORTED_DATABASE_MAJOR_VERSION_NUMBER = 1;
        /// <summary>
        /// Relative folder that is appended to the common application data folder when no path has
        /// been set.
        /// </summary>
        private const string DEFAULT_DATABASE_PATH = @"\Evremex\Database";
        private const string DATABASE_FILE_NAME = @"Evremex.db";
        /// <summary>
        /// Full path of the database file once Initialization has run; every OpenConnection() call
        /// without arguments reads it.
        /// </summary>
        private static string _databasePath;
        public static string DatabasePath
        {
            get
            {
                return _databasePath;
            }
            set
            {
                // A null assignment is ignored, so clearing the path takes an empty string, as the
                // folder-creation failure path in Initialization does.
                if (value == null)
                {
                    return;
                }
                _databasePath = value;
            }
        }

        /// <summary>
        /// Tracks whether Initialization has been started or finished, so the setup runs only once
        /// until a failure puts the state back to None.
        /// </summary>
        private static volatile EInitStatus _initStatus = EInitStatus.None;
        private static readonly object InitStatusLock = new object();
        /// <summary>
        /// None allows a new run, Initializing marks a run in progress, and Initialized marks a
        /// completed run.
        /// </summary>
        private enum EInitStatus
        {
            None,
            Initializing,
            Initialized
        }

        /// <summary>
        /// Resolves the path, creates the folder and file if needed, creates the schema and seed
        /// data for a new file, then checks the version. It returns Ok with an empty message on
        /// success. Each failure returns its own status, puts the message in initializationMessage
        /// and resets the state to None so the call can be repeated.
        /// </summary>
        public static EDatabaseInitializationStatus Initialization(out string initializationMessage)
        {
            // Only the check-and-claim of the state is locked; the rest of the setup runs outside
            // the lock.
            lock (InitStatusLock)
            {
                // A second call returns Ok at once, without waiting, whether the first call has
                // finished or is still running.
                if (_initStatus != EInitStatus.None)
                {
                    initializationMessage = "Database is already (being) initialized.";
                    return EDatabaseInitializationStatus.Ok;
                }
                // Claiming the state before leaving the lock makes concurrent callers take the
                // early return above.
                _initStatus = EInitStatus.Initializing;
            }

            // A path set by the caller is used as a full file path, and folder creation is skipped
            // for it. Only the default path gets its folder created and the file name appended.
            if (string.IsNullOrEmpty(DatabasePath))
            {
                // The default folder is built by string concatenation, so DEFAULT_DATABASE_PATH
                // carries its own leading backslash.
                DatabasePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + DEFAULT_DATABASE_PATH;

                if (!Directory.Exists(DatabasePath))
                {
                    try
                    {
                        Logger.Trace("Database folder not found. Attempting to create {path}.", DatabasePath);
                        Directory.CreateDirectory(DatabasePath);
                        Logger.Trace("Database folder created.");
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex, "An error occured while trying to create the database folder {path}. The folder has not been created: {message}", DatabasePath, ex.Message);
                        initializationMessage = ex.Message;
                        // Clearing the path means a retry builds the default path again instead of
                        // reusing the folder path without a file name.
                        DatabasePath = string.Empty;
                        _initStatus = EInitStatus.None;
                        return EDatabaseInitializationStatus.FailedToCreateFolder;
                    }
                }

                // This gives, for example, the common application data folder plus
                // \Evremex\Database\Evremex.db.
                DatabasePath += @"\" + DATABASE_FILE_NAME;
            }

            // Schema creation and seeding happen only when the file is new; an existing file goes
            // straight to the version check.
            if (!File.Exists(DatabasePath))
            {
                try
                {
                    Logger.Trace("No database file found. Attempting to create SQLite database file {filepath}.", DatabasePath);
                    // Creates an empty database file, which the script below then fills with
                    // tables.
                    SQLiteConnection.CreateFile(DatabasePath);
                    Logger.Trace("Database file created.");
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "An error occured while trying to create the database file {filepath}. The database file has not been created: {message}", DatabasePath, ex.Message);
                    initializationMessage = ex.Message;
                    _initStatus = EInitStatus.None;
                    return EDatabaseInitializationStatus.FailedToCreateDatabase;
                }

                // Runs once, right after the file has been created.
                try
                {
                    Logger.Debug("Initializing database structure");
                    // Opens the connection with the explicit path and foreign keys enabled, so the
                    // ON DELETE CASCADE clauses take effect on later connections too.
                    using (var connection = OpenConnection(DatabasePath))
                    {
                        // One script creates every active table and writes version 1 into
                        // database_version. Lines starting with -- are SQL comments and do not
                        // run. The ON DELETE CASCADE clauses let deleting a live profile, keyboard
                        // binding or joystick device remove the rows that reference it.
                        new SQLiteCommand(@"--CREATE TABLE ""profile_sim_device"" (
--	id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
--	name TEXT NOT NULL,
--	""data"" BLOB
--);

CREATE TABLE ""profile_sim_device"" (
	id TEXT NOT NULL PRIMARY KEY,
	name TEXT NOT NULL,
	""data"" BLOB
);


CREATE TABLE profile_smartcontrol_live (
	id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
	name TEXT NOT NULL,
	shortcut_first_key TEXT,
	shortcut_second_key TEXT
);

CREATE TABLE keyboard_binding (
	id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
	action_type INTEGER NOT NULL,
	action_value TEXT NOT NULL,
	first_key TEXT NOT NULL,
	second_key TEXT
);

CREATE TABLE joystick_device (
	id VARCHAR(500) NOT NULL PRIMARY KEY,
	name TEXT NOT NULL,
	vendor_id TEXT NOT NULL,
	product_id TEXT NOT NULL,
	serial_number TEXT
);

CREATE TABLE joystick_binding (
	id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
	fk_profile_smartcontrol_live_id INTEGER NOT NULL,
	fk_joystick_device_id VARCHAR(500) NOT NULL,
	action_type INTEGER NOT NULL,
	action_value TEXT NOT NULL,
	first_button TEXT NOT NULL,
	second_button TEXT,
	CONSTRAINT joystick_binding_FK_1 FOREIGN KEY (fk_profile_smartcontrol_live_id) REFERENCES profile_smartcontrol_live(id) ON DELETE CASCADE,
	CONSTRAINT joystick_binding_FK_2 FOREIGN KEY (fk_joystick_device_id) REFERENCES joystick_device(id) ON DELETE CASCADE
);

CREATE TABLE ""profile_smartcontrol_live_keyboard_binding"" (
	id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
	fk_profile_smartcontrol_live_id INTEGER NOT NULL,
	fk_keyboard_binding_id INTEGER NOT NULL,
	CONSTRAINT profile_smartcontrol_live_keyboard_binding_FK_1 FOREIGN KEY (fk_profile_smartcontrol_live_id) REFERENCES profile_smartcontrol_live(id) ON DELETE CASCADE,
	CONSTRAINT profile_smartcontrol_live_keyboard_binding_FK_2 FOREIGN KEY (fk_keyboard_binding_id) REFERENCES keyboard_binding(id) ON DELETE CASCADE
);

--CREATE TABLE ""profile_smartcontrol_live_joystick_binding"" (
--	id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
--	fk_profile_smartcontrol_live_id INTEGER NOT NULL,
--	fk_joystick_binding_id INTEGER NOT NULL,
--	CONSTRAINT profile_smartcontrol_live_joystick_binding_FK_1 FOREIGN KEY (fk_profile_smartcontrol_live_id) REFERENCES profile_smartcontrol_live(id),
--	CONSTRAINT profile_smartcontrol_live_joystick_binding_FK_2 FOREIGN KEY (fk_joystick_binding_id) REFERENCES joystick_binding(id)
--);

CREATE TABLE ""profile_smartcontrol_live_joystick_device"" (
	id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
	fk_profile_smartcontrol_live_id INTEGER NOT NULL,
	fk_joystick_device_id VARCHAR(500) NOT NULL,
	CONSTRAINT profile_smartcontrol_live_joystick_device_FK_1 FOREIGN KEY (fk_profile_smartcontrol_live_id) REFERENCES profile_smartcontrol_live(id) ON DELETE CASCADE,
	CONSTRAINT profile_smartcontrol_live_joystick_device_FK_2 FOREIGN KEY (fk_joystick_device_id) REFERENCES joystick_device(id) ON DELETE CASCADE
);

--CREATE TABLE ""keyboard_binding_profile_sim_device"" (
--	id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
--	fk_keyboard_binding_id INTEGER NOT NULL,
--	fk_profile_sim_device_id INTEGER NOT NULL,
--	CONSTRAINT keyboard_binding_profile_sim_device_FK_1 FOREIGN KEY (fk_keyboard_binding_id) REFERENCES keyboard_binding(id),
--	CONSTRAINT keyboard_binding_profile_sim_device_FK_2 FOREIGN KEY (fk_profile_sim_device_id) REFERENCES profile_sim_device(id)
--);

--CREATE TABLE ""joystick_binding_profile_sim_device"" (
--	id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
--	fk_joystick_binding_id INTEGER NOT NULL,
--	fk_profile_sim_device_id INTEGER NOT NULL,
--	CONSTRAINT joystick_binding_profile_sim_device_FK_1 FOREIGN KEY (fk_joystick_binding_id) REFERENCES joystick_binding(id),
--	CONSTRAINT joystick_binding_profile_sim_device_FK_2 FOREIGN KEY (fk_profile_sim_device_id) REFERENCES profile_sim_device(id)
--);

CREATE TABLE ""database_version""(
	version_number INTEGER NOT NULL);

INSERT INTO [database_version] (version_number)
VALUES (1);

-- TODO 
-- Add SmartControl Settings
-- Add SmartControl Live Settings
-- Add make first_key and second_key uniqe in table keyboard_binding""", connection).ExecuteNonQuery();
                        // Inserts live profile id 0 before seeding, so the "Default" live profile
                        // created by SeedDatabase receives AUTOINCREMENT id 1. With AUTOINCREMENT
                        // the next id is one more than the largest used so far, which is 0 here,
                        // giving 1.
                        CreateEmptySmartControlLiveProfileIfNotExists();
                        // These calls open their own connections while this one is still open.
                        // Their errors are logged inside the helpers and do not reach the catch
                        // below.
                        SeedDatabase();
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "An error occured while trying to create tables in the database {filepath}. The tables have not been created: {message}", DatabasePath, ex.Message);
                    initializationMessage = ex.Message;
                    _initStatus = EInitStatus.None;
                    return EDatabaseInitializationStatus.Unknown;
                }
            }

            // Gives -1 when the table has no row or the query fails; -1 never equals the supported
            // number, so such a file is rejected.
            var installedVersion = GetDatabaseVersion();
            // For example, a file holding version 2 against the supported 1 returns
            // UnSupportedVersion with the message "Installed database version 2. Supported
            // database version 1."
            if (installedVersion != SUPPORTED_DATABASE_MAJOR_VERSION_NUMBER)
            {
                Logger.Warn("Unexpected database version {installedVersion}. Supported database version is {supportedVersion}", installedVersion, SUPPORTED_DATABASE_MAJOR_VERSION_NUMBER);
                initializationMessage = $"Installed database version {installedVersion}. Supported database version {SUPPORTED_DATABASE_MAJOR_VERSION_NUMBER}.";
                _initStatus = EInitStatus.None;
                return EDatabaseInitializationStatus.UnSupportedVersion;
            }

            // Set only after the version check passes; every earlier exit puts the state back to
            // None.
            _initStatus = EInitStatus.Initialized;
            Logger.Trace("Database initialization complete.");

            initializationMessage = string.Empty;
            return EDatabaseInitializationStatus.Ok;
        }

        /// <summary>
        /// Uses the shared path, so it throws ArgumentException until Initialization or a caller
        /// has set DatabasePath.
        /// </summary>
        private static SQLiteConnection OpenConnection()
        {
            return OpenConnection(DatabasePath);
        }

        /// <summary>
        /// Returns an opened connection, which the caller must dispose, usually with a using block.
        /// </summary>
        private static SQLiteConnection OpenConnection(string path)
        {
            // The exception is thrown before any try block in the helpers, so a missing path
            // reaches the caller instead of being logged.
            if (string.IsNullOrEmpty(path)) throw new ArgumentException(nameof(path));

            // SQLite leaves foreign key enforcement off per connection by default; ForeignKeys =
            // true turns it on so the schema's constraints and cascades apply.
            var builder = new SQLiteConnectionStringBuilder()
            {
                DataSource = path,
                Version = 3,
                ForeignKeys = true
            };

            var connection = new SQLiteConnection(builder.ConnectionString);
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Runs a query and maps rows onto T by matching column names to property names. If the
        /// query throws, the error is logged and an empty list is returned, so "no rows" and "query
        /// failed" look the same to callers.
        /// </summary>
        private static IEnumerable<T> Select<T>(string query, object parameters = null)
        {
            using (var connection = OpenConnection())
            {
                try
                {
                    // Dapper buffers the rows by default, so the sequence can still be read after
                    // the connection is disposed.
                    return connection.Query<T>(query, parameters);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "An exception was thrown while performing select query {query}: {message}", query, ex.Message);
                    return new List<T>();
                }
            }
        }

        /// <summary>
        /// Runs a statement with optional Dapper parameters and returns nothing. Failures are
        /// logged only, so callers cannot tell whether the statement took effect.
        /// </summary>
        private static void Execute(string statement, object parameters = null)
        {
            using (var connection = OpenConnection())
            {
                try
                {
                    connection.Execute(statement, parameters);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "An exception was thrown while performing statement {statement}: {message}", statement, ex.Message);
                    return;
                }
            }
        }

        /// <summary>
        /// Deletes rows from the named table. The where text is inserted as it stands, so callers
        /// must pass a complete SQL condition.
        /// </summary>
        private static void Delete(string from, string where)
        {
            using (var connection = OpenConnection())
            {
                // The table name is wrapped in backquotes, which SQLite accepts as identifier
                // quotes.
                var statement = "DELETE FROM `" + from + "` WHERE " + where;
                try
                {
                    connection.Execute(statement);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "An exception was thrown while performing delete statement {statement}: {message}", statement, ex.Message);
                    return;
                }
            }
        }

        /// <summary>
        /// Rolls back without throwing: a transaction that is already finished or has a broken
        /// connection is logged as a warning, and other system errors are logged as errors.
        /// </summary>
        private static void Rollback(IDbTransaction transaction)
        {
            try
            {
                Logger.Trace("Rolling back database transaction");
                transaction.Rollback();
            }
            catch (InvalidOperationException ioe)
            {
                Logger.Warn(ioe, "Tried to roll back a database transaction that has already been committed or rolled back, or the connection is broken ({message})", ioe.Message);
            }
            catch (SystemException se)
            {
                Logger.Error(se, "An error occured while trying to roll back the transaction: {message}", se.Message);
            }
        }

        /// <summary>
        /// Makes sure the live profile with the fixed id 0 and name "(empty)" exists. Calling it
        /// again changes nothing.
        /// </summary>
        public static void CreateEmptySmartControlLiveProfileIfNotExists()
        {
            // OR IGNORE skips the insert when a row with id 0 already exists, so a duplicate key
            // does not raise an error.
            Execute($"INSERT OR IGNORE INTO profile_smartcontrol_live (id, name, shortcut_first_key, shortcut_second_key) VALUES (0, '(empty)', null, null)");
        }

        /// <summary>
        /// Writes the default data: four sim-device profiles, one live profile and four number-pad
        /// keys that switch between those profiles. Order matters: the profiles must exist before
        /// BindKeyboardBinding looks them up by name, and the live profile must exist before links
        /// to it pass the foreign key check.
        /// </summary>
        public static void SeedDatabase()
        {
            Logger.Trace("Seeding database");
            try
            {
                // Each profile's XML comes from an embedded resource and is stored under a freshly
                // generated GUID.
                SaveSmartControlProfile("Default", Properties.Resources.Default);
                SaveSmartControlProfile("Rain", Properties.Resources.Rain);
                SaveSmartControlProfile("HeavyBrake", Properties.Resources.HeavyBrake);
                SaveSmartControlProfile("LightBrake", Properties.Resources.LightBrake);
                
                // Inserted after the id 0 row from Initialization, so it gets id 1, the id the
                // bindings below point to.
                CreateSmartControlLiveProfile(new SmartControlLiveProfile() { Name = "Default", FirstKey = "LCONTROL", SecondKey = "D" });

                // For example, NUMPAD1 gets a SetProfile action whose value is the GUID of the
                // "Default" profile, and it is linked to live profile 1.
                BindKeyboardBinding("NUMPAD1", "Default", 1);
                BindKeyboardBinding("NUMPAD2", "Rain", 1);
                BindKeyboardBinding("NUMPAD3", "HeavyBrake", 1);
                BindKeyboardBinding("NUMPAD4", "LightBrake", 1);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "An error occured while seeding the database.");
            }
        }

        /// <summary>
        /// Creates a keyboard binding whose action switches to the sim-device profile with the
        /// given name, then links it to the given live profile.
        /// </summary>
        public static void BindKeyboardBinding(string keyboardKey, string profileName, int activeProfileId)
        {
            Logger.Trace("Binding SmartControl profile {profileName} to key {key} (SmartControl Live preset {smartControlLivePresetId})", profileName, keyboardKey, activeProfileId);
            try
            {
                // Searches every stored profile for the first one whose name matches, then formats
                // its key with "N": 32 hex digits and no hyphens, the same form
                // SaveSmartControlProfile stores.
                string guid = GetSmartControlProfileNames().FirstOrDefault(x => x.Value == profileName).Key.ToString("N");

                // Only the first key is set; the second key is an empty string.
                var keyboardBinding = new KeyboardBinding()
                {
                    Shortcut = new KeyboardShortcut(keyboardKey, ""),
                    Action = new UserAction(EActionType.SetProfile, guid)
                };

                // Saves the binding and its link to the live profile together in one transaction.
                SaveKeyboardBinding(activeProfileId, keyboardBinding);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Could not bind SmartControl profile {profileName} to key {key} (SmartControl Live preset {smartControlLivePresetId})", profileName, keyboardKey, activeProfileId);
            }
        }

        private class Db_keyboard_binding
        {
            public int id { get; set; }
            public int action_type { get; set; }
            public string action_value { get; set; }
            public string first_key { get; set; }
            public string second_key { get; set; }
        }

        /// <summary>
        /// Holds the single row of database_version.
        /// </summary>
        private class Db_database_version
        {
            public int version_number { get; set; }
        }

        private class Db_profile_sim_device
        {
            public string id { get; set; }
            public string name { get; set; }
            public Byte[] data { get; set; }
        }

        private class Db_profile_smartcontrol_live_keyboard_binding
        {
            public int id { get; set; }
            public int fk_profile_smartcontrol_live_id { get; set; }
            public int fk_keyboard_binding_id { get; set; }
        }

        private class Db_joystick_device
        {
            public string id { get; set; }
            public string name { get; set; }
            public string vendor_id { get; set; }
            public string product_id { get; set; }
            public string serial_number { get; set; }
        }

        private class Db_joystick_binding
        {
            public int id { get; set; }
            public int fk_profile_smartcontrol_live_id { get; set; }
            public string fk_joystick_device_id { get; set; }
            public int action_type { get; set; }
            public string action_value { get; set; }
            public string first_button { get; set; }
            public string second_button { get; set; }
        }

        private class Db_profile_smartcontrol_live_jostick_binding
        {
            public int id { get; set; }
            public int fk_profile_smartcontrol_live_id { get; set; }
            public int fk_joystick_binding_id { get; set; }
        }

        /// <summary>
        /// Live profile row; the key properties below turn empty strings into null before they are
        /// stored.
        /// </summary>
        private class Db_profile_smartcontrol_live
        {
            public int id { get; set; }
            public string name { get; set; }
			string _shortcut_first_key;
            public string shortcut_first_key
            {
                get { return _shortcut_first_key; }
                // An empty or null shortcut key is stored as NULL rather than '', so "no key"
                // always reads back as null.
                set { _shortcut_first_key = String.IsNullOrEmpty(value) ? null : value; }
            }
			string _shortcut_second_key;
            public string shortcut_second_key
            {
                get { return _shortcut_second_key; }
                set { _shortcut_second_key = String.IsNullOrEmpty(value) ? null : value; }
            }
            
        }

        /// <summary>
        /// Returns the stored schema version, or -1 when there is no row or the query fails.
        /// </summary>
        public static int GetDatabaseVersion()
        {
            var dbVersion = Select<Db_database_version>("SELECT version_number FROM database_version").FirstOrDefault();
            // For example, an empty table gives a null row from FirstOrDefault, and ?? turns that
            // into -1.
            return dbVersion?.version_number ?? -1;
        }

        /// <summary>
        /// Inserts the binding row and then the row linking it to the live profile, both in one
        /// transaction, so a failed link does not leave a binding without a link.
        /// </summary>
        public static void SaveKeyboardBinding(int activeSmartControlLiveProfileId, KeyboardBinding keyboardBinding)
        {
            var dbc = new Db_profile_smartcontrol_live_keyboard_binding() { fk_profile_smartcontrol_live_id = activeSmartControlLiveProfileId };

            using (var connection = OpenConnection())
            {
                // Both inserts below run on this connection, so a rollback undoes both of them.
                var transaction = connection.BeginTransaction();

                try
                {
                    //Save keyboard binding + new Id
                    string query = @"INSERT INTO [keyboard_binding] (action_type, action_value, first_key, second_key) 
                                   VALUES (@Type, @Value, @FirstKey, @SecondKey) 
                                   RETURNING id;";
                    // RETURNING id hands back the new AUTOINCREMENT id, which becomes the foreign
                    // key of the link row. In the anonymous object, Value, FirstKey and SecondKey
                    // take their names from the members they read, so they match @Value, @FirstKey
                    // and @SecondKey.
                    dbc.fk_keyboard_binding_id = connection.QuerySingle<int>(query, new { Type = (int)keyboardBinding.Action.Type, keyboardBinding.Action.Value, keyboardBinding.Shortcut.FirstKey, keyboardBinding.Shortcut.SecondKey });

                    //Link my binding to SmartControl Live Preset
                    query = @"INSERT INTO [profile_smartcontrol_live_keyboard_binding] (fk_profile_smartcontrol_live_id, fk_keyboard_binding_id) 
                        VALUES (@fk_profile_smartcontrol_live_id, @fk_keyboard_binding_id);";
                    // The dbc object supplies @fk_profile_smartcontrol_live_id and
                    // @fk_keyboard_binding_id by property name.
                    connection.Execute(query, dbc);

                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "An exception was thrown while trying to save a keyboard binding for SmartControl Live preset {presetId}: {message}", activeSmartControlLiveProfileId, ex.Message);
                    // Errors are logged and the work undone, but nothing is thrown, so the caller
                    // is not told that the save failed.
                    Rollback(transaction);
                }
            }
        }

        /// <summary>
        /// Returns the keyboard bindings linked to one live profile, or an empty list when none are
        /// linked or the query fails.
        /// </summary>
        public static List<KeyboardBinding> LoadKeyboardBinding(int activeSmartControlLiveProfileId)
        {
            // The profile id is an int written into the SQL text; the join keeps only binding rows
            // with a link row for that profile.
            var dbkbds = Select<Db_keyboard_binding>(
                @"SELECT [keyboard_binding].[id], [keyboard_binding].[action_type], [keyboard_binding].[action_value], [keyboard_binding].[first_key], [keyboard_binding].[second_key]
                    FROM [keyboard_binding]
                    INNER JOIN [profile_smartcontrol_live_keyboard_binding] ON [keyboard_binding].[id] = [profile_smartcontrol_live_keyboard_binding].[fk_keyboard_binding_id]
                    WHERE [profile_smartcontrol_live_keyboard_binding].[fk_profile_smartcontrol_live_id] = " + activeSmartControlLiveProfileId.ToString() + " ;");

            // The row id goes into the third constructor argument; UpdateKeyboardBinding and
            // DeleteKeyboardBinding later read it back as GlobalUniqueIdentifier.
            return dbkbds.Select(dbKeyboardBinding =>
                    new KeyboardBinding(new KeyboardShortcut(dbKeyboardBinding.first_key, dbKeyboardBinding.second_key),
                    new UserAction((EActionType)dbKeyboardBinding.action_type, dbKeyboardBinding.action_value),
                    dbKeyboardBinding.id)).ToList();
        }

        /// <summary>
        /// Overwrites the action and both keys of the row whose id is GlobalUniqueIdentifier; if no
        /// row has that id, nothing changes.
        /// </summary>
        public static void UpdateKeyboardBinding(KeyboardBinding keyboardBinding)
        {
            Execute("UPDATE keyboard_binding SET action_type = @action_type, action_value = @action_value, first_key = @first_key, second_key = @second_key WHERE id = @id",
                       new Db_keyboard_binding()
                       {
                           id = keyboardBinding.GlobalUniqueIdentifier,
                           action_type = (int)keyboardBinding.Action.Type,
                           action_value = keyboardBinding.Action.Value,
                           first_key = keyboardBinding.Shortcut.FirstKey,
                           second_key = keyboardBinding.Shortcut.SecondKey
                       });
        }

        /// <summary>
        /// Deleting the binding row also removes its link rows, through ON DELETE CASCADE with
        /// foreign keys enabled.
        /// </summary>
        public static void DeleteKeyboardBinding(KeyboardBinding keyboardBinding)
        {
            // The id is written as a quoted text literal; the column's INTEGER affinity converts
            // it back to a number for the comparison.
            Delete("keyboard_binding", $"id = '{keyboardBinding.GlobalUniqueIdentifier}'");
        }

        /// <summary>
        /// Lets AUTOINCREMENT pick the id; the new id is not handed back to the caller.
        /// </summary>
        public static void CreateSmartControlLiveProfile(SmartControlLiveProfile smartControlLiveProfile)
        {
            Execute("INSERT INTO profile_smartcontrol_live (name, shortcut_first_key, shortcut_second_key) VALUES (@name, @shortcut_first_key, @shortcut_second_key)",
                       new Db_profile_smartcontrol_live()
                       {
                           name = smartControlLiveProfile.Name,
                           shortcut_first_key = smartControlLiveProfile.FirstKey,
                           shortcut_second_key = smartControlLiveProfile.SecondKey
                       });
        }

        /// <summary>
        /// Returns every live profile, including the fixed "(empty)" row with id 0.
        /// </summary>
        public static List<SmartControlLiveProfile> LoadSmartcontrolLiveProfiles()
        {
            return Select<Db_profile_smartcontrol_live>("SELECT id, name, shortcut_first_key, shortcut_second_key FROM [profile_smartcontrol_live]")
                                                                        .Select(dbSmartControlLiveProfile => new SmartControlLiveProfile(dbSmartControlLiveProfile.id)
                                                                        {
                                                                            Name = dbSmartControlLiveProfile.name,
                                                                            FirstKey = dbSmartControlLiveProfile.shortcut_first_key,
                                                                            SecondKey = dbSmartControlLiveProfile.shortcut_second_key,
                                                                        })
                                                                        .ToList();
        }

        /// <summary>
        /// Updates the name and shortcut keys by id. A profile with no Id has never been stored, so
        /// it is skipped without any message.
        /// </summary>
        public static void UpdateSmartcontrolLiveProfile(SmartControlLiveProfile smartControlLiveProfile)
        {
            if (!smartControlLiveProfile.Id.HasValue) return;

            Execute("UPDATE [profile_smartcontrol_live] SET name = @name, shortcut_first_key = @shortcut_first_key, shortcut_second_key = @shortcut_second_key WHERE id = @id",
                       new Db_profile_smartcontrol_live()
                       {
                           id = smartControlLiveProfile.Id.Value,
                           name = smartControlLiveProfile.Name,
                           shortcut_first_key = smartControlLiveProfile.FirstKey,
                           shortcut_second_key = smartControlLiveProfile.SecondKey
                       });
        }

        /// <summary>
        /// Deletes a stored live profile unless CanBeDeleted is false. Its joystick bindings and
        /// its keyboard and joystick link rows go with it through ON DELETE CASCADE.
        /// </summary>
        public static void DeleteSmartcontrolLiveProfile(SmartControlLiveProfile smartControlLiveProfile)
        {
            if (!smartControlLiveProfile.Id.HasValue) return;
            // Refused deletions are only logged as a warning; the caller gets no signal.
            if (!smartControlLiveProfile.CanBeDeleted)
            {
                Logger.Warn("User tried to remove a non-deletable SmartControl Live Profile - not removing");
                return;
            }

            // The quoted id text is converted back to a number by the column's INTEGER affinity.
            Delete("profile_smartcontrol_live", $"id = '{smartControlLiveProfile.Id.Value}'");
        }

        /// <summary>
        /// True when any stored profile has this GUID in the 32-digit "N" form.
        /// </summary>
        public static bool ProfileIdExists(Guid profileId)
        {
            return Select<Db_profile_sim_device>($"SELECT id FROM profile_sim_device WHERE id = '{profileId:N}'").Any();
        }

        /// <summary>
        /// Stores a new profile under a new GUID each time, so saving the same name twice makes two
        /// rows. The XML text is stored as ASCII bytes.
        /// </summary>
        public static void SaveSmartControlProfile(string profileName, string xmlFile)
        {
            // Db_profile_sim_device supplies @id, @name and @data by property name.
            Execute("INSERT INTO [profile_sim_device] (id, name, data) VALUES (@id, @name, @data)",
                       new Db_profile_sim_device()
                       {
                           id = Guid.NewGuid().ToString("N"),
                           name = profileName,
                           data = Encoding.ASCII.GetBytes(xmlFile)
                       });
        }

        /// <summary>
        /// Replaces the name and XML of one profile. The id goes into the SQL in "N" form so it
        /// matches the stored text.
        /// </summary>
        public static void UpdateSmartControlProfile(Guid id, string profileName, string xmlFile)
        {
            // Only name and data are set on the parameter object; the id comes from the WHERE
            // text, not from @id.
            Execute($"UPDATE profile_sim_device SET name = @name, data = @data WHERE id = '{id:N}'",
                       new Db_profile_sim_device()
                       {
                           name = profileName,
                           data = Encoding.ASCII.GetBytes(xmlFile)
                       });
        }

        /// <summary>
        /// Returns the stored XML of one profile, decoded with Encoding.Default, or an empty string
        /// when the id is not found.
        /// </summary>
        public static string ReadSmartControlProfile(Guid id)
        {
            // Take(1) and FirstOrDefault both keep at most one row, and ?? turns "no row" into an
            // empty string.
            return Select<Db_profile_sim_device>($"SELECT id, name, data FROM [profile_sim_device] WHERE id = '{id:N}'")
                        .Take(1)
                        .Select(dbProfileSimDevice => Encoding.Default.GetString(dbProfileSimDevice.data))
                        .FirstOrDefault() ?? string.Empty;
        }

        /// <summary>
        /// Removes one profile by its GUID, written in the same "N" form used when storing it.
        /// </summary>
        public static void DeleteSmartControlProfile(Guid id)
        {
            Delete("profile_sim_device", $"id = '{id:N}'");
        }

        /// <summary>
        /// Maps each profile's GUID to its name. new Guid parses the 32-digit "N" text back into a
        /// Guid.
        /// </summary>
        public static Dictionary<Guid, string> GetSmartControlProfileNames()
        {
            // Keys cannot collide because id is the table's primary key. A parse error here
            // happens after Select returns, so it reaches the caller.
            return Select<Db_profile_sim_device>("SELECT id, name FROM profile_sim_device").ToDictionary(profile => new Guid(profile.id), profile => profile.name);
        }

        /// <summary>
        /// Returns the name stored for the GUID, or an empty string when there is no such row.
        /// </summary>
        public static string GetSmartControlProfileNameFromId(Guid smartControlProfileId)
        {
            return Select<Db_profile_sim_device>($"SELECT name FROM profile_sim_device WHERE id = '{smartControlProfileId:N}'").FirstOrDefault()?.name ??string.Empty;
        }

        /// <summary>
        /// Makes sure a device row exists for the device path, then links it to the live profile,
        /// all in one transaction. The device path serves both as the device id and as its
        /// serial_number.
        /// </summary>
        public static void AddJoystick(int activeSmartControlLiveProfileId, string name, string vendorId, string productId, string devicePath)
        {
            using (var connection = OpenConnection())
            {
                var transaction = connection.BeginTransaction();

                try
                {
                    //Check if the device is already in the database
                    string query = @"SELECT CASE WHEN EXISTS(SELECT[joystick_device].[id], [joystick_device].[name], [joystick_device].[vendor_id], [joystick_device].[product_id]
                                                           FROM [joystick_device]
                                                           WHERE [joystick_device].[id] = @devicePath)

                                               THEN(SELECT[joystick_device].[id]
                                                    FROM[joystick_device]
                                                    WHERE [joystick_device].[id] = @devicePath)

                                               ELSE '-1'
                                          END";

                    // The CASE query returns the existing id or the text '-1', so a single value
                    // shows whether the device is already stored.
                    string joystick_device_fk_devicePath = connection.QuerySingle<string>(query, new { devicePath });
                    // '-1' means no device has this path yet, so a device row is inserted.
                    if (joystick_device_fk_devicePath == "-1")
                    {
                        //Add the device
                        query = @"INSERT INTO [joystick_device] (id, name, vendor_id, product_id, serial_number)
                                VALUES (@devicePath, @name, @vendorId, @productId, @devicePath) 
                                RETURNING id;";
                        // The same path is bound to both the id and the serial_number columns;
                        // SaveButtonBinding later finds the device by serial_number.
                        joystick_device_fk_devicePath = connection.QuerySingle<string>(query, new { devicePath, name, vendorId, productId });
                    }

                    //Attach the device to the smartcontrol live profile
                    query = @"INSERT INTO [profile_smartcontrol_live_joystick_device] (fk_profile_smartcontrol_live_id, fk_joystick_device_id) 
                            VALUES (" + activeSmartControlLiveProfileId.ToString() + ", @fk_joystick_device_id);";
                    // A link row is added on every call; the link table has no unique constraint
                    // on the profile and device pair.
                    connection.Execute(query, new { fk_joystick_device_id = joystick_device_fk_devicePath });

                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "An exception occured when trying to add an input device: {message} [Vendor ID {vendorId}, Product ID {productId},  Device Path {devicePath}]", ex.Message, vendorId, productId, devicePath);
                    Rollback(transaction);
                }
            }
        }

        /// <summary>
        /// Returns the devices linked to one live profile. On failure it returns whatever was built
        /// before the error, which is an empty list when the query itself fails.
        /// </summary>
        public static List<JoystickDevice> LoadJoystickDevices(int activeSmartControlLiveProfileId)
        {
            using (var connection = OpenConnection())
            {
                List<JoystickDevice> joystickDevices = new List<JoystickDevice>();

                var transaction = connection.BeginTransaction();

                try
                {
                    string query = @"SELECT [joystick_device].[id], [joystick_device].[name], [joystick_device].[vendor_id], [joystick_device].[product_id], [joystick_device].[serial_number]  
                                   FROM [joystick_device]
                                   INNER JOIN [profile_smartcontrol_live_joystick_device] ON [joystick_device].[id] = [profile_smartcontrol_live_joystick_device].[fk_joystick_device_id]
                                   WHERE [profile_smartcontrol_live_joystick_device].[fk_profile_smartcontrol_live_id] = " + activeSmartControlLiveProfileId.ToString() + " ;";

                    // Dapper buffers the rows here, so they are all read before the commit below.
                    IEnumerable<Db_joystick_device> joystick_devices = connection.Query<Db_joystick_device>(query);
                    transaction.Commit();

                    foreach (Db_joystick_device joystick_device in joystick_devices)
                    {
                        JoystickDevice jd = new JoystickDevice(joystick_device.name, joystick_device.vendor_id, joystick_device.product_id, joystick_device.serial_number);
                        joystickDevices.Add(jd);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "An exception occured when trying to load all joystick devices: {message} [SmartControl Live Profile ID {profileId}]", ex.Message, activeSmartControlLiveProfileId);
                    Rollback(transaction);
                }

                // Returned after the catch too, so the caller always gets a list and never null.
                return joystickDevices;
            }
        }

        /// <summary>
        /// Saves a button binding for the device found by vendor, product and serial number. The
        /// deviceId argument is matched against serial_number, which AddJoystick fills with the
        /// device path.
        /// </summary>
        public static void SaveButtonBinding(int activeSmartControlLiveProfileId, string vendorId, string productId, string deviceId, KeyboardBinding keyboardBinding)
        {
            var dbjb = new Db_joystick_binding()
            {
                fk_profile_smartcontrol_live_id = activeSmartControlLiveProfileId,
                action_type = (int)keyboardBinding.Action.Type,
                action_value = keyboardBinding.Action.Value,
                first_button = keyboardBinding.Shortcut.FirstKey,
                second_button = keyboardBinding.Shortcut.SecondKey
            };

            using (var connection = OpenConnection())
            {
                var transaction = connection.BeginTransaction();

                try
                {
                    //Find the device id
                    string query = @"SELECT [joystick_device].[id]  
                                   FROM [joystick_device]     
                                   WHERE [joystick_device].[vendor_id] = @vendorId AND [joystick_device].[product_id] = @productId AND [joystick_device].[serial_number] = @deviceId ;";
                    // QuerySingle throws when no device or more than one device matches; the catch
                    // then rolls back and no binding is saved.
                    dbjb.fk_joystick_device_id = connection.QuerySingle<string>(query, new { vendorId, productId, deviceId });

                    //Save joystick button assignment
                    query = @"INSERT INTO [joystick_binding] (fk_profile_smartcontrol_live_id, fk_joystick_device_id, action_type, action_value, first_button, second_button) 
                                   VALUES (@fk_profile_smartcontrol_live_id, @fk_joystick_device_id, @action_type, @action_value, @first_button, @second_button) 
                                   RETURNING id;";
                    // The dbjb object supplies every @parameter by property name, including the
                    // device id found above.
                    connection.Execute(query, dbjb);

                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "An exception occured when trying to save a binding: {message} [Vendor ID {vendorId}, Product ID {productId},  Device ID {deviceId}, Button {button}, Action Type {actionType} ({actionTypeAsInt})]", ex.Message, vendorId, productId, deviceId, keyboardBinding.Shortcut.FirstKey, keyboardBinding.Action.Type, (int)keyboardBinding.Action.Type);
                    // As with the other writes, failures are logged and rolled back but not
                    // thrown.
                    Rollback(transaction);
                }
            }
        }

        /// <summary>
        /// Updates the joystick_binding row whose id is GlobalUniqueIdentifier, the value
        /// LoadJoystickBinding gave each binding.
        /// </summary>
        public static void UpdateInputDeviceBinding(KeyboardBinding keyboardBinding)
        {
            Execute("UPDATE joystick_binding SET action_type = @action_type, action_value = @action_value, first_button = @first_button, second_button = @second_button WHERE id = @id",
                       new Db_joystick_binding()
                       {
                           id = keyboardBinding.GlobalUniqueIdentifier,
                           action_type = (int)keyboardBinding.Action.Type,
                           action_value = keyboardBinding.Action.Value,
                           first_button = keyboardBinding.Shortcut.FirstKey,
                           second_button = keyboardBinding.Shortcut.SecondKey
                       });
        }

        /// <summary>
        /// Deletes one joystick binding; here the id is written into the SQL as a bare number.
        /// </summary>
        public static void DeleteInputDeviceBinding(KeyboardBinding keyboardBinding)
        {
            Delete("joystick_binding", $"id = {keyboardBinding.GlobalUniqueIdentifier}");
        }

        /// <summary>
        /// Returns the bindings for one live profile and one device id, as KeyboardBinding objects
        /// whose keys hold the button names.
        /// </summary>
        public static List<KeyboardBinding> LoadJoystickBinding(int activeSmartControlLiveProfileId, string deviceId)
        {
            // The profile id is written into the text, while the device id is passed as the
            // @deviceId parameter.
            var joystickBindings = Select<Db_joystick_binding>(
                @"SELECT binding.id, binding.fk_profile_smartcontrol_live_id, binding.fk_joystick_device_id, binding.action_type, binding.action_value, binding.first_button, binding.second_button
                    FROM joystick_binding binding
                    INNER JOIN joystick_device device ON binding.fk_joystick_device_id = device.id 
                    WHERE binding.fk_profile_smartcontrol_live_id = " + activeSmartControlLiveProfileId.ToString() + " AND device.id = @deviceId;",
                new { deviceId });

            return joystickBindings.Select(dbJoystickBinding =>
                new KeyboardBinding(new KeyboardShortcut(dbJoystickBinding.first_button, dbJoystickBinding.second_button),
                new UserAction((EActionType)dbJoystickBinding.action_type, dbJoystickBinding.action_value),
                dbJoystickBinding.id)).ToList();
        }

        /// <summary>
        /// Unlinks a device from one live profile and deletes that profile's bindings for it, both
        /// in one transaction. The joystick_device row stays, so other profiles keep their links.
        /// </summary>
        public static void RemoveInputDevice(int activeSmartControlLiveProfileId, string deviceId)
        {
            using (var connection = OpenConnection())
            {
                var transaction = connection.BeginTransaction();

                try
                {
                    //Removes assignment to Live Profile
                    string query = @"DELETE FROM [profile_smartcontrol_live_joystick_device] 
                                   WHERE [profile_smartcontrol_live_joystick_device].[fk_profile_smartcontrol_live_id] = " + activeSmartControlLiveProfileId.ToString() + " AND [profile_smartcontrol_live_joystick_device].[fk_joystick_device_id] = @deviceId ;";
                    // Removes only this profile's link rows for the device.
                    connection.Execute(query, new { deviceId });

                    //Delete all bindings connected to the device and the selected Smartctonrol Live profile
                    query = @"DELETE FROM [joystick_binding]
                            WHERE [joystick_binding].[id] IN (
	                            SELECT [joystick_binding].[id]
	                            FROM [joystick_binding] 
	                            INNER JOIN [joystick_device] ON [joystick_device].[id] = [joystick_binding].[fk_joystick_device_id]                       
                                WHERE [joystick_binding].[fk_profile_smartcontrol_live_id] = " + activeSmartControlLiveProfileId.ToString() + @" AND [joystick_device].[id] = @deviceId 
                            );";
                    // The subquery picks bindings that match both this profile and this device;
                    // bindings for other profiles are left untouched.
                    connection.Execute(query, new { deviceId });

                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "An exception occured when trying to remove an input device: {message} [Device ID {deviceId}]", ex.Message, deviceId);
                    Rollback(transaction);
                }
            }
        }
    }
}
