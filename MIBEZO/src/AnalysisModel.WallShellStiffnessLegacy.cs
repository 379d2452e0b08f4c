/*
 * Builds a 24×24 stiffness matrix for every quadrilateral wall shell element and stores it twice:
 * in element axes in shellkLocal and rotated in shellkglobal, indexed by a running element number
 * across all walls. Shape-function derivatives, side-function derivatives and bubble terms are
 * tabulated once at the 2×2 Gauss points. Then, wall by wall, a 3×3 rotation is built from the
 * wall's axes 1 and 3. For each of the wall's ElementNo elements the quad is treated as a
 * rectangle and given a membrane-with-drilling stiffness plus a rank-one rotation penalty, and a
 * plate stiffness from bending and edge-interpolated transverse shear; these are scattered into
 * six DOFs per node and rotated as Tᵀ·K·T. Every matrix product goes through MatrixMultiplication
 * and is read back from the shared MultiplyMatrix field, so each result is copied out or used as
 * the next call's input before another product is formed.
 */
using MIBEZO.Core.Model;
using System;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json;
using System.Windows.Forms.DataVisualization.Charting;
using Tao.OpenGl;



namespace MIBEZO
{
    partial class AnalysisModel
    {

        /// <summary>
        /// Takes no arguments and returns nothing. It reads PSNumber, ElementNo, PSnode, PSE,
        /// PSmue, PSt, CbPdTol and ShellMesh.Number, and replaces shellkLocal and shellkglobal.
        /// Element results go to a running index that starts at zero and grows across walls, so the
        /// total of ElementNo over all walls must not exceed ShellMesh.Number. If it does, the
        /// per-element arrays are indexed past their end and an IndexOutOfRangeException is thrown.
        /// </summary>
        void ShearWallAnalysis300()
        {

            // Direction vectors of the current wall's axes 1 and 3, taken as end-minus-start from
            // the bridge and overwritten on each pass of the wall loop.
            double axis1X = 0, axis1Y = 0, axis1Z = 0;
            double axis3X = 0, axis3Y = 0, axis3Z = 0;
            // Lengths used to turn the axis vectors and their cross products into the unit rows of
            // transform.
            double axis1Length = 0, normalLength = 0, inPlaneLength = 0;
            double normalX = 0, normalY = 0, normalZ = 0;
            double inPlaneX = 0, inPlaneY = 0, inPlaneZ = 0;

            // Fresh arrays on every call, so results from an earlier run do not survive. Each
            // element has 24 DOFs (4 nodes × 6), laid out per node as three translations at
            // 6n..6n+2 and three rotations at 6n+3..6n+5.
            shellkLocal = new double[ShellMesh.Number, 24, 24];
            shellkglobal = new double[ShellMesh.Number, 24, 24];

            // Rows are ξ and η and columns are local x and y, so jacobian[0,0] = ∂x/∂ξ and
            // jacobian[1,1] = ∂y/∂η.
            double[,] jacobian = new double[2, 2];
            double[,] jacobianInverse = new double[2, 2];
            // Row 0 holds ξ and row 1 holds η for the four integration points in the columns.
            double[,] gaussPoints = new double[2, 4];
            // Only the entries written below are nonzero. The normal-shear couplings [0,2], [1,2],
            // [2,0] and [2,1] stay at their allocated zero, giving an isotropic matrix.
            double[,] membraneD = new double[3, 3];

            // One 3×8 strain-displacement matrix per Gauss point. Columns 2n and 2n+1 hold node
            // n's u and v, and rows are εx, εy and γxy.
            double[,] membraneB1 = new double[3, 8];
            double[,] membraneB2 = new double[3, 8];
            double[,] membraneB3 = new double[3, 8];
            double[,] membraneB4 = new double[3, 8];

            // Transposes of the membraneB matrices, refilled for each element before the Bᵀ·D·B
            // products.
            double[,] membraneBT1 = new double[8, 3];
            double[,] membraneBT2 = new double[8, 3];
            double[,] membraneBT3 = new double[8, 3];
            double[,] membraneBT4 = new double[8, 3];

            // Per-point Bᵀ·D·B products, summed into membraneK with weight 1 each.
            double[,] membraneK1 = new double[8, 8];
            double[,] membraneK2 = new double[8, 8];
            double[,] membraneK3 = new double[8, 8];
            double[,] membraneK4 = new double[8, 8];

            // Per-element membrane stiffness without drilling rotations. It is placed into the
            // shell matrix only when membraneMode is 1 or 2.
            double[,,] membraneK = new double[ShellMesh.Number, 8, 8];

            // Strain-displacement matrices that include a drilling rotation. Columns 3n, 3n+1 and
            // 3n+2 are node n's u, v and in-plane rotation.
            double[,] drillB1 = new double[3, 12];
            double[,] drillB2 = new double[3, 12];
            double[,] drillB3 = new double[3, 12];
            double[,] drillB4 = new double[3, 12];

            double[,] drillBT1 = new double[12, 3];
            double[,] drillBT2 = new double[12, 3];
            double[,] drillBT3 = new double[12, 3];
            double[,] drillBT4 = new double[12, 3];

            double[,] drillK1 = new double[12, 12];
            double[,] drillK2 = new double[12, 12];
            double[,] drillK3 = new double[12, 12];
            double[,] drillK4 = new double[12, 12];
            // Per-element membrane stiffness with drilling DOFs, to which the rotation penalty is
            // added further down.
            double[,,] drillK = new double[ShellMesh.Number, 12, 12];

            // Rank-one penalty matrix, built as penaltyStiffness · rᵀ·r from the 1×12 row r.
            double[,] penaltyK = new double[12, 12];

            // The row r pairs each of the 12 membrane-drilling DOFs with a coefficient, and
            // penaltyColumn holds its transpose.
            double[,] penaltyRow = new double[1, 12];
            double[,] penaltyColumn = new double[12, 1];

            // Plate curvature matrices with three rows (κx, κy, κxy) and 12 columns. Columns 3n,
            // 3n+1 and 3n+2 are node n's w and its two plate rotations.
            double[,] bendingB1 = new double[3, 12];
            double[,] bendingB2 = new double[3, 12];
            double[,] bendingB3 = new double[3, 12];
            double[,] bendingB4 = new double[3, 12];

            double[,] bendingBT1 = new double[12, 3];
            double[,] bendingBT2 = new double[12, 3];
            double[,] bendingBT3 = new double[12, 3];
            double[,] bendingBT4 = new double[12, 3];

            // Transverse shear strain matrices with two rows, over the same 12 plate DOFs as the
            // bending matrices.
            double[,] shearB1 = new double[2, 12];
            double[,] shearB2 = new double[2, 12];
            double[,] shearB3 = new double[2, 12];
            double[,] shearB4 = new double[2, 12];

            double[,] shearBT1 = new double[12, 2];
            double[,] shearBT2 = new double[12, 2];
            double[,] shearBT3 = new double[12, 2];
            double[,] shearBT4 = new double[12, 2];

            // Per-point bending and shear products that are summed, times detJ, into plateK.
            double[,] bendingK1 = new double[12, 12];
            double[,] bendingK2 = new double[12, 12];
            double[,] bendingK3 = new double[12, 12];
            double[,] bendingK4 = new double[12, 12];
            double[,] shearK1 = new double[12, 12];
            double[,] shearK2 = new double[12, 12];
            double[,] shearK3 = new double[12, 12];
            double[,] shearK4 = new double[12, 12];
            // Per-element plate stiffness. Thickness is already inside bendingD (as t³) and shearD
            // (as t), so it is not applied again when summing.
            double[,,] plateK = new double[ShellMesh.Number, 12, 12];

            // Replaced for every element from the wall's PSE, PSmue and PSt.
            double[,] bendingD = new double[3, 3];

            double[,] shearD = new double[2, 2];

            // Block-diagonal rotation made of eight copies of the same 3×3 matrix, one for each
            // translation triple and each rotation triple of the four nodes.
            double[,] transform = new double[24, 24];
            double[,] transformT = new double[24, 24];
            // Two-dimensional copy of one element's shellkLocal slice, because
            // MatrixMultiplication is given 2-D arrays.
            double[,] localK = new double[24, 24];

            // These arrays hold references to the named per-point matrices. Loops can therefore
            // write by Gauss-point index, and the transposes that read membraneB1..4 by name see
            // the same data.
            double[][,] membraneB = { membraneB1, membraneB2, membraneB3, membraneB4 };
            double[][,] drillB = { drillB1, drillB2, drillB3, drillB4 };
            double[][,] bendingB = { bendingB1, bendingB2, bendingB3, bendingB4 };
            double[][,] shearB = { shearB1, shearB2, shearB3, shearB4 };

            // corner pair that carries the rotation terms of each node
            int[] nodeFirst = { 0, 0, 1, 2 };
            // Values are row indices into drillDXi, drillDEta, bubbleXi, bubbleEta and
            // drillWeights. Each row is tied to one element side: 0 for ξ=+1 (nodes 1–2), 1 for
            // η=−1, 2 for ξ=−1 and 3 for η=+1. Node 0 therefore uses sides 0 and 3, the two sides
            // that meet at it.
            int[] nodeSecond = { 3, 1, 2, 3 };

            // Each row is one node (or, for columns 2–3, one side) evaluated at the element centre
            // ξ=η=0. Columns 0 and 1 equal dN/dξ and dN/dη from the formulas below; for node 1
            // both are (1+0)/4 = 0.25. Columns 2 and 3 equal drillDXi and drillDEta there; for
            // side 0, (1−0²)/2 = 0.5 and −0·(1+0) = 0.
            double[,] drillWeights = new double[4, 4]
            {
                { 0.25, 0.25, 0.5, 0 },
                { 0.25, -0.25, 0, -0.5 },
                { -0.25, -0.25, -0.5, 0 },
                { -0.25, 0.25, 0, 0.5 }
            };

            // All three tables are indexed [node, Gauss point].
            double[,] dNdXi = new double[4, 4];
            double[,] dNdEta = new double[4, 4];
            double[,] shapeN = new double[4, 4];

            // Corner coordinates in the element's own plane, filled from the half sizes so the
            // element is a rectangle centred on the origin.
            double localX1 = 0;
            double localX2 = 0;
            double localX3 = 0;
            double localX4 = 0;
            double localY1 = 0;
            double localY2 = 0;
            double localY3 = 0;
            double localY4 = 0;
            double cornerU1 = 0;
            double cornerU2 = 0;
            double cornerU3 = 0;
            double cornerU4 = 0;
            double cornerV1 = 0;
            double cornerV2 = 0;
            double cornerV3 = 0;
            double cornerV4 = 0;

            // Side k runs from corner k to corner k+1, with side 4 closing back to corner 1.
            double sideLength1 = 0;
            double sideLength2 = 0;
            double sideLength3 = 0;
            double sideLength4 = 0;

            double sideAngle1 = 0;
            double sideAngle2 = 0;
            double sideAngle3 = 0;
            double sideAngle4 = 0;

            // Unit direction of each side as a cosine and sine, consumed by the drilling terms and
            // the transverse-shear edge interpolation.
            double sideCos1 = 0;
            double sideCos2 = 0;
            double sideCos3 = 0;
            double sideCos4 = 0;
            double sideSin1 = 0;
            double sideSin2 = 0;
            double sideSin3 = 0;
            double sideSin4 = 0;

            // Per-side tables at the Gauss points. The drill tables hold derivatives of the
            // quadratic side functions, and the bubble tables hold extra polynomial terms that
            // correct the drilling strain rows.
            double[,] bubbleXi;
            double[,] bubbleEta;
            double[,] drillDXi;
            double[,] drillDEta;
            // Number of elements in all earlier walls, so element numbers continue from one wall
            // to the next.
            int elementOffset;

            // Two-point Gauss–Legendre abscissae ±1/√3 in each direction, each with weight 1. The
            // point order (+,+), (+,−), (−,−), (−,+) follows the corner order, so point 0 lies
            // nearest node 1.
            gaussPoints[0, 0] = 0.577350269; gaussPoints[1, 0] = 0.577350269;
            gaussPoints[0, 1] = 0.577350269; gaussPoints[1, 1] = -0.577350269;
            gaussPoints[0, 2] = -0.577350269; gaussPoints[1, 2] = -0.577350269;
            gaussPoints[0, 3] = -0.577350269; gaussPoints[1, 3] = 0.577350269;

            // Bilinear shape functions and their parent derivatives at each Gauss point. They are
            // computed once because they depend only on the point, not on the element.
            int point = 0;
            while (point < 4)
            {
                // Node 1 sits at ξ=η=+1. At point 0 the four values are about 0.622, 0.167, 0.045
                // and 0.167, which sum to 1.
                shapeN[0, point] = (1 + gaussPoints[0, point]) * (1 + gaussPoints[1, point]) / 4;
                shapeN[1, point] = (1 + gaussPoints[0, point]) * (1 - gaussPoints[1, point]) / 4;
                shapeN[2, point] = (1 - gaussPoints[0, point]) * (1 - gaussPoints[1, point]) / 4;
                shapeN[3, point] = (1 - gaussPoints[0, point]) * (1 + gaussPoints[1, point]) / 4;

                // ∂N/∂ξ depends only on η. At point 0 (η≈0.577) it gives about 0.394, 0.106,
                // −0.106 and −0.394.
                dNdXi[0, point] = (1 + gaussPoints[1, point]) / 4;
                dNdXi[1, point] = (1 - gaussPoints[1, point]) / 4;
                dNdXi[2, point] = -(1 - gaussPoints[1, point]) / 4;
                dNdXi[3, point] = -(1 + gaussPoints[1, point]) / 4;

                // ∂N/∂η depends only on ξ, with signs that follow each node's η position.
                dNdEta[0, point] = (1 + gaussPoints[0, point]) / 4;
                dNdEta[1, point] = -(1 + gaussPoints[0, point]) / 4;
                dNdEta[2, point] = -(1 - gaussPoints[0, point]) / 4;
                dNdEta[3, point] = (1 - gaussPoints[0, point]) / 4;

                point += 1;
            }
            // Allocated once and reused for every element, since they depend only on the Gauss
            // point.
            bubbleXi = new double[4, 4];
            bubbleEta = new double[4, 4];
            drillDXi = new double[4, 4];
            drillDEta = new double[4, 4];


            int gauss = 0;
            while (gauss < 4)
            {
                // Row k is ∂/∂ξ of side k's quadratic function. Row 0 comes from (1+ξ)(1−η²)/2,
                // giving (1−η²)/2. At point 0 this is about 0.333, −0.244, −0.333 and −0.911.
                drillDXi[0, gauss] = (1 - Math.Pow(gaussPoints[1, gauss], 2)) / 2;
                drillDXi[1, gauss] = -gaussPoints[0, gauss] * (1 - gaussPoints[1, gauss]);
                drillDXi[2, gauss] = -(1 - Math.Pow(gaussPoints[1, gauss], 2)) / 2;
                drillDXi[3, gauss] = -gaussPoints[0, gauss] * (1 + gaussPoints[1, gauss]);

                // Matching ∂/∂η of the same four side functions. Row 0 is −η(1+ξ) and row 1 is
                // −(1−ξ²)/2.
                drillDEta[0, gauss] = -gaussPoints[1, gauss] * (1 + gaussPoints[0, gauss]);
                drillDEta[1, gauss] = -(1 - Math.Pow(gaussPoints[0, gauss], 2)) / 2;
                drillDEta[2, gauss] = -gaussPoints[1, gauss] * (1 - gaussPoints[0, gauss]);
                drillDEta[3, gauss] = (1 - Math.Pow(gaussPoints[0, gauss], 2)) / 2;

                // Bubble terms use the same row-per-side order. They are subtracted, scaled by
                // detJ, from the drilling entries of drillB.
                bubbleXi[0, gauss] = (gaussPoints[0, gauss] + Math.Pow(gaussPoints[0, gauss], 2) / 2) * (1 - Math.Pow(gaussPoints[1, gauss], 2)) / 2;
                bubbleXi[1, gauss] = (gaussPoints[0, gauss] - Math.Pow(gaussPoints[0, gauss], 3) / 3) * (1 - gaussPoints[1, gauss]) / 2;
                bubbleXi[2, gauss] = (gaussPoints[0, gauss] - Math.Pow(gaussPoints[0, gauss], 2) / 2) * (1 - Math.Pow(gaussPoints[1, gauss], 2)) / 2;
                bubbleXi[3, gauss] = (gaussPoints[0, gauss] - Math.Pow(gaussPoints[0, gauss], 3) / 3) * (1 + gaussPoints[1, gauss]) / 2;

                // η counterpart of bubbleXi, built the same way with the roles of ξ and η swapped.
                bubbleEta[0, gauss] = (gaussPoints[1, gauss] - Math.Pow(gaussPoints[1, gauss], 3) / 3) * (1 + gaussPoints[0, gauss]) / 2;
                bubbleEta[1, gauss] = (gaussPoints[1, gauss] - Math.Pow(gaussPoints[1, gauss], 2) / 2) * (1 - Math.Pow(gaussPoints[0, gauss], 2)) / 2;
                bubbleEta[2, gauss] = (gaussPoints[1, gauss] - Math.Pow(gaussPoints[1, gauss], 3) / 3) * (1 - gaussPoints[0, gauss]) / 2;
                bubbleEta[3, gauss] = (gaussPoints[1, gauss] + Math.Pow(gaussPoints[1, gauss], 2) / 2) * (1 - Math.Pow(gaussPoints[0, gauss], 2)) / 2;
                gauss += 1;
            }

            // Start of the running element index: the first wall's elements are numbered from
            // zero.
            elementOffset = 0;
            int wall = 0;
            // Every element of a wall shares that wall's rotation and material (PSE, PSmue, PSt),
            // so those are fetched once per wall.
            while (wall < PSNumber)
            {
                // The bridge takes a one-based wall number and an axis number, and each component
                // of axis 1 is its endpoint 2 minus endpoint 1.
                axis1X = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellAxisX2(wall + 1, 1) - MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellAxisX1(wall + 1, 1);
                axis1Y = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellAxisY2(wall + 1, 1) - MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellAxisY1(wall + 1, 1);
                axis1Z = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellAxisZ2(wall + 1, 1) - MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellAxisZ1(wall + 1, 1);

                // If axis 1 has zero length, the first rotation row becomes NaN through the
                // divisions below.
                axis1Length = (double)Math.Sqrt(Math.Pow(axis1X, 2) + Math.Pow(axis1Y, 2) + Math.Pow(axis1Z, 2));

                // Same end-minus-start vector for axis 3.
                axis3X = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellAxisX2(wall + 1, 3) - MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellAxisX1(wall + 1, 3);
                axis3Y = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellAxisY2(wall + 1, 3) - MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellAxisY1(wall + 1, 3);
                axis3Z = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellAxisZ2(wall + 1, 3) - MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellAxisZ1(wall + 1, 3);

                // Cross product axis3 × axis1, a vector perpendicular to both axes. If the two
                // axes are parallel it is zero, normalLength is zero, and the rows that divide by
                // it become NaN.
                normalX = axis3Y * axis1Z - axis3Z * axis1Y;
                normalY = -(axis3X * axis1Z - axis1X * axis3Z);
                normalZ = axis3X * axis1Y - axis1X * axis3Y;

                normalLength = (double)Math.Sqrt(Math.Pow(normalX, 2) + Math.Pow(normalY, 2) + Math.Pow(normalZ, 2));

                // Cross product of axis 1 with the unit vector above. This gives axis 3's
                // direction with any component along axis 1 removed, so the three rows are
                // mutually perpendicular.
                inPlaneX = axis1Y * normalZ / normalLength - axis1Z * normalY / normalLength;
                inPlaneY = -(axis1X * normalZ / normalLength - axis1Z * normalX / normalLength);
                inPlaneZ = axis1X * normalY / normalLength - axis1Y * normalX / normalLength;

                // For perpendicular unit-free axes this equals axis1Length, but it is computed so
                // the third row comes out as a unit vector anyway.
                inPlaneLength = (double)Math.Sqrt(Math.Pow(inPlaneX, 2) + Math.Pow(inPlaneY, 2) + Math.Pow(inPlaneZ, 2));

                // Row 0 of each 3×3 block maps global components onto the unit vector along axis
                // 1, giving local u.
                transform[0, 0] = axis1X / axis1Length;
                transform[0, 1] = axis1Y / axis1Length;
                transform[0, 2] = axis1Z / axis1Length;

                // Row 1 is the axis3 × axis1 direction, giving local v.
                transform[1, 0] = normalX / normalLength;
                transform[1, 1] = normalY / normalLength;
                transform[1, 2] = normalZ / normalLength;

                // Row 2 is the axis-3 direction, which the plate part uses for w.
                transform[2, 0] = inPlaneX / inPlaneLength;
                transform[2, 1] = inPlaneY / inPlaneLength;
                transform[2, 2] = inPlaneZ / inPlaneLength;

                // The same 3×3 rotation is repeated along the diagonal, so translations and
                // rotations of all four nodes turn alike.
                transform[3, 3] = axis1X / axis1Length;
                transform[3, 4] = axis1Y / axis1Length;
                transform[3, 5] = axis1Z / axis1Length;

                transform[4, 3] = normalX / normalLength;
                transform[4, 4] = normalY / normalLength;
                transform[4, 5] = normalZ / normalLength;

                transform[5, 3] = inPlaneX / inPlaneLength;
                transform[5, 4] = inPlaneY / inPlaneLength;
                transform[5, 5] = inPlaneZ / inPlaneLength;

                transform[6, 6] = axis1X / axis1Length;
                transform[6, 7] = axis1Y / axis1Length;
                transform[6, 8] = axis1Z / axis1Length;

                transform[7, 6] = normalX / normalLength;
                transform[7, 7] = normalY / normalLength;
                transform[7, 8] = normalZ / normalLength;

                transform[8, 6] = inPlaneX / inPlaneLength;
                transform[8, 7] = inPlaneY / inPlaneLength;
                transform[8, 8] = inPlaneZ / inPlaneLength;

                transform[9, 9] = axis1X / axis1Length;
                transform[9, 10] = axis1Y / axis1Length;
                transform[9, 11] = axis1Z / axis1Length;

                transform[10, 9] = normalX / normalLength;
                transform[10, 10] = normalY / normalLength;
                transform[10, 11] = normalZ / normalLength;

                transform[11, 9] = inPlaneX / inPlaneLength;
                transform[11, 10] = inPlaneY / inPlaneLength;
                transform[11, 11] = inPlaneZ / inPlaneLength;

                transform[12, 12] = axis1X / axis1Length;
                transform[12, 13] = axis1Y / axis1Length;
                transform[12, 14] = axis1Z / axis1Length;

                transform[13, 12] = normalX / normalLength;
                transform[13, 13] = normalY / normalLength;
                transform[13, 14] = normalZ / normalLength;

                transform[14, 12] = inPlaneX / inPlaneLength;
                transform[14, 13] = inPlaneY / inPlaneLength;
                transform[14, 14] = inPlaneZ / inPlaneLength;

                transform[15, 15] = axis1X / axis1Length;
                transform[15, 16] = axis1Y / axis1Length;
                transform[15, 17] = axis1Z / axis1Length;

                transform[16, 15] = normalX / normalLength;
                transform[16, 16] = normalY / normalLength;
                transform[16, 17] = normalZ / normalLength;

                transform[17, 15] = inPlaneX / inPlaneLength;
                transform[17, 16] = inPlaneY / inPlaneLength;
                transform[17, 17] = inPlaneZ / inPlaneLength;

                transform[18, 18] = axis1X / axis1Length;
                transform[18, 19] = axis1Y / axis1Length;
                transform[18, 20] = axis1Z / axis1Length;

                transform[19, 18] = normalX / normalLength;
                transform[19, 19] = normalY / normalLength;
                transform[19, 20] = normalZ / normalLength;

                transform[20, 18] = inPlaneX / inPlaneLength;
                transform[20, 19] = inPlaneY / inPlaneLength;
                transform[20, 20] = inPlaneZ / inPlaneLength;

                transform[21, 21] = axis1X / axis1Length;
                transform[21, 22] = axis1Y / axis1Length;
                transform[21, 23] = axis1Z / axis1Length;

                transform[22, 21] = normalX / normalLength;
                transform[22, 22] = normalY / normalLength;
                transform[22, 23] = normalZ / normalLength;

                transform[23, 21] = inPlaneX / inPlaneLength;
                transform[23, 22] = inPlaneY / inPlaneLength;
                transform[23, 23] = inPlaneZ / inPlaneLength;
                // transformT is the transpose of transform. For an orthonormal block it is also
                // the inverse, which the Tᵀ·K·T product relies on.
                int column = 0;
                while (column < 24)
                {
                    int row = 0;
                    while (row < 24)
                    {
                        transformT[row, column] = transform[column, row];
                        row++;
                    }
                    column++;
                }
                // element is the global number used for every stored array, while wallElement
                // indexes PSnode within this wall.
                int element = elementOffset;
                while (element < ElementNo[wall] + elementOffset)
                {
                    int wallElement = element - elementOffset;
                    int sizeMode = 1;
                    double membraneFactor;
                    int membraneMode;
                    if (sizeMode == 1)
                    {
                        double halfX, halfY;
                        // Passed as three consecutive values per corner, for corners 1, 2 and 4
                        // (PSnode slots 0–5 and 9–11). halfX and halfY come back through out
                        // parameters and set the rectangle's size.
                        WallQuadLocalHalfSizes(PSnode[wall, wallElement, 0], PSnode[wall, wallElement, 1], PSnode[wall, wallElement, 2],
                            PSnode[wall, wallElement, 3], PSnode[wall, wallElement, 4], PSnode[wall, wallElement, 5], PSnode[wall, wallElement, 9],
                            PSnode[wall, wallElement, 10], PSnode[wall, wallElement, 11], out halfX, out halfY);
                        // Corners go counter-clockwise from the ξ=η=+1 corner. With halfX=2 and
                        // halfY=1 they are (2,1), (2,−1), (−2,−1) and (−2,1).
                        localX1 = halfX;
                        localX2 = halfX;
                        localX3 = -halfX;
                        localX4 = -halfX;
                        localY1 = halfY;
                        localY2 = -halfY;
                        localY3 = -halfY;
                        localY4 = halfY;

                        cornerU1 = PSnode[wall, wallElement, 0];
                        cornerU2 = PSnode[wall, wallElement, 3];
                        cornerU3 = PSnode[wall, wallElement, 6];
                        cornerU4 = PSnode[wall, wallElement, 9];

                        cornerV1 = PSnode[wall, wallElement, 2];
                        cornerV2 = PSnode[wall, wallElement, 5];
                        cornerV3 = PSnode[wall, wallElement, 8];
                        cornerV4 = PSnode[wall, wallElement, 11];

                        // For the 2 by 1 rectangle the side lengths come out as 2, 4, 2 and 4.
                        sideLength1 = Math.Sqrt((localX1 - localX2) * (localX1 - localX2) + (localY1 - localY2) * (localY1 - localY2));
                        sideLength2 = Math.Sqrt((localX2 - localX3) * (localX2 - localX3) + (localY2 - localY3) * (localY2 - localY3));
                        sideLength3 = Math.Sqrt((localX3 - localX4) * (localX3 - localX4) + (localY3 - localY4) * (localY3 - localY4));
                        sideLength4 = Math.Sqrt((localX4 - localX1) * (localX4 - localX1) + (localY4 - localY1) * (localY4 - localY1));

                        // Clamping to CbPdTol keeps the later divisions by side length finite when
                        // two corners coincide.
                        if (sideLength1 < CbPdTol) { sideLength1 = CbPdTol; }
                        if (sideLength2 < CbPdTol) { sideLength2 = CbPdTol; }
                        if (sideLength3 < CbPdTol) { sideLength3 = CbPdTol; }
                        if (sideLength4 < CbPdTol) { sideLength4 = CbPdTol; }

                        // For the rectangle the side directions are (0,−1), (−1,0), (0,1) and
                        // (1,0) as (cos, sin).
                        sideCos1 = (localX2 - localX1) / sideLength1;
                        sideSin1 = (localY2 - localY1) / sideLength1;

                        sideCos2 = (localX3 - localX2) / sideLength2;
                        sideSin2 = (localY3 - localY2) / sideLength2;

                        sideCos3 = (localX4 - localX3) / sideLength3;
                        sideSin3 = (localY4 - localY3) / sideLength3;

                        sideCos4 = (localX1 - localX4) / sideLength4;
                        sideSin4 = (localY1 - localY4) / sideLength4;
                    }

                    if (sizeMode == 2)
                    {
                        double halfX, halfY;
                        WallQuadLocalHalfSizes(PSnode[wall, wallElement, 0], PSnode[wall, wallElement, 1], PSnode[wall, wallElement, 2], PSnode[wall, wallElement, 3], PSnode[wall, wallElement, 4], PSnode[wall, wallElement, 5], PSnode[wall, wallElement, 9], PSnode[wall, wallElement, 10], PSnode[wall, wallElement, 11], out halfX, out halfY);
                        localX1 = halfX;
                        localX2 = halfX;
                        localX3 = -halfX;
                        localX4 = -halfX;
                        localY1 = halfY;
                        localY2 = -halfY;
                        localY3 = -halfY;
                        localY4 = halfY;

                        cornerU1 = PSnode[wall, wallElement, 0];
                        cornerU2 = PSnode[wall, wallElement, 3];
                        cornerU3 = PSnode[wall, wallElement, 6];
                        cornerU4 = PSnode[wall, wallElement, 9];

                        cornerV1 = PSnode[wall, wallElement, 1];
                        cornerV2 = PSnode[wall, wallElement, 4];
                        cornerV3 = PSnode[wall, wallElement, 7];
                        cornerV4 = PSnode[wall, wallElement, 10];

                        sideLength1 = (double)System.Math.Sqrt(System.Math.Pow(cornerU1 - cornerU2, 2) + System.Math.Pow(cornerV1 - cornerV2, 2));
                        sideLength2 = (double)System.Math.Sqrt(System.Math.Pow(cornerU2 - cornerU3, 2) + System.Math.Pow(cornerV2 - cornerV3, 2));
                        sideLength3 = (double)System.Math.Sqrt(System.Math.Pow(cornerU3 - cornerU4, 2) + System.Math.Pow(cornerV3 - cornerV4, 2));
                        sideLength4 = (double)System.Math.Sqrt(System.Math.Pow(cornerU4 - cornerU1, 2) + System.Math.Pow(cornerV4 - cornerV1, 2));

                        sideAngle1 = -1.5707963267948966;
                        sideAngle2 = 0.0;
                        sideAngle3 = -4.71238898038469;
                        sideAngle4 = -Math.PI;

                        sideCos1 = (double)System.Math.Cos(sideAngle1);
                        sideSin1 = (double)System.Math.Sin(sideAngle1);

                        sideCos2 = (double)System.Math.Cos(sideAngle2);
                        sideSin2 = (double)System.Math.Sin(sideAngle2);

                        sideCos3 = (double)System.Math.Cos(sideAngle3);
                        sideSin3 = (double)System.Math.Sin(sideAngle3);

                        sideCos4 = (double)System.Math.Cos(sideAngle4);
                        sideSin4 = (double)System.Math.Sin(sideAngle4);
                    }
                    // This helper receives transform and transformT together with the same corner
                    // values used for the half sizes. The Tᵀ·K·T product at the end of the loop
                    // uses whatever the two arrays hold after this call.
                    FillShellTFromQuadNodes(transform, transformT, PSnode[wall, wallElement, 0], PSnode[wall, wallElement, 1], PSnode[wall, wallElement, 2],
                        PSnode[wall, wallElement, 3], PSnode[wall, wallElement, 4], PSnode[wall, wallElement, 5], PSnode[wall, wallElement, 9],
                        PSnode[wall, wallElement, 10], PSnode[wall, wallElement, 11]);
                    // With membraneMode 3 the plane-stress block below runs, and later the
                    // drilling stiffness, not membraneK, fills the in-plane slots of the shell
                    // matrix.
                    membraneFactor = 0;
                    membraneMode = 3;
                    if (membraneMode == 1 || membraneMode == 3)
                    {
                        // Plane-stress constitutive matrix. With E=30000 and ν=0.2 the factor is
                        // 30000/0.96 = 31250, so D00=31250, D01=6250 and D22=12500.
                        membraneFactor = PSE[wall] / (1 - System.Math.Pow(PSmue[wall], 2));
                        membraneD[0, 0] = membraneFactor * 1;
                        membraneD[0, 1] = membraneFactor * PSmue[wall];
                        membraneD[1, 0] = membraneD[0, 1]; membraneD[1, 1] = membraneD[0, 0];
                        membraneD[2, 2] = membraneFactor * (1 - PSmue[wall]) / 2;
                    }
                    if (membraneMode == 2)
                    {
                        membraneFactor = PSE[wall] * (1 - PSmue[wall]) / ((1 + PSmue[wall]) * (1 - 2 * PSmue[wall]));
                        membraneD[0, 0] = membraneFactor * 1;
                        membraneD[0, 1] = membraneFactor * PSmue[wall] / (1 - PSmue[wall]);
                        membraneD[1, 0] = membraneD[0, 1];
                        membraneD[1, 1] = membraneD[0, 0];
                        membraneD[2, 2] = membraneFactor * (1 - 2 * PSmue[wall]) / (2 * (1 - PSmue[wall]));
                    }

                    // The Jacobian is evaluated only at Gauss point 0 and reused at all four. For
                    // the rectangle it is constant: with halfX=2 and halfY=1, J00 =
                    // 2·(0.394+0.106+0.106+0.394) = 2, J11 = 1, and both off-diagonal terms cancel
                    // to 0.
                    jacobian[0, 0] = dNdXi[0, 0] * localX1 + dNdXi[1, 0] * localX2 + dNdXi[2, 0] * localX3 + dNdXi[3, 0] * localX4;
                    jacobian[1, 0] = dNdEta[0, 0] * localX1 + dNdEta[1, 0] * localX2 + dNdEta[2, 0] * localX3 + dNdEta[3, 0] * localX4;

                    jacobian[0, 1] = dNdXi[0, 0] * localY1 + dNdXi[1, 0] * localY2 + dNdXi[2, 0] * localY3 + dNdXi[3, 0] * localY4;
                    jacobian[1, 1] = dNdEta[0, 0] * localY1 + dNdEta[1, 0] * localY2 + dNdEta[2, 0] * localY3 + dNdEta[3, 0] * localY4;

                    // detJ is a quarter of the element area (2·1 = 2 for a 4 by 2 rectangle). It
                    // is the area scale factor for the unit-weight Gauss sums below.
                    double detJ = jacobian[0, 0] * jacobian[1, 1] - jacobian[0, 1] * jacobian[1, 0];

                    // The result is treated as the inverse Jacobian in the chain-rule lines below.
                    // For the example, a true inverse of diag(2,1) is diag(0.5,1).
                    jacobianInverse = InvertMatrix(jacobian);

                    double invJ11 = jacobianInverse[0, 0];
                    double invJ12 = jacobianInverse[0, 1];
                    double invJ21 = jacobianInverse[1, 0];
                    double invJ22 = jacobianInverse[1, 1];

                    // membrane strain-displacement at each Gauss point
                    for (int gp = 0; gp < 4; gp++)
                    {
                        for (int node = 0; node < 4; node++)
                        {
                            // Chain rule ∂N/∂x = J⁻¹₁₁·∂N/∂ξ + J⁻¹₁₂·∂N/∂η. For node 1 at point 0
                            // in the example this is 0.5·0.394 ≈ 0.197.
                            double dNdx = invJ11 * dNdXi[node, gp] + invJ12 * dNdEta[node, gp];
                            double dNdy = invJ21 * dNdXi[node, gp] + invJ22 * dNdEta[node, gp];
                            // Only these four entries per node are written. The other entries stay
                            // zero from allocation, and each element overwrites the same
                            // positions, so nothing carries over between elements.
                            membraneB[gp][0, 2 * node] = dNdx;
                            membraneB[gp][1, 2 * node + 1] = dNdy;
                            membraneB[gp][2, 2 * node] = dNdy;
                            membraneB[gp][2, 2 * node + 1] = dNdx;
                        }
                    }

                    // Transposes all four point matrices in one pass, because the products below
                    // need Bᵀ as their left operand.
                    int transposeRow = 0;
                    while (transposeRow < 3)
                    {
                        int transposeColumn = 0;
                        while (transposeColumn < 8)
                        {
                            membraneBT1[transposeColumn, transposeRow] = membraneB1[transposeRow, transposeColumn];
                            membraneBT2[transposeColumn, transposeRow] = membraneB2[transposeRow, transposeColumn];
                            membraneBT3[transposeColumn, transposeRow] = membraneB3[transposeRow, transposeColumn];
                            membraneBT4[transposeColumn, transposeRow] = membraneB4[transposeRow, transposeColumn];
                            transposeColumn += 1;
                        }
                        transposeRow += 1;
                    }

                    // Two chained products: Bᵀ·D is left in MultiplyMatrix and then used as the
                    // left input for the multiplication by B.
                    MatrixMultiplication(8, 3, 3, 3, membraneBT1, membraneD);
                    MatrixMultiplication(8, 3, 3, 8, MultiplyMatrix, membraneB1);
                    // The product is copied out at once because the next MatrixMultiplication
                    // result is also read from MultiplyMatrix.
                    for (int row = 0; row < 8; row++)
                    {
                        for (int col = 0; col < 8; col++)
                        {
                            membraneK1[row, col] = MultiplyMatrix[row, col];
                        }
                    }

                    MatrixMultiplication(8, 3, 3, 3, membraneBT2, membraneD);
                    MatrixMultiplication(8, 3, 3, 8, MultiplyMatrix, membraneB2);
                    for (int row = 0; row < 8; row++)
                    {
                        for (int col = 0; col < 8; col++)
                        {
                            membraneK2[row, col] = MultiplyMatrix[row, col];
                        }
                    }

                    MatrixMultiplication(8, 3, 3, 3, membraneBT3, membraneD);
                    MatrixMultiplication(8, 3, 3, 8, MultiplyMatrix, membraneB3);
                    for (int row = 0; row < 8; row++)
                    {
                        for (int col = 0; col < 8; col++)
                        {
                            membraneK3[row, col] = MultiplyMatrix[row, col];
                        }
                    }

                    MatrixMultiplication(8, 3, 3, 3, membraneBT4, membraneD);
                    MatrixMultiplication(8, 3, 3, 8, MultiplyMatrix, membraneB4);
                    for (int row = 0; row < 8; row++)
                    {
                        for (int col = 0; col < 8; col++)
                        {
                            membraneK4[row, col] = MultiplyMatrix[row, col];
                        }
                    }
                    // Sum over the four points with unit weights, times thickness and detJ, gives
                    // ∫Bᵀ·D·B·t dA over the rectangle.
                    for (int row = 0; row < 8; row++)
                    {
                        for (int col = 0; col < 8; col++)
                        {
                            membraneK[element, row, col] = PSt[wall] * detJ * (membraneK1[row, col] + membraneK2[row, col] + membraneK3[row, col] + membraneK4[row, col]);
                        }
                    }

                    // Per-side coefficients of the drilling displacement field, one eighth of the
                    // side length times the side's sine or cosine. For the 2 by 1 rectangle:
                    // drillX = (−0.25, 0, 0.25, 0) and drillY = (0, 0.5, 0, 0.5) for sides 1–4.
                    double drillX1 = sideLength1 * sideSin1 / 8;
                    double drillX4 = -sideLength4 * sideSin4 / 8;
                    double drillX2 = sideLength2 * sideSin2 / 8;
                    double drillX3 = sideLength3 * sideSin3 / 8;
                    double drillY1 = -sideLength1 * sideCos1 / 8;
                    double drillY4 = sideLength4 * sideCos4 / 8;
                    double drillY2 = -sideLength2 * sideCos2 / 8;
                    double drillY3 = -sideLength3 * sideCos3 / 8;
                    // For node k, the First arrays give the coefficient on side nodeFirst[k] and
                    // the Second arrays on side nodeSecond[k]. A side shared by two nodes enters
                    // them with opposite signs; in the example drillXFirst becomes (−0.25, 0.25,
                    // 0, −0.25).
                    double[] drillXFirst = { drillX1, -drillX1, -drillX2, -drillX3 };
                    double[] drillXSecond = { drillX4, drillX2, drillX3, -drillX4 };
                    double[] drillYFirst = { drillY1, -drillY1, -drillY2, -drillY3 };
                    double[] drillYSecond = { drillY4, drillY2, drillY3, -drillY4 };
                    // Divisor of the bubble correction and factor in the penalty thickness. At 1
                    // it leaves both unscaled.
                    double drillScale = 1;

                    // membrane strain-displacement with drilling rotations at each Gauss point
                    for (int gp = 0; gp < 4; gp++)
                    {
                        // b refers to drillB1..4 directly, so writing through b fills the matrices
                        // that the transposes read.
                        double[,] b = drillB[gp];
                        for (int node = 0; node < 4; node++)
                        {
                            int first = nodeFirst[node];
                            int second = nodeSecond[node];
                            double dNdx = invJ11 * dNdXi[node, gp] + invJ12 * dNdEta[node, gp];
                            double dNdy = invJ21 * dNdXi[node, gp] + invJ22 * dNdEta[node, gp];
                            // Parent-coordinate derivatives of the rotation-induced x and y
                            // displacement fields. Each mixes the two side functions that touch
                            // the node, weighted by its drill coefficients.
                            double xXi = drillXFirst[node] * drillDXi[first, gp] + drillXSecond[node] * drillDXi[second, gp];
                            double xEta = drillXFirst[node] * drillDEta[first, gp] + drillXSecond[node] * drillDEta[second, gp];
                            double yXi = drillYFirst[node] * drillDXi[first, gp] + drillYSecond[node] * drillDXi[second, gp];
                            double yEta = drillYFirst[node] * drillDEta[first, gp] + drillYSecond[node] * drillDEta[second, gp];

                            // The u and v columns match the plain membrane matrix. The rotation
                            // column gets the chain-rule x or y derivative of the rotation field,
                            // and both fields feed the shear row.
                            b[0, 3 * node] = dNdx;
                            b[0, 3 * node + 2] = invJ11 * xXi + invJ12 * xEta;
                            b[1, 3 * node + 1] = dNdy;
                            b[1, 3 * node + 2] = invJ21 * yXi + invJ22 * yEta;
                            b[2, 3 * node] = dNdy;
                            b[2, 3 * node + 1] = dNdx;
                            b[2, 3 * node + 2] = invJ21 * xXi + invJ22 * xEta + invJ11 * yXi + invJ12 * yEta;

                            // The first write uses = before -=, so the bubble correction is
                            // applied to this element's value rather than piling onto a previous
                            // element's entry.
                            b[0, 3 * node + 2] = b[0, 3 * node + 2] - (drillXFirst[node] * bubbleEta[first, gp] + drillXSecond[node] * bubbleEta[second, gp]) * detJ / drillScale;
                            b[1, 3 * node + 2] = b[1, 3 * node + 2] - (drillYFirst[node] * bubbleXi[first, gp] + drillYSecond[node] * bubbleXi[second, gp]) * detJ / drillScale;
                            b[2, 3 * node + 2] = b[2, 3 * node + 2] - (drillXFirst[node] * bubbleXi[first, gp] + drillXSecond[node] * bubbleXi[second, gp] + drillYFirst[node] * bubbleEta[first, gp] + drillYSecond[node] * bubbleEta[second, gp]) * detJ / drillScale;
                        }
                    }

                    // Transpose of the 3×12 drilling matrices, needed as the left operand of
                    // Bᵀ·D·B.
                    int drillRow = 0;
                    while (drillRow < 3)
                    {
                        int drillColumn = 0;
                        while (drillColumn < 12)
                        {
                            drillBT1[drillColumn, drillRow] = drillB1[drillRow, drillColumn];
                            drillBT2[drillColumn, drillRow] = drillB2[drillRow, drillColumn];
                            drillBT3[drillColumn, drillRow] = drillB3[drillRow, drillColumn];
                            drillBT4[drillColumn, drillRow] = drillB4[drillRow, drillColumn];
                            drillColumn += 1;
                        }
                        drillRow += 1;
                    }
                    // Same two-step Bᵀ·D·B as the membrane part, sized 12×12 and again using the
                    // plane-stress membraneD.
                    MatrixMultiplication(12, 3, 3, 3, drillBT1, membraneD);
                    MatrixMultiplication(12, 3, 3, 12, MultiplyMatrix, drillB1);
                    for (int row = 0; row < 12; row++)
                    {
                        for (int col = 0; col < 12; col++)
                        {
                            drillK1[row, col] = MultiplyMatrix[row, col];
                        }
                    }

                    MatrixMultiplication(12, 3, 3, 3, drillBT2, membraneD);
                    MatrixMultiplication(12, 3, 3, 12, MultiplyMatrix, drillB2);
                    for (int row = 0; row < 12; row++)
                    {
                        for (int col = 0; col < 12; col++)
                        {
                            drillK2[row, col] = MultiplyMatrix[row, col];
                        }
                    }

                    MatrixMultiplication(12, 3, 3, 3, drillBT3, membraneD);
                    MatrixMultiplication(12, 3, 3, 12, MultiplyMatrix, drillB3);
                    for (int row = 0; row < 12; row++)
                    {
                        for (int col = 0; col < 12; col++)
                        {
                            drillK3[row, col] = MultiplyMatrix[row, col];
                        }
                    }

                    MatrixMultiplication(12, 3, 3, 3, drillBT4, membraneD);
                    MatrixMultiplication(12, 3, 3, 12, MultiplyMatrix, drillB4);
                    for (int row = 0; row < 12; row++)
                    {
                        for (int col = 0; col < 12; col++)
                        {
                            drillK4[row, col] = MultiplyMatrix[row, col];
                        }
                    }

                    // Unit-weight Gauss sum times thickness and detJ, as for membraneK. The
                    // penalty term is added to this result afterwards.
                    for (int row = 0; row < 12; row++)
                    {
                        for (int col = 0; col < 12; col++)
                        {
                            drillK[element, row, col] = PSt[wall] * detJ * (drillK1[row, col] + drillK2[row, col] + drillK3[row, col] + drillK4[row, col]);
                        }
                    }

                    drillWeights[0, 0] = 0.25;

                    // Penalty stiffness is 0.025·t·G with G = E/(2(1+ν)). For t=0.2, E=30000 and
                    // ν=0.2 this is 0.025·0.2·12500 = 62.5.
                    double thicknessScaled = PSt[wall] * drillScale;
                    double penaltyStiffness = 0.025 * thicknessScaled * PSE[wall] / (2 * (1 + PSmue[wall]));
                    // At the element centre every bilinear shape function equals 0.25. Subtracting
                    // this from each rotation entry removes the centre value of the interpolated
                    // nodal rotations.
                    double penaltyOffset = 0.25;
                    for (int node = 0; node < 4; node++)
                    {
                        int first = nodeFirst[node];
                        int second = nodeSecond[node];
                        int rotation = 3 * node + 2;
                        // The u entry is 0.5·∂N/∂y and the v entry is −0.5·∂N/∂x at the centre,
                        // taken from drillWeights columns 0 and 1. r·d therefore carries 0.5(∂u/∂y
                        // − ∂v/∂x).
                        penaltyRow[0, 3 * node] = 0.5 * (invJ21 * drillWeights[node, 0] + invJ22 * drillWeights[node, 1]);
                        penaltyRow[0, 3 * node + 1] = -0.5 * (invJ11 * drillWeights[node, 0] + invJ12 * drillWeights[node, 1]);
                        // The rotation entry is ∂/∂y of the x rotation field minus ∂/∂x of the y
                        // rotation field. Both are evaluated at the centre from drillWeights
                        // columns 2 and 3 of the node's two sides.
                        penaltyRow[0, rotation] = invJ21 * (drillXFirst[node] * drillWeights[first, 2] + drillXSecond[node] * drillWeights[second, 2]) + invJ22 * (drillXFirst[node] * drillWeights[first, 3] + drillXSecond[node] * drillWeights[second, 3]);
                        penaltyRow[0, rotation] = penaltyRow[0, rotation] - invJ11 * (drillYFirst[node] * drillWeights[first, 2] + drillYSecond[node] * drillWeights[second, 2]) - invJ12 * (drillYFirst[node] * drillWeights[first, 3] + drillYSecond[node] * drillWeights[second, 3]);
                        // Halves the field term and then applies the centre-rotation offset, so
                        // r·d compares the displacement-based rotation with the nodal drilling
                        // rotations.
                        penaltyRow[0, rotation] = 0.5 * penaltyRow[0, rotation] - penaltyOffset;
                    }

                    // Copies r into a 12×1 column so the next product can form the outer product
                    // rᵀ·r.
                    int penaltyIndex = 0;
                    while (penaltyIndex < 12)
                    {
                        penaltyColumn[penaltyIndex, 0] = penaltyRow[0, penaltyIndex];
                        penaltyIndex += 1;
                    }

                    // A 12×1 times 1×12 product gives a symmetric 12×12 matrix of rank one. It
                    // stiffens only the single mode r·d.
                    MatrixMultiplication(12, 1, 1, 12, penaltyColumn, penaltyRow);

                    for (int row = 0; row < 12; row++)
                    {
                        for (int col = 0; col < 12; col++)
                        {
                            penaltyK[row, col] = MultiplyMatrix[row, col] * penaltyStiffness;
                        }
                    }

                    // Added into the already stored drillK, so the drilling stiffness put into the
                    // shell matrix includes the penalty.
                    for (int row = 0; row < 12; row++)
                    {
                        for (int col = 0; col < 12; col++)
                        {
                            drillK[element, row, col] = drillK[element, row, col] + penaltyK[row, col];
                        }
                    }

                    // Plate bending rigidity t³E/(12(1−ν²)). For t=0.2, E=30000 and ν=0.2 it is
                    // 240/11.52 ≈ 20.83.
                    double plateRigidity = Math.Pow(PSt[wall], 3) * PSE[wall] / (12 * (1 - PSmue[wall] * PSmue[wall]));

                    bendingD = new double[3, 3]
                    {
                        {plateRigidity*1, plateRigidity*PSmue[wall], 0},
                        {plateRigidity*PSmue[wall], plateRigidity*1, 0},
                        { 0, 0, plateRigidity*(1-PSmue[wall])/2}
                    };
                    // Shear rigidity (5/6)·t·G, which equals 5tE/(12(1+ν)). For the same values it
                    // is about 2083.3.
                    double shearRigidity = 5 * PSt[wall] * PSE[wall] / (12 * (1 + PSmue[wall]));
                    shearD = new double[2, 2]
                    {
                        {shearRigidity, 0},
                        {0, shearRigidity}
                    };

                    // plate bending curvature-displacement at each Gauss point
                    for (int gp = 0; gp < 4; gp++)
                    {
                        for (int node = 0; node < 4; node++)
                        {
                            double dNdx = invJ11 * dNdXi[node, gp] + invJ12 * dNdEta[node, gp];
                            double dNdy = invJ21 * dNdXi[node, gp] + invJ22 * dNdEta[node, gp];
                            // The curvatures take ∂/∂x of rotation slot 3n+2, −∂/∂y of slot 3n+1,
                            // and the mixed pair for κxy. The w column 3n stays zero here because
                            // bending comes only from rotations.
                            bendingB[gp][0, 3 * node + 2] = dNdx;
                            bendingB[gp][1, 3 * node + 1] = -dNdy;
                            bendingB[gp][2, 3 * node + 1] = -dNdx;
                            bendingB[gp][2, 3 * node + 2] = dNdy;
                        }
                    }

                    // transverse shear interpolated from the element edges
                    double[,] edgeShear1 = new double[2, 12];
                    // Row 0 of edgeShearK is the tangential shear strain along side K, using the w
                    // and rotation DOFs of that side's two nodes. Each array is new, so entries
                    // not written stay zero.
                    double[,] edgeShear2 = new double[2, 12];
                    double[,] edgeShear3 = new double[2, 12];
                    double[,] edgeShear4 = new double[2, 12];

                    // Along side 1 the w difference over its length gives the slope, and the
                    // average rotation projected on the side direction is added. For the rectangle
                    // (L=2, sin=−1, cos=0) the entries are −0.5, 0.5, 0 and 0.5, 0.5, 0.
                    edgeShear1[0, 0] = -1 / sideLength1; edgeShear1[0, 1] = -sideSin1 / 2; edgeShear1[0, 2] = sideCos1 / 2;
                    edgeShear1[0, 3] = 1 / sideLength1; edgeShear1[0, 4] = -sideSin1 / 2; edgeShear1[0, 5] = sideCos1 / 2;
                    edgeShear2[0, 3] = -1 / sideLength2; edgeShear2[0, 4] = -sideSin2 / 2; edgeShear2[0, 5] = sideCos2 / 2;
                    edgeShear2[0, 6] = 1 / sideLength2; edgeShear2[0, 7] = -sideSin2 / 2; edgeShear2[0, 8] = sideCos2 / 2;
                    edgeShear3[0, 6] = -1 / sideLength3; edgeShear3[0, 7] = -sideSin3 / 2; edgeShear3[0, 8] = sideCos3 / 2;
                    edgeShear3[0, 9] = 1 / sideLength3; edgeShear3[0, 10] = -sideSin3 / 2; edgeShear3[0, 11] = sideCos3 / 2;
                    // Side 4 runs from node 4 back to node 1, so node 1's w gets +1/L4 and node
                    // 4's gets −1/L4.
                    edgeShear4[0, 0] = 1 / sideLength4; edgeShear4[0, 1] = -sideSin4 / 2; edgeShear4[0, 2] = sideCos4 / 2;
                    edgeShear4[0, 9] = -1 / sideLength4; edgeShear4[0, 10] = -sideSin4 / 2; edgeShear4[0, 11] = sideCos4 / 2;

                    // Row 1 of edgeShearK takes the previous side's tangential row, so array K
                    // holds the two sides that meet at corner K: side 1 and side 4 for corner 1.
                    edgeShear1[1, 0] = edgeShear4[0, 0];
                    edgeShear1[1, 1] = edgeShear4[0, 1];
                    edgeShear1[1, 2] = edgeShear4[0, 2];
                    edgeShear1[1, 9] = edgeShear4[0, 9];
                    edgeShear1[1, 10] = edgeShear4[0, 10];
                    edgeShear1[1, 11] = edgeShear4[0, 11];
                    // Copies each side's six nonzero columns into row 1 of the next corner's
                    // array: side 1 into corner 2, side 2 into corner 3 and side 3 into corner 4.
                    for (int col = 0; col < 6; col++)
                    {
                        edgeShear2[1, col] = edgeShear1[0, col];
                        edgeShear3[1, col + 3] = edgeShear2[0, col + 3];
                        edgeShear4[1, col + 6] = edgeShear3[0, col + 6];
                    }

                    // Cross product of the two side directions meeting at a corner. For the
                    // rectangle all four equal 1. It is zero when the two sides are parallel, and
                    // then the divisions below become infinite.
                    double edgeDet1 = sideCos1 * sideSin4 - sideCos4 * sideSin1;
                    double edgeDet2 = sideCos2 * sideSin1 - sideCos1 * sideSin2;
                    double edgeDet3 = sideCos3 * sideSin2 - sideCos2 * sideSin3;
                    double edgeDet4 = sideCos4 * sideSin3 - sideCos3 * sideSin4;

                    // A 2×2 matrix made from the two sides' cosines and sines divided by that
                    // corner's determinant, which turns the pair of tangential rows into the
                    // corner's two shear-strain rows.
                    double[,] edgeInverse1 = new double[2, 2] { { sideSin4 / edgeDet1, -sideCos4 / edgeDet1 }, { -sideSin1 / edgeDet1, sideCos1 / edgeDet1 } };
                    double[,] edgeInverse2 = new double[2, 2] { { sideSin1 / edgeDet2, -sideCos1 / edgeDet2 }, { -sideSin2 / edgeDet2, sideCos2 / edgeDet2 } };
                    double[,] edgeInverse3 = new double[2, 2] { { sideSin2 / edgeDet3, -sideCos2 / edgeDet3 }, { -sideSin3 / edgeDet3, sideCos3 / edgeDet3 } };
                    double[,] edgeInverse4 = new double[2, 2] { { sideSin3 / edgeDet4, -sideCos3 / edgeDet4 }, { -sideSin4 / edgeDet4, sideCos4 / edgeDet4 } };

                    double[,] cornerShear1 = new double[2, 12];
                    double[,] cornerShear2 = new double[2, 12];
                    double[,] cornerShear3 = new double[2, 12];
                    double[,] cornerShear4 = new double[2, 12];

                    // The product is copied out before the next corner's product, because the next
                    // result also lands in MultiplyMatrix.
                    MatrixMultiplication(2, 2, 2, 12, edgeInverse1, edgeShear1);
                    for (int row = 0; row < 2; row++)
                    {
                        for (int col = 0; col < 12; col++)
                        {
                            cornerShear1[row, col] = MultiplyMatrix[row, col];
                        }
                    }
                    MatrixMultiplication(2, 2, 2, 12, edgeInverse2, edgeShear2);
                    for (int row = 0; row < 2; row++)
                    {
                        for (int col = 0; col < 12; col++)
                        {
                            cornerShear2[row, col] = MultiplyMatrix[row, col];
                        }
                    }
                    MatrixMultiplication(2, 2, 2, 12, edgeInverse3, edgeShear3);
                    for (int row = 0; row < 2; row++)
                    {
                        for (int col = 0; col < 12; col++)
                        {
                            cornerShear3[row, col] = MultiplyMatrix[row, col];
                        }
                    }
                    MatrixMultiplication(2, 2, 2, 12, edgeInverse4, edgeShear4);
                    for (int row = 0; row < 2; row++)
                    {
                        for (int col = 0; col < 12; col++)
                        {
                            cornerShear4[row, col] = MultiplyMatrix[row, col];
                        }
                    }

                    // Shear rows at each Gauss point are the bilinear blend of the four corner
                    // rows, using the same shapeN values as the displacement field.
                    for (int gp = 0; gp < 4; gp++)
                    {
                        for (int row = 0; row < 2; row++)
                        {
                            for (int col = 0; col < 12; col++)
                            {
                                shearB[gp][row, col] = cornerShear1[row, col] * shapeN[0, gp] + cornerShear2[row, col] * shapeN[1, gp] + cornerShear3[row, col] * shapeN[2, gp] + cornerShear4[row, col] * shapeN[3, gp];
                            }
                        }
                    }

                    // Transposes the bending matrices so they can be the left operand of Bᵀ·D·B.
                    int bendingRow = 0;
                    while (bendingRow < 3)
                    {
                        int bendingColumn = 0;
                        while (bendingColumn < 12)
                        {
                            bendingBT1[bendingColumn, bendingRow] = bendingB1[bendingRow, bendingColumn];
                            bendingBT2[bendingColumn, bendingRow] = bendingB2[bendingRow, bendingColumn];
                            bendingBT3[bendingColumn, bendingRow] = bendingB3[bendingRow, bendingColumn];
                            bendingBT4[bendingColumn, bendingRow] = bendingB4[bendingRow, bendingColumn];
                            bendingColumn += 1;
                        }
                        bendingRow += 1;
                    }

                    // Transposes the 2×12 shear matrices for the same purpose.
                    int shearRow = 0;
                    while (shearRow < 2)
                    {
                        int shearColumn = 0;
                        while (shearColumn < 12)
                        {
                            shearBT1[shearColumn, shearRow] = shearB1[shearRow, shearColumn];
                            shearBT2[shearColumn, shearRow] = shearB2[shearRow, shearColumn];
                            shearBT3[shearColumn, shearRow] = shearB3[shearRow, shearColumn];
                            shearBT4[shearColumn, shearRow] = shearB4[shearRow, shearColumn];
                            shearColumn += 1;
                        }
                        shearRow += 1;
                    }

                    // Bending Bᵀ·D·B per point, using bendingD, which already includes t³.
                    MatrixMultiplication(12, 3, 3, 3, bendingBT1, bendingD);
                    MatrixMultiplication(12, 3, 3, 12, MultiplyMatrix, bendingB1);
                    for (int row = 0; row < 12; row++)
                    {
                        for (int col = 0; col < 12; col++)
                        {
                            bendingK1[row, col] = MultiplyMatrix[row, col];
                        }
                    }

                    MatrixMultiplication(12, 3, 3, 3, bendingBT2, bendingD);
                    MatrixMultiplication(12, 3, 3, 12, MultiplyMatrix, bendingB2);
                    for (int row = 0; row < 12; row++)
                    {
                        for (int col = 0; col < 12; col++)
                        {
                            bendingK2[row, col] = MultiplyMatrix[row, col];
                        }
                    }

                    MatrixMultiplication(12, 3, 3, 3, bendingBT3, bendingD);
                    MatrixMultiplication(12, 3, 3, 12, MultiplyMatrix, bendingB3);
                    for (int row = 0; row < 12; row++)
                    {
                        for (int col = 0; col < 12; col++)
                        {
                            bendingK3[row, col] = MultiplyMatrix[row, col];
                        }
                    }

                    MatrixMultiplication(12, 3, 3, 3, bendingBT4, bendingD);
                    MatrixMultiplication(12, 3, 3, 12, MultiplyMatrix, bendingB4);
                    for (int row = 0; row < 12; row++)
                    {
                        for (int col = 0; col < 12; col++)
                        {
                            bendingK4[row, col] = MultiplyMatrix[row, col];
                        }
                    }

                    // Shear Bᵀ·D·B per point with the 2×2 shearD. Its thickness factor is already
                    // inside shearRigidity.
                    MatrixMultiplication(12, 2, 2, 2, shearBT1, shearD);
                    MatrixMultiplication(12, 2, 2, 12, MultiplyMatrix, shearB1);
                    for (int row = 0; row < 12; row++)
                    {
                        for (int col = 0; col < 12; col++)
                        {
                            shearK1[row, col] = MultiplyMatrix[row, col];
                        }
                    }

                    MatrixMultiplication(12, 2, 2, 2, shearBT2, shearD);
                    MatrixMultiplication(12, 2, 2, 12, MultiplyMatrix, shearB2);
                    for (int row = 0; row < 12; row++)
                    {
                        for (int col = 0; col < 12; col++)
                        {
                            shearK2[row, col] = MultiplyMatrix[row, col];
                        }
                    }

                    MatrixMultiplication(12, 2, 2, 2, shearBT3, shearD);
                    MatrixMultiplication(12, 2, 2, 12, MultiplyMatrix, shearB3);
                    for (int row = 0; row < 12; row++)
                    {
                        for (int col = 0; col < 12; col++)
                        {
                            shearK3[row, col] = MultiplyMatrix[row, col];
                        }
                    }

                    MatrixMultiplication(12, 2, 2, 2, shearBT4, shearD);
                    MatrixMultiplication(12, 2, 2, 12, MultiplyMatrix, shearB4);
                    for (int row = 0; row < 12; row++)
                    {
                        for (int col = 0; col < 12; col++)
                        {
                            shearK4[row, col] = MultiplyMatrix[row, col];
                        }
                    }

                    // The plate stiffness is the unit-weight sum of bending and shear over the
                    // four points times detJ. No extra thickness factor is applied, since both D
                    // matrices already include it.
                    int plateRow = 0;
                    while (plateRow < 12)
                    {
                        int plateColumn = 0;
                        while (plateColumn < 12)
                        {
                            plateK[element, plateRow, plateColumn] = detJ * (bendingK1[plateRow, plateColumn] + bendingK2[plateRow, plateColumn] + bendingK3[plateRow, plateColumn] + bendingK4[plateRow, plateColumn] + shearK1[plateRow, plateColumn] + shearK2[plateRow, plateColumn] + shearK3[plateRow, plateColumn] + shearK4[plateRow, plateColumn]);

                            plateColumn += 1;
                        }
                        plateRow += 1;
                    }


                    // Scatters each 3×3 or 2×2 node-pair block into the 6-DOF layout. The in-plane
                    // part goes to slots 0, 1 and 5, and the plate part to slots 2–4. The order
                    // matches the translation and rotation triples of transform.
                    for (int nodeRow = 0; nodeRow < 4; nodeRow++)
                    {
                        for (int nodeColumn = 0; nodeColumn < 4; nodeColumn++)
                        {
                            // Modes 1 and 2 would use the plain 2-DOF membrane stiffness and leave
                            // the drilling slot 5 untouched.
                            if (membraneMode == 1 || membraneMode == 2)
                            {
                                shellkLocal[element, 6 * nodeRow, 6 * nodeColumn] = membraneK[element, 2 * nodeRow, 2 * nodeColumn];
                                shellkLocal[element, 6 * nodeRow, 6 * nodeColumn + 1] = membraneK[element, 2 * nodeRow, 2 * nodeColumn + 1];
                                shellkLocal[element, 6 * nodeRow + 1, 6 * nodeColumn] = membraneK[element, 2 * nodeRow + 1, 2 * nodeColumn];
                                shellkLocal[element, 6 * nodeRow + 1, 6 * nodeColumn + 1] = membraneK[element, 2 * nodeRow + 1, 2 * nodeColumn + 1];
                            }

                            if (membraneMode == 3)
                            {
                                // The drilling element's u, v and rotation (3n, 3n+1, 3n+2) go to
                                // shell slots 6n, 6n+1 and 6n+5, so the in-plane rotation sits in
                                // the last local slot.
                                shellkLocal[element, 6 * nodeRow, 6 * nodeColumn] = drillK[element, 3 * nodeRow, 3 * nodeColumn];
                                shellkLocal[element, 6 * nodeRow, 6 * nodeColumn + 1] = drillK[element, 3 * nodeRow, 3 * nodeColumn + 1];
                                shellkLocal[element, 6 * nodeRow, 6 * nodeColumn + 5] = drillK[element, 3 * nodeRow, 3 * nodeColumn + 2];

                                shellkLocal[element, 6 * nodeRow + 1, 6 * nodeColumn] = drillK[element, 3 * nodeRow + 1, 3 * nodeColumn];
                                shellkLocal[element, 6 * nodeRow + 1, 6 * nodeColumn + 1] = drillK[element, 3 * nodeRow + 1, 3 * nodeColumn + 1];
                                shellkLocal[element, 6 * nodeRow + 1, 6 * nodeColumn + 5] = drillK[element, 3 * nodeRow + 1, 3 * nodeColumn + 2];

                                shellkLocal[element, 6 * nodeRow + 5, 6 * nodeColumn] = drillK[element, 3 * nodeRow + 2, 3 * nodeColumn];
                                shellkLocal[element, 6 * nodeRow + 5, 6 * nodeColumn + 1] = drillK[element, 3 * nodeRow + 2, 3 * nodeColumn + 1];
                                shellkLocal[element, 6 * nodeRow + 5, 6 * nodeColumn + 5] = drillK[element, 3 * nodeRow + 2, 3 * nodeColumn + 2];
                            }

                            // plateK's w and two rotation columns (3n, 3n+1, 3n+2) map to shell
                            // slots 6n+2, 6n+3 and 6n+4.
                            for (int plateI = 0; plateI < 3; plateI++)
                            {
                                for (int plateJ = 0; plateJ < 3; plateJ++)
                                {
                                    shellkLocal[element, 6 * nodeRow + 2 + plateI, 6 * nodeColumn + 2 + plateJ] = plateK[element, 3 * nodeRow + plateI, 3 * nodeColumn + plateJ];
                                }
                            }
                        }
                    }
                    // Copy of this element's local matrix into a 2-D array for
                    // MatrixMultiplication.
                    for (int row = 0; row < 24; row++)
                    {
                        for (int col = 0; col < 24; col++)
                        {
                            localK[row, col] = shellkLocal[element, row, col];
                        }
                    }
                    // global stiffness = transpose(T) * local stiffness * T
                    MatrixMultiplication(24, 24, 24, 24, transformT, localK);
                    // The first call leaves Tᵀ·K in MultiplyMatrix, and this call uses it as the
                    // left input and multiplies by T.
                    MatrixMultiplication(24, 24, 24, 24, MultiplyMatrix, transform);
                    // Copied out straight away so later MatrixMultiplication calls cannot change
                    // this element's global matrix.
                    int globalRow = 0;
                    while (globalRow < 24)
                    {
                        int globalColumn = 0;
                        while (globalColumn < 24)
                        {
                            shellkglobal[element, globalRow, globalColumn] = MultiplyMatrix[globalRow, globalColumn];
                            globalColumn += 1;
                        }
                        globalRow += 1;
                    }
                    // Advances the global element number. The loop stops after ElementNo[wall]
                    // elements counted from elementOffset.
                    element += 1;
                }
                // Moves the offset past this wall's elements, so the next wall's elements continue
                // the numbering.
                elementOffset += ElementNo[wall];
                wall += 1;
            }
        }
    }
}
