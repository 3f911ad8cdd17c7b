using System;
using System.Collections.Generic;
using System.Linq;

using libInterfaces.Business;
using libInterfaces.Data;

using libRFID.Business;
using TriPod;

using libInterfaces.Strings;
using Common;
using libInterfaces.Model;


namespace libInterfaces.ViewModel
{
    // Clase de VM que representa al submodulo de gestión del panel de Dispositivos Asociados.
    public class VMManageDevices:VMBase
    {
        #region Atributos

        private readonly DorvatorEnv _env; // Entorno de ejecución.

        private readonly Dictionary<string, string> _bluetoothDevices = new Dictionary<string, string>(); // Diccionario que almacena los dispositivos bluetooth disponibles en el entorno CLI a traves de una lista de parejas (direccion, nombre).
        private int _selectedBluetoothDeviceIndex = -1; // Índice del dispositivo bluetooth seleccionado por el usuario en la lista del entorno CLI.

        private readonly Dictionary<string, string> _netDevices = new Dictionary<string, string>(); // Diccionario que almacena los dispositivos de red disponibles en el entorno CLI a traves de una lista de parejas (direccion, nombre).
        private int _selectedNetDeviceIndex = -1; // Índice del dispositivo de red seleccionado por el usuario en la lista del entorno CLI.

        private readonly List<VMDevice> _devices = new List<VMDevice>(); // Lista que agrupa al conjunto de dispositivos que ya han sido asociados al menos una vez.

        private int _selectedAssociatedInputDeviceIndex = -1; // Índice del dispositivo de entrada (asociado) seleccionado por el usuario en el diccionario de dispositivos asociados.
        private int _selectedAssociatedOutputDeviceIndex = -1; // Índice del dispositivo de salida (asociado) seleccionado por el usuario en el diccionario de dispositivos asociados.

        #endregion

        #region Propiedades

        // Propiedades CLI.
        public IEnumerable<string> BluetoothDevices => _bluetoothDevices.Values.AsEnumerable(); // Dispositivos bluetooth disponibles en el entorno CLI.
        public int SelectedBluetoothDeviceIndex // Índice del dispositivo bluetooth seleccionado por el usuario en la lista del entorno CLI.
        {
            get { return _selectedBluetoothDeviceIndex; }
            set
            {
                _selectedBluetoothDeviceIndex = value;
                RaisePropertyChanged("SelectedBluetoothDeviceIndex");
                RaisePropertyChanged("SelectedBluetoothDevice");
            }
        }

        public string SelectedBluetoothDevice // Cadena que describe al dispositivo bluetooth seleccionado por el usuario en la lista del entorno CLI (nombre - dirección bluetooth).
        {
            // The index is a position in the dictionary's value enumeration, so it stays
            // meaningful only while the dictionary is not reloaded. Any negative index yields
            // null.
            get { return _selectedBluetoothDeviceIndex >= 0 ? BluetoothDevices.ElementAt(_selectedBluetoothDeviceIndex) : null; }
            // IndexOf returns -1 for an unknown or null name, which clears the selection through
            // the index setter.
            set { SelectedBluetoothDeviceIndex = BluetoothDevices.ToList().IndexOf(value); }
        }

        public IEnumerable<string> NetDevices => _netDevices.Values.AsEnumerable(); // Dispositivos de red disponibles en el entorno CLI.
        public int SelectedNetDeviceIndex // Índice del dispositivo de red seleccionado por el usuario en la lista del entorno CLI.
        {
            get { return _selectedNetDeviceIndex; }
            set
            {
                _selectedNetDeviceIndex = value;
                RaisePropertyChanged("SelectedNetDeviceIndex");
                RaisePropertyChanged("SelectedNetDevice");
            }
        }

        public string SelectedNetDevice // Cadena que describe al dispositivo de red seleccionado por el usuario en la lista del entorno CLI (nombre - dirección red).
        {
            get { return _selectedNetDeviceIndex >= 0 ? NetDevices.ElementAt(_selectedNetDeviceIndex) : null; }
            set { SelectedNetDeviceIndex = NetDevices.ToList().IndexOf(value); }
        }

        // Propiedades dispositivos asociados.
        public IEnumerable<VMDevice> AllDevices => _devices.AsEnumerable(); // Dispositivos que han sido asociados alguna vez (son conocidos en la base de datos).
        public IEnumerable<VMDevice> InternalDevices => _devices.Where(x => x.IsInternal); // Dispositivos internos que han sido asociados alguna vez (son conocidos en la base de datos).
        public IEnumerable<VMDevice> AssociatedDevices => _devices.Where(x => !x.IsInternal); // Dispositivos asociados que han sido asociados alguna vez (son conocidos en la base de datos). Excluye a los dispositivos internos.

        public IEnumerable<VMDevice> AssociatedInputDevices => AssociatedDevices.Where(x => x.IsInput); // Dispositivos de entrada asociados actualmente (pueden o no estar conectados).
        public IEnumerable<VMDevice> AssociatedConnectedInputDevices => AssociatedInputDevices.Where(x => x.IsInputConnected); // Dispositivos de entrada asociados conectados actualmente.

        public IEnumerable<VMDevice> AssociatedInputBluetoothDevices => AssociatedInputDevices.Where(x => x.IsBluetooth); // Dispositivos bluetooth de entrada asociados actualmente (pueden o no estar conectados).
        public IEnumerable<VMDevice> AssociatedInputNetDevices => AssociatedInputDevices.Where(x => x.IsNet); // Dispositivos de red de entrada asociados actualmente (pueden o no estar conectados).

