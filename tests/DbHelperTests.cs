/*
 * Runs each DbHelper check against both database types through the Types theory data, on the
 * temporary file that DatabaseFileTest gives each test. Most tests start from OpenWithRows, which
 * creates table T with the rows 'a' and 'b'. The checks cover affected row counts, parameter
 * binding, scalar results and failures, and reading rows and tables. They also cover where the two
 * types differ: schema and bulk insert, and opening the file as a new database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace Quadabex.Library.Tests
{
    public class DbHelperTests : DatabaseFileTest
    {
        /// <summary>
        /// Id INTEGER PRIMARY KEY makes Id the rowid, so the seeded rows get 1 and 2 and later
        /// inserts continue from 3.
        /// </summary>
        private IDatabaseHelper OpenWithRows(DatabaseHelper.DatabaseType type)
        {
            var db = new DatabaseHelper(type, _path).DbHelper;
            db.ExecuteNonQuery("CREATE TABLE T (Id INTEGER PRIMARY KEY, Name TEXT)");
            db.ExecuteNonQuery("INSERT INTO T (Name) VALUES ('a'), ('b')");
            return db;
        }

        [Theory]
        [MemberData(nameof(Types))]
        public void DatabaseTypeIsTheTypeAskedFor(DatabaseHelper.DatabaseType type)
        {
            Assert.Equal(type, new DatabaseHelper(type, _path).DbHelper.DatabaseType);
        }

        [Theory]
        [MemberData(nameof(Types))]
        public void ExecuteNonQueryReturnsRowsAffectedAndHandlesFailures(DatabaseHelper.DatabaseType type)
        {
            var db = OpenWithRows(type);

            // The UPDATE has no WHERE clause and touches both seeded rows, hence 2.
            Assert.Equal(2, db.ExecuteNonQuery("UPDATE T SET Name = 'c'"));
            Assert.ThrowsAny<Exception>(() => db.ExecuteNonQuery("DELETE FROM Missing"));
            // Same failing command as above, but with throwOnException false the missing table is
            // reported as -1 instead of an exception.
            Assert.Equal(-1, db.ExecuteNonQuery("DELETE FROM Missing", CommandType.Text, null, false));
        }

        [Theory]
        [MemberData(nameof(Types))]
        public void ParametersAreBoundToTheCommand(DatabaseHelper.DatabaseType type)
        {
            var db = OpenWithRows(type);
            var name = new List<CmdParameter> { new CmdParameter { Name = "@name", Value = "d" } };

            Assert.Equal(1, db.ExecuteNonQuery("INSERT INTO T (Name) VALUES (@name)", CommandType.Text, name));
            // After 'd' is inserted as the third row, its Id comes back as the string "3", not an
            // integer.
            Assert.Equal("3", db.ExecuteScalar("SELECT Id FROM T WHERE Name = @name", CommandType.Text, name));
            Assert.Equal("3", db.RetrieveDataRowFromDB("SELECT Id FROM T WHERE Name = @name", CommandType.Text, name).Single()["Id"].ToString());
        }

        [Theory]
        [MemberData(nameof(Types))]
        public void ExecuteScalarReturnsFirstValueOrEmptyAndWrapsFailures(DatabaseHelper.DatabaseType type)
        {
            var db = OpenWithRows(type);

            Assert.Equal("a", db.ExecuteScalar("SELECT Name FROM T ORDER BY Id", CommandType.Text));
            // No matching row gives an empty string rather than null.
            Assert.Equal(string.Empty, db.ExecuteScalar("SELECT Name FROM T WHERE Id = 99", CommandType.Text));
            // Assert.Throws demands exactly Exception, not a subclass, so the missing-table error
            // must surface wrapped in a plain Exception with this message.
            var ex = Assert.Throws<Exception>(() => db.ExecuteScalar("SELECT Name FROM Missing", CommandType.Text));
            Assert.Equal("Not able to connect to DB", ex.Message);
        }

        [Theory]
        [MemberData(nameof(Types))]
        public void RowsAndTablesAreRead(DatabaseHelper.DatabaseType type)
        {
            var db = OpenWithRows(type);

            Assert.Equal(new[] { "a", "b" }, db.RetrieveDataRowFromDB("SELECT Name FROM T ORDER BY Id").Select(r => r["Name"].ToString()));
            Assert.Equal(new[] { "a", "b" }, db.RetrieveDataFromDataTable(db.FillData("SELECT Name FROM T ORDER BY Id"), "Name"));
        }

        [Fact]
        public void SqLiteGivesSchemaAndBulkInserts()
        {
            var db = OpenWithRows(DatabaseHelper.DatabaseType.SqLite);

            var table = db.GetSchemaForTable("T");
            Assert.Equal(new[] { "Id", "Name" }, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            // The quote in O'Neil and the DBNull in row 4 check that BulkInsert keeps quoted text
            // and nulls intact; IFNULL turns the null into the text NULL for comparison.
            table.Rows.Add(3, "O'Neil");
            table.Rows.Add(4, DBNull.Value);
            db.BulkInsert(table, "T");
            Assert.Equal(new[] { "a", "b", "O'Neil", "NULL" }, db.RetrieveDataRowFromDB("SELECT IFNULL(Name, 'NULL') AS Name FROM T ORDER BY Id").Select(r => r["Name"].ToString()));
        }

        [Fact]
        public void SqLiteDeviceHasNoSchemaOrBulkInsert()
        {
            var db = OpenWithRows(DatabaseHelper.DatabaseType.SqLiteDevice);

            Assert.Throws<NotSupportedException>(() => db.GetSchemaForTable("T"));
            Assert.Throws<NotSupportedException>(() => db.BulkInsert(new DataTable(), "T"));
        }

        [Theory]
        [MemberData(nameof(Types))]
        public void PipeOpenConnectionGivesANewClosedConnectionOnTheSameFile(DatabaseHelper.DatabaseType type)
        {
            var db = OpenWithRows(type);

            using (var connection = db.PipeOpenConnection())
            {
                Assert.NotSame(db.Connection, connection);
                Assert.Equal(ConnectionState.Closed, connection.State);
                connection.Open();
                var command = connection.CreateCommand();
                command.CommandText = "SELECT COUNT(*) FROM T";
                // A raw SQLite command returns COUNT(*) as a long, hence 2L rather than 2.
                Assert.Equal(2L, command.ExecuteScalar());
            }
        }

        [Fact]
        public void SqliteDeviceCreateNewStartsFromAnEmptyDatabase()
        {
            OpenWithRows(DatabaseHelper.DatabaseType.SqLiteDevice);

            // Passing true opens the same file as a new database, so zero entries in sqlite_master
            // shows that table T is gone.
            var db = new SqliteDeviceDbImpl(_path, true);
            Assert.Equal("0", db.ExecuteScalar("SELECT COUNT(*) FROM sqlite_master", CommandType.Text));
        }

        [Fact]
        public void SqLiteOpensABareFileName()
        {
            // A bare file name resolves against the current directory, and finally removes it even
            // when an assertion fails.
            string name = Guid.NewGuid() + ".db";
            try
            {
                Assert.True(new DatabaseHelper(DatabaseHelper.DatabaseType.SqLite, name).DbHelper.CanConnect);
                Assert.True(File.Exists(name));
            }
            finally
            {
                File.Delete(name);
            }
        }
    }
}
