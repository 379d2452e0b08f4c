using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// Tasarım istasyonlarını analiz istasyonlarına eşler.
    /// </summary>
    internal static class FrameDesignAnalysisStationMap
    {
        /// <summary>
        /// Coordinates are rounded to four decimals before each comparison, so values that differ
        /// only past that digit count as equal and the next axis decides.
        /// </summary>
        private const int RoundingT = 4;

        /// <summary>I-uç: önce Z, sonra X, sonra Y koordinatı küçük olan düğüm.</summary>
        public static int AnalysisIJoint(int storeFirstJoint, int storeSecondJoint)
        {
            int a1 = storeFirstJoint;
            int a2 = storeSecondJoint;

            double z1 = StructuralModelAnalysisBridge.GetZ(a1);
            double z2 = StructuralModelAnalysisBridge.GetZ(a2);
            // Example: z1 = 3.00001 and z2 = 3.00002 both round to 3.0, so the X comparison
            // decides.
            if (System.Math.Round(z2, RoundingT) != System.Math.Round(z1, RoundingT))
                return System.Math.Round(z2, RoundingT) < System.Math.Round(z1, RoundingT)
                        ? a2 : a1;

            double x1 = StructuralModelAnalysisBridge.GetX(a1);
            double x2 = StructuralModelAnalysisBridge.GetX(a2);
            if (System.Math.Round(x2, RoundingT) != System.Math.Round(x1, RoundingT))
                return System.Math.Round(x2, RoundingT) < System.Math.Round(x1, RoundingT)
                        ? a2 : a1;

            double y1 = StructuralModelAnalysisBridge.GetY(a1);
            double y2 = StructuralModelAnalysisBridge.GetY(a2);
            // If Z, X and Y all tie after rounding, a1 (the first stored joint) is returned.
            return System.Math.Round(y2, RoundingT) < System.Math.Round(y1, RoundingT)
                    ? a2 : a1;
        }

        /// <summary>
        /// Tasarımın başlangıç düğümü analiz I-ucundan farklıysa istasyonlar ters çevrilir.
        /// </summary>
        public static bool NeedReverseStations(int frameIndex, int anyStart)
        {
            int d1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(frameIndex);
            int d2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(frameIndex);
            // An anyStart of 2 takes the second stored joint as the design start; any other value
            // takes the first.
            int startStore = anyStart == 2 ? d2 : d1;
            int analysisI = AnalysisIJoint(d1, d2);
            return startStore != analysisI;
        }

        /// <summary>Tasarım istasyonu (store start 0..n) → analiz indeksi.</summary>
        public static int MapStation(
            int frameIndex, int anyStart, int designStationFromLeft, int nStationsInclusive)
        {
            if (!NeedReverseStations(frameIndex, anyStart))
                return designStationFromLeft;
            // Mirrors the index across the station range. Example: with nStationsInclusive = 10,
            // design station 3 maps to analysis index 7.
            return nStationsInclusive - designStationFromLeft;
        }

        /// <summary>Geometrik üst uç istasyonu.</summary>
        public static int StationAtHigherEnd(int frameIndex, int nStationsInclusive)
        {
            int ds = StructuralModelAnalysisBridge.GetFrameFirstJoint(frameIndex);
            int de = StructuralModelAnalysisBridge.GetFrameSecondJoint(frameIndex);
            int analysisI = AnalysisIJoint(ds, de);
            int analysisJ = analysisI == ds ? de : ds;
            // AnalysisIJoint already chose the joint with the lower rounded Z. So zI > zJ can only
            // hold when the rounded Z values tie but the raw values differ; in every other case,
            // equal heights included, index n is returned.
            double zI = StructuralModelAnalysisBridge.GetZ(analysisI);
            double zJ = StructuralModelAnalysisBridge.GetZ(analysisJ);
            // I ucu yüksekteyse indeks 0 en üsttür.
            return zI > zJ ? 0 : nStationsInclusive;
        }

        public static int StationAtLowerEnd(int frameIndex, int nStationsInclusive)
        {
            int n = nStationsInclusive;
            int upper = StationAtHigherEnd(frameIndex, n);
            // Always returns the end opposite StationAtHigherEnd, so a level frame gets 0 as its
            // lower end and n as its higher end.
            return upper == 0 ? n : 0;
        }
    }
}
