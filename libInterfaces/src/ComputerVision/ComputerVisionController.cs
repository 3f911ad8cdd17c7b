using System;
using System.Collections.Generic;

namespace ComputerVision
{
    /// <summary>
    /// Virtual CLR version of PObject
    /// </summary>
    public class VPoint
    {

        /// <summary>
        /// Timespan since arduino was turned on
        /// </summary>
        public long DeltaTime { get; }

        /// <summary>
        /// X coordinate
        /// </summary>
        public int X { get; set; }

        /// <summary>
        /// Y coordinate
        /// </summary>
        public int Y { get; set; }


        /// <summary>
        /// Default initialization
        /// </summary>
        public VPoint() { }

        /// <summary>
        /// Costructor
        /// </summary>
        /// <param name="x">X coordinate</param>
        /// <param name="y">Y coordinate</param>
        /// <param name="deltaTime">Timespan since arduino was turned on</param>
        public VPoint(int x, int y, long deltaTime = -1) { }

    }

    /// <summary>
    /// This class reports the info about a token position.
    /// </summary>
    public class TriPodWidget
    {

        /// <summary>
        /// This is the position of the token on the screen
        /// </summary>
        public VPoint Center { get; set; }

        /// <summary>
        ///  This is the token alfa (or rotation) on the  screen
        /// </summary>
        public float Alfa { get; set; }


        /// <summary>
        /// This is a string id given by the user
        /// </summary>
        public string Usid { get; set; }


        /// <summary>
        /// A new widget starts with Center and Usid null and Alfa 0, so check Center before reading
        /// its X or Y.
        /// </summary>
        public TriPodWidget() { }

    }

    /// <summary>
    /// This classs reports all the context infos
    /// </summary>
    public class WidgContext
    {

        /// <summary>
        /// Static ID of the testbed
        /// </summary>
        public string Sid { get; }

        /// <summary>
        /// Currently usues playground id
        /// </summary>
        public int PlaygroundId { get; }

        /// <summary>
        /// The width of the working area in pixels. They are logical pixels
        /// </summary>
        public int Width { get; }

        /// <summary>
        /// The height of the working area in pixels. They are logical pixels
        /// </summary>
        public int Height { get; }

        /// <summary>
        /// Default constructor
        /// </summary>
        public WidgContext() { }

        /// <summary>
        /// This classs reports all the context infos
        /// </summary>
        /// <param name="sid">Static ID of the testbed</param>
        /// <param name="playgroundId">Currently usues playground id</param>
        /// <param name="width">The width of the working area in pixels. They are logical pixels</param>
        /// <param name="height">The height of the working area in pixels. They are logical pixels</param>
        public WidgContext(string sid, int playgroundId, int width, int height) { }
    }

 
    /// <summary>
    /// This class stores information about the action.
    /// </summary>
    public class DetectEnvironmentChangedEventArgs : EventArgs
    {

        /// <summary>
        /// Static context information about the testbed
        /// </summary>
        public WidgContext WidgContext { get; }

        /// <summary>
        /// Set to true if the environment is empty
        /// </summary>
        public bool IsEnvironmentEmpty { get;  }

        /// <summary>
        /// Set to true if existing markers ids are not found in known database
        /// </summary>
        public bool IsEverythingDetected { get;}


        /// <summary>
        /// Widgets related to the action.
        /// </summary>
        public List<TriPodWidget> Widgets { get; }


        /// <summary>
        /// Constructor for the event arguments
        /// </summary>
        /// <param name="widgets">Widget is nul in this case</param>
        /// <param name="isEnvironmentEmpty">true if an environments is detected, false otherwise</param>
        public DetectEnvironmentChangedEventArgs(List<TriPodWidget> widgets, bool isEnvironmentEmpty,bool isEverythingDetected) { }
    }


    
    /// <summary>
    /// This class manages the whole CV subsystem
    /// </summary>
    public class ComputerVisionController
    {


        /// <summary>
        /// Signal a new widget change
        /// </summary>
        public event EventHandler<DetectEnvironmentChangedEventArgs> WidgetChanged;



        /// <summary>
        /// Set true to see all the camera output in the log file.
        /// It will slow down the system
        /// </summary>
        public bool CVEnabledDetection { get;set; }

        /// <summary>
        /// Get a tripod layer configuration
        /// </summary>
        public CVLayerConfig CVLayerConfig { get; set; }

        /// <summary>
        /// Constructor for the managed widget manager
        /// </summary>
        /// <param name="config">Computer vision layer configuration</param>
        public ComputerVisionController(CVLayerConfig config) {        }

        /// <summary>
        /// Connect to the CV subsystem
        /// </summary>
        /// <returns></returns>
        public bool CVConnectToDevice()
        {
            return false;
        }

        /// <summary>
        /// Disconnect from the CV subsystem
        /// </summary>
        public void CVDisconnectFromDevice()
        {
           
        }

        /// <summary>
        /// Start the detection from CV subsystem
        /// </summary>
        /// <returns></returns>
        public bool CVStartDetect()
        {
            // Check the result: false means detection did not start, and no WidgetChanged events
            // should be expected.
            return false;
        }


        public void CVStartTestMode()
        {
        }

    }


    /// <summary>
    /// This class set the parameters needed from the Computer Vision Manager.
    /// </summary>
    public class CVLayerConfig
    {

        /// <summary>
        /// Minimum time for stable positions
        /// </summary>
        public int StabilityTime { get; set; }

        /// <summary>
        /// decides if the coded qrcode
        /// </summary>
        public bool CompositeTag { get; set; }
     


        /// <summary>
        /// index of the camera to be used
        /// </summary>
        public int CamIndex { get; set; }

        public VisionOperativeMode OperativeMode { get; set; }

     
     
        /// <summary>
        /// Defaults are StabilityTime 0, CompositeTag false, CamIndex 0 and OperativeMode at its
        /// zero value. Set them before passing the config to ComputerVisionController.
        /// </summary>
        public CVLayerConfig() { }
    }


}
