using System;
using System.Globalization;
using System.IO;

namespace MIBEZO
{
    /// <summary>
    /// Floor diaphragms, 1-based. Name and Rigid (1 rigid, 2 semi rigid) are the definition; the
    /// analysis fills the rest for each assigned diaphragm from its master joint: position,
    /// in-plane displacements (DX, DY, RZ), centre of rigidity (CrX, CrY) and mass (MassX,
    /// MassY). Setting Number grows every array so that index Number is valid.
    /// </summary>
    class Diaphragms
    {
        private static int _number;

        public static int Number
        {
            get => _number;
            set
            {
                _number = value < 0 ? 0 : value;
                int len = _number + 1;
                Grow(ref Name, len);
                Grow(ref Rigid, len);
                Grow(ref Assigned, len);
                Grow(ref Joint, len);
                Grow(ref X, len);
                Grow(ref Y, len);
                Grow(ref Z, len);
                Grow(ref DX, len);
                Grow(ref DY, len);
                Grow(ref RZ, len);
                Grow(ref CrX, len);
                Grow(ref CrY, len);
                Grow(ref MassX, len);
                Grow(ref MassY, len);
            }
        }

        public static string[] Name = new string[1];
        public static int[] Rigid = new int[1];
        public static int[] Assigned = new int[1];
        /// <summary>Master joint (model joint number).</summary>
        public static int[] Joint = new int[1];
        public static double[] X = new double[1];
        public static double[] Y = new double[1];
        public static double[] Z = new double[1];
        public static double[] DX = new double[1];
        public static double[] DY = new double[1];
        public static double[] RZ = new double[1];
        public static double[] CrX = new double[1];
        public static double[] CrY = new double[1];
        public static double[] MassX = new double[1];
        public static double[] MassY = new double[1];

        /// <summary>The DIAPHRAGMS block of the project file: the count, then each name and Rigid.</summary>
        public static void WriteBlock(StreamWriter w)
        {
            w.WriteLine(Number.ToString(CultureInfo.InvariantCulture));
            for (int i = 1; i <= Number; i++)
            {
                w.WriteLine(Name[i] ?? "");
                w.WriteLine(Rigid[i].ToString(CultureInfo.InvariantCulture));
            }
        }

        public static void ReadBlock(StreamReader r)
        {
            int count = int.Parse(r.ReadLine() ?? "", NumberStyles.Integer, CultureInfo.InvariantCulture);
            if (count < 0) throw new InvalidDataException("Bad diaphragm count.");
            Number = count;
            for (int i = 1; i <= count; i++)
            {
                Name[i] = r.ReadLine() ?? "";
                Rigid[i] = int.Parse(r.ReadLine() ?? "", NumberStyles.Integer, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// One diaphragm in the Define list's property grid: a stored one (index 1..Number) is
        /// edited in the arrays, a new one (index 0) keeps its values until the list stores it.
        /// </summary>
        public class Item
        {
            private readonly int index;
            private string name = "";
            private int rigid = 1;

            public Item(int index) { this.index = index; }

            public string Name
            {
                get => index > 0 ? Diaphragms.Name[index] : name;
                set { if (index > 0) Diaphragms.Name[index] = value; else name = value; }
            }

            [LangDescription("1 rigid, 2 semi rigid.", "1 صلب، 2 شبه صلب.", "1 жёсткая, 2 полужёсткая.")]
            public int Rigid
            {
                get => index > 0 ? Diaphragms.Rigid[index] : rigid;
                set { if (index > 0) Diaphragms.Rigid[index] = value; else rigid = value; }
            }
        }

        private static void Grow<T>(ref T[] items, int length)
        {
            if (items == null) items = new T[length];
            else if (items.Length < length) Array.Resize(ref items, length);
        }
    }
}
