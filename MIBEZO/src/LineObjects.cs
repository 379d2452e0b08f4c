/*
 * Routes a line's two plan-view 2D coordinate pairs, X12d/Y12d and X22d/Y22d, to per-Index getter
 * and setter methods on PlanViewportCache.Lines. No value is kept on the object.
 */
using MIBEZO.Core.Model;


namespace MIBEZO
{
    public class LineObjects : StructuralGraphicLine
    {
        public float X12d { get => PlanViewportCache.Lines.GetX12d(Index); set => PlanViewportCache.Lines.SetX12d(Index, value); }
        public float Y12d { get => PlanViewportCache.Lines.GetY12d(Index); set => PlanViewportCache.Lines.SetY12d(Index, value); }
        public float X22d { get => PlanViewportCache.Lines.GetX22d(Index); set => PlanViewportCache.Lines.SetX22d(Index, value); }
        public float Y22d { get => PlanViewportCache.Lines.GetY22d(Index); set => PlanViewportCache.Lines.SetY22d(Index, value); }
    }
}