        public IEnumerable<VMDevice> AssociatedConnectedInputBluetoothDevices => AssociatedConnectedInputDevices.Where(x => x.IsBluetooth); // Dispositivos bluetooth de entrada asociados conectados actualmente.
        public IEnumerable<VMDevice> AssociatedConnectedInputNetDevices => AssociatedConnectedInputDevices.Where(x => x.IsNet); // Dispositivos de red de entrada asociados conectados actualmente.

        public int SelectedAssociatedInputDeviceIndex // Índice del dispositivo de entrada (asociado) seleccionado por el usuario en el diccionario de dispositivos asociados.
        {
            get { return _selectedAssociatedInputDeviceIndex; }
            set
            {
                _selectedAssociatedInputDeviceIndex = value;
                RaisePropertyChanged("SelectedAssociatedInputDeviceIndex");
                RaisePropertyChanged("SelectedAssociatedInputDevice");
            }
        }

        public VMDevice SelectedAssociatedInputDevice // Dispositivo asociado seleccionado por el usuario de entrada.
        {
            // The index counts positions in the filtered input view, not in _devices. Any
            // association change can make the same index point at another device or past the end.
            get { return _selectedAssociatedInputDeviceIndex >= 0 ? AssociatedInputDevices.ElementAt(_selectedAssociatedInputDeviceIndex) : null; }
            // A device that is not an associated input gives -1, which clears the selection.
            set { SelectedAssociatedInputDeviceIndex = AssociatedInputDevices.ToList().IndexOf(value); }
        }

        public IEnumerable<VMDevice> AssociatedOutputDevices => AssociatedDevices.Where(x => x.IsOutput); // Dispositivos de salida asociados actualmente (pueden o no estar conectados).
        public IEnumerable<VMDevice> AssociatedConnectedOutputDevices => AssociatedOutputDevices.Where(x => x.IsOutputConnected); // Dispositivos de salida asociados conectados actualmente.

        public IEnumerable<VMDevice> AssociatedOutputBluetoothDevices => AssociatedOutputDevices.Where(x => x.IsBluetooth); // Dispositivos bluetooth de salida asociados actualmente (pueden o no estar conectados).
        public IEnumerable<VMDevice> AssociatedOutputNetDevices => AssociatedOutputDevices.Where(x => x.IsNet); // Dispositivos de red de salida asociados actualmente (pueden o no estar conectados).

        public IEnumerable<VMDevice> AssociatedConnectedOutputBluetoothDevices => AssociatedConnectedOutputDevices.Where(x => x.IsBluetooth); // Dispositivos bluetooth de salida asociados conectados actualmente.
        public IEnumerable<VMDevice> AssociatedConnectedOutputNetDevices => AssociatedConnectedOutputDevices.Where(x => x.IsNet); // Dispositivos de red de salida asociados conectados actualmente.

        public int SelectedAssociatedOutputDeviceIndex // Índice del dispositivo de salida (asociado) seleccionado por el usuario en el diccionario de dispositivos asociados.
        {
            get { return _selectedAssociatedOutputDeviceIndex; }
            set
            {
                _selectedAssociatedOutputDeviceIndex = value;
                RaisePropertyChanged("SelectedAssociatedOutputDeviceIndex");
                RaisePropertyChanged("SelectedAssociatedOutputDevice");
            }
        }

        public VMDevice SelectedAssociatedOutputDevice // Dispositivo asociado seleccionado por el usuario de salida.
        {
            // Same rule as for input: the index is a position in the filtered output view and
            // shifts whenever associations change.
            get { return _selectedAssociatedOutputDeviceIndex >= 0 ? AssociatedOutputDevices.ElementAt(_selectedAssociatedOutputDeviceIndex) : null; }
            set { SelectedAssociatedOutputDeviceIndex = AssociatedOutputDevices.ToList().IndexOf(value); }
        }

        public bool IAmOnlineInput
        {
            get { return _env.InputNetManager.IAmOnline; }

            set
            {
                // The online flag lives in the network manager. The setter raises the input
                // notifications because the running state and counts derive from it.
                _env.InputNetManager.IAmOnline = value;
                NotifyInputDevicesChanges();
            }
        }

        public bool IAmOnlineOutput
        {
            get { return _env.OutputNetManager.IAmOnline; }

            set
            {
                _env.OutputNetManager.IAmOnline = value;
                NotifyOutputDevicesChanges();
            }
        }

        #region Control dispositivos de entrada

        /// <summary>
        /// Running means at least one of the Bluetooth or network input managers runs;
        /// IsInputNotRunning is its exact negation.
        /// </summary>
        public bool IsInputRunning => _env.InputManager.IsRunning || _env.InputNetManager.IsRunning; // Indica si el gestor de dispositivos de entrada está funcionando en algún subcampo.

        public bool IsInputNotRunning => !_env.InputManager.IsRunning && !_env.InputNetManager.IsRunning; // Indica si el gestor de dispositivos de entrada no está funcionando en ningún subcampo.

        /// <summary>
        /// Counts are the sum of both transports. An address known to both managers would be
        /// counted twice.
        /// </summary>
        public int NumConnectedInputDevices => _env.InputManager.NumConnectedDevices + _env.InputNetManager.NumConnectedDevices; // Indica el número de dispositivos de entrada conectados en cada subcampo.

