/*
 * Recording tables with the same column layout as the master and plain soldering types. Data items
 * hold temperature and power readings, and session items hold a name, port and port speed.
 * sqlite-net gives each class its own table.
 */
using System;
using System.ComponentModel.DataAnnotations;
using SQLite;

namespace MILEVIA.AppDataStore.Models
{
    public class RecordingDataItem: ISolderingDataItem
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Indexed, NotNull]
        public string Uuid { get; set; }

        [Indexed, NotNull]
        public int RelatedId { get; set; }

        /// <summary>
        /// No default is set, so an unassigned Date stays DateTime.MinValue.
        /// </summary>
        public DateTime Date { get; set; }

        public int SelectedTemperature { get; set; }

        public int RealTemperatureUTI { get; set; }

        public int RealTemperature { get; set; }

        public int Power { get; set; }
    }

    public class RecordingSessionItem: ISolderingSessionItem
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Indexed, NotNull]
        public string Uuid { get; set; }

        [Indexed, NotNull]
        public int RelatedId { get; set; }

        public DateTime Date { get; set; }

        public string Name { get; set; }

        public int Port { get; set; }

        public int PortSpeed { get; set; }
    }
}
