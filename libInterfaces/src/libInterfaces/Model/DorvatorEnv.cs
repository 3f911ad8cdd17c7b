/*
 * A shared environment builds and owns the input, output and network device managers plus the
 * tripod and computer vision controllers, and exposes a database that can be set from outside. The
 * constructor is protected, so only a subclass can create an instance, and that subclass also
 * supplies the Database. Input and output network managers are separate instances: the input one
 * can raise tag and data events, while the output one only tracks connection state.
 */
using libInterfaces.Data;
using libRFID.Business;
using libInterfaces.Business;
using TriPod;
using ComputerVision;

namespace libInterfaces.Model {
    public class DorvatorEnv {
        protected DorvatorDatabase _database = null;
        public DorvatorDatabase Database { get { return _database; } set { _database = value; } }
        private InputManager _inputManager;
        public InputManager InputManager { get { return _inputManager; } }
        private OutputManager _outputManager;
        public OutputManager OutputManager { get { return _outputManager; } }
        private InputNetManager _inputNetManager;
        public InputNetManager InputNetManager { get { return _inputNetManager; } }
        private NetManager _outputNetManager;
        public NetManager OutputNetManager { get { return _outputNetManager; } }
        private TriPodController _tripodController;
        public TriPodController TripodController { get { return _tripodController; } }
        private ComputerVisionController _computerVisionController;
        public ComputerVisionController ComputerVisionController { get { return _computerVisionController; } }
        bool _isBinding = false;
        public bool IsBinding { get { return _isBinding; } set { _isBinding = value; } }

        protected DorvatorEnv() {
            _inputManager = new InputManager();
            _outputManager = new OutputManager();
            _inputNetManager = new InputNetManager();
            _outputNetManager = new NetManager();
            _tripodController = new TriPodController(1000);
            // The layer config is filled in before the controller is built, so the controller
            // receives these settings at construction.
            CVLayerConfig cvLayerConfig = new CVLayerConfig();
            cvLayerConfig.StabilityTime = 750;
            cvLayerConfig.CompositeTag = true;
            _computerVisionController = new ComputerVision.ComputerVisionController(cvLayerConfig);

            // Initialises the SQLitePCL native SQLite provider, which must be set up before a
            // SQLite-backed context is opened; running it here lets a subclass create its database
            // afterwards.
            SQLitePCL.Batteries_V2.Init();
        }
    }
}