        public int NumMonitoredInputDevices => _env.InputManager.NumScoutedDevices + _env.InputNetManager.NumScoutedDevices; // Indica el número de dispositivos de entrada monitorizados en cada subcampo.

        public bool IsNetworkScanning => _env.TripodController.RemoteConnected();

        public bool IsCamRunningDetection => _env.ComputerVisionController.CVEnabledDetection;

        public delegate void FoundDeviceEventHandler(object sender, string device, bool isInput);
        public event FoundDeviceEventHandler FoundDevice; // Evento lanzado cuando se encuentra un nuevo dispositivo.

        public delegate void LostDeviceEventHandler(object sender, string device, bool isInput);
        public event LostDeviceEventHandler LostDevice; // Evento lanzado cuando está ausente un dispositivo.

        public delegate void NewMessageEventHandler(object sender, string message);
        public event NewMessageEventHandler NewMessage; // Evento lanzado cuando se genera un nuevo mensaje a mostrar por el frontend (CLI).

        public delegate void ReceivedTagsEventHandler(object sender, string device, String[] receivedTags, bool checkNumber);
        public event ReceivedTagsEventHandler ReceivedNewTags; // Evento lanzado cuando se reciben unas nuevas etiquetas provenientes de la capa de entrada.
        public delegate void ReceivedConfigEventHandler(object sender, string device, Dictionary<string, object> config);
        public event ReceivedConfigEventHandler ReceivedNewConfig; // Evento lanzado cuando se reciben una nueva configuración provenientes de la capa de entrada.
        public delegate void ReceivedDataEventHandler(object sender, string device, String data);
        public event ReceivedDataEventHandler ReceivedNewData; // Evento lanzado cuando se reciben unos nuevos datos provenientes de la capa de entrada.

        #endregion

        #region Control dispositivos de salida

        public bool IsOutputRunning => _env.OutputManager.IsRunning || _env.OutputNetManager.IsRunning; // Indica si el gestor de dispositivos de salida está funcionando en algún subcampo.

        public bool IsOutputNotRunning => !_env.OutputManager.IsRunning && !_env.OutputNetManager.IsRunning; // Indica si el gestor de dispositivos de salida no está funcionando en ningún subcampo.

        public int NumConnectedOutputDevices => _env.OutputManager.NumConnectedDevices + _env.OutputNetManager.NumConnectedDevices; // Indica el número de dispositivos de salida conectados en cada subcampo.

        public int NumMonitoredOutputDevices => _env.OutputManager.NumScoutedDevices + _env.OutputNetManager.NumScoutedDevices; // Indica el número de dispositivos de salida monitorizados en cada subcampo.

        public bool IsBinding => _env.IsBinding;

        #endregion


        #endregion


        // constructor de la clase VMManageDevices.
        public VMManageDevices(DorvatorEnv env)
        {
            // Inicialización de los atributos.
            _env = env;

            // Gestión de los eventos que trata.
            // - Captura de etiquetas BT
            _env.InputManager.IncomingTags += On_InputManager_IncomingTags;
            // The Bluetooth and network input managers share the same handlers. Subscribers can
            // tell them apart only by the source string in each event.
            _env.InputManager.IncomingData += On_InputManager_IncomingData;

            _env.InputManager.FoundDevice += On_InputManager_FoundDevice;
            _env.InputManager.LostDevice += On_InputManager_LostDevice;
            _env.InputManager.UpdatedAssociatedDevices += On_InputManager_UpdatedAssociatedDevices;

            // - Captura de etiquetas NETWORK
            _env.InputNetManager.IncomingTags += On_InputManager_IncomingTags;
            _env.InputNetManager.IncomingData += On_InputManager_IncomingData;

            _env.InputNetManager.FoundDevice += On_InputManager_FoundDevice;
            _env.InputNetManager.LostDevice += On_InputManager_LostDevice;
            _env.InputNetManager.UpdatedAssociatedDevices += On_InputManager_UpdatedAssociatedDevices;

            // - Captura de etiquetas TRIPOD
            _env.TripodController.WidgetChanged += On_Tripod_WidgetChanged;

            // - Captura de etiquetas COMPUTERVISION
            _env.ComputerVisionController.WidgetChanged += On_ComputerVision_WidgetChanged;

            _env.OutputManager.FoundDevice += On_OutputManager_FoundDevice;
            _env.OutputManager.LostDevice += On_OutputManager_LostDevice;
            _env.OutputManager.UpdatedAssociatedDevices += On_OutputManager_UpdatedAssociatedDevices;

            _env.OutputNetManager.FoundDevice += On_OutputManager_FoundDevice;
            _env.OutputNetManager.LostDevice += On_OutputManager_LostDevice;
            _env.OutputNetManager.UpdatedAssociatedDevices += On_OutputManager_UpdatedAssociatedDevices;

            // Known devices are loaded after all subscriptions are in place, so _devices starts
            // out as the full database contents.
            LoadDevices();
        }


        #region Manejo de eventos

        // Delegados para el manejo de los eventos que trata.
        private void On_InputManager_IncomingTags(object sender, string source, String[] tags)
        {
            ReceiveTags(source, tags, true);
        }

        private void On_InputManager_IncomingData(object sender, string source, String data)
        {
            ReceiveData(source, data);
        }

        private void On_InputManager_FoundDevice(object sender, string device)
        {
            FindDevice(device, true);
            NotifyInputDevicesChanges();
        }

