/*
 * Path of the SQLite file in local application data, shared by every database setup.
 */
using System;
using System.IO;

namespace MILEVIA.AppDataStore
{
    static class DbPath
    {
        public static string dbPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MILEVIAWorkDb.db3");
    };
}
