/*
 * Presents one stored DbDevice to bound views. Name, IsInput and IsOutput write straight through
 * to the record and then notify. Type and the two statuses are recomputed on each read by
 * switching on the record's Type and asking the matching manager in DorvatorEnv, either the
 * Bluetooth one or the network one. The translated strings come from two static tables indexed by
 * enum value. Refresh is how callers get views to reread those computed values.
 */
using libInterfaces.Data;
using libInterfaces.Model;
using System;
using static libInterfaces.ViewModel.VMDevice;

namespace libInterfaces.ViewModel
{
    /// <summary>
    /// Wraps one DbDevice for display. Type and both connection statuses are computed on every read
    /// from the device managers in DorvatorEnv, so they raise no change notifications of their own.
    /// </summary>
    public class VMDevice : Common.VMBase
    {

        /// <summary>
        /// Each numeric value is also the index into _connectionStatusString, so reordering or
        /// renumbering members changes which translated text is shown.
        /// </summary>
        public enum ConnectionStatus
        {
            Unavailable = 0,
            Disconnected = 1,
            Connected = 2
        }

        /// <summary>
        /// Each numeric value is also the index into _deviceTypeString, and Bluetooth input types
        /// are derived by numeric offset, so member order is load-bearing.
        /// </summary>
        public enum DeviceType
        {
            Internal = 0,
            Unknown = 1,
            Wand = 2,
            Board = 3,
            Phone = 4,
            Contact = 5
        }

        /// <summary>
        /// The wrapped record; the setters below mutate it directly, and no copy is kept.
        /// </summary>
        DbDevice _model;
        DorvatorEnv _env;

        public string Address => _model.Address;

        public string Name
        {
            get
            {
                return _model.Name;
            }
            set
            {
                _model.Name = value;
                // Raised after every assignment, even when the new name equals the old one.
                RaisePropertyChanged("Name");
            }
        }

        /// <summary>
        /// Filled once, when the type is first initialized, using the resource culture in effect at
        /// that moment. A later culture switch does not change these strings.
        /// </summary>
        private static string[] _deviceTypeString = new string[]
                                                  {libInterfaces.Strings.General.DeviceTypeInternal,
                                                      libInterfaces.Strings.General.DeviceTypeUnknown,
                                                      libInterfaces.Strings.General.DeviceTypeWand,
                                                      libInterfaces.Strings.General.DeviceTypeBoard,
                                                      libInterfaces.Strings.General.DeviceTypePhone,
                                                      libInterfaces.Strings.General.DeviceTypeContact};

        private static string[] _connectionStatusString = new string[]
                                                          { libInterfaces.Strings.General.ConnectionStatusUnavailable,
                                                                libInterfaces.Strings.General.ConnectionStatusDisconnected,
                                                                libInterfaces.Strings.General.ConnectionStatusConnected};

        public DeviceType Type
        {
            get
            {

                switch (_model.Type)
                {
                    case DbDevice.DeviceType.Internal:
                        return VMDevice.DeviceType.Internal;

                    case DbDevice.DeviceType.Bluetooth:
                        if (_model.IsInput)
                        {
                            // The reader type's numeric value is shifted up by one past Internal.
                            // For example, 0 becomes Unknown (1) and 1 becomes Wand (2). The
                            // address is passed unchanged to InputManager.
                            return (DeviceType)((int)_env.InputManager.GetTagReaderType(_model.Address) + 1);

                        }
                        else
                            return VMDevice.DeviceType.Phone;

                    case DbDevice.DeviceType.Net:
                        return VMDevice.DeviceType.Contact;

                    default:
                        return VMDevice.DeviceType.Unknown;

                }
            }

        }

        public string TypeString
        {
            get
            {
                // Gives the untranslated enum member name; TypeTranslatedString gives the
                // localized text.
                return Type.ToString();
            }
        }

        public string TypeTranslatedString
        {
            get
            {
                // Type is recomputed here. If the value is outside 0 to 5, the index falls outside
                // the six-entry table.
                return _deviceTypeString[(int)Type];
            }
        }


        public bool IsInternal => _model.Type == DbDevice.DeviceType.Internal;
        public bool IsBluetooth => _model.Type == DbDevice.DeviceType.Bluetooth;
        public bool IsNet => _model.Type == DbDevice.DeviceType.Net;

