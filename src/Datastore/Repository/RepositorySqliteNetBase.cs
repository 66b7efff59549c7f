using System;
using System.Collections.Generic;
using System.Linq;

namespace Quadabex.Library.Datastore.Repository
{
    /// <summary>
    /// Keeps rows of T in the table named by the caller, through the sqlite-net connection that
    /// DbHelper opens over the database file. The methods wait on the async calls.
    /// </summary>
    public class RepositorySqliteNetBase<T> where T : new()
    {
        protected DatabaseHelper _databaseHelper;
        protected string _tableName;
        protected string[] _columns;

        /// <summary>
        /// columns is the comma-separated list of the columns that Add writes; searchColumns and
        /// pageSize are not used.
        /// </summary>
        public RepositorySqliteNetBase(DatabaseHelper databaseHelper, string tableName, string columns, string searchColumns, int pageSize)
        {
            _databaseHelper = databaseHelper;
            _tableName = tableName;
            _columns = columns.Split(',').Select(c => c.Trim()).ToArray();
        }

        public RepositorySqliteNetBase(string[] connectionString, DatabaseHelper.DatabaseType databaseType, string tableName, string columns, string searchColumns, int pageSize) :
            this(new DatabaseHelper(databaseType, connectionString), tableName, columns, searchColumns, pageSize)
        {
        }

        public IEnumerable<T> Get(Func<T, bool> predicate)
        {
            return _databaseHelper.DbHelper.SqliteConnection.QueryAsync<T>("SELECT * FROM [" + _tableName + "]").GetAwaiter().GetResult().Where(predicate);
        }

        /// <summary>
        /// Inserts the entity's values for the listed columns, and its Id too unless autoIncrement
        /// leaves the Id to the table. Returns the Id of the stored row.
        /// </summary>
        public int Add(T entity, bool autoIncrement)
        {
            var columns = autoIncrement ? _columns : new[] { "Id" }.Concat(_columns).ToArray();
            var values = columns.Select(c => typeof(T).GetProperty(c).GetValue(entity)).ToArray();
            var sql = "INSERT INTO [" + _tableName + "] ([" + string.Join("], [", columns) + "]) VALUES (" + string.Join(", ", columns.Select(c => "?")) + ") RETURNING [Id]";
            return _databaseHelper.DbHelper.SqliteConnection.ExecuteScalarAsync<int>(sql, values).GetAwaiter().GetResult();
        }
    }
}
