/*
 * Builds, for every element of every wall shell, an in-plane quadrilateral stiffness with u, v and
 * a drilling rotation at each corner, then rotates it into global axes. Results go into
 * shellkLocal and shellkglobal, indexed by a running element number that continues from one shell
 * to the next. Per shell, two axes read from StructuralModelAnalysisBridge give a 3×3
 * direction-cosine block that fills the 24×24 transform. Per element, corner coordinates from
 * PSnode give rectangle half-sizes, then the Jacobian, strain-displacement rows, Gauss-summed
 * membrane stiffness and a drilling penalty. Scratch arrays and the shared MultiplyMatrix field
 * are reused for every element, so each product must be copied out before the next
 * MatrixMultiplication call.
 */
using System;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    internal partial class AnalysisModel
    {
        /// <summary>
        /// Builds the local and global stiffness matrices of the wall shell elements,
        /// modelled as plane-stress membranes with drilling rotations.
        /// </summary>
        private void ShearWallAnalysis3111()
        {
            // Both arrays are allocated afresh on each call, so every entry starts at zero, and
            // entries never written below stay zero. The first index is the running element
            // number, so the sum of ElementNo over all PSNumber shells must not exceed
            // ShellMesh.Number, or the writes throw IndexOutOfRangeException.
            shellkLocal = new double[ShellMesh.Number, 24, 24];
            shellkglobal = new double[ShellMesh.Number, 24, 24];

            // 0.577350269 is 1/√3, the abscissa of two-point Gauss–Legendre quadrature, whose
            // weights are all 1; that is why the four point stiffnesses are later summed without
            // weights.
            const double gaussPoint = 0.577350269;
            // Point g lies in the same quadrant as corner node g, (+,+), (+,−), (−,−), (−,+),
            // matching the corner layout set from halfX and halfY.
            double[] gaussXi = { gaussPoint, gaussPoint, -gaussPoint, -gaussPoint };
            double[] gaussEta = { gaussPoint, -gaussPoint, -gaussPoint, gaussPoint };

            // Derivatives of the bilinear shape functions and of the edge drilling functions,
            // indexed [node or edge, gauss point].
            double[,] shapeDXi = new double[4, 4];
            double[,] shapeDEta = new double[4, 4];
            double[,] drillDXi = new double[4, 4];
            double[,] drillDEta = new double[4, 4];
            // The derivatives are those of N0 = (1+ξ)(1+η)/4 with node 0 at (1,1), node 1 at
            // (1,−1), node 2 at (−1,−1) and node 3 at (−1,1). The edge functions are bubbles on
            // the edge from node k to k+1, for example M0 = (1+ξ)(1−η²)/2 on ξ = 1. At ξ = η = 0
            // they reduce to centerDerivatives.
            for (int g = 0; g < 4; g++)
            {
                double xi = gaussXi[g];
                double eta = gaussEta[g];
                drillDXi[0, g] = (1d - Math.Pow(eta, 2d)) / 2d;
                drillDXi[1, g] = -xi * (1d - eta);
                drillDXi[2, g] = -(1d - Math.Pow(eta, 2d)) / 2d;
                drillDXi[3, g] = -xi * (1d + eta);
                drillDEta[0, g] = -eta * (1d + xi);
                drillDEta[1, g] = -(1d - Math.Pow(xi, 2d)) / 2d;
                drillDEta[2, g] = -eta * (1d - xi);
                drillDEta[3, g] = (1d - Math.Pow(xi, 2d)) / 2d;
                shapeDXi[0, g] = (1d + eta) / 4d;
                shapeDXi[1, g] = (1d - eta) / 4d;
                shapeDXi[2, g] = -(1d - eta) / 4d;
                shapeDXi[3, g] = -(1d + eta) / 4d;
                shapeDEta[0, g] = (1d + xi) / 4d;
                shapeDEta[1, g] = -(1d + xi) / 4d;
                shapeDEta[2, g] = -(1d - xi) / 4d;
                shapeDEta[3, g] = (1d - xi) / 4d;
            }

            // Same derivatives at the element centre: [node, {dN/dxi, dN/deta, dM/dxi, dM/deta}]
            double[,] centerDerivatives =
            {
                { 0.25, 0.25, 0.5, 0d },
                { 0.25, -0.25, 0d, -0.5 },
                { -0.25, -0.25, -0.5, 0d },
                { -0.25, 0.25, 0d, 0.5 }
            };

            // These are allocated once and overwritten per element. Entries never assigned keep
            // their initial zero: the off-diagonal blocks of transform, the shear-coupling terms
            // of elasticity and unused strainMatrix slots.
            double[,] transform = new double[24, 24];
            double[,] transformT = new double[24, 24];
            double[,] elasticity = new double[3, 3];
            double[,] jacobian = new double[2, 2];
            double[,,] strainMatrix = new double[4, 3, 12];
            double[,,] gaussStiffness = new double[4, 12, 12];
            double[,] membraneStiffness = new double[12, 12];
            double[,] rotationRow = new double[1, 12];
            double[,] rotationColumn = new double[12, 1];
            double[,] localStiffness = new double[24, 24];
            double[] nodeX = new double[4];
            double[] nodeY = new double[4];
            double[] edgeLength = new double[4];
            double[] edgeCos = new double[4];
            double[] edgeSin = new double[4];
            double[] drillX = new double[4];
            double[] drillY = new double[4];
            // Sends local DOF 0, 1, 2 (u, v, drilling rotation) to positions 0, 1 and 5 of a
            // node's six DOFs.
            int[] dofMap = { 0, 1, 5 };

            // Converts a shell's local element index into the running index. If ElementNo[0] is 6,
            // shell 1's elements start at 6.
            int elementOffset = 0;
            for (int shell = 0; shell < PSNumber; shell++)
            {
                // The bridge numbers shells from 1, hence shell + 1. Axes 1 and 3 are each read as
                // the vector from their point 1 to point 2.
                double axisX = StructuralModelAnalysisBridge.GetShellAxisX2(shell + 1, 1) - StructuralModelAnalysisBridge.GetShellAxisX1(shell + 1, 1);
                double axisY = StructuralModelAnalysisBridge.GetShellAxisY2(shell + 1, 1) - StructuralModelAnalysisBridge.GetShellAxisY1(shell + 1, 1);
                double axisZ = StructuralModelAnalysisBridge.GetShellAxisZ2(shell + 1, 1) - StructuralModelAnalysisBridge.GetShellAxisZ1(shell + 1, 1);
                double axisLength = Math.Sqrt(Math.Pow(axisX, 2d) + Math.Pow(axisY, 2d) + Math.Pow(axisZ, 2d));
                double secondX = StructuralModelAnalysisBridge.GetShellAxisX2(shell + 1, 3) - StructuralModelAnalysisBridge.GetShellAxisX1(shell + 1, 3);
                double secondY = StructuralModelAnalysisBridge.GetShellAxisY2(shell + 1, 3) - StructuralModelAnalysisBridge.GetShellAxisY1(shell + 1, 3);
                double secondZ = StructuralModelAnalysisBridge.GetShellAxisZ2(shell + 1, 3) - StructuralModelAnalysisBridge.GetShellAxisZ1(shell + 1, 3);
                // normal = second × axis and third = axis × unit normal, so the three cosine rows
                // are mutually perpendicular. If the two axes are parallel or either has zero
                // length, a length is zero and the cosines become NaN or infinite.
                double normalX = secondY * axisZ - secondZ * axisY;
                double normalY = -(secondX * axisZ - axisX * secondZ);
                double normalZ = secondX * axisY - axisX * secondY;
                double normalLength = Math.Sqrt(Math.Pow(normalX, 2d) + Math.Pow(normalY, 2d) + Math.Pow(normalZ, 2d));
                double thirdX = axisY * normalZ / normalLength - axisZ * normalY / normalLength;
                double thirdY = -(axisX * normalZ / normalLength - axisZ * normalX / normalLength);
                double thirdZ = axisX * normalY / normalLength - axisY * normalX / normalLength;
                double thirdLength = Math.Sqrt(Math.Pow(thirdX, 2d) + Math.Pow(thirdY, 2d) + Math.Pow(thirdZ, 2d));

                double[,] cosines =
                {
                    { axisX / axisLength, axisY / axisLength, axisZ / axisLength },
                    { normalX / normalLength, normalY / normalLength, normalZ / normalLength },
                    { thirdX / thirdLength, thirdY / thirdLength, thirdZ / thirdLength }
                };
                // The same 3×3 block goes on all eight diagonal blocks, covering translations and
                // rotations of the four nodes. transformT is rebuilt in full for each shell.
                for (int block = 0; block < 8; block++)
                {
                    for (int row = 0; row < 3; row++)
                    {
                        for (int column = 0; column < 3; column++)
                        {
                            transform[3 * block + row, 3 * block + column] = cosines[row, column];
                        }
                    }
                }
                for (int row = 0; row < 24; row++)
                {
                    for (int column = 0; column < 24; column++)
                    {
                        transformT[column, row] = transform[row, column];
                    }
                }

                // element indexes shellkLocal and shellkglobal, while localElement indexes PSnode.
                for (int element = elementOffset; element < ElementNo[shell] + elementOffset; element++)
                {
                    int localElement = element - elementOffset;

                    double halfX, halfY;
                    // Only the coordinate triples at PSnode indices 0–2, 3–5 and 9–11 are passed.
                    // The element is then treated as a 2·halfX by 2·halfY rectangle centred on the
                    // origin.
                    WallQuadLocalHalfSizes(PSnode[shell, localElement, 0], PSnode[shell, localElement, 1], PSnode[shell, localElement, 2],
                        PSnode[shell, localElement, 3], PSnode[shell, localElement, 4], PSnode[shell, localElement, 5],
                        PSnode[shell, localElement, 9], PSnode[shell, localElement, 10], PSnode[shell, localElement, 11],
                        out halfX, out halfY);
                    nodeX[0] = halfX;
                    nodeX[1] = halfX;
                    nodeX[2] = -halfX;
                    nodeX[3] = -halfX;
                    nodeY[0] = halfY;
                    nodeY[1] = -halfY;
                    nodeY[2] = -halfY;
                    nodeY[3] = halfY;

                    // Edge k runs from node k to node k+1.
                    for (int edge = 0; edge < 4; edge++)
                    {
                        // (edge + 1) % 4 wraps edge 3 back to node 0. Clamping the length at
                        // CbPdTol keeps the cosine and sine divisions finite for coincident nodes.
                        // With halfX 1 and halfY 0.5, edge 0 runs from (1, 0.5) to (1, −0.5),
                        // giving length 1, cos 0 and sin −1.
                        int next = (edge + 1) % 4;
                        double deltaX = nodeX[edge] - nodeX[next];
                        double deltaY = nodeY[edge] - nodeY[next];
                        double length = Math.Sqrt(deltaX * deltaX + deltaY * deltaY);
                        if (length < CbPdTol) length = CbPdTol;
                        edgeLength[edge] = length;
                        edgeCos[edge] = (nodeX[next] - nodeX[edge]) / length;
                        edgeSin[edge] = (nodeY[next] - nodeY[edge]) / length;
                    }

                    // The per-element transform and transformT passed here, together with the same
                    // three coordinate triples, are what the final Tᵀ K T product uses.
                    FillShellTFromQuadNodes(transform, transformT,
                        PSnode[shell, localElement, 0], PSnode[shell, localElement, 1], PSnode[shell, localElement, 2],
                        PSnode[shell, localElement, 3], PSnode[shell, localElement, 4], PSnode[shell, localElement, 5],
                        PSnode[shell, localElement, 9], PSnode[shell, localElement, 10], PSnode[shell, localElement, 11]);

                    // Plane-stress elasticity matrix
                    double factor = PSE[shell] / (1d - Math.Pow(PSmue[shell], 2d));
                    // With PSE 30000 and PSmue 0.2, factor is 31250, [0,1] is 6250 and [2,2] is
                    // 12500. A PSmue of 1 divides by zero.
                    elasticity[0, 0] = factor;
                    elasticity[0, 1] = factor * PSmue[shell];
                    elasticity[1, 0] = elasticity[0, 1];
                    elasticity[1, 1] = elasticity[0, 0];
                    elasticity[2, 2] = factor * (1d - PSmue[shell]) / 2d;

                    // Jacobian at the first gauss point
                    jacobian[0, 0] = shapeDXi[0, 0] * nodeX[0] + shapeDXi[1, 0] * nodeX[1] + shapeDXi[2, 0] * nodeX[2] + shapeDXi[3, 0] * nodeX[3];
                    jacobian[1, 0] = shapeDEta[0, 0] * nodeX[0] + shapeDEta[1, 0] * nodeX[1] + shapeDEta[2, 0] * nodeX[2] + shapeDEta[3, 0] * nodeX[3];
                    jacobian[0, 1] = shapeDXi[0, 0] * nodeY[0] + shapeDXi[1, 0] * nodeY[1] + shapeDXi[2, 0] * nodeY[2] + shapeDXi[3, 0] * nodeY[3];
                    jacobian[1, 1] = shapeDEta[0, 0] * nodeY[0] + shapeDEta[1, 0] * nodeY[1] + shapeDEta[2, 0] * nodeY[2] + shapeDEta[3, 0] * nodeY[3];
                    // Because the corners form an origin-centred rectangle, the Jacobian is
                    // diag(halfX, halfY) at every point, so evaluating it at the first Gauss point
                    // holds for all four. With halfX 1 and halfY 0.5 the determinant is 0.5.
                    double determinant = jacobian[0, 0] * jacobian[1, 1] - jacobian[0, 1] * jacobian[1, 0];
                    double[,] inverse = InvertMatrix(jacobian);
                    // The inverse turns ξ, η derivatives into x, y ones: ∂N/∂x =
                    // inverse[0,0]·∂N/∂ξ + inverse[0,1]·∂N/∂η. In the example dXiDx is 1, dEtaDy
                    // is 2 and both cross terms are 0.
                    double dXiDx = inverse[0, 0];
                    double dEtaDx = inverse[0, 1];
                    double dXiDy = inverse[1, 0];
                    double dEtaDy = inverse[1, 1];

                    for (int edge = 0; edge < 4; edge++)
                    {
                        // The coefficients are L/8 times (sin, −cos), a vector perpendicular to
                        // the edge. Edge 0 in the example gives drillX −0.125 and drillY 0.
                        drillX[edge] = edgeLength[edge] * edgeSin[edge] / 8d;
                        drillY[edge] = -edgeLength[edge] * edgeCos[edge] / 8d;
                    }

                    // Strain-displacement matrices (u, v, drilling rotation per node) at each gauss point
                    for (int g = 0; g < 4; g++)
                    {
                        for (int node = 0; node < 4; node++)
                        {
                            // Row 0 is εx, row 1 εy and row 2 γxy, and columns 3·node + 0, 1, 2
                            // hold u, v and the rotation. Rotation columns combine the two edges
                            // meeting at the node through DrillingEdgeTerm. Every written entry is
                            // assigned, not accumulated, so the previous element's values are
                            // overwritten. Slots (row 0, v) and (row 1, u) are never written and
                            // stay zero.
                            double dNdx = dXiDx * shapeDXi[node, g] + dEtaDx * shapeDEta[node, g];
                            double dNdy = dXiDy * shapeDXi[node, g] + dEtaDy * shapeDEta[node, g];
                            double xDXi = DrillingEdgeTerm(drillX, drillDXi, node, g);
                            double xDEta = DrillingEdgeTerm(drillX, drillDEta, node, g);
                            double yDXi = DrillingEdgeTerm(drillY, drillDXi, node, g);
                            double yDEta = DrillingEdgeTerm(drillY, drillDEta, node, g);

                            strainMatrix[g, 0, 3 * node] = dNdx;
                            strainMatrix[g, 0, 3 * node + 2] = dXiDx * xDXi + dEtaDx * xDEta;
                            strainMatrix[g, 1, 3 * node + 1] = dNdy;
                            strainMatrix[g, 1, 3 * node + 2] = dXiDy * yDXi + dEtaDy * yDEta;
                            strainMatrix[g, 2, 3 * node] = dNdy;
                            strainMatrix[g, 2, 3 * node + 1] = dNdx;
                            strainMatrix[g, 2, 3 * node + 2] = dXiDy * xDXi + dEtaDy * xDEta + dXiDx * yDXi + dEtaDx * yDEta;
                        }
                    }

                    // Remove the mean drilling strain from every gauss point
                    double[,] drillingMean = new double[3, 12];
                    // drillingMean is new for each element, so it starts at zero. After the
                    // subtraction, each rotation column sums to zero over the four points, while
                    // the u and v columns are unchanged.
                    for (int g = 0; g < 4; g++)
                    {
                        for (int row = 0; row < 3; row++)
                        {
                            for (int node = 0; node < 4; node++)
                            {
                                // The sum is divided by the number of points, giving the mean.
                                // That mean is subtracted at every gauss point.
                                drillingMean[row, 3 * node + 2] = drillingMean[row, 3 * node + 2] + strainMatrix[g, row, 3 * node + 2] / 4d;
                            }
                        }
                    }
                    for (int g = 0; g < 4; g++)
                    {
                        for (int row = 0; row < 3; row++)
                        {
                            for (int node = 0; node < 4; node++)
                            {
                                strainMatrix[g, row, 3 * node + 2] = strainMatrix[g, row, 3 * node + 2] - drillingMean[row, 3 * node + 2];
                            }
                        }
                    }

                    // Membrane stiffness: B^T D B at each gauss point
                    double[,] strain = new double[3, 12];
                    double[,] strainT = new double[12, 3];
                    for (int g = 0; g < 4; g++)
                    {
                        for (int row = 0; row < 3; row++)
                        {
                            for (int column = 0; column < 12; column++)
                            {
                                strain[row, column] = strainMatrix[g, row, column];
                                strainT[column, row] = strainMatrix[g, row, column];
                            }
                        }
                        // The 12×3 product Bᵀ·D is read back from MultiplyMatrix and fed into the
                        // second call, giving Bᵀ D B. That result is copied into gaussStiffness
                        // before the next point's call overwrites MultiplyMatrix.
                        MatrixMultiplication(12, 3, 3, 3, strainT, elasticity);
                        MatrixMultiplication(12, 3, 3, 12, MultiplyMatrix, strain);
                        for (int row = 0; row < 12; row++)
                        {
                            for (int column = 0; column < 12; column++)
                            {
                                gaussStiffness[g, row, column] = MultiplyMatrix[row, column];
                            }
                        }
                    }
                    for (int row = 0; row < 12; row++)
                    {
                        for (int column = 0; column < 12; column++)
                        {
                            // With unit weights and a constant determinant, thickness and area
                            // enter as a single factor. With PSt 0.2 and a determinant of 0.5,
                            // each summed entry is scaled by 0.1.
                            membraneStiffness[row, column] = PSt[shell] * determinant * (gaussStiffness[0, row, column] + gaussStiffness[1, row, column] + gaussStiffness[2, row, column] + gaussStiffness[3, row, column]);
                        }
                    }

                    // Drilling penalty from the rotation mismatch at the element centre
                    double penalty = 0.025 * PSt[shell] * PSE[shell] / (2d * (1d + PSmue[shell]));
                    // The penalty is 0.025·PSt·PSE/(2(1+PSmue)); PSE 30000, PSmue 0.2 and PSt 0.2
                    // give 62.5. Dotted with the 12 DOFs, the row yields the centre rotation minus
                    // ½(∂v/∂x − ∂u/∂y), including the drilling part of u and v. For node 0 in the
                    // example, the u entry is 0.5·2·0.25 = 0.25 and the v entry is −0.5·1·0.25 =
                    // −0.125.
                    for (int node = 0; node < 4; node++)
                    {
                        rotationRow[0, 3 * node] = 0.5 * (dXiDy * centerDerivatives[node, 0] + dEtaDy * centerDerivatives[node, 1]);
                        rotationRow[0, 3 * node + 1] = -0.5 * (dXiDx * centerDerivatives[node, 0] + dEtaDx * centerDerivatives[node, 1]);
                        double rotation = dXiDy * DrillingEdgeTerm(drillX, centerDerivatives, node, 2) + dEtaDy * DrillingEdgeTerm(drillX, centerDerivatives, node, 3);
                        rotation = rotation - dXiDx * DrillingEdgeTerm(drillY, centerDerivatives, node, 2) - dEtaDx * DrillingEdgeTerm(drillY, centerDerivatives, node, 3);
                        // The 0.25 is the value every bilinear N_i takes at the centre, which
                        // weights the nodal rotation.
                        rotationRow[0, 3 * node + 2] = 0.5 * rotation + 0.25;
                    }
                    // rotationColumn is the transpose of rotationRow, so the 12×1 by 1×12 product
                    // is the rank-one matrix rowᵀ·row. Scaled by the penalty, it stiffens only the
                    // mismatch that the row measures.
                    for (int column = 0; column < 12; column++)
                    {
                        rotationColumn[column, 0] = rotationRow[0, column];
                    }
                    MatrixMultiplication(12, 1, 1, 12, rotationColumn, rotationRow);
                    for (int row = 0; row < 12; row++)
                    {
                        for (int column = 0; column < 12; column++)
                        {
                            membraneStiffness[row, column] = membraneStiffness[row, column] + MultiplyMatrix[row, column] * penalty;
                        }
                    }

                    // Place u, v and drilling DOFs into the 6-DOF-per-node local matrix
                    for (int rowNode = 0; rowNode < 4; rowNode++)
                    {
                        for (int columnNode = 0; columnNode < 4; columnNode++)
                        {
                            for (int row = 0; row < 3; row++)
                            {
                                for (int column = 0; column < 3; column++)
                                {
                                    // Each 3×3 node block is placed at rows and columns 6·node +
                                    // {0, 1, 5}. Membrane entry (3, 5), node 1's u against its
                                    // rotation, lands at (6, 11). Positions 2, 3 and 4 of each
                                    // node are not written and stay zero.
                                    shellkLocal[element, 6 * rowNode + dofMap[row], 6 * columnNode + dofMap[column]] = membraneStiffness[3 * rowNode + row, 3 * columnNode + column];
                                }
                            }
                        }
                    }

                    // Global stiffness: T^T K T
                    for (int row = 0; row < 24; row++)
                    {
                        for (int column = 0; column < 24; column++)
                        {
                            // Copies the element's slice into a plain 24×24 array for
                            // MatrixMultiplication.
                            localStiffness[row, column] = shellkLocal[element, row, column];
                        }
                    }
                    // Computes Tᵀ·K, then (Tᵀ·K)·T, with the first result taken from
                    // MultiplyMatrix as input to the second call.
                    MatrixMultiplication(24, 24, 24, 24, transformT, localStiffness);
                    MatrixMultiplication(24, 24, 24, 24, MultiplyMatrix, transform);
                    for (int row = 0; row < 24; row++)
                    {
                        for (int column = 0; column < 24; column++)
                        {
                            shellkglobal[element, row, column] = MultiplyMatrix[row, column];
                        }
                    }
                }
                // Advances past this shell's elements, so the next shell writes after them.
                elementOffset += ElementNo[shell];
            }
        }

        /// <summary>
        /// Drilling contribution of a node from its own edge and the edge before it.
        /// </summary>
        private static double DrillingEdgeTerm(double[] coefficient, double[,] values, int node, int column)
        {
            // (node + 3) % 4 is the edge ending at node, giving 3 for node 0 instead of a negative
            // index. node must be in 0 to 3.
            int previous = (node + 3) % 4;
            // A node's rotation enters the edge it starts with a plus sign and the edge it ends
            // with a minus sign. For node 0 this is drillX[0]·values[0, c] − drillX[3]·values[3,
            // c].
            return coefficient[node] * values[node, column] - coefficient[previous] * values[previous, column];
        }
    }
}
