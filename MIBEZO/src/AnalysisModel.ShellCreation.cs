/*
 * Builds shell records in the analysis model's parallel, 1-based shell arrays, each new shell
 * taking the next slot of the shared ShellNumber counter. addDefShell copies a shell from
 * StructuralModelAnalysisBridge, joint numbers, loads, axes, mesh and modifiers included.
 * addshells builds a shell from the coordinates in Myglobals, reusing an existing joint within
 * tolerance or adding a new one, then calls CalculatePropertiesShell, which stores area, perimeter
 * and center and then calls CalculateLocalAxesShell. Both builders first rotate the outline to
 * start at a corner, then drop intermediate points that lie on a straight run. addDefShell reads
 * JointXReal/JointYReal for the shell's joints, and addshells needs Myglobals.PointNumbersTemp and
 * its point arrays filled, so those must be set before either call.
 */
using System;
using System.Windows.Forms;
using ETABSv1;
using MIBEZO;
using MIBEZO.Core.Model;
using MIBEZO.Classes;

namespace MIBEZO
{
    internal partial class AnalysisModel
    {
        /// <summary>
        /// Appends a copy of bridge shell AnyShell as shell ShellNumber + 1. It keeps only the
        /// corner joints, found with the XY-plane direction test used in addshells, so a side split
        /// by extra joints collapses to one edge.
        /// </summary>
        private void addDefShell(int AnyShell)
        {
            int v = 1;
            int PointNumbersTemp = StructuralModelAnalysisBridge.GetShellPointNumbers(AnyShell);
            int k = 0;
            // Sized n + 1 so that slots 1..n can be used; slot 0 is left unused, as in every array
            // in this file.
            int[] PointNumberTemp = new int[PointNumbersTemp + 1];
            double x1, y1, x2, y2, x3, y3, ss, tt;
            int PointNumber = 0;
            int xx = 0;
            int yy = 0;
            int[] sharpcornertemp = new int[PointNumbersTemp + 1];
            int jj = 0;
            int rr, ff;

            StructuralShellElement shellClass;
            int loadCount;

            // First pass: from each start point i, finds the first later point j where the
            // direction i→j differs from j→next by at least TcAbsFloorN radians. That point
            // becomes the start of the rotated outline. Only X and Y enter the test.
            for (int i = 1; i <= PointNumbersTemp - 1; i++)
            {
                PointNumber = StructuralModelAnalysisBridge.GetShellJointNo(AnyShell, i);
                x1 = JointXReal[PointNumber];
                y1 = JointYReal[PointNumber];

                for (int j = i + 1; j <= PointNumbersTemp; j++)
                {
                    k = j + 1;
                    // The point after the last one is point 1, so the outline is treated as
                    // closed.
                    if (k > PointNumbersTemp) k = 1;
                    xx = StructuralModelAnalysisBridge.GetShellJointNo(AnyShell, j);
                    yy = StructuralModelAnalysisBridge.GetShellJointNo(AnyShell, k);
                    x2 = JointXReal[xx];
                    y2 = JointYReal[xx];
                    x3 = JointXReal[yy];
                    y3 = JointYReal[yy];
                    ss = Math.Atan2(y2 - y1, x2 - x1);
                    tt = Math.Atan2(y3 - y2, x3 - x2);
                    if (Math.Abs(ss - tt) >= TcAbsFloorN)
                    {
                        jj = j;
                        break;
                    }
                }
                // Leaves the outer loop too once a corner is found; if none is found, jj stays 0.
                if (jj > 0) break;
            }

            rr = 0;
            ff = 0;
            // Rotates the joint list to start at corner jj. Example: n = 5, jj = 3 gives f = 3..7
            // and ff = 3, 4, 5, 1, 2.
            for (int f = jj; f <= PointNumbersTemp + jj - 1; f++)
            {
                rr++;
                ff = f;
                if (ff > PointNumbersTemp) ff -= PointNumbersTemp;
                sharpcornertemp[rr] = StructuralModelAnalysisBridge.GetShellJointNo(AnyShell, ff);
            }

            PointNumberTemp[1] = sharpcornertemp[1];
            // Second pass keeps one point per change of direction. Example: square
            // (2,0),(2,2),(0,2),(0,0) with extra point (1,0), rotated to start at (2,0), keeps the
            // four square corners and drops (1,0), since (0,0)→(1,0) and (1,0)→(2,0) share angle
            // 0. v ends at 4.
            for (int i = 1; i <= PointNumbersTemp - 1; i++)
            {
                PointNumber = sharpcornertemp[i];
                x1 = JointXReal[PointNumber];
                y1 = JointYReal[PointNumber];
                for (int j = i + 1; j <= PointNumbersTemp; j++)
                {
                    k = j + 1;
                    if (k > PointNumbersTemp) k = 1;
                    xx = sharpcornertemp[j];
                    yy = sharpcornertemp[k];
                    x2 = JointXReal[xx];
                    y2 = JointYReal[xx];
                    x3 = JointXReal[yy];
                    y3 = JointYReal[yy];
                    ss = Math.Atan2(y2 - y1, x2 - x1);
                    tt = Math.Atan2(y3 - y2, x3 - x2);
                    if (Math.Abs(ss - tt) >= TcAbsFloorN)
                    {
                        v++;
                        PointNumberTemp[v] = xx;
                        // After the outer i++, the next search starts from the kept point j, so
                        // the points skipped between i and j are dropped.
                        i = j - 1;
                        break;
                    }
                }
                // Ends the pass once the search start reaches the last point.
                if (i >= PointNumbersTemp)
                {
                    break;
                }
            }

            // ShellNumber is incremented before any store, so every array below is written at the
            // new shell's index.
            ShellNumber++;
            ShellPointNumbers[ShellNumber] = v;
            ShellType[ShellNumber] = StructuralModelAnalysisBridge.GetShellType(AnyShell);
            ShellSection[ShellNumber] = StructuralModelAnalysisBridge.GetShellSection(AnyShell);
            ShellRotateAngel[ShellNumber] = StructuralModelAnalysisBridge.GetShellRotateAngle(AnyShell);

            for (int i = 1; i <= v; i++)
            {
                ShellJointNo[ShellNumber, i] = PointNumberTemp[i];
            }

            shellClass = null;
            loadCount = 0;
            // The load count is 0 when the store has no entry for AnyShell, the entry is null or
            // its Loads list is null.
            if (ShellStoreAccess.TryGetShell(AnyShell, out shellClass) && shellClass != null)
                loadCount = shellClass.Loads?.Count ?? 0;

            ShellLoadNumber[ShellNumber] = loadCount;
            // Loads is 0-based while the per-shell load slots are 1-based, hence j - 1.
            for (int j = 1; j <= loadCount; j++)
            {
                StructuralShellLoad L = shellClass.Loads[j - 1];
                ShellLoadPattern[ShellNumber, j] = L.PatternIndex;
                ShellLoadType[ShellNumber, j] = L.LoadType;
                ShellLoadDirection[ShellNumber, j] = L.Direction;
                ShellLoadUniform[ShellNumber, j] = L.Uniform;
                ShellLoadA[ShellNumber, j] = L.A;
                ShellLoadB[ShellNumber, j] = L.B;
                ShellLoadC[ShellNumber, j] = L.C;
                ShellLoadD[ShellNumber, j] = L.D;
                ShellLoadRestriction[ShellNumber, j] = L.Restriction;
            }

            // Axis end points are read for components 1 to 3.
            for (int j = 1; j <= 3; j++)
            {
                ShellAxisX1[ShellNumber, j] = StructuralModelAnalysisBridge.GetShellAxisX1(AnyShell, j);
                ShellAxisX2[ShellNumber, j] = StructuralModelAnalysisBridge.GetShellAxisX2(AnyShell, j);
                ShellAxisY1[ShellNumber, j] = StructuralModelAnalysisBridge.GetShellAxisY1(AnyShell, j);
                ShellAxisY2[ShellNumber, j] = StructuralModelAnalysisBridge.GetShellAxisY2(AnyShell, j);
                ShellAxisZ1[ShellNumber, j] = StructuralModelAnalysisBridge.GetShellAxisZ1(AnyShell, j);
                ShellAxisZ2[ShellNumber, j] = StructuralModelAnalysisBridge.GetShellAxisZ2(AnyShell, j);
            }

            ShellCenterX[ShellNumber] = StructuralModelAnalysisBridge.GetShellCenterX(AnyShell);
            ShellCenterY[ShellNumber] = StructuralModelAnalysisBridge.GetShellCenterY(AnyShell);
            ShellCenterZ[ShellNumber] = StructuralModelAnalysisBridge.GetShellCenterZ(AnyShell);
            ShellAria[ShellNumber] = StructuralModelAnalysisBridge.GetShellArea(AnyShell);
            ShellPerimeter[ShellNumber] = StructuralModelAnalysisBridge.GetShellPerimeter(AnyShell);

            // Copies five envelope entries, indexes 0 to 4.
            for (int j = 0; j <= 4; j++)
            {
                ShellEnvelpoX[ShellNumber, j] = StructuralModelAnalysisBridge.GetShellEnvelpoX(AnyShell, j);
                ShellEnvelpoY[ShellNumber, j] = StructuralModelAnalysisBridge.GetShellEnvelpoY(AnyShell, j);
                ShellEnvelpoZ[ShellNumber, j] = StructuralModelAnalysisBridge.GetShellEnvelpoZ(AnyShell, j);
            }

            ShellMeshType[ShellNumber] = StructuralModelAnalysisBridge.GetShellMeshType(AnyShell);
            ShellMeshDictance[ShellNumber] = StructuralModelAnalysisBridge.GetShellMeshDistance(AnyShell);
            ShellMeshEdgeRestraint[ShellNumber] = StructuralModelAnalysisBridge.GetShellMeshEdgeRestraint(AnyShell);
            ShellNumberOfMeshLinesX[ShellNumber] = StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesX(AnyShell);
            ShellNumberOfMeshLinesY[ShellNumber] = StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesY(AnyShell);

            // Copies count + 1 mesh lines, indexes 0 through ShellNumberOfMeshLinesX inclusive;
            // the Y loop below does the same.
            for (int j = 0; j <= ShellNumberOfMeshLinesX[ShellNumber]; j++)
            {
                ShellMeshLineXx1[ShellNumber, j] = StructuralModelAnalysisBridge.GetShellMeshLineXx1(AnyShell, j);
                ShellMeshLineXy1[ShellNumber, j] = StructuralModelAnalysisBridge.GetShellMeshLineXy1(AnyShell, j);
                ShellMeshLineXz1[ShellNumber, j] = StructuralModelAnalysisBridge.GetShellMeshLineXz1(AnyShell, j);
                ShellMeshLineXx2[ShellNumber, j] = StructuralModelAnalysisBridge.GetShellMeshLineXx2(AnyShell, j);
                ShellMeshLineXy2[ShellNumber, j] = StructuralModelAnalysisBridge.GetShellMeshLineXy2(AnyShell, j);
                ShellMeshLineXz2[ShellNumber, j] = StructuralModelAnalysisBridge.GetShellMeshLineXz2(AnyShell, j);
            }

            for (int j = 0; j <= ShellNumberOfMeshLinesY[ShellNumber]; j++)
            {
                ShellMeshLineYx1[ShellNumber, j] = StructuralModelAnalysisBridge.GetShellMeshLineYx1(AnyShell, j);
                ShellMeshLineYy1[ShellNumber, j] = StructuralModelAnalysisBridge.GetShellMeshLineYy1(AnyShell, j);
                ShellMeshLineYz1[ShellNumber, j] = StructuralModelAnalysisBridge.GetShellMeshLineYz1(AnyShell, j);
                ShellMeshLineYx2[ShellNumber, j] = StructuralModelAnalysisBridge.GetShellMeshLineYx2(AnyShell, j);
                ShellMeshLineYy2[ShellNumber, j] = StructuralModelAnalysisBridge.GetShellMeshLineYy2(AnyShell, j);
                ShellMeshLineYz2[ShellNumber, j] = StructuralModelAnalysisBridge.GetShellMeshLineYz2(AnyShell, j);
            }

            ShellModifiersF11[ShellNumber] = StructuralModelAnalysisBridge.GetShellModifiersF11(AnyShell);
            ShellModifiersF22[ShellNumber] = StructuralModelAnalysisBridge.GetShellModifiersF22(AnyShell);
            ShellModifiersF12[ShellNumber] = StructuralModelAnalysisBridge.GetShellModifiersF12(AnyShell);
            ShellModifiersM11[ShellNumber] = StructuralModelAnalysisBridge.GetShellModifiersM11(AnyShell);
            ShellModifiersM22[ShellNumber] = StructuralModelAnalysisBridge.GetShellModifiersM22(AnyShell);
            ShellModifiersM12[ShellNumber] = StructuralModelAnalysisBridge.GetShellModifiersM12(AnyShell);
            ShellModifiersV13[ShellNumber] = StructuralModelAnalysisBridge.GetShellModifiersV13(AnyShell);
            ShellModifiersV23[ShellNumber] = StructuralModelAnalysisBridge.GetShellModifiersV23(AnyShell);
            ShellModifiersMass[ShellNumber] = StructuralModelAnalysisBridge.GetShellModifiersMass(AnyShell);
            ShellModifiersWeight[ShellNumber] = StructuralModelAnalysisBridge.GetShellModifiersWeight(AnyShell);
        }

