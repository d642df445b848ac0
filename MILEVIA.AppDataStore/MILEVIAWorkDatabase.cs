/*
 * Creates a WorkItemsDatabase for item type T on the shared file path the first time Database is
 * read, and then reuses it.
 */
using MILEVIA.AppDataStore.Data;
using MILEVIA.AppDataStore.Models;
using System;

namespace MILEVIA.AppDataStore
{
    /// <summary>
    /// Because this is a generic static class, each distinct T has its own database field and its
    /// own instance.
    /// </summary>
    public static class MILEVIAWorkDatabase<T> where T : IDatabaseItem, new()
    {
        private static WorkItemsDatabase<T> database = null;

        public static WorkItemsDatabase<T> Database
        {
            get
            {
                if (database == null)
                {
                    Console.WriteLine("Database null. "+typeof(T).ToString());
                    database = new WorkItemsDatabase<T>(DbPath.dbPath);
                }

                return database;
            }
        }
    }
}
