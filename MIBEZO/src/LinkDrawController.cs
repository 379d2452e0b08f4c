/*
 * Handles two jobs: shell mesh helpers and a two-click link drawing tool. The mesh helpers write X
 * and Y mesh line endpoints and mesh elements into the model through the analysis bridge, using
 * 1-based indices. In LinkDrawController, the first click in plan or elevation is stored as a
 * pending end, either a snapped joint or a world point. The second click goes through
 * LinkCableDrawEnds.TryFinishPair, which turns free points into hidden joints and pins ends that
 * touch no frame or shell. After that, a link is added, the pending end is cleared and the views
 * are redrawn. Rubber-band tip positions are kept separately per view and only count while a first
 * end is pending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Web.WebView2.WinForms;
using Microsoft.Web.WebView2.Core;
using System.Runtime.InteropServices;
using MIBEZO;

namespace MIBEZO
{
    internal partial class DROWcls
    {
        public partial class ShellMesher
        {
            private readonly double _tolerance = 0.001;

            /// <summary>
            /// Rounds every stored endpoint coordinate of the shell's X and Y mesh lines in place
            /// to AmsDraw.rounding decimal places. Math.Round(double, int) rounds midpoints to
            /// even, so with 2 places 0.125 becomes 0.12, not 0.13. It throws if places is outside
            /// 0 to 15.
            /// </summary>
            private void RoundMeshCoordinates(int shellIndex)
            {
                int places = AmsDraw.rounding;
                // Indices run from 1 to the stored line count, the same 1-based scheme
                // StoreMeshLines writes with.
                for (int i = 1; i <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesX(shellIndex); i++)
                {
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellMeshLineXx1(shellIndex, i, Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineXx1(shellIndex, i), places));
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellMeshLineXy1(shellIndex, i, Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineXy1(shellIndex, i), places));
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellMeshLineXz1(shellIndex, i, Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineXz1(shellIndex, i), places));
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellMeshLineXx2(shellIndex, i, Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineXx2(shellIndex, i), places));
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellMeshLineXy2(shellIndex, i, Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineXy2(shellIndex, i), places));
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellMeshLineXz2(shellIndex, i, Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineXz2(shellIndex, i), places));
                }

                for (int j = 1; j <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesY(shellIndex); j++)
                {
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellMeshLineYx1(shellIndex, j, Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineYx1(shellIndex, j), places));
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellMeshLineYy1(shellIndex, j, Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineYy1(shellIndex, j), places));
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellMeshLineYz1(shellIndex, j, Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineYz1(shellIndex, j), places));
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellMeshLineYx2(shellIndex, j, Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineYx2(shellIndex, j), places));
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellMeshLineYy2(shellIndex, j, Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineYy2(shellIndex, j), places));
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellMeshLineYz2(shellIndex, j, Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineYz2(shellIndex, j), places));
                }
            }

            /// <summary>
            /// A shell mesh type of 0 gives one line in each direction. Any other type takes the
            /// global line counts. The mesh distance comes from the global value in both cases.
            /// </summary>
            private MeshSettings GetMeshSettings(int shellIndex)
            {
                return new MeshSettings
                {
                    NumberOfLinesX = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshType(shellIndex) == 0 ? 1 : Myglobals.NumberOfMeshLinesX,
                    NumberOfLinesY = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshType(shellIndex) == 0 ? 1 : Myglobals.NumberOfMeshLinesY,
                    MeshDistance = Myglobals.MeshDictance
                };
            }

            private void UseExistingMeshSettings(int shellIndex)
            {
                // Use existing settings without modification
            }

            /// <summary>
            /// Writes the line counts first, then each line's start and end coordinates. An empty
            /// list sets its count to 0 and writes no coordinates.
            /// </summary>
            private void StoreMeshLines(int shellIndex, List<MeshLine> xLines, List<MeshLine> yLines)
            {
                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellNumberOfMeshLinesX(shellIndex, xLines.Count);
                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellNumberOfMeshLinesY(shellIndex, yLines.Count);

                for (int i = 0; i < xLines.Count; i++)
                {
                    int index = i + 1;
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellMeshLineXx1(shellIndex, index, xLines[i].Start.X);
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellMeshLineXy1(shellIndex, index, xLines[i].Start.Y);
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellMeshLineXz1(shellIndex, index, xLines[i].Start.Z);
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellMeshLineXx2(shellIndex, index, xLines[i].End.X);
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellMeshLineXy2(shellIndex, index, xLines[i].End.Y);
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellMeshLineXz2(shellIndex, index, xLines[i].End.Z);
                }

                for (int i = 0; i < yLines.Count; i++)
                {
                    int index = i + 1;
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellMeshLineYx1(shellIndex, index, yLines[i].Start.X);
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellMeshLineYy1(shellIndex, index, yLines[i].Start.Y);
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellMeshLineYz1(shellIndex, index, yLines[i].Start.Z);
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellMeshLineYx2(shellIndex, index, yLines[i].End.X);
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellMeshLineYy2(shellIndex, index, yLines[i].End.Y);
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellMeshLineYz2(shellIndex, index, yLines[i].End.Z);
                }
            }

            private void StoreMeshLinesForWall(int shellIndex, WallGeometry geometry)
            {
            }

            /// <summary>
            /// Appends mesh elements to the ShellMesh arrays. If the up-front reservation for all
            /// elements fails, nothing is stored. If a single slot allocation fails partway
            /// through, the elements already written stay, and the rest are dropped.
            /// </summary>
            private void StoreMeshElements(List<MeshElement> elements)
            {
                if (!MIBEZO.Core.Model.LegacyShellMeshAllocator.EnsureAdditional(elements.Count, true))
                    return;

                foreach (var element in elements)
                {
                    if (!MIBEZO.Core.Model.LegacyShellMeshAllocator.TryAllocateNext(true))
                        return;
                    // ShellMesh.Number is used as the slot just allocated by TryAllocateNext, so
                    // this write must follow that call.
                    ShellMesh.PointNumbers[ShellMesh.Number] = element.Points.Length;
                    ShellMesh.InShell[ShellMesh.Number] = element.ShellIndex;
                    for (int i = 0; i < element.Points.Length; i++)
                    {
                        // Only the point Ids are stored, not coordinates. Point i goes to column i
                        // + 1, which keeps JointNo columns 1-based.
                        ShellMesh.JointNo[ShellMesh.Number, i + 1] = element.Points[i].Id;
                    }
                }
            }
        }

        /// <summary>
        /// Carries a coordinate plus a joint Id. ToString prints three decimals in the current
        /// culture, e.g. "Joint 5: (1.000, 2.500, 0.000)".
        /// </summary>
        public class JointPoint
        {
            public double X { get; set; }
            public double Y { get; set; }
            public double Z { get; set; }
            public int Id { get; set; }

            public override string ToString()
            {
                return $"Joint {Id}: ({X:F3}, {Y:F3}, {Z:F3})";
            }
        }

        /// <summary>
        /// Holds references to the two endpoint objects as given. The constructor does no copying.
        /// </summary>
        public class MeshLine
        {
            public JointPoint Start { get; set; }
            public JointPoint End { get; set; }

            public MeshLine(JointPoint start, JointPoint end)
            {
                Start = start;
                End = end;
            }
        }

        /// <summary>
        /// The order of Points sets the order of the JointNo columns written by StoreMeshElements.
        /// </summary>
        public class MeshElement
        {
            public int Id { get; set; }
            public int ShellIndex { get; set; }
            public JointPoint[] Points { get; set; }
        }

        public class WallGeometry
        {
            public JointPoint Point1 { get; set; }
            public JointPoint Point2 { get; set; }
            public JointPoint Point3 { get; set; }
            public JointPoint Point4 { get; set; }
        }

        public struct Vector3D
        {
            public double X { get; set; }
            public double Y { get; set; }
            public double Z { get; set; }
        }

        /// <summary>
        /// Filled by GetMeshSettings from the shell's mesh type and the global mesh values.
        /// </summary>
        public class MeshSettings
        {
            public int NumberOfLinesX { get; set; }
            public int NumberOfLinesY { get; set; }
            public double MeshDistance { get; set; }
        }


        private struct WallJoinSpoke
        {
            public double Ux, Uy, Half, Angle;
        }
    }

    public static class LinkCableDrawEnds
    {
        /// <summary>
        /// Scans every frame's first and second joint, then every shell's corner joints (all
        /// 1-based), and returns true at the first match. A non-positive joint returns false
        /// without scanning. The cost grows with the frame count plus all shell points.
        /// </summary>
        public static bool IsOnFrameOrShell(int joint)
        {
            if (joint <= 0) return false;

            int frameCount = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount();
            for (int id = 1; id <= frameCount; id++)
            {
                if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(id) == joint ||
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(id) == joint)
                    return true;
            }

            int shellCount = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCount();
            for (int s = 1; s <= shellCount; s++)
            {
                int pts = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellPointNumbers(s);
                for (int p = 1; p <= pts; p++)
                {
                    if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellJointNo(s, p) == joint)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Fixes the three translations (1) and frees the three rotations (0), then commits the
        /// joint so the change is saved. Non-positive joints are ignored.
        /// </summary>
        public static void ApplyPinnedSupport(int joint)
        {
            if (joint <= 0) return;
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFixX(joint, 1);
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFixY(joint, 1);
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFixZ(joint, 1);
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFixRx(joint, 0);
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFixRy(joint, 0);
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFixRz(joint, 0);
            MIBEZO.Core.Model.StructuralModelMutationService.CommitJoint(joint);
        }

        /// <summary>
        /// Checks and resolves both ends of a link. At least one end must be an existing joint
        /// (positive id) that lies on a frame or shell. A free point never counts here, even if it
        /// would later resolve onto such a joint. Two equal ids fail, and two free points 0.01 or
        /// less apart fail. Example: j1 = 7 on a frame and j2 = 0 in open space gives end1 = 7 and
        /// a new hidden end2, and only end2 is pinned.
        /// </summary>
        public static bool TryFinishPair(
            int j1, double x1, double y1, double z1,
            int j2, double x2, double y2, double z2,
            out int end1, out int end2)
        {
            // The out values must be set before the early returns. After a later failure, end1 may
            // still hold a resolved joint.
            end1 = end2 = 0;

            bool c1 = j1 > 0 && IsOnFrameOrShell(j1);
            bool c2 = j2 > 0 && IsOnFrameOrShell(j2);
            if (!c1 && !c2) return false;

            if (j1 > 0 && j2 > 0 && j1 == j2) return false;

            if (j1 <= 0 && j2 <= 0 &&
                AmsDraw.Length3D(x1, y1, z1, x2, y2, z2) <= 0.01)
                return false;

            // A joint created while resolving the first end stays in the model even if the second
            // end or the final check fails.
            if (!ResolveEnd(j1, x1, y1, z1, out end1)) return false;
            if (!ResolveEnd(j2, x2, y2, z2, out end2)) return false;
            // Needed after resolution because a free point can resolve to the same existing joint
            // as the other end.
            if (end1 <= 0 || end2 <= 0 || end1 == end2) return false;

            if (!IsOnFrameOrShell(end1)) ApplyPinnedSupport(end1);
            if (!IsOnFrameOrShell(end2)) ApplyPinnedSupport(end2);

            return true;
        }

        /// <summary>
        /// A positive id is returned as is. Otherwise FindOrCreateJoint looks up or adds a joint at
        /// the point. Only a newly created joint has its loads zeroed, is hidden, and is committed;
        /// an existing one is left unchanged. Any exception gives false with joint 0.
        /// </summary>
        private static bool ResolveEnd(int jointOr0, double x, double y, double z, out int joint)
        {
            joint = 0;
            if (jointOr0 > 0)
            {
                joint = jointOr0;
                return true;
            }

            try
            {
                if (!MIBEZO.Core.Model.StructuralModelMutationService.FindOrCreateJoint(x, y, z, out joint, out bool created, out _, out _, out _, null, 0.01))
                    return false;

                if (created)
                {
                    MIBEZO.Core.Model.StructuralModelMutationService.ZeroLegacyJointLoads(joint);
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetVisible(joint, 0);
                    MIBEZO.Core.Model.StructuralModelMutationService.CommitJoint(joint);
                }
                return joint > 0;
            }
            catch
            {
                joint = 0;
                return false;
            }
        }
    }

    /// <summary>
    /// Link drawing tool: two points snap to joints or free space (then hidden joints) in plan or
    /// elevation, and a link element is added between the two resulting joints. Ends that are not on
    /// a frame or shell get pinned supports.
    /// </summary>
    public static class LinkDrawController
    {
        /// <summary>
        /// True between Arm and Disarm. Every click and tip handler returns early while it is
        /// false.
        /// </summary>
        private static bool _active;
        private static bool _hasFirst;
        /// <summary>
        /// 0 when the pending first end is a free world point rather than a snapped joint.
        /// </summary>
        private static int _firstJoint;
        /// <summary>
        /// World coordinates of the first click. For a snapped joint, these are its coordinates at
        /// click time.
        /// </summary>
        private static double _fx, _fy, _fz;
        /// <summary>
        /// Screen positions of the rubber-band tip, one per view. They are only reported while the
        /// matching flag is set.
        /// </summary>
        private static bool _hasPlanTip;
        private static float _planTipX, _planTipY;
        private static bool _hasElevTip;
        private static float _elevTipX, _elevTipY;

        public static bool IsActive => _active;

        /// <summary>
        /// For a snapped first joint, this reads the joint's current coordinates from the bridge
        /// rather than the stored copy. Free points return the stored click position.
        /// </summary>
        public static bool TryGetFirstPoint(out double x, out double y, out double z)
        {
            x = y = z = 0;
            if (!_active || !_hasFirst) return false;
            if (_firstJoint > 0)
            {
                x = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(_firstJoint);
                y = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(_firstJoint);
                z = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(_firstJoint);
            }
            else
            {
                x = _fx; y = _fy; z = _fz;
            }

            return true;
        }

        /// <summary>
        /// joint is 0 both when nothing is pending and when the pending end is a free point. The
        /// return value tells these apart.
        /// </summary>
        public static bool TryGetChainStart(out int joint)
        {
            joint = _hasFirst ? _firstJoint : 0;
            return _active && _hasFirst;
        }

        /// <summary>
        /// The out values hold the last tip even when false is returned, so callers must check the
        /// result.
        /// </summary>
        public static bool TryGetPlanRubberTip(out float x, out float y)
        {
            x = _planTipX;
            y = _planTipY;
            return _active && _hasFirst && _hasPlanTip;
        }

        public static bool TryGetElevRubberTip(out float x, out float y)
        {
            x = _elevTipX;
            y = _elevTipY;
            return _active && _hasFirst && _hasElevTip;
        }

        /// <summary>
        /// Only the flags are cleared. The old coordinates remain but are no longer reported.
        /// </summary>
        public static void ClearRubberTips()
        {
            _hasPlanTip = false;
            _hasElevTip = false;
        }

        private static void ClearFirst()
        {
            _hasFirst = false;
            _firstJoint = 0;
            _fx = _fy = _fz = 0;
            ClearRubberTips();
        }

        /// <summary>
        /// Hides the plan tip while inactive, while no first end is pending, or while
        /// TahreekMaskat2d is nonzero.
        /// </summary>
        public static void UpdatePlanTip(int screenX, int screenY)
        {
            if (!_active || !_hasFirst || Myglobals.TahreekMaskat2d != 0)
            {
                _hasPlanTip = false;
                return;
            }

            int joint = PickPlanJoint(screenX, screenY);
            if (joint > 0)
            {
                // Tip at the joint's exact draw coordinates so the rubber band meets the snapped
                // joint node seamlessly (not at the cursor).
                _planTipX = (float)(Myglobals.startX2d + MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(joint) * Myglobals.Zoom2d);
                // Plan Y grows upward on screen, hence the subtraction. For example, startX2d 100,
                // Zoom2d 20 and X = 3 give a screen x of 160.
                _planTipY = (float)(Myglobals.startY2d - MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(joint) * Myglobals.Zoom2d);
            }
            else
            {
                _planTipX = screenX;
                _planTipY = screenY;
            }

            _hasPlanTip = true;
        }

        /// <summary>
        /// Same rules as the plan tip, but gated on TahreekMaskatelev. A snapped joint uses its
        /// stored elevation display position.
        /// </summary>
        public static void UpdateElevTip(int screenX, int screenY)
        {
            if (!_active || !_hasFirst || Myglobals.TahreekMaskatelev != 0)
            {
                _hasElevTip = false;
                return;
            }

            int joint = PickElevJoint(screenX, screenY);
            if (joint > 0)
            {
                _elevTipX = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDisplayElevX(joint);
                _elevTipY = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDisplayElevY(joint);
            }
            else
            {
                _elevTipX = screenX;
                _elevTipY = screenY;
            }

            _hasElevTip = true;
        }

        /// <summary>
        /// Starts a fresh chain with no pending end, and checks the tool's toggle on the main form
        /// if one is alive.
        /// </summary>
        public static void Arm()
        {
            _active = true;
            ClearFirst();
            MainForm mf = MainForm.TryGetMainForm();
            if (mf != null && !mf.IsDisposed) mf.SetLinkDrawChecked(true);
        }

        /// <summary>
        /// Drops any pending end so a later Arm cannot finish a stale first click, and unchecks the
        /// form's toggle.
        /// </summary>
        public static void Disarm()
        {
            _active = false;
            ClearFirst();
            MainForm mf = MainForm.TryGetMainForm();
            if (mf != null && !mf.IsDisposed) mf.SetLinkDrawChecked(false);
        }

        /// <summary>
        /// A snapped joint supplies its own world coordinates. Otherwise the screen point is mapped
        /// onto the selected story, and the click is ignored if that mapping fails.
        /// </summary>
        public static void HandlePlanClick(int screenX, int screenY)
        {
            if (!_active) return;

            int joint = PickPlanJoint(screenX, screenY);
            double wx, wy, wz;
            if (joint > 0)
            {
                wx = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(joint);
                wy = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(joint);
                wz = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(joint);
            }
            else if (!TryScreenToPlanWorld(screenX, screenY, out wx, out wy, out wz))
                return;

            AcceptClick(joint, wx, wy, wz);
        }

        /// <summary>
        /// Same flow as the plan click, using elevation picking and the selected elevation grid
        /// line.
        /// </summary>
        public static void HandleElevClick(int screenX, int screenY)
        {
            if (!_active) return;

            int joint = PickElevJoint(screenX, screenY);
            double wx, wy, wz;
            if (joint > 0)
            {
                wx = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(joint);
                wy = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(joint);
                wz = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(joint);
            }
            else if (!TryScreenToElevWorld(screenX, screenY, out wx, out wy, out wz))
                return;

            AcceptClick(joint, wx, wy, wz);
        }

        /// <summary>
        /// The first call only records the pending end. A second call on the same joint, or one
        /// 0.01 or closer to the first point, is ignored, and the first end stays pending. If
        /// TryFinishPair fails, the first end also stays, so the user can pick another second
        /// point.
        /// </summary>
        public static void AcceptClick(int jointOr0, double x, double y, double z)
        {
            if (!_active) return;

            if (!_hasFirst)
            {
                _hasFirst = true;
                // Any negative id is normalised to 0, which marks a free point.
                _firstJoint = jointOr0 > 0 ? jointOr0 : 0;
                _fx = x; _fy = y; _fz = z;
                return;
            }

            if (_firstJoint > 0 && jointOr0 > 0 && _firstJoint == jointOr0) return;
            if (AmsDraw.Length3D(_fx, _fy, _fz, x, y, z) <= 0.01) return;

            if (!LinkCableDrawEnds.TryFinishPair(
                    _firstJoint, _fx, _fy, _fz,
                    jointOr0, x, y, z,
                    out int end1, out int end2))
                return;

            // The link uses the store's default property index and the current
            // LinkProperty.AngleToDraw.
            MIBEZO.Core.Model.LinkElementStoreAccess.Add(
                MIBEZO.Core.Model.LinkElementStoreAccess.DefaultPropertyIndex(), end1, end2, LinkProperty.AngleToDraw);

            // Clearing here means the next click starts a new link rather than continuing from
            // end2.
            ClearFirst();
            Myglobals.TheFileIsChanged = 1;
            // Redraw errors are swallowed, so a link already added stays added even if rendering
            // throws.
            try
            {
                DROWcls dr = new DROWcls();
                dr.Render2d();
                dr.Render3d();
                dr.Renderelev();
            }
            catch { }

            try
            {
                MainForm mf = MainForm.TryGetMainForm();
                if (mf != null && !mf.IsDisposed)
                    mf.MakeTempFiles(true);
            }
            catch { }
        }

        /// <summary>
        /// Snaps to an existing joint, the same as clicking that joint (it becomes the band's other
        /// end if the chain is mid-draw, or the link's first end if not).
        /// </summary>
        public static void CommitJoint(int joint)
        {
            // Rejects inactive or non-positive joints before reading coordinates for the id.
            if (!_active || joint <= 0) return;
            AcceptClick(joint,
                MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(joint),
                MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(joint),
                MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(joint));
        }

        /// <summary>
        /// Inverts the plan mapping and places the point on the selected story's level. For
        /// example, startX2d 100, Zoom2d 20 and screenX 160 give x = 3. It fails on an invalid
        /// story index or a near-zero zoom, which would divide by zero.
        /// </summary>
        public static bool TryScreenToPlanWorld(int screenX, int screenY, out double x, out double y, out double z)
        {
            x = y = z = 0;
            int st = Myglobals.SelectedStory;
            if (DROWcls.levelValue == null || st < 0 || st >= DROWcls.levelValue.Length)
                return false;
            if (Math.Abs(Myglobals.Zoom2d) < 1e-12)
                return false;

            x = (screenX - Myglobals.startX2d) / Myglobals.Zoom2d;
            y = (Myglobals.startY2d - screenY) / Myglobals.Zoom2d;
            z = DROWcls.levelValue[st];
            return true;
        }

        /// <summary>
        /// The horizontal screen offset becomes a distance along the selected grid line from its
        /// first point. The vertical offset becomes z directly. Angulo's result is treated as
        /// degrees and converted to radians, so at 0 degrees x = X1Real + elevH and y = Y1Real.
        /// </summary>
        public static bool TryScreenToElevWorld(int screenX, int screenY, out double x, out double y, out double z)
        {
            x = y = z = 0;
            if (Math.Abs(Myglobals.Zoomelev) < 1e-12)
                return false;
            if (Myglobals.elevGridLine == null || Myglobals.Selectedelev < 0 || Myglobals.Selectedelev >= Myglobals.elevGridLine.Length)
                return false;

            MIBEZO.Classes.StructuralGridLine g = null;
            if (!MIBEZO.Core.Model.GridStoreAccess.TryGetGridLine(Myglobals.elevGridLine[Myglobals.Selectedelev], out g) || g == null)
                return false;

            double elevH = (screenX - Myglobals.startXelev) / Myglobals.Zoomelev;
            double screenUp = (Myglobals.startYelev - screenY) / Myglobals.Zoomelev;
            double ang = AmsDraw.Angulo(g.X1Real, g.Y1Real, g.X2Real, g.Y2Real) * Math.PI / 180.0;
            x = g.X1Real + elevH * Math.Cos(ang);
            y = g.Y1Real + elevH * Math.Sin(ang);
            z = screenUp;
            return true;
        }

        /// <summary>
        /// Only joints within 0.05 of the selected story's level are candidates. The nearest one
        /// within 12 pixels wins, and 0 means none.
        /// </summary>
        public static int PickPlanJoint(int screenX, int screenY)
        {
            int st = Myglobals.SelectedStory;
            if (DROWcls.levelValue == null || st < 0 || st >= DROWcls.levelValue.Length)
                return 0;

            double zEps = 0.05;
            double level = DROWcls.levelValue[st];
            int best = 0;
            // 144 is the squared 12-pixel radius. A joint 9 pixels across and 9 down gives 162 and
            // is not picked.
            double bestD2 = 12 * 12;

            int n = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount();
            for (int id = 1; id <= n; id++)
            {
                if (Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(id) - level) > zEps) continue;
                double pscrX = Myglobals.startX2d + MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(id) * Myglobals.Zoom2d;
                double pscrY = Myglobals.startY2d - MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(id) * Myglobals.Zoom2d;
                double ddx = pscrX - screenX;
                double ddy = pscrY - screenY;
                double d2 = ddx * ddx + ddy * ddy;
                // With <=, the higher id wins a tie in distance.
                if (d2 <= bestD2)
                {
                    bestD2 = d2;
                    best = id;
                }
            }

            return best;
        }

        /// <summary>
        /// Every joint is a candidate with no level filter, measured at its stored elevation
        /// display position within the same 12-pixel radius. The higher id wins ties.
        /// </summary>
        public static int PickElevJoint(int screenX, int screenY)
        {
            int best = 0;
            double bestD2 = 12 * 12;
            int n = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount();
            for (int id = 1; id <= n; id++)
            {
                float jsx = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDisplayElevX(id);
                float jsy = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDisplayElevY(id);
                double ddx = jsx - screenX;
                double ddy = jsy - screenY;
                double d2 = ddx * ddx + ddy * ddy;
                if (d2 <= bestD2)
                {
                    bestD2 = d2;
                    best = id;
                }
            }
            return best;
        }
    }
}