        /// <summary>
        /// Creates a shell from the outline in Myglobals.PointXTemp/PointYTemp/PointZTemp. AnyType
        /// selects base restraints and the footing type, AnyShell (0 for none) names a bridge shell
        /// whose mesh, loads and modifiers replace the defaults, and RotateAngel is stored as
        /// given.
        /// </summary>
        private void addshells(int AnyType, int AnyShell, double RotateAngel)
        {
           
            // Restraint values given to new joints at the base story level: translations fixed
            // (1), rotations free (0).
            int ix = 1;
            int iy = 1;
            int iz = 1;
            int Dx = 0;
            int Dy = 0;
            int Dz = 0;


            // The slot is taken before the geometry work, so ShellNumber already names this shell
            // below and in CalculatePropertiesShell.
            ShellNumber++;
            
            int PointNumber = 1;
            int rr = 0;
            // Working copies, 1-based and sized from the global point count; the local
            // PointXTemp/PointYTemp/PointZTemp receive only the kept corners.
            double[] PointXSharpCorner = new double[Myglobals.PointNumbersTemp + 1];
            double[] PointYSharpCorner = new double[Myglobals.PointNumbersTemp + 1];
            double[] PointXTemp = new double[Myglobals.PointNumbersTemp + 1];
            double[] PointYTemp = new double[Myglobals.PointNumbersTemp + 1];
            double[] PointZSharpCorner = new double[Myglobals.PointNumbersTemp + 1];
            double[] PointZTemp = new double[Myglobals.PointNumbersTemp + 1];
            double x1, y1, x2, y2, x3, y3, ss, tt;
            int pointnumbertemp = 0;
            int yy = 0;
            int zz = 0;
            int cornerNumber;
            // Finds a starting corner with the same XY direction test as addDefShell, but on raw
            // coordinates instead of joint numbers.
            for (int i = 1; i <= Myglobals.PointNumbersTemp - 1; i++)
            {
                x1 = Myglobals.PointXTemp[i];
                y1 = Myglobals.PointYTemp[i];
                for (int j = i + 1; j <= Myglobals.PointNumbersTemp; j++)
                {
                  
                    rr = j + 1;
                    if (rr > Myglobals.PointNumbersTemp) rr = 1;
                    x2 = Myglobals.PointXTemp[j];
                    y2 = Myglobals.PointYTemp[j];
                    x3 = Myglobals.PointXTemp[rr];
                    y3 = Myglobals.PointYTemp[rr];

                    ss = Math.Atan2(y2 - y1, x2 - x1);
                    tt = Math.Atan2(y3 - y2, x3 - x2);
                    if (Math.Abs(ss - tt) >= TcAbsFloorN)
                    {
                        pointnumbertemp = j;
                        break;
                    }
                }
                if (pointnumbertemp > 0) break;
            }


            yy = 0;
            zz = 0;
            // Copies the outline starting at that corner, wrapping the index past the last point
            // back to 1, with Z carried along.
            for (int i = pointnumbertemp; i <= Myglobals.PointNumbersTemp + pointnumbertemp - 1; i++)
            {
                yy++;
                zz = i;
                if (zz > Myglobals.PointNumbersTemp) zz -= Myglobals.PointNumbersTemp;
                PointXSharpCorner[yy] = Myglobals.PointXTemp[zz];
                PointYSharpCorner[yy] = Myglobals.PointYTemp[zz];
                PointZSharpCorner[yy] = Myglobals.PointZTemp[zz];
            }

            PointXTemp[1] = PointXSharpCorner[1];
            PointYTemp[1] = PointYSharpCorner[1];
            PointZTemp[1] = PointZSharpCorner[1];

            // Keeps only direction changes. PointNumber starts at 1 for the starting corner and
            // ends as the corner count.
            for (int i = 1; i <= Myglobals.PointNumbersTemp - 1; i++)
            {
                x1 = PointXSharpCorner[i];
                y1 = PointYSharpCorner[i];
                for (int j = i + 1; j <= Myglobals.PointNumbersTemp; j++)
                {
                    rr = j + 1;
                    if (rr > Myglobals.PointNumbersTemp) rr = 1;
                    x2 = PointXSharpCorner[j];
                    y2 = PointYSharpCorner[j];
                    x3 = PointXSharpCorner[rr];
                    y3 = PointYSharpCorner[rr];

                    ss = Math.Atan2(y2 - y1, x2 - x1);
                    tt = Math.Atan2(y3 - y2, x3 - x2);
                    if (Math.Abs(ss - tt) >= TcAbsFloorN)
                    {
                        PointNumber = PointNumber + 1;
                        PointXTemp[PointNumber] = PointXSharpCorner[j];
                        PointYTemp[PointNumber] = PointYSharpCorner[j];
                        PointZTemp[PointNumber] = PointZSharpCorner[j];

                        i = j - 1;
                        break;
                    }
                }
                if (i >= Myglobals.PointNumbersTemp)
                {
                    break;
                }
            }

            // Defaults for a new shell: no loads, mesh type 2, edge restraint 1, mesh distance 1.0
            // and one mesh line each way. The AnyShell branch below replaces all but the rotation
            // angle.
            ShellPointNumbers[ShellNumber] = PointNumber;
            ShellLoadNumber[ShellNumber] = 0;
            ShellRotateAngel[ShellNumber] = RotateAngel;
            ShellMeshType[ShellNumber] = 2;
            ShellMeshEdgeRestraint[ShellNumber] = 1;
            ShellMeshDictance[ShellNumber] = 1.0;
            ShellNumberOfMeshLinesX[ShellNumber] = 1;
            ShellNumberOfMeshLinesY[ShellNumber] = 1;
            cornerNumber= 1;
            
            for (int i = 1; i <= ShellPointNumbers[ShellNumber]; i++)
            {
                // Rounding to rounding decimals before the joint search lets points that differ
                // only in tiny digits match one joint.
                double x = Math.Round(PointXTemp[i], rounding);
                double y = Math.Round(PointYTemp[i], rounding);
                double z = Math.Round(PointZTemp[i], rounding);

                int isExisting = 0;
                int indexJoint = 0;
                // Linear search over all joints; the first joint within TcAbsFloorN on all three
                // axes is reused.
                for (int j = 1; j <= JointNumber; j++)
                {
                    // The single & evaluates all three tests each time; the result matches &&.
                    if (Math.Abs(JointXReal[j] - x) <= TcAbsFloorN &
                        Math.Abs(JointYReal[j] - y) <= TcAbsFloorN &
                        Math.Abs(JointZReal[j] - z) <= TcAbsFloorN)
                    {
                        isExisting = 1;
                        indexJoint = j;
                        break;
                    }
                }

                // A new joint is appended only when no match exists, so restraints and loads of a
                // joint shared with earlier elements stay untouched.
                if (isExisting == 0)
                {
                    JointNumber = JointNumber + 1;
                    indexJoint = JointNumber;
                    JointXReal[indexJoint] = x;
                    JointYReal[indexJoint] = y;
                    JointZReal[indexJoint] = z;
                    
                    // Clears the new joint's forces and moments for each load pattern
                    // 1..Loads.Number.
                    for (int j = 1; j <= Loads.Number; j++)
                    {
                        JointPowerX[indexJoint, j] = 0;
                        JointPowerY[indexJoint, j] = 0;
                        JointPowerZ[indexJoint, j] = 0;
                        JointMomentXX[indexJoint, j] = 0;
                        JointMomentYY[indexJoint, j] = 0;
                        JointMomentZZ[indexJoint, j] = 0;

                    }

                    // Exact equality with the first story level after rounding; such joints get
                    // fixed translations only when AnyType is below 3, every other new joint is
                    // left free.
                    if (z == StructuralModelAnalysisBridge.GetStoryLevel(0) && AnyType < 3)
                    {
                        JointFixX[indexJoint] = ix;
                        JointFixY[indexJoint] = iy;
                        JointFixZ[indexJoint] = iz;
                        JointFixRX[indexJoint] = Dx;
                        JointFixRY[indexJoint] = Dy;
                        JointFixRZ[indexJoint] = Dz;
                    }
                    else
                    {
                        JointFixX[indexJoint] = 0;
                        JointFixY[indexJoint] = 0;
                        JointFixZ[indexJoint] = 0;
                        JointFixRX[indexJoint] = 0;
                        JointFixRY[indexJoint] = 0;
                        JointFixRZ[indexJoint] = 0;

                    }
                }

                // Any height change between consecutive kept corners marks the shell as type 2;
                // all corners at one height leave type 1.
                if (i < ShellPointNumbers[ShellNumber])
                {
                    if (PointZTemp[i] != PointZTemp[i + 1]) cornerNumber = 2;
                }

                ShellJointNo[ShellNumber, i] = indexJoint;

                
            }
            // AnyType 4 forces type 4 whatever the heights.
            if (AnyType == 4) cornerNumber = 4;
            ShellType[ShellNumber] = cornerNumber;
            // The section comes from the Slab, Wall or Footing selection that matches the type
            // found above.
            if (cornerNumber == 1) ShellSection[ShellNumber] = Slab.SelectedToDraw;
            if (cornerNumber == 2) ShellSection[ShellNumber] = Wall.SelectedToDraw;
            if (cornerNumber == 4) ShellSection[ShellNumber] = Footing.SelectedToDraw;
            // With a source shell, its mesh settings, loads and modifiers replace the defaults;
            // joints, type, section and rotation stay as built above.
            if (AnyShell != 0)
            {
                ShellMeshType[ShellNumber] = StructuralModelAnalysisBridge.GetShellMeshType(AnyShell);
                ShellMeshEdgeRestraint[ShellNumber] = StructuralModelAnalysisBridge.GetShellMeshEdgeRestraint(AnyShell);
                ShellMeshDictance[ShellNumber] = StructuralModelAnalysisBridge.GetShellMeshDistance(AnyShell);
                ShellNumberOfMeshLinesX[ShellNumber] = StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesX(AnyShell);
                ShellNumberOfMeshLinesY[ShellNumber] = StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesY(AnyShell);

                StructuralShellElement shellClass = null;
                int loadCount = 0;
                // Load count stays 0 when the store has no entry, the entry is null or its Loads
                // list is null.
                if (ShellStoreAccess.TryGetShell(AnyShell, out shellClass) && shellClass != null)
                    loadCount = shellClass.Loads?.Count ?? 0;

                ShellLoadNumber[ShellNumber] = loadCount;
                for (int j = 1; j <= loadCount; j++)
                {
                    StructuralShellLoad L = shellClass.Loads[j - 1];
                    ShellLoadPattern[ShellNumber, j] = L.PatternIndex;
                    ShellLoadType[ShellNumber, j] = L.LoadType;
                    ShellLoadDirection[ShellNumber, j] = L.Direction;
                    ShellLoadUniform[ShellNumber, j] = L.Uniform;
                    ShellLoadA[ShellNumber, j] = L.A;
                    ShellLoadB[ShellNumber, j] = L.B;
                    ShellLoadC[ShellNumber, j] = L.C;
                    ShellLoadD[ShellNumber, j] = L.D;
                    ShellLoadRestriction[ShellNumber, j] = L.Restriction;
                }
                
                ShellModifiersF11[ShellNumber] = StructuralModelAnalysisBridge.GetShellModifiersF11(AnyShell);
                ShellModifiersF22[ShellNumber] = StructuralModelAnalysisBridge.GetShellModifiersF22(AnyShell);
                ShellModifiersF12[ShellNumber] = StructuralModelAnalysisBridge.GetShellModifiersF12(AnyShell);
                ShellModifiersM11[ShellNumber] = StructuralModelAnalysisBridge.GetShellModifiersM11(AnyShell);
                ShellModifiersM22[ShellNumber] = StructuralModelAnalysisBridge.GetShellModifiersM22(AnyShell);
                ShellModifiersM12[ShellNumber] = StructuralModelAnalysisBridge.GetShellModifiersM12(AnyShell);
                ShellModifiersV13[ShellNumber] = StructuralModelAnalysisBridge.GetShellModifiersV13(AnyShell);
                ShellModifiersV23[ShellNumber] = StructuralModelAnalysisBridge.GetShellModifiersV23(AnyShell);
                ShellModifiersMass[ShellNumber] = StructuralModelAnalysisBridge.GetShellModifiersMass(AnyShell);
                ShellModifiersWeight[ShellNumber] = StructuralModelAnalysisBridge.GetShellModifiersWeight(AnyShell);
            }
            
            // Runs after the joints are placed, since area, perimeter and center are read from
            // JointXReal/YReal/ZReal.
            CalculatePropertiesShell(ShellNumber);
        }

