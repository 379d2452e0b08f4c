using System;

namespace MIBEZO.Classes.PlanView
{
    /// <summary>
    /// Lightweight screen-space occupancy grid so besch / tag labels do not stack
    /// on top of each other when ETABS reference spacing is on. DT_NOCLIP style
    /// text is otherwise allowed to blanket the model view.
    /// </summary>
    public static class PlanLabelDeclutter
    {
        /// <summary>
        /// Assigning this has no lasting effect on its own, because BeginFrame overwrites it every
        /// frame from the display mode.
        /// </summary>
        public static bool Enabled
        {
            get => _enabled;
            set => _enabled = value;
        }
        static int _cell = 28;
        static bool _enabled = true;
        static bool[] _occ;
        static int _gw, _gh;

        /// <summary>Call once per WM_PAINT after MemBitmap exists.</summary>
        public static void BeginFrame(int bitmapWidth, int bitmapHeight, int cellPx = 28)
        {
            // Draft skips decluttering entirely. TryReserve then accepts every label and the grid
            // is left untouched.
            if (PlanDisplayStyle.AllowOverlappingLabels)
            {
                _enabled = false;
                return;
            }
            _enabled = true;
            // Cells smaller than 12 px are clamped, which keeps the grid size bounded on large
            // bitmaps.
            if (cellPx < 12) cellPx = 12;
            _cell = cellPx;
            if (bitmapWidth < 1) bitmapWidth = 1;
            if (bitmapHeight < 1) bitmapHeight = 1;
            // Ceiling division ensures a partial last column or row still gets a cell. For
            // example, a width of 1000 with 28 px cells gives 36 columns.
            _gw = Math.Max(1, (bitmapWidth + _cell - 1) / _cell);
            _gh = Math.Max(1, (bitmapHeight + _cell - 1) / _cell);
            int need = _gw * _gh;
            // The buffer is reused and only grows. Only the first need cells are cleared, because
            // only those are indexed this frame.
            if (_occ == null || _occ.Length < need)
                _occ = new bool[need];
            else
                Array.Clear(_occ, 0, need);
        }

        /// <summary>
        /// Mark overlapping grid cells. Returns false (caller skips draw) if any cell was already busy.
        /// </summary>
        public static bool TryReserve(float centerX, float centerY, float widthPx, float heightPx)
        {
            if (!_enabled || _occ == null)
                return true;

            // Very small labels are padded to at least 8 px, so they still claim a cell.
            if (widthPx < 8f) widthPx = 8f;
            if (heightPx < 8f) heightPx = 8f;

            int cx0 = (int)Math.Floor((centerX - widthPx * 0.5f) / _cell);
            int cy0 = (int)Math.Floor((centerY - heightPx * 0.5f) / _cell);
            int cx1 = (int)Math.Floor((centerX + widthPx * 0.5f) / _cell);
            int cy1 = (int)Math.Floor((centerY + heightPx * 0.5f) / _cell);
            if (cx0 < 0) cx0 = 0;
            if (cy0 < 0) cy0 = 0;
            if (cx1 >= _gw) cx1 = _gw - 1;
            if (cy1 >= _gh) cy1 = _gh - 1;
            // A label whose box lies completely off the bitmap is rejected rather than reserved.
            if (cx0 > cx1 || cy0 > cy1) return false;

            // All cells are checked before any are marked, so a rejected label leaves no partial
            // reservation behind.
            for (int cy = cy0; cy <= cy1; cy++)
            {
                int row = cy * _gw;
                for (int cx = cx0; cx <= cx1; cx++)
                {
                    if (_occ[row + cx])
                        return false;
                }
            }
            for (int cy = cy0; cy <= cy1; cy++)
            {
                int row = cy * _gw;
                for (int cx = cx0; cx <= cx1; cx++)
                    _occ[row + cx] = true;
            }
            return true;
        }
    }
}
