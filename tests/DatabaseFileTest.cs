using System;
using System.IO;
using Xunit;

namespace Quadabex.Library.Tests
{
    /// <summary>
    /// Gives each test a database file of its own in the temporary folder, removed afterwards.
    /// </summary>
    public abstract class DatabaseFileTest : IDisposable
    {
        public static readonly TheoryData<DatabaseHelper.DatabaseType> Types = new TheoryData<DatabaseHelper.DatabaseType>
        {
            DatabaseHelper.DatabaseType.SqLite,
            DatabaseHelper.DatabaseType.SqLiteDevice
        };

        protected readonly string _path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");

        public void Dispose()
        {
            File.Delete(_path);
        }
    }
}