        /// <summary>
        /// Computes perimeter, area and center of shell i from its joints in stored order and
        /// closes the outline from the last joint back to the first. It then calls
        /// CalculateLocalAxesShell, which runs after the center is stored.
        /// </summary>
        private void CalculatePropertiesShell(int i)
        {
            int n = ShellPointNumbers[i];
            double sx = 0, sy = 0, sz = 0, tx = 0, ty = 0, tz = 0;
            int j = 0, o = 0;
            double gx = 0, gy = 0, gz = 0;
            double cx = 0, cy = 0, cz = 0, c = 0, a = 0;
            // Sized n + 2 so that x[n + 1] can repeat the first vertex and each edge J→J + 1 in
            // the centroid loop needs no wrap test.
            double[] x = new double[n + 2], y = new double[n + 2], z = new double[n + 2];
            int p1 = 1, q1 = 1, p2 = 1, q2 = 1;
            double s = 1.0 / 6.0;

            for (int J = 1; J < n; J++)
            {
                j = ShellJointNo[i, J];
                o = ShellJointNo[i, J + 1];
                x[J] = JointXReal[j];
                y[J] = JointYReal[j];
                z[J] = JointZReal[j];

                // Accumulates the cross-product terms of each edge; their differences give the
                // three components of twice the area vector.
                sx += JointXReal[j] * JointYReal[o];
                sy += JointYReal[j] * JointXReal[o];
                sz += JointXReal[j] * JointZReal[o];
                tx += JointZReal[j] * JointXReal[o];
                ty += JointYReal[j] * JointZReal[o];
                tz += JointZReal[j] * JointYReal[o];
                cx += JointXReal[j];
                cy += JointYReal[j];
                cz += JointZReal[j];
                // Adds the 3D length of edge J→J + 1; the closing edge is added after the loop.
                c += Math.Sqrt(Math.Pow(JointXReal[j] - JointXReal[o], 2) + Math.Pow(JointYReal[j] - JointYReal[o], 2) + Math.Pow(JointZReal[j] - JointZReal[o], 2));
            }

            // The last vertex pairs with the first, so the closing edge's cross terms, length and
            // vertex average are added here.
            j = ShellJointNo[i, n];
            o = ShellJointNo[i, 1];
            x[n] = JointXReal[j];
            y[n] = JointYReal[j];
            z[n] = JointZReal[j];
            x[n + 1] = JointXReal[o];
            y[n + 1] = JointYReal[o];
            z[n + 1] = JointZReal[o];
            cx += JointXReal[j];
            cy += JointYReal[j];
            cz += JointZReal[j];
            // Plain average of the n vertices, used as the center of non-slab shells and as the
            // sign reference below.
            cx = cx / n;
            cy = cy / n;
            cz = cz / n;

            sx += JointXReal[j] * JointYReal[o];
            sy += JointYReal[j] * JointXReal[o];
            sz += JointXReal[j] * JointZReal[o];
            tx += JointZReal[j] * JointXReal[o];
            ty += JointYReal[j] * JointZReal[o];
            tz += JointZReal[j] * JointYReal[o];
            // Half the length of the summed cross-product vector. For a planar outline this is the
            // area, never negative. Example: unit square (0,0),(1,0),(1,1),(0,1) gives sx - sy = 2
            // and the others 0, so a = 1.
            a = 0.5 * Math.Sqrt(Math.Pow(sx - sy, 2) + Math.Pow(sz - tx, 2) + Math.Pow(ty - tz, 2));
            c += Math.Sqrt(Math.Pow(JointXReal[j] - JointXReal[o], 2) + Math.Pow(JointYReal[j] - JointYReal[o], 2) + Math.Pow(JointZReal[j] - JointZReal[o], 2));

            // Area-weighted centroid sums in the XY plane only. Example, same square: gx sums to 3
            // × 1/6 = 0.5 and gy to -0.5, as its cross term is written in reverse order.
            for (int J = 1; J <= n; J++)
            {
                gx += s * (x[J] + x[J + 1]) * (x[J] * y[J + 1] - y[J] * x[J + 1]);
                gy += s * (y[J] + y[J + 1]) * (y[J] * x[J + 1] - x[J] * y[J + 1]);
            }

            // Divides by the 3D area a, which equals the XY area only when the outline is
            // horizontal.
            gx /= a;
            gy /= a;
            // The Z of the first vertex is taken as the area center's height.
            gz = z[1];

            // Sign of each vertex-average and area-centroid coordinate, taken as +1 when the value
            // is 0.
            if (cx != 0) p1 = (int)(cx / Math.Abs(cx));
            if (cy != 0) q1 = (int)(cy / Math.Abs(cy));
            if (gx != 0) p2 = (int)(gx / Math.Abs(gx));
            if (gy != 0) q2 = (int)(gy / Math.Abs(gy));

            // With both signs ±1 and different, p2 / p1 in integer division is -1, so the centroid
            // coordinate takes the sign of the vertex average. Example: the square's gy = -0.5
            // against cy = 0.5 becomes 0.5.
            if (p2 != p1)
                gx *= p2 / p1;
            if (q2 != q1)
                gy *= q2 / q1;

            ShellPerimeter[i] = c;
            ShellAria[i] = a;

            // Only type 1 shells get the area centroid; walls and footings keep the vertex
            // average.
            if (ShellType[i] == 1)
            {
                ShellCenterX[i] = gx;
                ShellCenterY[i] = gy;
                ShellCenterZ[i] = gz;
            }
            else
            {
                ShellCenterX[i] = cx;
                ShellCenterY[i] = cy;
                ShellCenterZ[i] = cz;
            }

            CalculateLocalAxesShell(i);
        }
    }
}
