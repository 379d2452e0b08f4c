/*
 * Builds a plain-text diagnostics report after a headless analysis run and writes it to a fixed
 * file name in the temp directory, with a second copy at a fixed absolute path.
 * WriteHeadlessJointDump returns at once unless IsHeadlessAnalyze is true. Otherwise it appends
 * sections to one StringBuilder: displacements of chosen joints, maximum rotation and deflection
 * scans, support reactions, frame moment stations, a load audit and end releases. Displacements
 * come from the case-0 slice of Globals.UDispAllPattern when present, else from a two-dimensional
 * array, and translations are scaled by TcProbeRatio. Some probe lines go to DiagLog instead of
 * the report, and most sections sit in their own try block so one failing section does not stop
 * the rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;
using Tao.OpenGl;
using System.IO;
using System.Globalization;
using MIBEZO.Classes;
using MIBEZO.Core.Model;
using MIBEZO.Analysis;
using CsvHelper;
using ETABSv1;
using NetTopologySuite.Geometries;

namespace MIBEZO
{
    internal partial class AnalysisModel
    {
        // DRADEREX-PORT: compact diagnostics dump for headless analysis runs.
        private void WriteHeadlessJointDump(string tag)
        {
            // Outside headless mode nothing is computed or written, so an interactive run leaves
            // any earlier result file as it was.
            if (!IsHeadlessAnalyze()) return;
            // An exception not caught by an inner section reaches the outer handler, which
            // overwrites the result file with a short FAIL message, so a partly built report is
            // not written.
            try
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                // The header carries the local time in the round-trip "o" format, which tells a
                // reader which run produced the file.
                sb.AppendLine("DRADEREX_HEADLESS_RESULT " + System.DateTime.Now.ToString("o"));
                sb.AppendLine("tag=" + tag);
                // When the pre-analysis check aborted, only the warnings and an EXIT ABORT marker
                // are written and none of the result arrays are read.
                if (preAnalysisAborted)
                {
                    sb.AppendLine("status=PRECHECK_ABORT");
                    foreach (string w in preAnalysisWarnings) sb.AppendLine("PREWARN " + w);
                    sb.AppendLine("EXIT ABORT");
                    System.IO.File.WriteAllText(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "DRADEREX_headless_result.txt"), sb.ToString());
                    return;
                }
                // In the OK case the pre-analysis warnings are still listed, ahead of every result
                // section.
                sb.AppendLine("status=OK");
                foreach (string w in preAnalysisWarnings) sb.AppendLine("PREWARN " + w);
                // src stays null when the pattern array is picked, because addJoint and the max
                // scans read Globals.UDispAllPattern directly; src is only the fallback
                // two-dimensional array, laid out as [dof, joint].
                double[,] src = null;
                string srcDesc = "none";
                // The pattern array is laid out as [dof, case, joint] and is chosen when it has at
                // least one case and one joint; otherwise the global, then the instance,
                // two-dimensional array is used, and srcDesc records the choice in the report.
                if (Globals.UDispAllPattern != null && Globals.UDispAllPattern.GetLength(2) >= 1 && Globals.UDispAllPattern.GetLength(1) >= 1)
                {
                    // DRADEREX-PORT: use pattern case 0.
                    srcDesc = "Globals.UDispAllPattern[case0]";
                }
                else if (Globals.UDispAll != null && Globals.UDispAll.GetLength(1) >= 1) { src = Globals.UDispAll; srcDesc = "Globals.UDispAll"; }
                else if (UDispAll != null) { src = UDispAll; srcDesc = "instance.UDispAll"; }
                sb.AppendLine("dispSrc=" + srcDesc);
                // addJoint takes a 1-based joint number: displacement arrays are indexed by j1 - 1
                // while JointXReal, JointYReal and JointZReal are indexed by j1 itself. Numbers
                // outside 1..JointNumber and joints with no displacement data are skipped
                // silently, and a joint passed twice is printed twice.
                System.Action<int, string> addJoint = delegate(int j1, string label)
                {
                    if (j1 < 1 || j1 > JointNumber) return;
                    int ji = j1 - 1;
                    double ux = 0, uy = 0, uz = 0, rx = 0, ry = 0, rz = 0;
                    bool have = false;
                    // If the pattern array exists but is too short for this joint, the fallback
                    // uses src, which is null whenever the pattern array was chosen above, so such
                    // a joint prints nothing.
                    if (Globals.UDispAllPattern != null && ji < Globals.UDispAllPattern.GetLength(2) &&
                        Globals.UDispAllPattern.GetLength(1) >= 1)
                    {
                        // Only case 0 of the pattern array is ever read by addJoint, whatever the
                        // number of cases.
                        int cs0 = 0;
                        // Only the three translations are multiplied by TcProbeRatio; the
                        // rotations at dof indices 3 to 5 are written unscaled.
                        ux = Globals.UDispAllPattern[0, cs0, ji] * TcProbeRatio;
                        uy = Globals.UDispAllPattern[1, cs0, ji] * TcProbeRatio;
                        uz = Globals.UDispAllPattern[2, cs0, ji] * TcProbeRatio;
                        rx = Globals.UDispAllPattern[3, cs0, ji];
                        ry = Globals.UDispAllPattern[4, cs0, ji];
                        rz = Globals.UDispAllPattern[5, cs0, ji];
                        have = true;
                    }
                    else if (src != null && ji < src.GetLength(1))
                    {
                        ux = src[0, ji] * TcProbeRatio;
                        uy = src[1, ji] * TcProbeRatio;
                        uz = src[2, ji] * TcProbeRatio;
                        rx = src[3, ji];
                        ry = src[4, ji];
                        rz = src[5, ji];
                        have = true;
                    }
                    if (!have) return;
                    // A missing coordinate prints as NaN here, whereas the probe, reaction and TOP
                    // sections below print 0 for the same case.
                    double jx = (JointXReal != null && j1 < JointXReal.Length) ? JointXReal[j1] : double.NaN;
                    double jy = (JointYReal != null && j1 < JointYReal.Length) ? JointYReal[j1] : double.NaN;
                    double jz = (JointZReal != null && j1 < JointZReal.Length) ? JointZReal[j1] : double.NaN;
                    // InvariantCulture keeps the decimal separator a dot whatever the machine
                    // locale, so the numbers read the same on any system.
                    sb.AppendLine(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                        "Joint {0} ({1}) xyz=({2:G6},{3:G6},{4:G6}) Ux={5:G6} Uy={6:G6} Uz={7:G6} Rx={8:G6} Ry={9:G6} Rz={10:G6}",
                        j1, label, jx, jy, jz, ux, uy, uz, rx, ry, rz));
                };
                // DRADEREX-PORT: always include joints 1 and 92.
                addJoint(1, "joint1");
                // Joint 92 is printed only when JointNumber is at least 92; the label is fixed
                // text either way.
                addJoint(92, "UniqueName92_or_j92");
                try
                {
                    // The environment variable adds more joints: tokens are split on commas or
                    // semicolons, trimmed, and non-integers skipped, so "5; 12,x" adds joints 5
                    // and 12 with labels envJ5 and envJ12.
                    string envJ = Environment.GetEnvironmentVariable("DRADEREX_HEADLESS_JOINTS");
                    if (!string.IsNullOrEmpty(envJ))
                    {
                        foreach (string tok in envJ.Split(new char[] { ',', ';' }, System.StringSplitOptions.RemoveEmptyEntries))
                        {
                            int vj;
                            if (int.TryParse(tok.Trim(), out vj)) addJoint(vj, "envJ" + vj);
                        }
                    }
                }
                catch { }
                // DRADEREX-PORT: probe the joints nearest (0,4,3) and (0,8,3).
                int wallHit = bih(0, 4.0, 3.0);
                // wallHit and columnTip are the joints bih returns for (0,4,3) and (0,8,3); only
                // positive results are used, and wallHit is used again by the pattern-case section
                // further down.
                int columnTip = bih(0, 8.0, 3.0);
                // When wallHit is joint 1, a one-line note stands in for a second copy of the
                // joint 1 line already written.
                if (wallHit > 0) { if (wallHit != 1) addJoint(wallHit, "wallhit(0,4,3)"); else sb.AppendLine("wallhit(0,4,3)=joint1"); }
                if (columnTip > 0) addJoint(columnTip, "columntip(0,8,3)");
                // parWall and parTip are looked up here but printed only later, after the DiagLog
                // probes and the midWall joint, which fixes their place in the report.
                int parWall = bih(4, 4.0, 3.0);
                int parTip = bih(8, 4.0, 3.0);
                // DRADEREX-PORT: enumerate all joints at y~=4, z~=3.
                {
                    // Every joint whose y is within 0.05 of 4 and z within 0.05 of 3 goes through
                    // addJoint with a running index in its label, and the id list with the count
                    // is sent to DiagLog.
                    int nTop = 0;
                    System.Text.StringBuilder topIds = new System.Text.StringBuilder();
                    // The bound reads JointXReal.Length and the body reads JointYReal and
                    // JointZReal without null checks, so all three arrays must exist and be at
                    // least as long as JointXReal; otherwise the exception reaches the outer
                    // handler and the FAIL text replaces the report.
                    for (int jt = 1; jt <= JointNumber && jt < JointXReal.Length; jt++)
                    {
                        if (System.Math.Abs(JointYReal[jt] - 4.0) > 0.05) continue;
                        if (System.Math.Abs(JointZReal[jt] - 3.0) > 0.05) continue;
                        nTop++;
                        topIds.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, " J{0}=({1:G4},{2:G4},{3:G4})", jt, JointXReal[jt], JointYReal[jt], JointZReal[jt]);
                        addJoint(jt, string.Format(System.Globalization.CultureInfo.InvariantCulture, "topEdge#{0}({1:G4},{2:G4},{3:G4})", nTop, JointXReal[jt], JointYReal[jt], JointZReal[jt]));
                    }
                    DiagLog("TopEdgeJoints_v2 count=" + nTop + topIds.ToString());
                }
                // DRADEREX-PORT: log pattern and instance displacements for a fixed set of probe joints.
                try
                {
                    // Each length is -1 for a missing array, so the log shows whether the pattern,
                    // instance and shell arrays cover JointNumber joints.
                    int cshA = Globals.UDispAllPattern != null ? Globals.UDispAllPattern.GetLength(2) : -1;
                    int cshD = UDispAll != null ? UDispAll.GetLength(1) : -1;
                    int cshB = Globals.UDispAllPattern_Shell != null ? Globals.UDispAllPattern_Shell.GetLength(2) : -1;
                    DiagLog(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                        "MeshDispProbe_v2 JointNumber={0} PatternLen={1} UDispAllLen={2} ShellPatLen={3}",
                        JointNumber, cshA, cshD, cshB));
                    // Fixed probe joints; numbers outside 1..JointNumber are skipped, and each
                    // line sets the case-0 pattern translation beside the instance one, with 0
                    // where either array is missing or too short.
                    int[] pj = { 60, 49, 71, 16, 5, 4, 1 };
                    foreach (int pjj in pj)
                    {
                        if (pjj < 1 || pjj > JointNumber) continue;
                        int pjx = pjj - 1;
                        double pa = 0, pb = 0, pc = 0, pd = 0, pe = 0, pf = 0;
                        if (Globals.UDispAllPattern != null && pjx < cshA)
                        {
                            pa = Globals.UDispAllPattern[0, 0, pjx] * TcProbeRatio;
                            pb = Globals.UDispAllPattern[1, 0, pjx] * TcProbeRatio;
                            pc = Globals.UDispAllPattern[2, 0, pjx] * TcProbeRatio;
                        }
                        if (UDispAll != null && pjx < cshD)
                        {
                            pd = UDispAll[0, pjx] * TcProbeRatio;
                            pe = UDispAll[1, pjx] * TcProbeRatio;
                            pf = UDispAll[2, pjx] * TcProbeRatio;
                        }
                        // These lines go to DiagLog only, not into the result text built in sb.
                        DiagLog(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                            "MeshDispProbe J{0} xyz=({1:G4},{2:G4},{3:G4}) Pat=({4:G6},{5:G6},{6:G6}) Inst=({7:G6},{8:G6},{9:G6})",
                            pjj,
                            (JointXReal != null && pjj < JointXReal.Length) ? JointXReal[pjj] : 0,
                            (JointYReal != null && pjj < JointYReal.Length) ? JointYReal[pjj] : 0,
                            (JointZReal != null && pjj < JointZReal.Length) ? JointZReal[pjj] : 0,
                            pa, pb, pc, pd, pe, pf));
                    }
                }
                catch (System.Exception uex) { DiagLog("MeshDispProbe_v2 EX " + uex.Message); }

                // DRADEREX-PORT MeshDispProbe_v3: log instance displacements looked up through JointOrder
                // for joints 1, 4 and 5, the top wall edge strip, and the shell pattern entry mapped to joint 60.
                try
                {
                    // core, ctrlJ and finJ are joint numbers 4, 1 and 60, looked up through
                    // JointOrder below.
                    int core = 4;
                    int ctrlJ = 1;
                    int finJ = 60;
                    // JointOrder maps a joint number to a 1-based row of UDispAll, read at row -
                    // 1; -1 marks a missing entry, so the row > 0 tests below skip it.
                    int coreRow = (JointOrder != null && core < JointOrder.Length) ? JointOrder[core] : -1;
                    int ctrlRow = (JointOrder != null && ctrlJ < JointOrder.Length) ? JointOrder[ctrlJ] : -1;
                    int finRow = (JointOrder != null && finJ < JointOrder.Length) ? JointOrder[finJ] : -1;
                    DiagLog(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                        "MeshDispProbe_v3 JointOrder J1={0} J4={1} J60={2}", ctrlRow, coreRow, finRow));
                    if (UDispAll != null && coreRow > 0)
                    {
                        int coreG = coreRow - 1;
                        DiagLog(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                            "MeshDispProbe_v3 InstViaOrder J4 U=({0:G6},{1:G6},{2:G6})",
                            UDispAll[0, coreG] * TcProbeRatio, UDispAll[1, coreG] * TcProbeRatio, UDispAll[2, coreG] * TcProbeRatio));
                    }
                    // Joints 5 and 1 are looked up the same way, and their lines add the three
                    // unscaled rotations.
                    int coreRowPos = (JointOrder != null && 5 < JointOrder.Length) ? JointOrder[5] : -1;
                    DiagLog(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                        "MeshDispProbe_v3 JointOrder J5={0}", coreRowPos));
                    if (UDispAll != null && coreRowPos > 0)
                    {
                        int coreGp = coreRowPos - 1;
                        DiagLog(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                            "MeshDispProbe_v3 InstViaOrder J5 Umm=({0:G6},{1:G6},{2:G6}) R=({3:G6},{4:G6},{5:G6})",
                            UDispAll[0, coreGp] * TcProbeRatio, UDispAll[1, coreGp] * TcProbeRatio, UDispAll[2, coreGp] * TcProbeRatio,
                            UDispAll[3, coreGp], UDispAll[4, coreGp], UDispAll[5, coreGp]));
                    }
                    int ctrlRowPos = (JointOrder != null && 1 < JointOrder.Length) ? JointOrder[1] : -1;
                    if (UDispAll != null && ctrlRowPos > 0)
                    {
                        int ctrlGp = ctrlRowPos - 1;
                        DiagLog(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                            "MeshDispProbe_v3 InstViaOrder J1 Umm=({0:G6},{1:G6},{2:G6}) R=({3:G6},{4:G6},{5:G6})",
                            UDispAll[0, ctrlGp] * TcProbeRatio, UDispAll[1, ctrlGp] * TcProbeRatio, UDispAll[2, ctrlGp] * TcProbeRatio,
                            UDispAll[3, ctrlGp], UDispAll[4, ctrlGp], UDispAll[5, ctrlGp]));
                    }
                    // Uy along the top wall edge (y~=4, z~=3).
                    if (UDispAll != null && JointOrder != null && JointXReal != null)
                    {
                        // The strip uses the same top-edge filter as the addJoint pass above, but
                        // reads Uy through JointOrder from the instance array.
                        System.Text.StringBuilder strip = new System.Text.StringBuilder();
                        strip.Append("WallUyStrip_v1");
                        // If JointNumber is below 1 the scan falls back to every entry of
                        // JointOrder after index 0.
                        int jnMax = JointNumber; if (jnMax < 1) jnMax = JointOrder.Length - 1;
                        for (int j = 1; j <= jnMax && j < JointOrder.Length; j++)
                        {
                            // The scan stops at the end of JointXReal; JointYReal and JointZReal
                            // are read at the same index without their own length checks.
                            if (j >= JointXReal.Length) break;
                            double jx = JointXReal[j], jy = JointYReal[j], jz = JointZReal[j];
                            if (System.Math.Abs(jy - 4.0) > 0.05 || System.Math.Abs(jz - 3.0) > 0.05) continue;
                            int rr = JointOrder[j];
                            // Rows that are unmapped (zero or negative) or beyond the second
                            // dimension of UDispAll are skipped instead of throwing.
                            if (rr <= 0) continue;
                            int rg = rr - 1;
                            if (rg < 0 || rg >= UDispAll.GetLength(1)) continue;
                            strip.AppendFormat(System.Globalization.CultureInfo.InvariantCulture,
                                " | x={0:F2} Uy={1:G5} mm", jx, UDispAll[1, rg] * TcProbeRatio);
                        }
                        DiagLog(strip.ToString());
                    }
                    // First mesh joint mapped to joint 60.
                    if (Globals.UDispAllPattern_Shell != null && JointMesh_G != null)
                    {
                        // JointMesh_G maps a mesh joint number to a joint number; the first mesh
                        // joint mapped to joint 60 is logged from the shell pattern at index sm -
                        // 1, case 0, and the loop then stops.
                        for (int sm = 1; sm <= JointMesh.Number; sm++)
                        {
                            if (JointMesh_G[sm] != 60) continue;
                            int smx = sm - 1;
                            DiagLog(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                                "MeshDispProbe_v3 ShellPat mesh#{0}->G60 U=({1:G6},{2:G6},{3:G6})",
                                sm,
                                Globals.UDispAllPattern_Shell[0, 0, smx] * TcProbeRatio,
                                Globals.UDispAllPattern_Shell[1, 0, smx] * TcProbeRatio,
                                Globals.UDispAllPattern_Shell[2, 0, smx] * TcProbeRatio));
                            break;
                        }
                    }
                }
                catch (System.Exception puex) { DiagLog("MeshDispProbe_v3 EX " + puex.Message); }
                // midWall is looked up here and printed together with parWall and parTip from
                // earlier, in that order.
                int midWall = bih(2, 4.0, 3.0);
                if (midWall > 0) addJoint(midWall, "midWall(2,4,3)");
                if (parWall > 0) addJoint(parWall, "parWall(4,4,3)");
                if (parTip > 0) addJoint(parTip, "parTip(8,4,3)");
                try
                {
                    // Finds the joint with the largest |Ry| (dof index 4) under the same source
                    // rule as addJoint. The strict comparison keeps the first joint on ties, and
                    // if every value is zero maxJ stays -1 and the section writes nothing.
                    double maxAbsRy = 0; int maxJ = -1;
                    for (int j = 1; j <= JointNumber; j++)
                    {
                        int ji = j - 1;
                        double r = 0;
                        // The fallback to src applies joint by joint whenever the pattern array is
                        // missing or shorter than ji.
                        if (Globals.UDispAllPattern != null && ji < Globals.UDispAllPattern.GetLength(2) &&
                            Globals.UDispAllPattern.GetLength(1) >= 1) r = Globals.UDispAllPattern[4, 0, ji];
                        else if (src != null && ji < src.GetLength(1)) r = src[4, ji];
                        if (System.Math.Abs(r) > maxAbsRy) { maxAbsRy = System.Math.Abs(r); maxJ = j; }
                    }
                    if (maxJ > 0)
                    {
                        sb.AppendLine(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                            "maxAbsRy={0:G6} atJoint={1}", maxAbsRy, maxJ));
                        addJoint(maxJ, "maxAbsRyJoint");
                    }
                }
                catch { }
                // DRADEREX-PORT: scan the maximum |Uy| across all joints.
                try
                {
                    // Same scan for |Uy| scaled by TcProbeRatio, but the result line is always
                    // written and shows atJoint=-1 when every value is zero.
                    double maxAbsUy = 0; int maxUyJ = -1;
                    for (int j = 1; j <= JointNumber; j++)
                    {
                        int ji = j - 1;
                        double u = 0;
                        if (Globals.UDispAllPattern != null && ji < Globals.UDispAllPattern.GetLength(2) &&
                            Globals.UDispAllPattern.GetLength(1) >= 1) u = Globals.UDispAllPattern[1, 0, ji] * TcProbeRatio;
                        else if (src != null && ji < src.GetLength(1)) u = src[1, ji] * TcProbeRatio;
                        if (System.Math.Abs(u) > maxAbsUy) { maxAbsUy = System.Math.Abs(u); maxUyJ = j; }
                    }
                    sb.AppendLine(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                        "maxAbsUy={0:G6} atJoint={1}", maxAbsUy, maxUyJ));
                    // DRADEREX-PORT: dump the case-0 reactions at all fully fixed joints.
                    try
                    {
                        // FIXED6 covers only joints whose six NodeFix flags all equal 1; reactions
                        // are the case-0 slice of Globals.PNodeReactions, laid out as [dof, case,
                        // joint - 1] while the flags are 1-based.
                        sb.AppendLine("FIXED6 reactions (N, N\u00B7m) case0 from Globals.PNodeReactions");
                        if (Globals.PNodeReactions != null && NodeFixX != null)
                        {
                            // Joints run to the smaller of JointNumber and the reaction array's
                            // joint count, and the loop stops when NodeFixX runs out; the other
                            // five flag arrays are read at the same index.
                            int nj = System.Math.Min(JointNumber, Globals.PNodeReactions.GetLength(2));
                            for (int ri = 1; ri <= nj; ri++)
                            {
                                if (ri >= NodeFixX.Length) break;
                                bool allFixed = (NodeFixX[ri] == 1 && NodeFixY[ri] == 1 && NodeFixZ[ri] == 1 &&
                                                 NodeFixRX[ri] == 1 && NodeFixRY[ri] == 1 && NodeFixRZ[ri] == 1);
                                if (!allFixed) continue;
                                int rji = ri - 1;
                                double rFx = Globals.PNodeReactions[0, 0, rji];
                                double rFy = Globals.PNodeReactions[1, 0, rji];
                                double rFz = Globals.PNodeReactions[2, 0, rji];
                                double rMx = Globals.PNodeReactions[3, 0, rji];
                                double rMy = Globals.PNodeReactions[4, 0, rji];
                                double rMz = Globals.PNodeReactions[5, 0, rji];
                                sb.AppendLine(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                                    "FIXED6 j={0} xyz=({1:G6},{2:G6},{3:G6}) Fx={4:G6} Fy={5:G6} Fz={6:G6} Mx={7:G6} My={8:G6} Mz={9:G6}",
                                    ri,
                                    (JointXReal != null && ri < JointXReal.Length) ? JointXReal[ri] : 0,
                                    (JointYReal != null && ri < JointYReal.Length) ? JointYReal[ri] : 0,
                                    (JointZReal != null && ri < JointZReal.Length) ? JointZReal[ri] : 0,
                                    rFx, rFy, rFz, rMx, rMy, rMz));
                            }
                        }
                    }
                    catch (System.Exception rex) { sb.AppendLine("FIXED6 dump fail " + rex.Message); }
                    // DRADEREX-PORT: sum reactions over all joints per case (up to 8 cases).
                    try
                    {
                        if (Globals.PNodeReactions != null)
                        {
                            System.Globalization.CultureInfo cc = System.Globalization.CultureInfo.InvariantCulture;
                            // nc is the joint dimension and cnt caps the case count at 8. Per case
                            // the three forces are summed over all joints, and nonzeroJoints
                            // counts joints whose |Fx|+|Fy|+|Fz| exceeds 1e-6; forces (4e-7, 5e-7,
                            // 0) sum to 9e-7 and are not counted.
                            int nc = Globals.PNodeReactions.GetLength(2);
                            int cnt = System.Math.Min(Globals.PNodeReactions.GetLength(1), 8);
                            for (int cc0 = 0; cc0 < cnt; cc0++)
                            {
                                double sx = 0, sy = 0, sz = 0; int nonz = 0;
                                for (int jj = 0; jj < nc; jj++)
                                {
                                    double fx = Globals.PNodeReactions[0, cc0, jj];
                                    double fy = Globals.PNodeReactions[1, cc0, jj];
                                    double fz = Globals.PNodeReactions[2, cc0, jj];
                                    sx += fx; sy += fy; sz += fz;
                                    if (System.Math.Abs(fx) + System.Math.Abs(fy) + System.Math.Abs(fz) > 1e-6) nonz++;
                                }
                                sb.AppendLine(string.Format(cc,
                                    "REACTSUM case{0} sumFx={1:G8} sumFy={2:G8} sumFz={3:G8} nonzeroJoints={4}",
                                    cc0, sx, sy, sz, nonz));
                            }
                            // Per-joint nonzero reactions for case 0.
                            for (int ri2 = 0; ri2 < nc; ri2++)
                            {
                                // REACT0 lists each joint with any case-0 reaction, moments
                                // included, using a 1e-6 threshold on the sum of all six
                                // magnitudes.
                                double fx = Globals.PNodeReactions[0, 0, ri2];
                                double fy = Globals.PNodeReactions[1, 0, ri2];
                                double fz = Globals.PNodeReactions[2, 0, ri2];
                                double mx0 = Globals.PNodeReactions[3, 0, ri2];
                                double my0 = Globals.PNodeReactions[4, 0, ri2];
                                double mz0 = Globals.PNodeReactions[5, 0, ri2];
                                if (System.Math.Abs(fx) + System.Math.Abs(fy) + System.Math.Abs(fz) +
                                    System.Math.Abs(mx0) + System.Math.Abs(my0) + System.Math.Abs(mz0) <= 1e-6)
                                    continue;
                                // The printed joint number is the array index plus one, and
                                // coordinates are looked up with that 1-based number.
                                int jjj = ri2 + 1;
                                sb.AppendLine(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                                    "REACT0 n={0} xyz=({1:G6},{2:G6},{3:G6}) Fx={4:G6} Fy={5:G6} Fz={6:G6} Mx={7:G6} My={8:G6} Mz={9:G6}",
                                    jjj,
                                    (JointXReal != null && jjj < JointXReal.Length) ? JointXReal[jjj] : 0,
                                    (JointYReal != null && jjj < JointYReal.Length) ? JointYReal[jjj] : 0,
                                    (JointZReal != null && jjj < JointZReal.Length) ? JointZReal[jjj] : 0,
                                    fx, fy, fz, mx0, my0, mz0));
                            }
                        }
                    }
                    catch (System.Exception ex2) { sb.AppendLine("REACTSUM fail " + ex2.Message); }
                }
                catch { }
                // DRADEREX-PORT: dump the wallhit joint displacements for up to 8 pattern cases.
                try
                {
                    // Prints the wallhit joint's translations for each pattern case, up to 8. A
                    // wallHit beyond the joint dimension makes the index throw, and the empty
                    // catch drops the whole section.
                    if (Globals.UDispAllPattern != null && wallHit > 0)
                    {
                        int ri = wallHit - 1;
                        int cs = Globals.UDispAllPattern.GetLength(1);
                        for (int c = 0; c < cs && c < 8; c++)
                        {
                            sb.AppendLine(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                                "Pattern case{0} wallhit Ux={1:G6} Uy={2:G6} Uz={3:G6}",
                                c, Globals.UDispAllPattern[0, c, ri] * TcProbeRatio,
                                Globals.UDispAllPattern[1, c, ri] * TcProbeRatio,
                                Globals.UDispAllPattern[2, c, ri] * TcProbeRatio));
                        }
                    }
                }
                catch { }
                try
                {
                    // Lines already in the DiagPath file are copied into the report, each prefixed
                    // with DIAG, when they contain any of the four markers, matched
                    // case-insensitively.
                    if (System.IO.File.Exists(DiagPath))
                        foreach (string l in System.IO.File.ReadAllLines(DiagPath))
                            if (l.IndexOf("ColKgGF", System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                                l.IndexOf("ColKgTip", System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                                l.IndexOf("FrameT[", System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                                l.IndexOf("FrameFEF", System.StringComparison.OrdinalIgnoreCase) >= 0)
                                sb.AppendLine("DIAG " + l);
                }
                catch { }
                try
                {
                    // A TOP line is collected for each joint with case-0 pattern data, skipping
                    // joints whose three translations are all under 1e-6 and whose |Ry| is under
                    // 1e-9. Each line begins with the score |Ux| + |Uz| + TcProbeRatio·|Ry|.
                    System.Collections.Generic.List<string> top = new System.Collections.Generic.List<string>();
                    for (int ji = 1; ji <= JointNumber; ji++)
                    {
                        int jz = ji - 1;
                        double ux = 0, uy = 0, uz = 0, rx = 0, ry = 0, rz = 0;
                        // Unlike addJoint there is no fallback to src, so without the pattern
                        // array no TOP lines are produced.
                        if (Globals.UDispAllPattern == null || jz >= Globals.UDispAllPattern.GetLength(2)) continue;
                        ux = Globals.UDispAllPattern[0, 0, jz] * TcProbeRatio;
                        uy = Globals.UDispAllPattern[1, 0, jz] * TcProbeRatio;
                        uz = Globals.UDispAllPattern[2, 0, jz] * TcProbeRatio;
                        rx = Globals.UDispAllPattern[3, 0, jz];
                        ry = Globals.UDispAllPattern[4, 0, jz];
                        rz = Globals.UDispAllPattern[5, 0, jz];
                        // DRADEREX-PORT: skip joints with negligible displacement.
                        double jx = (JointXReal != null && ji < JointXReal.Length) ? JointXReal[ji] : 0;
                        double jy = (JointYReal != null && ji < JointYReal.Length) ? JointYReal[ji] : 0;
                        double jz0 = (JointZReal != null && ji < JointZReal.Length) ? JointZReal[ji] : 0;
                        if (System.Math.Abs(ux) < 1e-6 && System.Math.Abs(uy) < 1e-6 && System.Math.Abs(uz) < 1e-6 && System.Math.Abs(ry) < 1e-9) continue;
                        top.Add(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                            "TOP {0:G6}|J={1} xyz=({2:G6},{3:G6},{4:G6}) Ux={5:G6} Uy={6:G6} Uz={7:G6} Rx={8:G6} Ry={9:G6} Rz={10:G6}",
                            System.Math.Abs(ux) + System.Math.Abs(uz) + TcProbeRatio * System.Math.Abs(ry), ji, jx, jy, jz0, ux, uy, uz, rx, ry, rz));
                    }
                    // The lines are sorted in descending ordinal order of their text, which begins
                    // with the G6 score, and only the first 12 in that order are written.
                    top.Sort(delegate(string a, string b) { return string.CompareOrdinal(b, a); });
                    int tn = 0;
                    foreach (string tI in top) { if (tn++ >= 12) break; sb.AppendLine(tI); }
                }
                catch { }
                try
                {
                    // FrameResults holds arrays laid out as [element, case, station]; ResultValue3
                    // is printed under FRAME_M33 and ResultValue5 under FRAME_M22.
                    MIBEZO.Core.Model.FrameAnalysisResultsCache fr = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults;
                    if (fr != null && fr.ResultValue3 != null)
                    {
                        // fel subtracts one because index 0 of the element dimension is not an
                        // element. Stations are read at 0, mx / 2 and mx - 1: with 11 stations
                        // that is 0, 5 and 10, and with 4 stations the middle reads index 2. Zero
                        // stations make mx - 1 negative and end the section with FRAME_M_FAIL.
                        int fel = System.Math.Min(FrameNumber, fr.ResultValue3.GetLength(0) - 1);
                        int mx = fr.ResultValue3.GetLength(2);
                        for (int e = 1; e <= fel; e++)
                        {
                            double mi = fr.ResultValue3[e, 0, 0];
                            double mj = fr.ResultValue3[e, 0, mx - 1];
                            double mh = fr.ResultValue3[e, 0, mx / 2];
                            // ResultValue5 is read with ResultValue3's station count mx, so both
                            // need the same station dimension; a missing ResultValue5 prints
                            // zeros.
                            double m22 = fr.ResultValue5 != null ? fr.ResultValue5[e, 0, 0] : 0;
                            double m22j = fr.ResultValue5 != null ? fr.ResultValue5[e, 0, mx - 1] : 0;
                            double m22h = fr.ResultValue5 != null ? fr.ResultValue5[e, 0, mx / 2] : 0;
                            sb.AppendLine(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                                "FRAME_M33 e={0} stations={1} MI={2:G6} Mmid={3:G6} MJ={4:G6}", e, mx, mi, mh, mj));
                            sb.AppendLine(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                                "FRAME_M22 e={0} MI={1:G6} Mmid={2:G6} MJ={3:G6}", e, m22, m22h, m22j));
                        }
                    }
                }
                catch (System.Exception mfx) { sb.AppendLine("FRAME_M_FAIL " + mfx.Message); }
                // DRADEREX-PORT: dump all case-0 stations of M33 for frame 1, M22 for frame 2 and the instance M33 for frame 1.
                try
                {
                    // Dumps every case-0 station of M33 for element 1, of M22 for element 2 and of
                    // the instance ResultValue3 for element 1. Only FrameNumber >= 1 is checked,
                    // so an array too short in the element dimension throws and the section ends
                    // with FRAME_M_ALL_FAIL.
                    MIBEZO.Core.Model.FrameAnalysisResultsCache f3 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults;
                    if (f3 != null && f3.ResultValue3 != null && FrameNumber >= 1)
                    {
                        int mx3 = f3.ResultValue3.GetLength(2);
                        System.Text.StringBuilder sb2 = new System.Text.StringBuilder();
                        sb2.Append("FRAME_M33_ALL e=1"); for (int c = 0; c < mx3; c++) sb2.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, " [{0}]={1:G6}", c, f3.ResultValue3[1, 0, c]);
                        sb.AppendLine(sb2.ToString());
                        if (f3.ResultValue5 != null)
                        { sb2 = new System.Text.StringBuilder(); sb2.Append("FRAME_M22_ALL e=2"); for (int c = 0; c < f3.ResultValue5.GetLength(2); c++) sb2.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, " [{0}]={1:G6}", c, f3.ResultValue5[2, 0, c]); sb.AppendLine(sb2.ToString()); }
                        if (ResultValue3 != null)
                        { sb2 = new System.Text.StringBuilder(); int mx4 = ResultValue3.GetLength(2); sb2.Append("INST_M33_ALL e=1"); for (int c = 0; c < mx4; c++) sb2.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, " [{0}]={1:G6}", c, ResultValue3[1, 0, c]); sb.AppendLine(sb2.ToString()); }
                    }
                }
                catch (System.Exception fx3) { sb.AppendLine("FRAME_M_ALL_FAIL " + fx3.Message); }
                // DRADEREX-PORT: load audit -- load patterns, frame properties and distributed frame loads.
                try
                {
                    int nLPat = 0;
                    // A failing Loads.Number counts as zero patterns; the loop still asks for at
                    // least 8 patterns and stops at the first one whose lookup or printing throws.
                    try { nLPat = Loads.Number; } catch { nLPat = 0; }
                    for (int lp = 1; lp <= System.Math.Max(nLPat, 8); lp++)
                    {
                        try
                        {
                            StructuralLoadPattern pat = LoadsStoreAccess.EnsureLoadPattern(lp);
                            sb.AppendLine(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                                "LoadPat[{0}] SelfWeight={1:G6} Exists={2}", lp, pat.SelfWeight, pat.Exists));
                        }
                        catch { break; }
                    }
                    // Only the first 8 elements are audited. ElementA, ElementWperV, ElementL and
                    // ElementSelfWeightOption are read at fe - 1 while LoadDNumber and the LoadD
                    // tables are read at fe; missing values print as NaN, -999 or -1.
                    int nF = System.Math.Min(ElementNumberALL, 8);
                    for (int fe = 1; fe <= nF; fe++)
                    {
                        sb.AppendLine(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                            "FrameProp[{0}] A={1:G6} WperV={2:G6} L={3:G6} SWOpt={4} LoadDNumber={5}",
                            fe,
                            (ElementA != null && fe - 1 < ElementA.Length) ? ElementA[fe - 1] : double.NaN,
                            (ElementWperV != null && fe - 1 < ElementWperV.Length) ? ElementWperV[fe - 1] : double.NaN,
                            (ElementL != null && fe - 1 < ElementL.Length) ? ElementL[fe - 1] : double.NaN,
                            (ElementSelfWeightOption != null && fe - 1 < ElementSelfWeightOption.Length) ? ElementSelfWeightOption[fe - 1] : -999,
                            (LoadDNumber != null && fe < LoadDNumber.Length) ? LoadDNumber[fe] : -1));
                        int dn = (LoadDNumber != null && fe < LoadDNumber.Length) ? LoadDNumber[fe] : 0;
                        // Up to 12 distributed loads per element are printed; the LoadD tables are
                        // read without null checks, so a missing one throws and LoadAudit_FAIL
                        // ends the section.
                        for (int ld = 1; ld <= dn && ld <= 12; ld++)
                        {
                            sb.AppendLine(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                                "FrameUDL[{0},{1}] dir={2} type={3} uniform={4:G6} v1={5:G6} v2={6:G6} d1={7:G6} d2={8:G6}",
                                fe, ld, LoadDDirection[fe, ld], LoadDType[fe, ld], LoadDUniform[fe, ld],
                                LoadDValue1[fe, ld], LoadDValue2[fe, ld], LoadDDistance1[fe, ld], LoadDDistance2[fe, ld]));
                        }
                    }
                }
                catch (System.Exception lax) { sb.AppendLine("LoadAudit_FAIL " + lax.Message); }
                // DRADEREX-PORT: compact end release dump for all frames.
                try
                {
                    // Frames whose FrameElement entry is null are skipped; a release value whose
                    // array is missing or too short prints as -999.
                    for (int fe = 1; fe <= FrameNumber; fe++)
                    {
                        if (FrameElement == null || FrameElement[fe] == null) continue;
                        sb.AppendLine(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                            "FrameReleaseDump_v1 e={0} I={1} J={2} M33I={3} M33J={4} M22I={5} M22J={6} V2I={7} V2J={8} V3I={9} V3J={10} TI={11} TJ={12}",
                            fe,
                            FrameElement[fe].FirstJoint, FrameElement[fe].SecondJoint,
                            (ReleaseMoment33I != null && fe < ReleaseMoment33I.Length) ? ReleaseMoment33I[fe] : -999,
                            (ReleaseMoment33J != null && fe < ReleaseMoment33J.Length) ? ReleaseMoment33J[fe] : -999,
                            (ReleaseMoment22I != null && fe < ReleaseMoment22I.Length) ? ReleaseMoment22I[fe] : -999,
                            (ReleaseMoment22J != null && fe < ReleaseMoment22J.Length) ? ReleaseMoment22J[fe] : -999,
                            (ReleaseShear2I != null && fe < ReleaseShear2I.Length) ? ReleaseShear2I[fe] : -999,
                            (ReleaseShear2J != null && fe < ReleaseShear2J.Length) ? ReleaseShear2J[fe] : -999,
                            (ReleaseShear3I != null && fe < ReleaseShear3I.Length) ? ReleaseShear3I[fe] : -999,
                            (ReleaseShear3J != null && fe < ReleaseShear3J.Length) ? ReleaseShear3J[fe] : -999,
                            (ReleaseTorsionI != null && fe < ReleaseTorsionI.Length) ? ReleaseTorsionI[fe] : -999,
                            (ReleaseTorsionJ != null && fe < ReleaseTorsionJ.Length) ? ReleaseTorsionJ[fe] : -999));
                    }
                }
                catch (System.Exception rdx) { sb.AppendLine("FrameReleaseDump_v1 EX " + rdx.Message); }
                // EXIT OK closes a full report; the abort and failure paths end with EXIT ABORT
                // and EXIT FAIL instead.
                sb.AppendLine("EXIT OK");
                // The temp file is overwritten on every headless run, so it holds only the latest
                // report.
                string outPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "DRADEREX_headless_result.txt");
                System.IO.File.WriteAllText(outPath, sb.ToString());
                // DRADEREX-PORT: also write a copy to a fixed location.
                try
                {
                    // A second copy goes to a fixed absolute path; its folder is created first,
                    // and any failure there is ignored, leaving the temp file as the main result.
                    string repoCopy = @"C:\Users\user1\Documents\AMSCURSOR\DRADEREX\_auto_oop_last.txt";
                    System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(repoCopy));
                    System.IO.File.WriteAllText(repoCopy, sb.ToString());
                }
                catch { }
            }
            catch (Exception ex)
            {
                // On failure the same FAIL text goes to both files, and errors while writing it
                // are swallowed so this handler does not throw.
                try
                {
                    string f = "DRADEREX_HEADLESS_RESULT FAIL " + ex.Message + System.Environment.NewLine + "EXIT FAIL";
                    System.IO.File.WriteAllText(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "DRADEREX_headless_result.txt"), f);
                    System.IO.File.WriteAllText(@"C:\Users\user1\Documents\AMSCURSOR\DRADEREX\_auto_oop_last.txt", f);
                }
                catch { }
            }
        }
    }
}
