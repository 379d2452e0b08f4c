using System.Drawing;

namespace MIBEZO.Classes.PlanView
{
    /// <summary>
    /// Two-click scale calibration of a placed plan underlay. The user picks two points on a feature of known length
    /// (a title-block scale bar, a dimensioned drawing edge) and types that length. The underlay is then rescaled to match.
    /// Shared across the host (HUD prompt) and the panel's plan view (renders the markers and draws the rubber band).
    /// Uses the same world-to-screen mapping as PlanSelectionRect.
    /// </summary>
    public static class PlanUnderlayCalibrator
    {
        /// <summary>
        /// Static state shared by every caller, so only one calibration can be in progress at a
        /// time.
        /// </summary>
        public static bool Active;
        public static string ImageId;          // the underlay being calibrated
        public static double KnownMetres;      // the real-world length entered for the two picks
        public static bool Straighten;         // also square the underlay's X/Y axes (rotation = 0) at the same calibration point

        /// <summary>0 = idle, 1 = awaiting first pick, 2 = awaiting second pick.</summary>
        public static int Step;

        /// <summary>
        /// First and second picks in plan world units. Arm zeroes them and the second pick
        /// overwrites the end point.
        /// </summary>
        public static double X1, Y1, X2, Y2;

        /// <summary>Live cursor in plan world units (step 2), for the rubber band marker.</summary>
        public static bool HasCursor;
        public static double CursorX, CursorY;

        /// <summary>True while the first pick is set and a second is expected (not just a live cursor after arming).</summary>
        public static bool HasMarker
        {
            // Step 1 has no first pick yet, so there is nothing to anchor the X marker or the
            // rubber band to.
            get { return Active && Step == 2; }
        }

        public static void SetCursor(double x, double y)
        {
            HasCursor = true;
            CursorX = x;
            CursorY = y;
        }

        /// <summary>
        /// Arming always restarts at step 1, so any picks left from an earlier run are thrown away.
        /// </summary>
        public static void Arm(string imageId, double knownMetres, bool straighten)
        {
            Active = true;
            ImageId = imageId;
            KnownMetres = knownMetres;
            Straighten = straighten;
            Step = 1;
            X1 = X2 = Y1 = Y2 = 0;
            HasCursor = false;
        }

        public static void Cancel()
        {
            Active = false;
            Step = 0;
            ImageId = null;
            HasCursor = false;
            KnownMetres = 0;
        }

        /// <summary>
        /// Advance on a canvas pick at (x,y) in plan world units. First call stores point 1; the second stores point 2,
        /// applies the calibration if a valid length was entered, and returns true to end. <paramref name="applied"/> is only set on the
        /// finishing call — true when the underlay was actually rescaled.
        /// </summary>
        public static bool AcceptSecondOrStoreFirst(double x, double y, out bool applied)
        {
            applied = false;
            if (!Active)
                return false;
            // Step 0 is treated like step 1, so a pick that arrives while Active is set but Step
            // is still 0 becomes the first point.
            if (Step <= 1)
            {
                X1 = x;
                Y1 = y;
                Step = 2;
                return false;
            }

            X2 = x;
            Y2 = y;
            // The state is cleared before TryCalibrate runs, so the tool ends even if calibration
            // fails or the length was invalid.
            Active = false;
            Step = 0;
            HasCursor = false;
            // A zero, negative or unset length ends the pick without touching the underlay, and
            // applied stays false.
            if (KnownMetres <= 1e-9)
            {
                applied = false;
                return true;
            }

            applied = PlanUnderlayStore.TryCalibrate(ImageId, X1, Y1, X2, Y2, KnownMetres, Straighten);
            return true;
        }

        /// <summary>Draw the first-pick X marker and an optional rubber band to the live cursor, over the plan canvas.</summary>
        public static void PaintMarker(Graphics g)
        {
            if (!HasMarker || g == null)
                return;
            int sx, sy;
            // Only the screen position of the marker is computed here, and it follows the current
            // pan and zoom on every repaint.
            PlanSelectionRect.WorldToScreen(X1, Y1, out sx, out sy);
            using (Pen xPen = new Pen(Color.FromArgb(220, 20, 20), 2f))
            {
                g.DrawLine(xPen, sx - 10, sy, sx + 10, sy);
                g.DrawLine(xPen, sx, sy - 10, sx, sy + 10);
                g.DrawEllipse(xPen, sx - 4, sy - 4, 8, 8);
                if (HasCursor)
                {
                    int cx, cy;
                    PlanSelectionRect.WorldToScreen(CursorX, CursorY, out cx, out cy);
                    g.DrawLine(xPen, sx, sy, cx, cy);
                    g.DrawEllipse(xPen, cx - 4, cy - 4, 8, 8);
                }
            }
        }
    }
}
