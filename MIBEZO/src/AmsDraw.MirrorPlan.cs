/*
 * Reflects the selected plan elements of the current storey across a line given by two points,
 * either moving them in place or appending mirrored copies. MirrorElement first turns the line
 * into a direction angle Alfa. It then walks each object array in turn and reflects every point by
 * twice its distance to the line along the line's normal, using DistanceCalc and its shared result
 * Thedistance. Angles of arcs, ellipses, ties and shapes are rebuilt from the reflected points
 * with Atan2, and point pairs are swapped where reflection reverses their order. Owned bars and
 * ties are found through index lists taken before anything is appended.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Linq;

namespace MIBEZO
{
    public partial class AmsDraw
    {
        /// <summary>
        /// Mirrors every selected element on the current storey across the line (X1,Y1)-(X2,Y2).
        /// deleteOriginal == 1 moves the elements in place. Any other value appends mirrored copies
        /// and leaves the originals untouched. Ties and bars that belong to a mirrored parent are
        /// carried along through AddTieToRecMirror and AddBarsToTieMirror.
        /// </summary>
        public static void MirrorElement(double X1, double Y1, double X2, double Y2, int deleteOriginal)
        {
            // Specular (mirror) transformation of selected drawing elements
            Form F = MainForm.TryGetMainForm();
            // These flags decide which refresh steps run at the end. Drawing objects set
            // HasDObject1, free bars and bar lines set HasBObject1, and shapes with ties set
            // HasBObject2.
            int HasDObject1, HasBObject1, HasBObject2;
            // This holds degrees per radian (about 57.2958), not π. Every "(90.0 - Alfa) / PI"
            // below therefore turns a degree value into radians for Math.Cos and Math.Sin.
            double PI = 180.0 / Math.PI;
            // Alfa holds the mirror line's direction in degrees for the whole call. Every
            // reflection below shifts points along the normal (-sin Alfa, cos Alfa), written in
            // the code as (-cos(90 - Alfa), sin(90 - Alfa)). Alfa must therefore be settled before
            // the first loop and must not change while the loops run, or points of one element
            // would be reflected across different lines.
            double Alfa = 0, A1 = 0;

            // All three flags start at 0. A call with nothing selected on the storey changes no
            // array, leaves the flags at 0 and skips every refresh step at the end.
            HasDObject1 = 0;
            HasBObject1 = 0;
            HasBObject2 = 0;

            // Compute mirror angle (relative to horizontal axis)
            if (X2 == X1)
            {
                // A vertical line takes this branch, which also keeps the Atan in the else branch
                // from dividing by zero.
                Alfa = 90.0;
                A1 = 90.0;
            }
            else
            {
                // This is the acute angle of the mirror line in degrees, taken from absolute
                // differences. The branches below restore its quadrant. Example: (0,0)-(1,1) gives
                // Atan(1) = 45°, so Alfa = 45 and 90 - Alfa = 45°, where cos and sin are both
                // about 0.707.
                Alfa = Math.Atan(Math.Abs(Y2 - Y1) / Math.Abs(X2 - X1)) * PI;
                A1 = Math.Atan(Math.Abs(Y2 - Y1) / Math.Abs(X2 - X1)) * PI;
                // Atan of a zero rise would give 0 here, but every horizontal line is forced to
                // 180 whichever way it was drawn. Its normal (-sin 180, cos 180) is therefore
                // always (0, -1), so only Y changes for such a mirror.
                if (Y2 == Y1)
                {
                    // A horizontal line is treated as 180°. The offset direction cos(90-180),
                    // sin(90-180) then lies along the y axis, perpendicular to the line.
                    Alfa = 180.0;
                }
                else if (X1 > X2 & Y1 > Y2)
                {
                    // The remaining branches choose Alfa by the direction in which the line was
                    // drawn. A line drawn down-left lands in the third quadrant, at 180° plus the
                    // acute angle.
                    Alfa = 180.0 + Math.Abs(Alfa);
                }
                else if (X2 > X1 & Y2 > Y1)
                {
                    // A line drawn right and up keeps its acute angle. Example: (0,0)-(3,4) gives
                    // Atan(4/3), about 53.13°, so the normal (-sin Alfa, cos Alfa) is about (-0.8,
                    // 0.6).
                    Alfa = Math.Abs(Alfa);
                }
                else if (X1 < X2 & Y1 > Y2)
                {
                    // A line drawn right and down gets a negative angle. One drawn left and up,
                    // handled next, gets 180° minus the acute angle.
                    Alfa = -Math.Abs(Alfa);
                }
                else if (X2 < X1 & Y2 > Y1)
                {
                    // A line drawn left and up lands in the second quadrant. Example: (3,0)-(0,4)
                    // has an acute angle of about 53.13°, so Alfa is about 126.87°. The same
                    // segment drawn from (0,4) to (3,0) takes the negative branch above at about
                    // -53.13°, which is 180° away and turns the normal around.
                    Alfa = 180.0 - Math.Abs(Alfa);
                }
            }

            // ---- Mirror LineObject ----
            for (int i = 1; i <= Myglobals.LineObjectNumber; i++)
            {
                // Only elements whose Z equals the level of the selected storey are touched. The
                // test is an exact floating-point comparison.
                if (((MainForm)F).LineObject[i].Z1Real == DROWcls.levelValue[Myglobals.SelectedStory])
                {
                    // Selected values 1 and 2 both count as selected, here and in every loop
                    // below.
                    if (((MainForm)F).LineObject[i].Selected == 1 || ((MainForm)F).LineObject[i].Selected == 2)
                    {
                        // The loop bound is read again on every pass, so copies appended in the
                        // else branch below fall inside it and are visited later in this same
                        // loop. They are left alone only when their Selected value is neither 1
                        // nor 2.
                        HasDObject1 = 1;
                        // Every field is read into locals before anything is written. The move
                        // branch then overwrites both ends only after both reflections are done,
                        // and the copy branch can fill a new slot of the same array from these
                        // values.
                        double LLX = ((MainForm)F).LineObject[i].X1Real;
                        double LLY = ((MainForm)F).LineObject[i].Y1Real;
                        double LLZ = ((MainForm)F).LineObject[i].Z1Real;
                        double LLR = ((MainForm)F).LineObject[i].X2Real;
                        double LLRR = ((MainForm)F).LineObject[i].Y2Real;
                        double LLRZ = ((MainForm)F).LineObject[i].Z2Real;
                        string Color = ((MainForm)F).LineObject[i].Color;
                        int Width = ((MainForm)F).LineObject[i].Width;
                        int Style = ((MainForm)F).LineObject[i].Style;
                        int InLayer = ((MainForm)F).LineObject[i].InLayer;
                        // In move mode the line keeps its polyline memberships as stored. The copy
                        // branch writes 0 to InPolyLine and InClosedPolyLine, so a mirrored copy
                        // stands alone as a single segment and never joins its source's polyline.
                        int InPolyLine = ((MainForm)F).LineObject[i].InPolyLine;
                        int InBlock = ((MainForm)F).LineObject[i].InBlock;
                        int InClosedPolyLine = ((MainForm)F).LineObject[i].InClosedPolyLine;

                        // Mirror first point
                        double LLX1 = LLX, LLY1 = LLY;
                        // DistanceCalc stores its result in Thedistance, which the next two lines
                        // read. This call must stay directly before them, or they will use the
                        // distance of the previous point. The same pairing is repeated for every
                        // mirrored point in this method.
                        DistanceCalc(LLX1, LLY1, X1, Y1, X2, Y2);
                        // This shifts the point across the line by twice its distance, along the
                        // normal (cos(90-Alfa), -sin(90-Alfa)). A point on the line has distance 0
                        // and stays where it is.
                        LLX1 = LLX1 - (2.0 * Thedistance * Math.Cos((90.0 - Alfa) / PI));
                        LLY1 = LLY1 + (2.0 * Thedistance * Math.Sin((90.0 - Alfa) / PI));

                        // Mirror second point
                        double LLXR = LLR, LLYR = LLRR;
                        DistanceCalc(LLXR, LLYR, X1, Y1, X2, Y2);
                        // Worked for a vertical mirror: Alfa 90 gives cos(0) = 1 and sin(0) = 0,
                        // so only X changes, by -2·Thedistance. With Thedistance 3, a point at x =
                        // 3 moves to x = -3 across the line x = 0, and its Y stays the same.
                        LLXR = LLXR - (2.0 * Thedistance * Math.Cos((90.0 - Alfa) / PI));
                        LLYR = LLYR + (2.0 * Thedistance * Math.Sin((90.0 - Alfa) / PI));

                        // Only the value 1 moves elements. Zero, 2 or any other value falls to the
                        // copy branch. In move mode only X and Y are written, because the mirror
                        // lies in the storey plane and Z keeps its stored value.
                        if (deleteOriginal == 1)
                        {
                            // Modify existing element
                            ((MainForm)F).LineObject[i].X1Real = LLX1;
                            ((MainForm)F).LineObject[i].Y1Real = LLY1;
                            ((MainForm)F).LineObject[i].X2Real = LLXR;
                            ((MainForm)F).LineObject[i].Y2Real = LLYR;
                        }
                        else
                        {
                            // Create mirrored copy
                            Myglobals.LineObjectNumber++;
                            ((MainForm)F).LineObject[Myglobals.LineObjectNumber] = new LineObjects();
                            ((MainForm)F).LineObject[Myglobals.LineObjectNumber].X1Real = LLX1;
                            ((MainForm)F).LineObject[Myglobals.LineObjectNumber].Y1Real = LLY1;
                            ((MainForm)F).LineObject[Myglobals.LineObjectNumber].Z1Real = LLZ;
                            ((MainForm)F).LineObject[Myglobals.LineObjectNumber].X2Real = LLXR;
                            ((MainForm)F).LineObject[Myglobals.LineObjectNumber].Y2Real = LLYR;
                            ((MainForm)F).LineObject[Myglobals.LineObjectNumber].Z2Real = LLRZ;
                            ((MainForm)F).LineObject[Myglobals.LineObjectNumber].Color = Color;
                            ((MainForm)F).LineObject[Myglobals.LineObjectNumber].Width = Width;
                            ((MainForm)F).LineObject[Myglobals.LineObjectNumber].Style = Style;
                            ((MainForm)F).LineObject[Myglobals.LineObjectNumber].InLayer = InLayer;
                            ((MainForm)F).LineObject[Myglobals.LineObjectNumber].InPolyLine = 0;
                            ((MainForm)F).LineObject[Myglobals.LineObjectNumber].InBlock = InBlock;
                            ((MainForm)F).LineObject[Myglobals.LineObjectNumber].InClosedPolyLine = 0;
                        }
                    }
                }
            }

            // ---- Mirror CircleObject ----
            for (int i = 1; i <= Myglobals.CircleObjectNumber; i++)
            {
                if (((MainForm)F).CircleObject[i].ZReal == DROWcls.levelValue[Myglobals.SelectedStory])
                {
                    if (((MainForm)F).CircleObject[i].Selected == 1 || ((MainForm)F).CircleObject[i].Selected == 2)
                    {
                        // Every drawing-object loop sets HasDObject1. It is the only flag that
                        // makes SetIDValues and MakeTempFilesArch run at the end, so a loop that
                        // changed geometry without setting it would still be redrawn but would
                        // skip those rebuilds.
                        HasDObject1 = 1;
                        double LLX = ((MainForm)F).CircleObject[i].XReal;
                        double LLY = ((MainForm)F).CircleObject[i].YReal;
                        double LLZ = ((MainForm)F).CircleObject[i].ZReal;
                        double LLDiameter = ((MainForm)F).CircleObject[i].Diameter;
                        string Color = ((MainForm)F).CircleObject[i].Color;
                        int Width = ((MainForm)F).CircleObject[i].Width;
                        int Style = ((MainForm)F).CircleObject[i].Style;
                        int InLayer = ((MainForm)F).CircleObject[i].InLayer;
                        int InBlock = ((MainForm)F).CircleObject[i].InBlock;

                        // Only the centre is reflected. A reflection keeps all distances, so
                        // Diameter needs no change in either branch and is carried to the copy
                        // unchanged.
                        DistanceCalc(LLX, LLY, X1, Y1, X2, Y2);
                        LLX = LLX - (2.0 * Thedistance * Math.Cos((90.0 - Alfa) / PI));
                        LLY = LLY + (2.0 * Thedistance * Math.Sin((90.0 - Alfa) / PI));

                        if (deleteOriginal == 1)
                        {
                            ((MainForm)F).CircleObject[i].XReal = LLX;
                            ((MainForm)F).CircleObject[i].YReal = LLY;
                        }
                        else
                        {
                            // The counter is raised before the new slot is filled, so the copy
                            // lands at the first index after every existing circle. This
                            // raise-then-fill order is the same in every copy branch of this
                            // method.
                            Myglobals.CircleObjectNumber++;
                            ((MainForm)F).CircleObject[Myglobals.CircleObjectNumber] = new CircleObjects();
                            ((MainForm)F).CircleObject[Myglobals.CircleObjectNumber].XReal = LLX;
                            ((MainForm)F).CircleObject[Myglobals.CircleObjectNumber].YReal = LLY;
                            ((MainForm)F).CircleObject[Myglobals.CircleObjectNumber].ZReal = LLZ;
                            ((MainForm)F).CircleObject[Myglobals.CircleObjectNumber].Diameter = LLDiameter;
                            ((MainForm)F).CircleObject[Myglobals.CircleObjectNumber].Color = Color;
                            ((MainForm)F).CircleObject[Myglobals.CircleObjectNumber].Width = Width;
                            ((MainForm)F).CircleObject[Myglobals.CircleObjectNumber].Style = Style;
                            ((MainForm)F).CircleObject[Myglobals.CircleObjectNumber].InLayer = InLayer;
                            ((MainForm)F).CircleObject[Myglobals.CircleObjectNumber].InBlock = InBlock;
                        }
                    }
                }
            }

            // ---- Mirror ArchObject ----
            for (int i = 1; i <= Myglobals.ArchObjectNumber; i++)
            {
                if (((MainForm)F).ArchObject[i].ZReal == DROWcls.levelValue[Myglobals.SelectedStory])
                {
                    if (((MainForm)F).ArchObject[i].Selected == 1 || ((MainForm)F).ArchObject[i].Selected == 2)
                    {
                        HasDObject1 = 1;
                        double LLX = ((MainForm)F).ArchObject[i].XReal;
                        double LLY = ((MainForm)F).ArchObject[i].YReal;
                        double LLZ = ((MainForm)F).ArchObject[i].ZReal;
                        double LLDiameter = ((MainForm)F).ArchObject[i].Diameter;
                        double LLAngle1 = ((MainForm)F).ArchObject[i].Angle1;
                        double LLAngle2 = ((MainForm)F).ArchObject[i].Angle2;
                        string Color = ((MainForm)F).ArchObject[i].Color;
                        int Width = ((MainForm)F).ArchObject[i].Width;
                        int Style = ((MainForm)F).ArchObject[i].Style;
                        int InLayer = ((MainForm)F).ArchObject[i].InLayer;
                        int InBlock = ((MainForm)F).ArchObject[i].InBlock;

                        // Angle1 is the start angle and Angle2 the sweep. Their sum is the end
                        // angle, wrapped once below 360. Example: start 300 with sweep 90 gives
                        // 390, which wraps to 30.
                        double LLAngle = LLAngle1 + LLAngle2;
                        if (LLAngle >= 360) LLAngle = LLAngle - 360;

                        // Compute original end points
                        double LLX1 = LLX + (LLDiameter / 2.0) * Math.Cos(LLAngle1 * (Math.PI / 180.0));
                        double LLY1 = LLY + (LLDiameter / 2.0) * Math.Sin(LLAngle1 * (Math.PI / 180.0));
                        // The end point uses the wrapped end angle. Example: centre (0,0),
                        // Diameter 2, Angle1 0 and Angle2 90 put the start at (1,0) and this end
                        // at (0,1).
                        double LLXR = LLX + (LLDiameter / 2.0) * Math.Cos(LLAngle * (Math.PI / 180.0));
                        double LLYR = LLY + (LLDiameter / 2.0) * Math.Sin(LLAngle * (Math.PI / 180.0));

                        // Mirror start point
                        double LLX2 = LLX1;
                        double LLY2 = LLY1;
                        DistanceCalc(LLX2, LLY2, X1, Y1, X2, Y2);
                        LLX2 = LLX2 - (2.0 * Thedistance * Math.Cos((90.0 - Alfa) / PI));
                        LLY2 = LLY2 + (2.0 * Thedistance * Math.Sin((90.0 - Alfa) / PI));

                        // Mirror end point
                        double LLXR2 = LLXR;
                        double LLYR2 = LLYR;
                        DistanceCalc(LLXR2, LLYR2, X1, Y1, X2, Y2);
                        LLXR2 = LLXR2 - (2.0 * Thedistance * Math.Cos((90.0 - Alfa) / PI));
                        LLYR2 = LLYR2 + (2.0 * Thedistance * Math.Sin((90.0 - Alfa) / PI));

                        // Mirror center
                        double XReal2 = LLX;
                        double YReal2 = LLY;
                        DistanceCalc(XReal2, YReal2, X1, Y1, X2, Y2);
                        XReal2 = XReal2 - (2.0 * Thedistance * Math.Cos((90.0 - Alfa) / PI));
                        YReal2 = YReal2 + (2.0 * Thedistance * Math.Sin((90.0 - Alfa) / PI));

                        // Compute mirrored start angle
                        double ARC1 = Math.Atan2(LLYR2 - YReal2, LLXR2 - XReal2);
                        // Reflection reverses the turning direction, so the old end point becomes
                        // the new start while the sweep Angle2 is kept. Continuing the example
                        // across the vertical line x = 0: the centre and (0,1) lie on the line and
                        // stay put, so Atan2(1, 0) gives 90°. The arc then runs from 90° to 180°,
                        // the mirror image of 0° to 90°.
                        double ARC2 = ARC1 * 180.0 / Math.PI;
                        // Atan2 returns -180..180 degrees. Adding 360 to negative results keeps
                        // stored angles in [0,360).
                        if (ARC2 < 0) ARC2 = 360.0 + ARC2;
                        LLAngle1 = ARC2;

                        // Move mode writes the centre and the start angle only. Diameter and the
                        // sweep Angle2 need no change, because reflection keeps both the radius
                        // and the length of the arc.
                        if (deleteOriginal == 1)
                        {
                            ((MainForm)F).ArchObject[i].XReal = XReal2;
                            ((MainForm)F).ArchObject[i].YReal = YReal2;
                            ((MainForm)F).ArchObject[i].Angle1 = LLAngle1;
                        }
                        else
                        {
                            Myglobals.ArchObjectNumber++;
                            ((MainForm)F).ArchObject[Myglobals.ArchObjectNumber] = new ArchObjects();
                            ((MainForm)F).ArchObject[Myglobals.ArchObjectNumber].XReal = XReal2;
                            ((MainForm)F).ArchObject[Myglobals.ArchObjectNumber].YReal = YReal2;
                            ((MainForm)F).ArchObject[Myglobals.ArchObjectNumber].ZReal = LLZ;
                            ((MainForm)F).ArchObject[Myglobals.ArchObjectNumber].Diameter = LLDiameter;
                            ((MainForm)F).ArchObject[Myglobals.ArchObjectNumber].Angle1 = LLAngle1;
                            ((MainForm)F).ArchObject[Myglobals.ArchObjectNumber].Angle2 = LLAngle2;
                            ((MainForm)F).ArchObject[Myglobals.ArchObjectNumber].Color = Color;
                            ((MainForm)F).ArchObject[Myglobals.ArchObjectNumber].Width = Width;
                            ((MainForm)F).ArchObject[Myglobals.ArchObjectNumber].Style = Style;
                            ((MainForm)F).ArchObject[Myglobals.ArchObjectNumber].InLayer = InLayer;
                            ((MainForm)F).ArchObject[Myglobals.ArchObjectNumber].InBlock = InBlock;
                        }
                    }
                }
            }

            // ---- Mirror EllipseObject ----
            for (int i = 1; i <= Myglobals.EllipseObjectNumber; i++)
            {
                if (((MainForm)F).EllipseObject[i].ZReal == DROWcls.levelValue[Myglobals.SelectedStory])
                {
                    if (((MainForm)F).EllipseObject[i].Selected == 1 || ((MainForm)F).EllipseObject[i].Selected == 2)
                    {
                        HasDObject1 = 1;
                        double LLX = ((MainForm)F).EllipseObject[i].XReal;
                        double LLY = ((MainForm)F).EllipseObject[i].YReal;
                        double LLZ = ((MainForm)F).EllipseObject[i].ZReal;
                        double LLDiameter1 = ((MainForm)F).EllipseObject[i].Diameter1;
                        double LLDiameter2 = ((MainForm)F).EllipseObject[i].Diameter2;
                        double LLRotatedAngle = ((MainForm)F).EllipseObject[i].RotatedAngle;
                        string Color = ((MainForm)F).EllipseObject[i].Color;
                        int Width = ((MainForm)F).EllipseObject[i].Width;
                        int Style = ((MainForm)F).EllipseObject[i].Style;
                        int InLayer = ((MainForm)F).EllipseObject[i].InLayer;
                        int InBlock = ((MainForm)F).EllipseObject[i].InBlock;

                        // Compute end point of major axis
                        double LLX1 = LLX + (LLDiameter1 / 2.0) * Math.Cos(LLRotatedAngle * (Math.PI / 180.0));
                        double LLY1 = LLY + (LLDiameter1 / 2.0) * Math.Sin(LLRotatedAngle * (Math.PI / 180.0));

                        // Mirror end point
                        double LLXR = LLX1;
                        double LLYR = LLY1;
                        DistanceCalc(LLXR, LLYR, X1, Y1, X2, Y2);
                        LLXR = LLXR - (2.0 * Thedistance * Math.Cos((90.0 - Alfa) / PI));
                        LLYR = LLYR + (2.0 * Thedistance * Math.Sin((90.0 - Alfa) / PI));

                        // Mirror center
                        double XReal2 = LLX;
                        double YReal2 = LLY;
                        DistanceCalc(XReal2, YReal2, X1, Y1, X2, Y2);
                        XReal2 = XReal2 - (2.0 * Thedistance * Math.Cos((90.0 - Alfa) / PI));
                        YReal2 = YReal2 + (2.0 * Thedistance * Math.Sin((90.0 - Alfa) / PI));

                        // Compute mirrored rotation angle
                        double ARC1 = Math.Atan2(LLYR - YReal2, LLXR - XReal2);
                        // The new rotation is the direction from the reflected centre to the
                        // reflected end of the major axis, so Diameter1 and Diameter2 keep their
                        // roles. Example: a major axis at 30° reflected across a horizontal line
                        // points at -30°, which the next line stores as 330.
                        double ARC2 = ARC1 * 180.0 / Math.PI;
                        if (ARC2 < 0) ARC2 = 360.0 + ARC2;
                        LLRotatedAngle = ARC2;

                        // Only the centre and the rotation change in move mode. A full ellipse has
                        // no start or end, so the reversed turning direction that matters for arcs
                        // needs no handling here.
                        if (deleteOriginal == 1)
                        {
                            ((MainForm)F).EllipseObject[i].XReal = XReal2;
                            ((MainForm)F).EllipseObject[i].YReal = YReal2;
                            ((MainForm)F).EllipseObject[i].RotatedAngle = LLRotatedAngle;
                        }
                        else
                        {
                            Myglobals.EllipseObjectNumber++;
                            ((MainForm)F).EllipseObject[Myglobals.EllipseObjectNumber] = new EllipseObjects();
                            ((MainForm)F).EllipseObject[Myglobals.EllipseObjectNumber].XReal = XReal2;
                            ((MainForm)F).EllipseObject[Myglobals.EllipseObjectNumber].YReal = YReal2;
                            ((MainForm)F).EllipseObject[Myglobals.EllipseObjectNumber].ZReal = LLZ;
                            ((MainForm)F).EllipseObject[Myglobals.EllipseObjectNumber].Diameter1 = LLDiameter1;
                            ((MainForm)F).EllipseObject[Myglobals.EllipseObjectNumber].Diameter2 = LLDiameter2;
                            ((MainForm)F).EllipseObject[Myglobals.EllipseObjectNumber].RotatedAngle = LLRotatedAngle;
                            ((MainForm)F).EllipseObject[Myglobals.EllipseObjectNumber].Color = Color;
                            ((MainForm)F).EllipseObject[Myglobals.EllipseObjectNumber].Width = Width;
                            ((MainForm)F).EllipseObject[Myglobals.EllipseObjectNumber].Style = Style;
                            ((MainForm)F).EllipseObject[Myglobals.EllipseObjectNumber].InLayer = InLayer;
                            ((MainForm)F).EllipseObject[Myglobals.EllipseObjectNumber].InBlock = InBlock;
                        }
                    }
                }
            }

            // ---- Mirror TextObject ----
            for (int i = 1; i <= Myglobals.TextObjectNumber; i++)
            {
                if (((MainForm)F).TextObject[i].ZReal == DROWcls.levelValue[Myglobals.SelectedStory])
                {
                    if (((MainForm)F).TextObject[i].Selected == 1 || ((MainForm)F).TextObject[i].Selected == 2)
                    {
                        HasDObject1 = 1;
                        double LLX = ((MainForm)F).TextObject[i].XReal;
                        double LLY = ((MainForm)F).TextObject[i].YReal;
                        double LLZ = ((MainForm)F).TextObject[i].ZReal;
                        string LLVal = ((MainForm)F).TextObject[i].Val;
                        double LLSize = ((MainForm)F).TextObject[i].Size;
                        int Width = ((MainForm)F).TextObject[i].Width;
                        int Height = ((MainForm)F).TextObject[i].Height;
                        string Color = ((MainForm)F).TextObject[i].Color;
                        string FontName = ((MainForm)F).TextObject[i].FontName;
                        double LLRotatedAngle = ((MainForm)F).TextObject[i].RotatedAngle;
                        int Style = ((MainForm)F).TextObject[i].Style;
                        int InLayer = ((MainForm)F).TextObject[i].InLayer;
                        int InBlock = ((MainForm)F).TextObject[i].InBlock;

                        // Mirror text anchor position
                        DistanceCalc(LLX, LLY, X1, Y1, X2, Y2);
                        // Only the anchor is reflected. RotatedAngle, Val, Size and the font are
                        // left as they were in both branches, so the only change to the text is
                        // its position on the far side of the line.
                        LLX = LLX - (2.0 * Thedistance * Math.Cos((90.0 - Alfa) / PI));
                        LLY = LLY + (2.0 * Thedistance * Math.Sin((90.0 - Alfa) / PI));

                        // The copy takes every text attribute, FontName and RotatedAngle included,
                        // with only the anchor replaced by the reflected point.
                        if (deleteOriginal == 1)
                        {
                            ((MainForm)F).TextObject[i].XReal = LLX;
                            ((MainForm)F).TextObject[i].YReal = LLY;
                        }
                        else
                        {
                            Myglobals.TextObjectNumber++;
                            ((MainForm)F).TextObject[Myglobals.TextObjectNumber] = new TextObjects();
                            ((MainForm)F).TextObject[Myglobals.TextObjectNumber].XReal = LLX;
                            ((MainForm)F).TextObject[Myglobals.TextObjectNumber].YReal = LLY;
                            ((MainForm)F).TextObject[Myglobals.TextObjectNumber].ZReal = LLZ;
                            ((MainForm)F).TextObject[Myglobals.TextObjectNumber].Color = Color;
                            ((MainForm)F).TextObject[Myglobals.TextObjectNumber].Val = LLVal;
                            ((MainForm)F).TextObject[Myglobals.TextObjectNumber].Size = LLSize;
                            ((MainForm)F).TextObject[Myglobals.TextObjectNumber].Width = Width;
                            ((MainForm)F).TextObject[Myglobals.TextObjectNumber].Height = Height;
                            ((MainForm)F).TextObject[Myglobals.TextObjectNumber].Style = Style;
                            ((MainForm)F).TextObject[Myglobals.TextObjectNumber].InLayer = InLayer;
                            ((MainForm)F).TextObject[Myglobals.TextObjectNumber].InBlock = InBlock;
                            ((MainForm)F).TextObject[Myglobals.TextObjectNumber].FontName = FontName;
                            ((MainForm)F).TextObject[Myglobals.TextObjectNumber].RotatedAngle = LLRotatedAngle;
                        }
                    }
                }
            }

            // ---- Mirror DimensionObject ----
            for (int i = 1; i <= Myglobals.DimensionObjectNumber; i++)
            {
                // Dimensions are filtered by the Z of their text, not of their segments.
                if (((MainForm)F).DimensionObject[i].TextZReal == DROWcls.levelValue[Myglobals.SelectedStory])
                {
                    if (((MainForm)F).DimensionObject[i].Selected == 1 || ((MainForm)F).DimensionObject[i].Selected == 2)
                    {
                        HasDObject1 = 1;
                        // LineNumber gives the number of segments. They are copied into local
                        // arrays, and the stored segments are only written after every new end and
                        // the label position are known.
                        int LineNumber = ((MainForm)F).DimensionObject[i].LineNumber;
                        // Segment arrays are 1-based with slot 0 unused, which is why they are
                        // sized LineNumber + 1.
                        double[] LLX1 = new double[LineNumber + 1];
                        double[] LLY1 = new double[LineNumber + 1];
                        double[] LLXR = new double[LineNumber + 1];
                        double[] LLYR = new double[LineNumber + 1];

                        // Read all dimension line segments
                        for (int l = 1; l <= LineNumber; l++)
                        {
                            LLX1[l] = ((MainForm)F).DimensionObject[i].X1Real[l];
                            LLY1[l] = ((MainForm)F).DimensionObject[i].Y1Real[l];
                            LLXR[l] = ((MainForm)F).DimensionObject[i].X2Real[l];
                            LLYR[l] = ((MainForm)F).DimensionObject[i].Y2Real[l];
                        }

                        double LLTextX = ((MainForm)F).DimensionObject[i].TextXReal;
                        double LLTextY = ((MainForm)F).DimensionObject[i].TextYReal;
                        double LLTextZ = ((MainForm)F).DimensionObject[i].TextZReal;
                        // Position, Val, TextSize, layer, block and colour are only carried over.
                        // Reflection keeps lengths, so the measured value Val needs no
                        // recomputing.
                        double Position = ((MainForm)F).DimensionObject[i].Position;
                        double LLVal = ((MainForm)F).DimensionObject[i].Val;
                        // The value is rounded to 3 decimals only for measuring the label width.
                        // The unrounded Val is what gets stored.
                        double LLValR = Math.Round(((MainForm)F).DimensionObject[i].Val, 3);
                        double TextSize = ((MainForm)F).DimensionObject[i].TextSize;
                        int InLayer = ((MainForm)F).DimensionObject[i].InLayer;
                        int InBlock = ((MainForm)F).DimensionObject[i].InBlock;
                        string Color = ((MainForm)F).DimensionObject[i].Color;

                        // Both branches reflect every segment end and re-centre the label in the
                        // same way. They differ only in whether the results overwrite slot i or
                        // fill a new slot, and move mode leaves the segments' Z values as stored.
                        if (deleteOriginal == 1)
                        {
                            // Mirror the existing dimension segments
                            for (int l = 1; l <= LineNumber; l++)
                            {
                                DistanceCalc(LLX1[l], LLY1[l], X1, Y1, X2, Y2);
                                LLX1[l] = LLX1[l] - (2.0 * Thedistance * Math.Cos((90.0 - Alfa) / PI));
                                LLY1[l] = LLY1[l] + (2.0 * Thedistance * Math.Sin((90.0 - Alfa) / PI));

                                DistanceCalc(LLXR[l], LLYR[l], X1, Y1, X2, Y2);
                                LLXR[l] = LLXR[l] - (2.0 * Thedistance * Math.Cos((90.0 - Alfa) / PI));
                                LLYR[l] = LLYR[l] + (2.0 * Thedistance * Math.Sin((90.0 - Alfa) / PI));
                            }

                            // Recompute text position centered on mirrored dimension
                            float SSc = (float)(TextSize * Myglobals.Zoom2d);
                            // The label is measured in screen pixels at the current zoom, then
                            // divided back by Zoom2d to get drawing units. Example: TextSize 0.2
                            // at Zoom2d 50 gives a 10 px font. A 40 px wide label is then 0.8
                            // units, so the text shifts left by 0.4.
                            Font LLTDFont2 = new Font("Tahoma", SSc, FontStyle.Regular, GraphicsUnit.Pixel);
                            Size SSize2 = TextRenderer.MeasureText(LLValR.ToString(), LLTDFont2);
                            double LLTDSize2 = SSize2.Width / Myglobals.Zoom2d / 2.0;
                            // The height is halved in the same way as the width. A 16 px tall
                            // label at Zoom2d 50 gives 0.16, which is added to Y so that the
                            // label's middle sits on the midpoint.
                            double LLTDSizeRow2 = SSize2.Height / Myglobals.Zoom2d / 2.0;
                            // The text is centred between the start of segment 1 and the end of
                            // segment 2. This reads index 2, so it needs LineNumber of at least 2.
                            LLTextX = ((LLX1[1] + LLXR[2]) / 2.0) - LLTDSize2;
                            LLTextY = ((LLY1[1] + LLYR[2]) / 2.0) + LLTDSizeRow2;

                            // Write back
                            for (int l = 1; l <= LineNumber; l++)
                            {
                                ((MainForm)F).DimensionObject[i].X1Real[l] = LLX1[l];
                                ((MainForm)F).DimensionObject[i].Y1Real[l] = LLY1[l];
                                ((MainForm)F).DimensionObject[i].X2Real[l] = LLXR[l];
                                ((MainForm)F).DimensionObject[i].Y2Real[l] = LLYR[l];
                            }
                            ((MainForm)F).DimensionObject[i].TextXReal = LLTextX;
                            ((MainForm)F).DimensionObject[i].TextYReal = LLTextY;
                        }
                        else
                        {
                            // Create mirrored copy
                            for (int l = 1; l <= LineNumber; l++)
                            {
                                // The copy branch repeats the move branch's reflection and label
                                // placement on the same local arrays, so dimension i stays
                                // untouched while the copy receives the new values.
                                DistanceCalc(LLX1[l], LLY1[l], X1, Y1, X2, Y2);
                                LLX1[l] = LLX1[l] - (2.0 * Thedistance * Math.Cos((90.0 - Alfa) / PI));
                                LLY1[l] = LLY1[l] + (2.0 * Thedistance * Math.Sin((90.0 - Alfa) / PI));

                                DistanceCalc(LLXR[l], LLYR[l], X1, Y1, X2, Y2);
                                LLXR[l] = LLXR[l] - (2.0 * Thedistance * Math.Cos((90.0 - Alfa) / PI));
                                LLYR[l] = LLYR[l] + (2.0 * Thedistance * Math.Sin((90.0 - Alfa) / PI));
                            }

                            // Recompute text position
                            float SSc = (float)(TextSize * Myglobals.Zoom2d);
                            Font LLTDFont2 = new Font("Tahoma", SSc, FontStyle.Regular, GraphicsUnit.Pixel);
                            Size SSize2 = TextRenderer.MeasureText(LLValR.ToString(), LLTDFont2);
                            double LLTDSize2 = SSize2.Width / Myglobals.Zoom2d / 2.0;
                            double LLTDSizeRow2 = SSize2.Height / Myglobals.Zoom2d / 2.0;
                            LLTextX = ((LLX1[1] + LLXR[2]) / 2.0) - LLTDSize2;
                            LLTextY = ((LLY1[1] + LLYR[2]) / 2.0) + LLTDSizeRow2;

                            // The new slot is created only after the label position is known.
                            // Every segment Z in the copy takes the text's Z, the same value the
                            // storey filter tested.
                            Myglobals.DimensionObjectNumber++;
                            ((MainForm)F).DimensionObject[Myglobals.DimensionObjectNumber] = new DimensionObjects();
                            for (int l = 1; l <= LineNumber; l++)
                            {
                                ((MainForm)F).DimensionObject[Myglobals.DimensionObjectNumber].X1Real[l] = LLX1[l];
                                ((MainForm)F).DimensionObject[Myglobals.DimensionObjectNumber].Y1Real[l] = LLY1[l];
                                ((MainForm)F).DimensionObject[Myglobals.DimensionObjectNumber].X2Real[l] = LLXR[l];
                                ((MainForm)F).DimensionObject[Myglobals.DimensionObjectNumber].Y2Real[l] = LLYR[l];
                                ((MainForm)F).DimensionObject[Myglobals.DimensionObjectNumber].Z1Real[l] = LLTextZ;
                                ((MainForm)F).DimensionObject[Myglobals.DimensionObjectNumber].Z2Real[l] = LLTextZ;
                            }
                            ((MainForm)F).DimensionObject[Myglobals.DimensionObjectNumber].LineNumber = LineNumber;
                            ((MainForm)F).DimensionObject[Myglobals.DimensionObjectNumber].TextXReal = LLTextX;
                            ((MainForm)F).DimensionObject[Myglobals.DimensionObjectNumber].TextYReal = LLTextY;
                            ((MainForm)F).DimensionObject[Myglobals.DimensionObjectNumber].TextZReal = LLTextZ;
                            ((MainForm)F).DimensionObject[Myglobals.DimensionObjectNumber].Position = Position;
                            ((MainForm)F).DimensionObject[Myglobals.DimensionObjectNumber].Val = LLVal;
                            ((MainForm)F).DimensionObject[Myglobals.DimensionObjectNumber].TextSize = TextSize;
                            ((MainForm)F).DimensionObject[Myglobals.DimensionObjectNumber].InLayer = InLayer;
                            ((MainForm)F).DimensionObject[Myglobals.DimensionObjectNumber].InBlock = InBlock;
                            ((MainForm)F).DimensionObject[Myglobals.DimensionObjectNumber].Color = Color;
                        }
                    }
                }
            }

            // ---- Mirror ArchEllipseObject ----
            for (int i = 1; i <= Myglobals.ArchEllipseObjectNumber; i++)
            {
                if (((MainForm)F).ArchEllipseObject[i].ZReal == DROWcls.levelValue[Myglobals.SelectedStory])
                {
                    if (((MainForm)F).ArchEllipseObject[i].Selected == 1 || ((MainForm)F).ArchEllipseObject[i].Selected == 2)
                    {
                        HasDObject1 = 1;
                        double LLX = ((MainForm)F).ArchEllipseObject[i].XReal;
                        double LLY = ((MainForm)F).ArchEllipseObject[i].YReal;
                        double LLZ = ((MainForm)F).ArchEllipseObject[i].ZReal;
                        double LLDiameter1 = ((MainForm)F).ArchEllipseObject[i].Diameter1;
                        double LLDiameter2 = ((MainForm)F).ArchEllipseObject[i].Diameter2;
                        double LLAngle1 = ((MainForm)F).ArchEllipseObject[i].Angle1;
                        double LLAngle2 = ((MainForm)F).ArchEllipseObject[i].Angle2;
                        double LLRotatedAngle = ((MainForm)F).ArchEllipseObject[i].RotatedAngle;
                        string Color = ((MainForm)F).ArchEllipseObject[i].Color;
                        int Width = ((MainForm)F).ArchEllipseObject[i].Width;
                        int Style = ((MainForm)F).ArchEllipseObject[i].Style;
                        int InLayer = ((MainForm)F).ArchEllipseObject[i].InLayer;
                        int InBlock = ((MainForm)F).ArchEllipseObject[i].InBlock;

                        // Compute end point of major axis
                        double LLX1 = LLX + (LLDiameter1 / 2.0) * Math.Cos(LLRotatedAngle * (Math.PI / 180.0));
                        double LLY1 = LLY + (LLDiameter1 / 2.0) * Math.Sin(LLRotatedAngle * (Math.PI / 180.0));

                        // Mirror end point of major axis
                        double LLXR = LLX1;
                        double LLYR = LLY1;
                        DistanceCalc(LLXR, LLYR, X1, Y1, X2, Y2);
                        LLXR = LLXR - (2.0 * Thedistance * Math.Cos((90.0 - Alfa) / PI));
                        LLYR = LLYR + (2.0 * Thedistance * Math.Sin((90.0 - Alfa) / PI));

                        // Mirror center
                        double XReal2 = LLX;
                        double YReal2 = LLY;
                        DistanceCalc(XReal2, YReal2, X1, Y1, X2, Y2);
                        XReal2 = XReal2 - (2.0 * Thedistance * Math.Cos((90.0 - Alfa) / PI));
                        YReal2 = YReal2 + (2.0 * Thedistance * Math.Sin((90.0 - Alfa) / PI));

                        // New center
                        LLX = XReal2;
                        LLY = YReal2;

                        // New rotation angle
                        double ARC1 = Math.Atan2(LLYR - YReal2, LLXR - XReal2);
                        // The rule is the same as for full ellipses: the rotation follows the
                        // reflected major-axis end. It must be found first because Angle1 below is
                        // measured from this new axis.
                        double ARC2 = ARC1 * 180.0 / Math.PI;
                        if (ARC2 < 0) ARC2 = 360.0 + ARC2;
                        LLRotatedAngle = ARC2;

                        // Arc end points
                        double PCircle11 = ((MainForm)F).ArchEllipseObject[i].Point1XReal;
                        double PCircle12 = ((MainForm)F).ArchEllipseObject[i].Point1YReal;
                        double PCircle21 = ((MainForm)F).ArchEllipseObject[i].Point2XReal;
                        double PCircle22 = ((MainForm)F).ArchEllipseObject[i].Point2YReal;

                        // Mirror first arc point
                        double PCircle11B = PCircle11;
                        double PCircle12B = PCircle12;
                        DistanceCalc(PCircle11B, PCircle12B, X1, Y1, X2, Y2);
                        PCircle11B = PCircle11B - (2.0 * Thedistance * Math.Cos((90.0 - Alfa) / PI));
                        PCircle12B = PCircle12B + (2.0 * Thedistance * Math.Sin((90.0 - Alfa) / PI));

                        // Mirror second arc point
                        double PCircle21B = PCircle21;
                        double PCircle22B = PCircle22;
                        DistanceCalc(PCircle21B, PCircle22B, X1, Y1, X2, Y2);
                        PCircle21B = PCircle21B - (2.0 * Thedistance * Math.Cos((90.0 - Alfa) / PI));
                        PCircle22B = PCircle22B + (2.0 * Thedistance * Math.Sin((90.0 - Alfa) / PI));

                        // Compute mirrored start angle from the mirrored second arc point
                        double ARC1b = Math.Atan2(PCircle22B - YReal2, PCircle21B - XReal2);
                        // Point2 is used because reflection reverses the arc's direction. The old
                        // end becomes the new start, and Angle2, the sweep, is kept unchanged in
                        // both branches.
                        double ARC2b = ARC1b * 180.0 / Math.PI;
                        if (ARC2b < 0) ARC2b = 360.0 + ARC2b;

                        // Angle1 is stored relative to the ellipse's own rotation, so the new axis
                        // angle is subtracted and the result is wrapped back into [0,360).
                        // Example: 30 - 350 = -320, which becomes 40.
                        LLAngle1 = ARC2b - LLRotatedAngle;
                        if (LLAngle1 < 0) LLAngle1 = LLAngle1 + 360.0;

                        // Move mode writes the centre, the rotation and Angle1. Diameter1,
                        // Diameter2 and Angle2 need no change under reflection.
                        if (deleteOriginal == 1)
                        {
                            ((MainForm)F).ArchEllipseObject[i].XReal = XReal2;
                            ((MainForm)F).ArchEllipseObject[i].YReal = YReal2;
                            ((MainForm)F).ArchEllipseObject[i].RotatedAngle = LLRotatedAngle;
                            ((MainForm)F).ArchEllipseObject[i].Angle1 = LLAngle1;
                            // This runs only after XReal, YReal, RotatedAngle and Angle1 are
                            // written, so the stored Point1/Point2 are rebuilt from the new
                            // geometry.
                            CalculateArchEllipseTwoPoints(i, XReal2, YReal2, LLDiameter1 / 2.0, LLDiameter2 / 2.0, LLAngle1, LLAngle2, LLRotatedAngle);
                        }
                        else
                        {
                            Myglobals.ArchEllipseObjectNumber++;
                            ((MainForm)F).ArchEllipseObject[Myglobals.ArchEllipseObjectNumber] = new ArchEllipseObjects();
                            ((MainForm)F).ArchEllipseObject[Myglobals.ArchEllipseObjectNumber].XReal = XReal2;
                            ((MainForm)F).ArchEllipseObject[Myglobals.ArchEllipseObjectNumber].YReal = YReal2;
                            ((MainForm)F).ArchEllipseObject[Myglobals.ArchEllipseObjectNumber].ZReal = LLZ;
                            ((MainForm)F).ArchEllipseObject[Myglobals.ArchEllipseObjectNumber].Diameter1 = LLDiameter1;
                            ((MainForm)F).ArchEllipseObject[Myglobals.ArchEllipseObjectNumber].Diameter2 = LLDiameter2;
                            ((MainForm)F).ArchEllipseObject[Myglobals.ArchEllipseObjectNumber].Angle1 = LLAngle1;
                            ((MainForm)F).ArchEllipseObject[Myglobals.ArchEllipseObjectNumber].Angle2 = LLAngle2;
                            ((MainForm)F).ArchEllipseObject[Myglobals.ArchEllipseObjectNumber].RotatedAngle = LLRotatedAngle;
                            ((MainForm)F).ArchEllipseObject[Myglobals.ArchEllipseObjectNumber].Color = Color;
                            ((MainForm)F).ArchEllipseObject[Myglobals.ArchEllipseObjectNumber].Width = Width;
                            ((MainForm)F).ArchEllipseObject[Myglobals.ArchEllipseObjectNumber].Style = Style;
                            ((MainForm)F).ArchEllipseObject[Myglobals.ArchEllipseObjectNumber].InLayer = InLayer;
                            ((MainForm)F).ArchEllipseObject[Myglobals.ArchEllipseObjectNumber].InBlock = InBlock;
                            // The copy's end points are rebuilt from the new index after all its
                            // fields are set.
                            CalculateArchEllipseTwoPoints(Myglobals.ArchEllipseObjectNumber, XReal2, YReal2, LLDiameter1 / 2.0, LLDiameter2 / 2.0, LLAngle1, LLAngle2, LLRotatedAngle);
                        }
                    }
                }
            }

            // ---- Mirror RegionObject ----
            for (int i = 1; i <= Myglobals.RegionObjectNumber; i++)
            {
                // A region is filtered by the Z of its first vertex, and the copy gives every
                // vertex that same Z.
                if (((MainForm)F).RegionObject[i].ZReal[1] == DROWcls.levelValue[Myglobals.SelectedStory])
                {
                    if (((MainForm)F).RegionObject[i].Selected == 1 || ((MainForm)F).RegionObject[i].Selected == 2)
                    {
                        HasDObject1 = 1;
                        // PointNumbers is how many vertices are in use. The local arrays are
                        // 1-based with slot 0 unused, so they are sized PointNumbers + 1.
                        int PointNumbers = ((MainForm)F).RegionObject[i].PointNumbers;
                        double LLZ = ((MainForm)F).RegionObject[i].ZReal[1];
                        double[] PR_X = new double[PointNumbers + 1];
                        double[] PR_Y = new double[PointNumbers + 1];

                        for (int pt = 1; pt <= PointNumbers; pt++)
                        {
                            PR_X[pt] = ((MainForm)F).RegionObject[i].XReal[pt];
                            PR_Y[pt] = ((MainForm)F).RegionObject[i].YReal[pt];
                        }

                        int LLInLayer = ((MainForm)F).RegionObject[i].InLayer;
                        int LLInBlock = ((MainForm)F).RegionObject[i].InBlock;
                        int LLTransparency = ((MainForm)F).RegionObject[i].Transparency;
                        int LLHatchType = ((MainForm)F).RegionObject[i].HatchType;
                        string LLHatchName = ((MainForm)F).RegionObject[i].HatchName;
                        string ForeColor = ((MainForm)F).RegionObject[i].ForeColor;
                        string BackColor = ((MainForm)F).RegionObject[i].BackColor;
                        int Type = ((MainForm)F).RegionObject[i].Type;

                        // The vertex order is kept while every vertex is reflected, so the
                        // outline's winding turns around: a ring traced counter-clockwise comes
                        // back clockwise. Nothing in this loop reorders the vertices.
                        if (deleteOriginal == 1)
                        {
                            for (int pt = 1; pt <= PointNumbers; pt++)
                            {
                                DistanceCalc(PR_X[pt], PR_Y[pt], X1, Y1, X2, Y2);
                                PR_X[pt] = PR_X[pt] - (2.0 * Thedistance * Math.Cos((90.0 - Alfa) / PI));
                                PR_Y[pt] = PR_Y[pt] + (2.0 * Thedistance * Math.Sin((90.0 - Alfa) / PI));
                            }

                            for (int pt = 1; pt <= PointNumbers; pt++)
                            {
                                ((MainForm)F).RegionObject[i].XReal[pt] = PR_X[pt];
                                ((MainForm)F).RegionObject[i].YReal[pt] = PR_Y[pt];
                            }
                        }
                        else
                        {
                            // The copy gets the reflected vertices and takes PointNumbers, hatch
                            // settings, transparency, both colours and Type from region i.
                            for (int pt = 1; pt <= PointNumbers; pt++)
                            {
                                DistanceCalc(PR_X[pt], PR_Y[pt], X1, Y1, X2, Y2);
                                PR_X[pt] = PR_X[pt] - (2.0 * Thedistance * Math.Cos((90.0 - Alfa) / PI));
                                PR_Y[pt] = PR_Y[pt] + (2.0 * Thedistance * Math.Sin((90.0 - Alfa) / PI));
                            }

                            Myglobals.RegionObjectNumber++;
                            ((MainForm)F).RegionObject[Myglobals.RegionObjectNumber] = new RegionObjects();
                            for (int pt = 1; pt <= PointNumbers; pt++)
                            {
                                ((MainForm)F).RegionObject[Myglobals.RegionObjectNumber].XReal[pt] = PR_X[pt];
                                ((MainForm)F).RegionObject[Myglobals.RegionObjectNumber].YReal[pt] = PR_Y[pt];
                                ((MainForm)F).RegionObject[Myglobals.RegionObjectNumber].ZReal[pt] = LLZ;
                            }
                            ((MainForm)F).RegionObject[Myglobals.RegionObjectNumber].PointNumbers = PointNumbers;
                            ((MainForm)F).RegionObject[Myglobals.RegionObjectNumber].InLayer = LLInLayer;
                            ((MainForm)F).RegionObject[Myglobals.RegionObjectNumber].InBlock = LLInBlock;
                            ((MainForm)F).RegionObject[Myglobals.RegionObjectNumber].Transparency = LLTransparency;
                            ((MainForm)F).RegionObject[Myglobals.RegionObjectNumber].HatchType = LLHatchType;
                            ((MainForm)F).RegionObject[Myglobals.RegionObjectNumber].HatchName = LLHatchName;
                            ((MainForm)F).RegionObject[Myglobals.RegionObjectNumber].ForeColor = ForeColor;
                            ((MainForm)F).RegionObject[Myglobals.RegionObjectNumber].BackColor = BackColor;
                            ((MainForm)F).RegionObject[Myglobals.RegionObjectNumber].Type = Type;
                        }
                    }
                }
            }

            // ---- Mirror Bar Group Objects ----
            int[] BarArray = new int[Myglobals.BarsNumber + 1];
            // BarArray lists the indices 1..BarsNumber and leaves slot 0 at 0. It is built once,
            // here, so every later ownership lookup through it sees only bars that existed before
            // this call appended anything. Bar copies made below are never found as owned by
            // another parent.
            for (int b = 1; b <= Myglobals.BarsNumber; b++) BarArray[b] = b;

            // RecBarArray does the same for ties. The shape loops search it to find the ties each
            // shape owns, and ties appended during this call lie outside it.
            int[] RecBarArray = new int[Myglobals.RecBarsNumber + 1];
            for (int r = 1; r <= Myglobals.RecBarsNumber; r++) RecBarArray[r] = r;

            // Mirror free BarsG
            for (int i = 1; i <= Myglobals.BarsNumber; i++)
            {
                if (((MainForm)F).BarG[i].ZR == DROWcls.levelValue[Myglobals.SelectedStory])
                {
                    // Only Type 1 bars are mirrored in this loop. Bars of other types are reached
                    // through their parent line or tie, via AddBarsToTieMirror.
                    if (((MainForm)F).BarG[i].Type == 1)
                    {
                        if (((MainForm)F).BarG[i].Selected == 2 || ((MainForm)F).BarG[i].Selected == 1)
                        {
                            // Free bars raise HasBObject1. That flag reaches only the final
                            // redraw, not the ID and temporary-file rebuild.
                            HasBObject1 = 1;
                            double LLX = ((MainForm)F).BarG[i].XR;
                            double LLY = ((MainForm)F).BarG[i].YR;
                            double LLZ = ((MainForm)F).BarG[i].ZR;
                            double LLDiameter = ((MainForm)F).BarG[i].DR;
                            float LLScale = ((MainForm)F).BarG[i].Scale;
                            int InLine = ((MainForm)F).BarG[i].InLine;
                            int LLType = ((MainForm)F).BarG[i].Type;
                            int InED = ((MainForm)F).BarG[i].InED;
                            int InREC = ((MainForm)F).BarG[i].InREC;
                            int Corner = ((MainForm)F).BarG[i].Corner;
                            int InCircle = ((MainForm)F).BarG[i].InCircle;

                            DistanceCalc(LLX, LLY, X1, Y1, X2, Y2);
                            DistanceCalc(LLX, LLY, X1, Y1, X2, Y2);
                            LLX = LLX - (2.0 * Thedistance * Math.Cos((90.0 - Alfa) / PI));
                            LLY = LLY + (2.0 * Thedistance * Math.Sin((90.0 - Alfa) / PI));

                            // Move mode writes ZR back with the value it already had, so only the
                            // bar's position changes.
                            if (deleteOriginal == 1)
                            {
                                ((MainForm)F).BarG[i].XR = LLX;
                                ((MainForm)F).BarG[i].YR = LLY;
                                ((MainForm)F).BarG[i].ZR = LLZ;
                            }
                            else
                            {
                                // A copied free bar keeps the source bar's InLine, InREC, InED,
                                // Corner and InCircle values, so it points at the same owners as
                                // the bar it came from.
                                Myglobals.BarsNumber++;
                                ((MainForm)F).BarG[Myglobals.BarsNumber] = new BarsG();
                                ((MainForm)F).BarG[Myglobals.BarsNumber].XR = LLX;
                                ((MainForm)F).BarG[Myglobals.BarsNumber].YR = LLY;
                                ((MainForm)F).BarG[Myglobals.BarsNumber].ZR = LLZ;
                                ((MainForm)F).BarG[Myglobals.BarsNumber].DR = LLDiameter;
                                ((MainForm)F).BarG[Myglobals.BarsNumber].Scale = LLScale;
                                ((MainForm)F).BarG[Myglobals.BarsNumber].InLine = InLine;
                                ((MainForm)F).BarG[Myglobals.BarsNumber].Type = LLType;
                                ((MainForm)F).BarG[Myglobals.BarsNumber].InED = InED;
                                ((MainForm)F).BarG[Myglobals.BarsNumber].InREC = InREC;
                                ((MainForm)F).BarG[Myglobals.BarsNumber].Corner = Corner;
                                ((MainForm)F).BarG[Myglobals.BarsNumber].InCircle = InCircle;
                            }
                        }
                    }
                }
            }

            // Mirror LineBarsG
            for (int i = 1; i <= Myglobals.LineBarsNumber; i++)
            {
                if (((MainForm)F).LineBarG[i].Z1R == DROWcls.levelValue[Myglobals.SelectedStory])
                {
                    if (((MainForm)F).LineBarG[i].Selected == 2 || ((MainForm)F).LineBarG[i].Selected == 1)
                    {
                            // The bars owned by this bar line are collected before the line is
                            // moved or copied, so the lookup still sees the original InLine
                            // values.
                            int[] LArray = BarArray.Where(x => ((MainForm)F).BarG[x].InLine == i).ToArray();
                        {
                            // HasBObject1 is raised for every selected bar line on the storey,
                            // even one that owns no bars, so the redraw still runs.
                            HasBObject1 = 1;
                            double LLX1 = ((MainForm)F).LineBarG[i].X1R;
                            double LLY1 = ((MainForm)F).LineBarG[i].Y1R;
                            double LLZ = ((MainForm)F).LineBarG[i].Z1R;
                            double LLXR = ((MainForm)F).LineBarG[i].X2R;
                            double LLYR = ((MainForm)F).LineBarG[i].Y2R;
                            double LLZR = ((MainForm)F).LineBarG[i].Z2R;
                            double LLZ1 = ((MainForm)F).LineBarG[i].ZR;
                            double LLDiameter = ((MainForm)F).LineBarG[i].DR;
                            // BarsNumbers, Distance and HasEndBars are copied to a new line
                            // unchanged. Reflecting both ends keeps the line's length, so these
                            // values still fit it.
                            int LLBarsNumbers = ((MainForm)F).LineBarG[i].BarsNumbers;
                            double LLDistance = ((MainForm)F).LineBarG[i].Distance;
                            int LLHasEndBars = ((MainForm)F).LineBarG[i].HasEndBars;

                            // Mirror line ends
                            DistanceCalc(LLX1, LLY1, X1, Y1, X2, Y2);
                            LLX1 = LLX1 - (2.0 * Thedistance * Math.Cos((90.0 - Alfa) / PI));
                            LLY1 = LLY1 + (2.0 * Thedistance * Math.Sin((90.0 - Alfa) / PI));

                            DistanceCalc(LLXR, LLYR, X1, Y1, X2, Y2);
                            LLXR = LLXR - (2.0 * Thedistance * Math.Cos((90.0 - Alfa) / PI));
                            LLYR = LLYR + (2.0 * Thedistance * Math.Sin((90.0 - Alfa) / PI));

                            // Move mode rewrites the line's ends first and then each owned bar.
                            // The owned bars are moved through AddBarsToTieMirror, not by the
                            // free-bar loop above, which only handles Type 1 bars.
                            if (deleteOriginal == 1)
                            {
                                ((MainForm)F).LineBarG[i].X1R = LLX1;
                                ((MainForm)F).LineBarG[i].Y1R = LLY1;
                                ((MainForm)F).LineBarG[i].Z1R = LLZ;
                                ((MainForm)F).LineBarG[i].X2R = LLXR;
                                ((MainForm)F).LineBarG[i].Y2R = LLYR;
                                ((MainForm)F).LineBarG[i].Z2R = LLZR;

                                // Move the constituent BarsG too
                                for (int j = 0; j < LArray.Length; j++)
                                {
                                    int q = LArray[j];
                                    // The final argument mirrors the same rules as deleteOriginal:
                                    // 1 moves the owned bar, and 0, used in the copy branch,
                                    // creates a new bar. The line index passed is the owner to
                                    // attach to.
                                    AddBarsToTieMirror(q, X1, Y1, X2, Y2, i, 0, 0, 1);
                                }
                            }
                            else
                            {
                                // The copied line gets the next index and takes DR, ZR and the bar
                                // settings from line i. Its owned bars are created against this
                                // new index just below.
                                Myglobals.LineBarsNumber++;
                                ((MainForm)F).LineBarG[Myglobals.LineBarsNumber] = new LineBarsG();
                                ((MainForm)F).LineBarG[Myglobals.LineBarsNumber].X1R = LLX1;
                                ((MainForm)F).LineBarG[Myglobals.LineBarsNumber].Y1R = LLY1;
                                ((MainForm)F).LineBarG[Myglobals.LineBarsNumber].Z1R = LLZ;
                                ((MainForm)F).LineBarG[Myglobals.LineBarsNumber].X2R = LLXR;
                                ((MainForm)F).LineBarG[Myglobals.LineBarsNumber].Y2R = LLYR;
                                ((MainForm)F).LineBarG[Myglobals.LineBarsNumber].Z2R = LLZR;
                                ((MainForm)F).LineBarG[Myglobals.LineBarsNumber].ZR = LLZ1;
                                ((MainForm)F).LineBarG[Myglobals.LineBarsNumber].DR = LLDiameter;
                                ((MainForm)F).LineBarG[Myglobals.LineBarsNumber].BarsNumbers = LLBarsNumbers;
                                ((MainForm)F).LineBarG[Myglobals.LineBarsNumber].Distance = LLDistance;
                                ((MainForm)F).LineBarG[Myglobals.LineBarsNumber].HasEndBars = LLHasEndBars;

                                // Create constituent BarsG on the new mirrored line
                                for (int j = 0; j < LArray.Length; j++)
                                {
                                    int q = LArray[j];
                                    // The new bars are attached to the copy's index. That index is
                                    // only valid because the counter was raised above.
                                    AddBarsToTieMirror(q, X1, Y1, X2, Y2, Myglobals.LineBarsNumber, 0, 0, 0);
                                }
                            }
                        }
                    }
                }
            }

            // Mirror MultiLineBarsG (EDs)
            for (int i = 1; i <= Myglobals.RecBarsNumber; i++)
            {
                // A tie's storey is read from the Z of its first ED entry.
                if (((MainForm)F).MultiLineBarsG[i].EDZ1R[1] == DROWcls.levelValue[Myglobals.SelectedStory])
                {
                    // Only free ties are handled here. Ties owned by a rectangular, flanged-wall
                    // or tee shape are moved together with their shape further down.
                    if (((MainForm)F).MultiLineBarsG[i].InRecShape == 0 & ((MainForm)F).MultiLineBarsG[i].InFlangedWallShape == 0 & ((MainForm)F).MultiLineBarsG[i].InTeeShape == 0)
                    {
                        // Selection of a tie is read from its first ED entry only.
                        if (((MainForm)F).MultiLineBarsG[i].EDSelected[1] == 2 || ((MainForm)F).MultiLineBarsG[i].EDSelected[1] == 1)
                        {
                            // EDArray collects the bars whose InREC is i before the tie is changed
                            // or copied, so its members are always the bars of tie i as it stood
                            // at the start.
                            int[] EDArray = BarArray.Where(x => ((MainForm)F).BarG[x].InREC == i).ToArray();
                            {
                                HasBObject2 = 1;
                                // PointNumbers counts the tie's points. Every per-point array has
                                // one extra entry, index PointNumbers + 1, which all the loops
                                // below visit as well.
                                int LLPointNumbers = ((MainForm)F).MultiLineBarsG[i].PointNumbers;
                                double LLED1Z = ((MainForm)F).MultiLineBarsG[i].EDZ1R[1];
                                // Point arrays run 1..PointNumbers+1 and are sized +2 so that
                                // index stays in range.
                                double[] LLED1X = new double[LLPointNumbers + 2];
                                double[] LLED1Y = new double[LLPointNumbers + 2];
                                double[] LLED2X = new double[LLPointNumbers + 2];
                                double[] LLED2Y = new double[LLPointNumbers + 2];
                                double[] LLPointX = new double[LLPointNumbers + 2];
                                double[] LLPointY = new double[LLPointNumbers + 2];
                                double[] LLCornerX = new double[LLPointNumbers + 2];
                                double[] LLCornerY = new double[LLPointNumbers + 2];
                                double LLCenterX = ((MainForm)F).MultiLineBarsG[i].CenterX;
                                double LLCenterY = ((MainForm)F).MultiLineBarsG[i].CenterY;

                                for (int k = 1; k <= LLPointNumbers + 1; k++)
                                {
                                    LLED1X[k] = ((MainForm)F).MultiLineBarsG[i].EDX1R[k];
                                    LLED1Y[k] = ((MainForm)F).MultiLineBarsG[i].EDY1R[k];
                                    LLED2X[k] = ((MainForm)F).MultiLineBarsG[i].EDX2R[k];
                                    LLED2Y[k] = ((MainForm)F).MultiLineBarsG[i].EDY2R[k];
                                    LLPointX[k] = ((MainForm)F).MultiLineBarsG[i].PointXR[k];
                                    LLPointY[k] = ((MainForm)F).MultiLineBarsG[i].PointYR[k];
                                    LLCornerX[k] = ((MainForm)F).MultiLineBarsG[i].CornerXR[k];
                                    LLCornerY[k] = ((MainForm)F).MultiLineBarsG[i].CornerYR[k];
                                }

                                // Mirror all points
                                for (int k = 1; k <= LLPointNumbers + 1; k++)
                                {
                                    // ED1, ED2, the points and the corner centres are reflected
                                    // together at each index, so they stay aligned index by index.
                                    DistanceCalc(LLED1X[k], LLED1Y[k], X1, Y1, X2, Y2);
                                    LLED1X[k] = LLED1X[k] - (2.0 * Thedistance * Math.Cos((90.0 - Alfa) / PI));
                                    LLED1Y[k] = LLED1Y[k] + (2.0 * Thedistance * Math.Sin((90.0 - Alfa) / PI));

                                    DistanceCalc(LLED2X[k], LLED2Y[k], X1, Y1, X2, Y2);
                                    LLED2X[k] = LLED2X[k] - (2.0 * Thedistance * Math.Cos((90.0 - Alfa) / PI));
                                    LLED2Y[k] = LLED2Y[k] + (2.0 * Thedistance * Math.Sin((90.0 - Alfa) / PI));

                                    DistanceCalc(LLPointX[k], LLPointY[k], X1, Y1, X2, Y2);
                                    LLPointX[k] = LLPointX[k] - (2.0 * Thedistance * Math.Cos((90.0 - Alfa) / PI));
                                    LLPointY[k] = LLPointY[k] + (2.0 * Thedistance * Math.Sin((90.0 - Alfa) / PI));

                                    DistanceCalc(LLCornerX[k], LLCornerY[k], X1, Y1, X2, Y2);
                                    LLCornerX[k] = LLCornerX[k] - (2.0 * Thedistance * Math.Cos((90.0 - Alfa) / PI));
                                    LLCornerY[k] = LLCornerY[k] + (2.0 * Thedistance * Math.Sin((90.0 - Alfa) / PI));
                                }

                                // Mirror center
                                DistanceCalc(LLCenterX, LLCenterY, X1, Y1, X2, Y2);
                                LLCenterX = LLCenterX - (2.0 * Thedistance * Math.Cos((90.0 - Alfa) / PI));
                                LLCenterY = LLCenterY + (2.0 * Thedistance * Math.Sin((90.0 - Alfa) / PI));

                                // Compute new rotation angle
                                double ARC1 = Math.Atan2(
                                    (LLPointY[2] + LLPointY[3]) / 2.0 - LLCenterY,
                                    (LLPointX[2] + LLPointX[3]) / 2.0 - LLCenterX);
                                // The rotation is the direction from the reflected centre to the
                                // midpoint of points 2 and 3, turned by 180°. Example: if that
                                // midpoint lies straight along +X from the centre, Atan2 gives 0
                                // and the stored angle is 180.
                                double ARC2 = ARC1 * 180.0 / Math.PI;
                                if (ARC2 < 0) ARC2 = 360.0 + ARC2;
                                ARC2 = ARC2 + 180.0;
                                // Only values above 360 are reduced. A midpoint at 180° therefore
                                // gives exactly 360, which is stored as it is.
                                if (ARC2 > 360) ARC2 = ARC2 - 360.0;

                                // Swap the AnyPoint side
                                int LLAnyPoint = ((MainForm)F).MultiLineBarsG[i].AnyPoint;
                                // Reflection exchanges sides, so side 1 trades with 2 and side 3
                                // with 4. Any other value passes through unchanged.
                                int AnyPointSwap = LLAnyPoint;
                                if (LLAnyPoint == 1) AnyPointSwap = 2;
                                else if (LLAnyPoint == 2) AnyPointSwap = 1;
                                else if (LLAnyPoint == 3) AnyPointSwap = 4;
                                else if (LLAnyPoint == 4) AnyPointSwap = 3;

                                // Swap point pairs
                                double LL5 = 0, LL6 = 0, LL55 = 0, LL66 = 0;

                                // Swap index 1,2
                                LL55 = LLED1X[1]; LL66 = LLED1Y[1];
                                LL5 = LLED1X[2]; LL6 = LLED1Y[2];
                                LLED1X[1] = LL5; LLED1Y[1] = LL6; LLED1X[2] = LL55; LLED1Y[2] = LL66;

                                // Swap index 3,4
                                LL55 = LLED1X[3]; LL66 = LLED1Y[3];
                                LL5 = LLED1X[4]; LL6 = LLED1Y[4];
                                LLED1X[3] = LL5; LLED1Y[3] = LL6; LLED1X[4] = LL55; LLED1Y[4] = LL66;

                                // EDX2/EDY2
                                LL55 = LLED2X[1]; LL66 = LLED2Y[1];
                                LL5 = LLED2X[2]; LL6 = LLED2Y[2];
                                LLED2X[1] = LL5; LLED2Y[1] = LL6; LLED2X[2] = LL55; LLED2Y[2] = LL66;

                                LL55 = LLED2X[3]; LL66 = LLED2Y[3];
                                LL5 = LLED2X[4]; LL6 = LLED2Y[4];
                                LLED2X[3] = LL5; LLED2Y[3] = LL6; LLED2X[4] = LL55; LLED2Y[4] = LL66;

                                // Swap point coordinate pairs
                                LL55 = LLPointX[1]; LL66 = LLPointY[1];
                                LL5 = LLPointX[2]; LL6 = LLPointY[2];
                                LLPointX[1] = LL5; LLPointY[1] = LL6; LLPointX[2] = LL55; LLPointY[2] = LL66;

                                LL55 = LLPointX[3]; LL66 = LLPointY[3];
                                LL5 = LLPointX[4]; LL6 = LLPointY[4];
                                LLPointX[3] = LL5; LLPointY[3] = LL6; LLPointX[4] = LL55; LLPointY[4] = LL66;

                                // The tie's centre and rotation are written before the per-point
                                // loop, and CenterZ takes the first ED's Z.
                                if (deleteOriginal == 1)
                                {
                                    ((MainForm)F).MultiLineBarsG[i].CenterX = LLCenterX;
                                    ((MainForm)F).MultiLineBarsG[i].CenterY = LLCenterY;
                                    ((MainForm)F).MultiLineBarsG[i].CenterZ = LLED1Z;
                                    ((MainForm)F).MultiLineBarsG[i].RotationAngle = (float)ARC2;

                                    // This loop reads the corner data from the stored values,
                                    // which are still unmirrored at the moment each k is read, and
                                    // only then overwrites CornerXR and the related entries.
                                    for (int k = 1; k <= LLPointNumbers + 1; k++)
                                    {
                                        double PAngle1 = ((MainForm)F).MultiLineBarsG[i].CornerAngle1[k];
                                        double PAngle2 = ((MainForm)F).MultiLineBarsG[i].CornerAngle2[k];
                                        double PDiameter = ((MainForm)F).MultiLineBarsG[i].CornerDR[k];
                                        double PX = ((MainForm)F).MultiLineBarsG[i].CornerXR[k];
                                        double PY = ((MainForm)F).MultiLineBarsG[i].CornerYR[k];

                                        // Each corner arc is mirrored like an arc: its new start
                                        // is the angle of the mirrored end point around the
                                        // mirrored corner centre, and CornerAngle2 keeps the
                                        // sweep.
                                        double PAngleA = PAngle1 + PAngle2;
                                        if (PAngleA >= 360) PAngleA = PAngleA - 360;
                                        // The corner arc's ends sit half of CornerDR from the
                                        // corner centre. Example: corner centre (2,2), CornerDR 1,
                                        // CornerAngle1 90 and CornerAngle2 90 put the start at
                                        // (2,2.5) and the end at (1.5,2).
                                        double PX1 = PX + (PDiameter / 2.0) * Math.Cos(PAngle1 * (Math.PI / 180.0));
                                        double PY1 = PY + (PDiameter / 2.0) * Math.Sin(PAngle1 * (Math.PI / 180.0));
                                        double PXR1 = PX + (PDiameter / 2.0) * Math.Cos(PAngleA * (Math.PI / 180.0));
                                        double PYR1 = PY + (PDiameter / 2.0) * Math.Sin(PAngleA * (Math.PI / 180.0));

                                        DistanceCalc(PX1, PY1, X1, Y1, X2, Y2);
                                        double PX11 = PX1 - (2.0 * Thedistance * Math.Cos((90.0 - Alfa) / PI));
                                        double PY11 = PY1 + (2.0 * Thedistance * Math.Sin((90.0 - Alfa) / PI));
                                        DistanceCalc(PXR1, PYR1, X1, Y1, X2, Y2);
                                        double PXR2 = PXR1 - (2.0 * Thedistance * Math.Cos((90.0 - Alfa) / PI));
                                        double PYR2 = PYR1 + (2.0 * Thedistance * Math.Sin((90.0 - Alfa) / PI));
                                        // The corner centre is reflected again here from PX and
                                        // PY. The result matches LLCornerX[k] and LLCornerY[k],
                                        // which were reflected from the same stored values
                                        // earlier.
                                        DistanceCalc(PX, PY, X1, Y1, X2, Y2);
                                        double LLX = PX - (2.0 * Thedistance * Math.Cos((90.0 - Alfa) / PI));
                                        double LLY = PY + (2.0 * Thedistance * Math.Sin((90.0 - Alfa) / PI));

                                        // Continuing the example across the vertical line x = 2:
                                        // the centre (2,2) lies on the line and stays, and the end
                                        // (1.5,2) moves to (2.5,2). Atan2(0, 0.5) gives 0, so the
                                        // corner now spans 0° to 90°, the mirror image of 90° to
                                        // 180°.
                                        double ARCb = Math.Atan2(PYR2 - LLY, PXR2 - LLX);
                                        double ARCc = ARCb * 180.0 / Math.PI;
                                        if (ARCc < 0) ARCc = 360.0 + ARCc;
                                        // Only CornerAngle1 is rewritten for the corner arc.
                                        // CornerAngle2 and CornerDR keep their stored values,
                                        // because reflection keeps both sweep and radius. AnyPoint
                                        // is written on every pass with the same swapped value,
                                        // and every Z takes the first ED's Z.
                                        PAngle1 = ARCc;

                                        ((MainForm)F).MultiLineBarsG[i].CornerAngle1[k] = (float)PAngle1;
                                        ((MainForm)F).MultiLineBarsG[i].AnyPoint = AnyPointSwap;
                                        ((MainForm)F).MultiLineBarsG[i].EDX1R[k] = LLED1X[k];
                                        ((MainForm)F).MultiLineBarsG[i].EDY1R[k] = LLED1Y[k];
                                        ((MainForm)F).MultiLineBarsG[i].EDZ1R[k] = LLED1Z;
                                        ((MainForm)F).MultiLineBarsG[i].EDX2R[k] = LLED2X[k];
                                        ((MainForm)F).MultiLineBarsG[i].EDY2R[k] = LLED2Y[k];
                                        ((MainForm)F).MultiLineBarsG[i].EDZ2R[k] = LLED1Z;
                                        ((MainForm)F).MultiLineBarsG[i].PointXR[k] = LLPointX[k];
                                        ((MainForm)F).MultiLineBarsG[i].PointYR[k] = LLPointY[k];
                                        ((MainForm)F).MultiLineBarsG[i].PointZR[k] = LLED1Z;
                                        ((MainForm)F).MultiLineBarsG[i].CornerXR[k] = LLCornerX[k];
                                        ((MainForm)F).MultiLineBarsG[i].CornerYR[k] = LLCornerY[k];
                                        ((MainForm)F).MultiLineBarsG[i].CornerZR[k] = LLED1Z;
                                    }

                                    // Move the constituent BarsG too
                                    for (int j = 0; j < EDArray.Length; j++)
                                    {
                                        int q = EDArray[j];
                                        // The owned bars are found by InREC == i, using the
                                        // snapshot taken before this tie changed.
                                        AddBarsToTieMirror(q, X1, Y1, X2, Y2, 0, i, 0, 1);
                                    }
                                }
                                else
                                {
                                    // The new tie takes its shape and bar settings from tie i and
                                    // the reflected geometry. InRecShape is copied too and is
                                    // always 0 here, because only ties owned by no shape reach
                                    // this branch.
                                    Myglobals.RecBarsNumber++;
                                    ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber] = new MultiLineBarsG();
                                    ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].RotationAngle = (float)ARC2;
                                    ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].PointNumbers = ((MainForm)F).MultiLineBarsG[i].PointNumbers;
                                    ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].InRecShape = ((MainForm)F).MultiLineBarsG[i].InRecShape;
                                    ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].IsMain = ((MainForm)F).MultiLineBarsG[i].IsMain;
                                    ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].Scale = ((MainForm)F).MultiLineBarsG[i].Scale;
                                    ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].Width = ((MainForm)F).MultiLineBarsG[i].Width;
                                    ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].Height = ((MainForm)F).MultiLineBarsG[i].Height;
                                    ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].TIEDR = ((MainForm)F).MultiLineBarsG[i].TIEDR;
                                    ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].Type = ((MainForm)F).MultiLineBarsG[i].Type;
                                    ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].EDDistance = ((MainForm)F).MultiLineBarsG[i].EDDistance;
                                    ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].AnyPoint = AnyPointSwap;
                                    ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].StartL = ((MainForm)F).MultiLineBarsG[i].StartL;
                                    ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].EndL = ((MainForm)F).MultiLineBarsG[i].EndL;
                                    ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].StartAngle = ((MainForm)F).MultiLineBarsG[i].StartAngle;
                                    ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].EndAngle = ((MainForm)F).MultiLineBarsG[i].EndAngle;
                                    ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].StartDIR = ((MainForm)F).MultiLineBarsG[i].StartDIR;
                                    ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].EndDIR = ((MainForm)F).MultiLineBarsG[i].EndDIR;
                                    ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].CORDR = ((MainForm)F).MultiLineBarsG[i].CORDR;
                                    ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].EDDR = ((MainForm)F).MultiLineBarsG[i].EDDR;
                                    ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].EDDistance = ((MainForm)F).MultiLineBarsG[i].EDDistance;
                                    ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].EDBarsNumbers = ((MainForm)F).MultiLineBarsG[i].EDBarsNumbers;

                                    // Corner arcs are rebuilt from tie i, whose stored geometry is
                                    // still unchanged in copy mode. PointSide, PointOffset,
                                    // CornerDR and CornerAngle2 are copied as they are.
                                    for (int k = 1; k <= LLPointNumbers + 1; k++)
                                    {
                                        double PAngle1 = ((MainForm)F).MultiLineBarsG[i].CornerAngle1[k];
                                        double PAngle2 = ((MainForm)F).MultiLineBarsG[i].CornerAngle2[k];
                                        double PDiameter = ((MainForm)F).MultiLineBarsG[i].CornerDR[k];
                                        double PX = ((MainForm)F).MultiLineBarsG[i].CornerXR[k];
                                        double PY = ((MainForm)F).MultiLineBarsG[i].CornerYR[k];

                                        double PAngleA = PAngle1 + PAngle2;
                                        if (PAngleA >= 360) PAngleA = PAngleA - 360;
                                        double PX1 = PX + (PDiameter / 2.0) * Math.Cos(PAngle1 * (Math.PI / 180.0));
                                        double PY1 = PY + (PDiameter / 2.0) * Math.Sin(PAngle1 * (Math.PI / 180.0));
                                        double PXR1 = PX + (PDiameter / 2.0) * Math.Cos(PAngleA * (Math.PI / 180.0));
                                        double PYR1 = PY + (PDiameter / 2.0) * Math.Sin(PAngleA * (Math.PI / 180.0));
                                        DistanceCalc(PX1, PY1, X1, Y1, X2, Y2);
                                        double PX11 = PX1 - (2.0 * Thedistance * Math.Cos((90.0 - Alfa) / PI));
                                        double PY11 = PY1 + (2.0 * Thedistance * Math.Sin((90.0 - Alfa) / PI));
                                        DistanceCalc(PXR1, PYR1, X1, Y1, X2, Y2);
                                        double PXR2 = PXR1 - (2.0 * Thedistance * Math.Cos((90.0 - Alfa) / PI));
                                        double PYR2 = PYR1 + (2.0 * Thedistance * Math.Sin((90.0 - Alfa) / PI));
                                        DistanceCalc(PX, PY, X1, Y1, X2, Y2);
                                        double LLX = PX - (2.0 * Thedistance * Math.Cos((90.0 - Alfa) / PI));
                                        double LLY = PY + (2.0 * Thedistance * Math.Sin((90.0 - Alfa) / PI));

                                        double ARCb = Math.Atan2(PYR2 - LLY, PXR2 - LLX);
                                        double ARCc = ARCb * 180.0 / Math.PI;
                                        if (ARCc < 0) ARCc = 360.0 + ARCc;
                                        PAngle1 = ARCc;

                                        ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].EDX1R[k] = LLED1X[k];
                                        ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].EDY1R[k] = LLED1Y[k];
                                        ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].EDZ1R[k] = LLED1Z;
                                        ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].EDX2R[k] = LLED2X[k];
                                        ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].EDY2R[k] = LLED2Y[k];
                                        ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].EDZ2R[k] = LLED1Z;
                                        ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].PointXR[k] = LLPointX[k];
                                        ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].PointYR[k] = LLPointY[k];
                                        ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].PointZR[k] = LLED1Z;
                                        ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].CornerXR[k] = LLCornerX[k];
                                        ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].CornerYR[k] = LLCornerY[k];
                                        ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].CornerZR[k] = LLED1Z;
                                        ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].PointSide[k] = ((MainForm)F).MultiLineBarsG[i].PointSide[k];
                                        ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].PointOffset[k] = ((MainForm)F).MultiLineBarsG[i].PointOffset[k];
                                        ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].CornerDR[k] = ((MainForm)F).MultiLineBarsG[i].CornerDR[k];
                                        ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].CornerAngle1[k] = (float)PAngle1;
                                        ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].CornerAngle2[k] = ((MainForm)F).MultiLineBarsG[i].CornerAngle2[k];
                                    }
                                    ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].CenterX = LLCenterX;
                                    ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].CenterY = LLCenterY;
                                    ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].CenterZ = LLED1Z;

                                    // Create constituent BarsG for the new mirrored ED
                                    for (int j = 0; j < EDArray.Length; j++)
                                    {
                                        int q = EDArray[j];
                                        // The new bars attach to the new tie's index, which is the
                                        // freshly raised RecBarsNumber.
                                        AddBarsToTieMirror(q, X1, Y1, X2, Y2, 0, Myglobals.RecBarsNumber, 0, 0);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // ---- Mirror RecShapeG (rectangular shapes) ----
            for (int i = 1; i <= Myglobals.RecShapeNumber; i++)
            {
                // Rectangular shapes are filtered by CenterZ and, like ties, count as selected
                // through their first ED entry.
                if (((MainForm)F).RecShapeG[i].CenterZ == DROWcls.levelValue[Myglobals.SelectedStory])
                {
                    if (((MainForm)F).RecShapeG[i].EDSelected[1] == 2 || ((MainForm)F).RecShapeG[i].EDSelected[1] == 1)
                    {
                        // RecArray holds the ties whose InRecShape is i. It is taken from the list
                        // of indices that existed before the call, and before the shape is moved
                        // or copied.
                        int[] RecArray = RecBarArray.Where(x => ((MainForm)F).MultiLineBarsG[x].InRecShape == i).ToArray();
                        {
                            HasBObject2 = 1;
                            // A rectangular shape always has 4 ED entries.
                            int LLPointNumbers = 4;
                            double[] LLED1X = new double[LLPointNumbers + 2];
                            double[] LLED1Y = new double[LLPointNumbers + 2];
                            double[] LLED2X = new double[LLPointNumbers + 2];
                            double[] LLED2Y = new double[LLPointNumbers + 2];

                            for (int k = 1; k <= LLPointNumbers; k++)
                            {
                                LLED1X[k] = ((MainForm)F).RecShapeG[i].EDX1R[k];
                                LLED1Y[k] = ((MainForm)F).RecShapeG[i].EDY1R[k];
                                LLED2X[k] = ((MainForm)F).RecShapeG[i].EDX2R[k];
                                LLED2Y[k] = ((MainForm)F).RecShapeG[i].EDY2R[k];
                            }

                            double LLCenterX = ((MainForm)F).RecShapeG[i].CenterX;
                            double LLCenterY = ((MainForm)F).RecShapeG[i].CenterY;
                            double LLCenterZ = ((MainForm)F).RecShapeG[i].CenterZ;

                            // Mirror ED coordinates
                            for (int k = 1; k <= LLPointNumbers; k++)
                            {
                                DistanceCalc(LLED1X[k], LLED1Y[k], X1, Y1, X2, Y2);
                                LLED1X[k] = LLED1X[k] - (2.0 * Thedistance * Math.Cos((90.0 - Alfa) / PI));
                                LLED1Y[k] = LLED1Y[k] + (2.0 * Thedistance * Math.Sin((90.0 - Alfa) / PI));

                                DistanceCalc(LLED2X[k], LLED2Y[k], X1, Y1, X2, Y2);
                                LLED2X[k] = LLED2X[k] - (2.0 * Thedistance * Math.Cos((90.0 - Alfa) / PI));
                                LLED2Y[k] = LLED2Y[k] + (2.0 * Thedistance * Math.Sin((90.0 - Alfa) / PI));
                            }

                            // Mirror center
                            DistanceCalc(LLCenterX, LLCenterY, X1, Y1, X2, Y2);
                            double LLCX = LLCenterX - (2.0 * Thedistance * Math.Cos((90.0 - Alfa) / PI));
                            double LLCY = LLCenterY + (2.0 * Thedistance * Math.Sin((90.0 - Alfa) / PI));

                            // Compute new rotation angle
                            double ARC1 = Math.Atan2((LLED1Y[2] + LLED1Y[3]) / 2.0 - LLCY, (LLED1X[2] + LLED1X[3]) / 2.0 - LLCX);
                            // The rule is the same as for ties: the direction from the reflected
                            // centre to the midpoint of ED1 points 2 and 3, plus 180°, reduced
                            // only when above 360.
                            double ARC2 = ARC1 * 180.0 / Math.PI;
                            if (ARC2 < 0) ARC2 = 360.0 + ARC2;
                            ARC2 = ARC2 + 180.0;
                            if (ARC2 > 360) ARC2 = ARC2 - 360.0;

                            // Swap cap sides
                            double LL5 = 0, LL6 = 0, LL55 = 0, LL66 = 0;

                            // Swap index 1,2
                            LL55 = LLED1X[1]; LL66 = LLED1Y[1];
                            // As with ties, pairs 1/2 and 3/4 of both ED ends are exchanged
                            // because reflection reverses their order. With four entries in arrays
                            // of six, every index here is in range.
                            LL5 = LLED1X[2]; LL6 = LLED1Y[2];
                            LLED1X[1] = LL5; LLED1Y[1] = LL6; LLED1X[2] = LL55; LLED1Y[2] = LL66;

                            // Swap index 3,4
                            LL55 = LLED1X[3]; LL66 = LLED1Y[3];
                            LL5 = LLED1X[4]; LL6 = LLED1Y[4];
                            LLED1X[3] = LL5; LLED1Y[3] = LL6; LLED1X[4] = LL55; LLED1Y[4] = LL66;

                            // EDX2/EDY2
                            LL55 = LLED2X[1]; LL66 = LLED2Y[1];
                            LL5 = LLED2X[2]; LL6 = LLED2Y[2];
                            LLED2X[1] = LL5; LLED2Y[1] = LL6; LLED2X[2] = LL55; LLED2Y[2] = LL66;

                            LL55 = LLED2X[3]; LL66 = LLED2Y[3];
                            LL5 = LLED2X[4]; LL6 = LLED2Y[4];
                            LLED2X[3] = LL5; LLED2Y[3] = LL6; LLED2X[4] = LL55; LLED2Y[4] = LL66;

                            // Move mode writes the shape's Z values back with the CenterZ they
                            // already had, so only X, Y and the rotation change before the owned
                            // ties are handled.
                            if (deleteOriginal == 1)
                            {
                                ((MainForm)F).RecShapeG[i].RotationAngle = (float)ARC2;
                                ((MainForm)F).RecShapeG[i].CenterX = LLCX;
                                ((MainForm)F).RecShapeG[i].CenterY = LLCY;
                                ((MainForm)F).RecShapeG[i].CenterZ = LLCenterZ;
                                for (int k = 1; k <= LLPointNumbers; k++)
                                {
                                    ((MainForm)F).RecShapeG[i].EDX1R[k] = LLED1X[k];
                                    ((MainForm)F).RecShapeG[i].EDY1R[k] = LLED1Y[k];
                                    ((MainForm)F).RecShapeG[i].EDZ1R[k] = LLCenterZ;
                                    ((MainForm)F).RecShapeG[i].EDX2R[k] = LLED2X[k];
                                    ((MainForm)F).RecShapeG[i].EDY2R[k] = LLED2Y[k];
                                    ((MainForm)F).RecShapeG[i].EDZ2R[k] = LLCenterZ;
                                }

                                // Mirror constituent ties and their bars
                                for (int j = 0; j < RecArray.Length; j++)
                                {
                                    int ii = RecArray[j];
                                    // Each owned tie is mirrored before its bars are looked up.
                                    // The bars are matched by InREC == ii, the tie's index, which
                                    // does not change in move mode.
                                    AddTieToRecMirror(ii, X1, Y1, X2, Y2, i, 0, 0, 1);
                                    // This lookup runs once per tie against BarArray, so only bars
                                    // that existed before the call are matched to tie ii.
                                    int[] TieBarArray = BarArray.Where(x => ((MainForm)F).BarG[x].InREC == ii).ToArray();
                                    for (int j2 = 0; j2 < TieBarArray.Length; j2++)
                                    {
                                        int q = TieBarArray[j2];
                                        AddBarsToTieMirror(q, X1, Y1, X2, Y2, 0, ii, 0, 1);
                                    }
                                }
                            }
                            else
                            {
                                Myglobals.RecShapeNumber++;
                                ((MainForm)F).RecShapeG[Myglobals.RecShapeNumber] = new RecShapesG();
                                ((MainForm)F).RecShapeG[Myglobals.RecShapeNumber].RotationAngle = (float)ARC2;
                                ((MainForm)F).RecShapeG[Myglobals.RecShapeNumber].Scale = ((MainForm)F).RecShapeG[i].Scale;
                                ((MainForm)F).RecShapeG[Myglobals.RecShapeNumber].Width = ((MainForm)F).RecShapeG[i].Width;
                                ((MainForm)F).RecShapeG[Myglobals.RecShapeNumber].Height = ((MainForm)F).RecShapeG[i].Height;
                                ((MainForm)F).RecShapeG[Myglobals.RecShapeNumber].HasReinforcment = ((MainForm)F).RecShapeG[i].HasReinforcment;
                                // With reinforcement, ApplyedToRecBars is filled with
                                // RecBarsNumber + 1, the next free tie index. It must be set
                                // before the tie loop below raises the counter. Example: with 10
                                // ties it becomes 11.
                                if (((MainForm)F).RecShapeG[Myglobals.RecShapeNumber].HasReinforcment != 0)
                                {
                                    ((MainForm)F).RecShapeG[Myglobals.RecShapeNumber].ApplyedToRecBars = Myglobals.RecBarsNumber + 1;
                                }
                                ((MainForm)F).RecShapeG[Myglobals.RecShapeNumber].EDCoverR = ((MainForm)F).RecShapeG[i].EDCoverR;
                                ((MainForm)F).RecShapeG[Myglobals.RecShapeNumber].CenterX = LLCX;
                                ((MainForm)F).RecShapeG[Myglobals.RecShapeNumber].CenterY = LLCY;
                                ((MainForm)F).RecShapeG[Myglobals.RecShapeNumber].CenterZ = LLCenterZ;
                                for (int k = 1; k <= LLPointNumbers; k++)
                                {
                                    ((MainForm)F).RecShapeG[Myglobals.RecShapeNumber].EDX1R[k] = LLED1X[k];
                                    ((MainForm)F).RecShapeG[Myglobals.RecShapeNumber].EDY1R[k] = LLED1Y[k];
                                    ((MainForm)F).RecShapeG[Myglobals.RecShapeNumber].EDZ1R[k] = LLCenterZ;
                                    ((MainForm)F).RecShapeG[Myglobals.RecShapeNumber].EDX2R[k] = LLED2X[k];
                                    ((MainForm)F).RecShapeG[Myglobals.RecShapeNumber].EDY2R[k] = LLED2Y[k];
                                    ((MainForm)F).RecShapeG[Myglobals.RecShapeNumber].EDZ2R[k] = LLCenterZ;
                                }

                                // Create new constituent ties and their bars
                                for (int j = 0; j < RecArray.Length; j++)
                                {
                                    int ii = RecArray[j];
                                    // Each new tie is created first, so RecBarsNumber is its index
                                    // when its bars are attached just below.
                                    AddTieToRecMirror(ii, X1, Y1, X2, Y2, Myglobals.RecShapeNumber, 0, 0, 0);
                                    // Bars are still looked up by the source tie index ii, not the
                                    // new one. Copies made during this call are not in BarArray
                                    // and could not be found.
                                    int[] TieBarArray = BarArray.Where(x => ((MainForm)F).BarG[x].InREC == ii).ToArray();
                                    for (int j2 = 0; j2 < TieBarArray.Length; j2++)
                                    {
                                        int q = TieBarArray[j2];
                                        // Bars are still found from the original tie ii. Their
                                        // copies attach to the tie that was just created.
                                        AddBarsToTieMirror(q, X1, Y1, X2, Y2, 0, Myglobals.RecBarsNumber, 0, 0);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // ---- Mirror FlangedWallShapeG ----
            for (int i = 1; i <= Myglobals.FlangedWallShapeNumber; i++)
            {
                // Flanged walls are chosen by their own Selected value alone. Unlike the loops
                // above, no storey Z test is applied.
                if (((MainForm)F).FlangedWallShapeG[i].Selected == 2 || ((MainForm)F).FlangedWallShapeG[i].Selected == 1)
                {
                    // FlBarArray lists the ties whose InFlangedWallShape is i, taken from the list
                    // of indices that existed before the call.
                    int[] FlBarArray = RecBarArray.Where(x => ((MainForm)F).MultiLineBarsG[x].InFlangedWallShape == i).ToArray();
                    {
                        HasBObject2 = 1;
                        // A flanged wall outline always has 12 vertices.
                        int LLPointNumbers = 12;
                        double[] LLPX = new double[LLPointNumbers + 2];
                        double[] LLPY = new double[LLPointNumbers + 2];

                        for (int k = 1; k <= LLPointNumbers; k++)
                        {
                            LLPX[k] = ((MainForm)F).FlangedWallShapeG[i].PointXReal[k];
                            LLPY[k] = ((MainForm)F).FlangedWallShapeG[i].PointYReal[k];
                        }

                        double LLCenterX = ((MainForm)F).FlangedWallShapeG[i].CenterX;
                        double LLCenterY = ((MainForm)F).FlangedWallShapeG[i].CenterY;

                        // Mirror all polygon vertices
                        for (int k = 1; k <= LLPointNumbers; k++)
                        {
                            DistanceCalc(LLPX[k], LLPY[k], X1, Y1, X2, Y2);
                            LLPX[k] = LLPX[k] - (2.0 * Thedistance * Math.Cos((90.0 - Alfa) / PI));
                            LLPY[k] = LLPY[k] + (2.0 * Thedistance * Math.Sin((90.0 - Alfa) / PI));
                        }

                        // Mirror center
                        DistanceCalc(LLCenterX, LLCenterY, X1, Y1, X2, Y2);
                        double LLCX = LLCenterX - (2.0 * Thedistance * Math.Cos((90.0 - Alfa) / PI));
                        double LLCY = LLCenterY + (2.0 * Thedistance * Math.Sin((90.0 - Alfa) / PI));

                        // Compute new rotation angle
                        double ARC1 = Math.Atan2((LLPY[4] + LLPY[9]) / 2.0 - LLCY, (LLPX[4] + LLPX[9]) / 2.0 - LLCX);
                        // The rotation points from the reflected centre to the midpoint of
                        // vertices 4 and 9, plus 180°, reduced only when above 360.
                        double ARC2 = ARC1 * 180.0 / Math.PI;
                        if (ARC2 < 0) ARC2 = 360.0 + ARC2;
                        ARC2 = ARC2 + 180.0;
                        if (ARC2 > 360) ARC2 = ARC2 - 360.0;

                        // Swap cap sides
                        double LL5 = 0, LL6 = 0, LL55 = 0, LL66 = 0;

                        // Reverse the point order within each group of six points
                        for (int r = 1; r <= 2; r++)
                        {
                            // The first pass reverses vertices 1 to 6. The second, with k2 = 6,
                            // reverses 7 to 12, so 7 trades with 12, 8 with 11 and 9 with 10.
                            // Example: after both passes the vertex stored at 7 is the one that
                            // was at 12.
                            int k2 = 0;
                            if (r == 2) k2 = 6;
                            // Swap index 1,6
                            LL55 = LLPX[1 + k2]; LL66 = LLPY[1 + k2];
                            LL5 = LLPX[6 + k2]; LL6 = LLPY[6 + k2];
                            LLPX[1 + k2] = LL5; LLPY[1 + k2] = LL6; LLPX[6 + k2] = LL55; LLPY[6 + k2] = LL66;

                            // Swap index 2,5
                            LL55 = LLPX[2 + k2]; LL66 = LLPY[2 + k2];
                            LL5 = LLPX[5 + k2]; LL6 = LLPY[5 + k2];
                            LLPX[2 + k2] = LL5; LLPY[2 + k2] = LL6; LLPX[5 + k2] = LL55; LLPY[5 + k2] = LL66;

                            // Swap index 3,4
                            LL55 = LLPX[3 + k2]; LL66 = LLPY[3 + k2];
                            LL5 = LLPX[4 + k2]; LL6 = LLPY[4 + k2];
                            LLPX[3 + k2] = LL5; LLPY[3 + k2] = LL6; LLPX[4 + k2] = LL55; LLPY[4 + k2] = LL66;
                        }

                        // Move mode writes the rotation, the centre and the twelve vertices, then
                        // each owned tie and that tie's bars. The wall index i goes in the second
                        // owner argument of AddTieToRecMirror.
                        if (deleteOriginal == 1)
                        {
                            ((MainForm)F).FlangedWallShapeG[i].RotationAngle = (float)ARC2;
                            ((MainForm)F).FlangedWallShapeG[i].CenterX = LLCX;
                            ((MainForm)F).FlangedWallShapeG[i].CenterY = LLCY;
                            for (int k = 1; k <= LLPointNumbers; k++)
                            {
                                ((MainForm)F).FlangedWallShapeG[i].PointXReal[k] = LLPX[k];
                                ((MainForm)F).FlangedWallShapeG[i].PointYReal[k] = LLPY[k];
                            }

                            // Mirror constituent bars
                            for (int j = 0; j < FlBarArray.Length; j++)
                            {
                                int ii = FlBarArray[j];
                                AddTieToRecMirror(ii, X1, Y1, X2, Y2, 0, i, 0, 1);
                                int[] TieBarArray = BarArray.Where(x => ((MainForm)F).BarG[x].InREC == ii).ToArray();
                                for (int j2 = 0; j2 < TieBarArray.Length; j2++)
                                {
                                    int q = TieBarArray[j2];
                                    AddBarsToTieMirror(q, X1, Y1, X2, Y2, 0, ii, 0, 1);
                                }
                            }
                        }
                        else
                        {
                            // The copied wall takes every length, width, eccentricity, cover and
                            // surround setting of wall i, and the reflected vertices and centre.
                            Myglobals.FlangedWallShapeNumber++;
                            ((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber] = new FlangedWallsG();
                            ((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].Scale = ((MainForm)F).FlangedWallShapeG[i].Scale;
                            ((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].RotationAngle = (float)ARC2;
                            ((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].StemSurrounded = ((MainForm)F).FlangedWallShapeG[i].StemSurrounded;
                            ((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].LeftFlangSurrounded = ((MainForm)F).FlangedWallShapeG[i].LeftFlangSurrounded;
                            ((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].RightFlangSurrounded = ((MainForm)F).FlangedWallShapeG[i].RightFlangSurrounded;
                            ((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].Length = ((MainForm)F).FlangedWallShapeG[i].Length;
                            ((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].StemWidth = ((MainForm)F).FlangedWallShapeG[i].StemWidth;
                            ((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].LeftFlangWidth = ((MainForm)F).FlangedWallShapeG[i].LeftFlangWidth;
                            ((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].LeftFlangLength = ((MainForm)F).FlangedWallShapeG[i].LeftFlangLength;
                            ((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].RightFlangWidth = ((MainForm)F).FlangedWallShapeG[i].RightFlangWidth;
                            ((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].RightFlangLength = ((MainForm)F).FlangedWallShapeG[i].RightFlangLength;
                            ((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].LeftFlangEccen = ((MainForm)F).FlangedWallShapeG[i].LeftFlangEccen;
                            ((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].RightFlangEccen = ((MainForm)F).FlangedWallShapeG[i].RightFlangEccen;
                            ((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].ED1CoverR = ((MainForm)F).FlangedWallShapeG[i].ED1CoverR;
                            ((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].ED2CoverR = ((MainForm)F).FlangedWallShapeG[i].ED2CoverR;
                            ((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].ED3CoverR = ((MainForm)F).FlangedWallShapeG[i].ED3CoverR;
                            ((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].ED4CoverR = ((MainForm)F).FlangedWallShapeG[i].ED4CoverR;
                            ((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].ED1LCoverR = ((MainForm)F).FlangedWallShapeG[i].ED1LCoverR;
                            ((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].ED2LCoverR = ((MainForm)F).FlangedWallShapeG[i].ED2LCoverR;
                            ((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].ED3LCoverR = ((MainForm)F).FlangedWallShapeG[i].ED3LCoverR;
                            ((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].ED4LCoverR = ((MainForm)F).FlangedWallShapeG[i].ED4LCoverR;
                            ((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].ED1RCoverR = ((MainForm)F).FlangedWallShapeG[i].ED1RCoverR;
                            ((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].ED2RCoverR = ((MainForm)F).FlangedWallShapeG[i].ED2RCoverR;
                            ((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].ED3RCoverR = ((MainForm)F).FlangedWallShapeG[i].ED3RCoverR;
                            ((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].ED4RCoverR = ((MainForm)F).FlangedWallShapeG[i].ED4RCoverR;
                            ((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].HasReinforcment = ((MainForm)F).FlangedWallShapeG[i].HasReinforcment;
                            // With reinforcement, the three ApplyedToRecBars slots get the next
                            // three free tie indices, RecBarsNumber + 1 to + 3, set before the tie
                            // loop below raises the counter. Example: with 10 ties they become 11,
                            // 12 and 13.
                            if (((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].HasReinforcment != 0)
                            {
                                ((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].ApplyedToRecBars[1] = Myglobals.RecBarsNumber + 1;
                                ((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].ApplyedToRecBars[2] = Myglobals.RecBarsNumber + 2;
                                ((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].ApplyedToRecBars[3] = Myglobals.RecBarsNumber + 3;
                            }
                            ((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].CenterX = LLCX;
                            ((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].CenterY = LLCY;
                            for (int k = 1; k <= LLPointNumbers; k++)
                            {
                                ((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].PointXReal[k] = LLPX[k];
                                ((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].PointYReal[k] = LLPY[k];
                            }

                            // Create new constituent bars
                            for (int j = 0; j < FlBarArray.Length; j++)
                            {
                                int ii = FlBarArray[j];
                                // The new tie is attached to the copied wall through the second
                                // owner argument. Its bars are then attached to RecBarsNumber just
                                // below.
                                AddTieToRecMirror(ii, X1, Y1, X2, Y2, 0, Myglobals.FlangedWallShapeNumber, 0, 0);
                                int[] TieBarArray = BarArray.Where(x => ((MainForm)F).BarG[x].InREC == ii).ToArray();
                                for (int j2 = 0; j2 < TieBarArray.Length; j2++)
                                {
                                    int q = TieBarArray[j2];
                                    AddBarsToTieMirror(q, X1, Y1, X2, Y2, 0, Myglobals.RecBarsNumber, 0, 0);
                                }
                            }
                        }
                    }
                }
            }

            // ---- Mirror TeeShapeG ----
            for (int i = 1; i <= Myglobals.TeeShapeNumber; i++)
            {
                // Tees, like flanged walls, are chosen by Selected alone, with no storey Z test.
                if (((MainForm)F).TeeShapeG[i].Selected == 2 || ((MainForm)F).TeeShapeG[i].Selected == 1)
                {
                    // TeeBarArray lists the ties whose InTeeShape is i, from the list of indices
                    // that existed before the call.
                    int[] TeeBarArray = RecBarArray.Where(x => ((MainForm)F).MultiLineBarsG[x].InTeeShape == i).ToArray();
                    {
                        HasBObject2 = 1;
                        // A tee outline always has 8 vertices.
                        int LLPointNumbers = 8;
                        double[] LLPX = new double[LLPointNumbers + 2];
                        double[] LLPY = new double[LLPointNumbers + 2];

                        for (int k = 1; k <= LLPointNumbers; k++)
                        {
                            LLPX[k] = ((MainForm)F).TeeShapeG[i].PointXReal[k];
                            LLPY[k] = ((MainForm)F).TeeShapeG[i].PointYReal[k];
                        }

                        double LLCenterX = ((MainForm)F).TeeShapeG[i].CenterX;
                        double LLCenterY = ((MainForm)F).TeeShapeG[i].CenterY;

                        // Mirror all polygon vertices
                        for (int k = 1; k <= LLPointNumbers; k++)
                        {
                            DistanceCalc(LLPX[k], LLPY[k], X1, Y1, X2, Y2);
                            LLPX[k] = LLPX[k] - (2.0 * Thedistance * Math.Cos((90.0 - Alfa) / PI));
                            LLPY[k] = LLPY[k] + (2.0 * Thedistance * Math.Sin((90.0 - Alfa) / PI));
                        }

                        // Mirror center
                        DistanceCalc(LLCenterX, LLCenterY, X1, Y1, X2, Y2);
                        double LLCX = LLCenterX - (2.0 * Thedistance * Math.Cos((90.0 - Alfa) / PI));
                        double LLCY = LLCenterY + (2.0 * Thedistance * Math.Sin((90.0 - Alfa) / PI));

                        // Compute new rotation angle using points 1 and 2
                        double ARC1 = Math.Atan2(LLPY[2] - LLPY[1], LLPX[2] - LLPX[1]);
                        // Here the angle follows the edge from vertex 1 to vertex 2, not a
                        // midpoint seen from the centre, and is then turned by 180°. Example: an
                        // edge pointing along +Y gives 90, which is stored as 270.
                        double ARC2 = ARC1 * 180.0 / Math.PI;
                        if (ARC2 < 0) ARC2 = 360.0 + ARC2;
                        ARC2 = ARC2 + 180.0;
                        if (ARC2 > 360) ARC2 = ARC2 - 360.0;

                        // Swap point pairs (1/2, 3/8, 4/7, 5/6)
                        double LL5 = 0, LL6 = 0, LL55 = 0, LL66 = 0;
                        // Swap index 1,2
                        LL55 = LLPX[1]; LL66 = LLPY[1];
                        LL5 = LLPX[2]; LL6 = LLPY[2];
                        LLPX[1] = LL5; LLPY[1] = LL6; LLPX[2] = LL55; LLPY[2] = LL66;

                        // Swap index 3,8
                        LL55 = LLPX[3]; LL66 = LLPY[3];
                        LL5 = LLPX[8]; LL6 = LLPY[8];
                        LLPX[3] = LL5; LLPY[3] = LL6; LLPX[8] = LL55; LLPY[8] = LL66;

                        // Swap index 4,7
                        LL55 = LLPX[4]; LL66 = LLPY[4];
                        LL5 = LLPX[7]; LL6 = LLPY[7];
                        LLPX[4] = LL5; LLPY[4] = LL6; LLPX[7] = LL55; LLPY[7] = LL66;

                        // Swap index 5,6
                        LL55 = LLPX[5]; LL66 = LLPY[5];
                        LL5 = LLPX[6]; LL6 = LLPY[6];
                        LLPX[5] = LL5; LLPY[5] = LL6; LLPX[6] = LL55; LLPY[6] = LL66;

                        // Move mode writes the rotation, the centre and the eight vertices, then
                        // each owned tie and the bars found for it.
                        if (deleteOriginal == 1)
                        {
                            ((MainForm)F).TeeShapeG[i].RotationAngle = (float)ARC2;
                            ((MainForm)F).TeeShapeG[i].CenterX = LLCX;
                            ((MainForm)F).TeeShapeG[i].CenterY = LLCY;
                            for (int k = 1; k <= LLPointNumbers; k++)
                            {
                                ((MainForm)F).TeeShapeG[i].PointXReal[k] = LLPX[k];
                                ((MainForm)F).TeeShapeG[i].PointYReal[k] = LLPY[k];
                            }

                            // Mirror constituent bars
                            for (int j = 0; j < TeeBarArray.Length; j++)
                            {
                                int ii = TeeBarArray[j];
                                AddTieToRecMirror(ii, X1, Y1, X2, Y2, 0, 0, i, 1);
                                int[] TieBarArray = BarArray.Where(x => ((MainForm)F).BarG[x].InREC == ii).ToArray();
                                for (int j2 = 0; j2 < TieBarArray.Length; j2++)
                                {
                                    int q = TieBarArray[j2];
                                    AddBarsToTieMirror(q, X1, Y1, X2, Y2, 0, ii, 0, 1);
                                }
                            }
                        }
                        else
                        {
                            // The copied tee takes the covers, height, web and flange sizes and
                            // the reinforcement flag of tee i, with the reflected vertices and
                            // centre.
                            Myglobals.TeeShapeNumber++;
                            ((MainForm)F).TeeShapeG[Myglobals.TeeShapeNumber] = new TeeShapesG();
                            ((MainForm)F).TeeShapeG[Myglobals.TeeShapeNumber].Scale = ((MainForm)F).TeeShapeG[i].Scale;
                            ((MainForm)F).TeeShapeG[Myglobals.TeeShapeNumber].RotationAngle = (float)ARC2;
                            ((MainForm)F).TeeShapeG[Myglobals.TeeShapeNumber].ED1CoverR = ((MainForm)F).TeeShapeG[i].ED1CoverR;
                            ((MainForm)F).TeeShapeG[Myglobals.TeeShapeNumber].ED2CoverR = ((MainForm)F).TeeShapeG[i].ED2CoverR;
                            ((MainForm)F).TeeShapeG[Myglobals.TeeShapeNumber].ED3CoverR = ((MainForm)F).TeeShapeG[i].ED3CoverR;
                            ((MainForm)F).TeeShapeG[Myglobals.TeeShapeNumber].ED4CoverR = ((MainForm)F).TeeShapeG[i].ED4CoverR;
                            ((MainForm)F).TeeShapeG[Myglobals.TeeShapeNumber].ED1cCoverR = ((MainForm)F).TeeShapeG[i].ED1cCoverR;
                            ((MainForm)F).TeeShapeG[Myglobals.TeeShapeNumber].ED2cCoverR = ((MainForm)F).TeeShapeG[i].ED2cCoverR;
                            ((MainForm)F).TeeShapeG[Myglobals.TeeShapeNumber].ED3cCoverR = ((MainForm)F).TeeShapeG[i].ED3cCoverR;
                            ((MainForm)F).TeeShapeG[Myglobals.TeeShapeNumber].ED4cCoverR = ((MainForm)F).TeeShapeG[i].ED4cCoverR;
                            ((MainForm)F).TeeShapeG[Myglobals.TeeShapeNumber].Height = ((MainForm)F).TeeShapeG[i].Height;
                            ((MainForm)F).TeeShapeG[Myglobals.TeeShapeNumber].WebThickness = ((MainForm)F).TeeShapeG[i].WebThickness;
                            ((MainForm)F).TeeShapeG[Myglobals.TeeShapeNumber].FlangWidth = ((MainForm)F).TeeShapeG[i].FlangWidth;
                            ((MainForm)F).TeeShapeG[Myglobals.TeeShapeNumber].FlangThickness = ((MainForm)F).TeeShapeG[i].FlangThickness;
                            ((MainForm)F).TeeShapeG[Myglobals.TeeShapeNumber].HasReinforcment = ((MainForm)F).TeeShapeG[i].HasReinforcment;
                            // Two slots are reserved here, RecBarsNumber + 1 and + 2, against
                            // three for a flanged wall. Both are set before the tie loop below
                            // raises the counter.
                            if (((MainForm)F).TeeShapeG[Myglobals.TeeShapeNumber].HasReinforcment != 0)
                            {
                                ((MainForm)F).TeeShapeG[Myglobals.TeeShapeNumber].ApplyedToRecBars[1] = Myglobals.RecBarsNumber + 1;
                                ((MainForm)F).TeeShapeG[Myglobals.TeeShapeNumber].ApplyedToRecBars[2] = Myglobals.RecBarsNumber + 2;
                            }
                            ((MainForm)F).TeeShapeG[Myglobals.TeeShapeNumber].CenterX = LLCX;
                            ((MainForm)F).TeeShapeG[Myglobals.TeeShapeNumber].CenterY = LLCY;
                            for (int k = 1; k <= LLPointNumbers; k++)
                            {
                                ((MainForm)F).TeeShapeG[Myglobals.TeeShapeNumber].PointXReal[k] = LLPX[k];
                                ((MainForm)F).TeeShapeG[Myglobals.TeeShapeNumber].PointYReal[k] = LLPY[k];
                            }

                            // Create new constituent bars
                            for (int j = 0; j < TeeBarArray.Length; j++)
                            {
                                int ii = TeeBarArray[j];
                                // A nonzero third owner argument ties the new tie to a tee shape,
                                // where the flanged-wall calls pass the shape in the second
                                // argument.
                                AddTieToRecMirror(ii, X1, Y1, X2, Y2, 0, 0, Myglobals.TeeShapeNumber, 0);
                                int[] TieBarArray = BarArray.Where(x => ((MainForm)F).BarG[x].InREC == ii).ToArray();
                                for (int j2 = 0; j2 < TieBarArray.Length; j2++)
                                {
                                    int q = TieBarArray[j2];
                                    AddBarsToTieMirror(q, X1, Y1, X2, Y2, 0, Myglobals.RecBarsNumber, 0, 0);
                                }
                            }
                        }
                    }
                }
            }

            // ---- Final: refresh display ----
            if (HasDObject1 == 1)
            {
                ((MainForm)F).SetIDValues();
                ((MainForm)F).MakeTempFilesArch(true);
            }
            // The IDs and the temporary drawing files above are rebuilt only when drawing objects
            // changed. The plan view is redrawn after any change, including bar-only edits.
            if (HasDObject1 == 1 || HasBObject1 == 1 || HasBObject2 == 1)
            {
                // Render2d is called on a newly created DROWcls with no arguments, so nothing is
                // passed to it from this method apart from the shared arrays and counters that
                // were updated above.
                DROWcls Graph = new DROWcls();
                Graph.Render2d();
            }
        }
    }
}
