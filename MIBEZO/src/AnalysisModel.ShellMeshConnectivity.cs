/*
 * Connects frame elements to the shell mesh and prepares shell data for the analysis. Frame ends
 * are moved onto nearby mesh master joints, restraints are copied along supported shell edges,
 * drilling soft springs are added to shell stiffness, and wall, slab and material data are read
 * from the model stores. Each merge rewrites end indices in FrameElement and passes restraint
 * flags, springs and diaphragm indices from the old joint to the master. The face-wall helpers
 * gather a wall's mesh joints and compare each touching frame's direction with the wall normal.
 * RelaxShellDrillingRestraints must allocate the per-joint drilling arrays before
 * AddShellDrillingPenalty can add anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace MIBEZO
{
    partial class AnalysisModel
    {
        // ------------------------------------------------------------
        // DIAG: dump every joint/frame endpoint within `rad` of (tx,ty,tz)
        // with its fix mask, ndf-JointOrder, mesh-master flag and
        // JointBeamConnectionN.
        // ------------------------------------------------------------
        private void DiagLogConnectivityNearXYZ(double tx, double ty, double tz,
                                                double rad, string stage)
        {
            // Any exception while collecting the report is caught and logged, so this diagnostic
            // dump never stops the analysis.
            try
            {
                var sb = new System.Text.StringBuilder();
                sb.AppendLine("ConnectivityNear[" + stage + "] target=(" +
                              tx.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture) + "," +
                              ty.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture) + "," +
                              tz.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture) +
                              ") rad=" + rad.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture));

                // Joints are indexed from 1. The loop also stops at the coordinate array length,
                // so a JointNumber larger than the allocated arrays cannot index past them.
                int nj = JointNumber;
                for (int j = 1; j <= nj; j++)
                {
                    if (j >= JointXReal.Length) break;
                    double dx = JointXReal[j] - tx;
                    double dy = JointYReal[j] - ty;
                    double dz = JointZReal[j] - tz;
                    // Squared distances are compared so no square root is needed. A joint exactly
                    // at distance rad is still listed.
                    if (dx * dx + dy * dy + dz * dz > rad * rad) continue;

                    // A value of -1 marks a restraint array that is missing or too short, so the
                    // log line still prints. With all arrays present, the six fix digits print run
                    // together, for example 111000 for a pinned joint.
                    int fx  = (JointFixX  != null && j < JointFixX.Length)  ? JointFixX[j]  : -1;
                    int fy  = (JointFixY  != null && j < JointFixY.Length)  ? JointFixY[j]  : -1;
                    int fz  = (JointFixZ  != null && j < JointFixZ.Length)  ? JointFixZ[j]  : -1;
                    int frx = (JointFixRX != null && j < JointFixRX.Length) ? JointFixRX[j] : -1;
                    int fry = (JointFixRY != null && j < JointFixRY.Length) ? JointFixRY[j] : -1;
                    int frz = (JointFixRZ != null && j < JointFixRZ.Length) ? JointFixRZ[j] : -1;
                    int ord = (JointOrder != null && j < JointOrder.Length) ? JointOrder[j] : -1;
                    int bcn = (JointBeamConnectionN != null && j < JointBeamConnectionN.Length) ? JointBeamConnectionN[j] : -1;

                    // A joint is reported as a mesh master if any mesh joint maps to it through
                    // JointMesh_G. This is a linear scan over all mesh joints for each nearby
                    // joint.
                    bool meshFlag = false;
                    if (JointMesh_G != null)
                        for (int m = 1; m <= JointMesh.Number; m++)
                            if (m < JointMesh_G.Length && JointMesh_G[m] == j) { meshFlag = true; break; }

                    sb.AppendLine(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                        "  joint j={0} XYZ=({1:0.###},{2:0.###},{3:0.###}) ord={4} beamConn={5} meshMaster={6} fix={7}{8}{9}{10}{11}{12}",
                        j, JointXReal[j], JointYReal[j], JointZReal[j], ord, bcn,
                        meshFlag ? 1 : 0, fx, fy, fz, frx, fry, frz));
                }

                // Frames with an end inside the radius
                if (FrameElement != null)
                {
                    for (int f = 1; f <= FrameNumber; f++)
                    {
                        if (FrameElement[f] == null) continue;
                        int fi = FrameElement[f].FirstJoint;
                        int fj = FrameElement[f].SecondJoint;
                        bool hit = false;
                        // A frame is listed when either end lies inside the radius. End indices
                        // that are zero or outside the coordinate arrays are skipped rather than
                        // read.
                        int[] cand = new int[] { fi, fj };
                        foreach (int c in cand)
                        {
                            if (c <= 0 || c >= JointXReal.Length) continue;
                            double dx = JointXReal[c] - tx, dy = JointYReal[c] - ty, dz = JointZReal[c] - tz;
                            if (dx * dx + dy * dy + dz * dz <= rad * rad) hit = true;
                        }
                        if (!hit) continue;
                        sb.AppendLine(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                            "  frame f={0} I={1} J={2}", f, fi, fj));
                    }
                }

                // The whole report is written as one log entry, header first, then joints, then
                // frames.
                DiagLog(sb.ToString());
            }
            catch (System.Exception ex)
            {
                DiagLog("ConnectivityNear ERROR: " + ex.Message);
            }
        }

        // ------------------------------------------------------------
        // Hard merge: for each frame end pointing at `slave`, rewrite it to
        // `master`, transfer restraints, local axes, spring and diaphragm,
        // then let the caller re-run GetJointsConnections().
        // ------------------------------------------------------------
        private int HardMergeJointOntoMeshMaster(int slave, int master)
        {
            // Invalid or identical indices, or a model with no frames, return 0 and change
            // nothing.
            if (slave <= 0 || master <= 0 || slave == master) return 0;
            if (FrameElement == null || FrameNumber < 1) return 0;
            int repl = 0;
            // Every frame end equal to slave is redirected. A frame with both ends on slave counts
            // 2 in the returned total.
            for (int f = 1; f <= FrameNumber; f++)
            {
                if (FrameElement[f] == null) continue;
                if (FrameElement[f].FirstJoint == slave) { FrameElement[f].FirstJoint = master; repl++; }
                if (FrameElement[f].SecondJoint == slave) { FrameElement[f].SecondJoint = master; repl++; }
            }
            // Properties are moved only if at least one frame end was redirected, so a slave that
            // no frame uses leaves the master untouched.
            if (repl == 0) return 0;
            if (JointFixX != null && slave < JointFixX.Length && master < JointFixX.Length)
            {
                // Restraints are only ever added to the master, never removed. The master ends up
                // with the union of both joints' fixed directions. For example, a slave fixed in Z
                // and RX merged onto a master fixed in X gives the master X, Z and RX.
                if (JointFixX[slave] == 1) JointFixX[master] = 1;
                if (JointFixY[slave] == 1) JointFixY[master] = 1;
                if (JointFixZ[slave] == 1) JointFixZ[master] = 1;
                if (JointFixRX[slave] == 1) JointFixRX[master] = 1;
                if (JointFixRY[slave] == 1) JointFixRY[master] = 1;
                if (JointFixRZ[slave] == 1) JointFixRZ[master] = 1;
            }
            if (JointLocalAxesMode != null && slave < JointLocalAxesMode.Length &&
                master < JointLocalAxesMode.Length)
            {
                // The master adopts the slave's local axes only when it has
                // no explicit local axes of its own.
                if (JointLocalAxesMode[master] == 0 && JointLocalAxesMode[slave] != 0)
                {
                    JointLocalAxesMode[master] = JointLocalAxesMode[slave];
                    JointLocalAngleX[master] = JointLocalAngleX[slave];
                    JointLocalAngleY[master] = JointLocalAngleY[slave];
                    JointLocalAngleZ[master] = JointLocalAngleZ[slave];
                }
            }
            // A spring is copied only when the master has none, so a spring already on the master
            // takes precedence.
            if (JointSpring != null && slave < JointSpring.Length && master < JointSpring.Length &&
                JointSpring[slave] != 0 && JointSpring[master] == 0)
                JointSpring[master] = JointSpring[slave];
            if (JointDiaphindex != null && slave < JointDiaphindex.Length && master < JointDiaphindex.Length &&
                JointDiaphindex[slave] > 0)
            {
                // A master with no diaphragm joins the slave's diaphragm. When the two diaphragms
                // differ, the master keeps its own and the conflict is only logged.
                if (JointDiaphindex[master] == 0) JointDiaphindex[master] = JointDiaphindex[slave];
                else if (JointDiaphindex[master] != JointDiaphindex[slave])
                    DiagLog("HardMerge JointOntoMesh diaph conflict slave=" + slave +
                            " d=" + JointDiaphindex[slave] + " master=" + master + " dM=" + JointDiaphindex[master]);
            }
            // The number of redirected frame ends. Zero means nothing was changed.
            return repl;
        }

        // ------------------------------------------------------------
        // After split-merge: every frame end gets remapped onto the
        // nearest mesh master within tolerance so that frame and shell
        // share the same 6 DOF node.
        // ------------------------------------------------------------
        private void HardMergeFrameEndsOntoMeshMasters(double tol)
        {
            // Without mesh joints or frames there is nothing to remap.
            if (JointMesh_G == null || JointMesh.Number <= 0 || FrameNumber < 1) return;
            if (FrameElement == null) return;
            // The tolerance is squared once here, and RemapOneFrameEndOntoMesh compares squared
            // distances against it.
            double tol2 = tol * tol;
            int remapped = 0;
            for (int f = 1; f <= FrameNumber; f++)
            {
                if (FrameElement[f] == null) continue;
                // The two ends are remapped independently, so a frame can gain 0, 1 or 2 remapped
                // ends.
                remapped += RemapOneFrameEndOntoMesh(f, true, tol2);
                remapped += RemapOneFrameEndOntoMesh(f, false, tol2);
            }
            if (remapped > 0)
            {
                // Connection counts for joints 0 through JointNumber are zeroed before
                // GetJointsConnections rebuilds connectivity for the new frame ends.
                if (JointBeamConnectionN != null)
                    Array.Clear(JointBeamConnectionN, 0, Math.Min(JointBeamConnectionN.Length, JointNumber + 1));
                GetJointsConnections();
                DiagLog("HardMergeFrameEndsOntoMeshMasters: remapped " + remapped + " frame end(s) onto mesh masters (shared 6 DOF)");
                // Diagnostic snapshots are logged around three fixed coordinates, but only when at
                // least one end was remapped.
                DiagLogConnectivityNearXYZ(4.0, 4.0, 3.0, 0.3, "after-HardMerge-T4corner");
                DiagLogConnectivityNearXYZ(2.0, 4.0, 3.0, 0.3, "after-HardMerge-T4mid");
                DiagLogConnectivityNearXYZ(0.0, 4.0, 3.0, 0.3, "after-HardMerge-T3wallhit");
            }
        }

        /// <summary>Moves one frame end onto the nearest mesh master within sqrt(tol2); returns 1 if remapped.</summary>
        private int RemapOneFrameEndOntoMesh(int frameIdx, bool atFirst, double tol2)
        {
            // Only real analysis joints (1 through JointNumber) are considered. An end of 0 or
            // beyond JointNumber is left alone.
            int end = atFirst ? FrameElement[frameIdx].FirstJoint : FrameElement[frameIdx].SecondJoint;
            if (end <= 0 || end > JointNumber) return 0;

            double ex = JointXReal[end];
            double ey = JointYReal[end];
            double ez = JointZReal[end];
            int best = 0;
            // The search starts with the tolerance as the best squared distance, so only masters
            // within sqrt(tol2) qualify. A master at exactly that distance is accepted.
            double bestDist2 = tol2;
            for (int m = 1; m <= JointMesh.Number; m++)
            {
                int jm = JointMesh_G[m];
                // Unmapped mesh joints and a master that is already this end are skipped, so an
                // end sitting on its own master is not counted as remapped.
                if (jm <= 0 || jm == end) continue;
                double dx = JointMesh.XReal[m] - ex;
                double dy = JointMesh.YReal[m] - ey;
                double dz = JointMesh.ZReal[m] - ez;
                double d2 = dx * dx + dy * dy + dz * dz;
                // Because equal distances are not skipped, a later mesh joint at the same distance
                // replaces an earlier one. Mesh coordinates, not analysis coordinates, are
                // measured.
                if (d2 > bestDist2) continue;
                bestDist2 = d2;
                best = jm;
            }
            if (best <= 0) return 0;

            if (atFirst) FrameElement[frameIdx].FirstJoint = best;
            else FrameElement[frameIdx].SecondJoint = best;

            // As in the single-joint merge, restraints are only added to the master, so the new
            // end keeps every direction the old joint fixed.
            if (JointFixX[end] == 1) JointFixX[best] = 1;
            if (JointFixY[end] == 1) JointFixY[best] = 1;
            if (JointFixZ[end] == 1) JointFixZ[best] = 1;
            if (JointFixRX[end] == 1) JointFixRX[best] = 1;
            if (JointFixRY[end] == 1) JointFixRY[best] = 1;
            if (JointFixRZ[end] == 1) JointFixRZ[best] = 1;
            // A spring is copied only if the master has none. Diaphragm membership is copied only
            // if the master has none, and differing diaphragms are logged.
            if (JointSpring != null && end < JointSpring.Length && best < JointSpring.Length &&
                JointSpring[end] != 0 && JointSpring[best] == 0)
                JointSpring[best] = JointSpring[end];
            if (JointDiaphindex != null && end < JointDiaphindex.Length && best < JointDiaphindex.Length &&
                JointDiaphindex[end] > 0)
            {
                if (JointDiaphindex[best] == 0) JointDiaphindex[best] = JointDiaphindex[end];
                else if (JointDiaphindex[best] != JointDiaphindex[end])
                    DiagLog("HardMerge Remap diaph conflict end=" + end +
                            " d=" + JointDiaphindex[end] + " master=" + best + " dM=" + JointDiaphindex[best]);
            }
            return 1;
        }

        /// <summary>
        /// Face-wall incompatible-mode scale for a near-vertical wall when a frame
        /// connected to the wall mesh makes |cos| ≥ 0.5 with the wall normal; otherwise -1.
        /// </summary>
        private double ResolveFaceWallItwScale(int wallShellIndex0Based, double[] wallNormal)
        {
            // Any missing or degenerate input returns -1, the value meaning "no face-wall scale
            // applies".
            if (wallNormal == null || wallNormal.Length < 3) return -1.0;
            if (FrameElement == null || FrameNumber < 1 || JointXReal == null || ElementJoint == null)
                return -1.0;
            if (ElementNumber == null || wallShellIndex0Based < 0) return -1.0;

            double wnx = wallNormal[0], wny = wallNormal[1], wnz = wallNormal[2];
            double wl = Math.Sqrt(wnx * wnx + wny * wny + wnz * wnz);
            // The negated comparison also rejects a NaN length. The normal is then scaled to unit
            // length so the dot product below is a cosine.
            if (!(wl > CbPdTol)) return -1.0;
            wnx /= wl; wny /= wl; wnz /= wl;

            // Only near-vertical walls qualify. A unit normal with |z| above 0.7, such as (0,0,1)
            // for a horizontal slab, returns -1.
            if (Math.Abs(wnz) > 0.7) return -1.0;

            // The row of ElementNumber for this shell (0-based) lists its mesh element numbers.
            // Their four corner joints from ElementJoint make up the set of wall joints.
            var wallJoints = new HashSet<int>();
            int ms = ElementNumber.GetLength(1);
            for (int me = 0; me < ms; me++)
            {
                int shellElem = ElementNumber[wallShellIndex0Based, me];
                // Zero entries and element numbers outside ElementJoint are skipped, so unused
                // columns of the row are harmless.
                if (shellElem <= 0 || shellElem >= ElementJoint.GetLength(0)) continue;
                for (int k = 1; k <= 4; k++)
                {
                    int jid = ElementJoint[shellElem, k];
                    if (jid > 0) wallJoints.Add(jid);
                }
            }
            if (wallJoints.Count == 0) return -1.0;

            for (int f = 1; f <= FrameNumber; f++)
            {
                if (FrameElement[f] == null) continue;
                int j0 = FrameElement[f].FirstJoint;
                int j1 = FrameElement[f].SecondJoint;
                // A frame counts if at least one of its ends is a wall joint.
                if (j0 <= 0 || j1 <= 0 || (!wallJoints.Contains(j0) && !wallJoints.Contains(j1))) continue;
                if (j0 >= JointXReal.Length || j1 >= JointXReal.Length) continue;

                double dx = JointXReal[j1] - JointXReal[j0];
                double dy = JointYReal[j1] - JointYReal[j0];
                double dz = JointZReal[j1] - JointZReal[j0];
                double fl = Math.Sqrt(dx * dx + dy * dy + dz * dz);
                if (!(fl > CbPdTol)) continue;
                dx /= fl; dy /= fl; dz /= fl;
                double dot = dx * wnx + dy * wny + dz * wnz;
                // The first frame whose direction is within 60 degrees of the normal (|cos| ≥ 0.5)
                // decides the result. For example, a frame along X meeting a wall with normal
                // (1,0,0) gives cos 1 and returns the scale. A vertical column on the same wall
                // gives 0 and is ignored.
                if (Math.Abs(dot) >= 0.5)
                    return Analysis.ShellLocalStiffness.FaceWallIncompatibleModeScale;
            }
            return -1.0;
        }

        /// <summary>Max |cos| between frames connected to the wall mesh and the wall normal.</summary>
        private double ResolveFaceWallMaxAbsDot(int wallShellIndex0Based, double[] wallNormal)
        {
            // Uses the same input checks as ResolveFaceWallItwScale, but returns 0 instead of -1.
            // This method has no near-vertical filter, so it measures any wall orientation.
            if (wallNormal == null || wallNormal.Length < 3) return 0.0;
            if (FrameElement == null || FrameNumber < 1 || JointXReal == null || ElementJoint == null)
                return 0.0;
            if (ElementNumber == null || wallShellIndex0Based < 0) return 0.0;

            double wnx = wallNormal[0], wny = wallNormal[1], wnz = wallNormal[2];
            double wl = Math.Sqrt(wnx * wnx + wny * wny + wnz * wnz);
            if (!(wl > CbPdTol)) return 0.0;
            wnx /= wl; wny /= wl; wnz /= wl;

            var wallJoints = new HashSet<int>();
            int ns = ElementNumber.GetLength(1);
            for (int me = 0; me < ns; me++)
            {
                int shellElem = ElementNumber[wallShellIndex0Based, me];
                if (shellElem <= 0 || shellElem >= ElementJoint.GetLength(0)) continue;
                for (int k = 1; k <= 4; k++)
                {
                    int jid = ElementJoint[shellElem, k];
                    if (jid > 0) wallJoints.Add(jid);
                }
            }
            if (wallJoints.Count == 0) return 0.0;

            // The maximum starts at 0, so with no qualifying frame the result is 0. Otherwise it
            // lies in [0,1]. For example, frames at 90 and 45 degrees to the normal give 0 and
            // about 0.707, and 0.707 is returned.
            double maxAbs = 0.0;
            for (int f = 1; f <= FrameNumber; f++)
            {
                if (FrameElement[f] == null) continue;
                int j0 = FrameElement[f].FirstJoint;
                int j1 = FrameElement[f].SecondJoint;
                if (j0 <= 0 || j1 <= 0 || (!wallJoints.Contains(j0) && !wallJoints.Contains(j1))) continue;
                if (j0 >= JointXReal.Length || j1 >= JointXReal.Length) continue;
                double dx = JointXReal[j1] - JointXReal[j0];
                double dy = JointYReal[j1] - JointYReal[j0];
                double dz = JointZReal[j1] - JointZReal[j0];
                double fl = Math.Sqrt(dx * dx + dy * dy + dz * dz);
                // Zero-length frames are skipped because their direction cannot be normalised.
                if (!(fl > CbPdTol)) continue;
                dx /= fl; dy /= fl; dz /= fl;
                double dot = Math.Abs(dx * wnx + dy * wny + dz * wnz);
                if (dot > maxAbs) maxAbs = dot;
            }
            return maxAbs;
        }

        // ------------------------------------------------------------
        // Allocates the per-joint drilling soft-spring axis and stiffness
        // arrays (all joints start without a drilling spring).
        // ------------------------------------------------------------
        private void RelaxShellDrillingRestraints()
        {
            // Both arrays are 1-based per joint, with length JointNumber+1. Newly allocated
            // entries are 0, and an axis of 0 means no drilling spring for that joint.
            ShellDrillSoftAxis = new int[JointNumber + 1];
            ShellDrillSoftK    = new double[JointNumber + 1];
        }

        /// <summary>
        /// Adds a soft drilling stiffness kd to the chosen rotational DOF of each of one element's
        /// four corner joints. Both the element matrix and the per-joint running total are updated.
        /// The stiffness is kd = penalty·G·t·A/9 with G = E/(2(1+nu)) and A = 4·dxHalf·dyHalf. For
        /// example, E = 30e9, nu = 0.2, dxHalf = dyHalf = 0.5, t = 0.2 and penalty 1e-3 give G =
        /// 12.5e9, A = 1 and kd ≈ 2.78e5.
        /// </summary>
        private void AddShellDrillingPenalty(int storeIdx, double dxHalf, double dyHalf,
                                             double e, double nu, double t)
        {
            // Does nothing until RelaxShellDrillingRestraints has allocated the axis array, or
            // when the penalty is not positive.
            if (ShellDrillSoftAxis == null || ElementJoint == null) return;
            double pen = Myglobals.ShellDrillingPenalty;
            if (!(pen > 0.0)) return;
            // storeIdx is 0-based into shellkglobal, while the element's joints sit in row
            // storeIdx+1 of ElementJoint.
            if (storeIdx + 1 >= ElementJoint.GetLength(0)) return;

            double g = e / (2.0 * (1.0 + nu));
            double area = 4.0 * dxHalf * dyHalf;
            double kd = pen * g * t * area / 9.0;
            // A zero, negative, NaN or infinite stiffness (for example from nu = -1) is rejected
            // before anything is modified.
            if (!(kd > 0.0) || double.IsNaN(kd) || double.IsInfinity(kd)) return;

            for (int k = 0; k < 4; k++)
            {
                int jid = ElementJoint[storeIdx + 1, k + 1];
                if (jid <= 0 || jid >= ShellDrillSoftAxis.Length) continue;
                int axis = ShellDrillSoftAxis[jid];
                if (axis == 0) continue;
                // Each corner contributes six DOFs, and the axis is 1-based within them. For
                // example, corner k = 1 with axis 6 gives diagonal entry 12.
                int local = k * 6 + axis;
                shellkglobal[storeIdx, local, local] += kd;
                // Running total per joint, so a joint shared by several elements collects the sum
                // of their contributions.
                ShellDrillSoftK[jid] += kd;
            }
        }

        /// <summary>
        /// For slab, wall and floor shells (not foundation-modeled), copies the
        /// restraints shared by both corner joints of each edge onto the mesh
        /// joints lying on that edge when Mesh Edge Restraint is ON; otherwise
        /// warns when intermediate mesh joints stay free.
        /// </summary>
        private void ApplyShellMeshEdgeRestraints()
        {
            int n = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCount();
            for (int i = 1; i <= n; i++)
            {
                int t = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellType(i);
                // Only shell types 1, 2 and 4 with at least four points are processed, and shells
                // modelled as foundations are skipped.
                if (t != 1 && t != 2 && t != 4) continue;
                if (DROWcls.ShellIsFoundationModeling(i)) continue;
                if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellPointNumbers(i) < 4)
                    continue;

                // A diagnostic override of 0 or 1 forces the edge restraint off or on for every
                // shell. The value -1 uses each shell's own flag, and a forced value is logged
                // together with the model flag.
                int matFlag = DiagMeshEdgeRestraintOverride();   // -1 = model value, 0/1 forced
                bool applyMask = matFlag >= 0
                    ? matFlag == 1
                    : MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshEdgeRestraint(i) != 0;
                if (matFlag >= 0)
                    DiagLog("DIAG mesh edge restraint FORCED " + (applyMask ? "ON" : "OFF")
                          + " for shell " + i + " (model flag "
                          + MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshEdgeRestraint(i) + ")");

                int edgeCount = 0;
                var corner = new int[5];
                for (int e = 1; e <= 4; e++)
                {
                    int jn = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellJointNo(i, e);
                    double cx = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(jn);
                    double cy = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(jn);
                    double cz = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(jn);
                    // Each model corner is first matched to an analysis joint within 0.01. If that
                    // fails, the fallback looks for a mapped mesh joint of this shell within 0.01
                    // on each axis. A corner that is still not found stays 0, and its two edges
                    // are skipped.
                    corner[e] = FindAnalysisJointNear(cx, cy, cz, 0.01);
                    if (corner[e] <= 0)
                    {
                        for (int j = 1; j <= JointMesh.Number; j++)
                        {
                            if (JointMesh.InShell[j] != i) continue;
                            if (Math.Abs(JointMesh.XReal[j] - cx) > 0.01) continue;
                            if (Math.Abs(JointMesh.YReal[j] - cy) > 0.01) continue;
                            if (Math.Abs(JointMesh.ZReal[j] - cz) > 0.01) continue;
                            if (JointMesh_G[j] > 0) { corner[e] = JointMesh_G[j]; break; }
                        }
                    }
                }

                // shell edges (1→2, 2→3, 3→4, 4→1)
                int[,] seg = { { 1, 2 }, { 2, 3 }, { 3, 4 }, { 4, 1 } };
                for (int s = 0; s < 4; s++)
                {
                    int a = corner[seg[s, 0]];
                    int b = corner[seg[s, 1]];
                    // Edges are taken in the order 1→2, 2→3, 3→4, 4→1 between the four shell
                    // corners.
                    if (a <= 0 || b <= 0) continue;

                    // Edges whose corner joints have explicit local axes are skipped.
                    if (JointLocalAxesMode != null && a < JointLocalAxesMode.Length &&
                        b < JointLocalAxesMode.Length &&
                        (JointLocalAxesMode[a] != 0 || JointLocalAxesMode[b] != 0))
                        continue;

                    // An edge carries a restraint only in the directions fixed at both corners.
                    // For example, corner a pinned in X, Y and Z and corner b fixed in all six
                    // directions give X, Y and Z but no rotations.
                    int fxA = (JointFixX[a] == 1 && JointFixX[b] == 1) ? 1 : 0;
                    int fyA = (JointFixY[a] == 1 && JointFixY[b] == 1) ? 1 : 0;
                    int fzA = (JointFixZ[a] == 1 && JointFixZ[b] == 1) ? 1 : 0;
                    int frxA = (JointFixRX[a] == 1 && JointFixRX[b] == 1) ? 1 : 0;
                    int fryA = (JointFixRY[a] == 1 && JointFixRY[b] == 1) ? 1 : 0;
                    int frzA = (JointFixRZ[a] == 1 && JointFixRZ[b] == 1) ? 1 : 0;
                    // An edge with no common fixed direction needs no work and is skipped.
                    if (fxA + fyA + fzA + frxA + fryA + frzA == 0) continue;

                    double ax = JointXReal[a], ay = JointYReal[a], az = JointZReal[a];
                    double bx = JointXReal[b], by = JointYReal[b], bz = JointZReal[b];
                    double len = Math.Sqrt((bx - ax) * (bx - ax) + (by - ay) * (by - ay) + (bz - az) * (bz - az));
                    // Very short edges are skipped before the on-segment test, which divides by
                    // the squared length.
                    if (len < 1e-9) continue;

                    for (int j = 1; j <= JointMesh.Number; j++)
                    {
                        if (JointMesh.InShell[j] != i) continue;
                        int jm = JointMesh_G[j];
                        // Corner joints already hold their restraints, so only intermediate mesh
                        // joints of this shell are changed.
                        if (jm <= 0 || jm == a || jm == b) continue; // corners already handled

                        double px = JointMesh.XReal[j], py = JointMesh.YReal[j], pz = JointMesh.ZReal[j];
                        // A joint belongs to the edge when its projection falls between the
                        // corners and it lies within 0.01 of the line.
                        if (!PointOnSegment3D(px, py, pz, ax, ay, az, bx, by, bz, len, 0.01)) continue;

                        if (!applyMask)
                        {
                            // With the restraint off, a joint is counted as free only for a
                            // missing translational restraint. Rotational differences are not
                            // counted.
                            if ((fxA == 1 && JointFixX[jm] != 1) ||
                                (fyA == 1 && JointFixY[jm] != 1) ||
                                (fzA == 1 && JointFixZ[jm] != 1)) edgeCount++;
                            continue;
                        }
                        // Restraints are only added. A mesh joint already fixed in other
                        // directions keeps them.
                        if (fxA == 1) JointFixX[jm] = 1;
                        if (fyA == 1) JointFixY[jm] = 1;
                        if (fzA == 1) JointFixZ[jm] = 1;
                        if (frxA == 1) JointFixRX[jm] = 1;
                        if (fryA == 1) JointFixRY[jm] = 1;
                        if (frzA == 1) JointFixRZ[jm] = 1;
                    }
                }

                // One warning per shell reports how many intermediate joints were left free.
                if (!applyMask && edgeCount > 0)
                    PreAnalysisWarn("Shell #" + i + " (type " + t + "): supported edge restrained only at the 2 corner joints ("
                        + edgeCount + " intermediate mesh joint(s) free) because Mesh Edge Restraint is OFF. "
                        + "Reactions concentrate at corners. Set Mesh Edge Restraint = ON (Floor/Wall Auto Mesh) to match ETABS edge restraints.");
            }
        }

        /// <summary>Analysis joint index for a point (tolerance 0.01).</summary>
        private int FindAnalysisJointNear(double x, double y, double z)
        {
            // Uses the default tolerance of 0.01 in model coordinate units.
            return FindAnalysisJointNear(x, y, z, 0.01);
        }

        /// <summary>Closest analysis joint within tol; 0 if none.</summary>
        private int FindAnalysisJointNear(double x, double y, double z, double tol)
        {
            int best = 0;
            double bestDist2 = tol * tol;
            // The search is a linear scan over every analysis joint. Because of the <= comparison,
            // a later joint at the same distance replaces an earlier one, and a joint exactly at
            // distance tol is accepted. No joints, or none in range, gives 0.
            for (int j = 1; j <= JointNumber; j++)
            {
                double dxv = JointXReal[j] - x;
                double dyv = JointYReal[j] - y;
                double dzv = JointZReal[j] - z;
                double d2 = dxv * dxv + dyv * dyv + dzv * dzv;
                if (d2 <= bestDist2)
                {
                    bestDist2 = d2;
                    best = j;
                }
            }
            return best;
        }

        /// <summary>Point lies on segment a→b (t in [0,1], perpendicular distance ≤ tol).</summary>
        private static bool PointOnSegment3D(double px, double py, double pz,
                                             double ax, double ay, double az,
                                             double bx, double by, double bz,
                                             double len, double tol)
        {
            // The caller must pass len as the nonzero length of a→b. Here t is the projection
            // fraction, 0 at a and 1 at b, with 1e-6 slack at both ends. For example, a = (0,0,0),
            // b = (4,0,0) and p = (2,0.005,0) give t = 0.5, foot point (2,0,0) and distance 0.005,
            // which is within a tolerance of 0.01.
            double vx = px - ax, vy = py - ay, vz = pz - az;
            double ux = bx - ax, uy = by - ay, uz = bz - az;
            double t = (vx * ux + vy * uy + vz * uz) / (len * len);
            if (t < -1e-6 || t > 1.0 + 1e-6) return false;
            double qx = ax + t * ux, qy = ay + t * uy, qz = az + t * uz;
            double dx = px - qx, dy = py - qy, dz = pz - qz;
            return Math.Sqrt(dx * dx + dy * dy + dz * dz) <= tol;
        }

        /// <summary>
        /// Parameter t of the projection of point p onto segment a→b (len2 = squared length).
        /// </summary>
        private static double SegmentParamT(
            double px, double py, double pz,
            double ax, double ay, double az,
            double bx, double by, double bz,
            double len2)
        {
            // The result is not clamped, so points beyond a give t < 0 and points beyond b give t
            // > 1. len2 must be nonzero.
            return ((px - ax) * (bx - ax) + (py - ay) * (by - ay) + (pz - az) * (bz - az)) / len2;
        }

        /// <summary>
        /// Thickness and elasticity for a shell object.
        /// The shell's section index addresses the wall/slab store; the section table is the fallback for E.
        /// </summary>
        private bool TryGetShellEt(int shellIndex, out double e, out double t)
        {
            e = 0;
            t = 0;
            // One stored index serves as the wall store index, the slab store index or the section
            // store index, depending on the lookup.
            int secOrStoreIdx = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellSection(shellIndex);
            int shellType = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellType(shellIndex);

            // Type 2 shells read the wall store and every other type reads the slab store. The
            // wall path requires a positive material index, while the slab path passes its
            // material index as is.
            if (shellType == 2)
            {
                MIBEZO.Classes.StructuralWall wall;
                if (MIBEZO.Core.Model.WallStoreAccess.TryGetWall(secOrStoreIdx, out wall) && wall != null)
                {
                    t = wall.Thickness;
                    MIBEZO.Classes.StructuralMaterial mat;
                    if (wall.MaterialIndex > 0 &&
                        MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(wall.MaterialIndex, out mat) && mat != null)
                        e = mat.Elastisity * 1e6;
                }
            }
            else
            {
                MIBEZO.Classes.StructuralSlab slab;
                if (MIBEZO.Core.Model.SlabStoreAccess.TryGetSlab(secOrStoreIdx, out slab) && slab != null)
                {
                    t = slab.Thickness;
                    MIBEZO.Classes.StructuralMaterial mat;
                    if (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(slab.MaterialIndex, out mat) && mat != null)
                        e = mat.Elastisity * 1e6;
                }
            }

            // The section fallback supplies only E. Thickness must already have come from the wall
            // or slab record.
            if (!(e > 0))
            {
                MIBEZO.Classes.StructuralSection sec;
                if (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(secOrStoreIdx, out sec) && sec != null)
                {
                    MIBEZO.Classes.StructuralMaterial mat;
                    if (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(sec.Material, out mat) && mat != null)
                        e = mat.Elastisity * 1e6;
                }
            }

            // True only when both values are positive. Otherwise the out values may be partly
            // filled but should not be used.
            return e > 0 && t > 0;
        }

        /// <summary>
        /// Rebuilds the shell mesh when a meshable slab, wall or floor has no mesh elements.
        /// </summary>
        public void EnsureWallMeshExists()
        {
            // The instance call passes rethrow = true, so a rebuild failure is logged and then
            // propagated to the caller.
            EnsureWallMeshExistsStatic(true);
        }

        public static void EnsureWallMeshExistsStatic(bool rethrow = false)
        {
            int shells = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCount();
            // A model without shells needs no mesh.
            if (shells == 0) return;

            bool needsRebuild = false;
            for (int i = 1; i <= shells; i++)
            {
                int t = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellType(i);
                if (t != 1 && t != 2 && t != 4) continue;

                // Slab and floor types count only when they ask for a finite element mesh. Wall
                // types count only with at least two mesh lines in each direction.
                if (t == 1 || t == 4)
                {
                    // Only slabs/floors that want an FE mesh are checked.
                    if (!DROWcls.FloorOrFootingWantsFeMesh(i)) continue;
                    bool found = false;
                    for (int m = 1; m <= ShellMesh.Number; m++)
                        if (ShellMesh.InShell[m] == i) { found = true; break; }
                    // The scan stops at the first meshable shell with no mesh elements, because
                    // one missing mesh triggers a full rebuild.
                    if (!found) { needsRebuild = true; break; }
                    continue;
                }

                int nx = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesX(i);
                int ny = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesY(i);
                if (nx < 2 || ny < 2) continue;
                bool hasMesh = false;
                for (int m = 1; m <= ShellMesh.Number; m++)
                    if (ShellMesh.InShell[m] == i) { hasMesh = true; break; }
                if (!hasMesh) { needsRebuild = true; break; }
            }

            if (!needsRebuild) return;

            DiagLog("EnsureWallMeshExists: rebuilding wall mesh (ShellMesh.Number was " + ShellMesh.Number + ")");
            try
            {
                DROWcls dr = new DROWcls();
                // Both counts are reset before regeneration, so the mesh is rebuilt for every
                // shell, not only the one that was missing.
                JointMesh.Number = 0;
                ShellMesh.Number = 0;
                for (int i = 1; i <= shells; i++)
                {
                    // For each shell, mesh lines are calculated before mesh joints.
                    dr.CalculateShellMeshLines(i, 1);
                    dr.CalculateMeshJoints(i);
                }
            }
            catch (Exception ex) { DiagLog($"EnsureWallMeshExists failed: {ex.Message}"); if (rethrow) throw; }
            DiagLog("EnsureWallMeshExists: ShellMesh.Number now " + ShellMesh.Number);
        }

        // -- Analysis copies of the shell objects from the model store --
        private void BuildAnalysisShellCopies()
        {
            int shells = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCount();
            // The array is sized shells+1 so copies use the model's 1-based shell indices and slot
            // 0 stays empty.
            AnalysisShell = new MIBEZO.Classes.StructuralShellElement[shells + 1];
            for (int i = 1; i <= shells; i++)
                AnalysisShell[i] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.CreateAnalysisShellCopy(i);
        }

        private MIBEZO.Classes.StructuralShellElement GetAnalysisShell(int shellIndex)
        {
            // Out-of-range indices or missing copies fall back to a fresh copy from the model.
            // That copy is not stored, so each such call creates a new object.
            if (AnalysisShell != null && shellIndex >= 1 && shellIndex < AnalysisShell.Length &&
                AnalysisShell[shellIndex] != null) return AnalysisShell[shellIndex];
            return MIBEZO.Core.Model.StructuralModelAnalysisBridge.CreateAnalysisShellCopy(shellIndex);
        }
    }
}
