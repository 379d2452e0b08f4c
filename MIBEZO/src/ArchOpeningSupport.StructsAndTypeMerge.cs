/*
 * Defines the data shapes for wall openings and merges window and opening type definitions read
 * from a text stream into the shared type stores. Each reader pulls its fields from the stream in
 * a fixed order, one value per line. It then looks for an existing type with the same name and
 * size, using a tolerance of 1e-6, and returns that type's 1-based index if one is found.
 * Otherwise it grows the store count by one, fills the new slot and gives it a name no other type
 * uses. OpeningRect holds one opening's extent and its door or window settings. The drawing
 * helpers shift points sideways by half a thickness and fill projected quads.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.ConstrainedExecution;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Core.Model;
using Tao.OpenGl;

namespace MIBEZO
{
    public static partial class ArchOpeningSupport
    {
        /// <summary>
        /// Snap target at a 3D point, tagged with the index of the wall it belongs to.
        /// </summary>
        public struct OpeningSnapPoint
        {
            public double X;
            public double Y;
            public double Z;
            public int WallIndex;
        }

        /// <summary>
        /// Snap target along the segment from (X1,Y1,Z1) to (X2,Y2,Z2), tagged with its wall index.
        /// </summary>
        public struct OpeningSnapSegment
        {
            public double X1;
            public double Y1;
            public double Z1;
            public double X2;
            public double Y2;
            public double Z2;
            public int WallIndex;
        }
        #region Load window var from type file

        /// <summary>
        /// Every field, including both bar lists and the segment list, is read before the store is
        /// searched, so the stream stays aligned for the next record even when an existing type is
        /// reused. A malformed number makes Convert throw, while a missing line (null) converts to
        /// 0.
        /// </summary>
        private static int ReadMergeWindowType(System.IO.StreamReader sw)
        {
          
            string name = sw.ReadLine() ?? "";
            double w = Convert.ToDouble(sw.ReadLine());
            double h = Convert.ToDouble(sw.ReadLine());

            double t = Convert.ToDouble(sw.ReadLine());
            double d = Convert.ToDouble(sw.ReadLine());
            double sill = Convert.ToDouble(sw.ReadLine());
            int shape = Convert.ToInt32(sw.ReadLine());

            double diameter = Convert.ToDouble(sw.ReadLine());
            double rise = Convert.ToDouble(sw.ReadLine());

            double radius = Convert.ToDouble(sw.ReadLine());
            int muntinCols = Convert.ToInt32(sw.ReadLine());
            int muntinRows = Convert.ToInt32(sw.ReadLine());
            int divideArch = Convert.ToInt32(sw.ReadLine());
            double muntThick = Convert.ToDouble(sw.ReadLine());
            List<double> muntinV = ReadBarList(sw);
            List<double> muntinH = ReadBarList(sw);
            List<MIBEZO.Classes.StructuralArchMuntinSeg> muntinSegs = ReadSegList(sw);
            for (int i = 1; i <= ArchWindowS.Number; i++)
            {
                MIBEZO.Classes.StructuralArchWindowType existing = ArchOpeningStoreAccess.EnsureWindowType(i);
                // Only name, width, height and shape are compared, so thickness, depth, sill and
                // muntin data from the stream are discarded on a match. The first match in index
                // order wins, so incoming "W" 1.2 x 1.5 with shape 0 reuses slot 3 if slot 3 is
                // the first holding "W" 1.2 x 1.5 with shape 0.
                if (existing.Name == name
                    && Math.Abs(existing.Width - w) < 1e-6
                    && Math.Abs(existing.Height - h) < 1e-6 && existing.Shape == shape)
                    return i;
            }

            // The count is raised first so that EnsureWindowType addresses the new last slot,
            // which the returned index also points to.
            ArchWindowS.Number++;
            MIBEZO.Classes.StructuralArchWindowType target = ArchOpeningStoreAccess.EnsureWindowType(ArchWindowS.Number);
            target.Name = UniqueWindowTypeName(name);
            target.Width = w;
            target.Height = h;
            target.Thickness = t;
            target.Depth = d;
            target.SillHeight = sill;

            target.Shape = shape;
            target.Diameter = diameter;
            target.ArchRise = rise;

            target.ArchRadius = radius;
            target.MuntinCols = muntinCols;
            target.MuntinRows = muntinRows;
            target.DivideArch = divideArch;
            target.MuntinThickness = muntThick;

            target.MuntinV = muntinV;
            target.MuntinH = muntinH;
            target.MuntinSegs = muntinSegs;
            // Runs after the muntin lists are assigned, so it sees the data that was just read.
            ArchWindowTypeSketch.EnsureSegs(target);
            return ArchWindowS.Number;
        }

        /// <summary>
        /// Same flow as the window reader, with six fields and no shape test, so only name, width
        /// and height decide reuse.
        /// </summary>
        private static int ReadMergeOpeningType(System.IO.StreamReader sw)
        {
          
            string name = sw.ReadLine() ?? "";
            double w = Convert.ToDouble(sw.ReadLine());
            double h = Convert.ToDouble(sw.ReadLine());
            double t = Convert.ToDouble(sw.ReadLine());
            double d = Convert.ToDouble(sw.ReadLine());
            double sill = Convert.ToDouble(sw.ReadLine());
            for (int i = 1; i <= ArchOpeningS.Number; i++)
            {
                MIBEZO.Classes.StructuralArchOpeningType e = ArchOpeningStoreAccess.EnsureOpeningType(i);

                if (e.Name == name && Math.Abs(e.Width - w) < 1e-6 && Math.Abs(e.Height - h) < 1e-6)
                    return i;
            }

            ArchOpeningS.Number++;
            MIBEZO.Classes.StructuralArchOpeningType target = ArchOpeningStoreAccess.EnsureOpeningType(ArchOpeningS.Number);
            target.Name = UniqueOpeningTypeName(name);
            target.Width = w;
            target.Height = h;
            target.Thickness = t;
            target.Depth = d;
            target.SillHeight = sill;
            return ArchOpeningS.Number;
        }

        /// <summary>
        /// A blank or whitespace name becomes "Door", then "1" is appended until no door type has
        /// that exact name. For example, with "Door" and "Door1" present, the result is "Door11".
        /// </summary>
        private static string UniqueDoorTypeName(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) name = "Door";
            string candidate = name;
            while (DoorTypeNameExists(candidate)) candidate += "1";
            return candidate;
        }

        /// <summary>
        /// A linear, case-sensitive ordinal scan over slots 1..ArchDoorS.Number. It returns false
        /// when the store is empty.
        /// </summary>
        private static bool DoorTypeNameExists(string name)
        {
            for (int i = 1; i <= ArchDoorS.Number; i++)
            {
                MIBEZO.Classes.StructuralArchDoorType t = ArchOpeningStoreAccess.EnsureDoorType(i);
                if (string.Equals(t.Name, name, StringComparison.Ordinal)) return true;
            }

            return false;
        }

        /// <summary>
        /// Same suffixing rule as the door version, with "Window" as the default name.
        /// </summary>
        private static string UniqueWindowTypeName(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) name = "Window";
            string candidate = name;
            while (WindowTypeNameExists(candidate)) candidate += "1";
            return candidate;
        }

        private static bool WindowTypeNameExists(string name)
        {
            for (int i = 1; i <= ArchWindowS.Number; i++)
            {
                MIBEZO.Classes.StructuralArchWindowType t = ArchOpeningStoreAccess.EnsureWindowType(i);
                if (string.Equals(t.Name, name, StringComparison.Ordinal)) return true;
            }

            return false;
        }

        /// <summary>
        /// Same suffixing rule, with "Opening" as the default name.
        /// </summary>
        private static string UniqueOpeningTypeName(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) name = "Opening";
            string candidate = name;
            while (OpeningTypeNameExists(candidate)) candidate += "1";
            return candidate;
        }

        private static bool OpeningTypeNameExists(string name)
        {
            for (int i = 1; i <= ArchOpeningS.Number; i++)
            {
                MIBEZO.Classes.StructuralArchOpeningType t = ArchOpeningStoreAccess.EnsureOpeningType(i);
                if (string.Equals(t.Name, name, StringComparison.Ordinal)) return true;
            }

            return false;
        }

        #endregion

        public enum ArchOpeningKind { Door = 0, Window = 1, Void = 2 }

        /// <summary>
        /// Z0 and Z1 are the bottom and top bounds that the seam tests compare against. OpenTop and
        /// OpenBottom mark which of those bounds are open seams.
        /// </summary>
        public struct OpeningRect
        {
            public double S0, S1, Z0, Z1;
            public bool IsDoor;
            public bool IsVoid;
            public int InstanceIndex;
            public int SwingSide;
            public int SwingOut;
            public double LeafThickness;
            public double SwingDegrees;
            public int DoorLeafCount;
            public double FrameThickness;
            public int WindowShape;
            public int MuntinCols, MuntinRows, DivideArch;
            public double ArchRise, ArchRadius, MuntinThickness;
            public double[] MuntinV, MuntinH;
            public StructuralArchMuntinSeg[] MuntinSegs;
            public bool OpenTop, OpenBottom;
            public double IntentZ0, IntentZ1;
            /// <summary>
            /// The intent range replaces Z0/Z1 only when IntentZ1 exceeds IntentZ0 by more than
            /// 1e-6. With the default zeros, both properties fall back to Z0 and Z1, while intent
            /// values of 0 and 2.1 yield 0 and 2.1.
            /// </summary>
            public double FullZ0 => IntentZ1 > IntentZ0 + 1e-6 ? IntentZ0 : Z0;
            public double FullZ1 => IntentZ1 > IntentZ0 + 1e-6 ? IntentZ1 : Z1;

            /// <summary>
            /// Both endpoints must lie within tol of the same open bound. With Z1 = 2.1 and OpenTop
            /// set, the edge (2.1005, 2.099) qualifies, but (2.1, 1.5) does not.
            /// </summary>
            public bool IsOpenSeamEdge(double zA, double zB, double tol = 0.002)
            {
                if (OpenTop && Math.Abs(zA - Z1) <= tol && Math.Abs(zB - Z1) <= tol) return true;
                if (OpenBottom && Math.Abs(zA - Z0) <= tol && Math.Abs(zB - Z0) <= tol) return true;
                return false;
            }

            /// <summary>
            /// The band is never narrower than 0.002, so a zero or negative band still accepts z
            /// within 0.002 of an open bound.
            /// </summary>
            public bool IsOpenSeamZ(double z, double band)
            {
                if (band < 0.002) band = 0.002;
                if (OpenTop && Math.Abs(z - Z1) <= band) return true;
                if (OpenBottom && Math.Abs(z - Z0) <= band) return true;
                return false;
            }

            /// <summary>
            /// IsVoid takes precedence, so a rect with both flags set reports Void. A window is
            /// anything that is neither a door nor a void.
            /// </summary>
            public ArchOpeningKind Kind => IsVoid ? ArchOpeningKind.Void : (IsDoor ? ArchOpeningKind.Door : ArchOpeningKind.Window);
            public bool IsWindow => !IsDoor && !IsVoid;
        }

        /// <summary>
        /// Screen rectangles for the door hinge and swing flip gadgets, empty until assigned.
        /// </summary>
        public static Rectangle HitFlipHinge = Rectangle.Empty;
        public static Rectangle HitFlipSwing = Rectangle.Empty;
        public static Point OffsetEditScreen = Point.Empty;

        public enum DoorGadgetHit { None = 0, FlipHinge = 1, FlipSwing = 2 }

        private struct Point3
        {
            public double X, Y, Z;
            public Point3(double x, double y, double z) { X = x; Y = y; Z = z; }
        }

        /// <summary>
        /// Moves the point in the XY plane by halfT along the normal (nx, ny), scaled by sign, and
        /// leaves Z unchanged. For example, nx = 1, halfT = 0.1 and sign = -1 shift X by -0.1.
        /// </summary>
        private static Point3 OffsetByHalfThickness(Point3 p, double sign, ref QuadDrawArgs a)
        {
            return new Point3(p.X + a.nx * a.halfT * sign, p.Y + a.ny * a.halfT * sign, p.Z);
        }

        /// <summary>
        /// The four corners are projected in order with the same useNav flag and filled as one
        /// polygon. The brush is disposed after the fill.
        /// </summary>
        private static void FillQuad(Point3 p1, Point3 p2, Point3 p3, Point3 p4, ref QuadDrawArgs a)
        {
            Point[] pts = new Point[]
            {
                ProjectPoint(p1, a.useNav),
                ProjectPoint(p2, a.useNav),
                ProjectPoint(p3, a.useNav),
                ProjectPoint(p4, a.useNav)
            };
            using (SolidBrush br = new SolidBrush(a.fill))
            {
                a.Graphics.FillPolygon(br, pts);
            }
        }

        private struct LerpArgs
        {
            public PointF Center; public float Amount;
        }

        /// <summary>
        /// Bundles the wall normal, half thickness, projection flag, fill colour and target
        /// Graphics that the quad helpers read.
        /// </summary>
        private struct QuadDrawArgs
        {
            public double nx, halfT, ny;
            public bool useNav;
            public Color fill;
            public Graphics Graphics;
        }

        /// <summary>
        /// Linear interpolation toward Center: Amount 0 returns p unchanged, and Amount 1 returns
        /// Center. For example, p = (0,0), Center = (10,20) and Amount = 0.25 give (2.5, 5).
        /// </summary>
        private static PointF LerpToward(PointF p, ref LerpArgs a) => new PointF(p.X + (a.Center.X - p.X) * a.Amount, p.Y + (a.Center.Y - p.Y) * a.Amount);
    }
}