        public bool IsInput
        {
            get => _model.IsInput;
            set
            {
                _model.IsInput = value;
                RaisePropertyChanged("IsInput");
            }

        }

        public ConnectionStatus StatusInput
        {
            get
            {

                switch (_model.Type)
                {
                    // Internal devices report Connected without consulting any manager.
                    case DbDevice.DeviceType.Internal:
                        return ConnectionStatus.Connected;

                    case DbDevice.DeviceType.Bluetooth:
                        // If the Bluetooth manager is stopped, the device is reported Unavailable
                        // rather than Disconnected, and no per-device query is made.
                        if (!_env.InputManager.IsRunning)
                            return ConnectionStatus.Unavailable;

                        if (!_env.InputManager.IsDeviceConnected(_model.Address))
                            return ConnectionStatus.Disconnected;
                        else
                            return ConnectionStatus.Connected;

                    case DbDevice.DeviceType.Net:

                        // The network path needs the manager both running and online. If either is
                        // false, the result is Unavailable.
                        if (!(_env.InputNetManager.IsRunning && _env.InputNetManager.IAmOnline))
                            return ConnectionStatus.Unavailable;

                        if (!_env.InputNetManager.IsDeviceConnected(_model.Address))
                            return ConnectionStatus.Disconnected;
                        else
                            return ConnectionStatus.Connected;

                    // Any other device type has no manager to ask, so it is reported Unavailable.
                    default:
                        return ConnectionStatus.Unavailable;
                }
            }
        }

        public string StatusInputString
        {
            get
            {
                return StatusInput.ToString();
            }
        }

        public string StatusInputTranslatedString
        {
            get
            {
                return _connectionStatusString[(int)StatusInput];
            }
        }


        /// <summary>
        /// Reruns the whole StatusInput switch, including manager queries, on each read.
        /// </summary>
        public bool IsInputConnected => StatusInput == ConnectionStatus.Connected;


        public bool IsOutput
        {
            get => _model.IsOutput;
            set
            {
                _model.IsOutput = value;
                RaisePropertyChanged("IsOutput");
            }

        }

        /// <summary>
        /// Follows the same rules as StatusInput, but queries OutputManager and OutputNetManager
        /// instead.
        /// </summary>
        public ConnectionStatus StatusOutput
        {
            get
            {

                switch (_model.Type)
                {
                    case DbDevice.DeviceType.Internal:
                        return ConnectionStatus.Connected;

                    case DbDevice.DeviceType.Bluetooth:
                        if (!_env.OutputManager.IsRunning)
                            return ConnectionStatus.Unavailable;

                        if (!_env.OutputManager.IsDeviceConnected(_model.Address))
                            return ConnectionStatus.Disconnected;
                        else
                            return ConnectionStatus.Connected;

                    case DbDevice.DeviceType.Net:

                        if (!(_env.OutputNetManager.IsRunning && _env.OutputNetManager.IAmOnline))
                            return ConnectionStatus.Unavailable;

                        if (!_env.OutputNetManager.IsDeviceConnected(_model.Address))
                            return ConnectionStatus.Disconnected;
                        else
                            return ConnectionStatus.Connected;

                    default:
                        return ConnectionStatus.Unavailable;
                }
            }
        }

        public string StatusOutputString
        {
            get
            {
                return StatusOutput.ToString();
            }
        }

        public string StatusOutputTranslatedString
        {
            get
            {
                // Same table as the input string, indexed by the output status value (0 to 2).
                return _connectionStatusString[(int)StatusOutput];
            }
        }

        public bool IsOutputConnected => StatusOutput == ConnectionStatus.Connected;


        public DbDevice Model => _model;

        /// <summary>
        /// Both references are stored as given, with no checks. Most getters dereference them, so
        /// null arguments fail on first read.
        /// </summary>
        public VMDevice(DbDevice device, DorvatorEnv env)
        {
            _model = device;
            _env = env;
        }




        public void Refresh()
        {
            // Type and the status properties raise nothing on their own. Call this after a
            // manager's running state or a device's connection state changes so views reread them.
            RaisePropertyChanged(string.Empty);
        }

    }
}