        private void On_InputManager_LostDevice(object sender, string device)
        {
            LoseDevice(device, true);
            NotifyInputDevicesChanges();
        }

        private void On_InputManager_UpdatedAssociatedDevices(object sender, EventArgs e)
        {
            NotifyInputDevicesChanges();
        }

        /// <summary>
        /// Tripod widgets are relayed as tags under the fixed source name "Net", each id prefixed
        /// with "TriPod"; a widget with Uid 7 becomes "TriPod7". Empty environments and empty
        /// widget lists raise nothing.
        /// </summary>
        private void On_Tripod_WidgetChanged(object sender, DetectEnvironmentChangedEventArgs e)
        {
            if (!e.IsEnvironmentEmpty)        // Si no llegan triPods vacios.
            {
                if (e.Widgets.Count > 0)
                {
                    // Añadimos el prefijo TriPod al hilvanar la información de id de los triPods.
                    ReceiveTags("Net", e.Widgets.Select(x => "TriPod" + x.Uid.ToString()).ToArray(), true);
                }
            }
        }

        private void On_ComputerVision_WidgetChanged(object sender, ComputerVision.DetectEnvironmentChangedEventArgs e)
        {
            // Configuración de net.
            Dictionary<string, object> config = new Dictionary<string, object>();
            foreach (ComputerVision.TriPodWidget wdg in e.Widgets)
            {
                // Each widget gets three keys sharing one suffix. For Usid 3 they are
                // "x(2,1,$TAGINDEX[TriPod3])", "y(2,1,$TAGINDEX[TriPod3])" and
                // "alfa(2,1,$TAGINDEX[TriPod3])". A repeated Usid overwrites the earlier entry
                // instead of throwing.
                string widgetId = String.Format("(2,1,$TAGINDEX[TriPod{0}])", wdg.Usid);
                config["x" + widgetId] = wdg.Center.X;
                config["y" + widgetId] = wdg.Center.Y;
                config["alfa" + widgetId] = wdg.Alfa;
            }

            // Añadimos la resolución de la cámara a la configuración.
            config["pgWidth"] = e.WidgContext.Width.ToString();
            config["pgHeight"] = e.WidgContext.Height.ToString();

            ReceiveConfig("Cam", config);

            if (!e.IsEnvironmentEmpty)        // Si no llegan triPods vacios.
            {
                if (e.Widgets.Count > 0)
                {
                    // Añadimos el prefijo TriPod al hilvanar la información de id de los triPods que reconoce el CV.
                    ReceiveTags("Cam", e.Widgets.Select(wdg => "TriPod" + wdg.Usid).ToArray(), true);
                }
            }
        }

        private void On_OutputManager_FoundDevice(object sender, string device)
        {
            FindDevice(device, false);
            NotifyOutputDevicesChanges();
        }

        private void On_OutputManager_LostDevice(object sender, string device)
        {
            LoseDevice(device, false);
            NotifyOutputDevicesChanges();
        }

        private void On_OutputManager_UpdatedAssociatedDevices(object sender, EventArgs e)
        {
            NotifyOutputDevicesChanges();
        }

        #endregion

        #region Dispositivos disponibles

        // Actualiza la lista de dispositivos disponibles reportados por el entorno CLI.
        public void LoadBluetoothDevices(Dictionary<string, string> availableDevices)
        {
            // The table is replaced wholesale. The selected index is left as it is and now refers
            // to a position in the new list.
            _bluetoothDevices.Clear();

            // The source is a dictionary, so its keys are unique and Add cannot meet a duplicate.
            foreach (KeyValuePair<string, string> pair in availableDevices)
                _bluetoothDevices.Add(pair.Key, pair.Value);

            RaisePropertyChanged("BluetoothDevices");
        }

        public KeyValuePair<string, string> GetBluetoothDevice(int index)
        {
            // Throws when the index is out of range, including the -1 meaning no selection.
            return _bluetoothDevices.ElementAt(index);
        }

        public KeyValuePair<string, string> GetBluetoothDeviceByAddress(string address)
        {
            // When the address is absent, the result is the default pair, with a null key and a
            // null value, not an exception.
            return _bluetoothDevices.Where(x => x.Key == address).FirstOrDefault();
        }

        public KeyValuePair<string, string> GetBluetoothDeviceByName(string name)
        {
            return _bluetoothDevices.Where(x => x.Value == name).FirstOrDefault();
        }

        public void LoadNetDevices(Dictionary<string, string> registeredNetDevices)
        {
            // Same rule as the Bluetooth table: the whole table is replaced and the selection
            // index is kept as it is.
            _netDevices.Clear();

            foreach (KeyValuePair<string, string> pair in registeredNetDevices)
                _netDevices.Add(pair.Key, pair.Value);

            RaisePropertyChanged("NetDevices");
        }

        public KeyValuePair<string, string> GetNetDevice(int index)
        {
            // Throws when the index is out of range, including -1.
            return _netDevices.ElementAt(index);
        }
        public KeyValuePair<string, string> GetNetDeviceByAddress(string address)
        {
            // When the address is absent, the result is the default pair, with a null key and a
            // null value.
            return _netDevices.Where(x => x.Key == address).FirstOrDefault();
        }

        public KeyValuePair<string, string> GetNetDeviceByName(string name)
        {
            return _netDevices.Where(x => x.Value == name).FirstOrDefault();
        }

