namespace libInterfaces.Strings {
    /// <summary>
    ///   Una classe di risorse fortemente tipizzata per la ricerca di stringhe localizzate e così via.
    /// </summary>
    // Questa classe è stata generata automaticamente dalla classe StronglyTypedResourceBuilder.
    // tramite uno strumento quale ResGen o Visual Studio.
    // Per aggiungere o rimuovere un membro, modificare il file con estensione ResX ed eseguire nuovamente ResGen
    // con l'opzione /str oppure ricompilare il progetto VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class General {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal General() {
        }
        
        /// <summary>
        ///   Restituisce l'istanza di ResourceManager nella cache utilizzata da questa classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("libInterfaces.Resources.Strings.General", typeof(General).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Esegue l'override della proprietà CurrentUICulture del thread corrente per tutte le
        ///   ricerche di risorse eseguite utilizzando questa classe di risorse fortemente tipizzata.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Connected to NETWORK.
        /// </summary>
        public static string ConfigureDevice_Connected {
            get {
                return ResourceManager.GetString("ConfigureDevice_Connected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a OK.
        /// </summary>
        public static string ConfigureDevice_OK {
            get {
                return ResourceManager.GetString("ConfigureDevice_OK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Unable to Communicate. Error:
        /// 
        ///.
        /// </summary>
        public static string ConfigureDevice_UnableToCommunicate {
            get {
                return ResourceManager.GetString("ConfigureDevice_UnableToCommunicate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Unable to Connect. Check device availability.
        /// 
        ///Error:.
        /// </summary>
        public static string ConfigureDevice_UnableToConnect {
            get {
                return ResourceManager.GetString("ConfigureDevice_UnableToConnect", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Connected.
        /// </summary>
        public static string ConnectionStatusConnected {
            get {
                return ResourceManager.GetString("ConnectionStatusConnected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Disconnected.
        /// </summary>
        public static string ConnectionStatusDisconnected {
            get {
                return ResourceManager.GetString("ConnectionStatusDisconnected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Unavailable.
        /// </summary>
        public static string ConnectionStatusUnavailable {
            get {
                return ResourceManager.GetString("ConnectionStatusUnavailable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a New Input Device Found.
        /// </summary>
        public static string DeviceFoundInputMessage {
            get {
                return ResourceManager.GetString("DeviceFoundInputMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a New Device Found.
        /// </summary>
        public static string DeviceFoundInputTicker {
            get {
                return ResourceManager.GetString("DeviceFoundInputTicker", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a New Output Device Found.
        /// </summary>
        public static string DeviceFoundOutputMessage {
            get {
                return ResourceManager.GetString("DeviceFoundOutputMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a New Device Found.
        /// </summary>
        public static string DeviceFoundOutputTicker {
            get {
                return ResourceManager.GetString("DeviceFoundOutputTicker", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Reader device left the network. Have you accidentally switched off it?.
        /// </summary>
        public static string DeviceLostInputMessage {
            get {
                return ResourceManager.GetString("DeviceLostInputMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Device Left.
        /// </summary>
        public static string DeviceLostInputTicker {
            get {
                return ResourceManager.GetString("DeviceLostInputTicker", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Output device left network. Have you accidentally switched off it?.
        /// </summary>
        public static string DeviceLostOutputMessage {
            get {
                return ResourceManager.GetString("DeviceLostOutputMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Device Left.
        /// </summary>
        public static string DeviceLostOutputTicker {
            get {
                return ResourceManager.GetString("DeviceLostOutputTicker", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Interactive Board.
        /// </summary>
        public static string DeviceTypeBoard {
            get {
                return ResourceManager.GetString("DeviceTypeBoard", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Another Dorvator.
        /// </summary>
        public static string DeviceTypeContact {
            get {
                return ResourceManager.GetString("DeviceTypeContact", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Internal Reader.
        /// </summary>
        public static string DeviceTypeInternal {
            get {
                return ResourceManager.GetString("DeviceTypeInternal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Mobile Phone.
        /// </summary>
        public static string DeviceTypePhone {
            get {
                return ResourceManager.GetString("DeviceTypePhone", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Unknown.
        /// </summary>
        public static string DeviceTypeUnknown {
            get {
                return ResourceManager.GetString("DeviceTypeUnknown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Wand.
        /// </summary>
        public static string DeviceTypeWand {
            get {
                return ResourceManager.GetString("DeviceTypeWand", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Input Receiver is already running on the network. Only one input receiver is allowed at a time..
        /// </summary>
        public static string InputStart_AlreadyRunning {
            get {
                return ResourceManager.GetString("InputStart_AlreadyRunning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Unable to start Input Receiver - No device associated.
        /// </summary>
        public static string InputStart_NoDeviceAssociated {
            get {
                return ResourceManager.GetString("InputStart_NoDeviceAssociated", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a OK.
        /// </summary>
        public static string InputStart_OK {
            get {
                return ResourceManager.GetString("InputStart_OK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Unable to update Input Receiver - No device associated.
        /// </summary>
        public static string InputUpdate_NoDeviceAssociated {
            get {
                return ResourceManager.GetString("InputUpdate_NoDeviceAssociated", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a OK.
        /// </summary>
        public static string InputUpdate_OK {
            get {
                return ResourceManager.GetString("InputUpdate_OK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Output Receiver is already running on the network. Only one output receiver is allowed at a time..
        /// </summary>
        public static string OutputStart_AlreadyRunning {
            get {
                return ResourceManager.GetString("OutputStart_AlreadyRunning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Unable to start Output Receiver - No device associated.
        /// </summary>
        public static string OutputStart_NoDeviceAssociated {
            get {
                return ResourceManager.GetString("OutputStart_NoDeviceAssociated", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a OK.
        /// </summary>
        public static string OutputStart_OK {
            get {
                return ResourceManager.GetString("OutputStart_OK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Unable to update Output Receiver - No device associated.
        /// </summary>
        public static string OutputUpdate_NoDeviceAssociated {
            get {
                return ResourceManager.GetString("OutputUpdate_NoDeviceAssociated", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a OK.
        /// </summary>
        public static string OutputUpdate_OK {
            get {
                return ResourceManager.GetString("OutputUpdate_OK", resourceCulture);
            }
        }
    }
}
