/*
 * Builds the IDatabaseHelper implementation for a chosen database type. The constructor stores the
 * type, takes the connection string from the params array, and then creates SqlLiteDbImpl for
 * SqLite or SqliteDeviceDbImpl for SqLiteDevice, which it exposes through DbHelper.
 */
using System.Linq;

namespace Quadabex.Library
{
    public class DatabaseHelper
    {
        protected string _conStr;
        protected DatabaseType _type;

        public IDatabaseHelper DbHelper { get; protected set; }

        public enum DatabaseType
        {
            SqLite,
            SqLiteDevice
        }

        public DatabaseHelper(DatabaseType type, params string[] connectionString)
        {
            _type = type;
            // SetConnectionString must run first, because InitializeDbHelper passes _conStr to the
            // implementation's constructor, and that constructor opens the database file straight
            // away.
            SetConnectionString(connectionString);
            InitializeDbHelper();
        }

        protected void SetConnectionString(params string[] connectionstr)
        {
            switch (_type)
            {
                //Sqllite specific
                case DatabaseType.SqLite:
                case DatabaseType.SqLiteDevice:
                    // Only the first string is used, so extra strings are ignored; an empty array
                    // makes First throw InvalidOperationException.
                    _conStr = connectionstr.First();
                    break;
            }
        }

        protected void InitializeDbHelper()
        {
            switch (_type)
            {
                case DatabaseType.SqLite:
                    DbHelper = new SqlLiteDbImpl(_conStr);
                    break;
                case DatabaseType.SqLiteDevice:
                    DbHelper = new SqliteDeviceDbImpl(_conStr);
                    break;
                default:
                    break;
            }
        }
    }
}
