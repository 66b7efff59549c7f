/*
 * Declares the operations each DatabaseHelper backend offers. These work over an ADO.NET
 * DbConnection and a sqlite-net async connection to the same file. Commands run as text or stored
 * procedures with named CmdParameter values, and results come back as strings, DataRows or
 * DataTables, alongside schema, adapter and bulk-insert support.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace Quadabex.Library
{
    /// <summary>
    /// The database operations that DatabaseHelper hands out through DbHelper, whichever
    /// DatabaseType was picked.
    /// </summary>
    public interface IDatabaseHelper
    {
        DbConnection Connection { get; }

        /// <summary>
        /// A sqlite-net connection over the same database file.
        /// </summary>
        SQLite.SQLiteAsyncConnection SqliteConnection { get; }

        bool CanConnect { get; }

        DatabaseHelper.DatabaseType DatabaseType { get; }

        /// <summary>
        /// The tests expect a new connection, distinct from Connection and still closed, so the
        /// caller opens and disposes it.
        /// </summary>
        DbConnection PipeOpenConnection();

        /// <summary>
        /// The tests expect the affected row count; with throwOnException false, a failed command
        /// returns -1 instead of throwing.
        /// </summary>
        int ExecuteNonQuery(string commandtext, CommandType cType = CommandType.Text, List<CmdParameter> parameters = null, bool throwOnException = true);

        /// <summary>
        /// The tests expect an empty string when no row matches, and a plain Exception with a fixed
        /// message on failure.
        /// </summary>
        string ExecuteScalar(string queryOrProc, CommandType cType, List<CmdParameter> parameters = null);

        IEnumerable<string> RetrieveDataFromDataTable(DataTable dataTable, string columnName);

        List<DataRow> RetrieveDataRowFromDB(string queryOrProc, CommandType cType = CommandType.Text, List<CmdParameter> parameters = null);

        DataTable GetSchemaForTable(DbDataAdapter da);

        DataTable GetSchemaForTable(string tableName);

        DbDataAdapter GetDataAdapterForTable(string tableName, bool fillCommands = false, bool forBulkInsert = false);

        DataTable FillData(string commandtext);

        /// <summary>
        /// The SqLiteDevice backend throws NotSupportedException here and in GetSchemaForTable.
        /// </summary>
        void BulkInsert(DataTable dt, string tableName);
    }
}