        #endregion

        #region Dispositivos asociados

        // Transforma los registros correspondientes a dispositivos en vm-dispositivos, organizandolos en consecuencia.
        public void LoadDevices()
        {
            // Every stored device, internal or not, becomes a VMDevice. The Internal and
            // Associated views split them later. A reload (a restored database) starts afresh.
            _devices.Clear();
            foreach (DbDevice model in _env.Database.AllDevices)
                _devices.Add(new VMDevice(model, _env));
        }

        // Comprueba si un dispositivo existe en la base de datos.
        public bool IsDeviceInDatabase(string deviceAddress)
        {
            // Address matching uses ordinal string equality, so case differences count as
            // different devices.
            return _devices.Any(x => x.Address.Equals(deviceAddress));
        }

        public VMDevice GetDevice(string deviceAddress)
        {
            return _devices.FirstOrDefault(x => x.Address.Equals(deviceAddress));
        }

        public bool IsAssociatedInputDevice(string deviceAddress)
        {
            return AssociatedInputDevices.Any(x => x.Address.Equals(deviceAddress));
        }

        public VMDevice GetAssociatedInputDevice(string deviceAddress)
        {
            return AssociatedInputDevices.FirstOrDefault(x => x.Address.Equals(deviceAddress));
        }

        public bool IsAssociatedOutputDevice(string deviceAddress)
        {
            return AssociatedOutputDevices.Any(x => x.Address.Equals(deviceAddress));
        }

        public VMDevice GetAssociatedOutputDevice(string deviceAddress)
        {
            return AssociatedOutputDevices.FirstOrDefault(x => x.Address.Equals(deviceAddress));
        }

        public bool IsInputDeviceConnected(string deviceAddress)
        {
            return _env.InputManager.IsDeviceConnected(deviceAddress) || _env.InputNetManager.IsDeviceConnected(deviceAddress);
        }

        public bool IsOutputDeviceConnected(string deviceAddress)
        {
            return _env.OutputManager.IsDeviceConnected(deviceAddress) || _env.OutputNetManager.IsDeviceConnected(deviceAddress);
        }

        // Añade un nuevo dispositivo a la base de datos.
        private VMDevice AssociateDevice(string address, string name, DbDevice.DeviceType type, bool isInput, bool isOutput)
        {
            // Stored with no association first: ChangeDeviceAssociations then sets it, passing it to
            // a running manager as for a known device, and notifies the changes.
            DbDevice device = _env.Database.AddDevice(address, name, type, false, false);

            // A null result from the database means nothing was stored. In that case _devices and
            // the notifications are left untouched and null is returned.
            if (device != null)
            {
                VMDevice vmDevice = new VMDevice(device, _env);

                _devices.Add(vmDevice);

                ChangeDeviceAssociations(vmDevice, isInput, isOutput);

                return vmDevice;
            }

            return null;
        }

        private void ChangeDeviceAssociations(VMDevice vmDevice, bool isInput, bool isOutput)
        {
            // The old flags must be read before Refresh. Afterwards IsInput and IsOutput already
            // hold the new values, and no change would be detected.
            bool inputBefore = vmDevice.IsInput;
            bool outputBefore = vmDevice.IsOutput;

            // Actualiza los inputs y outputs asociados en base de datos.
            _env.Database.UpdateDeviceAssociations(vmDevice.Model, isInput, isOutput);

            // Actualiza los campos del modelo.
            vmDevice.Refresh();

            // Si se modifica la configuración de entrada durante la ejecución del gestor de inputs, actualiza los dispositivos asociados
            if (isInput != inputBefore && IsInputRunning)
            {
                if (vmDevice.IsBluetooth)
                {
                    // The list is rebuilt from the database after the update, so it already
                    // includes or excludes this device. Only Bluetooth addresses go to the
                    // Bluetooth manager.
                    List<string> deviceList = _env.Database.AssociatedInputDevices.Where(x => x.Type == DbDevice.DeviceType.Bluetooth).Select(x => x.Address).ToList(); // Unicamente maneja los dispositivos bluetooth.

                    // Actualiza el gestor de inputs con la nueva configuración.
                    if (_env.InputManager.IsRunning)
                        _env.InputManager.Update(deviceList);
                    else
                        _env.InputManager.SwitchOn(deviceList);
                }
                else
                {
                    List<string> deviceList = _env.Database.AssociatedInputDevices.Where(x => x.Type == DbDevice.DeviceType.Net).Select(x => x.Address).ToList(); // Unicamente maneja los dispositivos de red.

                    // Actualiza el gestor de inputs con la nueva configuración.
                    if (_env.InputNetManager.IsRunning)
                        _env.InputNetManager.Update(deviceList);
                    else
                        _env.InputNetManager.SwitchOn(deviceList);
                }

                // The message counts associated input devices of both transports, not only the
                // transport that was changed.
                if (_env.Database.AssociatedInputDevices.Count() <= 0)
                    GenerateNewMessage(General.InputUpdate_NoDeviceAssociated);
                else
                    GenerateNewMessage(General.InputUpdate_OK);
            }

            // Si se modifica la configuración de salida durante la ejecución del gestor de outputs, actualiza los dispositivos asociados
            if (isOutput != outputBefore && IsOutputRunning)
            {
                if (vmDevice.IsBluetooth)
                {
                    List<string> deviceList = _env.Database.AssociatedOutputDevices.Where(x => x.Type == DbDevice.DeviceType.Bluetooth).Select(x => x.Address).ToList(); // Unicamente maneja los dispositivos bluetooth.

                    // Actualiza el gestor de outputs con la nueva configuración.
                    if (_env.OutputManager.IsRunning)
                        _env.OutputManager.Update(deviceList);
                    else
                        _env.OutputManager.SwitchOn(deviceList);
                }
                else
                {
                    List<string> deviceList = _env.Database.AssociatedOutputDevices.Where(x => x.Type == DbDevice.DeviceType.Net).Select(x => x.Address).ToList(); // Unicamente maneja los dispositivos de red.

                    // Actualiza el gestor de outputs con la nueva configuración.
                    if (_env.OutputNetManager.IsRunning)
                        _env.OutputNetManager.Update(deviceList);
                    else
                        _env.OutputNetManager.SwitchOn(deviceList);
                }

                if (_env.Database.AssociatedOutputDevices.Count() <= 0)
                    GenerateNewMessage(General.OutputUpdate_NoDeviceAssociated);
                else
                    GenerateNewMessage(General.OutputUpdate_OK);
            }

            // Listeners are notified even when nothing changed, so bound lists always reload after
            // any association call.
            NotifyInputDevicesChanges(); // Cuando se modifican las asociaciones de un dispositivo, los dispositivos de entrada asociados también cambian.
            NotifyOutputDevicesChanges(); // Cuando se modifican las asociaciones de un dispositivo, los dispositivos de salida asociados también cambian.
        }

