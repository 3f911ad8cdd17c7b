/*
 * Connects to each associated device as a tag reader. When the connection or identification fails,
 * it starts a thread per address that retries every second until it succeeds or is stopped by
 * having its entry removed. A reader that terminates on its own is dropped from the reading list,
 * its address goes back to scouting, and LostDevice is raised; a scouting thread that connects
 * raises FoundDevice. Tag and data events from each reader are re-raised with the reader's address
 * as source. The reading list and the scouting map have separate locks, and copies are iterated
 * wherever the loop body can change them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace libRFID.Business
{
    public class InputManager : DevicesManager
    {
        public delegate void IncomingTagsEventHandler(object sender, string source, string[] tags);
        public delegate void IncomingDataEventHandler(object sender, string source, string data);

        public event IncomingTagsEventHandler IncomingTags;
        public event IncomingDataEventHandler IncomingData;

        private const int _readingInterval = 100;
        /// <summary>
        /// Milliseconds a scouting thread sleeps before each connection attempt, so the first retry
        /// comes one second after scouting starts.
        /// </summary>
        private const int _scoutingInterval = 1000;

        private readonly List<TagReader> _readingDevices = new List<TagReader>();
        /// <summary>
        /// Keyed by address; an entry's presence is the scouting thread's keep-going signal, and
        /// removing it is how the thread is stopped.
        /// </summary>
        private readonly Dictionary<string, Thread> _scoutingThreads = new Dictionary<string, Thread>();

        public override int NumConnectedDevices
        {
            get { lock (_readingDevices) return _readingDevices.Count; }
        }
        public override int NumScoutedDevices
        {
            get { lock (_scoutingThreads) return _scoutingThreads.Count; }
        }

        private void On_TagReader_IncomingTags(object sender, string[] tags)
        {
            TagReader tagReader = (TagReader)sender;
            if (tagReader != default(TagReader) && IncomingTags != null)
                IncomingTags(this, tagReader.DeviceAddress, tags);
        }
        private void On_TagReader_IncomingData(object sender, string data)
        {
            TagReader tagReader = (TagReader)sender;
            if (tagReader != default(TagReader) && IncomingData != null)
                IncomingData(this, tagReader.DeviceAddress, data);
        }
        /// <summary>
        /// Only a reader still in the reading list is rescouted. UpdateInternal and SwitchOff
        /// remove a reader before terminating it, so deliberate shutdowns raise no LostDevice and
        /// start no scouting.
        /// </summary>
        private void On_TagReader_Terminated(object sender, EventArgs e)
        {
            TagReader tagReader = (TagReader)sender;
            if (tagReader != default(TagReader))
            {
                tagReader.IncomingTags -= On_TagReader_IncomingTags;
                tagReader.IncomingData -= On_TagReader_IncomingData;
                tagReader.Terminated -= On_TagReader_Terminated;

                bool reading;
                lock (_readingDevices)
                    reading = _readingDevices.Remove(tagReader);
                if (reading)
                {
                    StartScoutingDevice(tagReader.DeviceAddress);
                    RaiseLostDevice(tagReader.DeviceAddress);
                }
            }
        }

        public override bool IsDeviceConnected(string deviceAddress)
        {
            lock (_readingDevices)
                return _readingDevices.Where(x => x.DeviceAddress == deviceAddress).Count() > 0;
        }
        public override bool IsDeviceScouted(string deviceAddress)
        {
            lock (_scoutingThreads)
                return _scoutingThreads.Keys.Where(x => x == deviceAddress).Count() > 0;
        }

        public TagReader GetTagReader(string deviceAddress)
        {
            lock (_readingDevices)
                return _readingDevices.Where(x => x.DeviceAddress == deviceAddress).FirstOrDefault();
        }

        /// <summary>
        /// Returns Unknown when no connected reader has that address.
        /// </summary>
        public TagReader.TagReaderType GetTagReaderType(string deviceAddress)
        {
            TagReader device = GetTagReader(deviceAddress);
            if (device !=  default(TagReader))
                return TagReader.GetTagReaderType(device);
            return TagReader.TagReaderType.Unknown;
        }

        /// <summary>
        /// Returns false if the address already has a reader, if the connection fails, or if the
        /// factory cannot identify the reader, in which case the connection is closed again.
        /// </summary>
        private bool StartReadingDevice(string deviceAddress)
        {
            // Check if device is already reading
            if (IsDeviceConnected(deviceAddress))
                return false;

            // Create and open input connection
            DeviceReader deviceReader = new XDeviceReader(deviceAddress);
            if (deviceReader.Connect())
            {
                // Create TagReader
                TagReader tagReader = TagReaderFactory.BuildTagReader(deviceReader);
                if (tagReader != default(TagReader))
                {
                    // Wire-up events
                    tagReader.IncomingTags += On_TagReader_IncomingTags;
                    tagReader.IncomingData += On_TagReader_IncomingData;
                    tagReader.Terminated += On_TagReader_Terminated;

                    // Start reading thread
                    tagReader.Start();
                    lock (_readingDevices)
                        _readingDevices.Add(tagReader);
                    return true;
                }
                else
                    deviceReader.Disconnect();
            }
            return false;
        }

        private bool StartScoutingDevice(string deviceAddress)
        {
            // IsDeviceScouted takes this same lock again; C# locks are re-entrant on the same
            // thread, so the check and the Add happen together atomically.
            lock (_scoutingThreads)
            {
                // Check if device is already scouting
                if (IsDeviceScouted(deviceAddress))
                    return false;

                // Run scouting thread
                Thread scoutingThread = new Thread(new ParameterizedThreadStart(ScoutDeviceThread));
                _scoutingThreads.Add(deviceAddress, scoutingThread);
                scoutingThread.Start(deviceAddress);
            }
            return true;
        }

        /// <summary>
        /// Removes the entry under the lock, which ends the thread's loop, then joins outside the
        /// lock because the thread needs that lock to check its entry and remove it.
        /// </summary>
        private bool StopScoutingDevice(string deviceAddress)
        {
            Thread scoutingThread;
            lock (_scoutingThreads)
            {
                // Check if device isn't scouting
                if (!IsDeviceScouted(deviceAddress))
                    return false;

                scoutingThread = _scoutingThreads[deviceAddress];
                _scoutingThreads.Remove(deviceAddress);
            }
            // May wait up to one scouting interval plus any connection attempt in progress.
            scoutingThread.Join();
            return true;
        }

        /// <summary>
        /// Runs until StartReadingDevice succeeds or StopScoutingDevice removes the address's
        /// entry.
        /// </summary>
        private void ScoutDeviceThread(object deviceObject)
        {
            // Get Address from thread parameter
            string deviceAddress = (string)deviceObject;
            
            // Try open device until success or kill signal
            bool deviceFound = false;
            while (IsDeviceScouted(deviceAddress) && !deviceFound)
            {
                Thread.Sleep(_scoutingInterval);
                deviceFound = StartReadingDevice(deviceAddress);
            }

            // If scouting has not been stopped
            bool scouting;
            // Remove succeeds only while the entry is still present. After a stop request it fails
            // and no FoundDevice is raised; after a success it ends the entry, so
            // NumScoutedDevices drops.
            lock (_scoutingThreads)
                scouting = _scoutingThreads.Remove(deviceAddress);
            if (scouting)
            {
                RaiseFoundDevice(deviceAddress);
            }               
        }
        
        /// <summary>
        /// Acts only on a stopped manager with a non-empty list; a running one must go through
        /// Update.
        /// </summary>
        public override void SwitchOn(List<string> associatedDevices)
        {
            if (!IsRunning && associatedDevices != null && associatedDevices.Count > 0)
                UpdateInternal(associatedDevices);
        }

        /// <summary>
        /// Example: associated [A, B, C], with A and D scouting and B and E reading. D's thread is
        /// stopped and joined, E is removed and terminated, and A and B are kept. Only C is
        /// started, reading if it connects and scouting otherwise.
        /// </summary>
        protected override void UpdateInternal(List<string> associatedDevices)
        {
            List<string> devicesToCreate = new List<string>(associatedDevices);

            // Check each scouting thread correspondence with associatedDevices
            List<string> scouted;
            // Copies are taken under the lock and iterated unlocked, since StopScoutingDevice and
            // reader termination change the collections.
            lock (_scoutingThreads)
                scouted = new List<string>(_scoutingThreads.Keys.ToList());
            foreach (string address in scouted)
            {
                if (associatedDevices.Contains(address))
                {
                    // And keep:
                    // It won't be created again
                    devicesToCreate.Remove(address);
                }
                // Close now
                // Because it's no longer associated
                else
                    StopScoutingDevice(address);
            }

            // Check each reading device correspondence with associatedDevices
            List<TagReader> reading;
            lock (_readingDevices)
                reading = new List<TagReader>(_readingDevices);
            foreach (TagReader tagReader in reading)
            {
                if (associatedDevices.Contains(tagReader.DeviceAddress))
                {
                    // And keep:
                    // It won't be created again
                    devicesToCreate.Remove(tagReader.DeviceAddress);
                }
                // Close now
                // Because it's no longer associated
                else
                {
                    // Removed before Terminate so the Terminated handler finds it gone and neither
                    // rescouts it nor raises LostDevice.
                    lock (_readingDevices)
                        _readingDevices.Remove(tagReader);
                    tagReader.Terminate(true);
                }
            }

            // Each connection attempt runs synchronously here, so Update can block for as long as
            // each new device takes to connect and answer.
            foreach (string deviceAddress in devicesToCreate)
            {
                if (!StartReadingDevice(deviceAddress))
                    StartScoutingDevice(deviceAddress);
            }
        }

        public override void SwitchOff()
        {
            if (!IsRunning)
                return;

            // Tell each scouting Threads to stop
            List<string> scouted;
            // Scouting threads are stopped and joined first, so none can add a new reader after
            // the reading list is copied below.
            lock (_scoutingThreads)
                scouted = new List<string>(_scoutingThreads.Keys.ToList());
            foreach (string address in scouted)
            {
                StopScoutingDevice(address);
            }

            List<TagReader> reading;
            lock (_readingDevices)
                reading = new List<TagReader>(_readingDevices);
            foreach (TagReader tagReader in reading)
            {
                // Same removal-before-Terminate order as UpdateInternal, so shutdown starts no
                // scouting.
                lock (_readingDevices)
                    _readingDevices.Remove(tagReader);
                tagReader.Terminate(true);
            }
        }
    }
}
