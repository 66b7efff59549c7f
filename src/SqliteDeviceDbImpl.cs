/*
 * Runs SQL against a SQLite file through Microsoft.Data.Sqlite, and through the IDatabaseHelper
 * interface offers a sqlite-net async connection over the same path. The constructor can delete an
 * existing file first, then test-opens one SqliteConnection that later calls share. Each query
 * method opens that connection, runs one command and closes it, and readers are disposed before it
 * closes. GetDataAdapterForTable and BulkInsert throw NotSupportedException, so the string
 * overload of GetSchemaForTable does too.
 */
using Microsoft.Data.Sqlite;
using PjUtility.Runtime;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;

namespace Quadabex.Library
{
    public class SqliteDeviceDbImpl : IDatabaseHelper, IDisposable
    {
        SqliteConnection _sqlConnection;
        SQLite.SQLiteAsyncConnection _sqliteConnection;
        private string _dbFilePath;
        /// <summary>
        /// Set only by the two-argument constructor; false keeps any existing database file.
        /// </summary>
        private bool _createNew;
        /// <summary>
        /// Holds only the data source, so the provider's default open mode applies; in
        /// Microsoft.Data.Sqlite that mode creates the file when it is missing, so CreateConnection
        /// needs no explicit create step.
        /// </summary>
        private string _connectionString
        {
            get
            { return $"Data source={_dbFilePath};"; }
        }

        public DbConnection Connection
        {
            get { return _sqlConnection; }
        }

        public SqliteDeviceDbImpl(string dbPath)
        {
            _dbFilePath = dbPath;
            CreateConnection();
        }
        public SqliteDeviceDbImpl(string dbPath, bool createNew)
        {
            _dbFilePath = dbPath;
            _createNew = createNew;
            CreateConnection();
        }
        /// <summary>
        /// Returns a new, unopened connection with the same data source; the caller owns it and
        /// must open and dispose it.
        /// </summary>
        public DbConnection PipeOpenConnection()
        {
            return new SqliteConnection(_connectionString);
        }
        void CreateConnection()
        {
            var tConn = new SqliteConnection(_connectionString);
            //if a new database is requested, delete the existing file
            //so that opening the connection creates a fresh DB; the pool's connections on this
            //file are cleared first, as they would still read the deleted one
            if (_createNew && File.Exists(_dbFilePath))
            {
                SqliteConnection.ClearPool(tConn);
                File.Delete(_dbFilePath);
            }
            // Open creates the file when it is absent or was just deleted; opening and closing
            // then leaves a tested, closed connection for the other members.
            tConn.Open();
            tConn.Close();
            _sqlConnection = tConn;
        }

        /// <summary>
        /// Reports false instead of throwing when the shared connection cannot open, and logs the
        /// exception.
        /// </summary>
        public bool CanConnect
        {
            get
            {
                try
                {
                    _sqlConnection.Open();
                    _sqlConnection.Close();
                    return true;
                }
                catch (Exception ex)
                {
                    Logger.Log(ex.ToString());
                    return false;
                }
            }
        }

        /// <summary>
        /// Reports SqLiteDevice, the type that DatabaseHelper maps to this class.
        /// </summary>
        public DatabaseHelper.DatabaseType DatabaseType
        {
            get { return DatabaseHelper.DatabaseType.SqLiteDevice; }
        }

        /// <summary>
        /// Explicit interface member; it is created on first read and connects to the file by path
        /// with sqlite-net, separately from _sqlConnection.
        /// </summary>
        SQLite.SQLiteAsyncConnection IDatabaseHelper.SqliteConnection
        {
            get
            {
                if (_sqliteConnection == null)
                {
                    _sqliteConnection = new SQLite.SQLiteAsyncConnection(_dbFilePath);
                }
                return _sqliteConnection;
            }
        }

        /// <summary>
        /// Returns the affected-row count, with no time limit. When throwOnException is false, a
        /// failure is logged and -1 is returned instead of the exception.
        /// </summary>
        public int ExecuteNonQuery(string commandtext, CommandType cType = CommandType.Text, List<CmdParameter> parameters = null, bool throwOnException = true)
        {
            int res = -1;
            try
            {
                SqliteCommand command = new SqliteCommand(commandtext, _sqlConnection);
                command.CommandTimeout = 0;
                switch (cType)
                {
                    case CommandType.StoredProcedure:
                        command.CommandType = CommandType.StoredProcedure;
                        break;
                    case CommandType.TableDirect:
                        command.CommandType = CommandType.TableDirect;
                        break;
                    case CommandType.Text:
                    default:
                        command.CommandType = CommandType.Text;
                        break;
                }
                // Values are bound by name with AddWithValue, so they reach the database as
                // parameters, not as text inside the SQL.
                parameters?.ForEach(p => command.Parameters.AddWithValue(p.Name, p.Value));
                _sqlConnection.Open();
                res = command.ExecuteNonQuery();
                _sqlConnection.Close();
                return res;
            }
            catch (Exception ex)
            {
                Logger.Log(ex.ToString());
                if (throwOnException)
                {
                    throw;
                }
                else
                {
                    return res;
                }
            }
            finally
            {
                // Closes the connection when the command threw after Open, so the next call starts
                // from a closed state.
                if (_sqlConnection.State != ConnectionState.Closed)
                {
                    _sqlConnection.Close();
                }
            }
        }

