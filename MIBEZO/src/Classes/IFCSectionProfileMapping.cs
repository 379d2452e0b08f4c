/*
 * Turns structural section records, with dimensions in metres, into two matching shapes: IFC
 * profile-definition entity lines written through caller-supplied Emit callbacks, and closed 2D
 * rings in millimetres for a tessellated shell. Both paths first classify the section with
 * ResolveKind and read its dimensions with ReadDims, which falls back from section fields to the
 * section's draft. Each kind then takes a parallel branch in WriteProfile and Tessellate.
 * WriteProfile writes a placement, the profile and a structural-properties entity, and returns the
 * profile id. Tessellate builds positively oriented rings and applies the same RotationDegrees
 * angle. The class keeps no state between calls.
 */
using System;
using System.Collections.Generic;

namespace MIBEZO.Classes
{
    /// <summary>
    /// Maps structural sections to IFC profile definitions and to tessellated 2D outlines (mm).
    /// </summary>
    internal static class IFCSectionProfileMapping
    {
        /// <summary>
        /// Lengths are multiplied by this factor to go from metres to mm, so a 0.3 m depth becomes
        /// 300. Its square and fourth power scale areas and inertias in WriteStructuralProperties.
        /// </summary>
        public const double LengthUnit = 1000.0; // section dimensions (m) → IFC (mm)
        /// <summary>
        /// A dimension at or below this threshold, including zero and negatives, counts as missing
        /// in FirstPositive and in every "x &gt; MinM ? x : y" fallback.
        /// </summary>
        private const double MinM = 1e-12;

        /// <summary>
        /// Picks the first non-empty value in this order: Label, Name, then Draft.Label. Otherwise
        /// it builds "SEC" plus the index, clamped to at least 1, so an index of 0 or -3 gives
        /// "SEC1" and a null section gets that fallback too.
        /// </summary>
        public static string ProfileName(StructuralSection sec, int sectionIndex)
        {
            if (sec != null)
            {
                if (!string.IsNullOrEmpty(sec.Label)) return sec.Label;
                if (!string.IsNullOrEmpty(sec.Name)) return sec.Name;
                if (sec.Draft != null && !string.IsNullOrEmpty(sec.Draft.Label)) return sec.Draft.Label;
            }

            return "SEC" + Math.Max(1, sectionIndex);
        }

        /// <summary>
        /// The order decides precedence: the designation string, then the Type enum, then the
        /// draft's designation, then "ARB" if a polygon exists, then "I". A section designated "W"
        /// is therefore an I-shape even if it also carries polygon points.
        /// </summary>
        public static string ResolveKind(StructuralSection sec)
        {
            string kind;

            if (sec != null && TryMapDesignation(sec.Designation, out kind)) return kind;
            if (sec != null && TryMapSectionType(sec.Type, out kind)) return kind;
            if (sec != null && sec.Draft != null && TryMapDesignation(sec.Draft.Designation, out kind)) return kind;
            if (HasPolygon(sec)) return "ARB";
            return "I";
        }

        /// <summary>
        /// Returns false with kind null for null, empty, whitespace-only or unknown text.
        /// </summary>
        private static bool TryMapDesignation(string designation, out string kind)
        {
            kind = null;

            if (string.IsNullOrWhiteSpace(designation))
                return false;

            switch (designation.Trim().ToUpperInvariant())
            {
                case "I":
                case "W":
                    kind = "I";
                    return true;
                case "R":
                    kind = "R";
                    return true;
                case "L":
                    kind = "L";
                    return true;
                case "T":
                    kind = "T";
                    return true;
                case "C":
                case "U":
                    kind = "C";
                    return true;
                case "CR":
                    kind = "CR";
                    return true;
                case "P":
                    kind = "P";
                    return true;
                case "B":
                    kind = "B";
                    return true;
                case "2L":
                    kind = "2L";
                    return true;
                case "2C":
                    kind = "2C";
                    return true;
            }

            return false;
        }

