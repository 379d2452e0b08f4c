/*
 * Provides the 2D geometry tests used by the drawing code and the joint edits applied to the
 * structural model. The geometry tests cover points or segments against polygons, segment against
 * segment, and lines against circles, circular arcs, ellipses and elliptical arcs. Most tests
 * report their results through shared static fields of the class (INTERSECTION, Xdouble/Ydouble,
 * intersection1/intersection2) rather than return values, so a caller must read those fields
 * before making another geometry call. IsSegmentInsidePolygon2D builds on CheckIfPointInAria2D,
 * which itself calls CheckIfPointOnLine2D for boundary handling. MoveNode moves, merges or splits
 * a joint, then recomputes and commits derived data for every frame and shell.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using MIBEZO.Classes;
using MIBEZO.Core;
using MIBEZO.Core.Model;
namespace MIBEZO
{
public partial class AmsDraw
{
#region "Moving Out"

// Point-in-polygon (2D) using ray casting.
// Parameters:
// X,Y : point in question
// PNumber : number of polygon vertices
// ListX, ListY : polygon vertex coordinates
// hala : if 1, points on boundary are treated as outside
//        if 3, points on boundary are allowed INTERSECTION = 1
public static void CheckIfPointInAria2D(double X, double Y, int PNumber, List<double> ListX, List<double> ListY, int hala)
{
	// Resetting first means any early return leaves the result at 0 (outside) unless a branch
	// below sets it to 1.
	INTERSECTION = 0;

	int i, j;
	int n = PNumber + 1;
	// The arrays are 1-based like the input lists. Slot 0 is unused, slots 1..PNumber hold the
	// vertices, and slot n = PNumber+1 repeats vertex 1. For a triangle, PNumber=3 gives n=4 and
	// arrays of length 5.
	double[] x = new double[n + 1];
	double[] y = new double[n + 1];

	for (i = 1; i <= PNumber; i++)
	{
		// Only ListX[1]..ListX[PNumber] are read, so each list needs at least PNumber+1 entries
		// and its element 0 is ignored.
		x[i] = ListX[i];
		y[i] = ListY[i];
	}

	// close polygon
	x[n] = x[1];
	y[n] = y[1];

	bool oddNodes = false;
	int count = n;

	// j trails i, so the pairs are (1,PNumber), (2,1), (3,2) and so on. This covers every edge,
	// including the closing edge, without reaching slot n.
	for (i = 1, j = count - 1; i < count; j = i++)
	{
		// An edge counts only if it straddles the horizontal line through Y and crosses it to the
		// right of the point. The strict comparisons skip horizontal edges, which prevents
		// division by zero. Example: square (0,0),(4,0),(4,4),(0,4) and point (1,1): the edge at
		// x=0 crosses at 0, which is not greater than 1; the edge at x=4 crosses at 4, which is.
		// One toggle leaves oddNodes true, so the point is inside.
		if (((y[i] > Y) != (y[j] > Y)) &&
			(X < (x[j] - x[i]) * (Y - y[i]) / (y[j] - y[i]) + x[i]))
			oddNodes = !oddNodes;
	}

	if (oddNodes)
	{
		// inside
		// handle boundary optionally
		if (hala == 1)
		{
			// check edges; if on edge, consider outside
			for (i = 1; i < n; i++)
			{
				// With hala 1, an inside point found on any edge (including the closing edge to
				// slot n) returns with INTERSECTION still 0.
				if (CheckIfPointOnLine2D(X, Y, x[i], y[i], x[i + 1], y[i + 1], 1) == 1)
					return;
			}
		}
		// Any hala other than 1 or 3 simply keeps the ray-casting result.
		INTERSECTION = 1;
	}
	else
	{
		// outside - allow boundary as intersection when requested
		if (hala == 3)
		{
			for (i = 1; i < n; i++)
			{
				// Ray casting can place boundary points outside, for example points on a left or
				// bottom edge. With hala 3, such points are reported as intersecting.
				if (CheckIfPointOnLine2D(X, Y, x[i], y[i], x[i + 1], y[i + 1], 1) == 1)
				{
					INTERSECTION = 1;
					return;
				}
			}
		}
	}
}

// Segment-inside test (2D): sample along segment to ensure it lies within polygon.
public static bool IsSegmentInsidePolygon2D(double x1, double y1, double x2, double y2, int PNumber, List<double> ListX, List<double> ListY)
{
	// Fewer than three vertices cannot enclose an area, so the segment is rejected.
	if (PNumber < 3 || ListX == null || ListY == null) return false;

	double dx = x2 - x1;
	double dy = y2 - y1;
	// A zero-length segment is accepted without testing its position.
	if (Math.Abs(dx) < 1e-12 && Math.Abs(dy) < 1e-12) return true; // degenerate point

	// Only the interior points at t = 0.25, 0.5 and 0.75 are tested, not the endpoints. For
	// (0,0)-(4,0) the samples are (1,0), (2,0) and (3,0).
	for (int s = 1; s <= 3; s++)
	{
		double t = s / 4.0;
		double xx = x1 + t * dx;
		double yy = y1 + t * dy;
		// Mode 3 counts boundary points as inside, so a segment lying along a polygon edge passes.
		CheckIfPointInAria2D(xx, yy, PNumber, ListX, ListY, 3);
		// INTERSECTION is the shared field just written by CheckIfPointInAria2D; the first sample
		// outside ends the test.
		if (INTERSECTION == 0)
			return false;
	}

	return true;
}

// Compute intersection of two segments. Sets INTERSECTION and the intersection point.
// Uses parametric intersection with epsilon handling to treat endpoints robustly; parallel or collinear segments give no intersection.
public static void TwoLinesIntersection2D(double X1, double Y1, double X2, double Y2, double X3, double Y3, double X4, double Y4)
{
	// eps serves two purposes. It is an absolute threshold on den, the cross product of the two
	// direction vectors. It is also a tolerance on the parameters, so crossings up to 0.1% of a
	// segment's length beyond its ends still count.
	double eps = 1e-3;
	Xdouble = 0;
	Ydouble = 0;
	// Xint and Yint are cleared here but not set by this method.
	Xint = 0;
	Yint = 0;

	double den = (X1 - X2) * (Y3 - Y4) - (Y1 - Y2) * (X3 - X4);
	if (Math.Abs(den) < eps)
	{
		// Parallel or collinear
		INTERSECTION = 0;
		return;
	}

	// p locates the point on segment 1 (0 at X1, 1 at X2), and q on segment 2 (0 at X3, 1 at X4).
	// Example: (0,0)-(2,0) against (1,-1)-(1,1) gives den=4, p=2/4=0.5 and q=0.5, so the result is
	// (1,0).
	double p = ((X1 - X3) * (Y3 - Y4) - (Y1 - Y3) * (X3 - X4)) / den;
	double q = -((X1 - X2) * (Y1 - Y3) - (Y1 - Y2) * (X1 - X3)) / den;

	if (p >= -eps && p <= 1 + eps && q >= -eps && q <= 1 + eps)
	{
		INTERSECTION = 1;
		// The point is taken from segment 1's parameter only.
		Xdouble = X1 + p * (X2 - X1);
		Ydouble = Y1 + p * (Y2 - Y1);
	}
	else
	{
		INTERSECTION = 0;
	}
}

// The definition of the line
// { X = X1 + (a * t), Y = Y1 + (b * t), Z = Z1 + (c * t) },

// The definition of the sphere
// (x - sx)^2 + (y - sy)^2 + (z - sz)^2 = r^2.

// Our goal is to find the t value for the points where the line intersects the circle.
// we can find it by solving:
// (x1 + at - sx)^2 + (y1 + bt - sy)^2 + (z1 + ct -sz)^2 = r^2.

// we obtain t by solving a quadratic equation in the form:
// At^2 + Bt + C = 0, where:
// A = a^2 + b^2 + c^2
// B = 2 * (a * (X1 - cx) + b * (Y1 - cy) + c * (Z1 - cz))
// C = (X1 - cx)^2 + (Y1 - cy)^2 + (Z1 - cz)^2 - radius^2.

public static int LineCircleIntersection2D(
	double cx, double cy, double radius,
	double X1, double Y1, double X2, double Y2)
{
	// This is the 2D form of the quadratic above, with the Z terms dropped. t is not limited to
	// 0..1, so the points lie on the infinite line through the two points and can fall outside the
	// segment.
	double dx = X2 - X1;
	double dy = Y2 - Y1;

	double A = dx * dx + dy * dy;
	double B = 2 * (dx * (X1 - cx) + dy * (Y1 - cy));
	double C = (X1 - cx) * (X1 - cx) + (Y1 - cy) * (Y1 - cy) - radius * radius;

	double det = B * B - 4 * A * C;

	// A near zero means the two points coincide and give no direction. Returning here avoids
	// dividing by 2A.
	if (A <= 0.0000001 || det < 0)
	{
		intersection1 = new PointF(float.NaN, float.NaN);
		intersection2 = new PointF(float.NaN, float.NaN);
		return 0; // no intersection
	}
	else if (det == 0)
	{
		// Tangency requires det to be exactly 0. Nearly tangent lines therefore usually take the
		// two-point branch, with two close points.
		double t = -B / (2 * A);
		intersection1 = new PointF((float)(X1 + t * dx), (float)(Y1 + t * dy));
		intersection2 = new PointF(float.NaN, float.NaN);
		return 1; // one intersection
	}
	else
	{
		// intersection1 gets the larger t. Example: centre (0,0), radius 1, line (-2,0)-(2,0):
		// A=16, B=-16, C=3, det=64. Then t=0.75 gives (1,0) in intersection1, and t=0.25 gives
		// (-1,0) in intersection2.
		double t = (-B + Math.Sqrt(det)) / (2 * A);
		intersection1 = new PointF((float)(X1 + t * dx), (float)(Y1 + t * dy));

		t = (-B - Math.Sqrt(det)) / (2 * A);
		intersection2 = new PointF((float)(X1 + t * dx), (float)(Y1 + t * dy));

		return 2; // two intersections
	}
}

// Line to arc intersection
// Angle1, Angle3 : angles of the arc
public static int LineArchIntersection2D(
	double cx, double cy, double radius, double Angle1, double Angle3,
	double X1, double Y1, double X2, double Y2)
{
	// The same circle quadratic as LineCircleIntersection2D is solved first. Each root is then
	// kept only if its polar angle about the centre lies within the arc from Angle1 to Angle3, in
	// degrees.
	double dx = X2 - X1;
	double dy = Y2 - Y1;

	double A = dx * dx + dy * dy;
	double B = 2 * (dx * (X1 - cx) + dy * (Y1 - cy));
	double C = (X1 - cx) * (X1 - cx) + (Y1 - cy) * (Y1 - cy) - radius * radius;

	double det = B * B - 4 * A * C;

	if (A <= 0.0000001 || det < 0)
	{
		intersection1 = new PointF(float.NaN, float.NaN);
		intersection2 = new PointF(float.NaN, float.NaN);
		return 0; // no intersection
	}
	else if (det == 0)
	{
		double t = -B / (2 * A);
		intersection1 = new PointF((float)(X1 + t * dx), (float)(Y1 + t * dy));
		intersection2 = new PointF(float.NaN, float.NaN);

		int res = 1;

		// hoir
		double Xa = intersection1.X;
		double Ya = intersection1.Y;
		// Atan2 returns (-180°,180°]; adding 360 to negatives maps the angle into [0,360).
		double Angle = Math.Atan2(Ya - cy, Xa - cx);

		// radians to degrees
		double AngleInDegrees = Angle * 180 / Math.PI;

		if (AngleInDegrees < 0) AngleInDegrees = 360 + AngleInDegrees;

		var hoir = 0;
		// When Angle1 > Angle3, the arc wraps through 0°. For example, Angle1=300 and Angle3=30
		// accepts 310° and 10° but not 100°.
		if (Angle1 <= Angle3)
		{
			if ((AngleInDegrees >= Angle1) & (AngleInDegrees <= Angle3)) hoir = 1;
		}
		else
		{
			if ((AngleInDegrees >= Angle1) & (AngleInDegrees <= 360)) hoir = 1;
			if ((AngleInDegrees >= 0) & (AngleInDegrees <= Angle3)) hoir = 1;
		}
		// A tangent point off the arc returns 0, but intersection1 still holds that point.
		if (hoir == 0) res = 0;

		return res; // one intersection			
	}
	else
	{
		// Compute t1 and t2 for both intersection parameters
		double sqrtDet = Math.Sqrt(det);
		double t1 = (-B + sqrtDet) / (2 * A);
		double t2 = (-B - sqrtDet) / (2 * A);

		// Store them in fields so callers can read intersection1/intersection2
		intersection1 = new PointF((float)(X1 + t1 * dx), (float)(Y1 + t1 * dy));
		intersection2 = new PointF((float)(X1 + t2 * dx), (float)(Y1 + t2 * dy));

		int res = 2;
		// hoir
		int hoir1 = 1;
		int hoir2 = 1;

		double Xa = intersection1.X;
		double Ya = intersection1.Y;
		double Angle = Math.Atan2(Ya - cy, Xa - cx);

		// radians to degrees
		double AngleInDegrees = Angle * 180 / Math.PI;

		if (AngleInDegrees < 0) AngleInDegrees = 360 + AngleInDegrees;

		var hoir = 0;
		if (Angle1 <= Angle3)
		{
			if ((AngleInDegrees >= Angle1) & (AngleInDegrees <= Angle3)) hoir = 1;
		}
		else
		{
			if ((AngleInDegrees >= Angle1) & (AngleInDegrees <= 360)) hoir = 1;
			if ((AngleInDegrees >= 0) & (AngleInDegrees <= Angle3)) hoir = 1;
		}
		if (hoir == 0) hoir1 = 0;

		Xa = intersection2.X;
		Ya = intersection2.Y;
		Angle = Math.Atan2(Ya - cy, Xa - cx);

		// radians to degrees
		AngleInDegrees = Angle * 180 / Math.PI;

		if (AngleInDegrees < 0) AngleInDegrees = 360 + AngleInDegrees;

		hoir = 0;
		if (Angle1 <= Angle3)
		{
			if ((AngleInDegrees >= Angle1) & (AngleInDegrees <= Angle3)) hoir = 1;
		}
		else
		{
			if ((AngleInDegrees >= Angle1) & (AngleInDegrees <= 360)) hoir = 1;
			if ((AngleInDegrees >= 0) & (AngleInDegrees <= Angle3)) hoir = 1;
		}
		if (hoir == 0) hoir2 = 0;

		// If neither within arc, no intersection
		if ((hoir1 == 0) & (hoir2 == 0)) res = 0;

		// If only intersection1 is within arc
		if ((hoir1 == 1) & (hoir2 == 0)) res = 1;

		// When only the second root is on the arc, it is copied into intersection1. This way a
		// result of 1 always refers to intersection1, while intersection2 keeps its own value.
		if ((hoir1 == 0) & (hoir2 == 1))
		{
			res = 1;
			// set intersection1 to the valid one so callers that check intersection1 still work
			intersection1.X = intersection2.X;
			intersection1.Y = intersection2.Y;
		}

		return res; // two intersections		
	}
}

// cx, cy : coordinates of the ellipse centre
// X1,X2... coordinates of a line that intersects with the ellipse

public static int LineEllipseIntersections2D(
	double cx, double cy, double radius1, double radius2, double RotatedAngle,
	double X1, double Y1, double X2, double Y2)
{
	int res = 0;
	// RotatedAngle is given in degrees; trigonometry needs radians.
	double RotatedAngle1 = RotatedAngle * Math.PI / 180;

	// The line is translated to the ellipse centre and rotated by -RotatedAngle, which makes the
	// ellipse axis-aligned with radius1 along X and radius2 along Y.
	X1 = X1 - cx;
	Y1 = Y1 - cy;
	X2 = X2 - cx;
	Y2 = Y2 - cy;

	double Xhelp = X1 * Math.Cos(RotatedAngle1) + Y1 * Math.Sin(RotatedAngle1);
	double Yhelp = -X1 * Math.Sin(RotatedAngle1) + Y1 * Math.Cos(RotatedAngle1);
	X1 = Xhelp;
	Y1 = Yhelp;
	Xhelp = X2 * Math.Cos(RotatedAngle1) + Y2 * Math.Sin(RotatedAngle1);
	Yhelp = -X2 * Math.Sin(RotatedAngle1) + Y2 * Math.Cos(RotatedAngle1);
	X2 = Xhelp;
	Y2 = Yhelp;

	double a = radius1;
	double b = radius2;

	double m = X2 - X1;
	double n = Y2 - Y1;

	// Substituting x=X1+m·t and y=Y1+n·t into x²/a²+y²/b²=1 gives this quadratic. Both radii must
	// be nonzero.
	double A = Math.Pow(m, 2) / Math.Pow(a, 2) + Math.Pow(n, 2) / Math.Pow(b, 2);
	double B = 2 * X1 * m / Math.Pow(a, 2) + 2 * Y1 * n / Math.Pow(b, 2);
	double C = Math.Pow(X1, 2) / Math.Pow(a, 2) + Math.Pow(Y1, 2) / Math.Pow(b, 2) - 1;

	double det = B * B - 4 * A * C;

	if (A <= 0.0000001 || det < 0)
	{
		intersection1 = new PointF(float.NaN, float.NaN);
		intersection2 = new PointF(float.NaN, float.NaN);
		res = 0; // no intersection
	}
	else if (det == 0)
	{
		double t = -B / 2 / A;
		double Xtemp1 = X1 + (X2 - X1) * t;
		double Ytemp1 = Y1 + (Y2 - Y1) * t;
		// The root is rotated back by +RotatedAngle and shifted by the centre, returning it to
		// drawing coordinates.
		Xhelp = Xtemp1 * Math.Cos(-RotatedAngle1) + Ytemp1 * Math.Sin(-RotatedAngle1);
		Yhelp = -Xtemp1 * Math.Sin(-RotatedAngle1) + Ytemp1 * Math.Cos(-RotatedAngle1);
		Xtemp1 = Xhelp + cx;
		Ytemp1 = Yhelp + cy;
		intersection1 = new PointF((float)Xtemp1, (float)Ytemp1);
		intersection2 = new PointF(float.NaN, float.NaN);
		res = 1; // one intersection
	}
	else if (det > 0)
	{
		// Example: a=2, b=1, no rotation, line (-4,0)-(4,0): A=16, B=-16, C=3, det=64. t=0.75
		// gives (2,0) in intersection1, and t=0.25 gives (-2,0) in intersection2.
		double t = (-B + Math.Sqrt(det)) / 2 / A;
		double Xtemp1 = X1 + (X2 - X1) * t;
		double Ytemp1 = Y1 + (Y2 - Y1) * t;
		Xhelp = Xtemp1 * Math.Cos(-RotatedAngle1) + Ytemp1 * Math.Sin(-RotatedAngle1);
		Yhelp = -Xtemp1 * Math.Sin(-RotatedAngle1) + Ytemp1 * Math.Cos(-RotatedAngle1);
		Xtemp1 = Xhelp + cx;
		Ytemp1 = Yhelp + cy;
		intersection1 = new PointF((float)Xtemp1, (float)Ytemp1);

		t = (-B - Math.Sqrt(det)) / 2 / A;
		Xtemp1 = X1 + (X2 - X1) * t;
		Ytemp1 = Y1 + (Y2 - Y1) * t;
		Xhelp = Xtemp1 * Math.Cos(-RotatedAngle1) + Ytemp1 * Math.Sin(-RotatedAngle1);
		Yhelp = -Xtemp1 * Math.Sin(-RotatedAngle1) + Ytemp1 * Math.Cos(-RotatedAngle1);
		Xtemp1 = Xhelp + cx;
		Ytemp1 = Yhelp + cy;
		intersection2 = new PointF((float)Xtemp1, (float)Ytemp1);

		res = 2; // two intersections
	}

	return res;
}

// Line to arc to ellipse intersection
// Angle1, Angle3 : angles of the arc
public static int LineArchEllipseIntersections2D(
	double cx, double cy, double radius1, double radius2, double RotatedAngle, double Angle1, double Angle3,
	double X1, double Y1, double X2, double Y2)
{
	// The line is transformed into the ellipse frame as in LineEllipseIntersections2D. Each root
	// is then filtered by angle against the arc, as in LineArchIntersection2D.
	int res = 0;
	double RotatedAngle1 = RotatedAngle * Math.PI / 180;

	X1 = X1 - cx;
	Y1 = Y1 - cy;
	X2 = X2 - cx;
	Y2 = Y2 - cy;

	double Xhelp = X1 * Math.Cos(RotatedAngle1) + Y1 * Math.Sin(RotatedAngle1);
	double Yhelp = -X1 * Math.Sin(RotatedAngle1) + Y1 * Math.Cos(RotatedAngle1);
	X1 = Xhelp;
	Y1 = Yhelp;
	Xhelp = X2 * Math.Cos(RotatedAngle1) + Y2 * Math.Sin(RotatedAngle1);
	Yhelp = -X2 * Math.Sin(RotatedAngle1) + Y2 * Math.Cos(RotatedAngle1);
	X2 = Xhelp;
	Y2 = Yhelp;

	double a = radius1;
	double b = radius2;

	double m = X2 - X1;
	double n = Y2 - Y1;

	double A = Math.Pow(m, 2) / Math.Pow(a, 2) + Math.Pow(n, 2) / Math.Pow(b, 2);
	double B = 2 * X1 * m / Math.Pow(a, 2) + 2 * Y1 * n / Math.Pow(b, 2);
	double C = Math.Pow(X1, 2) / Math.Pow(a, 2) + Math.Pow(Y1, 2) / Math.Pow(b, 2) - 1;

	double det = B * B - 4 * A * C;

	// The tangent and two-root blocks below are separate ifs that test det alone.
	if (A <= 0.0000001 || det < 0)
	{
		intersection1 = new PointF(float.NaN, float.NaN);
		intersection2 = new PointF(float.NaN, float.NaN);
		res = 0; // no intersection
	}

	if (det == 0)
	{
		double t = -B / 2 / A;
		double Xtemp1 = X1 + (X2 - X1) * t;
		double Ytemp1 = Y1 + (Y2 - Y1) * t;
		Xhelp = Xtemp1 * Math.Cos(-RotatedAngle1) + Ytemp1 * Math.Sin(-RotatedAngle1);
		Yhelp = -Xtemp1 * Math.Sin(-RotatedAngle1) + Ytemp1 * Math.Cos(-RotatedAngle1);
		Xtemp1 = Xhelp + cx;
		Ytemp1 = Yhelp + cy;
		intersection1 = new PointF((float)Xtemp1, (float)Ytemp1);
		intersection2 = new PointF(float.NaN, float.NaN);
		// res stays 0 unless the tangent point passes the arc test below.
		res = 0; // one intersection

		double Xa = intersection1.X;
		double Ya = intersection1.Y;
		// This is the polar angle of the drawing-space point about the centre. Subtracting
		// RotatedAngle then measures it from the ellipse's rotated X axis. Example: RotatedAngle
		// 30 and a point at 45° give 15°.
		double Angle = Math.Atan2(Ya - cy, Xa - cx);

		// radians to degrees
		double AngleInDegrees = Angle * 180 / Math.PI;

		if (AngleInDegrees < 0) AngleInDegrees = 360 + AngleInDegrees;

		// Rotated ellipse!!!
		// The great arc subtends the rotated ellipse. AngleInDegrees vs AngleInDegrees - RotatedAngle!!!!
		AngleInDegrees = AngleInDegrees - RotatedAngle;
		if (AngleInDegrees < 0) AngleInDegrees = 360 + AngleInDegrees;

		int hoir = 0;
		if (Angle1 <= Angle3)
		{
			if ((AngleInDegrees >= Angle1) & (AngleInDegrees <= Angle3)) hoir = 1;
		}
		else
		{
			if ((AngleInDegrees >= Angle1) & (AngleInDegrees <= 360)) hoir = 1;
			if ((AngleInDegrees >= 0) & (AngleInDegrees <= Angle3)) hoir = 1;
		}
		if (hoir == 1) res = 1;

	}

	if (det > 0)
	{
		double t = (-B + Math.Sqrt(det)) / 2 / A;
		double Xtemp1 = X1 + (X2 - X1) * t;
		double Ytemp1 = Y1 + (Y2 - Y1) * t;
		Xhelp = Xtemp1 * Math.Cos(-RotatedAngle1) + Ytemp1 * Math.Sin(-RotatedAngle1);
		Yhelp = -Xtemp1 * Math.Sin(-RotatedAngle1) + Ytemp1 * Math.Cos(-RotatedAngle1);
		Xtemp1 = Xhelp + cx;
		Ytemp1 = Yhelp + cy;
		intersection1 = new PointF((float)Xtemp1, (float)Ytemp1);

		t = (-B - Math.Sqrt(det)) / 2 / A;
		Xtemp1 = X1 + (X2 - X1) * t;
		Ytemp1 = Y1 + (Y2 - Y1) * t;
		Xhelp = Xtemp1 * Math.Cos(-RotatedAngle1) + Ytemp1 * Math.Sin(-RotatedAngle1);
		Yhelp = -Xtemp1 * Math.Sin(-RotatedAngle1) + Ytemp1 * Math.Cos(-RotatedAngle1);
		Xtemp1 = Xhelp + cx;
		Ytemp1 = Yhelp + cy;
		intersection2 = new PointF((float)Xtemp1, (float)Ytemp1);

		// res is set from the two arc tests below: 2 if both roots pass, 1 if one passes, 0 if
		// neither does.
		res = 0; // two intersections

		int hoir1 = 0;
		int hoir2 = 0;

		double Xa = intersection1.X;
		double Ya = intersection1.Y;
		double Angle = Math.Atan2(Ya - cy, Xa - cx);

		// radians to degrees
		double AngleInDegrees = Angle * 180 / Math.PI;

		if (AngleInDegrees < 0) AngleInDegrees = 360 + AngleInDegrees;

		// Rotated ellipse!!!
		// The great arc subtends the rotated ellipse. AngleInDegrees vs AngleInDegrees - RotatedAngle!!!!
		AngleInDegrees = AngleInDegrees - RotatedAngle;
		if (AngleInDegrees < 0) AngleInDegrees = 360 + AngleInDegrees;

		int hoir = 0;
		if (Angle1 <= Angle3)
		{
			if ((AngleInDegrees >= Angle1) & (AngleInDegrees <= Angle3)) hoir = 1;
		}
		else
		{
			if ((AngleInDegrees >= Angle1) & (AngleInDegrees <= 360)) hoir = 1;
			if ((AngleInDegrees >= 0) & (AngleInDegrees <= Angle3)) hoir = 1;
		}
		if (hoir == 1) hoir1 = 1;

		Xa = intersection2.X;
		Ya = intersection2.Y;
		Angle = Math.Atan2(Ya - cy, Xa - cx);

		// radians to degrees
		AngleInDegrees = Angle * 180 / Math.PI;

		if (AngleInDegrees < 0) AngleInDegrees = 360 + AngleInDegrees;

		// Rotated ellipse!!!
		// The great arc subtends the rotated ellipse. AngleInDegrees vs AngleInDegrees - RotatedAngle!!!!
		AngleInDegrees = AngleInDegrees - RotatedAngle;
		if (AngleInDegrees < 0) AngleInDegrees = 360 + AngleInDegrees;

		hoir = 0;
		if (Angle1 <= Angle3)
		{
			if ((AngleInDegrees >= Angle1) & (AngleInDegrees <= Angle3)) hoir = 1;
		}
		else
		{
			if ((AngleInDegrees >= Angle1) & (AngleInDegrees <= 360)) hoir = 1;
			if ((AngleInDegrees >= 0) & (AngleInDegrees <= Angle3)) hoir = 1;
		}
		if (hoir == 1) hoir2 = 1;

		if ((hoir1 == 1) & (hoir2 == 1)) res = 2;
		if ((hoir1 == 1) & (hoir2 == 0)) res = 1;
		if ((hoir1 == 0) & (hoir2 == 1))
		{
			res = 1;
			// As in the circular-arc version, a single surviving second root is moved into
			// intersection1.
			intersection1.X = intersection2.X;
			intersection1.Y = intersection2.Y;
		}
	}

	return res;
}

/// <summary>
/// Computes the same circle-circle intersection as CircleCircleIntersection2D, but takes float
/// inputs and returns the points through out parameters instead of the shared fields.
/// </summary>
private int FindCircleCircleIntersections0(
	float cx0, float cy0, float radius0,
float cx1, float cy1, float radius1,
out PointF intersection1, out PointF intersection2)
{
    // Find the distance between the centers.
    float dx = cx0 - cx1;
    float dy = cy0 - cy1;
    // Every branch below sets both out points; the no-solution branches set them to NaN.
    double dist = Math.Sqrt(dx * dx + dy * dy);

    // See how many solutions there are.
    if (dist > radius0 + radius1)
    {
        // No solutions, the circles are too far apart.
        intersection1 = new PointF(float.NaN, float.NaN);
        intersection2 = new PointF(float.NaN, float.NaN);           
        return 0;
    }
    else if (dist < Math.Abs(radius0 - radius1))
    {
        // No solutions, one circle contains the other.
        intersection1 = new PointF(float.NaN, float.NaN);
        intersection2 = new PointF(float.NaN, float.NaN);  
        return 0;
    }
    else if ((dist == 0) && (radius0 == radius1))
    {
        // No solutions, the circles coincide.
        intersection1 = new PointF(float.NaN, float.NaN);
        intersection2 = new PointF(float.NaN, float.NaN); 
        // The coincidence test follows the containment test. Equal centres with different radii
        // are caught as containment, so the general branch never divides by dist = 0.
        return 0;
    }
    else
    {
        // Find a and h.
        double a = (radius0 * radius0 -
            radius1 * radius1 + dist * dist) / (2 * dist);
        // a is the distance from centre 0 to the midpoint of the common chord, along the centre
        // line, and h is half the chord. Example: (0,0) r=5 and (8,0) r=5 give a=4 and h=3.
        double h = Math.Sqrt(radius0 * radius0 - a * a);

        // Find P2.
        double cx2 = cx0 + a * (cx1 - cx0) / dist;
        // P2 is the chord midpoint, (4,0) in the example.
        double cy2 = cy0 + a * (cy1 - cy0) / dist;

        // Get the points P3.
        intersection1 = new PointF(
            (float)(cx2 + h * (cy1 - cy0) / dist),
            (float)(cy2 - h * (cx1 - cx0) / dist));
        // The points are offset ±h perpendicular to the centre line. In the example, intersection1
        // is (4,-3) and intersection2 is (4,3).
        intersection2 = new PointF(
            (float)(cx2 - h * (cy1 - cy0) / dist),
            (float)(cy2 + h * (cx1 - cx0) / dist));
                       
        // See if we have 1 or 2 solutions.
        if (dist == radius0 + radius1) return 1;
        return 2;
    }
}


/// <summary>
/// This double-precision version writes the shared intersection1 and intersection2 fields and
/// follows the same case order and formulas as the float version above.
/// </summary>
private static int CircleCircleIntersection2D(
	double cx1, double cy1, double radius1,
	double cx2, double cy2, double radius2)
{
	// Find the distance between the centers.
	double dx = cx1 - cx2;
	double dy = cy1 - cy2;
	// Example: centres (0,0) and (6,0), both radius 3: dist=6 equals the radius sum, so a=3, h=0,
	// and both points are (3,0) with a return of 1.
	double dist = Math.Sqrt(dx * dx + dy * dy);

	// See how many solutions there are.
	if (dist > radius1 + radius2)
	
	{
		// No solutions, the circles are too far apart.
		intersection1 = new PointF(float.NaN, float.NaN);
		intersection2 = new PointF(float.NaN, float.NaN);
		return 0;
	}
	else if (dist < Math.Abs(radius1 - radius2))
	{
		// No solutions, one circle contains the other.
		intersection1 = new PointF(float.NaN, float.NaN);
		intersection2 = new PointF(float.NaN, float.NaN);
		return 0;
	}
	else if ((dist == 0) && (radius1 == radius2))
	{
		// No solutions, the circles coincide.
		intersection1 = new PointF(float.NaN, float.NaN);
		intersection2 = new PointF(float.NaN, float.NaN);
		return 0;
	}
	else
	{
		// Find a and h.
		double a = (radius1 * radius1 -
			radius2 * radius2 + dist * dist) / (2 * dist);
		double h = Math.Sqrt(radius1 * radius1 - a * a);

		// Find P2.
		double cx = cx1 + a * (cx2 - cx1) / dist;
		double cy = cy1 + a * (cy2 - cy1) / dist;

		// Get the points P3.
		intersection1 = new PointF(
			(float)(cx + h * (cy2 - cy1) / dist),
			(float)(cy - h * (cx2 - cx1) / dist));
		intersection2 = new PointF(
			(float)(cx - h * (cy2 - cy1) / dist),
			(float)(cy + h * (cx2 - cx1) / dist));

		// See if we have 1 or 2 solutions.
		if (dist == radius1 + radius2) return 1;
		return 2;
	}
}
#endregion

#region "Move out of origin"
		/// <summary>
		/// Rounds each joint's X, Y and Z to the class's rounding decimal places and writes them
		/// back. Joints are indexed from 1 to the joint count. Math.Round(double,int) rounds
		/// midpoints to even by default.
		/// </summary>
		public static void RoundNodes()
		{
			int i;

			for (i = 1; i <= StructuralModelAnalysisBridge.GetJointCount(); i++)
			{
				double Xr = Math.Round(StructuralModelAnalysisBridge.GetX(i), rounding);
				double Yr = Math.Round(StructuralModelAnalysisBridge.GetY(i), rounding);
				double Zr = Math.Round(StructuralModelAnalysisBridge.GetZ(i), rounding);
				StructuralModelAnalysisBridge.SetCoordinates(i, Xr, Yr, Zr);
			}
		}

		/// <summary>
		/// Applies the same per-joint rounding of X, Y and Z as RoundNodes.
		/// </summary>
		public static void RoundNodesLevels()
		{
			int i;

			for (i = 1; i <= StructuralModelAnalysisBridge.GetJointCount(); i++)
			{
				double Xr = Math.Round(StructuralModelAnalysisBridge.GetX(i), rounding);
				double Yr = Math.Round(StructuralModelAnalysisBridge.GetY(i), rounding);
				double Zr = Math.Round(StructuralModelAnalysisBridge.GetZ(i), rounding);
				StructuralModelAnalysisBridge.SetCoordinates(i, Xr, Yr, Zr);
			}
		}

/// <summary>
/// Only shells of type 1 are checked. If any joint's Z differs from the first joint's by more than
/// 0.001, the shell becomes type 2. Shells that are already type 2 are never set back here.
/// </summary>
private static void RefreshShellLegacyTypeFromGeometry(int shellIndex)
{
    if (shellIndex <= 0)
        return;

    var shellType = StructuralModelAnalysisBridge.GetShellType(shellIndex);
    if (shellType != 1)
        return;

    int pointCount = StructuralModelAnalysisBridge.GetShellPointNumbers(shellIndex);
    if (pointCount < 2)
        return;

    double firstZ = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetShellJointNo(shellIndex, 1));
    for (int i = 2; i <= pointCount; i++)
    {
        double otherZ = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetShellJointNo(shellIndex, i));
        if (Math.Abs(otherZ - firstZ) > 0.001)
        {
            StructuralModelAnalysisBridge.SetShellType(shellIndex, 2);
            return;
        }
    }
}

/// <summary>
/// Moves joint i to (X,Y,Z). If another joint already sits there, elements are reattached to it. If
/// only some connected elements are selected, just those are detached. Afterwards, connectivity is
/// refreshed and all frames and shells are recomputed and committed.
/// </summary>
public static void MoveNode(int i, double X, double Y, double Z)
{
    var mainForm = MainForm.TryGetMainForm();
    int anfra, N, ikona, J;

    ikona = 0;
    anfra = 0;
    // Counts the frames and shells at joint i whose selection state is 5.
    for (J = 1; J <= StructuralModelAnalysisBridge.GetBeamConnectionCount(i); J++)
    {
        int beamIndex = StructuralModelAnalysisBridge.GetConnectedFrameIndex(i, J);
        if (StructuralModelAnalysisBridge.GetFrameSelected(beamIndex) == 5) anfra++;
    }

    for (J = 1; J <= StructuralModelAnalysisBridge.GetShellConnectionCount(i); J++)
    {
        int shellIndexAtJoint = StructuralModelAnalysisBridge.GetConnectedShellIndex(i, J);
        if (StructuralModelAnalysisBridge.GetShellSelected(shellIndexAtJoint) == 5) anfra++;
    }

    // ikona becomes 1 when some, but not all, connected elements are selected, meaning the joint
    // must be split. Example: 3 frames, 1 selected gives anfra=1, so ikona=1. With none or all
    // selected, the joint is handled as a whole.
    if (anfra != 0 & anfra != StructuralModelAnalysisBridge.GetBeamConnectionCount(i) + StructuralModelAnalysisBridge.GetShellConnectionCount(i)) ikona = 1;

    N = 0;
    // Finds the first joint within 0.001 of the target on each axis, or leaves N=0 if there is
    // none. Joint i is included in the search, so a target at its current position gives N=i.
    for (J = 1; J <= StructuralModelAnalysisBridge.GetJointCount(); J++)
    {
        double CurX = StructuralModelAnalysisBridge.GetX(J);
        double CurY = StructuralModelAnalysisBridge.GetY(J);
        double CurZ = StructuralModelAnalysisBridge.GetZ(J);

        if (System.Math.Abs(CurX - X) <= 0.001 && System.Math.Abs(CurY - Y) <= 0.001 && System.Math.Abs(CurZ - Z) <= 0.001)
        {
            N = J;
            break;
        }
    }

    if (ikona == 0)
    {
        if (N == 0)
        {
            // No joint occupies the target, so joint i itself is moved.
            StructuralModelAnalysisBridge.SetCoordinates(i, X, Y, Z);
        }
        else
        {
            // The target is occupied, so every frame end and shell vertex that used i is
            // redirected to N. Joint i keeps its old coordinates.
            for (J = 1; J <= StructuralModelAnalysisBridge.GetFrameCount(); J++)
            {
                if (StructuralModelAnalysisBridge.GetFrameFirstJoint(J) == i) StructuralModelAnalysisBridge.SetFrameFirstJoint(J, N);
                if (StructuralModelAnalysisBridge.GetFrameSecondJoint(J) == i) StructuralModelAnalysisBridge.SetFrameSecondJoint(J, N);
            }
            for (J = 1; J <= StructuralModelAnalysisBridge.GetShellCount(); J++)
            {
                for (var jj = 1; jj <= StructuralModelAnalysisBridge.GetShellPointNumbers(J); jj++) if (StructuralModelAnalysisBridge.GetShellJointNo(J, jj) == i) StructuralModelAnalysisBridge.SetShellJointNo(J, jj, N);
            }
        }
    }
    else
    {
        if (N == 0)
        {
            int createdJoint;
            // A new joint is created at the target, copying i's assignments. If creation fails,
            // the method returns before any connectivity refresh or recomputation.
            if (!StructuralModelMutationService.TryCreateJointCopyingAssignments(X, Y, Z, i, out createdJoint)) return;

            // Only selected elements (state 5) are moved onto the new joint; unselected ones stay
            // on i.
            for (J = 1; J <= StructuralModelAnalysisBridge.GetFrameCount(); J++)
            {
                    if (StructuralModelAnalysisBridge.GetFrameSelected(J) == 5)
                    {
                        if (StructuralModelAnalysisBridge.GetFrameFirstJoint(J) == i) StructuralModelAnalysisBridge.SetFrameFirstJoint(J, createdJoint);
                        if (StructuralModelAnalysisBridge.GetFrameSecondJoint(J) == i) StructuralModelAnalysisBridge.SetFrameSecondJoint(J, createdJoint);
                    }
            }
            for (J = 1; J <= StructuralModelAnalysisBridge.GetShellCount(); J++)
            {
                if (StructuralModelAnalysisBridge.GetShellSelected(J) == 5)
                {
                    for (var jj = 1; jj <= StructuralModelAnalysisBridge.GetShellPointNumbers(J); jj++) if (StructuralModelAnalysisBridge.GetShellJointNo(J, jj) == i) StructuralModelAnalysisBridge.SetShellJointNo(J, jj, createdJoint);
                }
            }
        }
        else
        {
            // The target is occupied, so only the selected elements are reattached to N.
            for (J = 1; J <= StructuralModelAnalysisBridge.GetFrameCount(); J++)
            {
                if (StructuralModelAnalysisBridge.GetFrameSelected(J) == 5)
                {
                    if (StructuralModelAnalysisBridge.GetFrameFirstJoint(J) == i) StructuralModelAnalysisBridge.SetFrameFirstJoint(J, N);
                    if (StructuralModelAnalysisBridge.GetFrameSecondJoint(J) == i) StructuralModelAnalysisBridge.SetFrameSecondJoint(J, N);
                }
            }
            for (J = 1; J <= StructuralModelAnalysisBridge.GetShellCount(); J++)
            {
                if (StructuralModelAnalysisBridge.GetShellSelected(J) == 5)
                {
                    for (var jj = 1; jj <= StructuralModelAnalysisBridge.GetShellPointNumbers(J); jj++) if (StructuralModelAnalysisBridge.GetShellJointNo(J, jj) == i) StructuralModelAnalysisBridge.SetShellJointNo(J, jj, N);
                }
            }
        }
    }

    // Connection lists are refreshed once, after all joint references have been changed.
    Form1Modules.GetJointsConnectionsFrames();
    Form1Modules.GetJointsConnectionsShells();

    // The moved joint is committed in the plain move case, and both N and i in the merge cases. In
    // the new-joint split case, no joint is committed here.
    if (N == 0 && ikona == 0) StructuralModelMutationService.CommitJoint(i);
    else if (N != 0)
    {
        StructuralModelMutationService.CommitJoint(N);
        StructuralModelMutationService.CommitJoint(i);
    }

    // IR is fixed at 1, so the recomputation block always runs.
    int IR = 1;
    if (IR == 1)
    {
        // Every frame is recomputed, not only those touching joint i; indices rejected by
        // TryGetFrame are skipped.
        for (int idx = 1; idx <= StructuralModelAnalysisBridge.GetFrameCount(); idx++)
        {
            if (!StructuralModelAnalysisBridge.TryGetFrame(idx, out var beam)) continue;
            int jh = StructuralModelAnalysisBridge.GetFrameFirstJoint(idx);
            int jh1 = StructuralModelAnalysisBridge.GetFrameSecondJoint(idx);
            double XXr = StructuralModelAnalysisBridge.GetX(jh);
            double YXr = StructuralModelAnalysisBridge.GetY(jh);
            double ZXr = StructuralModelAnalysisBridge.GetZ(jh);
            double XXr2 = StructuralModelAnalysisBridge.GetX(jh1);
            double YXr2 = StructuralModelAnalysisBridge.GetY(jh1);
            double ZXr2 = StructuralModelAnalysisBridge.GetZ(jh1);

            StructuralModelAnalysisBridge.SetFrameLength(idx, Length3D(XXr, YXr, ZXr, XXr2, YXr2, ZXr2));

            // Legacy type is 1 when both ends share Z within 0.001, 2 when X and Y both match, and
            // 3 otherwise. Examples: (0,0,0)-(4,0,0) gives 1, (0,0,0)-(0,0,3) gives 2, and
            // (0,0,0)-(4,0,3) gives 3.
            if (System.Math.Abs(ZXr - ZXr2) < 0.001)
            {
                StructuralModelAnalysisBridge.SetFrameLegacyType(idx, 1);
            }
            else
            {
                if (System.Math.Abs(XXr - XXr2) <= 0.001 & System.Math.Abs(YXr - YXr2) <= 0.001)
                {
                    StructuralModelAnalysisBridge.SetFrameLegacyType(idx, 2);
                }
                else
                {
                    StructuralModelAnalysisBridge.SetFrameLegacyType(idx, 3);
                }
            }

            // The local axis is recalculated after the length and type are updated, and before the
            // frame is committed.
            CalculateFrameLocalAxis(idx, 0);
            StructuralModelMutationService.CommitFrame(idx);
        }

        for (int Ik = 1; Ik <= StructuralModelAnalysisBridge.GetShellCount(); Ik++)
        {
            // The shell type is refreshed before its properties are calculated, and each shell is
            // committed afterwards.
            RefreshShellLegacyTypeFromGeometry(Ik);
            CalculatePropertiesShell(Ik);
            StructuralModelMutationService.CommitShell(Ik);
        }
    }
}

#endregion

}
}
