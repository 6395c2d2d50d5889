/*
 * Holds the characteristic UUIDs as read-only statics. Each is a key in the form
 * DeviceManager.GetTransport takes, which is the Uuid of a characteristic that a connected device
 * reports.
 */
using System;

namespace Dratatra.websock
{
    class RoProfile
    {
        /// <summary>
        /// The pen's GATT characteristics that the handlers bind to.
        /// </summary>
        public static readonly Guid CharacteristicCmdReqGuid = new Guid("5e7a0001-3c1d-4f6b-9e2a-8d4c7b1f0a63");
        public static readonly Guid CharacteristicCmdRespGuid = new Guid("5e7a0002-3c1d-4f6b-9e2a-8d4c7b1f0a63");
        public static readonly Guid CharacteristicNotifyGuid = new Guid("5e7a0003-3c1d-4f6b-9e2a-8d4c7b1f0a63");
        public static readonly Guid CharacteristicWritingRealtimeGuid = new Guid("5e7a0004-3c1d-4f6b-9e2a-8d4c7b1f0a63");
        public static readonly Guid CharacteristicWritingOfflineGuid = new Guid("5e7a0005-3c1d-4f6b-9e2a-8d4c7b1f0a63");
    }
}
