/*
 * Abstract incoming-connection source: callers enable it, call Listen repeatedly to get a
 * DeviceReader for each accepted peer, and disable it to stop.
 */
using Android.Bluetooth;
using Java.Util;

namespace libRFID.Business
{
    public abstract class ConnectionListener
    {
        protected const string _connectionName = "DORVATOR_FRIEND_COMMUNICATION";
        public const string SenderUUID = "02e3da00-5cab-4cc4-9a2d-93b7ad545bd2";

        public abstract bool IsEnabled { get; }
        public abstract void Enable();
        public abstract void Disable();
        public abstract DeviceReader Listen();
    }
}
