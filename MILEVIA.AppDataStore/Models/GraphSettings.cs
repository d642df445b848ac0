/*
 * Chart settings row for one device Uuid and port, holding the temperature scale and the
 * temperature and power ranges.
 */
using SQLite;

namespace MILEVIA.AppDataStore.Models
{
    public class GraphSettings
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Indexed, NotNull]
        public string Uuid { get; set; }

        [Indexed, NotNull]
        public int Port { get; set; }

        public string TempScale { get; set; }

        /// <summary>
        /// These are plain columns, so nothing here enforces MinTemp ≤ MaxTemp or MinPower ≤
        /// MaxPower.
        /// </summary>
        public int MaxTemp { get; set; }

        public int MinTemp { get; set; }

        public int MaxPower { get; set; }

        public int MinPower { get; set; }
    }
}
