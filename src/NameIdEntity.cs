namespace Quadabex.Library
{
    /// <summary>
    /// One row of a NameIdSqliteRepository table.
    /// </summary>
    public class NameIdEntity
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
