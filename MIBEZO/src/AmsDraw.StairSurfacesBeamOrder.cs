/*
 * Builds stair geometry for drawing and prepares frame members for ordering. For one stair, the
 * local-axis routine walks the stair's point polyline and stores three axis arrows per segment in
 * its StairElement. The surface routines turn each segment's four sub-points into quads appended
 * to the shared SurfaceStair arrays. The full rebuild resets the count first, while a single-stair
 * rebuild can first compact out that stair's old quads. The joint helpers compare joints by
 * coordinates within a tolerance and measure how far two frames meeting at a joint bend away from
 * a straight line. OrderBeams deletes Jaez entries of type 1 (type 0 is promoted to 1 first), runs
 * OrderSingleBeams for every level and frame while all frames are selected, then deselects them
 * and flags the file as changed.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Core.Model;
using ETABSv1;
namespace MIBEZO
{
    /// <summary>
    /// Stair, and beam/column axis-sorting helpers shared by the AmsDraw partial class.
    /// </summary>
    public partial class AmsDraw
    {
        /// <summary>
        /// For each segment j (point j to point j+1) of stair i, writes three arrows from the
        /// segment midpoint into AxisX1..AxisZ2 at rows 1, 2 and 3. Row 1 runs along the segment,
        /// row 2 is normal to it in its vertical plane, and row 3 is their cross product. Each
        /// arrow is one unit long. Example: the segment (0,0,0)→(2,0,0) gives midpoint (1,0,0) and
        /// arrow ends (2,0,0), (1,0,1) and (1,-1,0).
        /// </summary>
        public static void CalculateStairLocalAxis(int i)
        {
		Form Form = MainForm.TryGetMainForm();
		// Segment j is stored at column j, so the columns run from 1 to PointNumbers-1.
		for ( int NOPoint0 = ((MainForm)Form).StairElement[i].PointNumbers, j = 1 ; j < NOPoint0 ; j++ )
		{
		int j0 = j, j1 = j + 1 ; 
		double xus = 0, yus = 0, zus = 0 ;
		double x1 = ((MainForm)Form).StairElement[i].PointXR[j0] ;
		double y1 = ((MainForm)Form).StairElement[i].PointYR[j0] ;
		double z1 = ((MainForm)Form).StairElement[i].PointZR[j0] ;
		double x2 = ((MainForm)Form).StairElement[i].PointXR[j1] ;
		double y2 = ((MainForm)Form).StairElement[i].PointYR[j1] ;
		double z2 = ((MainForm)Form).StairElement[i].PointZR[j1] ;
		double length = Math.Sqrt ( Math.Pow ( x1 - x2 , 2 ) + Math.Pow ( y1 - y2 , 2 ) + Math.Pow ( z1 - z2 , 2 ) ) ;
		double SecteB0 = 0, SecteD0 = 0 ;
		StructuralStairSection ss_stair0;
		// Depth and width stay 0 when the section is not found; a zero depth then selects the
		// direct formula for axis 2 below.
		if (StairSectionStoreAccess.TryGet(((MainForm)Form).StairElement[i].Section, out ss_stair0) && ss_stair0 != null) { SecteD0 = ss_stair0.D / ( 100 * 1000000 ) ; SecteB0 = ss_stair0.B / ( 100 * 1000000 ) ; }
		double P11X0 = ( x1 + x2 ) / 2 ;
		double P11Y0 = ( y1 + y2 ) / 2 ;
		double P11Z0 = ( z1 + z2 ) / 2 ;
		double P12X0 = 0 , P12Y0 = 0 , P12Z0 = 0 ;
		// Axis 1 end is the midpoint plus the segment direction divided by its length, which is a
		// unit step toward point j+1.
		P12X0 = P11X0 + ( 1 / length ) * ( x2 - x1 ) ;
		P12Y0 = P11Y0 + ( 1 / length ) * ( y2 - y1 ) ;
		P12Z0 = P11Z0 + ( 1 / length ) * ( z2 - z1 ) ;
		((MainForm)Form).StairElement[i].AxisX1[1,j] = P11X0 ; ((MainForm)Form).StairElement[i].AxisY1[1,j] = P11Y0 ; ((MainForm)Form).StairElement[i].AxisZ1[1,j] = P11Z0 ;
		((MainForm)Form).StairElement[i].AxisX2[1,j] = P12X0 ; ((MainForm)Form).StairElement[i].AxisY2[1,j] = P12Y0 ; ((MainForm)Form).StairElement[i].AxisZ2[1,j] = P12Z0 ;
		// The angles are taken from the vector point j+1 → point j. alfa10 is its plan bearing and
		// alfa30 its slope above the horizontal; both feed the corner offsets below.
		double rx1 = x1 - x2 ;
		double ry1 = y1 - y2 ;
		double rz1 = z1 - z2 ;
		double rr1 = Math.Sqrt ( Math.Pow ( rx1 , 2 ) + Math.Pow ( ry1 , 2 ) ) ;
		double alfa10 = Math.Atan2 ( ry1 , rx1 ) ;
		double alfa30 = Math.Atan2 ( rz1 , rr1 ) ;
		double r0 = Math.Sqrt ( Math.Pow ( SecteD0 / 2 , 2 ) + Math.Pow ( SecteB0 / 2 , 2 ) ) ;
		double P21X0 = x1 , P21Y0 = y1 , P21Z0 = z1 ;
		double P211X0 = 0 , P211Y0 = 0 , P211Z0 = 0 ;
		// Builds four section corners: I0 1 and 2 at point j, 3 and 4 at point j+1. Odd and even
		// corners sit half the width on opposite sides and half the depth along the same normal,
		// and their coordinates are summed into xus/yus/zus.
		for ( int I0 = 1 ; I0 <= 4 ; I0++ )
		{
		if ( I0 > 2 )
		{ P21X0 = x2 ; P21Y0 = y2 ; P21Z0 = z2 ; }
		if ( I0 == 1 || I0 == 3 )
		{
		P211X0 = P21X0 - (SecteB0/2) * Math.Sin(alfa10) - (SecteD0/2 )* Math.Sin(alfa30) * Math.Cos(alfa10) ;
		P211Y0 = P21Y0 + (SecteB0/2 )* Math.Cos(alfa10) - (SecteD0/2 )* Math.Sin(alfa30) * Math.Sin(alfa10) ;
		P211Z0 = P21Z0 + (SecteD0/2) * Math.Cos(alfa30) ;
		xus = xus + P211X0 ;
		yus = yus + P211Y0 ;
		zus = zus + P211Z0 ;
		}
		if ( I0 == 2 || I0 == 4 )
		{
		P211X0 = P21X0 + (SecteB0/2) * Math.Sin(alfa10) - (SecteD0/2) * Math.Sin(alfa30) * Math.Cos(alfa10) ;
		P211Y0 = P21Y0 - (SecteB0/2 )* Math.Cos(alfa10) - (SecteD0/2 )* Math.Sin(alfa30) * Math.Sin(alfa10) ;
		P211Z0 = P21Z0 + (SecteD0/2 )* Math.Cos(alfa30) ;
		xus = xus + P211X0 ;
		yus = yus + P211Y0 ;
		zus = zus + P211Z0 ;
		}
		}
		// Averaging the four corners cancels the ±B/2 lateral terms. This leaves midpoint +
		// (D/2)·(−sin a3·cos a1, −sin a3·sin a1, cos a3), so the distance from the midpoint is
		// D/2.
		xus = xus / 4 ;
		yus = yus / 4 ;
		zus = zus / 4 ;
		length = Math.Sqrt ( Math.Pow ( xus - P11X0 , 2 ) + Math.Pow ( yus - P11Y0 , 2 ) + Math.Pow ( zus - P11Z0 , 2 ) ) ;
		// With zero depth the average equals the midpoint, so the same normal is written directly
		// with length 1 instead of dividing by a zero distance.
		if ( SecteD0 == 0 )
		{ xus = P11X0 - Math.Sin(alfa30) * Math.Cos(alfa10) ; yus = P11Y0 - Math.Sin(alfa30) * Math.Sin(alfa10) ; zus = P11Z0 + Math.Cos(alfa30) ; length = 1 ; }
		P12X0 = P11X0 + ( 1 / length ) * (  xus - P11X0 ) ;
		P12Y0 = P11Y0 + ( 1 / length ) * ( yus - P11Y0 ) ;
		P12Z0 = P11Z0 + ( 1 / length ) * ( zus - P11Z0 ) ;
		
		((MainForm)Form).StairElement[i].AxisX1[2,j] = P11X0 ; ((MainForm)Form).StairElement[i].AxisY1[2,j] = P11Y0 ; ((MainForm)Form).StairElement[i].AxisZ1[2,j] = P11Z0 ;
		((MainForm)Form).StairElement[i].AxisX2[2,j] = P12X0 ; ((MainForm)Form).StairElement[i].AxisY2[2,j] = P12Y0 ; ((MainForm)Form).StairElement[i].AxisZ2[2,j] = P12Z0 ;
		
		// Axis 3 is the cross product of (axis-1 end − midpoint) and (axis-2 end − midpoint). It
		// is read back from the arrays just written, so rows 1 and 2 must be stored first.
		double x11 , y11 , z11 , x21 , y21 , z21 , x22 , y22 , z22 , x221 , x211 , y221 , y211 , z221 , z211 , xx1 , yy1 , zz1 , dd1 , ddd0 ;
		x11 = ((MainForm)Form).StairElement[i].AxisX1[1,j] ; y11 = ((MainForm)Form).StairElement[i].AxisY1[1,j] ; z11 = ((MainForm)Form).StairElement[i].AxisZ1[1,j] ;
		x21 = ((MainForm)Form).StairElement[i].AxisX2[1,j] ; y21 = ((MainForm)Form).StairElement[i].AxisY2[1,j] ; z21 = ((MainForm)Form).StairElement[i].AxisZ2[1,j] ;
		x22 = ((MainForm)Form).StairElement[i].AxisX2[2,j] ; y22 = ((MainForm)Form).StairElement[i].AxisY2[2,j] ; z22 = ((MainForm)Form).StairElement[i].AxisZ2[2,j] ;
		x221 = x21 - x11 ; x211 = x22 - x11 ;
		y221 = y21 - y11 ; y211 = y22 - y11 ;
		z221 = z21 - z11 ; z211 = z22 - z11 ;
		xx1 = y221 * z211 - z221 * y211 ;
		yy1 = z221 * x211 - x221 * z211 ;
		zz1 = x221 * y211 - y221 * x211 ;
		dd1 = -xx1 * x11 - yy1 * y11 - zz1 * z11 ;
		// Scales the cross product to unit length; the two inputs are unit vectors, so this only
		// guards against rounding.
		ddd0 = 1 / Math.Sqrt ( Math.Pow ( xx1 , 2 ) + Math.Pow ( yy1 , 2 ) + Math.Pow ( zz1 , 2 ) ) ;
		P12X0 = P11X0 + xx1 * ddd0 ;
		P12Y0 = P11Y0 + yy1 * ddd0 ;
		P12Z0 = P11Z0 + zz1 * ddd0 ;
		((MainForm)Form).StairElement[i].AxisX1[3,j] = P11X0 ; ((MainForm)Form).StairElement[i].AxisY1[3,j] = P11Y0 ; ((MainForm)Form).StairElement[i].AxisZ1[3,j] = P11Z0 ;
		((MainForm)Form).StairElement[i].AxisX2[3,j] = P12X0 ; ((MainForm)Form).StairElement[i].AxisY2[3,j] = P12Y0 ; ((MainForm)Form).StairElement[i].AxisZ2[3,j] = P12Z0 ;
		}
        }
		/// <summary>
		/// Resets the face count to 0 and appends the faces of every stair 1..Stair.Number with
		/// hala 0. No per-stair removal is needed because the arrays are rebuilt from the start.
		/// </summary>
		public static void MakeAllSurfaceStairs()
	       {
		 	SurfaceStair.Number = 0;
	       	for ( int i = 1 ; i <= Stair.Number ; i++ )
	       		MakeSurfaceStairs(i,0);
	       }

	       /// <summary>
	       /// True when each active stair has cached high-res face rows (e.g. missing after file-read misalignment).
	       /// </summary>
	       public static bool SurfaceStairCacheCoversAllStairs()
	       {
		 	// With no stairs, an empty face list counts as covered; with stairs but no faces, it
		 	// does not.
		 	if (Stair.Number <= 0) return true;
		 	if (SurfaceStair.Number <= 0) return false;
		 	// Coverage here means only that the model store's face count equals
		 	// SurfaceStair.Number; which stair each face belongs to is not checked.
		 	return StructuralModelStore.Instance.Model.SurfaceStairFaces.Count == SurfaceStair.Number;
	       }
        /// <summary>
        /// Appends quads for one stair to the SurfaceStair arrays, tagging each with InStair =
        /// stair index and Visible = 0. Out-of-range indices return with nothing changed. With hala
        /// 1, the stair's old quads are removed first, so calling it again does not duplicate them.
        /// </summary>
        public static void MakeSurfaceStairs(int SelectedStair,int hala)
        {
		Form Form = MainForm.TryGetMainForm();
		int selectedStair = SelectedStair;
		if (selectedStair < 1 || selectedStair > Stair.Number) return;
		if ( hala == 1 )
		{ RemoveSurfaceFacesForStair(selectedStair); hala = 0 ; }
		int NoSurfaceStair = 0 ;
		int NOPoint = ((MainForm)Form).StairElement[selectedStair].PointNumbers ;
		int jj = 4 ;
		for (int i = 1; i < NOPoint; i++)
                {
                // A segment whose end heights differ by more than 0.05 gets no top quad; the
                // flat-segment test is applied to the raw Z values.
                bool midpointOffsetStep = Math.Abs(((MainForm)Form).StairElement[selectedStair].PointZR[i] - ((MainForm)Form).StairElement[selectedStair].PointZR[i + 1]) > 0.05;
		double SecteD = 0 ;
		StructuralStairSection ss_stair;
		if (StairSectionStoreAccess.TryGet(((MainForm)Form).StairElement[selectedStair].Section, out ss_stair) && ss_stair != null) SecteD = ss_stair.D ;
		// A negative depth is clamped to 0, which makes the bottom quad coincide with the top.
		if ( SecteD < 0 ) SecteD = 0 ;
		// The arrays are 1-based and use only indices 1..4 of their jj+2 slots.
		double[] x = new double [ jj + 2 ] ;
		double[] y = new double [ jj + 2 ] ;
		double[] z = new double [ jj + 2 ] ;
		double[] xx = new double [ jj + 2 ] ;
		double[] yy = new double [ jj + 2 ] ;
		double[] zz = new double [ jj + 2 ] ;
		for (int j = 1 ; j <= jj ; j++)
		{
		x[j] = ((MainForm)Form).StairElement[selectedStair].PointX3dsubR[i,j] ;
		y[j] = ((MainForm)Form).StairElement[selectedStair].PointY3dsubR[i,j] ;
		z[j] = ((MainForm)Form).StairElement[selectedStair].PointZ3dsubR[i,j] ;
		xx[j] = x[j] ;
		yy[j] = y[j] ;
		// The bottom ring is the top ring shifted straight down by the raw section depth; the X
		// and Y values are unchanged.
		zz[j] = ( z[j] - SecteD ) ;
		}
		if ( midpointOffsetStep == false )
		{
		++SurfaceStair.Number ;
		NoSurfaceStair = SurfaceStair.Number ;
		SurfaceStair.InStair[NoSurfaceStair] = selectedStair ;
		SurfaceStair.Visible[NoSurfaceStair] = 0 ;
		for ( int j = 1 ; j <= jj ; j++ )
		{
		SurfaceStair.XReal[NoSurfaceStair,j] = x[j] ;
		SurfaceStair.YReal[NoSurfaceStair,j] = y[j] ;
		SurfaceStair.ZReal[NoSurfaceStair,j] = z[j] ;
		}
		SurfaceStair.PointNumbers[NoSurfaceStair] = jj ;
		}
		// The bottom quad is appended for every segment, stepped or not.
		++SurfaceStair.Number ;
		NoSurfaceStair = SurfaceStair.Number ;
		SurfaceStair.InStair[NoSurfaceStair] = selectedStair ;
		SurfaceStair.Visible[NoSurfaceStair] = 0 ;
		SurfaceStair.XReal[NoSurfaceStair,1] = xx[1] ; SurfaceStair.YReal[NoSurfaceStair,1] = yy[1] ; SurfaceStair.ZReal[NoSurfaceStair,1] = zz[1] ;
		SurfaceStair.XReal[NoSurfaceStair,2] = xx[2] ; SurfaceStair.YReal[NoSurfaceStair,2] = yy[2] ; SurfaceStair.ZReal[NoSurfaceStair,2] = zz[2] ; 
		SurfaceStair.XReal[NoSurfaceStair,3] = xx[3] ; SurfaceStair.YReal[NoSurfaceStair,3] = yy[3] ; SurfaceStair.ZReal[NoSurfaceStair,3] = zz[3] ; 
		SurfaceStair.XReal[NoSurfaceStair,4] = xx[4] ; SurfaceStair.YReal[NoSurfaceStair,4] = yy[4] ; SurfaceStair.ZReal[NoSurfaceStair,4] = zz[4] ;
		SurfaceStair.PointNumbers[NoSurfaceStair] = jj ;
		// Side quads join top edge j→j+1 to the matching bottom edge. Edge 4 appears only on the
		// first segment and edge 2 only on the last. With 3 points, segment 1 gets edges 1, 3 and
		// 4 and segment 2 gets edges 1, 2 and 3. A single segment gets all four, closing the box.
		bool skipTread = i > 1;
		bool skipRiser = i < NOPoint - 1;
		for (int j = 1 ; j <= jj ; j++)
		{
		if ( j == 4 && skipTread ) {}
		else if ( j == 2 && skipRiser ) {}
		else
		{
		// Edge 4 wraps back to corner 1.
		int ii = j < jj ? j + 1 : 1;
		++SurfaceStair.Number ;
		NoSurfaceStair = SurfaceStair.Number ;
		SurfaceStair.InStair[NoSurfaceStair] = selectedStair ;
		SurfaceStair.Visible[NoSurfaceStair] = 0 ;
		// Corner order is top j, top ii, bottom ii, bottom j, so each side quad is traversed as a
		// closed loop.
		SurfaceStair.XReal[NoSurfaceStair,1] = x[j] ; SurfaceStair.YReal[NoSurfaceStair,1] = y[j] ; SurfaceStair.ZReal[NoSurfaceStair,1] = z[j] ;
		SurfaceStair.XReal[NoSurfaceStair,2] = x[ii] ; SurfaceStair.YReal[NoSurfaceStair,2] = y[ii] ; SurfaceStair.ZReal[NoSurfaceStair,2] = z[ii] ;
		SurfaceStair.XReal[NoSurfaceStair,3] = xx[ii] ; SurfaceStair.YReal[NoSurfaceStair,3] = yy[ii] ; SurfaceStair.ZReal[NoSurfaceStair,3] = zz[ii] ; 
		SurfaceStair.XReal[NoSurfaceStair,4] = xx[j] ; SurfaceStair.YReal[NoSurfaceStair,4] = yy[j] ; SurfaceStair.ZReal[NoSurfaceStair,4] = zz[j] ; 
		SurfaceStair.PointNumbers[NoSurfaceStair] = jj ;
		}
		}
		}
        }

		/// <summary>Removes surface quads for one stair and compacts SurfaceStair arrays without clearing other stairs.</summary>
		private static void RemoveSurfaceFacesForStair(int stairIndex)
		{
			// Compacts the arrays in place and keeps the order of the faces that remain. Example:
			// owners [1,2,1,3] with stair 1 removed become [2,3] and the count becomes 2. Slots
			// beyond the new count are left as they were.
			if (stairIndex < 1 || SurfaceStair.Number < 1) return;

			// write trails read; rows are copied only once a removed row has opened a gap.
			int write = 0;
			for (int read = 1; read <= SurfaceStair.Number; read++)
			{
				if (SurfaceStair.InStair[read] == stairIndex) continue;
				write++;
				if (write != read)
				{
					SurfaceStair.InStair[write] = SurfaceStair.InStair[read];
					SurfaceStair.PointNumbers[write] = SurfaceStair.PointNumbers[read];
					SurfaceStair.Visible[write] = SurfaceStair.Visible[read];
					int pn = SurfaceStair.PointNumbers[read];
					// A non-positive corner count is treated as 4 so that quad corners are still
					// copied.
					if (pn < 1) pn = 4;
					for (int p = 1; p <= pn; p++)
					{
						SurfaceStair.XReal[write, p] = SurfaceStair.XReal[read, p];
						SurfaceStair.YReal[write, p] = SurfaceStair.YReal[read, p];
						SurfaceStair.ZReal[write, p] = SurfaceStair.ZReal[read, p];
					}
				}
			}

			SurfaceStair.Number = write;
		}
    private static bool JointsCoincide(int jointA, int jointB, double tolerance = 0.01)
    {
        // Non-positive joint ids never match; an identical id matches without a coordinate lookup.
        if (jointA <= 0 || jointB <= 0) return false;
        if (jointA == jointB) return true;
        // All three coordinate differences must be within the tolerance (inclusive) for a match.
        return Math.Abs(StructuralModelAnalysisBridge.GetX(jointA) - StructuralModelAnalysisBridge.GetX(jointB)) <= tolerance &&
               Math.Abs(StructuralModelAnalysisBridge.GetY(jointA) - StructuralModelAnalysisBridge.GetY(jointB)) <= tolerance &&
               Math.Abs(StructuralModelAnalysisBridge.GetZ(jointA) - StructuralModelAnalysisBridge.GetZ(jointB)) <= tolerance;
    }

    /// <summary>Direction vector from <paramref name="jointId"/> toward the frame's other end.</summary>
    private static void GetFrameDirectionFromJoint(int jointId, int frameIndex, out double dx, out double dy, out double dz)
    {
        int j1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(frameIndex);
        int j2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(frameIndex);
        // When jointId is at the frame's first end, the vector runs first → second. In every other
        // case jointId is assumed to be the second end and the vector is reversed. The result is
        // not normalized.
        if (JointsCoincide(j1, jointId, 0.01))
        {
            dx = StructuralModelAnalysisBridge.GetX(j2) - StructuralModelAnalysisBridge.GetX(j1);
            dy = StructuralModelAnalysisBridge.GetY(j2) - StructuralModelAnalysisBridge.GetY(j1);
            dz = StructuralModelAnalysisBridge.GetZ(j2) - StructuralModelAnalysisBridge.GetZ(j1);
        }
        else
        {
            dx = StructuralModelAnalysisBridge.GetX(j1) - StructuralModelAnalysisBridge.GetX(j2);
            dy = StructuralModelAnalysisBridge.GetY(j1) - StructuralModelAnalysisBridge.GetY(j2);
            dz = StructuralModelAnalysisBridge.GetZ(j1) - StructuralModelAnalysisBridge.GetZ(j2);
        }
    }

    private static bool AreBeamsStraightAtJoint(int sharedJoint, int frameOnChain, int candidateFrame, double maxBendRad)
    {
        // Both vectors point away from the shared joint, so a straight continuation gives dot −1,
        // an angle of π and a bend of 0. A right-angle corner gives dot 0 and a bend of π/2.
        GetFrameDirectionFromJoint(sharedJoint, frameOnChain, out double ux, out double uy, out double uz);
        GetFrameDirectionFromJoint(sharedJoint, candidateFrame, out double vx, out double vy, out double vz);
        double lenU = Math.Sqrt(ux * ux + uy * uy + uz * uz);
        double lenV = Math.Sqrt(vx * vx + vy * vy + vz * vz);
        // A zero-length frame has no direction and is reported as not straight.
        if (lenU <= 1e-9 || lenV <= 1e-9) return false;
        ux /= lenU; uy /= lenU; uz /= lenU;
        vx /= lenV; vy /= lenV; vz /= lenV;
        // The dot product is clamped to [−1,1] so that rounding cannot push Acos outside its
        // domain and return NaN.
        double dot = Math.Max(-1.0, Math.Min(1.0, ux * vx + uy * vy + uz * vz));
        double bend = Math.PI - Math.Acos(dot);
        return bend <= maxBendRad;
    }

    private static bool TryGetSharedJoint(int frameA, int frameB, out int sharedJoint)
    {
        sharedJoint = 0;
        int a1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(frameA);
        int a2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(frameA);
        int b1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(frameB);
        int b2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(frameB);
        // frameA's first end is checked before its second. The id returned is always frameA's own
        // joint, even when it matched frameB's joint only by position.
        if (JointsCoincide(a1, b1) || JointsCoincide(a1, b2))
        {
            sharedJoint = a1;
            return true;
        }

        if (JointsCoincide(a2, b1) || JointsCoincide(a2, b2))
        {
            sharedJoint = a2;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Order matters here. All frames are marked selected, then COLUMN tags are cleared and Jaez
    /// entries are deleted. OrderSingleBeams then runs for each level value against every frame,
    /// and finally the selection is cleared and the file is marked changed.
    /// </summary>
    public static void OrderBeams()
    {
        Form Form = MainForm.TryGetMainForm();
        JaezNumber = 0;
        for ( int i = 1 ; i <= StructuralModelAnalysisBridge.GetFrameCount() ; i ++ )
        { StructuralModelAnalysisBridge.SetFrameSelected(i,1); if ( StructuralModelAnalysisBridge.GetFrameType(i) == 1 && StructuralModelAnalysisBridge.GetFrameInJaez(i) == "COLUMN" ) StructuralModelAnalysisBridge.SetFrameInJaez(i,"") ; else StructuralModelAnalysisBridge.SetFrameInJaez(i,StructuralModelAnalysisBridge.GetFrameInJaez(i)) ;}
		for (int i = 1 ; i <= Jaez.Number ; i++ )
		{
		// Type 0 entries are promoted to 1, so both types are deleted by the loop below; entries
		// of any other type survive.
		if (((MainForm)Form).JaezElement[i].Type == 0 ) ((MainForm)Form).JaezElement[i].Type= 1 ;
		}
		int JaezNumber0 = Jaez.Number ;
         int NJaez = 0 ;
         int k = 1;
         int j = 1;
	 int cont1 = j ;
	 // Each pass deletes at most one type-1 entry and restarts the scan at that same index,
	 // because shifting moved the next entry into it. Example: types [1,2,0] become [1,2,1]. The
	 // passes then yield [2,1], then [2], then a pass that finds nothing and ends.
	 bool restartScan = true ;
	 while ( restartScan )
	 {
	 restartScan = false ;
        ++ NJaez ;
        k = cont1 ;
	 for ( int I = k ; I <= Jaez.Number ; I ++ )
	 {
        if ( ((MainForm)Form).JaezElement[I].Type == 1 )
		{
		// cont1 remembers where to resume, so entries already checked earlier are not scanned
		// again.
		cont1 = I ;
		string AAN = ((MainForm)Form).JaezElement[I].Name ;
		for ( j = 1 ; j <= StructuralModelAnalysisBridge.GetFrameCount() ; j++ )
		{
		    // Frames grouped under the deleted entry's name lose their grouping before the entry
		    // disappears.
		    if ( StructuralModelAnalysisBridge.GetFrameInJaez(j) == AAN )  StructuralModelAnalysisBridge.SetFrameInJaez(j,"") ;    
		}
		 Jaez.Number = Jaez.Number - 1 ;
		// Shifts later entries down one slot; the final copy reads the old last entry at index
		// Number+1.
		for ( j = I ; j <= Jaez.Number ; j++ )
		{
		((MainForm)Form).JaezElement[j] = ((MainForm)Form).JaezElement[j + 1] ;
		}
		// Keeps the JaezAamood store the same length as the shrunken Jaez list.
		JaezAamoodStoreAccess.TrimJaezesToCount(Jaez.Number);
		// The pass limit is one more than the original count, which is enough to delete every
		// entry; the last pass finds none and exits.
		if ( NJaez < JaezNumber0 + 1 )
		{ restartScan = true ; break ; }
		}
		}
	 }
		// OrderSingleBeams is called for each frame once per level, in level order, so a frame is
		// visited AllLevels times.
		for ( int I = 1 ; I <= DROWcls.AllLevels ; I++ )
		{
		double DROW0 = DROWcls.levelValue[I] ;
		for ( int ii = 1 ; ii <= StructuralModelAnalysisBridge.GetFrameCount() ; ii++ )
		OrderSingleBeams(ii,DROW0,1,"");    
		}
	for ( int I = 1 ; I <= StructuralModelAnalysisBridge.GetFrameCount() ; I++ )
	{
	StructuralModelAnalysisBridge.SetFrameSelected(I,0)	;
	}
	Myglobals.TheFileIsChanged = 1 ;
        } 
    }
}
