/*
 * Runs SQL against a SQLite file through System.Data.SQLite. Through the IDatabaseHelper interface
 * it also offers a lazily created sqlite-net async connection over the same path. The constructor
 * creates the file and its folder if they are missing, then test-opens one SQLiteConnection that
 * the query methods reuse. Each query method opens that shared connection, runs one command and
 * closes it again; a finally block closes it when an exception leaves it open. BulkInsert builds
 * one transaction script from the insert command that GetDataAdapterForTable generates and hands
 * that script to ExecuteNonQuery.
 */
using PjUtility.Runtime;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Text;

namespace Quadabex.Library
{
    public class SqlLiteDbImpl : IDatabaseHelper, IDisposable
    {
        /// <summary>
        /// Shared ADO.NET connection, kept closed between calls; each query method opens it and
        /// closes it around its own command.
        /// </summary>
        SQLiteConnection _sqlConnection;
        /// <summary>
        /// Created only on the first read of IDatabaseHelper.SqliteConnection; if that property is
        /// never read it stays null, and Dispose skips it.
        /// </summary>
        SQLite.SQLiteAsyncConnection _sqliteConnection;
        private string _dbFilePath;
        /// <summary>
        /// Built from _dbFilePath on every read; Pooling=True lets the repeated Open/Close cycles
        /// on the shared connection reuse pooled handles.
        /// </summary>
        private string _connectionString
        {
            get
            { return $"Data source={_dbFilePath};Version=3;Pooling=True;Max Pool Size=100;datetimeformat=CurrentCulture"; }
        }

        public DbConnection Connection
        {
            get { return _sqlConnection; }
        }

        /// <summary>
        /// Explicit interface member, reachable only through an IDatabaseHelper reference; it
        /// connects to the file by path with sqlite-net, separately from _sqlConnection.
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

        public SqlLiteDbImpl(string dbPath)
        {
            _dbFilePath = dbPath;
            CreateConnection();
        }

        /// <summary>
        /// Returns a new, unopened connection with the same settings; the caller owns it and must
        /// open and dispose it, unlike the shared Connection.
        /// </summary>
        public DbConnection PipeOpenConnection()
        {
            return new SQLiteConnection(_connectionString);
        }

