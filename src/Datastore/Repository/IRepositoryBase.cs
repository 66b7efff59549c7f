using System;
using System.Collections.Generic;

namespace Quadabex.Library.Datastore.Repository
{
    /// <summary>
    /// Reads and adds rows of T.
    /// </summary>
    public interface IRepositoryBase<T>
    {
        IEnumerable<T> Get(Func<T, bool> predicate);

        int Add(T entity, bool autoIncrement);
    }
}
