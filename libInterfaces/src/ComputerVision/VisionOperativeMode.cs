/// <summary>
/// This namespaces contains the public interfaces that implement the Computer Visions features
/// </summary>
namespace ComputerVision {
    /// <summary>
    /// Values are fixed explicitly, so stored or exchanged integers keep their meaning if members
    /// are reordered.
    /// </summary>
    public enum VisionOperativeMode { CAM = 0, CVSIMULATOR = 1, IMAGE = 2 };
}