        void CreateConnection()
        {
            var tConn = new SQLiteConnection(_connectionString);
            if (!File.Exists(_dbFilePath))
            {
                // Creates missing parent folders first, because CreateFile fails when the
                // directory does not exist. The full path gives a bare file name its working folder.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_dbFilePath)));
                SQLiteConnection.CreateFile(_dbFilePath);
            }
            // Opening and closing once tests the path up front, so a bad path or an unreadable
            // file throws from the constructor rather than from the first query.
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
        /// Reports SqLite, the type that DatabaseHelper maps to this class.
        /// </summary>
        public DatabaseHelper.DatabaseType DatabaseType
        {
            get { return DatabaseHelper.DatabaseType.SqLite; }
        }

        /// <summary>
        /// Returns the affected-row count from the driver, and CommandTimeout 0 means no time
        /// limit. When throwOnException is false, a failure is logged and -1 comes back, so callers
        /// have to tell -1 apart from a real count.
        /// </summary>
        public int ExecuteNonQuery(string commandtext, CommandType cType = CommandType.Text, List<CmdParameter> parameters = null, bool throwOnException = true)
        {
            int res = -1;
            try
            {
                var command = new SQLiteCommand(commandtext, _sqlConnection);
                command.CommandTimeout = 0;
                // Any CommandType value not listed falls through to default and runs as Text.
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
        /// Returns the first column of the first row as a string. No row gives null, which maps to
        /// an empty string; a NULL value comes back as DBNull, whose ToString is also empty, so the
        /// two cases look the same.
        /// </summary>
        public string ExecuteScalar(string queryOrProc, CommandType cType, List<CmdParameter> parameters = null)
        {
            try
            {
                var command = new SQLiteCommand(queryOrProc, _sqlConnection) { CommandTimeout = 0 };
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
                // Every failure, not only a connection error, is replaced by this message; the
                // original exception is kept only in the log, not as InnerException.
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

        /// <summary>
        /// Lazy iterator, so nothing is read until enumeration. DBNull cells yield an empty string,
        /// and a column name missing from the table makes the row indexer throw ArgumentException.
        /// </summary>
        public IEnumerable<string> RetrieveDataFromDataTable(DataTable dataTable, string columnName)
        {
            foreach (DataRow row in dataTable.Rows)
            {
                yield return row[columnName].ToString();
            }
        }

        /// <summary>
        /// Reads the whole result into a DataTable and returns its rows, which still belong to that
        /// table. No rows gives an empty list, and errors are logged and rethrown.
        /// </summary>
        public List<DataRow> RetrieveDataRowFromDB(string queryOrProc, CommandType cType = CommandType.Text, List<CmdParameter> parameters = null)
        {
            var DataRowsList = new List<DataRow>();

            DataTable dt = new DataTable();
            try
            {
                var command = new SQLiteCommand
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
                var rd = command.ExecuteReader();
                // Load consumes the reader to its end; the finally block then closes the shared
                // connection.
                dt.Load(rd);
                foreach (DataRow dr in dt.Rows)
                {
                    DataRowsList.Add(dr);
                }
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
        /// Disposes the shared connection and sets it to null, so the query methods on this
        /// instance stop working afterwards. The sqlite-net connection, if one was created, is
        /// closed by blocking on CloseAsync.
        /// </summary>
        public void Dispose()
        {
            if (_sqlConnection != null)
            {
                _sqlConnection.Dispose();
                _sqlConnection = null;
            }
            _sqliteConnection?.CloseAsync().GetAwaiter().GetResult();
        }

        /// <summary>
        /// Fills only column metadata for the adapter's select command; SchemaType.Source keeps the
        /// source column names without applying table mappings. Exceptions still propagate after
        /// the finally block closes the connection.
        /// </summary>
        public DataTable GetSchemaForTable(DbDataAdapter da)
        {
            var schema = new DataTable();
            try
            {
                _sqlConnection.Open();
                da.FillSchema(schema, SchemaType.Source);
                _sqlConnection.Close();
                return schema;
            }
            finally
            {
                if (_sqlConnection.State != ConnectionState.Closed)
                {
                    _sqlConnection.Close();
                }
            }
        }

        public DataTable GetSchemaForTable(string tableName)
        {
            // The adapter's select returns no rows, so only the table's columns are read.
            return GetSchemaForTable(GetDataAdapterForTable(tableName, true, false));
        }
        public DbDataAdapter GetDataAdapterForTable(string tableName, bool fillCommands = false, bool forBulkInsert = false)
        {
            // The condition 1 == 2 is never true, so the select returns no rows and the adapter
            // only describes the table's columns; the table name goes into the SQL exactly as
            // given.
            var Adapter = new SQLiteDataAdapter(("SELECT * from " + tableName + " where 1 == 2"), _sqlConnection);
            // The command builder derives the write statements from that select. For a bulk insert
            // only the insert command is generated, because BulkInsert reads nothing else.
            if (fillCommands)
            {
                var cb = new SQLiteCommandBuilder(Adapter);
                Adapter.SelectCommand.CommandTimeout = 0;
                Adapter.InsertCommand = cb.GetInsertCommand();
                Adapter.InsertCommand.CommandTimeout = 0;
                if (!forBulkInsert)
                {
                    Adapter.UpdateCommand = cb.GetUpdateCommand();
                    Adapter.DeleteCommand = cb.GetDeleteCommand();
                    Adapter.UpdateCommand.CommandTimeout = 0;
                    Adapter.DeleteCommand.CommandTimeout = 0;
                }
            }

            return Adapter;
        }
        /// <summary>
        /// Runs commandtext and loads all result rows into a new DataTable; failures are rethrown
        /// as a plain Exception with the same message and the original as InnerException.
        /// </summary>
        public DataTable FillData(string commandtext)
        {
            var schema = new DataTable();
            try
            {
                var da = new SQLiteDataAdapter(new SQLiteCommand(commandtext, _sqlConnection) { CommandTimeout = 0 });
                _sqlConnection.Open();
                da.Fill(schema);
                _sqlConnection.Close();
                return schema;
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

        /// <summary>
        /// Writes all rows of dt in one call. The generated INSERT text is copied once per row,
        /// each parameter placeholder is replaced by a literal, and the statements are wrapped in
        /// BEGIN and COMMIT so the batch runs as one transaction. An empty table still executes
        /// just BEGIN;COMMIT;.
        /// </summary>
        public void BulkInsert(DataTable dt, string tableName)
        {
            var Adapter = GetDataAdapterForTable(tableName, true, true);
            var sb = new StringBuilder();
            try
            {
                sb.Append("BEGIN;");
                foreach (DataRow dr in dt.Rows)
                {
                    // here i should create a new "line" every time so as to make the Append operation use the updated line
                    var line = Adapter.InsertCommand.CommandText;
                    // Values are looked up by each parameter's SourceColumn, so dt needs columns
                    // named like the target table's; a missing column makes IsNull throw.
                    foreach (SQLiteParameter parameter in Adapter.InsertCommand.Parameters)
                    {
                        // Single quotes are doubled and every value is quoted, so it is stored
                        // as text; DBNull becomes NULL.
                        var value = dr.IsNull(parameter.SourceColumn) ? "NULL" : dr[parameter.SourceColumn].ToString().Replace("'", "''").SurroundWith("'");
                        // i get a string like this @FirstColumn,@SecondColumn,.....
                        // and if i replace the @FirstColumn i could have problems
                        // for this reason i check if in the mapping parameter
                        // there is a "," and if so i replace with the sourceColumn following the comma
                        // It works because now i am replacing firstly the @FirstColumn and not the starting part
                        if (line.Contains(parameter.ParameterName + ","))
                        {
                            line = line.Replace(parameter.ParameterName + ",", value + ",");
                        }
                        else
                        {
                            line = line.Replace(parameter.ParameterName, value);
                        }
                    }
                    // Each statement ends with a semicolon so the script holds one INSERT per row;
                    // two rows, for example, give BEGIN; then two INSERT statements, then COMMIT;.
                    line += ";";
                    sb.Append(line);
                }
                sb.Append("COMMIT;");

                // Runs with throwOnException left true, so a failed script is logged inside
                // ExecuteNonQuery, logged again below and rethrown.
                ExecuteNonQuery(sb.ToString());

            }
            catch (Exception ex)
            {
                Logger.Log("Exception: " + ex.Message);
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

    }
}
