/*
 * Each test first creates the Names table through the repository's version 0 schema script, on its
 * own file and for both types. The tests then check that later versions yield no script and that
 * Add returns generated or explicit Ids. They also check that FindById reads those rows and that a
 * repository built from a path alone reaches the same file.
 */
using System.Data;
using System.Linq;
using Xunit;

namespace Quadabex.Library.Tests
{
    public class NameIdSqliteRepositoryTests : DatabaseFileTest
    {
        private NameIdSqliteRepository CreateRepository(DatabaseHelper.DatabaseType type)
        {
            var databaseHelper = new DatabaseHelper(type, _path);
            var repository = new NameIdSqliteRepository(databaseHelper, "Names");
            databaseHelper.DbHelper.ExecuteNonQuery(repository.SchemaScript(0));
            return repository;
        }

        [Theory]
        [MemberData(nameof(Types))]
        public void SchemaScriptCreatesTheTableOnlyForVersionZero(DatabaseHelper.DatabaseType type)
        {
            var repository = CreateRepository(type);

            Assert.Equal("0", new DatabaseHelper(type, _path).DbHelper.ExecuteScalar("SELECT COUNT(*) FROM Names", CommandType.Text));
            Assert.Equal(string.Empty, repository.SchemaScript(1));
        }

        [Theory]
        [MemberData(nameof(Types))]
        public void AddReturnsTheNewIdAndFindByIdReadsTheRow(DatabaseHelper.DatabaseType type)
        {
            var repository = CreateRepository(type);

            // Add with only a name leaves the Id to the table, so Ids run 1, 2; Add with
            // autoIncrement false stores the given Id 7.
            Assert.Equal(1, repository.Add("a"));
            Assert.Equal(2, repository.Add("b"));
            Assert.Equal(7, repository.Add(new NameIdEntity { Id = 7, Name = "c" }, false));
            Assert.Equal("b", repository.FindById(2).Single().Name);
            Assert.Equal("c", repository.FindById(7).Single().Name);
            // No row has Id 3, so FindById gives an empty sequence rather than throwing.
            Assert.Empty(repository.FindById(3));
        }

        [Theory]
        [MemberData(nameof(Types))]
        public void ConnectionStringConstructorReachesTheSameFile(DatabaseHelper.DatabaseType type)
        {
            CreateRepository(type).Add("a");

            // This repository is built from the path without running the schema script, and still
            // finds the row the first one added.
            Assert.Equal("a", new NameIdSqliteRepository(_path, type, "Names").FindById(1).Single().Name);
        }
    }
}
