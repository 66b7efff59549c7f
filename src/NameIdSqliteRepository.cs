/*
 * Stores name strings in a table of Id and Name columns through the RepositorySqliteNetBase base
 * class. Both constructors pass the same fixed arguments to the base. They differ only in whether
 * a DatabaseHelper is supplied or built from one connection string and a type. Add wraps a name in
 * a NameIdEntity, FindById filters on Id, and SchemaScript supplies the create statement.
 */
using Quadabex.Library.Datastore.Repository;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Quadabex.Library
{
    public class NameIdSqliteRepository : RepositorySqliteNetBase<NameIdEntity>, IRepositoryBase<NameIdEntity>, IRepositoryBaseAppExtension
    {
        public NameIdSqliteRepository(DatabaseHelper databaseHelper, string tableName) :
           base(databaseHelper, tableName, "Name", "Name", 100)
        {

        }

        public NameIdSqliteRepository(string connectionString, DatabaseHelper.DatabaseType databaseType, string tableName) :
            base(new string[] { connectionString }, databaseType, tableName, "Name", "Name", 100)
        {
        }

        public int Add(string value)
        {
            return Add(new NameIdEntity() { Name = value }, true);
        }

        public IEnumerable<NameIdEntity> FindById(int data)
        {
            // Returns a sequence, not one entity; in a table created by SchemaScript, Id is
            // unique, so at most one entity matches.
            return Get(f => f.Id == data);
        }

        public string SchemaScript(int dbVersion)
        {
            StringBuilder sb = new StringBuilder();
            // Only version 0 or below gets the CREATE TABLE text; any higher version yields an
            // empty string, so SchemaScript(1) returns "".
            if (dbVersion <= 0)
            {
                sb.Append("CREATE TABLE [" + _tableName + @"] (
	                                [Id]	INTEGER NOT NULL UNIQUE,
	                                [Name]  TEXT,
	                                PRIMARY KEY([Id] AUTOINCREMENT)
                                    );");
            }

            return sb.ToString();
        }
    }
}
