/*
 * Soldering data and session tables. Data items store selected temperature, both measured
 * temperatures and power. Session items store a name, port and port speed. Each carries a device
 * Uuid.
 */
using System;
using System.ComponentModel.DataAnnotations;
using SQLite;

namespace MILEVIA.AppDataStore.Models
{
    public class SolderingDataItem : ISolderingDataItem
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Indexed, NotNull]
        public string Uuid { get; set; }

        [Indexed, NotNull]
        public int RelatedId { get; set; }

        public DateTime Date { get; set; }

        public int SelectedTemperature { get; set; }

        public int RealTemperatureUTI { get; set; }

        public int RealTemperature { get; set; }

        public int Power { get; set; }
    }

    public class SolderingSessionItem : ISolderingSessionItem
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Indexed, NotNull]
        public string Uuid { get; set; }

        
        /// <summary>
        /// Unlike the other session types, RelatedId here has no Indexed or NotNull attribute.
        /// </summary>
        public int RelatedId { get; set; }

        /// <summary>
        /// No default is set, so an unassigned Date stays DateTime.MinValue.
        /// </summary>
        public DateTime Date { get; set; }

        public string Name { get; set; }

        public int Port { get; set; }

        public int PortSpeed { get; set; }
    }
}
