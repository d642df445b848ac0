/*
 * Factories that build station responses: the abstract base exposes GetObject, which passes
 * operation, items and status to the subclass's MakeResponse. Both concrete factories create a
 * StationResponseMultiple with source NOT_AVAILABLE.
 */
namespace MILEVIA.AppCore.Messaging
{
    public abstract class StationResponseAbstractFactory<T>
    {
        /// <summary>
        /// Subclasses decide the concrete response type; GetObject always passes all three
        /// arguments, so the overrides' own defaults are never used on that path.
        /// </summary>
        protected abstract IStationResponse<T> MakeResponse(StationOutboundOperations operation, T[] data, StationResponseStatus status);

        public IStationResponse<T> GetObject(StationOutboundOperations operation, T[] data = null, StationResponseStatus status = StationResponseStatus.OK)
        {
            return MakeResponse(operation, data, status);
        }
    }

    public class StationResponseMultipleFactory<T> : StationResponseAbstractFactory<T>
    {
        protected override IStationResponse<T> MakeResponse(
            StationOutboundOperations operation, T[] data = null, StationResponseStatus status = StationResponseStatus.OK
        )
        {

            return new StationResponseMultiple<T>(operation, data, status, StationOperationSource.NOT_AVAILABLE);
        }
    }

    public class StationResponseMultipleFactoryBluetooth<T> : StationResponseAbstractFactory<T>
    {
        protected override IStationResponse<T> MakeResponse(
            StationOutboundOperations operation, T[] data = null, StationResponseStatus status = StationResponseStatus.OK
        )
        {

            // Same construction as the plain factory, including the NOT_AVAILABLE source.
            return new StationResponseMultiple<T>(operation, data, status, StationOperationSource.NOT_AVAILABLE);
        }
    }
}
