using System;

namespace MIBEZO.Classes.PlanView
{
    /// <summary>
    /// Click-vector movement of a placed plan underlay. Grabbing an already-selected, unlocked underlay and dragging slides
    /// it across the plan by the mouse-travel vector (cursor-to-vector rather than cursor-to-drop). The start origin is
    /// recorded when the drag begins and the whole move previewed live; releasing either commits it or snaps the underlay
    /// back if nothing actually moved.
    /// Mirrors <see cref="PlanUnderlayPlace"/>.
    /// </summary>
    public static class PlanUnderlayDrag
    {
        /// <summary>True while an underlay is being slid by click-vector.</summary>
        public static bool Active;

        /// <summary>
        /// Static drag state. Only one underlay can be dragged at a time, and these fields are only
        /// meaningful while Active is true.
        /// </summary>
        static string _id;
        static double _originX;
        static double _originY;
        static double _grabX;
        static double _grabY;
        static int _startX;
        static int _startY;
        static bool _moved;

        /// <summary>
        /// Try to start a click-vector drag at a screen point. Succeeds only when a calibration (scale) pick isn't already
        /// running, there's a selected underlay, and the point hits that SAME (selected) underlay and it isn't locked.
        /// An unselected, locked, or non-selection hit returns false and leaves <see cref="Active"/> untouched.
        /// </summary>
        public static bool TryBegin(int screenX, int screenY)
        {
            // A scale pick and a drag would both consume the same clicks, so calibration takes
            // priority.
            if (PlanUnderlayCalibrator.Active)
                return false;
            if (string.IsNullOrEmpty(PlanUnderlayStore.SelectedId))
                return false;
            PlanUnderlayImage hit;
            if (!PlanUnderlayStore.TryHit(screenX, screenY, out hit) || hit == null)
                return false;
            if (!string.Equals(hit.Id, PlanUnderlayStore.SelectedId, StringComparison.Ordinal))
                return false;
            if (hit.Locked)
                return false;

            Active = true;
            _moved = false;
            _id = hit.Id;
            _originX = hit.OriginX;
            _originY = hit.OriginY;
            _startX = screenX;
            _startY = screenY;
            // The grab point is stored in world units, so the slide stays correct even if zoom or
            // pan changes during the drag.
            ScreenToWorld(screenX, screenY, out _grabX, out _grabY);
            return true;
        }

        /// <summary>
        /// Live preview: translate the underlay by the mouse-travel vector since TryBegin. A small jiggle before any real
        /// motion (under 4 px) doesn't activate the move, so the underlay never jumps.
        /// </summary>
        public static void Update(int screenX, int screenY)
        {
            if (!Active)
                return;
            // Once the 4 px threshold is passed, _moved latches true. Later small movements still
            // update the origin, including a move back to the start.
            if (!_moved && Math.Abs(screenX - _startX) < 4 && Math.Abs(screenY - _startY) < 4)
                return;
            _moved = true;
            PlanUnderlayImage img = PlanUnderlayStore.Find(_id);
            if (img == null)
                return;
            double nowX, nowY;
            ScreenToWorld(screenX, screenY, out nowX, out nowY);
            // This is a pure translation. For example, grabbing at world (2,3) and moving to (5,1)
            // shifts the origin by (+3,-2).
            img.OriginX = _originX + (nowX - _grabX);
            img.OriginY = _originY + (nowY - _grabY);
        }

        /// <summary>
        /// Commit the drag. The origin is already live from <see cref="Update"/>, so if the mouse actually moved the caller
        /// just saves the document. On a click-without-move (no real drag) the origin is restored so the underlay doesn't
        /// jiggle. Returns true when it moved and a save is needed.
        /// </summary>
        public static bool Finish()
        {
            // Finish with no active drag returns false. The origin restore below still runs for
            // the last _id.
            bool moved = Active && _moved;
            Active = false;
            if (!moved)
            {
                PlanUnderlayImage img = PlanUnderlayStore.Find(_id);
                if (img != null)
                {
                    img.OriginX = _originX;
                    img.OriginY = _originY;
                }
            }
            return moved;
        }

        /// <summary>Abort an in-flight drag, restoring the recorded origin.</summary>
        public static void Cancel()
        {
            if (Active)
            {
                PlanUnderlayImage img = PlanUnderlayStore.Find(_id);
                if (img != null)
                {
                    img.OriginX = _originX;
                    img.OriginY = _originY;
                }
            }
            Active = false;
            _moved = false;
        }

        static void ScreenToWorld(int screenX, int screenY, out double worldX, out double worldY)
        {
            // Same mapping as the one used for placement: world Y grows upward while screen Y
            // grows downward. A zero zoom maps everything to (0,0).
            double z = Myglobals.Zoom2d;
            if (Math.Abs(z) < 1e-12)
            {
                worldX = 0;
                worldY = 0;
                return;
            }
            worldX = (screenX - Myglobals.startX2d) / z;
            worldY = (Myglobals.startY2d - screenY) / z;
        }
    }
}
