/*
 * Base for managers that keep each associated device address either connected or scouted (waiting
 * to be reached). They report transitions through FoundDevice and LostDevice and reconcile the
 * association list through Update.
 */
using System;
using System.Collections.Generic;

namespace libRFID.Business
{
    public abstract class DevicesManager
    {
        public delegate void FoundDeviceEventHandler(object sender, string device);
        public delegate void LostDeviceEventHandler(object sender, string device);

        protected void RaiseFoundDevice(string deviceAddress)
        {
            if (FoundDevice != null)
                FoundDevice(this, deviceAddress);
        }
        protected void RaiseLostDevice(string deviceAddress)
        {
            if (LostDevice != null)
                LostDevice(this, deviceAddress);
        }
        
        public event FoundDeviceEventHandler FoundDevice;
        public event LostDeviceEventHandler LostDevice;
        public event EventHandler UpdatedAssociatedDevices;

        public bool IsRunning
        {
            // Derived only from the two counts, so a manager left with no connected or scouted
            // device counts as stopped, and SwitchOn will act again.
            get { return NumConnectedDevices > 0 || NumScoutedDevices > 0; }
        }

        public abstract int NumConnectedDevices { get; }
        public abstract int NumScoutedDevices { get; }

        public abstract bool IsDeviceConnected(string deviceAddress);
        public abstract bool IsDeviceScouted(string deviceAddress);

        public abstract void SwitchOn(List<string> associatedDevices);

        public void Update(List<string> associatedDevices)
        {
            // Does nothing before SwitchOn, so Update cannot start a stopped manager.
            if (!IsRunning)
                return;

            // A null or empty list shuts everything down instead of reconciling.
            if (associatedDevices == null || associatedDevices.Count <= 0)
            {
                SwitchOff();
            }
            else
            {
                UpdateInternal(associatedDevices);
            }

            // Raised after both the switch-off path and the reconcile path, but not when the
            // manager was not running.
            if (UpdatedAssociatedDevices != null)
                UpdatedAssociatedDevices(this, new EventArgs());
        }

        protected abstract void UpdateInternal(List<string> associatedDevices);

        public abstract void SwitchOff();
    }
}