        /// <summary>
        /// The four L types and both T types share one kind. Their different orientations are added
        /// later by RotationDegrees. CR, P, B, 2L and 2C can only come from a designation string,
        /// because no enum value maps to them here.
        /// </summary>
        private static bool TryMapSectionType(SectionType type, out string kind)
        {
            kind = null;

            switch (type)
            {
                case SectionType.I:
                case SectionType.II:
                    kind = "I";
                    return true;
                case SectionType.R:
                    kind = "R";
                    return true;
                case SectionType.L1:
                case SectionType.L2:
                case SectionType.L3:
                case SectionType.L4:
                    kind = "L";
                    return true;
                case SectionType.T1:
                case SectionType.T2:
                    kind = "T";
                    return true;
                case SectionType.C:
                case SectionType.U:
                    kind = "C";
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// True if any of the three point sources holds at least three points. A PointCount of
        /// three or more counts even when Px or Py is null, and in that case CollectPolygonMm may
        /// return fewer than three points; WriteArbitrary and Tessellate both handle that case.
        /// </summary>
        public static bool HasPolygon(StructuralSection sec)
        {
            if (sec == null) return false;
            if (sec.PolygonPoints != null && sec.PolygonPoints.Count >= 3) return true;
            if (sec.PointCount >= 3) return true;
            if (sec.Points != null && sec.Points.Count >= 3) return true;
            return false;
        }

        /// <summary>
        /// Writes the IFC profile definition for a section (plus its structural properties) and returns its id.
        /// </summary>
        public static int WriteProfile(StructuralSection sec, int sectionIndex, Emit e)
        {
            // The name is pasted verbatim into every entity string below, so commas and semicolons
            // are stripped after Sanitize runs.
            string name = e.Sanitize(ProfileName(sec, sectionIndex) ?? "");
            name = name.Replace(",", "").Replace(";", "");

            string kind = ResolveKind(sec);
            Dims d = ReadDims(sec);

            int pos = 0;
            // Every parametric profile gets a rotated 2D placement; 2L and 2C pairs rotate as a
            // whole instead. ARB profiles carry no position, and their points are written as stored.
            if (kind != "ARB")
                pos = WritePlacement2D(sec, e);

            int profile;

            if (kind == "ARB")
            {
                profile = WriteArbitrary(sec, name, e);
            }
            else if (kind == "R")
            {
                // The rectangle prefers the plain width B and falls back to the flange width. With
                // Width 0.2 m and Depth 0.4 m it writes 200 and 400 mm as XDim and YDim.
                profile = e.Ent("IFCRECTANGLEPROFILEDEF(.AREA.,'" + name + "',#" + pos + ","
                    + Mm(e, d.B > MinM ? d.B : d.BF) + "," + Mm(e, d.D) + ");");
            }
            else if (kind == "L")
            {
                profile = WriteLProfile(name, pos, d, e);
            }
            else if (kind == "T")
            {
                // Arguments are depth, flange width, web thickness and flange thickness; the
                // optional radius and slope fields stay unset.
                profile = e.Ent("IFCTSHAPEPROFILEDEF(.AREA.,'" + name + "',#" + pos + ","
                    + Mm(e, d.D) + "," + Mm(e, Flange(d)) + "," + Mm(e, d.TW) + "," + Mm(e, d.TF) + ",$,$,$,$,$,$);");
            }
            else if (kind == "C")
            {
                profile = WriteUProfile(name, pos, d, e);
            }
            else if (kind == "CR")
            {
                // The diameter comes from depth, else from the outer diameter. An OD of 0.1 m with
                // no depth gives a 50 mm radius.
                double D = d.D > MinM ? d.D : d.OD;

                profile = e.Ent("IFCCIRCLEPROFILEDEF(.AREA.,'" + name + "',#" + pos + "," + Mm(e, D * 0.5) + ");");
            }
            else if (kind == "P")
            {
                double D = d.D > MinM ? d.D : d.OD;
                // The hollow circle's wall uses the flange thickness first and the design
                // thickness second.
                double t = d.TF > MinM ? d.TF : d.TDES;

                profile = e.Ent("IFCCIRCLEHOLLOWPROFILEDEF(.AREA.,'" + name + "',#" + pos + ","
                    + Mm(e, D * 0.5) + "," + Mm(e, t) + ");");
            }
            else if (kind == "B")
            {
                // The box wall uses the web thickness first and the flange thickness second; its
                // width comes from Flange, not B.
                double t = d.TW > MinM ? d.TW : d.TF;

                profile = e.Ent("IFCRECTANGLEHOLLOWPROFILEDEF(.AREA.,'" + name + "',#" + pos + ","
                    + Mm(e, Flange(d)) + "," + Mm(e, d.D) + "," + Mm(e, t) + ",$,$);");
            }
            else if (kind == "2L")
            {
                // The single angle gets its own unrotated placement (a null section gives angle
                // 0). The pair is then rotated as a whole. The offset is -(flange width + BFB) in
                // metres: a flange of 0.1 m with BFB 0.01 m gives -0.11 m, which becomes -110 mm
                // inside WriteCompositePair.
                int single = WriteLProfile(name + "_L", WritePlacement2D(null, e), d, e);
                profile = WriteRotated(name, WriteCompositePair(name, "2L", single, -(Flange(d) + d.BFB), e), sec, e);
            }
            else if (kind == "2C")
            {
                int single = WriteUProfile(name + "_C", WritePlacement2D(null, e), d, e);
                profile = WriteRotated(name, WriteCompositePair(name, "2C", single, -(Flange(d) + d.BFB), e), sec, e);
            }
            else
            {
                profile = e.Ent("IFCISHAPEPROFILEDEF(.AREA.,'" + name + "',#" + pos + ","
                    + Mm(e, Flange(d)) + "," + Mm(e, d.D) + "," + Mm(e, d.TW) + "," + Mm(e, d.TF) + ",$);");
            }

            // The properties entity points at the profile id; the method still returns the profile
            // id, not the properties id.
            WriteStructuralProperties(name, profile, d, e);
            return profile;
        }

        /// <summary>
        /// Mirrors WriteProfile's branch chain, emitting mm solid rings (+ holes) with the section
        /// rotation applied, so the tessellated shell and the IFC profile are the same shape.
        /// </summary>
        public static List<ProfileSolid2D> Tessellate(
            StructuralSection sec)
        {
            // ARB keeps angle 0, so polygon points stay as stored, just as WriteArbitrary writes
            // them with no placement.
            string kind = IFCSectionProfileMapping.ResolveKind(sec);
            IFCSectionProfileMapping.Dims d = ReadDims(sec);

            double angle =
                kind == "ARB"
                    ? 0
                    : IFCSectionProfileMapping.RotationDegrees(sec);

            var solids = new List<ProfileSolid2D>();

            if (kind == "ARB")
            {
                // If fewer than three points are collected, no solid is added here and the
                // fallback below supplies a 10 mm square.
                List<IFCSectionProfileMapping.Pt> pts =
                    CollectPolygonMm(sec);

                if (pts.Count >= 3)
                {
                    var ring =
                        new List<IFCSectionProfileMapping.ProfilePoint>(pts.Count);

                    for (int i = 0; i < pts.Count; i++)
                        ring.Add(new IFCSectionProfileMapping.ProfilePoint(pts[i].X, pts[i].Y));

                    CloseAndOrient(ring);

                    solids.Add(new ProfileSolid2D { Outer = ring });
                }
            }
            else if (kind == "R")
            {
                // This uses the same width fallback as the rectangle branch in WriteProfile;
                // Rectangle then clamps each side to at least 1 mm.
                double B = (d.B > MinM ? d.B : d.BF) * LengthUnit;
                double D = d.D * LengthUnit;

                solids.Add(SolidRing(Rectangle(B, D)));
            }
            else if (kind == "L")
            {
                solids.Add(SolidRing(LShape(d)));
            }
            else if (kind == "T")
            {
                solids.Add(SolidRing(TShape(d)));
            }
            else if (kind == "C")
            {
                solids.Add(SolidRing(UShape(d)));
            }
            else if (kind == "CR")
            {
                // The circle is drawn with 24 vertices, and a radius under 0.5 mm becomes 5 mm
                // inside Circle.
                double D = (d.D > MinM ? d.D : d.OD) * LengthUnit;

                solids.Add(SolidRing(Circle(D * 0.5)));
            }
            else if (kind == "P")
            {
                double D = (d.D > MinM ? d.D : d.OD) * LengthUnit;

                double t =
                    (d.TF > MinM ? d.TF : d.TDES) * LengthUnit;

                // The wall is in mm here because Tube works on mm rings.
                solids.Add(Tube(Circle(D * 0.5), t));
            }
            else if (kind == "B")
            {
                double B = Flange(d) * LengthUnit;
                double D = d.D * LengthUnit;
                double t =
                    (d.TW > MinM ? d.TW : d.TF) * LengthUnit;

                var outer = Rectangle(B, D);
                CloseAndOrient(outer);
                // The inner opening is the outer box shrunk by the wall on each side. A 100 by 200
                // mm box with t = 5 leaves a 90 by 190 opening.
                double bi = B - 2 * t;

                double di = D - 2 * t;

                // A wall under 0.5 mm, or an opening under 1 mm in either direction, gives a solid
                // box instead of a hole.
                if (t < 0.5 || bi < 1 || di < 1)
                    solids.Add(SolidRing(outer));
                else
                {
                    var inner = Rectangle(bi, di);
                    CloseAndOrient(inner);

                    solids.Add(new ProfileSolid2D
                    {
                        Outer = outer,
                        Inner = inner
                    });
                }
            }
            else if (kind == "2L")
            {
                var L = LShape(d);

                // The gap matches the WriteProfile offset, but uses the flange width clamped to 1
                // mm as LShape does. With B = 100 and BFB = 10 the gap is -110 mm: x = 50 maps to
                // -160 and x = -50 maps to -60. The copy spans -160 to -60 and leaves a 10 mm gap
                // to the original's left edge at -50.
                double gap = -(Math.Max(Flange(d) * LengthUnit, 1) + d.BFB * LengthUnit);

                // SolidRing changes its ring in place, so copying keeps L unchanged for MirrorX on
                // the next line.
                solids.Add(SolidRing(CopyRing(L)));
                solids.Add(SolidRing(MirrorX(L, gap)));
            }
            else if (kind == "2C")
            {
                var C = UShape(d);

                double gap = -(Math.Max(Flange(d) * LengthUnit, 1) + d.BFB * LengthUnit);

                solids.Add(SolidRing(CopyRing(C)));
                solids.Add(SolidRing(MirrorX(C, gap)));
            }
            else
            {
                solids.Add(SolidRing(IShape(d)));
            }

            // This ensures Tessellate never returns an empty list.
            if (solids.Count == 0)
                solids.Add(SolidRing(Rectangle(10, 10)));

            // apply section rotation
            if (Math.Abs(angle) > 1e-9)
            {
                // Rotation runs after all shapes are built, about the profile origin, which
                // matches the rotated IFC placement. A rotation keeps the positive orientation set
                // by CloseAndOrient.
                double rad = angle * Math.PI / 180.0;
                double c = Math.Cos(rad), s = Math.Sin(rad);
                foreach (var sd in solids)
                {
                    RotateRing(sd.Outer, c, s);
                    if (sd.Inner != null) RotateRing(sd.Inner, c, s);
                }
            }

            return solids;
        }

        /// <summary>
        /// The inputs are already millimetres, so no LengthUnit scaling applies; Rectangle takes
        /// absolute values and clamps each side to 1 mm.
        /// </summary>
        public static List<ProfileSolid2D> TessellateRectangle(double xDimMm, double yDimMm)
        {
            var solids = new List<ProfileSolid2D>();
            solids.Add(SolidRing(Rectangle(xDimMm, yDimMm)));
            return solids;
        }

        /// <summary>
        /// The caller's list is copied before being closed and oriented. A null list or fewer than
        /// three points gives a 10 mm square.
        /// </summary>
        public static List<ProfileSolid2D> TessellateOutline(List<IFCSectionProfileMapping.ProfilePoint> outlineMm)
        {
            var solids = new List<ProfileSolid2D>();

            if (outlineMm != null && outlineMm.Count >= 3)
            {
                var ring = CopyRing(outlineMm);
                CloseAndOrient(ring);
                solids.Add(new ProfileSolid2D { Outer = ring });
            }
            else
            {
                solids.Add(SolidRing(Rectangle(10, 10)));
            }

            return solids;
        }

        /// <summary>
        /// This closes and orients the given list in place. If removing a duplicate closing point
        /// leaves fewer than three vertices, a 10 mm square is used instead.
        /// </summary>
        private static ProfileSolid2D SolidRing(List<IFCSectionProfileMapping.ProfilePoint> ring)
        {
            CloseAndOrient(ring);
            if (ring.Count < 3) ring = Rectangle(10, 10);
            return new ProfileSolid2D { Outer = ring };
        }

        /// <summary>
        /// The hole is added only when the wall is at least 0.5 mm and InsetRing can shrink every
        /// vertex. Otherwise the outer ring is returned as a solid.
        /// </summary>
        private static ProfileSolid2D Tube(List<IFCSectionProfileMapping.ProfilePoint> outer, double wall)
        {
            CloseAndOrient(outer);
            if (outer.Count < 3) return SolidRing(Rectangle(10, 10));
            if (wall < 0.5) return SolidRing(outer);              // effectively a solid circle
            var inner = InsetRing(outer, wall);
            if (inner == null || inner.Count != outer.Count) return SolidRing(outer);
            CloseAndOrient(inner);
            return new ProfileSolid2D { Outer = outer, Inner = inner };
        }

        // ---- section outlines ----------------------------------------

        private static List<IFCSectionProfileMapping.ProfilePoint> IShape(IFCSectionProfileMapping.Dims d)
        {
            // Sizes are clamped to at least 1 mm. A missing thickness (under 0.5 mm) becomes 5% of
            // width or depth. A web over 90% of the width drops to 30%, and a flange over 45% of
            // the depth drops to 15%. With B = 200, D = 400 and no thicknesses, tw = 10 and tf =
            // 20.
            double B = Math.Max(Flange(d) * LengthUnit, 1), D = Math.Max(d.D * LengthUnit, 1);
            double tw = d.TW * LengthUnit, tf = d.TF * LengthUnit;
            if (tw < 0.5) tw = Math.Max(B * 0.05, 0.5);
            if (tf < 0.5) tf = Math.Max(D * 0.05, 0.5);
            if (tw > B * 0.9) tw = B * 0.3;
            if (tf > D * 0.45) tf = D * 0.15;
            // These are half-width, half-depth and half the web thickness. The 12 vertices run
            // counter-clockwise from the bottom-left corner, centred on the origin.
            double hx = B * 0.5, hy = D * 0.5, ht = tw * 0.5;
            return new List<IFCSectionProfileMapping.ProfilePoint>
            {
                new IFCSectionProfileMapping.ProfilePoint(-hx,-hy), new IFCSectionProfileMapping.ProfilePoint( hx,-hy), new IFCSectionProfileMapping.ProfilePoint( hx,-hy+tf), new IFCSectionProfileMapping.ProfilePoint( ht,-hy+tf),
                new IFCSectionProfileMapping.ProfilePoint( ht, hy-tf), new IFCSectionProfileMapping.ProfilePoint( hx, hy-tf), new IFCSectionProfileMapping.ProfilePoint( hx, hy), new IFCSectionProfileMapping.ProfilePoint(-hx, hy),
                new IFCSectionProfileMapping.ProfilePoint(-hx, hy-tf), new IFCSectionProfileMapping.ProfilePoint(-ht, hy-tf), new IFCSectionProfileMapping.ProfilePoint(-ht,-hy+tf), new IFCSectionProfileMapping.ProfilePoint(-hx,-hy+tf),
            };
        }

        private static List<IFCSectionProfileMapping.ProfilePoint> LShape(IFCSectionProfileMapping.Dims d)
        {
            // The single leg thickness is the mean of web and flange thickness: TW 8 mm and TF 12
            // mm give 10. If that is under 0.5 mm, one thickness is used alone, with a floor of
            // 0.5 mm.
            double D = Math.Max(d.D * LengthUnit, 1), B = Math.Max(Flange(d) * LengthUnit, 1);
            double t = (d.TW + d.TF) * 0.5 * LengthUnit;
            if (t < 0.5) t = Math.Max((d.TW > MinM ? d.TW : d.TF) * LengthUnit, 0.5);
            if (t > B * 0.9) t = B * 0.3;
            if (t > D * 0.9) t = D * 0.3;
            // The heel sits at the bottom-left corner, with legs along the bottom and left edges.
            // The bounding box, not the centroid, is centred on the origin.
            double x0 = -B * 0.5, y0 = -D * 0.5;
            return new List<IFCSectionProfileMapping.ProfilePoint>
            {
                new IFCSectionProfileMapping.ProfilePoint(x0,y0), new IFCSectionProfileMapping.ProfilePoint(x0 + B,y0), new IFCSectionProfileMapping.ProfilePoint(x0 + B,y0 + t),
                new IFCSectionProfileMapping.ProfilePoint(x0 + t,y0 + t), new IFCSectionProfileMapping.ProfilePoint(x0 + t,y0 + D), new IFCSectionProfileMapping.ProfilePoint(x0,y0 + D),
            };
        }

        private static List<IFCSectionProfileMapping.ProfilePoint> TShape(IFCSectionProfileMapping.Dims d)
        {
            // The flange lies along the top edge and the centred web runs down to the bottom. The
            // same thickness clamps as IShape apply.
            double D = Math.Max(d.D * LengthUnit, 1), B = Math.Max(Flange(d) * LengthUnit, 1);
            double tw = d.TW * LengthUnit, tf = d.TF * LengthUnit;
            if (tw < 0.5) tw = Math.Max(B * 0.05, 0.5);
            if (tf < 0.5) tf = Math.Max(D * 0.05, 0.5);
            if (tw > B * 0.9) tw = B * 0.3;
            if (tf > D * 0.45) tf = D * 0.15;
            double hx = B * 0.5, hy = D * 0.5, ht = tw * 0.5;
            return new List<IFCSectionProfileMapping.ProfilePoint>
            {
                new IFCSectionProfileMapping.ProfilePoint(-hx, hy), new IFCSectionProfileMapping.ProfilePoint( hx, hy), new IFCSectionProfileMapping.ProfilePoint( hx, hy-tf), new IFCSectionProfileMapping.ProfilePoint( ht, hy-tf),
                new IFCSectionProfileMapping.ProfilePoint( ht,-hy), new IFCSectionProfileMapping.ProfilePoint(-ht,-hy), new IFCSectionProfileMapping.ProfilePoint(-ht, hy-tf), new IFCSectionProfileMapping.ProfilePoint(-hx, hy-tf),
            };
        }

        private static List<IFCSectionProfileMapping.ProfilePoint> UShape(IFCSectionProfileMapping.Dims d)
        {
            // The web lies along the left edge and the flanges open to the right. The same
            // thickness clamps as IShape apply.
            double D = Math.Max(d.D * LengthUnit, 1), B = Math.Max(Flange(d) * LengthUnit, 1);
            double tw = d.TW * LengthUnit, tf = d.TF * LengthUnit;
            if (tw < 0.5) tw = Math.Max(B * 0.05, 0.5);
            if (tf < 0.5) tf = Math.Max(D * 0.05, 0.5);
            if (tw > B * 0.9) tw = B * 0.3;
            if (tf > D * 0.45) tf = D * 0.15;
            double hx = B * 0.5, hy = D * 0.5;
            return new List<IFCSectionProfileMapping.ProfilePoint>
            {
                new IFCSectionProfileMapping.ProfilePoint(-hx,-hy), new IFCSectionProfileMapping.ProfilePoint( hx,-hy), new IFCSectionProfileMapping.ProfilePoint( hx,-hy+tf),
                new IFCSectionProfileMapping.ProfilePoint(-hx+tw,-hy+tf), new IFCSectionProfileMapping.ProfilePoint(-hx+tw, hy-tf), new IFCSectionProfileMapping.ProfilePoint( hx, hy-tf),
                new IFCSectionProfileMapping.ProfilePoint( hx, hy), new IFCSectionProfileMapping.ProfilePoint(-hx, hy),
            };
        }

        private static List<IFCSectionProfileMapping.ProfilePoint> Rectangle(double B, double D)
        {
            // Absolute values with a 1 mm floor mean a zero or negative side becomes 1 mm. The
            // four corners run counter-clockwise around the origin.
            double hx = Math.Max(Math.Abs(B), 1) * 0.5, hy = Math.Max(Math.Abs(D), 1) * 0.5;
            return new List<IFCSectionProfileMapping.ProfilePoint>
            {
                new IFCSectionProfileMapping.ProfilePoint(-hx,-hy), new IFCSectionProfileMapping.ProfilePoint( hx,-hy), new IFCSectionProfileMapping.ProfilePoint( hx, hy), new IFCSectionProfileMapping.ProfilePoint(-hx, hy),
            };
        }

        /// <summary>
        /// Vertices are evenly spaced counter-clockwise, starting at (r, 0), with no repeated
        /// closing point. The radius gets a 5 mm floor when under 0.5, and the count a floor of 8.
        /// </summary>
        private static List<IFCSectionProfileMapping.ProfilePoint> Circle(double r, int n = 24)
        {
            if (r < 0.5) r = 5;
            if (n < 8) n = 8;
            var ring = new List<IFCSectionProfileMapping.ProfilePoint>(n);
            for (int i = 0; i < n; i++)
            {
                double ang = 2 * Math.PI * i / n;
                ring.Add(new IFCSectionProfileMapping.ProfilePoint(r * Math.Cos(ang), r * Math.Sin(ang)));
            }
            return ring;
        }

        /// <summary>
        /// Each vertex moves toward the vertex centroid by the wall along its radial line. For a
        /// circle from Circle this gives an exact concentric ring, so r = 50 with wall 5 gives
        /// radius 45.
        /// </summary>
        private static List<IFCSectionProfileMapping.ProfilePoint> InsetRing(List<IFCSectionProfileMapping.ProfilePoint> outer, double wall)
        {
            int n = outer.Count;
            if (n < 3) return null;
            double cx = 0, cy = 0;
            for (int i = 0; i < n; i++) { cx += outer[i].X; cy += outer[i].Y; }
            cx /= n; cy /= n;
            var inner = new List<IFCSectionProfileMapping.ProfilePoint>(n);
            for (int i = 0; i < n; i++)
            {
                double vx = outer[i].X - cx, vy = outer[i].Y - cy;
                double len = Math.Sqrt(vx * vx + vy * vy);
                // This returns null if any vertex lies within wall plus 0.5 mm of the centroid;
                // Tube then falls back to a solid.
                if (len < wall + 0.5) return null;                 // wall too thick for this shape
                double f = (len - wall) / len;
                inner.Add(new IFCSectionProfileMapping.ProfilePoint(cx + vx * f, cy + vy * f));
            }
            return inner;
        }

        private static List<IFCSectionProfileMapping.ProfilePoint> MirrorX(List<IFCSectionProfileMapping.ProfilePoint> ring, double gap)
        {
            var m = new List<IFCSectionProfileMapping.ProfilePoint>(ring.Count);
            for (int i = 0; i < ring.Count; i++)
                m.Add(new IFCSectionProfileMapping.ProfilePoint(-ring[i].X + gap, ring[i].Y));
            m.Reverse();      // mirroring flips orientation
            return m;
        }

        private static List<IFCSectionProfileMapping.ProfilePoint> CopyRing(
            List<IFCSectionProfileMapping.ProfilePoint> ring)
        {
            // ProfilePoint is a struct, so the new list holds independent values, and later
            // in-place edits do not reach the source ring.
            var c = new List<IFCSectionProfileMapping.ProfilePoint>(ring.Count);

            for (int i = 0; i < ring.Count; i++)
                c.Add(ring[i]);

            return c;
        }

        /// <summary>
        /// This rotates counter-clockwise in place; c and s are the cosine and sine of the angle,
        /// computed once by the caller.
        /// </summary>
        private static void RotateRing(List<IFCSectionProfileMapping.ProfilePoint> ring, double c, double s)
        {
            for (int i = 0; i < ring.Count; i++)
            {
                double x = ring[i].X, y = ring[i].Y;
                ring[i] = new IFCSectionProfileMapping.ProfilePoint(x * c - y * s, x * s + y * c);
            }
        }

        /// <summary>
        /// Only one trailing point within 0.0001 mm of the first is dropped. Rings with fewer than
        /// three points are left as they are.
        /// </summary>
        private static void CloseAndOrient(List<IFCSectionProfileMapping.ProfilePoint> ring)
        {
            if (ring == null || ring.Count < 3)
                return;

            int last = ring.Count - 1;

            double dx = ring[0].X - ring[last].X;
            double dy = ring[0].Y - ring[last].Y;

            if (dx * dx + dy * dy < 1e-8)
                ring.RemoveAt(last);

            if (ring.Count < 3)
                return;

            // A negative shoelace area means clockwise, so reversing makes every outer and inner
            // ring positively oriented.
            if (SignedArea(ring) < 0)
                ring.Reverse();
        }

        /// <summary>
        /// Shoelace formula: the unit square (0,0), (1,0), (1,1), (0,1) sums to 2 and returns 1.
        /// The result is positive for counter-clockwise order with Y up.
        /// </summary>
        private static double SignedArea(List<IFCSectionProfileMapping.ProfilePoint> ring)
        {
            double area = 0;

            for (int i = 0, n = ring.Count; i < n; i++)
            {
                int j = (i + 1) % n;

                area += ring[i].X * ring[j].Y -
                        ring[j].X * ring[i].Y;
            }

            return 0.5 * area;
        }

        // ---- IFC profile definitions ----------------------------------------

        private static int WriteLProfile(string name, int pos, Dims d, Emit e)
        {
            // This matches LShape's averaged thickness, in metres; the same value fills the single
            // thickness field for both legs.
            double t = (d.TW + d.TF) * 0.5;
            if (t < MinM) t = d.TW > MinM ? d.TW : d.TF;

            return e.Ent("IFCLSHAPEPROFILEDEF(.AREA.,'" + name + "',#" + pos + ","
                + Mm(e, d.D) + "," + Mm(e, Flange(d)) + "," + Mm(e, t) + ",$,$,$,$,$);");
        }

        private static int WriteUProfile(string name, int pos, Dims d, Emit e)
        {
            // Arguments are depth, flange width, web thickness and flange thickness; radii and
            // slope stay unset.
            return e.Ent("IFCUSHAPEPROFILEDEF(.AREA.,'" + name + "',#" + pos + ","
                + Mm(e, d.D) + "," + Mm(e, Flange(d)) + "," + Mm(e, d.TW) + "," + Mm(e, d.TF) + ",$,$,$,$);");
        }

        private static int WriteCompositePair(string name, string label, int parentId, double gapM, Emit e)
        {
            // The first axis (-1,0) with the second axis (0,1) makes a mirror about Y. The origin
            // then shifts the copy by the given offset, converted to mm.
            int axis1 = e.Direction2(-1, 0);
            int axis2 = e.Direction2(0, 1);
            int origin = e.Point2(gapM * LengthUnit, 0);

            // A scale of 1 keeps the size. The derived profile is unnamed and reuses the parent's
            // geometry, and the composite lists the original and the mirror under the given label.
            int op = e.Ent("IFCCARTESIANTRANSFORMATIONOPERATOR2D(#" + axis1 + ",#" + axis2 + ",#" + origin + ",1.);");
            int mirrored = e.Ent("IFCDERIVEDPROFILEDEF(.AREA.,$,#" + parentId + ",#" + op + ",$);");

            return e.Ent("IFCCOMPOSITEPROFILEDEF(.AREA.,'" + name + "',(#" + parentId + ",#" + mirrored + "),'" + label + "');");
        }

        private static int WriteRotated(string name, int parentId, StructuralSection sec, Emit e)
        {
            // Axis 1 is the rotated X direction and axis 2 is perpendicular to it, so 90 degrees
            // gives (0,1) and (-1,0). The origin stays at (0,0), which matches how Tessellate
            // rotates the pair.
            double rad = RotationDegrees(sec) * Math.PI / 180.0;
            int axis1 = e.Direction2(Math.Cos(rad), Math.Sin(rad));
            int axis2 = e.Direction2(-Math.Sin(rad), Math.Cos(rad));
            int op = e.Ent("IFCCARTESIANTRANSFORMATIONOPERATOR2D(#" + axis1 + ",#" + axis2 + ",#" + e.Point2(0, 0) + ",1.);");
            return e.Ent("IFCDERIVEDPROFILEDEF(.AREA.,'" + name + "',#" + parentId + ",#" + op + ",$);");
        }

        private static int WriteArbitrary(StructuralSection sec, string name, Emit e)
        {
            List<Pt> pts = CollectPolygonMm(sec);

            // When no polygon can be collected, a zero-sized I-shape with a placement is written
            // so that a profile id is still returned.
            if (pts.Count < 3)
            {
                int pos = WritePlacement2D(sec, e);
                return e.Ent("IFCISHAPEPROFILEDEF(.AREA.,'" + name + "',#" + pos + ",0.,0.,0.,0.,$);");
            }

            var ids = new List<int>(pts.Count + 1);
            for (int i = 0; i < pts.Count; i++)
                ids.Add(e.Point2(pts[i].X, pts[i].Y));

            double dx = pts[0].X - pts[pts.Count - 1].X;
            double dy = pts[0].Y - pts[pts.Count - 1].Y;

            // The polyline must end on its first point. An open ring (ends over 0.001 mm apart)
            // gets the first id appended. A ring that is already closed has its last id replaced,
            // so it ends on the same point entity as it starts.
            if (dx * dx + dy * dy > 1e-6)
                ids.Add(ids[0]);
            else
                ids[ids.Count - 1] = ids[0];

            int polyline = e.Ent("IFCPOLYLINE((" + JoinRefs(ids) + "));");
            return e.Ent("IFCARBITRARYCLOSEDPROFILEDEF(.AREA.,'" + name + "',#" + polyline + ");");
        }

        /// <summary>
        /// The placement sits at the origin, with its X axis turned by the section angle; a null
        /// section gives direction (1,0).
        /// </summary>
        private static int WritePlacement2D(StructuralSection sec, Emit e)
        {
            double rad = RotationDegrees(sec) * Math.PI / 180.0;
            int origin = e.Point2(0, 0);
            int dir = e.Direction2(Math.Cos(rad), Math.Sin(rad));
            return e.Ent("IFCAXIS2PLACEMENT2D(#" + origin + ",#" + dir + ");");
        }

        /// <summary>
        /// The result is the stored angle plus a per-type offset and is not reduced modulo 360. A
        /// RotationAngle of 15 on L3 gives 285.
        /// </summary>
        public static double RotationDegrees(StructuralSection sec)
        {
            if (sec == null)
                return 0;

            double angle = sec.RotationAngle;

            switch (sec.Type)
            {
                case SectionType.L1:
                case SectionType.T1:
                    break;
                case SectionType.L4:
                    angle += 90;
                    break;
                case SectionType.L2:
                case SectionType.T2:
                    angle += 180;
                    break;
                case SectionType.L3:
                    angle += 270;
                    break;
                default:
                    // For other types, both flags together add 270.
                    if (sec.Rotated22 != 0) angle += 90;
                    if (sec.Rotated33 != 0) angle += 180;
                    break;
            }

            return angle;
        }

        // ---- shared property reading + polygon fallback -------------------------------

        private static Dims ReadDims(
            StructuralSection sec)
        {
            Dims d = new Dims();

            if (sec == null)
                return d;

            StructuralSectionDraft draft = sec.Draft;

            d.D =
                FirstPositive(
                    sec.Depth,
                    sec.Height,
                    draft != null ? draft.Depth : 0,
                    draft != null ? draft.Height : 0);

            // B prefers width and BF prefers flange width, so Width 0.2 and FlangeWidth 0.15 give
            // B = 0.2 and BF = 0.15. If only one of them is set, both fields get it.
            d.B =
                FirstPositive(
                    sec.Width,
                    draft != null ? draft.Width : 0,
                    sec.FlangeWidth,
                    draft != null ? draft.FlangeWidth : 0);

            d.BF =
                FirstPositive(
                    sec.FlangeWidth,
                    draft != null ? draft.FlangeWidth : 0,
                    sec.Width,
                    draft != null ? draft.Width : 0);

            d.TF =
                FirstPositive(
                    sec.FlangeThickness,
                    draft != null ? draft.FlangeThickness : 0);

            d.TW =
                FirstPositive(
                    sec.WebThickness,
                    draft != null ? draft.WebThickness : 0);

            d.BFB =
                FirstPositive(
                    sec.FlangeWidthB,
                    draft != null ? draft.FlangeWidthB : 0);

            d.TFB =
                FirstPositive(
                    sec.FlangeThicknessB,
                    draft != null ? draft.FlangeThicknessB : 0);

            d.TWB =
                FirstPositive(
                    sec.WebThicknessB,
                    draft != null ? draft.WebThicknessB : 0);

            d.TDES =
                FirstPositive(
                    sec.DesignThickness,
                    draft != null ? draft.DesignThickness : 0);

            d.OD =
                FirstPositive(
                    sec.OuterDiameter,
                    draft != null ? draft.OuterDiameter : 0);

            // The section properties come from the section only, with no draft fallback, and are
            // not filtered for sign.
            d.A = sec.Area;
            d.J = sec.TorsionalConstant;
            d.I33 = sec.MomentOfInertia33;
            d.I22 = sec.MomentOfInertia22;
            d.AS2 = sec.ShearArea2;
            d.AS3 = sec.ShearArea3;
            d.S33P = sec.SectionModulus33Pos;
            d.S33N = sec.SectionModulus33Neg;
            d.S22P = sec.SectionModulus22Pos;
            d.S22N = sec.SectionModulus22Neg;

            return d;
        }

        /// <summary>
        /// Shapes with flanges take the flange width and fall back to the general width.
        /// </summary>
        private static double Flange(IFCSectionProfileMapping.Dims d) { return d.BF > MinM ? d.BF : d.B; }

        private static void WriteStructuralProperties(string name, int profileId, Dims d, Emit e)
        {
            // Areas scale by 1e6, torsion and inertia by 1e12, and section moduli by 1e9 (m4 / m).
            // An area of 0.01 m² becomes 10000 mm². The $ slots stay unset, and the entity's id is
            // not kept.
            double m = IFCSectionProfileMapping.LengthUnit, m2 = m * m, m4 = m * m * m * m;

            e.Ent("IFCSTRUCTURALPROFILEPROPERTIES('" + name + "',#" + profileId + ",$,$,$,$,"
                + e.Num(d.A * m2) + "," + e.Num(d.J * m4) + ",$,"
                + e.Num(d.I33 * m4) + "," + e.Num(d.I22 * m4) + ",$,$,$,"
                + e.Num(d.AS2 * m2) + "," + e.Num(d.AS3 * m2) + ","
                + e.Num(d.S33P * m4 / m) + "," + e.Num(d.S33N * m4 / m) + ","
                + e.Num(d.S22P * m4 / m) + "," + e.Num(d.S22N * m4 / m) + ",$,$,$);");
        }

        /// <summary>
        /// The sources are checked in the same order as HasPolygon, and the result is empty if none
        /// qualifies.
        /// </summary>
        private static List<IFCSectionProfileMapping.Pt> CollectPolygonMm(
            StructuralSection sec)
        {
            var pts = new List<IFCSectionProfileMapping.Pt>();

            if (sec == null)
                return pts;

            if (sec.PolygonPoints != null && sec.PolygonPoints.Count >= 3)
            {
                // A positive PointCount can shorten the list; if that leaves fewer than three
                // points, all of them are used. Ten points with PointCount 4 use four; with
                // PointCount 2 they use all ten.
                int n =
                    sec.PointCount > 0
                        ? Math.Min(sec.PointCount, sec.PolygonPoints.Count)
                        : sec.PolygonPoints.Count;

                if (n < 3)
                    n = sec.PolygonPoints.Count;

                for (int i = 0; i < n; i++)
                {
                    pts.Add(new IFCSectionProfileMapping.Pt
                    {
                        X = sec.PolygonPoints[i].X * LengthUnit,
                        Y = sec.PolygonPoints[i].Y * LengthUnit
                    });
                }

                return pts;
            }

            if (sec.PointCount >= 3 &&
                sec.Px != null &&
                sec.Py != null)
            {
                // Px and Py are read from index 1 to PointCount inclusive, so each needs
                // PointCount + 1 entries; index 0 is never read.
                for (int i = 1; i <= sec.PointCount; i++)
                {
                    pts.Add(new IFCSectionProfileMapping.Pt
                    {
                        X = sec.Px[i] * LengthUnit,
                        Y = sec.Py[i] * LengthUnit
                    });
                }

                return pts;
            }

            if (sec.Points != null && sec.Points.Count >= 3)
            {
                for (int i = 0; i < sec.Points.Count; i++)
                {
                    pts.Add(new IFCSectionProfileMapping.Pt
                    {
                        X = sec.Points[i].X * LengthUnit,
                        Y = sec.Points[i].Y * LengthUnit
                    });
                }
            }

            return pts;
        }

        // Dimensions arrive in metres and leave in millimetres.
        private static string Mm(Emit e, double metres)  { return e.Num(metres * LengthUnit); }

        /// <summary>
        /// Returns the first value above MinM, else 0. The input (0, 0.3, 0.25) gives 0.3.
        /// </summary>
        private static double FirstPositive(params double[] values)
        {
            if (values == null) return 0;
            for (int i = 0; i < values.Length; i++) if (values[i] > MinM) return values[i];
            return 0;
        }

        /// <summary>
        /// Builds the "#12,#13" style reference list used inside IFCPOLYLINE.
        /// </summary>
        private static string JoinRefs(List<int> ids)
        {
            var p = new string[ids.Count];
            for (int i = 0; i < ids.Count; i++) p[i] = "#" + ids[i];
            return string.Join(",", p);
        }

        /// <summary>
        /// The caller supplies these delegates; ids returned by Ent, Point2 and Direction2 are
        /// spliced into later entity strings as "#id".
        /// </summary>
        public sealed class Emit
        {
            public Func<string, int> Ent;       // append raw entity line → id
            public Func<double, double, int> Point2;       // cartesian point 2D (mm)
            public Func<double, double, int> Direction2;   // direction 2D
            public Func<double, string> Num;       // plain real
            public Func<string, string> Sanitize;  // safe profile name
        }

        /// <summary>
        /// Length fields are in metres, areas in m², and inertias in m⁴, as implied by the scaling
        /// in WriteStructuralProperties.
        /// </summary>
        private sealed class Dims
        {
            public double D, B, BF, TF, TW;
            public double BFB, TFB, TWB;
            public double TDES, OD;
            public double A, J, I33, I22, AS2, AS3, S33P, S33N, S22P, S22N;
        }

        /// <summary>
        /// This is a value type holding one ring vertex, in millimetres.
        /// </summary>
        public struct ProfilePoint
        {
            public double X;
            public double Y;

            public ProfilePoint(double x, double y)
            {
                X = x;
                Y = y;
            }
        }

        public sealed class ProfileSolid2D
        {
            public List<ProfilePoint> Inner; // null = solid, else creates a Hole
            /// <summary>
            /// Every builder in this class assigns a new ring, so the initial empty list is only a
            /// default.
            /// </summary>
            public List<ProfilePoint> Outer = new List<ProfilePoint>();
        }

        /// <summary>
        /// This holds polygon vertices already converted to mm by CollectPolygonMm.
        /// </summary>
        private struct Pt { public double X, Y; }
    }
}
