/*
 * Its constructor opens one connection to the shared file, makes sure both tables exist, and then
 * publishes repositories for them through static fields.
 */
using MILEVIA.AppDataStore.Data;
using MILEVIA.AppDataStore.Models;
using SQLite;
using System;

namespace MILEVIA.AppDataStore
{
    public class MILEVIADatabase
    {
        public static IRepository<StationCartidge> cartidgeRepo;
        public static IRepository<GraphSettings> graphSettingsRepo;

        public MILEVIADatabase()
        {
            Console.WriteLine("Database null. Creating dbpath " + DbPath.dbPath);
            // False turns off storing DateTime values as ticks.
            var connection = new SQLiteAsyncConnection(DbPath.dbPath, false);
            // Wait blocks until both tables exist, before the repositories are handed out.
            connection.CreateTableAsync<StationCartidge>().Wait();
            connection.CreateTableAsync<GraphSettings>().Wait();
            // Each new instance replaces both static repositories with ones bound to its own new
            // connection.
            cartidgeRepo = new Repository<StationCartidge>(connection);
            graphSettingsRepo = new Repository<GraphSettings>(connection);
        }
    }
}