        public void AssociateSelectedBluetoothDeviceAsInput()
        {
            // Requires a valid selection; ElementAt throws for -1 or for an index past the end of
            // a reloaded list.
            KeyValuePair<string, string> device = _bluetoothDevices.ElementAt(SelectedBluetoothDeviceIndex);
            VMDevice deviceModel = GetDevice(device.Key);

            // A device already known is only re-flagged, keeping its output flag, so no duplicate
            // database record is created.
            if (deviceModel == null)
                AssociateDevice(device.Key, device.Value, DbDevice.DeviceType.Bluetooth, true, false);
            else
                ChangeDeviceAssociations(deviceModel, true, deviceModel.IsOutput);
        }

        public void AssociateSelectedBluetoothDeviceAsOutput()
        {
            KeyValuePair<string, string> device = _bluetoothDevices.ElementAt(SelectedBluetoothDeviceIndex);
            VMDevice deviceModel = GetDevice(device.Key);

            if (deviceModel == null)
                AssociateDevice(device.Key, device.Value, DbDevice.DeviceType.Bluetooth, false, true);
            else
                ChangeDeviceAssociations(deviceModel, deviceModel.IsInput, true);
        }

        public void AssociateOperativeBluetoothDevicesAsInput()
        {
            foreach (KeyValuePair<string, string> device in _bluetoothDevices)
            {
                // Only addresses whose reader type is recognised are associated; every other
                // available device is skipped.
                if (TagReader.CheckReaderType(device.Key) != TagReader.TagReaderType.Unknown)
                {
                    VMDevice deviceModel = GetDevice(device.Key);

                    if (deviceModel == null)
                        AssociateDevice(device.Key, device.Value, DbDevice.DeviceType.Bluetooth, true, false);
                    else
                        ChangeDeviceAssociations(deviceModel, true, deviceModel.IsOutput);
                }
            }
        }

        public void AssociateSelectedNetDeviceAsInput(bool connected)
        {
            KeyValuePair<string, string> device = _netDevices.ElementAt(SelectedNetDeviceIndex);

            VMDevice deviceModel = GetDevice(device.Key);

            if (deviceModel == null)
                deviceModel = AssociateDevice(device.Key, device.Value, DbDevice.DeviceType.Net, true, false);
            else
                ChangeDeviceAssociations(deviceModel, true, deviceModel.IsOutput);

            // The detection status is set without notification, since the association calls above
            // already raised the change notifications.
            _env.InputNetManager.SetDeviceStatus(deviceModel.Address, connected, false);
        }

        public void AssociateSelectedNetDeviceAsOutput(bool connected)
        {
            KeyValuePair<string, string> device = _netDevices.ElementAt(SelectedNetDeviceIndex);
            VMDevice deviceModel = GetDevice(device.Key);

            if (deviceModel == null)
                deviceModel = AssociateDevice(device.Key, device.Value, DbDevice.DeviceType.Net, false, true);
            else
                ChangeDeviceAssociations(deviceModel, deviceModel.IsInput, true);

            // Same as for input: the status is set silently because notifications were already
            // raised above.
            _env.OutputNetManager.SetDeviceStatus(deviceModel.Address, connected, false);
        }

        public void RemoveAssociatedDeviceFromInput(VMDevice device)
        {
            // Keeps the output flag as it is and clears only the input flag. A running manager is
            // reconfigured in ChangeDeviceAssociations.
            ChangeDeviceAssociations(device, false, device.IsOutput);
        }

        public void RemoveAssociatedDeviceFromOutput(VMDevice device)
        {
            ChangeDeviceAssociations(device, device.IsInput, false);
        }

        public void RemoveSelectedAssociatedDeviceFromInput()
        {
            RemoveAssociatedDeviceFromInput(SelectedAssociatedInputDevice);
        }

        public void RemoveSelectedAssociatedDeviceFromOutput()
        {
            RemoveAssociatedDeviceFromOutput(SelectedAssociatedOutputDevice);
        }

