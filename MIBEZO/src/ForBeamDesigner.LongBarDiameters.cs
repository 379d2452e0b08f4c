namespace MIBEZO
{
    partial class ForBeamDesigner
    {
        /// <summary>
        /// Raises <paramref name="maxMm"/> to the largest bar diameter (mm) among the groups
        /// 1..groups[index] of a span or support face. Indexes outside the arrays are ignored.
        /// </summary>
        private static void AddLongBarDiametersFromArray(int[,] diams, int[] groups, int index, ref double maxMm)
        {
            if (diams == null || groups == null || index < 0 || index >= groups.Length || index >= diams.GetLength(0)) return;
            int count = System.Math.Min(groups[index], diams.GetLength(1) - 1);
            for (int g = 1; g <= count; g++)
                if (diams[index, g] > maxMm) maxMm = diams[index, g];
        }
    }
}
