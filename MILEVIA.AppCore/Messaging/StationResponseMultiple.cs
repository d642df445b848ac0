/*
 * Concrete response holding an array of items, turned into a page message by serializing the array
 * with Common.ToJson and naming the type after the operation.
 */
using MILEVIA.AppCore.Utils;

namespace MILEVIA.AppCore.Messaging
{
    internal class StationResponseMultiple<T> : IStationResponse<T>
    {

        /// <summary>
        /// Not set by the constructor, so it stays GENERAL unless assigned later.
        /// </summary>
        public StationOperationCategory Category { get; set; }
        public StationOperationSource Source { get; set; }
        public StationOutboundOperations Operation { get; set; }
        public StationResponseStatus Status { get; set; }
        private bool MultipleItems { get; }
        public T[] Data { get; set; }
       
        public StationResponseMultiple(
            StationOutboundOperations operation = StationOutboundOperations.UNKNOWN,
            T[] data = null,
            StationResponseStatus status = StationResponseStatus.OK,
            StationOperationSource source = StationOperationSource.NOT_AVAILABLE
        )
        {
            MultipleItems = true;
            Operation = operation;
            Status = status;
            Data = data;
            Source = source;
        }

        /// <summary>
        /// Type uses the general format, giving the member name, e.g. BLUETOOTH_DATA for value 7;
        /// Guid is not assigned here.
        /// </summary>
        public InvokationMessage GetInvokationMessage()
        {
            string data = Common.ToJson(Data);

            return new InvokationMessage
            {
                Type = Operation.ToString("g"),
                Payload = data
            };
        }
    }
}
