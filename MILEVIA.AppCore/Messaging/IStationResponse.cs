/*
 * Typed response from a station operation: category, source, operation, status and an array of
 * items, convertible into an InvokationMessage for the page.
 */
namespace MILEVIA.AppCore.Messaging
{
    public interface IStationResponse<T>
    {
        StationOperationCategory Category { get; set; }

        StationOperationSource Source { get; set; }

        StationOutboundOperations Operation { get; set; }

        StationResponseStatus Status { get; set; }

        T[] Data { get; set; }

        InvokationMessage GetInvokationMessage();
    }
}
