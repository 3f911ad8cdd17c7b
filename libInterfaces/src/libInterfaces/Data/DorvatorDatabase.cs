/*
 * An abstract EF Core context holds the device table and builds filtered views over it: internal
 * devices, the NFC and Touch devices found by name, and associated (non-internal) devices split
 * into input and output. InitDevicesTable must run before any other device member, because every
 * query and write goes through the _devices set it assigns. Adding a device and updating its
 * associations save at once, while removal only marks the entity until a later SaveChanges.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace libInterfaces.Data {
    public abstract class DorvatorDatabase : DbContext {
        // Versioning of database structure
        public abstract int DataVersion { get; }

        /// <summary>
        /// Stays null until InitDevicesTable runs, so any member that reads it before then throws
        /// NullReferenceException.
        /// </summary>
        private DbSet<DbDevice> _devices;

        // Retrieves the list of devices
        public virtual IEnumerable<DbDevice> AllDevices { get { return _devices.AsEnumerable(); } }
        /// <summary>
        /// The filter calls an instance method, which EF Core cannot translate to SQL, so it is
        /// evaluated in memory over the whole table.
        /// </summary>
        public virtual IEnumerable<DbDevice> InternalDevices { get { return _devices.AsEnumerable().Where((x) => IsDeviceInternal(x)); } }

        /// <summary>
        /// SingleOrDefault throws if more than one internal device has this name and returns null
        /// if none does; a device with a null Name makes Equals throw.
        /// </summary>
        public DbDevice NFCDevice { get { return InternalDevices.SingleOrDefault((x) => x.Name.Equals("NFC")); } }
        public DbDevice TouchDevice { get { return InternalDevices.SingleOrDefault((x) => x.Name.Equals("Touch")); } }

        /// <summary>
        /// Associated means any type other than Internal (Bluetooth or Net), and a single device
        /// can appear in both the input list and the output list.
        /// </summary>
        public virtual IEnumerable<DbDevice> AssociatedDevices { get { return _devices.AsEnumerable().Where((x) => !IsDeviceInternal(x)); } }
        public virtual IEnumerable<DbDevice> AssociatedInputDevices { get { return AssociatedDevices.Where((x) => x.IsInput); } }
        public virtual IEnumerable<DbDevice> AssociatedOutputDevices { get { return AssociatedDevices.Where((x) => x.IsOutput); } }

        public DorvatorDatabase(DbContextOptions options) : base(options) {

        }

        protected override void OnModelCreating(ModelBuilder modelBuilder) {
            modelBuilder.Entity<DbDevice>();
        }

        /// <summary>
        /// To be called after database update. Loads devices in memory
        /// </summary>
        protected void InitDevicesTable() {
            _devices = Set<DbDevice>();

            // Loads in memory
            _devices.Load();
        }

        public DbDevice GetDevice(string address) {
            // Queries the set and returns the first match, so a duplicated address resolves to a
            // single row; returns null when no row matches.
            return _devices.FirstOrDefault(x => x.Address.Equals(address));
        }
        public bool ContainsDevice(string address) {
            return GetDevice(address) != null;
        }
        public bool ContainsDeviceAsInput(string address) {
            DbDevice dev = GetDevice(address);
            return dev != null && dev.IsInput;
        }
        public bool ContainsDeviceAsOutput(string address) {
            DbDevice dev = GetDevice(address);
            return dev != null && dev.IsOutput;
        }

        public bool IsDeviceInternal(DbDevice device) {
            return device.Type == DbDevice.DeviceType.Internal;
        }
        /// <summary>
        /// An unknown address counts as not internal.
        /// </summary>
        public bool IsDeviceInternal(string address) {
            DbDevice dev = GetDevice(address);
            if (dev == null)
                return false;

            return IsDeviceInternal(dev);
        }
        public DbDevice AddDevice(string address, string name, DbDevice.DeviceType type, bool isInput, bool isOutput) {
            DbDevice device = new DbDevice(address, name, type, isInput, isOutput);
            _devices.Add(device);
            SaveChanges();

            return device;
        }
        public void UpdateDeviceAssociations(DbDevice device, bool isInput, bool isOutput) {
            device.IsInput = isInput;
            device.IsOutput = isOutput;
            SaveChanges();
        }

        public void DelDevice(DbDevice device) {
            // Only marks the entity for deletion; the row goes at the next SaveChanges, such as
            // the one inside AddDevice or UpdateDeviceAssociations.
            _devices.Remove(device);
        }
    }
}
