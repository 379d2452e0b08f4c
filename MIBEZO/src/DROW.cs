/*
 * Projects stair elements from world coordinates onto the 2D drawing and turns them into polygon
 * faces appended to the class's shared face arrays. CalculatStairPoints3d sends each stair point
 * and its four sub-corners through AmsDraw.Get3DCoordinate, which returns its result in
 * AmsDraw.Xint and AmsDraw.Yint, and stores the screen coordinates on the element.
 * CalculateStairFaces3d reads those stored sub-corner coordinates, so the points pass must run
 * first for the current view. It then appends one quadrilateral per step, plus an offset copy and
 * four side walls when extruded shells are on, advancing the shared FaceNumber counter for every
 * face.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using Tao.OpenGl;
using MIBEZO.Classes;
using MIBEZO.Classes.View3D;

namespace MIBEZO
{ partial class DROWcls
        {

        /// <summary>
        /// Fills PointX3d/PointY3d and PointX3dsub/PointY3dsub for each qualifying stair element by
        /// projecting the matching world-space R arrays one point at a time. Nothing is returned;
        /// the projected values live on the elements for later face building.
        /// </summary>
        public void CalculatStairPoints3d()
        {



            MainForm FF;


            // F is copied into a local typed as MainForm, and every element access below goes
            // through it.
            FF = F;


            // The whole pass is skipped unless NotInVeiwST is 0, so the element arrays keep
            // whatever screen coordinates they held before.
            if (Myglobals.NotInVeiwST == 0)
            {
                // Stair elements are indexed from 1 to Stair.Number inclusive, so slot 0 of
                // StairElement is never touched.
                for (int i = 1; i <= Stair.Number; ++i)
                {

                    // Only elements whose Visible field is 0 are projected; any other value leaves
                    // that element's screen coordinates unchanged.
                    if (FF.StairElement[i].Visible == 0)
                    {


                        {
                            // Points also run from 1 to PointNumbers inclusive; a count of 0
                            // projects nothing for that element.
                            for (int j = 1; j <= FF.StairElement[i].PointNumbers; ++j)
                            {
                                {
                                    double PX, PY, PZ;
                                    PX = FF.StairElement[i].PointXR[j];
                                    PY = FF.StairElement[i].PointYR[j];
                                    PZ = FF.StairElement[i].PointZR[j];
                                    // Get3DCoordinate reports through the shared AmsDraw.Xint and
                                    // Yint fields, so they must be read straight after each call,
                                    // before the next projection overwrites them.
                                    AmsDraw.Get3DCoordinate(PX, PY, PZ);
                                    FF.StairElement[i].PointX3d[j] = AmsDraw.Xint;
                                    FF.StairElement[i].PointY3d[j] = AmsDraw.Yint;
                                    // Each point carries exactly four sub-corners in the second
                                    // dimension, indexed 1 to 4, and each one is projected the
                                    // same way as the point itself.
                                    for (int k = 1; k <= 4; ++k)
                                    {
                                        PX = FF.StairElement[i].PointX3dsubR[j, k];
                                        PY = FF.StairElement[i].PointY3dsubR[j, k];
                                        PZ = FF.StairElement[i].PointZ3dsubR[j, k];
                                        AmsDraw.Get3DCoordinate(PX, PY, PZ);
                                        FF.StairElement[i].PointX3dsub[j, k] = AmsDraw.Xint;
                                        FF.StairElement[i].PointY3dsub[j, k] = AmsDraw.Yint;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return;
        }
        /// <summary>
        /// Appends faces to the shared arrays (FaceP3D, FaceMember, DistanceP0, FacePNumbers,
        /// FaceShellType, FaceIsSelected) at the index FaceNumber, which it increments before each
        /// write. It works from the screen coordinates already stored by CalculatStairPoints3d, and
        /// from the world coordinates for distances and extrusion.
        /// </summary>
        public void CalculateStairFaces3d()
        {

            MainForm FF;


            FF = F;

            if (Myglobals.NotInVeiwST == 0)
            {
                // Faces are built only when both NotInVeiwST and Frame.ShowPower are 0; otherwise
                // FaceNumber and the face arrays are left as they were.
                if (Frame.ShowPower == 0)
                {
                    for (int i = 1; i <= Stair.Number; ++i)


                        if (FF.StairElement[i].Visible == 0)
                        {

                            int N = 4;
                            // One face is built between each pair of consecutive points, so the
                            // loop stops at PointNumbers - 1. For example, 5 points give 4 step
                            // faces, while 0 or 1 point gives none.
                            for (int j = 1; j <= (FF.StairElement[i].PointNumbers) - 1; ++j)
                            {

                                int X1 = FF.StairElement[i].PointX3dsub[j, 1], Y1 = FF.StairElement[i].PointY3dsub[j, 1];
                                int X2 = FF.StairElement[i].PointX3dsub[j, 2], Y2 = FF.StairElement[i].PointY3dsub[j, 2];
                                int X3 = FF.StairElement[i].PointX3dsub[j, 3], Y3 = FF.StairElement[i].PointY3dsub[j, 3];
                                int X4 = FF.StairElement[i].PointX3dsub[j, 4], Y4 = FF.StairElement[i].PointY3dsub[j, 4];
                                // The increment comes first, so after each block FaceNumber is the
                                // index of the last face written, and the next caller continues
                                // from there.
                                FaceNumber = FaceNumber + 1;
                                FaceMember[FaceNumber] = i;                                       // record parent element for this face
                                FaceP3D[FaceNumber, 1].X = X1;
                                FaceP3D[FaceNumber, 1].Y = Y1;
                                FaceP3D[FaceNumber, 2].X = X2;
                                FaceP3D[FaceNumber, 2].Y = Y2;
                                FaceP3D[FaceNumber, 3].X = X3;
                                FaceP3D[FaceNumber, 3].Y = Y3;
                                FaceP3D[FaceNumber, 4].X = X4;
                                FaceP3D[FaceNumber, 4].Y = Y4;
                                // Slot 5 repeats corner 1 so the stored outline is closed for
                                // polygon drawing of the N = 4 corners.
                                FaceP3D[FaceNumber, 5] = FaceP3D[FaceNumber, 1];
                                // CalculateSurfaceDistance leaves its result in the Distance
                                // field, which the next line reads. Storing its negated absolute
                                // value makes every DistanceP0 entry zero or below.
                                CalculateSurfaceDistance(FF.StairElement[i].PointX3dsubR[j, 1], FF.StairElement[i].PointY3dsubR[j, 1], FF.StairElement[i].PointZ3dsubR[j, 1], FF.StairElement[i].PointX3dsubR[j, 2], FF.StairElement[i].PointY3dsubR[j, 2], FF.StairElement[i].PointZ3dsubR[j, 2], FF.StairElement[i].PointX3dsubR[j, 3], FF.StairElement[i].PointY3dsubR[j, 3], FF.StairElement[i].PointZ3dsubR[j, 3], FF.StairElement[i].PointX3dsubR[j, 4], FF.StairElement[i].PointY3dsubR[j, 4], FF.StairElement[i].PointZ3dsubR[j, 4]);
                                DistanceP0[FaceNumber] = -System.Math.Abs(Distance);
                                FacePNumbers[FaceNumber] = N;
                                // Shell type 7 is used for every stair face in this method: the
                                // base face, the offset face and the side walls.
                                FaceShellType[FaceNumber] = 7;
                                FaceIsSelected[FaceNumber] = FF.StairElement[i].Selected;
                                // Per-vertex depths are stamped from world coordinates only for
                                // the base face. The lambdas map a corner index k from 1 to N to
                                // the world X, Y and Z of sub-corner k of point j.
                                MIBEZO.Classes.View3D.View3DFaceBuffers.Shared.StampVertexDepthsFromWorld(
                                    FaceNumber,
                                    N,
                                    k => FF.StairElement[i].PointX3dsubR[j, k],
                                    k => FF.StairElement[i].PointY3dsubR[j, k],
                                    k => FF.StairElement[i].PointZ3dsubR[j, k]);



                                // Stair Extruded

                                if (Myglobals.TahreekMaskat3d == 0 & Myglobals.ExtrudedShell ==
                                    1)                 // صفحه سازی
                                {

                                    {



                                        // D is the extrusion depth taken from the element's
                                        // section. If the lookup fails or gives null, D stays 0
                                        // and the offset face lands on the base face.
                                        double D = 0;
                                        if (Core.Model.StairSectionStoreAccess.TryGet(FF.StairElement[i].Section, out var SS) && SS != null)
                                        {
                                            D = SS.D;
                                        }

                                        // The arrays are sized N + 2 but used from index 1 to N,
                                        // which keeps the code's 1-based corner numbering.
                                        Point[] P = new Point[N + 2];
                                        Point[] P2 = new Point[N + 2];
                                        double[] XK = new double[N + 2];
                                        double[] YK = new double[N + 2];
                                        double[] ZK = new double[N + 2];
                                        double[] XN = new double[N + 2];
                                        double[] YN = new double[N + 2];
                                        double[] ZN = new double[N + 2];
                                        double[] PX = new double[N + 2];
                                        double[] PY = new double[N + 2];
                                        double[] PZ = new double[N + 2];


                                        {

                                            // The first three world corners of the base quad
                                            // define the plane used for the extrusion direction.
                                            double X, Y, Z, X2R, Y2R, Z2R;
                                            X = FF.StairElement[i].PointX3dsubR[j, 1];
                                            Y = FF.StairElement[i].PointY3dsubR[j, 1];
                                            Z = FF.StairElement[i].PointZ3dsubR[j, 1];
                                            X2R = FF.StairElement[i].PointX3dsubR[j, 2];
                                            Y2R = FF.StairElement[i].PointY3dsubR[j, 2];
                                            Z2R = FF.StairElement[i].PointZ3dsubR[j, 2];
                                            double X3R, Y3R, Z3R;
                                            X3R = FF.StairElement[i].PointX3dsubR[j, 3];
                                            Y3R = FF.StairElement[i].PointY3dsubR[j, 3];
                                            Z3R = FF.StairElement[i].PointZ3dsubR[j, 3];

                                            double DX, DY, DZ;
                                            DX = X3R - X;
                                            DY = Y3R - Y;
                                            DZ = Z3R - Z;
                                            double M = 0;
                                            if (DX != 0) M = (X2R - X) / DX;
                                            if (DY != 0) M = (Y2R - Y) / DY;
                                            if (DZ != 0) M = (Z2R - Z) / DZ;
                                            // The edge vectors from corner 1 to corners 2 and 3
                                            // are crossed to give the plane normal (A, B, C). For
                                            // example, corners (0,0,0), (1,0,0) and (0,1,0) give A
                                            // = 0, B = 0 and C = 1.
                                            double PX1, PY1, PX2, PY2, PZ2, PZ1;
                                            PX1 = X2R - X;
                                            PX2 = X3R - X;
                                            PY1 = Y2R - Y;
                                            PY2 = Y3R - Y;
                                            PZ1 = Z2R - Z;
                                            PZ2 = Z3R - Z;
                                            double A;
                                            A = PY1 * PZ2 - PY2 * PZ1;
                                            double B;
                                            B = PZ1 * PX2 - PX1 * PZ2;
                                            double C;
                                            C = PX1 * PY2 - PY1 * PX2;
                                            double D2;
                                            D2 = -A * X - B * Y - C * Z;

                                            double M1 = 0;

                                            // M1 is still 0 here, so XK, YK and ZK are plain
                                            // copies of the base corners, used as the near edge of
                                            // the side walls.
                                            for (int k = 1; k <= N; ++k)
                                            {

                                                X = FF.StairElement[i].PointX3dsubR[j, k];
                                                Y = FF.StairElement[i].PointY3dsubR[j, k];
                                                Z = FF.StairElement[i].PointZ3dsubR[j, k];
                                                XK[k] = X + A * M1;
                                                YK[k] = Y + B * M1;
                                                ZK[k] = Z + C * M1;
                                            }


                                            // Dividing by the normal's length scales (A, B, C) to
                                            // a vector of length D pointing against the normal.
                                            // With normal (0, 0, 2) and D = 0.2, M1 = -0.1 and
                                            // each corner moves by (0, 0, -0.2).
                                            M1 = -D / (Math.Sqrt(Math.Pow(A, 2) + Math.Pow(B, 2) + Math.Pow(C, 2)));
                                            for (int k = 1; k <= N; ++k)
                                            {

                                                X = FF.StairElement[i].PointX3dsubR[j, k];
                                                Y = FF.StairElement[i].PointY3dsubR[j, k];
                                                Z = FF.StairElement[i].PointZ3dsubR[j, k];
                                                XN[k] = X + A * M1;
                                                YN[k] = Y + B * M1;
                                                ZN[k] = Z + C * M1;
                                            }

                                            // The shifted corners XN, YN and ZN are projected and
                                            // stored as a second quad, the far face of the
                                            // extruded slab.
                                            FaceNumber = FaceNumber + 1;
                                            FaceMember[FaceNumber] = i;                                       // record parent element for this face
                                            AmsDraw.Get3DCoordinate(XN[1], YN[1], ZN[1]);
                                            FaceP3D[FaceNumber, 1].X = AmsDraw.Xint;
                                            FaceP3D[FaceNumber, 1].Y = AmsDraw.Yint;
                                            AmsDraw.Get3DCoordinate(XN[2], YN[2], ZN[2]);
                                            FaceP3D[FaceNumber, 2].X = AmsDraw.Xint;
                                            FaceP3D[FaceNumber, 2].Y = AmsDraw.Yint;
                                            AmsDraw.Get3DCoordinate(XN[3], YN[3], ZN[3]);
                                            FaceP3D[FaceNumber, 3].X = AmsDraw.Xint;
                                            FaceP3D[FaceNumber, 3].Y = AmsDraw.Yint;
                                            AmsDraw.Get3DCoordinate(XN[4], YN[4], ZN[4]);
                                            FaceP3D[FaceNumber, 4].X = AmsDraw.Xint;
                                            FaceP3D[FaceNumber, 4].Y = AmsDraw.Yint;
                                            FaceP3D[FaceNumber, 5] = FaceP3D[FaceNumber, 1];
                                            // The distance for the far face is computed from the
                                            // shifted world corners, so it differs from the base
                                            // face's value whenever D is not 0.
                                            CalculateSurfaceDistance(XN[1], YN[1], ZN[1], XN[2], YN[2], ZN[2], XN[3], YN[3], ZN[3], XN[4], YN[4], ZN[4]);
                                            DistanceP0[FaceNumber] = -System.Math.Abs(Distance);
                                            FacePNumbers[FaceNumber] = N;
                                            FaceShellType[FaceNumber] = 7;
                                            FaceIsSelected[FaceNumber] = FF.StairElement[i].Selected;
                                            // Each of the N edges becomes a side wall whose
                                            // corners are, in order, near k, near k + 1, far k + 1
                                            // and far k, joining the base face to the far face.
                                            for (int k = 1; k <= N; ++k)
                                            {
                                                PX[1] = XK[k];
                                                PY[1] = YK[k];
                                                PZ[1] = ZK[k];
                                                PX[4] = XN[k];
                                                PY[4] = YN[k];
                                                PZ[4] = ZN[k];
                                                // The last edge wraps back to corner 1. With N = 4,
                                                // the wall for k = 4 joins corners 4 and 1.
                                                if (k != N)
                                                {
                                                    PX[2] = XK[k + 1];
                                                    PY[2] = YK[k + 1];
                                                    PZ[2] = ZK[k + 1];
                                                    PX[3] = XN[k + 1];
                                                    PY[3] = YN[k + 1];
                                                    PZ[3] = ZN[k + 1];
                                                }
                                                else
                                                {
                                                    PX[2] = XK[1];
                                                    PY[2] = YK[1];
                                                    PZ[2] = ZK[1];
                                                    PX[3] = XN[1];
                                                    PY[3] = YN[1];
                                                    PZ[3] = ZN[1];
                                                }

                                                // With extrusion on, each step adds six faces in
                                                // total: the base, the far face and four walls. For
                                                // example, 3 points give 2 steps and 12 faces.
                                                FaceNumber = FaceNumber + 1;
                                                FaceMember[FaceNumber] = i;                                       // record parent element for this face
                                                AmsDraw.Get3DCoordinate(PX[1], PY[1], PZ[1]);
                                                FaceP3D[FaceNumber, 1].X = AmsDraw.Xint;
                                                FaceP3D[FaceNumber, 1].Y = AmsDraw.Yint;
                                                AmsDraw.Get3DCoordinate(PX[2], PY[2], PZ[2]);
                                                FaceP3D[FaceNumber, 2].X = AmsDraw.Xint;
                                                FaceP3D[FaceNumber, 2].Y = AmsDraw.Yint;
                                                AmsDraw.Get3DCoordinate(PX[3], PY[3], PZ[3]);
                                                FaceP3D[FaceNumber, 3].X = AmsDraw.Xint;
                                                FaceP3D[FaceNumber, 3].Y = AmsDraw.Yint;
                                                AmsDraw.Get3DCoordinate(PX[4], PY[4], PZ[4]);
                                                FaceP3D[FaceNumber, 4].X = AmsDraw.Xint;
                                                FaceP3D[FaceNumber, 4].Y = AmsDraw.Yint;
                                                FaceP3D[FaceNumber, 5] = FaceP3D[FaceNumber, 1];
                                                CalculateSurfaceDistance(PX[1], PY[1], PZ[1], PX[2], PY[2], PZ[2], PX[3], PY[3], PZ[3], PX[4], PY[4], PZ[4]);
                                                DistanceP0[FaceNumber] = -System.Math.Abs(Distance);
                                                FacePNumbers[FaceNumber] = N;
                                                FaceShellType[FaceNumber] = 7;
                                                FaceIsSelected[FaceNumber] = FF.StairElement[i].Selected;
                                            }

                                        }


                                    }
                                }












                            }

                        }




                }
            }
            // All output is left in the shared face arrays and in FaceNumber; nothing is returned.
            return;
        }

    }
}
