/*
 * Obsolete device contract (uuid, name); any reference fails to compile.
 */
using System;

namespace MILEVIA.AppCore.Messaging
{
    [Obsolete("IBTDevice is deprecated, please use IStation instead.", true)]
    public interface IBTDevice
    {
        string UUID { get; set; }

        string Name { get; set; }
    }
}
