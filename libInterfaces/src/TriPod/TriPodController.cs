using libRFID;
using System;
using System.IO;
using Android.Bluetooth;
using System.Collections.Generic;

namespace TriPod
{
    /// <summary>
    /// This class manages TriPod kit library.
    /// </summary>
    public class TriPodWidget
    {
        /// <summary>
        /// UID of the RFID tag
        /// </summary>
        public int Uid { get; set; }
    }

    /// <summary>
    /// This class manages TriPod kit library to learn a widget.
    /// </summary>
    public class TriPodLWidget
    {
    }

    /// <summary>
    /// This class return playground window configuration
    /// </summary>
    public class PlaygroundWindow
    {
        public PlaygroundWindow(int width, int heigth, int x, int y)
        {
        }

        /// <summary>
        /// Table heigth
        /// </summary>
        public int Height { get; set; }
        /// <summary>
        /// Table width
        /// </summary>
        public int Width { get; set; }
        /// <summary>
        /// Window X coordinates respect to full screen https://en.wikipedia.org/wiki/Window_(computing)#/media/File:Window_coordinates.svg
        /// </summary>
        public int X { get; set; }
        /// <summary>
        /// Window Y coordinates respect to full screen https://en.wikipedia.org/wiki/Window_(computing)#/media/File:Window_coordinates.svg
        /// </summary>
        public int Y { get; set; }
    }

    /// <summary>
    /// TriPod PlaygroundWindow configuration parameters
    /// </summary>
    public class PlaygroundWindowConfig
    {
        /// <summary>
        /// Allow the app to respond to the WindowsKey + F4 
        /// </summary>
        public bool AllowAltF4 { get; set; }

        /// <summary>
        /// Allow the user to resize playground window
        /// </summary>
        public bool AllowWindowResizing { get; set; }

        /// <summary>
        /// Enable the developer/debug console at startup.Can be re-enabled later with WindowsKey + F3+F3
        /// </summary>
        public bool Debug { get; set; }

        /// <summary>
        /// Set if the system will handle user input and convert it to touch inputs
        /// </summary>
        public bool DisableTouch { get; set; }

        /// <summary>
        /// Disable the playground window borders
        /// </summary>
        public bool NoWindowBorder { get; set; }

        /// <summary>
        /// Window title
        /// </summary>
        public string WindowName { get; set; }


    }

    /// <summary>
    /// This class stores information about the action.
    /// </summary>
    public class DetectEnvironmentChangedEventArgs : EventArgs
    {
        /// <summary>
        /// These defaults are what the getters return, so Widgets is never null and handlers can
        /// enumerate it without a null check.
        /// </summary>
        private bool _isEnvironmentEmpty = true;
        private bool _isEverythingDetected = true;
        private List<TriPodWidget> _widgets = new List<TriPodWidget>();

        /// <summary>
        /// Constructor for the event arguments
        /// </summary>
        /// <param name="widgets">Widgets related to the action</param>
        /// <param name="isEnvironmentEmpty">true if the environment is empty</param>
        /// <param name="isEverythingDetected">true if every widget is detected</param>
        public DetectEnvironmentChangedEventArgs(List<TriPodWidget> widgets, bool isEnvironmentEmpty, bool isEverythingDetected)
        {
        }

        /// <summary>
        /// Set to true if the environment is empty
        /// </summary>
        public bool IsEnvironmentEmpty
        {
            // Read-only: a handler cannot change the value the other subscribers to the same event
            // see.
            get { return _isEnvironmentEmpty; }
        }

        /// <summary>
        /// Set to true if every widget is detected
        /// </summary>
        public bool IsEverythingDetected
        {
            get { return _isEverythingDetected; }
        }

        /// <summary>
        /// Widgets related to the action.
        /// </summary>
        public List<TriPodWidget> Widgets
        {
            // Returns the list instance itself, so a handler that adds or removes widgets changes
            // what later handlers of the same event see.
            get { return _widgets; }
        }
    }

    /// <summary>
    /// This class manages TriPod kit library.
    /// </summary>
    public class TriPodController
    {
        
        /// <summary>
        /// This delegate manages the DetectEnvironmentChanged Event
        /// </summary>
        /// <param name="e">true if an environments is detected, false otherwise</param>
        public delegate void DetectEnvironmentChangedEventHandler(DetectEnvironmentChangedEventArgs e);

        /// <summary>
        /// Signal a detect environment
        /// </summary>
        public event EventHandler<DetectEnvironmentChangedEventArgs> DetectEnvironmentChanged;



