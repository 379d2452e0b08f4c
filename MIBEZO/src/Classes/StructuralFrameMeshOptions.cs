/*
 * Two settings bags for frames: meshing choices stored as integer flags and counts plus one length
 * limit, and output station spacing and counts. Neither class checks its values.
 */
namespace MIBEZO.Classes
{
    public class StructuralFrameMeshOptions
    {
        public int FrameSlabMesh { get; set; }
        public int AutoMesh { get; set; }
        public int MeshAtJoints { get; set; }
        public int MeshAtFrames { get; set; }
        public int MeshMinN { get; set; }
        public int MeshMinNValue { get; set; }
        public int MeshMaxL { get; set; }
        public double MeshMaxLValue { get; set; }
    }

    public class StructuralFrameOutputStations
    {
        public int StationsType { get; set; }
        public double MaxStationSpacing { get; set; }
        public int MinNumberStations { get; set; }
        public int AnalysisSectionCount { get; set; }
    }
}