        // Establece el campo de estado de detección de un dispositivo de red de entrada.
        public void SetInputNetDeviceStatus(string deviceAddress, bool connected, bool notify)
        {
            _env.InputNetManager.SetDeviceStatus(deviceAddress, connected, notify);
        }

        // Establece el campo de estado de detección de un dispositivo de red de salida.
        public void SetOutputNetDeviceStatus(string deviceAddress, bool connected, bool notify)
        {
            _env.OutputNetManager.SetDeviceStatus(deviceAddress, connected, notify);
        }

        #endregion

        #region Configuracion de dispositivos

        // Configura un dispositivo para que sea usado como lector de tarjetas o de etiquetas.
        public void SetDeviceTagReaderType(VMDevice vmDevice, bool isBoard)
        {
            // Configuration needs its own Bluetooth link, so it is refused while the input manager
            // holds a connection to the device.
            if (_env.InputManager.IsDeviceConnected(vmDevice.Address))
                GenerateNewMessage(General.ConfigureDevice_Connected);
            else
            {
                DeviceReader deviceReader = new XDeviceReader(vmDevice.Address);

                // Conecta con el dispositivo por bluetooth.
                if (!deviceReader.Connect())
                    GenerateNewMessage(General.ConfigureDevice_UnableToConnect);
                else
                {
                    // Establece el registro de configuración del modo de los lectores del dispositivo.
                    if (deviceReader.SetTagReaderType(isBoard))
                        GenerateNewMessage(General.ConfigureDevice_OK);
                    else
                        GenerateNewMessage(General.ConfigureDevice_UnableToCommunicate);

                    // Desconecta del dispositivo por bluetooth.
                    deviceReader.Disconnect();
                }
            }
        }

        // Establece el tiempo de espera del dispositivo hasta apagarse.
        public void SetDeviceAutoOff(VMDevice vmDevice, int seconds)
        {
            // Same precondition as SetDeviceTagReaderType: a device held by the input manager is
            // not touched.
            if (_env.InputManager.IsDeviceConnected(vmDevice.Address))
                GenerateNewMessage(General.ConfigureDevice_Connected);
            else
            {
                DeviceReader deviceReader = new XDeviceReader(vmDevice.Address);

                // Conecta con el dispositivo por bluetooth.
                if (!deviceReader.Connect())
                    GenerateNewMessage(General.ConfigureDevice_UnableToConnect);
                else
                {
                    // Establece el tiempo de autoapagado del dispositivo.
                    if (deviceReader.SetAutoOffDevice(seconds))
                        GenerateNewMessage(General.ConfigureDevice_OK);
                    else
                        GenerateNewMessage(General.ConfigureDevice_UnableToCommunicate);

                    // Desconecta del dispositivo por bluetooth.
                    deviceReader.Disconnect();
                }
            }
        }

        #endregion

        public void NotifyInputDevicesChanges()
        {
            RaisePropertyChanged("AssociatedInputDevices");
            RaisePropertyChanged("IsInputRunning");
            RaisePropertyChanged("IsInputNotRunning");
            RaisePropertyChanged("NumConnectedInputDevices");
            RaisePropertyChanged("NumMonitoredInputDevices");
        }

        public void NotifyOutputDevicesChanges()
        {
            RaisePropertyChanged("AssociatedOutputDevices");
            RaisePropertyChanged("IsOutputRunning");
            RaisePropertyChanged("IsOutputNotRunning");
            RaisePropertyChanged("NumConnectedOutputDevices");
            RaisePropertyChanged("NumMonitoredOutputDevices");
        }

        #region Control de los dispositivos de entrada

        // Activa el gestor de dispositivos de entrada.
        public void SwitchInputOn()
        {
            // Starting is refused while either subsystem runs, so one transport is never started
            // twice.
            if (IsInputRunning)
                GenerateNewMessage(General.InputStart_AlreadyRunning);
            else
            {
                IEnumerable<DbDevice> associatedDevices = _env.Database.AssociatedInputDevices;

                if (associatedDevices.Count() <= 0)
                    GenerateNewMessage(General.InputStart_NoDeviceAssociated);
                else
                {
                    // Lanza el gestor de dispositivos de entrada.
                    _env.InputManager.SwitchOn(associatedDevices.Where(x => x.Type == DbDevice.DeviceType.Bluetooth).Select(x => x.Address).ToList());
                    _env.InputNetManager.SwitchOn(associatedDevices.Where(x => x.Type == DbDevice.DeviceType.Net).Select(x => x.Address).ToList());

                    NotifyInputDevicesChanges();

                    GenerateNewMessage(General.InputStart_OK);
                }
            }
        }

        // Desactiva el gestor de dispositivos de entrada.
        public void SwitchInputOff()
        {
            // Both managers are stopped together, even if only one of them was running.
            if (IsInputRunning)
            {
                _env.InputManager.SwitchOff();

                _env.InputNetManager.SwitchOff();

                NotifyInputDevicesChanges();
            }
        }

        #endregion

        #region Control de los dispositivos de salida

