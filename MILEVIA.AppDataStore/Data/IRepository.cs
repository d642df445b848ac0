using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace MILEVIA.AppDataStore.Data
{
    /// <summary>
    /// Async access to one table, as Storage.Database uses it.
    /// </summary>
    public interface IRepository<T> where T : class, new()
    {
        Task<List<T>> Get<TValue>(Expression<Func<T, bool>> predicate = null, Expression<Func<T, TValue>> orderBy = null);

        Task<T> Get(Expression<Func<T, bool>> predicate);

        Task<int> Insert(T entity);

        Task<int> Delete(T entity);
    }
}
