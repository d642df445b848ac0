/*
 * Table row linking a device Uuid and port to the tool and cartridge number used there. It is read
 * and written through MILEVIADatabase.cartidgeRepo.
 */
using System.ComponentModel.DataAnnotations;
using SQLite;

namespace MILEVIA.AppDataStore.Models
{
    public class StationCartidge
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Indexed, NotNull]
        public string Uuid { get; set; }

        [NotNull]
        public int Port { get; set; }

        [NotNull]
        public string Tool { get; set; }

        /// <summary>
        /// Indexed, so lookups by cartridge number can use the index.
        /// </summary>
        [Indexed, NotNull]
        public ushort Cartidge { get; set; }
    }
}
