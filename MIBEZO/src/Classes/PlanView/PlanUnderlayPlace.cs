using System;

namespace MIBEZO.Classes.PlanView
{
    /// <summary>
    /// "Live image" placement of a plan underlay: bracket a host action (import or crop) so the image follows the
    /// cursor over the plan and drops on the next click.
    /// </summary>
    public static class PlanUnderlayPlace
    {
        /// <summary>True while an image is being positioned under the cursor.</summary>
        public static bool Active { get; private set; }

        /// <summary>The underlay being placed (the live image id).</summary>
        public static string ImageId { get; private set; }

        /// <summary>Begin a live placement of the image with the given id. Clicks are ignored for
        /// committing for ~0.3s so the click/key that triggered the import can't immediately fire a drop.</summary>
        public static void Begin(string id)
        {
            ImageId = id;
            Active = !string.IsNullOrEmpty(id);
            // TickCount is in milliseconds and wraps. The later subtraction stays wrap-safe only
            // because the difference is compared, not the raw values.
            _ignoreUntil = Environment.TickCount + 300;
            // Placing an image also selects it, so a drag can start on it right after it is
            // dropped.
            if (Active)
                PlanUnderlayStore.SelectedId = id;
        }

        static int _ignoreUntil;

        /// <summary>True once any button click is allowed to commit a placement; false during the import-click grace period.</summary>
        public static bool CanCommit()
        {
            if (!Active)
                return false;
            // Comparing the difference against zero, rather than comparing the tick values
            // directly, keeps the grace check working across a TickCount wraparound.
            return Environment.TickCount - _ignoreUntil >= 0;
        }

        /// <summary>
        /// Move the placed image so its (rotated) centre sits on the world point under the screen point. The caller
        /// drops it on the next click via <see cref="Commit"/>.
        /// </summary>
        public static void Move(int screenX, int screenY)
        {
            if (!Active)
                return;
            PlanUnderlayImage img = PlanUnderlayStore.Find(ImageId);
            if (img == null)
            {
                // If the image vanished from the store, placement ends silently. No Remove is
                // needed because nothing is left to discard.
                Active = false;
                ImageId = null;
                return;
            }

            double z = Myglobals.Zoom2d;
            // A zero zoom would divide by zero, so the image keeps its last position until a
            // usable zoom arrives.
            if (Math.Abs(z) < 1e-12)
                return;

            double crossXm = (screenX - Myglobals.startX2d) / z;
            double crossYm = (Myglobals.startY2d - screenY) / z;

            // The origin is a corner of the image. The half-size vector is rotated to find the
            // centre offset. For example, a 4x2 m image at 90 degrees gives an offset of (-1, 2),
            // so the origin goes 1 m right of and 2 m below the cursor.
            double theta = img.RotationDeg * Math.PI / 180.0;
            double cos = Math.Cos(theta);
            double sin = Math.Sin(theta);
            double halfW = img.WidthM * 0.5;
            double halfH = img.HeightM * 0.5;
            double rotCx = halfW * cos - halfH * sin;
            double rotCy = halfW * sin + halfH * cos;
            img.OriginX = crossXm - rotCx;
            img.OriginY = crossYm - rotCy;
        }

        /// <summary>Finish a placement at its current origin (click during <see cref="Active"/>, or a grip-commit key).
        /// The image is already live from <see cref="Move"/>; this just clears the bracket so the caller can save the document.</summary>
        public static void Commit()
        {
            // ImageId is kept after commit, so a later Cancel still knows which image was placed.
            Active = false;
            _ignoreUntil = 0;
        }

        /// <summary>Abort an in-flight placement: clears the bracket and removes the unplaced image from the store (an
        /// unplaced import has no world position yet, so it's discarded entirely).</summary>
        public static void Cancel()
        {
            // Cancel removes the image from the store even after a Commit, as long as ImageId is
            // still set.
            string id = ImageId;
            Active = false;
            ImageId = null;
            _ignoreUntil = 0;
            if (!string.IsNullOrEmpty(id))
                PlanUnderlayStore.Remove(id);
        }
    }
}