        // Activa el gestor de dispositivos de salida.
        public void SwitchOutputOn()
        {
            if (IsOutputRunning)
                GenerateNewMessage(General.OutputStart_AlreadyRunning);
            else
            {
                IEnumerable<DbDevice> associatedDevices = _env.Database.AssociatedOutputDevices;

                if (associatedDevices.Count() <= 0)
                    GenerateNewMessage(General.OutputStart_NoDeviceAssociated);
                else
                {
                    // Lanza el gestor de dispositivos de salida.
                    _env.OutputManager.SwitchOn(associatedDevices.Where(x => x.Type == DbDevice.DeviceType.Bluetooth).Select(x => x.Address).ToList());
                    _env.OutputNetManager.SwitchOn(associatedDevices.Where(x => x.Type == DbDevice.DeviceType.Net).Select(x => x.Address).ToList());

                    NotifyOutputDevicesChanges();

                    GenerateNewMessage(General.OutputStart_OK);
                }
            }
        }

        // Desactiva el gestor de dispositivos de salida.
        public void SwitchOutputOff()
        {
            if (IsOutputRunning)
            {
                _env.OutputManager.SwitchOff();

                _env.OutputNetManager.SwitchOff();

                NotifyOutputDevicesChanges();
            }
        }

        #endregion

        #region Control de los dispositivos en red

        public bool SwitchNetworkOn()
        {
            // Returns false when a remote is already connected, so the server is never started
            // twice.
            if (_env.TripodController.RemoteConnected())
                return false;

            // Only the first local interface is used. An empty list makes the indexing below
            // throw.
            List<NetworkInfo> NetInfos = NetworkInfo.GetLocalNetInfos();

            // The server must start before network touch; a failure at either step returns false
            // and the playground window is not opened.
            if (!_env.TripodController.StartNetworkServer(NetInfos[0].Ip, NetInfos[0].Netmask))
                return false;
            if (!_env.TripodController.StartNetworkTouch(NetInfos[0].Ip))
                return false;

            TriPod.PlaygroundWindowConfig config = new TriPod.PlaygroundWindowConfig();

            config.Debug = true;
            config.DisableTouch = false;
            config.AllowAltF4 = true;
            config.AllowWindowResizing = true;
            config.NoWindowBorder = false;
            config.WindowName = "Game Device";

            // The window is opened only after both network services started.
            _env.TripodController.NewPlaygroundWindow(800, 600, 0, 0, config);

            RaisePropertyChanged("IsNetworkScanning");

            return true;
        }

        public void SwitchNetworkOff()
        {
            if (_env.TripodController.RemoteConnected())
            {
                _env.TripodController.StopNetworkTouch();
                _env.TripodController.StopNetworkServer();

                RaisePropertyChanged("IsNetworkScanning");
            }
        }

        #endregion

        #region Control de los dispositivos en detectores de triPods

        public bool SwitchCamOn(int camIndex)
        {
            // Stops at the first failure. Only full success raises the change notification and
            // returns true.
            if (!_env.ComputerVisionController.CVConnectToDevice())
                return false;

            ComputerVision.CVLayerConfig CVconfig = _env.ComputerVisionController.CVLayerConfig;
            // A negative camera index selects the simulator and leaves the configured camera index
            // unchanged.
            if (camIndex < 0)
                CVconfig.OperativeMode = ComputerVision.VisionOperativeMode.CVSIMULATOR;
            else
            {
                CVconfig.CamIndex = camIndex;
                CVconfig.OperativeMode = ComputerVision.VisionOperativeMode.CAM;
            }

            // The modified config is assigned back so the controller receives the new mode and
            // index.
            _env.ComputerVisionController.CVLayerConfig = CVconfig;


            // Test mode is started before detection. Its result is not checked; only CVStartDetect
            // decides the return value.
            _env.ComputerVisionController.CVStartTestMode();

            if (!_env.ComputerVisionController.CVStartDetect())
                return false;

            RaisePropertyChanged("IsCamRunningDetection");

            return true;
        }
        public void SwitchCamOff()
        {
            // Disconnecting from the device is the only stop step. The bound flag is refreshed
            // afterwards, whatever the outcome.
            _env.ComputerVisionController.CVDisconnectFromDevice();

            RaisePropertyChanged("IsCamRunningDetection");
        }

        #endregion

        #region Emulacion proceso de gestion de eventos

        public void ReceiveTagFromNFC(string tag)
        {
            // Injected tags are reported under the NFC device's stored name and with checkNumber
            // false, unlike the manager, tripod and camera paths, which pass true.
            ReceiveTags(_env.Database.NFCDevice.Name, new string[] {tag}, false);
        }

        #endregion

        #region Manejadores de eventos

        private void GenerateNewMessage(string message)
        {
            if (NewMessage != null)
                NewMessage(this, message);
        }

        private void FindDevice(string device, bool isInput)
        {
            if (FoundDevice != null)
                FoundDevice(this, device, isInput);
        }

        private void LoseDevice(string device, bool isInput)
        {
            if (LostDevice != null)
                LostDevice(this, device, isInput);
        }

        private void ReceiveTags(string device, String[] tags, bool checkNumber)
        {
            // An empty tag array is dropped, so subscribers never receive zero tags.
            if (tags.Any() && ReceivedNewTags != null)
                ReceivedNewTags(this, device, tags, checkNumber);
        }

        private void ReceiveConfig(string device, Dictionary<string, object> config)
        {
            // Si está definido ReceivedNewConfig y tiene al menos un parámetro
            if (config.Any() && ReceivedNewConfig != null)
                ReceivedNewConfig(this, device, config);
        }

        private void ReceiveData(string device, String data)
        {
            if (ReceivedNewData != null)
                ReceivedNewData(this, device, data);
        }

        #endregion
    }
}
