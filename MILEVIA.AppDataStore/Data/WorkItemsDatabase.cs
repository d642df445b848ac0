/*
 * Gives asynchronous create, read, update and delete access to one SQLite table whose rows map to
 * T. T must expose Id, Uuid and RelatedId, which the queries filter on. Each list read loads the
 * matching rows into memory and then sorts them by Id, ascending by default or descending on
 * request. Saving inserts or updates based on whether Id is still zero. The path constructor
 * creates the table itself, while the connection constructor relies on a table that already
 * exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SQLite;
using MILEVIA.AppDataStore.Models;
using System.Linq.Expressions;

namespace MILEVIA.AppDataStore.Data
{
    /// <summary>
    /// The new() constraint is what sqlite-net's Table&lt;T&gt;() needs to build T instances from
    /// rows.
    /// </summary>
    public class WorkItemsDatabase<T> where T : IDatabaseItem, new()
    {
        readonly SQLiteAsyncConnection database;
        readonly string databasePath;

        /// <summary>
        /// Reuses a connection opened elsewhere and creates no table, so queries fail unless T's
        /// table was created before.
        /// </summary>
        public WorkItemsDatabase(SQLiteAsyncConnection connection)
        {
            this.database = connection;
        }

        /// <summary>
        /// Blocks on CreateTableAsync so the table exists before any method can query it.
        /// </summary>
        public WorkItemsDatabase(string dbPath)
        {
            this.databasePath = dbPath;
            this.database = new SQLiteAsyncConnection(dbPath);
            this.database.CreateTableAsync<T>().Wait();

           
        }

        /// <summary>
        /// Sorting happens in memory after the full read; Ids 3, 1, 2 come back as 1, 2, 3, or as
        /// 3, 2, 1 when orderByDescending is true.
        /// </summary>
        public async Task<List<T>> GetItemsAsync(bool orderByDescending = false)
        {
            // A failed read or sort is printed and thrown on to the caller.
            List<T> res = null;
            try
            {
                var myList = await database.Table<T>().ToListAsync();
                

                if (!orderByDescending)
                     res = myList.AsParallel().OrderBy(
                        o => { return o.Id; })
                        .ToList();
                else
                     res = myList.AsParallel().OrderByDescending(
                        o => { return o.Id; })
                    .ToList();
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("DB ERROR");
                throw;
            }
            return res;
        }


        /// <summary>
        /// Yields default(T), which is null for class types, when no row carries the Uuid.
        /// </summary>
        public async Task<T> GetItemAsyncByUUID(string uuid)
        {
            return await database.Table<T>().Where(i => i.Uuid == uuid).FirstOrDefaultAsync();
        }


        /// <summary>
        /// Returns null, not an empty list, when no row matches, so callers must check for null.
        /// The count runs first, so a match costs two queries.
        /// </summary>
        public async Task<List<T>> GetItemsAsyncByUUID(string uuid, bool orderByDescending = false)
        {
            List<T> res = null;
            try
            {

                var query = database.Table<T>().Where(t => t.Uuid == uuid);

                var rows = await query.CountAsync();
                if (rows > 0)
                {

                    var myList = await query.ToListAsync();

                    if (!orderByDescending)
                        res = myList.AsParallel().OrderBy(
                           o => { return o.Id; })
                        .ToList();
                    else
                         res = myList.AsParallel().OrderByDescending(
                            o => { return o.Id; })
                        .ToList();
                }
                
                
            }
            catch (Exception ex)
            {
                throw;
            }
            return res;
        }
        /// <summary>
        /// Same contract as the Uuid lookup: null when no row has this RelatedId, otherwise rows
        /// sorted by Id.
        /// </summary>
        public async Task<List<T>> GetItemsAsyncByForeignKey(int relatedId, bool orderByDescending = false)
        {
            List<T> res = null;
            try
            {

                var query = database.Table<T>().Where(i => i.RelatedId == relatedId);

                var rows = await query.CountAsync();
                if (rows > 0) { 

                
                    var myList = await query.ToListAsync();

                    if (!orderByDescending)
                         res = myList.AsParallel().OrderBy(
                            o => { return o.Id; })
                            .ToList();
                    else
                         res = myList.AsParallel().OrderByDescending(
                            o => { return o.Id; })
                        .ToList();
                }

                
            }
            catch (Exception ex)
            {
                throw;
            }
            return res;
        }

        /// <summary>
        /// Filters by membership in relatedIds. Unlike the single-id overload, no matches give an
        /// empty list rather than null.
        /// </summary>
        public async Task<List<T>> GetItemsAsyncByForeignKey(List<int> relatedIds, bool orderByDescending = false)
        {
            List<T> res = null;
            try
            {

                var list = await database.Table<T>().Where(o => relatedIds.Contains(o.RelatedId)).ToListAsync();
                

                if (!orderByDescending)
                     res = list.AsParallel().OrderBy(
                        o => { return o.Id; })
                        .ToList();
                else
                     res = list.AsParallel().OrderByDescending(
                        o => { return o.Id; })
                    .ToList();
            }
            catch (Exception ex)
            {
                throw;
            }
            return res;
        }

        /// <summary>
        /// Looks up by primary key and gives default(T) when the id is absent.
        /// </summary>
        public async Task<T> GetItemAsync(int id)
        {

            return await (from i in database.Table<T>() where i.Id == id select i).FirstOrDefaultAsync();

        }

        /// <summary>
        /// An Id of 0 marks a new item to insert, and any other Id is updated in place. The
        /// returned Id is read from the object after the write.
        /// </summary>
        public async Task<int> SaveItemAsync(T item)
        {
            if (item.Id != 0)
            {
                await database.UpdateAsync(item);
            }
            else
            {
                await database.InsertAsync(item);
            }

            return item.Id;
        }

        /// <summary>
        /// UpdateAsync reports rows changed. For example, Id 7 with no stored row changes 0 rows,
        /// so this returns 0 instead of 7.
        /// </summary>
        public async Task<int> UpdateItemAsync(T item)
        {
            int result = await database.UpdateAsync(item);

            return result == 1 ? item.Id : 0;
        }

        /// <summary>
        /// Always inserts and never updates. With withTransaction true, the whole batch runs in one
        /// transaction, and the count of inserted rows is returned.
        /// </summary>
        public async Task<int> SaveAllItemsAsync(T[] items, bool withTransaction = false)
        {
            return await database.InsertAllAsync(items, withTransaction);
        }

        public async Task<int> DeleteItemAsyncById(int id)
        {

            var rowsDeleted = 0;
            try
            {
                // Deletes by primary key; an id with no row gives 0, and a thrown error is printed
                // and thrown on.
                rowsDeleted = await database.DeleteAsync<T>(id);
            }
            catch (Exception ex)
            {

                System.Console.WriteLine("DELETE ERROR " + ex.Message);
                throw;

            }



            return rowsDeleted;
        }

        public async Task<int> DeleteByForeignKey(int relatedId)
        {
            var result = 0;
            try
            {
                // Returns how many rows matched relatedId; errors are thrown on to the caller.
                result = await database.Table<T>().DeleteAsync(item => item.RelatedId == relatedId);
            }
            catch (Exception)
            {
                throw;
            }
            return result;


        }

        /// <summary>
        /// Deletes the row matching the item's primary key and returns how many rows went.
        /// </summary>
        public async Task<int> DeleteItemAsync(T item)
        {
            return await database.DeleteAsync(item);
        }

        /// <summary>
        /// Removes every row but keeps the table, returning the number deleted.
        /// </summary>
        public async Task<int> DeleteAllItemsAsync()
        {
            return await database.DeleteAllAsync<T>();
        }
    }
}
