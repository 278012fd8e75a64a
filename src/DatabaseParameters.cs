/*
 * Holds the settings for one database: server and database name, login details, file path, data
 * and log file names, and growth settings. It also holds two switches, one for Windows
 * authentication and one for the default database path. Every property reads or writes its private
 * field directly, with no checks or conversion. There is no constructor, so the strings start as
 * null and the booleans as false until a caller sets them.
 */
namespace SharePointBySql
{
    class DatabaseParameters
    {
        private string serverName;
        private string databaseName;
        private string databaseUsername;
        private string databasePassword;
        private string databaseFilePath;
        private string dataFileName;
        private string logFileName;
        /// <summary>
        /// Both growth values are plain strings, so this class enforces no number or unit format on
        /// them.
        /// </summary>
        private string dataFileGrowth;
        private string logFileGrowth;

        public string ServerName
        {
            get { return this.serverName; }
            set { this.serverName = value; }
        }

        public string DatabaseName
        {
            get { return this.databaseName; }
            set { this.databaseName = value; }
        }

        public string DatabaseUsername
        {
            get { return this.databaseUsername; }
            set { this.databaseUsername = value; }
        }

        public string DatabasePassword
        {
            get { return this.databasePassword; }
            set { this.databasePassword = value; }
        }

        public string DatabaseFilePath
        {
            get { return this.databaseFilePath; }
            set { this.databaseFilePath = value; }
        }

        public string DataFileName
        {
            get { return this.dataFileName; }
            set { this.dataFileName = value; }
        }

        public string LogFileName
        {
            get { return this.logFileName; }
            set { this.logFileName = value; }
        }

        public string DataFileGrowth
        {
            get { return this.dataFileGrowth; }
            set { this.dataFileGrowth = value; }
        }

        public string LogFileGrowth
        {
            get { return this.logFileGrowth; }
            set { this.logFileGrowth = value; }
        }

        /// <summary>
        /// This field is declared after the string properties and starts false, so Windows
        /// authentication is off unless a caller turns it on.
        /// </summary>
        private bool useWindowsAuthentication;

        public bool UseWindowsAuthentication
        {
            get { return this.useWindowsAuthentication; }
            set { this.useWindowsAuthentication = value; }
        }

        /// <summary>
        /// This field also starts false, so the default database path is not used unless a caller
        /// sets it.
        /// </summary>
        private bool useDefaultDatabasePath;

        public bool UseDefaultDatabasePath
        {
            get { return this.useDefaultDatabasePath; }
            set { this.useDefaultDatabasePath = value; }
        }

    }
}