        /// <summary>
        /// Returns the first column of the first row as a string; null for no row and DBNull for a
        /// NULL value both become an empty string.
        /// </summary>
        public string ExecuteScalar(string queryOrProc, CommandType cType, List<CmdParameter> parameters = null)
        {
            try
            {
                SqliteCommand command = new SqliteCommand(queryOrProc, _sqlConnection) { CommandTimeout = 0 };
                switch (cType)
                {
                    case CommandType.StoredProcedure:
                        command.CommandType = CommandType.StoredProcedure;
                        break;
                    case CommandType.TableDirect:
                        command.CommandType = CommandType.TableDirect;
                        break;
                    case CommandType.Text:
                    default:
                        command.CommandType = CommandType.Text;
                        break;
                }
                parameters?.ForEach(p => command.Parameters.AddWithValue(p.Name, p.Value));
                _sqlConnection.Open();
                object res = command.ExecuteScalar();
                _sqlConnection.Close();
                return (res == null) ? string.Empty : res.ToString();
            }
            catch (Exception ex)
            {
                Logger.Log(ex.ToString());
                // Any failure is logged and replaced by this generic exception, which carries no
                // InnerException.
                throw new Exception("Not able to connect to DB");
            }
            finally
            {
                if (_sqlConnection.State != ConnectionState.Closed)
                {
                    _sqlConnection.Close();
                }
            }
        }

        public IEnumerable<string> RetrieveDataFromDataTable(DataTable dataTable, string columnName)
        {
            foreach (DataRow row in dataTable.Rows)
            {
                yield return row[columnName].ToString();
            }
        }

        /// <summary>
        /// Rows are copied into a list but still belong to dt; an empty result gives an empty list,
        /// and errors are logged and rethrown.
        /// </summary>
        public List<DataRow> RetrieveDataRowFromDB(string queryOrProc, CommandType cType = CommandType.Text, List<CmdParameter> parameters = null)
        {
            var DataRowsList = new List<DataRow>();

            DataTable dt = new DataTable();
            try
            {
                SqliteCommand command = new SqliteCommand
                {
                    Connection = _sqlConnection,
                    CommandText = queryOrProc
                };
                switch (cType)
                {
                    case CommandType.StoredProcedure:
                        command.CommandType = CommandType.StoredProcedure;
                        break;
                    case CommandType.TableDirect:
                        command.CommandType = CommandType.TableDirect;
                        break;
                    case CommandType.Text:
                    default:
                        command.CommandType = CommandType.Text;
                        break;
                }
                parameters?.ForEach(p => command.Parameters.AddWithValue(p.Name, p.Value));
                _sqlConnection.Open();
                // The reader is disposed once Load has consumed it, before the connection is
                // closed.
                using (var rd = command.ExecuteReader())
                {
                    dt.Load(rd);
                    foreach (DataRow dr in dt.Rows)
                    {
                        DataRowsList.Add(dr);
                    }
                }
                _sqlConnection.Close();
                return DataRowsList;
            }
            catch (Exception ex)
            {
                Logger.Log(ex.ToString());
                throw;
            }
            finally
            {
                if (_sqlConnection.State != ConnectionState.Closed)
                {
                    _sqlConnection.Close();
                }
            }
        }

        /// <summary>
        /// Disposes the connection and closes the sqlite-net connection over the same file.
        /// </summary>
        public void Dispose()
        {
            if (_sqlConnection != null)
            {
                _sqlConnection.Dispose();
                _sqlConnection = null;
            }
            // Blocks on CloseAsync so Dispose stays synchronous; this is skipped when
            // SqliteConnection was never read.
            _sqliteConnection?.CloseAsync().GetAwaiter().GetResult();
        }

        /// <summary>
        /// Reads column metadata for the adapter's select command with SchemaType.Source, opening
        /// the shared connection only around that call.
        /// </summary>
        public DataTable GetSchemaForTable(DbDataAdapter da)
        {
            var schema = new DataTable();
            _sqlConnection.Open();
            da.FillSchema(schema, SchemaType.Source);
            _sqlConnection.Close();
            return schema;
        }

        public DataTable GetSchemaForTable(string tableName)
        {
            // GetDataAdapterForTable throws NotSupportedException in this class, so this overload
            // ends in that exception before the connection is opened.
            return GetSchemaForTable(GetDataAdapterForTable(tableName, true, false));
        }
        public DbDataAdapter GetDataAdapterForTable(string tableName, bool fillCommands = false, bool forBulkInsert = false)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Loads the result through a data reader into a new DataTable; failures are rethrown with
        /// the same message and the original as InnerException.
        /// </summary>
        public DataTable FillData(string commandtext)
        {
            DataTable dt = new DataTable();
            try
            {
                var com = new SqliteCommand(commandtext, _sqlConnection)
                {
                    CommandTimeout = 0
                };
                _sqlConnection.Open();
                using (var rd = com.ExecuteReader())
                {
                    dt.Load(rd);
                }

                _sqlConnection.Close();
                return dt;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
            finally
            {
                if (_sqlConnection.State != ConnectionState.Closed)
                {
                    _sqlConnection.Close();
                }
            }
        }

        public void BulkInsert(DataTable dt, string tableName)
        {
            throw new NotSupportedException();
        }
    }
}
