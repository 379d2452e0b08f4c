/*
 * Holds the geometry and capacity arithmetic for a pile group. Layout 0 means a single pile: one
 * by one with zero spacing. Grid counts and spacings give the cap size and the pile offsets about
 * the cap center, which are rotated into plan positions. The origin comes from the centroid of the
 * attached shell, or else from the stored coordinates. Pile area and perimeter follow the shape
 * and feed the end-bearing and skin-friction capacities used by the designer, while the plan
 * drawing uses the origin and centers.
 */
using System;
using System.Collections.Generic;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    // Pure arithmetic for the pile groups, kept free of drawing code so the counts and
    // capacities can be checked on their own. The designer and the plan drawing both stand on
    // these numbers.
    public static class PileFoundationGeometry
    {
        /// <summary>
        /// A null item or Layout 0 gives one column. Otherwise Nx is floored at 1.
        /// </summary>
        public static int GridCountX(StructuralPileFoundation item)
        {
            if (item == null || item.Layout == 0) return 1;
            return Math.Max(1, item.Nx);
        }
        public static int GridCountY(StructuralPileFoundation item)
        {
            if (item == null || item.Layout == 0) return 1;
            return Math.Max(1, item.Ny);
        }

        // Cap plan size from the pile grid with the edge distance on every side.
        public static void ApplySuggestedCap(StructuralPileFoundation item)
        {
            if (item == null) return;
            double size = Math.Max(0.05, item.PileSize);
            double edge = Math.Max(0, item.EdgeDistance);
            int nx = GridCountX(item);
            int ny = GridCountY(item);
            double sx = item.Layout == 0 ? 0 : Math.Max(0, item.Sx);
            double sy = item.Layout == 0 ? 0 : Math.Max(0, item.Sy);
            item.CapLength = (nx - 1) * sx + size + 2 * edge;
            item.CapWidth = (ny - 1) * sy + size + 2 * edge;
            if (item.CapThickness <= 0) item.CapThickness = 0.70;
        }

        /// <summary>
        /// The shell centroid wins when it can be found. Otherwise the stored origin is used. The
        /// result is true if a shell index is set, even when its centroid failed, or if the stored
        /// origin is not all zero. A foundation stored at exactly (0, 0, 0) with no shell therefore
        /// reports false.
        /// </summary>
        public static bool TryOrigin(StructuralPileFoundation item,
                                     out double x, out double y, out double z)
        {
            x = 0; y = 0; z = 0;
            if (item == null) return false;
            if (item.ShellIndex > 0 && item.ShellIndex <= StructuralModelAnalysisBridge.GetShellCount())
            {
                if (TryShellAuthoringPlane(item.ShellIndex, out x, out y, out z))
                    return true;
            }
            x = item.OriginX; y = item.OriginY; z = item.OriginZ;
            return item.ShellIndex > 0 || Math.Abs(x) + Math.Abs(y) + Math.Abs(z) > 0;
        }

        /// <summary>
        /// Averages the shell's joints, skipping joint numbers of zero or less. At least three
        /// points and three valid joints are required. Points are numbered from 1.
        /// </summary>
        public static bool TryShellAuthoringPlane(int shellIndex, out double x, out double y, out double z)
        {
            x = 0; y = 0; z = 0;
            if (shellIndex <= 0 || shellIndex > StructuralModelAnalysisBridge.GetShellCount())
                return false;
            int n = StructuralModelAnalysisBridge.GetShellPointNumbers(shellIndex);
            if (n < 3) return false;
            double sx = 0, sy = 0, sz = 0;
            int m = 0;
            for (int j = 1; j <= n; j++)
            {
                int jt = StructuralModelAnalysisBridge.GetShellJointNo(shellIndex, j);
                if (jt <= 0) continue;
                sx += StructuralModelAnalysisBridge.GetX(jt);
                sy += StructuralModelAnalysisBridge.GetY(jt);
                sz += StructuralModelAnalysisBridge.GetZ(jt);
                m++;
            }
            if (m < 3) return false;
            x = sx / m;
            y = sy / m;
            z = sz / m;
            return true;
        }

        // The cap top sits at the authoring level and the cap hangs below it by its thickness,
        // taken from the footing section when one is assigned.
        public static double CapBottomZ(StructuralPileFoundation item, double authoringZ)
        {
            double thickness = item == null ? 0 : Math.Max(0, item.CapThickness);
            StructuralFooting foot;
            if (item != null && item.FootingSectionIndex > 0
                && FootingStoreAccess.TryGetFooting(item.FootingSectionIndex, out foot) && foot != null
                && foot.Thickness > 1e-6)
                thickness = foot.Thickness;
            else if (item != null && item.ShellIndex > 0)
            {
                int secIdx = StructuralModelAnalysisBridge.GetShellSection(item.ShellIndex);
                if (FootingStoreAccess.TryGetFooting(secIdx, out foot) && foot != null && foot.Thickness > 1e-6)
                    thickness = foot.Thickness;
            }
            return authoringZ - thickness;
        }

        // Pile centers: LocalX/LocalY are the grid offsets about the cap center in cap axes;
        // X/Y are the plan positions, rotated by AngleDeg about the origin.
        public static List<PileCenter> Centers(StructuralPileFoundation item, double originX, double originY)
        {
            List<PileCenter> result = new List<PileCenter>();
            if (item == null) return result;
            int nx = GridCountX(item);
            int ny = GridCountY(item);
            double sx = item.Layout == 0 ? 0 : item.Sx;
            double sy = item.Layout == 0 ? 0 : item.Sy;
            const double deg2rad = Math.PI / 180.0;
            double a = item.AngleDeg * deg2rad;
            double co = Math.Cos(a);
            double so = Math.Sin(a);
            for (int i = 0; i < nx; i++)
            {
                for (int j = 0; j < ny; j++)
                {
                    // Offsets are centered on the cap. For nx = 3 at 1.8 m they are -1.8, 0 and
                    // 1.8; for nx = 2 they are ±0.9. The outer loop runs over X, so consecutive
                    // piles share an X offset.
                    double lx = (i - (nx - 1) / 2.0) * sx;
                    double ly = (j - (ny - 1) / 2.0) * sy;
                    result.Add(new PileCenter
                    {
                        LocalX = lx,
                        LocalY = ly,
                        X = originX + lx * co - ly * so,
                        Y = originY + lx * so + ly * co
                    });
                }
            }
            return result;
        }

        public static double Area(StructuralPileFoundation item)
        {
            double size = Math.Max(0, item == null ? 0 : item.PileSize);
            // PileShape 1 is a square of side PileSize; any other shape is a circle of diameter
            // PileSize.
            if (item != null && item.PileShape == 1) return size * size;
            return Math.PI * size * size / 4.0;
        }

        public static double Perimeter(StructuralPileFoundation item)
        {
            double size = Math.Max(0, item == null ? 0 : item.PileSize);
            if (item != null && item.PileShape == 1) return 4.0 * size;
            return Math.PI * size;
        }

        public static double FrictionLengthOrPile(StructuralPileFoundation item)
        {
            if (item == null) return 0;
            // A positive FrictionLength overrides the full pile length.
            if (item.FrictionLength > 0) return item.FrictionLength;
            return Math.Max(0, item.PileLength);
        }

        public static double CompressionCapacity(StructuralPileFoundation item)
        {
            if (item == null) return 0;
            // End bearing plus skin friction. For a 0.6 m circular pile 10 m long with qp 300 and
            // fs 5: 300 × 0.2827 + 5 × 1.885 × 10 = 84.8 + 94.2 = 179.1.
            return item.Qp * Area(item) + item.Fs * Perimeter(item) * FrictionLengthOrPile(item);
        }

        public static double TensionCapacity(StructuralPileFoundation item)
        {
            if (item == null) return 0;
            // Skin friction only, 94.2 in the same example. When fs is zero this is 0, and
            // Evaluate then flags every tension pile.
            return item.Fs * Perimeter(item) * FrictionLengthOrPile(item);
        }
    }
}
