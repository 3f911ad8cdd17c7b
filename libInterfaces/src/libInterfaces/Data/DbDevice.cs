/*
 * Describes one stored device: its address, display name, connection kind and whether it is
 * associated as input, output or both. The database generates the identity id, so both
 * constructors leave it unset for Entity Framework Core to fill.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace libInterfaces.Data {
    /// <summary>
    /// Entity mapped to the Devices table; Address is the key used for every lookup in
    /// DorvatorDatabase.
    /// </summary>
    [Table("Devices")]
    public class DbDevice {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long id { get; set; }
        public string Address { get; set; }
        public string Name { get; set; }
        public DeviceType Type { get; set; }
        public bool IsInput { get; set; }
        public bool IsOutput { get; set; }
        public DbDevice() { }
        public DbDevice(string address, string name, DeviceType type, bool isInput, bool isOutput) {
            Address = address;
            Name = name;
            Type = type;
            IsInput = isInput;
            IsOutput = isOutput;
        }

        /// <summary>
        /// Devices of type Internal are left out of the associated lists in DorvatorDatabase.
        /// </summary>
        public enum DeviceType {
            Internal = 0,
            Bluetooth = 1,
            Net = 2,
        }
    }
}
