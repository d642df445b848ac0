/*
 * Generic data access over an already opened sqlite-net async connection. Each method builds a
 * query or lookup on the table for T and awaits it. Callers must pass a connection where that
 * table already exists, because this class never creates it.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace MILEVIA.AppDataStore.Data
{
    public class Repository<T> : IRepository<T> where T : class, new()
    {
        private SQLiteAsyncConnection db;

        public Repository(SQLiteAsyncConnection db)
        {
            this.db = db;
        }

        /// <summary>
        /// Returns the query without running it, so callers can chain their own Where or OrderBy
        /// and then execute it.
        /// </summary>
        public  AsyncTableQuery<T> AsQueryable()
        {
            return db.Table<T>();
        }

        public async Task<List<T>> Get()
        {
            return await db.Table<T>().ToListAsync();
        }

        /// <summary>
        /// Where and OrderBy each return a new query, so the result must be reassigned each time.
        /// With both arguments null, the whole table comes back unordered, and TValue must then be
        /// given explicitly.
        /// </summary>
        public async Task<List<T>> Get<TValue>(Expression<Func<T, bool>> predicate = null, Expression<Func<T, TValue>> orderBy = null)
        {
            var query = db.Table<T>();

            if (predicate != null)
            {
                query = query.Where(predicate);
            }

            if (orderBy != null)
            {
                query = query.OrderBy(orderBy);
            }

            return await query.ToListAsync();
        }

        /// <summary>
        /// Looks the row up by primary key. sqlite-net's FindAsync yields null when no row matches.
        /// </summary>
        public async Task<T> Get(int id)
        {
            return await db.FindAsync<T>(id);
        }

        public async Task<T> Get(Expression<Func<T, bool>> predicate)
        {
            return await db.FindAsync<T>(predicate);
        }

        public async Task<int> Insert(T entity)
        {
            return await db.InsertAsync(entity);
        }

        public async Task<int> Update(T entity)
        {
            return await db.UpdateAsync(entity);
        }

        public async Task<int> Delete(T entity)
        {
            return await db.DeleteAsync(entity);
        }
    }
}
