/*
 * Lists the outcomes of database initialization, each with a message text for display.
 */
namespace LibEvremex.Database.Enum
{
    using System.ComponentModel;

    public enum EDatabaseInitializationStatus
    {
        /// <summary>
        /// Unknown is 0, so a status left at its default reads as the unknown-error case, not as
        /// Ok, which is 1.
        /// </summary>
        [Description("Error: An unknown error occurred while accessing the database.")]
        Unknown = 0x00,

        [Description("Database initialization succeeded.")]
        Ok,

        [Description("Error: Unable to create the database destination folder.")]
        FailedToCreateFolder,

        [Description("Error: Unable to create the database.")]
        FailedToCreateDatabase,

        [Description("Error: Unable to open the database.")]
        FaildToOpen,

        [Description("Error: The version of the database is not supported.")]
        UnSupportedVersion
    }

}
