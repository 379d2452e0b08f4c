using System.IO;

namespace MIBEZO.ShearWallDesigner
{
    // persists the shear-wall design on the project file
    public static class ShearWallDesignProjectFileIo
    {
        public static void WriteToProject(StreamWriter sw) { SwModel.WriteToProject(sw); }
        public static void TryReadFromProject(StreamReader sr) { SwModel.TryReadFromProject(sr); }
    }
}
