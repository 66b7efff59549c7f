/*
 * Reads a database type and a file path from the arguments and opens a DatabaseHelper over that
 * file. When the file did not exist beforehand, it runs the repository's version 0 schema script
 * to create the Names table. It then adds each remaining argument as a name, printing the new Id
 * and the row read back by that Id. Finally it prints the row count.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;

namespace Quadabex.Library.Example
{
    /// <summary>
    /// Stores the names given on the command line in the table "Names" and reads them back.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            DatabaseHelper.DatabaseType type;
            // Enum.TryParse without ignoreCase matches member names case-sensitively and also
            // accepts numeric text, so "sqlite" is rejected but "0" is not.
            if (args.Length < 3 || !Enum.TryParse(args[0], out type))
            {
                Console.Error.WriteLine("Usage: dotnet run --project example -- <SqLite|SqLiteDevice> <database file> <name>...");
                return 1;
            }

            // Existence is checked before the helper is built, because opening a SqLite database
            // can create the file.
            bool isNew = !File.Exists(args[1]);
            var databaseHelper = new DatabaseHelper(type, args[1]);
            var repository = new NameIdSqliteRepository(databaseHelper, "Names");
            if (isNew)
            {
                databaseHelper.DbHelper.ExecuteNonQuery(repository.SchemaScript(0));
            }

            foreach (string name in args.Skip(2))
            {
                int id = repository.Add(name);
                Console.WriteLine("Added " + name + " with Id " + id);
                // FindById yields a sequence, so nothing is printed for a name whose row is not
                // found.
                foreach (NameIdEntity row in repository.FindById(id))
                {
                    Console.WriteLine("Read back: " + row.Id + " " + row.Name);
                }
            }

            // ExecuteScalar returns the count as a string, so it is concatenated directly.
            Console.WriteLine("Rows in Names: " + databaseHelper.DbHelper.ExecuteScalar("SELECT COUNT(*) FROM Names", CommandType.Text));
            return 0;
        }
    }
}
