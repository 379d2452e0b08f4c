/*
 * Places a cable with two clicks. The first click comes from the plan or elevation view or from
 * CommitJoint, and records a start point: either a picked joint or raw world coordinates. The
 * second click resolves an end pair and adds a cable with default settings. All state is static
 * and shared: an armed flag, the pending first point, and the rubber-band tip positions that the
 * mouse-move updaters fill for each view. Arm and Disarm both discard the pending point, and once
 * an add has been attempted the first point is cleared so the next click starts a new cable.
 */
using System.Windows.Forms;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    ///     Two-click cable placement in plan/section/3D views.
    /// </summary>
    public static class CableDrawController
    {
        /// <summary>
        /// True between Arm and Disarm; while false, the click handlers ignore input and every Try
        /// getter returns false.
        /// </summary>
        private static bool _active;

        /// <summary>
        /// Set by the first accepted click and cleared by ClearFirst; the rubber-band tips are only
        /// reported while it is set.
        /// </summary>
        private static bool _hasFirst;

        /// <summary>
        /// Joint number of the first click when it snapped to a joint, otherwise 0; a positive
        /// value makes TryGetFirstPoint read that joint's current coordinates instead of the stored
        /// ones.
        /// </summary>
        private static int _firstJoint;

        /// <summary>
        /// World coordinates of the first click, stored even when a joint was picked; AcceptClick
        /// uses them for the minimum-length check.
        /// </summary>
        private static double _fx;

        private static double _fy;

        private static double _fz;

        /// <summary>
        /// Tells whether _planTipX/_planTipY are current; reset by ClearRubberTips and by
        /// UpdatePlanTip whenever no band can be shown.
        /// </summary>
        private static bool _hasPlanTip;

        private static bool _hasElevTip;

        /// <summary>
        /// Screen position of the plan rubber-band end: either the picked joint's display position
        /// or the raw mouse point.
        /// </summary>
        private static float _planTipX;

        private static float _planTipY;

        /// <summary>
        /// Screen position of the elevation rubber-band end, filled the same way by UpdateElevTip.
        /// </summary>
        private static float _elevTipX;

        private static float _elevTipY;

        public static bool IsActive
        {
            get { return _active; }
        }

        /// <summary>
        /// Returns to the state before any click and also drops the tips, which only make sense
        /// relative to a first point.
        /// </summary>
        private static void ClearFirst()
        {
            _hasFirst = false;
            _firstJoint = 0;
            _fx = 0.0;
            _fy = 0.0;
            _fz = 0.0;
            ClearRubberTips();
        }

        /// <summary>
        /// Starts a fresh placement even when already armed, discarding any pending first point,
        /// then checks the main form's toggle if a live form exists.
        /// </summary>
        public static void Arm()
        {
            _active = true;
            ClearFirst();
            var mainForm = MainForm.TryGetMainForm();
            if (mainForm != null && !mainForm.IsDisposed)
            {
                mainForm.SetCableDrawChecked(true);
            }
        }

        public static void Disarm()
        {
            // Keeps the prior state so the form's toggle is only touched when drawing was actually
            // armed; the first point is cleared either way.
            bool was = _active;
            _active = false;
            ClearFirst();
            if (!was)
            {
                return;
            }

            var mainForm = MainForm.TryGetMainForm();
            if (mainForm != null && !mainForm.IsDisposed)
            {
                mainForm.SetCableDrawChecked(false);
            }
        }

        /// <summary>
        /// Yields the start of the pending cable. A snapped joint is re-read on every call, so
        /// moving that joint moves the start; otherwise the stored click coordinates are returned.
        /// The outputs are zero when the result is false.
        /// </summary>
        public static bool TryGetFirstPoint(out double x, out double y, out double z)
        {
            x = y = z = 0.0;
            if (!_active || !_hasFirst)
            {
                return false;
            }

            if (_firstJoint > 0)
            {
                x = StructuralModelAnalysisBridge.GetX(_firstJoint);
                y = StructuralModelAnalysisBridge.GetY(_firstJoint);
                z = StructuralModelAnalysisBridge.GetZ(_firstJoint);
            }
            else
            {
                x = _fx;
                y = _fy;
                z = _fz;
            }

            return true;
        }

        /// <summary>
        /// Outputs the snapped first joint, or 0 for a free point; a true result with joint 0
        /// therefore means the start is a free point.
        /// </summary>
        public static bool TryGetFirstJoint(out int joint)
        {
            joint = _hasFirst ? _firstJoint : 0;
            return _active && _hasFirst;
        }

        /// <summary>
        /// The stored tip is written out even when stale; it is valid only on a true result, which
        /// needs armed state, a first point and an updated tip.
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

        public static void ClearRubberTips()
        {
            _hasPlanTip = false;
            _hasElevTip = false;
        }

        /// <summary>
        /// Moves the plan rubber-band end to the mouse position, snapping to a joint when one is
        /// picked under the cursor.
        /// </summary>
        public static void UpdatePlanTip(int screenX, int screenY)
        {
            // The tip is invalidated while Myglobals.TahreekMaskat2d is nonzero or while nothing
            // is pending.
            if (!_active || !_hasFirst || Myglobals.TahreekMaskat2d != 0.0)
            {
                _hasPlanTip = false;
                return;
            }

            int jt = LinkDrawController.PickPlanJoint(screenX, screenY);
            if (jt > 0)
            {
                // A deformed display uses the bridge's 2D display positions. Otherwise the joint
                // is projected with the plan origin and zoom, with Y subtracted because screen Y
                // grows downward. Example: startX2d 100, X 2.5 and Zoom2d 40 give a tip X of 200.
                if (CableUi.IsDeformedDisplay())
                {
                    _planTipX = StructuralModelAnalysisBridge.GetDisplay2dX(jt);
                    _planTipY = StructuralModelAnalysisBridge.GetDisplay2dY(jt);
                }
                else
                {
                    _planTipX = (float)(Myglobals.startX2d + StructuralModelAnalysisBridge.GetX(jt) * Myglobals.Zoom2d);
                    _planTipY = (float)(Myglobals.startY2d - StructuralModelAnalysisBridge.GetY(jt) * Myglobals.Zoom2d);
                }
            }
            else
            {
                _planTipX = screenX;
                _planTipY = screenY;
            }

            _hasPlanTip = true;
        }

        /// <summary>
        /// Elevation counterpart of UpdatePlanTip, gated by Myglobals.TahreekMaskatelev; a snapped
        /// joint always uses the bridge's elevation display positions.
        /// </summary>
        public static void UpdateElevTip(int screenX, int screenY)
        {
            if (!_active || !_hasFirst || Myglobals.TahreekMaskatelev != 0.0)
            {
                _hasElevTip = false;
                return;
            }

            int jt = LinkDrawController.PickElevJoint(screenX, screenY);
            if (jt > 0)
            {
                _elevTipX = StructuralModelAnalysisBridge.GetDisplayElevX(jt);
                _elevTipY = StructuralModelAnalysisBridge.GetDisplayElevY(jt);
            }
            else
            {
                _elevTipX = screenX;
                _elevTipY = screenY;
            }

            _hasElevTip = true;
        }

        /// <summary>
        /// A joint pick takes priority over free placement. If no joint is hit and the point cannot
        /// be converted to plan world coordinates, the click is dropped and no state changes.
        /// </summary>
        public static void HandlePlanClick(int screenX, int screenY)
        {
            if (!_active)
            {
                return;
            }

            int jt = LinkDrawController.PickPlanJoint(screenX, screenY);
            double x;
            double y;
            double z;
            if (jt > 0)
            {
                x = StructuralModelAnalysisBridge.GetX(jt);
                y = StructuralModelAnalysisBridge.GetY(jt);
                z = StructuralModelAnalysisBridge.GetZ(jt);
            }
            else if (!LinkDrawController.TryScreenToPlanWorld(screenX, screenY, out x, out y, out z))
            {
                return;
            }

            AcceptClick(jt, x, y, z);
        }

        /// <summary>
        /// Elevation counterpart of HandlePlanClick, using the elevation pick and the elevation
        /// screen-to-world conversion.
        /// </summary>
        public static void HandleElevClick(int screenX, int screenY)
        {
            if (!_active)
            {
                return;
            }

            int jt = LinkDrawController.PickElevJoint(screenX, screenY);
            double x;
            double y;
            double z;
            if (jt > 0)
            {
                x = StructuralModelAnalysisBridge.GetX(jt);
                y = StructuralModelAnalysisBridge.GetY(jt);
                z = StructuralModelAnalysisBridge.GetZ(jt);
            }
            else if (!LinkDrawController.TryScreenToElevWorld(screenX, screenY, out x, out y, out z))
            {
                return;
            }

            AcceptClick(jt, x, y, z);
        }

        /// <summary>
        /// The first call stores the start; a later call that gives a distinct, long enough end
        /// creates the cable. A rejected second click leaves the first point pending, so the user
        /// can simply click again.
        /// </summary>
        public static void AcceptClick(int jointOr0, double x, double y, double z)
        {
            if (!_active)
            {
                return;
            }

            if (!_hasFirst)
            {
                _hasFirst = true;
                // Negative values are normalised to 0, so only a positive number ever means a
                // snapped joint.
                _firstJoint = jointOr0 > 0 ? jointOr0 : 0;
                _fx = x;
                _fy = y;
                _fz = z;
                return;
            }

            // Clicking the same snapped joint twice is ignored.
            if (_firstJoint > 0 && jointOr0 > 0 && _firstJoint == jointOr0)
            {
                return;
            }

            // Ends closer than 0.01 world units count as the same point. Example: a start at
            // (0,0,0) and a click at (0.005,0,0) give a length of 0.005, so the click is ignored.
            if (AmsDraw.Length3D(_fx, _fy, _fz, x, y, z) <= 0.01)
            {
                return;
            }

            int endJ;
            int endI;
            // TryFinishPair turns the two clicks into end joint numbers; if it fails, the first
            // point stays pending.
            if (!LinkCableDrawEnds.TryFinishPair(_firstJoint, _fx, _fy, _fz, jointOr0, x, y, z, out endJ, out endI))
            {
                return;
            }

            string err;
            var idx = CableUi.AddWithDefaults(endJ, endI, out err);
            // Cleared before the result is checked, so a failed add also restarts placement from
            // the first click.
            ClearFirst();
            // A non-positive index means the add failed, and err is shown as the warning text; an
            // exception from the message call is swallowed so it cannot escape the click handler.
            if (idx <= 0)
            {
                try
                {
                    UiLang.MsgWarn(err, err, err);
                }
                catch
                {
                }

                return;
            }

            // Views are refreshed only after a successful add.
            CableUi.RefreshViews();
        }

        /// <summary>
        ///     Snap commit from a view hit; coordinates from current joint list.
        /// </summary>
        public static void CommitJoint(int joint)
        {
            // Non-positive joints are ignored; the joint's current coordinates go to AcceptClick
            // exactly like a snapped click.
            if (!_active || joint <= 0)
            {
                return;
            }

            AcceptClick(joint, StructuralModelAnalysisBridge.GetX(joint), StructuralModelAnalysisBridge.GetY(joint),
                StructuralModelAnalysisBridge.GetZ(joint));
        }
    }
}
