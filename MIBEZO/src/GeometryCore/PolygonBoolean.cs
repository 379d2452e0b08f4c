/*
 * Wraps Clipper2's double-precision boolean and offset operations for lists of 2D points. Each
 * public method cleans its inputs through ToPath, which drops repeated points and a closing
 * duplicate. It discards any path left with fewer than three points, runs Clipper2 with the
 * NonZero fill rule and eight decimal places, and converts back through FromPaths, which again
 * drops paths under three points. Null or too-small input yields an empty list.
 */
using System;
using System.Collections.Generic;
using Clipper2Lib;

namespace MIBEZO.GeometryCore
{
    internal struct GeometryPoint2
    {
        internal double X;
        internal double Y;

        internal GeometryPoint2(double x, double y)
        {
            X = x;
            Y = y;
        }
    }

    internal static class PolygonBoolean
    {
        /// <summary>
        /// Decimal places Clipper2 keeps when scaling double coordinates to its internal integers.
        /// </summary>
        private const int Precision = 8;
        /// <summary>
        /// Points within this on both axes count as the same point in ToPath.
        /// </summary>
        private const double Eps = 1e-9;

        internal static List<List<GeometryPoint2>> Difference(IList<GeometryPoint2> subject, IList<IList<GeometryPoint2>> clips)
        {
            PathsD subjectPaths = new PathsD();
            PathD subjectPath = ToPath(subject);
            if (subjectPath.Count < 3) return new List<List<GeometryPoint2>>();
            subjectPaths.Add(subjectPath);
            PathsD clipPaths = new PathsD();
            if (clips != null)
            {
                foreach (IList<GeometryPoint2> clip in clips)
                {
                    PathD path = ToPath(clip);
                    if (path.Count >= 3) clipPaths.Add(path);
                }
            }
            // With no usable clip, the cleaned subject is returned as is, without calling
            // Clipper2.
            PathsD result = clipPaths.Count == 0
                ? subjectPaths
                : Clipper2Lib.Clipper.Difference(subjectPaths, clipPaths, FillRule.NonZero, Precision);
            return FromPaths(result);
        }

        internal static List<List<GeometryPoint2>> Intersection(IList<GeometryPoint2> subject, IList<GeometryPoint2> clip)
        {
            PathD subjectPath = ToPath(subject);
            PathD clipPath = ToPath(clip);
            if (subjectPath.Count < 3 || clipPath.Count < 3) return new List<List<GeometryPoint2>>();
            PathsD subject1 = new PathsD { subjectPath };
            PathsD clip1 = new PathsD { clipPath };
            PathsD result = Clipper2Lib.Clipper.Intersect(subject1, clip1, FillRule.NonZero, Precision);
            return FromPaths(result);
        }

        internal static List<List<GeometryPoint2>> Union(IList<IList<GeometryPoint2>> polygons)
        {
            PathsD paths = new PathsD();
            if (polygons != null)
            {
                foreach (IList<GeometryPoint2> polygon in polygons)
                {
                    PathD path = ToPath(polygon);
                    if (path.Count >= 3) paths.Add(path);
                }
            }
            // Union uses Precision, like the other operations.
            PathsD result = Clipper2Lib.Clipper.Union(paths, null, FillRule.NonZero, Precision);
            return FromPaths(result);
        }

        internal static List<List<GeometryPoint2>> Offset(IList<GeometryPoint2> polygon, double delta, double miterLimit = 2.0)
        {
            PathD path = ToPath(polygon);
            if (path.Count < 3) return new List<List<GeometryPoint2>>();
            // The path is made positively oriented before inflating, and the results are reversed
            // back afterwards. Delta thus always acts on a positive path, while callers still get
            // back the winding they supplied.
            bool wasPositive = Clipper2Lib.Clipper.IsPositive(path);
            if (!wasPositive) path = Clipper2Lib.Clipper.ReversePath(path);
            PathsD subject = new PathsD { path };
            // Miter joins are limited to miterLimit multiples of delta, 2 by default.
            PathsD result = Clipper2Lib.Clipper.InflatePaths(subject, delta, JoinType.Miter, EndType.Polygon, miterLimit, Precision);
            if (!wasPositive) result = Clipper2Lib.Clipper.ReversePaths(result);
            return FromPaths(result);
        }

        private static PathD ToPath(IList<GeometryPoint2> points)
        {
            PathD path = new PathD(points == null ? 0 : points.Count);
            if (points == null) return path;
            for (int i = 0; i < points.Count; i++)
            {
                GeometryPoint2 p = points[i];
                if (path.Count > 0)
                {
                    PointD previous = path[path.Count - 1];
                    // Each point is compared with the last kept point, so a run of several
                    // near-equal points collapses to one.
                    if (Math.Abs(previous.x - p.X) <= Eps && Math.Abs(previous.y - p.Y) <= Eps) continue;
                }
                path.Add(new PointD(p.X, p.Y));
            }
            if (path.Count > 2)
            {
                PointD first = path[0];
                PointD last = path[path.Count - 1];
                // Clipper2 treats polygons as implicitly closed, so a closing point equal to the
                // first is removed; a square given as five points, the first repeated, becomes
                // four.
                if (Math.Abs(first.x - last.x) <= Eps && Math.Abs(first.y - last.y) <= Eps) path.RemoveAt(path.Count - 1);
            }
            return path;
        }

        private static List<List<GeometryPoint2>> FromPaths(PathsD paths)
        {
            List<List<GeometryPoint2>> result = new List<List<GeometryPoint2>>();
            if (paths == null) return result;
            foreach (PathD path in paths)
            {
                if (path == null || path.Count < 3) continue;
                List<GeometryPoint2> polygon = new List<GeometryPoint2>(path.Count);
                foreach (PointD point in path) polygon.Add(new GeometryPoint2(point.x, point.y));
                result.Add(polygon);
            }
            return result;
        }
    }
}
