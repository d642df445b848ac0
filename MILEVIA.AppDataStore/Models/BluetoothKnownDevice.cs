/*
 * Table row for a known Bluetooth device, identified by Uuid and linked through an indexed
 * RelatedId. It can be flagged as the master reference.
 */
using System;
using System.ComponentModel.DataAnnotations;
using SQLite;

namespace MILEVIA.AppDataStore.Models
{
    public class BluetoothKnownDevice: IDatabaseItem
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Indexed, NotNull]
        public string Uuid { get; set; }

        [Indexed, NotNull]
        public int RelatedId { get; set; }

        public string Name { get; set; }

        public bool IsMasterReference { get; set; }

        /// <summary>
        /// Defaults to the moment the object is created, in UTC.
        /// </summary>
        public DateTime Date { get; set; } = DateTime.UtcNow;
    }
}
