using System;

namespace MILEVIA.AppDataStore.Models
{
    /// <summary>
    /// A stored row: its key, the station it belongs to and the row it is linked to.
    /// </summary>
    public interface IDatabaseItem
    {
        int Id { get; set; }

        string Uuid { get; set; }

        int RelatedId { get; set; }
    }

    /// <summary>
    /// One temperature and power sample of a session.
    /// </summary>
    public interface ISolderingDataItem : IDatabaseItem
    {
        DateTime Date { get; set; }

        int SelectedTemperature { get; set; }

        int RealTemperatureUTI { get; set; }

        int RealTemperature { get; set; }

        int Power { get; set; }
    }

    /// <summary>
    /// The header row that groups a session's samples.
    /// </summary>
    public interface ISolderingSessionItem : IDatabaseItem
    {
    }
}
