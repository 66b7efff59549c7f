namespace Quadabex.Library.Datastore.Repository
{
    /// <summary>
    /// Gives the script that brings a repository's table to a database version.
    /// </summary>
    public interface IRepositoryBaseAppExtension
    {
        string SchemaScript(int dbVersion);
    }
}
