namespace MIBEZO.Analysis
{
    /// <summary>
    /// Result of one beam-on-wall verification run (ShellStaticVerification): translations in
    /// mm and rotations in rad at the column top (Col), the beam end on the wall (Hit), the wall
    /// corner (Corner) and the nearest wall mesh node (Mesh); the beam end forces at the wall
    /// (Fend*); and a diagnostic note. Members a run does not measure stay 0.
    /// </summary>
    public class BeamOnWallResult
    {
        public double UxCol;
        public double UyCol;
        public double UzCol;
        public double UxHit;
        public double UyHit;
        public double UzHit;
        public double UxCorner;
        public double UyCorner;
        public double UzCorner;
        public double UyMesh;
        public double RxHit;
        public double RyHit;
        public double RxMesh;
        public double FendFx;
        public double FendFy;
        public double FendFz;
        public double FendMx;
        public double FendMy;
        public double FendMz;
        public string Note;
    }
}
