using System.Globalization;
using System.IO;

namespace MIBEZO
{
    /// <summary>
    /// Response spectrum functions, 1-based (at most 19). Each function is a table of up to 500
    /// (period, acceleration) points in Coor1/Coor2 with CoorNo points, of a code Type
    /// (SpectrumCodeCatalog) with the code parameters it was built from. The members ending in
    /// "d" are the working copy the define dialog edits; OK copies them back.
    /// </summary>
    class Spectrum
    {
        private const int MaxFunctions = 20;
        private const int MaxPoints = 500;

        public static int Number;
        public static int Selected;
        /// <summary>Code type chosen for the function being added or edited.</summary>
        public static int TypeT;

        public static string[] Name = new string[MaxFunctions];
        public static int[] Type = new int[MaxFunctions];
        public static int[] CoorNo = new int[MaxFunctions];
        public static double[,] Coor1 = new double[MaxFunctions, MaxPoints];
        public static double[,] Coor2 = new double[MaxFunctions, MaxPoints];
        public static double[] DampingRatio = new double[MaxFunctions];
        public static double[] ScaleFactor = new double[MaxFunctions];
        public static double[] Ca = new double[MaxFunctions];
        public static double[] Cv = new double[MaxFunctions];
        public static double[] Fa = new double[MaxFunctions];
        public static double[] Fv = new double[MaxFunctions];
        public static double[] Ss = new double[MaxFunctions];
        public static double[] S1 = new double[MaxFunctions];
        public static string[] Siteclass = new string[MaxFunctions];
        public static double[] SDS = new double[MaxFunctions];
        public static double[] SD1 = new double[MaxFunctions];
        public static double[] TL = new double[MaxFunctions];

        public static int Numberd;
        public static string[] Named = new string[MaxFunctions];
        public static int[] Typed = new int[MaxFunctions];
        public static int[] CoorNod = new int[MaxFunctions];
        public static double[,] Coor1d = new double[MaxFunctions, MaxPoints];
        public static double[,] Coor2d = new double[MaxFunctions, MaxPoints];
        public static double[] DampingRatiod = new double[MaxFunctions];
        public static double[] ScaleFactord = new double[MaxFunctions];
        public static double[] Cad = new double[MaxFunctions];
        public static double[] Cvd = new double[MaxFunctions];
        public static double[] Fad = new double[MaxFunctions];
        public static double[] Fvd = new double[MaxFunctions];
        public static double[] Ssd = new double[MaxFunctions];
        public static double[] S1d = new double[MaxFunctions];
        public static string[] Siteclassd = new string[MaxFunctions];
        public static double[] SDSd = new double[MaxFunctions];
        public static double[] SD1d = new double[MaxFunctions];
        public static double[] TLd = new double[MaxFunctions];

        /// <summary>
        /// Scale applied to the ordinates of function index; a missing or non-positive factor
        /// counts as 1.0, as the define dialog stores it.
        /// </summary>
        public static double EffectiveScale(int index)
        {
            if (index < 0 || index >= ScaleFactor.Length) return 1.0;
            double s = ScaleFactor[index];
            return s > 1e-30 && !double.IsInfinity(s) ? s : 1.0;
        }

        /// <summary>
        /// The SPECTRA block of the project file: the count, then for each function its name,
        /// type, point count, the (period, acceleration) pairs and the code parameters, one value
        /// a line.
        /// </summary>
        public static void WriteBlock(StreamWriter w)
        {
            CultureInfo inv = CultureInfo.InvariantCulture;
            w.WriteLine(Number.ToString(inv));
            for (int i = 1; i <= Number; i++)
            {
                w.WriteLine(Name[i] ?? "");
                w.WriteLine(Type[i].ToString(inv));
                w.WriteLine(CoorNo[i].ToString(inv));
                for (int j = 0; j < CoorNo[i]; j++)
                {
                    w.WriteLine(Coor1[i, j].ToString("R", inv));
                    w.WriteLine(Coor2[i, j].ToString("R", inv));
                }
                foreach (double v in new[] { DampingRatio[i], ScaleFactor[i], Ca[i], Cv[i], Fa[i], Fv[i], Ss[i], S1[i] })
                    w.WriteLine(v.ToString("R", inv));
                w.WriteLine(Siteclass[i] ?? "");
                foreach (double v in new[] { SDS[i], SD1[i], TL[i] })
                    w.WriteLine(v.ToString("R", inv));
            }
        }

        public static void ReadBlock(StreamReader r)
        {
            Number = 0;
            int count = ReadI(r);
            if (count < 0 || count >= MaxFunctions) throw new InvalidDataException("Bad response spectrum count.");
            for (int i = 1; i <= count; i++)
            {
                Name[i] = r.ReadLine() ?? "";
                Type[i] = ReadI(r);
                CoorNo[i] = ReadI(r);
                if (CoorNo[i] < 0 || CoorNo[i] > MaxPoints) throw new InvalidDataException("Bad response spectrum point count.");
                for (int j = 0; j < CoorNo[i]; j++)
                {
                    Coor1[i, j] = ReadD(r);
                    Coor2[i, j] = ReadD(r);
                }
                DampingRatio[i] = ReadD(r); ScaleFactor[i] = ReadD(r);
                Ca[i] = ReadD(r); Cv[i] = ReadD(r); Fa[i] = ReadD(r); Fv[i] = ReadD(r); Ss[i] = ReadD(r); S1[i] = ReadD(r);
                Siteclass[i] = r.ReadLine() ?? "";
                SDS[i] = ReadD(r); SD1[i] = ReadD(r); TL[i] = ReadD(r);
                Number = i;
            }
        }

        private static int ReadI(StreamReader r)
        {
            return int.Parse(r.ReadLine() ?? "", NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        private static double ReadD(StreamReader r)
        {
            return double.Parse(r.ReadLine() ?? "", NumberStyles.Float, CultureInfo.InvariantCulture);
        }
    }
}
