/*
 * Routes a line's two elevation-view 2D coordinate pairs, X12d/Y12d and X22d/Y22d, to per-Index
 * getter and setter methods on ElevViewportCache.Lines. These values are kept separate from the
 * plan-view ones for the same Index.
 */
using MIBEZO.Core.Model;

namespace MIBEZO
{
    public class LineObjectsE : StructuralGraphicLine
    {
        public float X12d { get => ElevViewportCache.Lines.GetX12d(Index); set => ElevViewportCache.Lines.SetX12d(Index, value); }
        public float Y12d { get => ElevViewportCache.Lines.GetY12d(Index); set => ElevViewportCache.Lines.SetY12d(Index, value); }
        public float X22d { get => ElevViewportCache.Lines.GetX22d(Index); set => ElevViewportCache.Lines.SetX22d(Index, value); }
        public float Y22d { get => ElevViewportCache.Lines.GetY22d(Index); set => ElevViewportCache.Lines.SetY22d(Index, value); }
    }
}
