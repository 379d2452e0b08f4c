/*
 * Holds the per-instance state of the analysis model and the small helper types it uses. Joint
 * data lives in fixed-capacity arrays indexed by joint number. Frame release arrays are sized from
 * the bridge's frame count when the instance is built. Rigid-link data is cached in dictionaries
 * keyed by element number. Static fields carry flags and results that every instance shares. The
 * helpers are a line reader with push-back, a deferred call back into the model, snapshot
 * containers, and a uniform spatial grid for finding shell elements near a point.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using System.Globalization;
using MIBEZO.Analysis;
using MIBEZO.Core.Model;
using ETABSv1;
namespace MIBEZO
{
    internal partial class AnalysisModel
    {
        private double cbWScale = 1.0;
        private int cbMech0 = -1;
        private int tcLastPat = -1;
        private MainForm F = MainForm.TryGetMainForm();
        int Nwk = 0;
        double ShellAnalyse = 0.0;
        int rounding = AmsDraw.rounding;
        int itIsBeamAnalysis = 0;
        double Mtotalx =0, Mtotaly = 0, Mtotalz = 0, Mtotalxx = 0, Mtotalyy = 0, Mtotalzz = 0;
        double[] Baseshear_D = new double[6];
        int EslLoadReadPattern = -1;

        /// <summary>
        /// The frame count is read once, when the instance is constructed, so the size is fixed
        /// then. The extra slot allows indexing from 1 up to that count.
        /// </summary>
        int[] FrameElementreleaseI = new int[StructuralModelAnalysisBridge.GetFrameCount() + 1];
        int[] FrameElementreleaseJ = new int[StructuralModelAnalysisBridge.GetFrameCount() + 1];
        /// <summary>
        /// Every joint array has 50000 rows regardless of the model size. Each [50000, 100] double
        /// array below is 5,000,000 doubles, about 40 MB. The thirteen double arrays plus JointBeam
        /// come to roughly 540 MB per instance.
        /// </summary>
        int[] JointType = new int[50000];
        double[] JointXReal = new double[50000];  // to find the joint location in global coordinates
        double[] JointYReal = new double[50000];
        double[] JointZReal = new double[50000];
        double[,] JointPowerX = new double[50000, 100]; // sometimes referred as U1
        double[,] JointPowerY = new double[50000, 100]; //  U2
        double[,] JointPowerZ = new double[50000, 100]; //  U3 vertical
        double[,] JointPowerZs = new double[50000, 100]; //  U3  vertical for snubber springs
        double[,] JointMomentXX = new double[50000, 100]; // R1
        double[,] JointMomentYY = new double[50000, 100]; // R2
        double[,] JointMomentZZ = new double[50000, 100]; // R3

        double[,] JointTranslationX = new double[50000, 100];    // D1
        double[,] JointTranslationY = new double[50000, 100];    // D2
        double[,] JointTranslationZ = new double[50000, 100];    // D3
        double[,] JointRotationX = new double[50000, 100];       // R1
        double[,] JointRotationY = new double[50000, 100];       // R2
        double[,] JointRotationZ = new double[50000, 100];       // R3

        int[] JointOrder = new int[50000]; //  Joint Order
        int[] JointSpring = new int[50000];
        /* Global restraints */
        int[] JointFixX = new int[50000];   // Global x fixation
        int[] JointFixY = new int[50000];   // Global y fixation
        int[] JointFixZ = new int[50000];   // Global z fixation
        int[] JointFixRX = new int[50000];  // Global XX fixation
        int[] JointFixRY = new int[50000];  // Global YY fixation
        int[] JointFixRZ = new int[50000];  // Global ZZ fixation
        /* Joint local axes */
        int[] JointLocalAxesMode = new int[50000];   // local axes mode
        double[] JointLocalAngleX = new double[50000]; // local axis1 angle
        double[] JointLocalAngleY = new double[50000]; // local axis2 angle
        double[] JointLocalAngleZ = new double[50000]; // local axis3 angle
        int[] JointBeamConnectionN = new int[50000];
        int[,] JointBeam = new int[50000, 100];
        int[] JointDiaphindex = new int[50000];
        int[] JointMassindex = new int[50000];

        /// <summary>
        /// These are static, so every AnalysisModel instance reads and writes the same two values.
        /// </summary>
        public static int BandWidth1 = 0, BandWidth2 = 0;
        private readonly List<string> preAnalysisWarnings = new List<string>();

        private bool pushOverStiffnessDirty = true;

        double startvalue = 0;
        int ReactSupportDispPattern = -1;

        /// <summary>
        /// The three caches are keyed by element number. The fields are readonly, but their
        /// contents can still be added to and cleared.
        /// </summary>
        private readonly Dictionary<int, double[]> RLElem = new Dictionary<int, double[]>();
        private readonly Dictionary<int, RLFefData> RLFef = new Dictionary<int, RLFefData>();
        private readonly Dictionary<int, FrameLocalStiffness.GapChain> RLChain = new Dictionary<int, FrameLocalStiffness.GapChain>();
        private int divBBoxShell = -1;
        private readonly List<SpanDefReplay> spanDefReplay = new List<SpanDefReplay>();

        int _rsCase = -1;
        int _rsDirectional = -1;

        /// <summary>
        /// The invariant culture keeps number text, such as decimal points, the same on every
        /// machine locale.
        /// </summary>
        private static readonly CultureInfo cbCi = CultureInfo.InvariantCulture;
        private static readonly string[] TcGuiFrameKeys = new string[] { "ResultValue1", "ResultValue2", "ResultValue3", "ResultValue4", "ResultValue5", "ResultValue6", "ResultValue7", "ResultValue8", "ResultValue9", "ResultValue7L", "ResultValue8L", "ResultValue9L" };
        private static readonly string[] TcGuiGlobalKeys = new string[] { "UDispAllPattern", "UDispAllPattern_Shell", "PNodeReactions" };
        /// <summary>
        /// The path is in the user's temp folder and is the same for every instance and every run.
        /// </summary>
        private static readonly string DiagPath = Path.Combine(Path.GetTempPath(), "AMS_analysis_diag.txt");
        /// <summary>
        /// All of these static fields are process-wide, so a value set during one instance's run is
        /// what any other instance sees next.
        /// </summary>
        public static bool LastPDeltaConverged = true;
        public static string LastPDeltaWarning = "";
        public static bool LastStiffnessFactorizationOk = true;
        public static readonly List<int> LastReleaseCondensationElements = new List<int>();
        public static bool RigidLinkPDeltaShearUndeformed = true;
        public static bool RigidLinkPDeltaArmKg = true;
        public static bool RigidLinkPDeltaBow = true;
        public static bool RigidLinkPDelta = true;
        public static bool RigidLinkRequested = true;
        private static bool RLLegacyForced = false;
        public static bool RigidLinkGapHinge = true;
        public static bool RigidLinkRigidGap = true;
        public static bool RigidLinkNodeAtOffset = false;

        // Returns the joint closest to the given point, or -1 when no joint coordinates are available.
        private int FindNearestJoint(double tx, double ty, double tz)
        {
            // Both the -1 start value and the 1e+99 sentinel are returned as -1 when the loop adds
            // nothing, for example when JointNumber is below 1.
            int nearest = -1;
            double bestDistSq = 1e+99;
            if (JointXReal == null || JointYReal == null || JointZReal == null)
                return -1;
            // Joints are numbered from 1. The array length bound stops the scan at the allocated
            // capacity even if JointNumber is larger.
            for (int j = 1; j <= JointNumber && j < JointXReal.Length; j++)
            {
                double dx = JointXReal[j] - tx;
                double dy = JointYReal[j] - ty;
                double dz = JointZReal[j] - tz;
                // Squared distance ranks the joints the same way true distance does, without a
                // square root. From the origin, a joint at (3,4,0) scores 25 and one at (1,1,1)
                // scores 3, so the second one wins.
                double distSq = dx * dx + dy * dy + dz * dz;
                // The strict comparison keeps the lower-numbered joint when two joints are equally
                // close.
                if (distSq < bestDistSq)
                {
                    bestDistSq = distSq;
                    nearest = j;
                }
            }
            return nearest;
        }

        /// <summary>
        /// This is a plain record with public mutable fields and no behavior. It holds two pairs of
        /// end identifiers and per-segment numbers, with W0 and W kept side by side.
        /// </summary>
        private sealed class CbEl
        {
            public int Cable;
            public int JI;
            public int JJ;
            public int NI;
            public int NJ;
            public double L0;
            public double EA;
            public double W0;
            public double W;
        }

        /// <summary>
        /// An owner object, a reflected field, and two Array references are enough to set that
        /// field on that owner to either array through FieldInfo.SetValue.
        /// </summary>
        private sealed class TcArrBk
        {
            public object Owner;
            public FieldInfo F;
            public Array Orig;
            public Array Copy;
        }

        /// <summary>
        /// Wraps a StreamReader so a parser can return lines it read but did not consume. Pushed
        /// lines are served before any new line from the stream.
        /// </summary>
        private sealed class PushBackLineReader
        {
            private readonly StreamReader _r;
            private readonly Stack<string> _back = new Stack<string>();

            public PushBackLineReader(StreamReader r)
            {
                _r = r;
            }

            public string ReadLine()
            {
                // A stack serves pushed lines in reverse order. Pushing "a" and then "b" makes the
                // next two reads return "b" and then "a".
                return _back.Count > 0 ? _back.Pop() : _r.ReadLine();
            }

            public void PushBack(string line)
            {
                // Null from the end of the stream is not stored, so the next ReadLine goes back to
                // the stream and returns null again.
                if (line != null)
                    _back.Push(line);
            }

            public void Close()
            {
                // Only the underlying reader is closed. Lines still on the stack stay there.
                _r.Close();
            }
        }

        /// <summary>
        /// Tot, G1Tot and G2Tot start as twelve zeros. The 101-slot jagged arrays start with every
        /// row null until it is assigned. The other arrays stay null until they are set.
        /// </summary>
        private sealed class RLFefData
        {
            public double[] AxDI;
            public double[] AxDJ;
            public double[] AxPI;
            public double[] AxPJ;
            public bool AxOk;
            public bool TotApplied;
            public bool ResApplied;
            public double Lp;
            public double[] D1;
            public double[] D2;
            public double[] V1;
            public double[] V2;
            public double[] D3;
            public double[] D4;
            public double[] V3;
            public double[] V4;
            public double[] PD;
            public double[] PV;
            public double[][] FD = new double[101][];
            public double[][] FP = new double[101][];
            public double[] Tot = new double[12];
            public double[][] FG1 = new double[101][];
            public double[][] FG2 = new double[101][];
            public double[][] PG1 = new double[101][];
            public double[][] PG2 = new double[101][];
            public double[] G1Tot = new double[12];
            public double[] G2Tot = new double[12];
            /// <summary>
            /// K_II^{-1}·f_I of the gap chain for the combined loads, kept for the internal DOF
            /// recovery in GapChain.Expand.
            /// </summary>
            public double[] UILoad;
        }

        /// <summary>
        /// Captures every argument of SpanLoadStationDeflectionFix so the call can be made later.
        /// The arrays are stored by reference, not copied, so any change to them before Apply is
        /// seen by the replayed call.
        /// </summary>
        private sealed class SpanDefReplay
        {
            private readonly int k;
            private readonly int nsh;
            private readonly double[] spnXe;
            private readonly double[] spnX2;
            private readonly double[] ul;
            private readonly bool[] spnOK;
            private readonly double spnLe;
            private readonly double n2x;
            private readonly double n2y;
            private readonly double n2z;
            private readonly double n3x;
            private readonly double n3y;
            private readonly double n3z;

            public SpanDefReplay(int k, int nsh, double[] xe, double[] x2, bool[] ok, double le, double[] u, double n2x, double n2y, double n2z, double n3x, double n3y, double n3z)
            {
                this.k = k;
                this.nsh = nsh;
                spnXe = xe;
                spnX2 = x2;
                spnOK = ok;
                spnLe = le;
                ul = u;
                this.n2x = n2x;
                this.n2y = n2y;
                this.n2z = n2z;
                this.n3x = n3x;
                this.n3y = n3y;
                this.n3z = n3z;
            }

            public void Apply(AnalysisModel m)
            {
                // The target model is passed in, so a replay can run against any AnalysisModel,
                // not only the one that recorded it.
                m.SpanLoadStationDeflectionFix(k, nsh, spnXe, spnX2, spnOK, spnLe, ul, n2x, n2y, n2z, n3x, n3y, n3z);
            }
        }

        /// <summary>
        /// Nothing here is allocated. Each array field stays null until a caller assigns it.
        /// </summary>
        private sealed class RsDirSnap
        {
            public double[,,] JD;
            public double[,,] JDD;
            public double[,,] JR;
            public double[,,] FD1;
            public double[,,] FD2;
            public double[,,] FD3;
            public double[,,] FD4;
            public double[,,] FD5;
            public double[,,] FD6;
            public double[,,] FD7;
            public double[,,] FD8;
            public double[,,] FD9;
            public double[,,] FD7L;
            public double[,,] FD8L;
            public double[,,] FD9L;
            public double[,] PT;
            public double[,] VxT;
            public double[,] VyT;
            public double[,] TT;
            public double[,] MxT;
            public double[,] MyT;
            public double[,] PB;
            public double[,] VxB;
            public double[,] VyB;
            public double[,] TB;
            public double[,] MxB;
            public double[,] MyB;
        }

        /// <summary>
        /// The grid reads Min and Max at indices 0 to 2, so both arrays need three entries per
        /// element.
        /// </summary>
        private sealed class ShellElementGeom
        {
            public int El;
            public int[] Nodes;
            public double[][] Xyz;
            public double NormalTol;
            public bool AutoEdge;
            public double[] Min;
            public double[] Max;
        }

        // Uniform spatial hash of shell element bounding boxes; cell size is the median element extent.
        private sealed class ShellElementGrid
        {
            private readonly double _h;
            private readonly Dictionary<long, List<ShellElementGeom>> _cells = new Dictionary<long, List<ShellElementGeom>>();

            public ShellElementGrid(List<ShellElementGeom> elems)
            {
                // An element's size is its largest bounding-box side.
                List<double> sizes = new List<double>(elems.Count);
                foreach (ShellElementGeom el in elems)
                    sizes.Add(Math.Max(el.Max[0] - el.Min[0], Math.Max(el.Max[1] - el.Min[1], el.Max[2] - el.Min[2])));
                sizes.Sort();
                // The cell size is the median size, taking the upper middle for even counts. Sizes
                // 0.2, 1.0 and 3.0 give 1.0. The 0.05 floor stops degenerate, zero-extent elements
                // from producing a zero divisor in Cell. An empty list falls back to 1.0.
                _h = sizes.Count > 0 ? Math.Max(sizes[sizes.Count / 2], 0.05) : 1.0;

                foreach (ShellElementGeom el in elems)
                {
                    long x0 = Cell(el.Min[0]), x1 = Cell(el.Max[0]);
                    long y0 = Cell(el.Min[1]), y1 = Cell(el.Max[1]);
                    long z0 = Cell(el.Min[2]), z1 = Cell(el.Max[2]);
                    // An element is added to every cell its box overlaps, so one element can
                    // appear in many lists. A 10 by 10 by 0 box from the origin with a cell size
                    // of 1 fills 11 × 11 × 1 = 121 cells.
                    for (long ix = x0; ix <= x1; ix++)
                    {
                        for (long iy = y0; iy <= y1; iy++)
                        {
                            for (long iz = z0; iz <= z1; iz++)
                            {
                                long key = Key(ix, iy, iz);
                                List<ShellElementGeom> cell;
                                if (!_cells.TryGetValue(key, out cell))
                                {
                                    cell = new List<ShellElementGeom>();
                                    _cells[key] = cell;
                                }
                                cell.Add(el);
                            }
                        }
                    }
                }
            }

            private long Cell(double v)
            {
                // Floor, not truncation, sends negative coordinates to the cell below. With a cell
                // size of 1, -0.3 maps to -1, not 0.
                return (long)Math.Floor(v / _h);
            }

            private static long Key(long i, long j, long k)
            {
                // Each index is masked to 21 bits and packed into one long. Negative indices wrap
                // into that 21-bit range. Indices that differ by 2097152 share a key, which only
                // adds extra candidates to a cell.
                return (i & 2097151L) << 42 | (j & 2097151L) << 21 | (k & 2097151L);
            }

            /// <summary>
            /// Only the single cell containing the point is returned, as the grid's own list. Its
            /// elements are candidates whose boxes reach that cell, so callers still test
            /// containment. An empty cell yields null rather than an empty list.
            /// </summary>
            public List<ShellElementGeom> Query(double x, double y, double z)
            {
                List<ShellElementGeom> cell;
                return _cells.TryGetValue(Key(Cell(x), Cell(y), Cell(z)), out cell) ? cell : null;
            }
        }

        /// <summary>
        /// This is a struct, so copying it copies the three references, not the arrays they point
        /// to.
        /// </summary>
        private struct ShellPointHost
        {
            public ShellElementGeom Elem;
            public double[] Weights;
            public double[] Offset;
        }
    }
}