        /// <summary>
        /// This delegate manages the WidgetChanged Event
        /// </summary>
        /// <param name="e">true if an environments is detected, false otherwise</param>
        public delegate void WidgetChangedEventHandler(DetectEnvironmentChangedEventArgs e);

        /// <summary>
        /// Signal a new widget change
        /// </summary>
        public event EventHandler<DetectEnvironmentChangedEventArgs> WidgetChanged;


        public TriPodController(int stabilityTime)
        {
        }

        /// <summary>
        /// Return true if has a remote connect
        /// </summary>
        /// <returns></returns>
        public bool RemoteConnected()
        {
            return false;

        }

        /// <summary>
        /// Get the active playground window configuration, it will throw an exception if there isn't any window creaated yet.            
        /// </summary>
        /// <returns>The current playground window configuration</returns>
        public PlaygroundWindow GetPlaygroundWindow()
        {
            // Each call builds a new PlaygroundWindow, so editing the returned object changes
            // nothing held by the controller; use ModifyPlaygroundWindow for that.
            return new PlaygroundWindow(0, 0, 0, 0);
        }

        /// <summary>
        /// Decodify a single widget. Usually called when a tag is on the board, and you want to know its ID.
        /// </summary>
        /// <param name="widget">The widget info</param>
        /// <returns>True if successful, false otherwise.</returns>
        public bool LearnWidget(TriPodLWidget widget)
        {
            return false;
        }


        /// <summary>
        /// Modify the current playground window. If there isn't any window creaated yet, it will return false
        /// </summary>
        /// <param name="w">Table width in pixels</param>
        /// <param name="h">Table height in pixel</param>
        /// <param name="x">Playground window X coordinates respect to full screen https://en.wikipedia.org/wiki/Window_(computing)#/media/File:Window_coordinates.svg</param>
        /// <param name="y">Playground window Y coordinates respect to full screen https://en.wikipedia.org/wiki/Window_(computing)#/media/File:Window_coordinates.svg</param>
        /// <returns>True if successful, false otherwise.</returns>
        public bool ModifyPlaygroundWindow(int w, int h, int x, int y)
        {
            return false;
        }


        /// <summary>
        /// Create a new playground window. There will be a single playgroundwindow at time, any call to this methos will destroyt the previous one.
        /// </summary>
        /// <param name="w">Window width in pixels</param>
        /// <param name="h">Window height in pixels</param>
        /// <param name="x">Playground window X coordinates respect to full screen https://en.wikipedia.org/wiki/Window_(computing)#/media/File:Window_coordinates.svg</param>
        /// <param name="y">Playground window Y coordinates respect to full screen https://en.wikipedia.org/wiki/Window_(computing)#/media/File:Window_coordinates.svg</param>
        /// <param name="pgwConfig">Window Configuration</param>
        /// <returns>True if successful, false otherwise.</returns>
        public bool NewPlaygroundWindow(int w, int h, int x, int y, PlaygroundWindowConfig pgwConfig)
        {
            return false;
        }



        /// <summary>
        /// This delegate manages the DetectEnvironmentChanged Event
        /// 
        /// </summary>
        /// <param name="e">List widgets if an environments is detected</param>
        protected virtual void OnDetectEnvironmentChanged(DetectEnvironmentChangedEventArgs e)
        {
        }

        /// <summary>
        /// This delegate manages the WidgetChanged Event
        /// 
        /// </summary>
        /// <param name="e">List widgets if an environments is detected</param>
        protected virtual void OnWidgetChanged(DetectEnvironmentChangedEventArgs e)
        {
        }


        /// <summary>
        /// Start listening to an ip address to accept connections
        /// </summary>
        /// <param name="ip">Ipaddress to open to the network</param>
        /// <param name="netmask">Network mask</param>
        /// <returns>True if successful, false otherwise</returns>
        public bool StartNetworkServer(string ip,string netmask)
        {
            return false;
        }

        /// <summary>
        /// Connect to the network server
        /// </summary>
        /// <param name="ip">Ip Address to connect</param>
        /// <returns>True if successful, false otherwise.</returns>
        public bool StartNetworkTouch(string ip)
        {
            return false;
        }

        /// <summary>
        /// Disconnect from the network server
        /// </summary>
        public void StopNetworkTouch()
        {
        }

        /// <summary>
        /// Refuse any connections and stop listening on the LAN
        /// </summary>
        public void StopNetworkServer()
        {
        }


        /// <summary>
        /// How much time widgets must be present to signal toback and waiting
        /// </summary>
        public int StabilityTime { get; set; }
        
    }
}
