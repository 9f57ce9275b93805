/*
 * Outcomes of database initialization, one success and five errors, each with its message in a
 * Description attribute.
 */
using System.ComponentModel;

namespace LibEvremex.Database.Enum
{
    public enum EDatabaseInitializationStatus
    {
        /// <summary>
        /// Unknown is first, so it has value 0, the default of an unset field of this type.
        /// </summary>
        [Description("Error: An unknown error occurred while accessing the database.")] Unknown,
        [Description("Database initialization succeeded.")] Ok,
        [Description("Error: Unable to create the database destination folder.")] FailedToCreateFolder,
        [Description("Error: Unable to create the database.")] FailedToCreateDatabase,
        [Description("Error: Unable to open the database.")] FaildToOpen,
        [Description("Error: The version of the database is not supported.")] UnSupportedVersion
    }
}
