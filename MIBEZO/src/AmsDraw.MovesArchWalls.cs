using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    public partial class AmsDraw
    {
        /// <summary>
        /// Shifts every point of each selected, visible wall shell by (dX, dY, dZ) and returns 1 if
        /// any wall moved, else 0. Moving single corner points is left to MoveNodesArchWalls.
        /// </summary>
        public static int MovesArchWalls(double dX, double dY, double dZ)
        {
            int Answer = 0;
            for (int i = 1; i <= ShellArch.Number; i++)
            {
                if (!ShellArchStoreAccess.TryGetShellArch(i, out var wall) || wall == null) continue;
                if (wall.Selected != 1 || wall.Visible != 0) continue;
                if (wall.PointXReal == null || wall.PointYReal == null || wall.PointZReal == null) continue;

                int n = wall.PointNumbers;
                for (int o = 1; o <= n && o < wall.PointXReal.Length && o < wall.PointYReal.Length && o < wall.PointZReal.Length; o++)
                {
                    wall.PointXReal[o] += dX;
                    wall.PointYReal[o] += dY;
                    wall.PointZReal[o] += dZ;
                }
                Answer = 1;

                // Same refresh as after a corner move: roof-clip intent and level offsets follow
                // the moved geometry.
                try { RoofWallClip.CaptureIntentFromCurrentTops(wall); } catch { }
                try { ArchWallLevelBinding.SyncOffsetsFromGeometry(wall); } catch { }
            }
            return Answer;
        }
    }
}
