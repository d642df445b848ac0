/*
 * Asks the injected IFirmwareProvider for the newest firmware description and passes it on
 * unchanged, without caching.
 */
using MILEVIA.AppCore.Messaging;

namespace MILEVIA.AppCore
{
    public class UpdateManager
    {
        private readonly IFirmwareProvider provider;

        public UpdateManager(IFirmwareProvider provider)
        {
            this.provider = provider;
        }

        public FirmwareInfo GetFirmwareUpdatesInfo()
        {
            return provider.SearchFirmwareUpdates();
        }
    }
}
