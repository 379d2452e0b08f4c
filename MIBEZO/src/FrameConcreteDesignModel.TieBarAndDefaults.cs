/*
 * Builds the geometry for a closed rectangular loop of bar with rounded corners and two angled end
 * tails, and for a single round bar. Each is stored into the bar arrays of a form chosen by hala:
 * 0 is MainForm, 1 is the ColumnDesignerForm from ColumnDesignerSession.Active.
 * SetDefaultReinforcement fills Globals.SectionBar with evenly spaced side bars and four corner
 * bars inside the section cover. ChechPoint24 sums that table's area column and checks whether the
 * point (M20, M30, P) lies inside both moment planes of an interaction curve. It reports the
 * outcome through ReinforcementAmount, BarsDistance, TheCurve and TheAngle.
 */
using System; using System.Drawing;
using MIBEZO.Core.Model;
namespace MIBEZO {
  internal partial class FrameConcreteDesignModel {
    /// <summary>
    /// Fills one MultiLineBarsG record centred on (CentreX, CentreY) with an outer size of LX by LY
    /// and a corner bend radius of 1.5 times diameter1. The record has four corner points, four
    /// trimmed straight sides, five arcs and two tail segments, and it is appended to the form
    /// chosen by hala. The diameter parameter is not read.
    /// </summary>
    public static void InsertIswara(double CentreX, double CentreY, double CentreZ, double LX, double LY, double diameter, double diameter1, double RotationAngle, int hala) {
      int RONDNUM = 4; MultiLineBarsG TheLine = new MultiLineBarsG();
      TheLine.IsMain = 0; TheLine.StartDIR = 1; TheLine.EndDIR = 1; TheLine.Scale = 1;
      TheLine.Width = Math.Round(LX, 3); TheLine.Height = Math.Round(LY, 3);
      TheLine.TIEDR = diameter1;
      TheLine.CenterX = CentreX; TheLine.CenterY = CentreY; TheLine.CenterZ = CentreZ;
      // D is both the bend radius and the trim at each end of a side; for example, diameter1 = 10
      // gives D = 15. Points 1 to 4 are top-left, top-right, bottom-right and bottom-left, and
      // point 5 repeats point 1 so the outline closes.
      double D = 1.5 * diameter1; TheLine.PointNumbers = 5;
      TheLine.PointXR[1] = Math.Round(CentreX - LX / 2, RONDNUM); TheLine.PointYR[1] = Math.Round(CentreY + LY / 2, RONDNUM); TheLine.PointZR[1] = CentreZ;
      TheLine.PointXR[2] = Math.Round(CentreX + LX / 2, RONDNUM); TheLine.PointYR[2] = Math.Round(CentreY + LY / 2, RONDNUM); TheLine.PointZR[2] = CentreZ;
      TheLine.PointXR[3] = Math.Round(CentreX + LX / 2, RONDNUM); TheLine.PointYR[3] = Math.Round(CentreY - LY / 2, RONDNUM); TheLine.PointZR[3] = CentreZ;
      TheLine.PointXR[4] = Math.Round(CentreX - LX / 2, RONDNUM); TheLine.PointYR[4] = Math.Round(CentreY - LY / 2, RONDNUM); TheLine.PointZR[4] = CentreZ;
      TheLine.PointXR[5] = Math.Round(TheLine.PointXR[1], RONDNUM); TheLine.PointYR[5] = Math.Round(TheLine.PointYR[1], RONDNUM); TheLine.PointZR[5] = CentreZ;
      // Each straight side runs between two corner points shortened by D at both ends, so the arcs
      // fill the gaps; with CentreX = 0, LX = 300 and D = 15, the top side runs from x = -135 to x
      // = 135.
      TheLine.EDX1R[1] = Math.Round(TheLine.PointXR[1] + D, RONDNUM); TheLine.EDY1R[1] = Math.Round(TheLine.PointYR[1], RONDNUM); TheLine.EDZ1R[1] = CentreZ;
      TheLine.EDX2R[1] = Math.Round(TheLine.PointXR[2] - D, RONDNUM); TheLine.EDY2R[1] = Math.Round(TheLine.PointYR[2], RONDNUM); TheLine.EDZ2R[1] = CentreZ;
      TheLine.EDX1R[2] = Math.Round(TheLine.PointXR[2], RONDNUM); TheLine.EDY1R[2] = Math.Round(TheLine.PointYR[2] - D, RONDNUM); TheLine.EDZ1R[2] = CentreZ;
      TheLine.EDX2R[2] = Math.Round(TheLine.PointXR[3], RONDNUM); TheLine.EDY2R[2] = Math.Round(TheLine.PointYR[3] + D, RONDNUM); TheLine.EDZ2R[2] = CentreZ;
      TheLine.EDX1R[3] = Math.Round(TheLine.PointXR[3] - D, RONDNUM); TheLine.EDY1R[3] = Math.Round(TheLine.PointYR[3], RONDNUM); TheLine.EDZ1R[3] = CentreZ;
      TheLine.EDX2R[3] = Math.Round(TheLine.PointXR[4] + D, RONDNUM); TheLine.EDY2R[3] = Math.Round(TheLine.PointYR[4], RONDNUM); TheLine.EDZ2R[3] = CentreZ;
      TheLine.EDX1R[4] = Math.Round(TheLine.PointXR[4], RONDNUM); TheLine.EDY1R[4] = Math.Round(TheLine.PointYR[4] + D, RONDNUM); TheLine.EDZ1R[4] = CentreZ;
      TheLine.EDX2R[4] = Math.Round(TheLine.PointXR[1], RONDNUM); TheLine.EDY2R[4] = Math.Round(TheLine.PointYR[1] - D, RONDNUM); TheLine.EDZ2R[4] = CentreZ;
      // Each arc centre is inset by D from both sides that meet at it, so an arc of radius D is
      // tangent to both trimmed sides.
      TheLine.CornerDR[1] = D; TheLine.CornerXR[1] = Math.Round(TheLine.EDX1R[1], RONDNUM); TheLine.CornerYR[1] = Math.Round(TheLine.EDY2R[4], RONDNUM); TheLine.CornerZR[1] = CentreZ;
      TheLine.CornerDR[2] = D; TheLine.CornerXR[2] = Math.Round(TheLine.EDX2R[1], RONDNUM); TheLine.CornerYR[2] = Math.Round(TheLine.EDY1R[2], RONDNUM); TheLine.CornerZR[2] = CentreZ;
      TheLine.CornerDR[3] = D; TheLine.CornerXR[3] = Math.Round(TheLine.EDX1R[3], RONDNUM); TheLine.CornerYR[3] = Math.Round(TheLine.EDY2R[2], RONDNUM); TheLine.CornerZR[3] = CentreZ;
      TheLine.CornerDR[4] = D; TheLine.CornerXR[4] = Math.Round(TheLine.EDX2R[3], RONDNUM); TheLine.CornerYR[4] = Math.Round(TheLine.EDY1R[4], RONDNUM); TheLine.CornerZR[4] = CentreZ;
      // AnyPoint picks the corner that carries both tails; the tails are set at 45 degrees with a
      // length of 0.05.
      float StartAngle1 = 45F, EndAngle2 = 45F; float StartL = 0.05F, EndL = 0.05F; int AnyPoint = 1;
      TheLine.AnyPoint = AnyPoint; TheLine.StartL = Math.Round(StartL, RONDNUM); TheLine.StartAngle = StartAngle1; TheLine.EndL = Math.Round(EndL, RONDNUM); TheLine.EndAngle = EndAngle2;
      float TheEDX1 = 0, TheEDY1 = 0, TheEDX2 = 0, TheEDY2 = 0, Angle1 = 0, Angle2 = 0; double XX1 = 0, YY1 = 0;
      // At corner 1, arc 1 starts at 90 and sweeps 135 degrees, ending at 225 where the start tail
      // leaves. Arc 5 reuses the corner 1 centre, starting at 45 and sweeping 135 to close the
      // loop. Arcs 2 to 4 each sweep a plain 90 degrees.
      if (AnyPoint == 1) {
        TheLine.CornerDR[5] = D; TheLine.CornerXR[5] = TheLine.EDX1R[1]; TheLine.CornerYR[5] = TheLine.EDY2R[4]; TheLine.CornerZR[5] = CentreZ;
        TheLine.CornerAngle1[1] = 90F; TheLine.CornerAngle2[1] = 180F - StartAngle1;
        TheLine.CornerAngle1[2] = 0F; TheLine.CornerAngle2[2] = 90F;
        TheLine.CornerAngle1[3] = 270F; TheLine.CornerAngle2[3] = 90F;
        TheLine.CornerAngle1[4] = 180F; TheLine.CornerAngle2[4] = 90F;
        TheLine.CornerAngle1[5] = EndAngle2; TheLine.CornerAngle2[5] = 180F - EndAngle2;
        Angle1 = TheLine.CornerAngle1[1]; Angle2 = TheLine.CornerAngle2[1]; XX1 = TheLine.CornerXR[1]; YY1 = TheLine.CornerYR[1];
      }
      // The same scheme applied at corner 2, where arc 2 takes the extended sweep and arc 5 starts
      // at 315 degrees.
      if (AnyPoint == 2) {
        TheLine.CornerDR[5] = D; TheLine.CornerXR[5] = TheLine.EDX2R[1]; TheLine.CornerYR[5] = TheLine.EDY1R[2]; TheLine.CornerZR[5] = CentreZ;
        TheLine.CornerAngle1[1] = 90F; TheLine.CornerAngle2[1] = 90F;
        TheLine.CornerAngle1[2] = 0F; TheLine.CornerAngle2[2] = 180F - StartAngle1;
        TheLine.CornerAngle1[3] = 270F; TheLine.CornerAngle2[3] = 90F;
        TheLine.CornerAngle1[4] = 180F; TheLine.CornerAngle2[4] = 90F;
        TheLine.CornerAngle1[5] = 360F - (90F - EndAngle2); TheLine.CornerAngle2[5] = 90F - EndAngle2;
        Angle1 = TheLine.CornerAngle1[2]; Angle2 = TheLine.CornerAngle2[2]; XX1 = TheLine.CornerXR[2]; YY1 = TheLine.CornerYR[2];
      }
      if (AnyPoint == 3) {
        TheLine.CornerDR[5] = D; TheLine.CornerXR[5] = TheLine.EDX1R[3]; TheLine.CornerYR[5] = TheLine.EDY2R[2]; TheLine.CornerZR[5] = CentreZ;
        TheLine.CornerAngle1[1] = 90F; TheLine.CornerAngle2[1] = 90F;
        TheLine.CornerAngle1[2] = 0F; TheLine.CornerAngle2[2] = 90F;
        TheLine.CornerAngle1[3] = 270F; TheLine.CornerAngle2[3] = 180F - StartAngle1;
        TheLine.CornerAngle1[4] = 180F; TheLine.CornerAngle2[4] = 90F;
        TheLine.CornerAngle1[5] = 180F + EndAngle2; TheLine.CornerAngle2[5] = 360F - (180F + EndAngle2);
        Angle1 = TheLine.CornerAngle1[3]; Angle2 = TheLine.CornerAngle2[3]; XX1 = TheLine.CornerXR[3]; YY1 = TheLine.CornerYR[3];
      }
      if (AnyPoint == 4) {
        TheLine.CornerDR[5] = D; TheLine.CornerXR[5] = TheLine.EDX2R[3]; TheLine.CornerYR[5] = TheLine.EDY1R[4]; TheLine.CornerZR[5] = CentreZ;
        TheLine.CornerAngle1[1] = 90F; TheLine.CornerAngle2[1] = 90F;
        TheLine.CornerAngle1[2] = 0F; TheLine.CornerAngle2[2] = 90F;
        TheLine.CornerAngle1[3] = 270F; TheLine.CornerAngle2[3] = 90F;
        TheLine.CornerAngle1[4] = 180F; TheLine.CornerAngle2[4] = 180F - StartAngle1;
        TheLine.CornerAngle1[5] = 90F + EndAngle2; TheLine.CornerAngle2[5] = 180F - (90F + EndAngle2);
        Angle1 = TheLine.CornerAngle1[4]; Angle2 = TheLine.CornerAngle2[4]; XX1 = TheLine.CornerXR[4]; YY1 = TheLine.CornerYR[4];
      }
      // The start tail begins on arc 1 at its end angle. For 90 + 135 = 225 and D = 15, it starts
      // at the centre plus (-10.61, -10.61), and the tail direction is 225 - 90 = 135 degrees.
      float LBetween = Angle1 + Angle2; if (LBetween > 360) LBetween -= 360;
      TheEDX1 = (float)(XX1 + D * Math.Cos(LBetween * Math.PI / 180)); TheEDY1 = (float)(YY1 + D * Math.Sin(LBetween * Math.PI / 180));
      LBetween -= 90F; if (LBetween < 0) LBetween += 360;
      // Subtracting StartL times the direction vector moves 0.05 along (0.0354, -0.0354) from the
      // tail start.
      TheEDX2 = (float)(TheEDX1 - StartL * Math.Cos(LBetween * Math.PI / 180)); TheEDY2 = (float)(TheEDY1 - StartL * Math.Sin(LBetween * Math.PI / 180));
      // The start tail is kept as segment 5, after the four sides.
      TheLine.EDX1R[5] = Math.Round(TheEDX1, RONDNUM); TheLine.EDY1R[5] = Math.Round(TheEDY1, RONDNUM); TheLine.EDZ1R[5] = CentreZ;
      TheLine.EDX2R[5] = Math.Round(TheEDX2, RONDNUM); TheLine.EDY2R[5] = Math.Round(TheEDY2, RONDNUM); TheLine.EDZ2R[5] = CentreZ;
      Angle1 = TheLine.CornerAngle1[5]; Angle2 = TheLine.CornerAngle2[5]; XX1 = TheLine.CornerXR[5]; YY1 = TheLine.CornerYR[5];
      LBetween = Angle1 + Angle2; if (LBetween > 360) LBetween -= 360;
      // The end tail begins on arc 5 at its start angle (45 for corner 1) and runs along that
      // angle plus 90, wrapped below 360. It is kept as segment 6.
      TheEDX1 = (float)(XX1 + D * Math.Cos(Angle1 * Math.PI / 180)); TheEDY1 = (float)(YY1 + D * Math.Sin(Angle1 * Math.PI / 180));
      Angle1 += 90; if (Angle1 > 360) Angle1 -= 360;
      TheEDX2 = (float)(TheEDX1 - EndL * Math.Cos(Angle1 * Math.PI / 180)); TheEDY2 = (float)(TheEDY1 - EndL * Math.Sin(Angle1 * Math.PI / 180));
      TheLine.EDX1R[6] = Math.Round(TheEDX1, RONDNUM); TheLine.EDY1R[6] = Math.Round(TheEDY1, RONDNUM); TheLine.EDZ1R[6] = CentreZ;
      TheLine.EDX2R[6] = Math.Round(TheEDX2, RONDNUM); TheLine.EDY2R[6] = Math.Round(TheEDY2, RONDNUM); TheLine.EDZ2R[6] = CentreZ;
      TheLine.EDDistance[1] = 1000000; TheLine.EDDistance[2] = 1000000; TheLine.EDDistance[3] = 1000000; TheLine.EDDistance[4] = 1000000;
      TheLine.Type = 1; TheLine.InRecShape = 0; TheLine.RotationAngle = (float)RotationAngle;
      // The global counter is incremented before the store, so the new record sits at index
      // RecBarsNumber. Rotation is applied only in this branch.
      if (hala == 0) {
        Myglobals.RecBarsNumber = Myglobals.RecBarsNumber + 1; System.Windows.Forms.Form MainFo = System.Windows.Forms.Application.OpenForms["MainForm"];
        ((MainForm)MainFo).MultiLineBarsG[Myglobals.RecBarsNumber] = TheLine;
        if (RotationAngle != 0) {
          // TheAngle converts degrees to radians. The rotation pivot is the class members CenterX
          // and CenterY, not the CentreX and CentreY parameters.
          double x = 0, y = 0, TheAngle = 0.017453292519943295;
          int lll = 5; double[] XRX1 = new double[lll + 2], YRY1 = new double[lll + 2], XRX2 = new double[lll + 2], YRY2 = new double[lll + 2];
          double[] PointX = new double[lll + 2], PointY = new double[lll + 2], CornerX = new double[lll + 2], CornerY = new double[lll + 2];
          int TheCurve1 = Myglobals.RecBarsNumber;
          // All offsets from the pivot for indices 1 to 6 are copied first, so the second loop
          // works from unrotated values while overwriting the record.
          for (int II = 1; II <= lll + 1; II++) {
            XRX1[II] = ((MainForm)MainFo).MultiLineBarsG[TheCurve1].EDX1R[II] - CenterX; YRY1[II] = ((MainForm)MainFo).MultiLineBarsG[TheCurve1].EDY1R[II] - CenterY;
            XRX2[II] = ((MainForm)MainFo).MultiLineBarsG[TheCurve1].EDX2R[II] - CenterX; YRY2[II] = ((MainForm)MainFo).MultiLineBarsG[TheCurve1].EDY2R[II] - CenterY;
            PointX[II] = ((MainForm)MainFo).MultiLineBarsG[TheCurve1].PointXR[II] - CenterX; PointY[II] = ((MainForm)MainFo).MultiLineBarsG[TheCurve1].PointYR[II] - CenterY;
            CornerX[II] = ((MainForm)MainFo).MultiLineBarsG[TheCurve1].CornerXR[II] - CenterX; CornerY[II] = ((MainForm)MainFo).MultiLineBarsG[TheCurve1].CornerYR[II] - CenterY;
          }
          for (int II = 1; II <= lll + 1; II++) {
            // With θ = RotationAngle, these lines give x' = x cosθ − y sinθ and y' = x sinθ + y
            // cosθ, a counterclockwise turn; at θ = 90, (10, 0) becomes (0, 10). The rotated
            // values are not rounded.
            x = XRX1[II] * Math.Cos(TheAngle * (-1 * RotationAngle)) + YRY1[II] * Math.Sin(TheAngle * (-1 * RotationAngle));
            y = (-1 * XRX1[II] * Math.Sin(TheAngle * (-1 * RotationAngle))) + YRY1[II] * Math.Cos(TheAngle * (-1 * RotationAngle));
            x = x + CenterX; y = y + CenterY;
            ((MainForm)MainFo).MultiLineBarsG[TheCurve1].EDX1R[II] = x; ((MainForm)MainFo).MultiLineBarsG[TheCurve1].EDY1R[II] = y; ((MainForm)MainFo).MultiLineBarsG[TheCurve1].EDZ1R[II] = CentreZ;
            x = XRX2[II] * Math.Cos(TheAngle * (-1 * RotationAngle)) + YRY2[II] * Math.Sin(TheAngle * (-1 * RotationAngle));
            y = (-1 * XRX2[II] * Math.Sin(TheAngle * (-1 * RotationAngle))) + YRY2[II] * Math.Cos(TheAngle * (-1 * RotationAngle));
            x = x + CenterX; y = y + CenterY;
            ((MainForm)MainFo).MultiLineBarsG[TheCurve1].EDX2R[II] = x; ((MainForm)MainFo).MultiLineBarsG[TheCurve1].EDY2R[II] = y; ((MainForm)MainFo).MultiLineBarsG[TheCurve1].EDZ2R[II] = CentreZ;
            x = PointX[II] * Math.Cos(TheAngle * (-1 * RotationAngle)) + PointY[II] * Math.Sin(TheAngle * (-1 * RotationAngle));
            y = (-1 * PointX[II] * Math.Sin(TheAngle * (-1 * RotationAngle))) + PointY[II] * Math.Cos(TheAngle * (-1 * RotationAngle));
            x = x + CenterX; y = y + CenterY;
            ((MainForm)MainFo).MultiLineBarsG[TheCurve1].PointXR[II] = x; ((MainForm)MainFo).MultiLineBarsG[TheCurve1].PointYR[II] = y; ((MainForm)MainFo).MultiLineBarsG[TheCurve1].PointZR[II] = CentreZ;
            x = CornerX[II] * Math.Cos(TheAngle * (-1 * RotationAngle)) + CornerY[II] * Math.Sin(TheAngle * (-1 * RotationAngle));
            y = (-1 * CornerX[II] * Math.Sin(TheAngle * (-1 * RotationAngle))) + CornerY[II] * Math.Cos(TheAngle * (-1 * RotationAngle));
            x = x + CenterX; y = y + CenterY;
            ((MainForm)MainFo).MultiLineBarsG[TheCurve1].CornerXR[II] = x; ((MainForm)MainFo).MultiLineBarsG[TheCurve1].CornerYR[II] = y; ((MainForm)MainFo).MultiLineBarsG[TheCurve1].CornerZR[II] = CentreZ;
            // Only each arc's start angle follows the rotation, because the sweep is unchanged by
            // it. Values of 360 or more wrap, so 315 + 60 = 375 becomes 15.
            double C1 = Math.Round(((MainForm)MainFo).MultiLineBarsG[TheCurve1].CornerAngle1[II] + RotationAngle, 3);
            if (C1 >= 360) C1 = Math.Round(C1 - 360, 3);
            ((MainForm)MainFo).MultiLineBarsG[TheCurve1].CornerAngle1[II] = (float)C1;
          }
        }
      }
      // The column designer form keeps its own counter, and no rotation is applied here. A hala
      // other than 0 or 1 stores nothing.
      if (hala == 1) {
        System.Windows.Forms.Form MainFo = ColumnDesignerSession.Active;
        ((ColumnDesignerForm)MainFo).RecBarsNumber = ((ColumnDesignerForm)MainFo).RecBarsNumber + 1;
        ((ColumnDesignerForm)MainFo).MultiLineBarsG[((ColumnDesignerForm)MainFo).RecBarsNumber] = TheLine;
      }
    }
    /// <summary>
    /// Builds an unselected BarsG from the given position, diameter and flags, then writes it at
    /// index BarsNumber of the form chosen by hala. Any record already at that index is replaced,
    /// and a hala other than 0 or 1 stores nothing.
    /// </summary>
    public static void InsertSingleBar(int BarsNumber, double CentreX, double CentreY, double CentreZ, double diameter, int Type, int InED, int Corner, int InREC, int InCircle, int InLine, float TheScale, int hala) {
      BarsG TheBar = new BarsG();
      TheBar.Scale = TheScale; TheBar.XR = CentreX; TheBar.YR = CentreY; TheBar.ZR = CentreZ; TheBar.DR = diameter;
      TheBar.Selected = 0; TheBar.Type = Type; TheBar.InED = InED; TheBar.Corner = Corner; TheBar.InREC = InREC; TheBar.InCircle = InCircle; TheBar.InLine = InLine;
      if (hala == 0) { System.Windows.Forms.Form MainFo = System.Windows.Forms.Application.OpenForms["MainForm"]; ((MainForm)MainFo).BarG[BarsNumber] = TheBar; }
      if (hala == 1) { System.Windows.Forms.Form MainFo = ColumnDesignerSession.Active; ((ColumnDesignerForm)MainFo).BarG[BarsNumber] = TheBar; }
    }
    /// <summary>
    /// Looks for the first interaction curve whose Mom2–PaL and Mom3–PaL outlines both contain the
    /// demand point. On success it stores the curve index and its angle in degrees. BarsDistance
    /// ends as 1 only when a curve is found and the total bar area is within the ratio limits;
    /// otherwise ReinforcementAmount becomes -1 and BarsDistance becomes 0.
    /// </summary>
    public static void ChechPoint24() {
      // The limits are the section area times each ratio; for example, 0.01 × 400 × 400 = 1600.
      double OminReinforcementAmount = Globals.MinimumRatioOfReinforcing * WidthRec * HeightRec;
      double OmaxReinforcementAmount = Globals.MaximumRatioOfReinforcing * WidthRec * HeightRec;
      ReinforcementAmount = 0;
      // Column 4 of Globals.SectionBar holds each bar's area, as written by
      // SetDefaultReinforcement.
      for (int I = 0; I < Globals.SectionBarsNumber; I++) { ReinforcementAmount += Globals.SectionBar[I, 4]; }
      // M20 is tested in the Mom2 plane and M30 in the Mom3 plane, both against the axial value P.
      // They are compared directly with the scaled curve values, so they must be in those units.
      float XX1 = (float)M20, YY1 = (float)M30, XX2 = 0, YY2 = (float)P;
      // Curve points go in ptArray slots 1 to InteractionPointNO; the extra slot receives a copy
      // of the first point.
      int totalpoint = Globals.InteractionPointNO + 1;
      PointF[] ptArray = new PointF[totalpoint + 1]; int[] LPVv = new int[3];
      // CalculateValues runs before the scan, and TheCurve is reset so it reads 0 when no curve
      // matches.
      int aa = 0; CalculateValues(); TheCurve = 0;
      for (int i = 0; i < Globals.InteractionCurveNO; i++) {
        LPVv[1] = 0; LPVv[2] = 0;
        for (int PN = 1; PN <= 2; PN++) {
          if (PN == 1) {
            XX2 = XX1;
            for (int j = 1; j < totalpoint; j++) {
              // Moments are divided by 1,000,000 and axial values by 1000, and both are rounded to
              // two decimals before testing.
              ptArray[j].X = (float)Math.Round(Globals.Mom2[i, j - 1] / 1000000, 2); ptArray[j].Y = (float)Math.Round(Globals.PaL[i, j - 1] / 1000, 2);
            }
            // With zero moment, the point passes if P lies between the first point's axial value
            // and the last point's, for example 3000 ≥ 500 ≥ -800. Otherwise the polygon test
            // below still runs.
            if (XX2 == 0) { if (YY2 <= ptArray[1].Y & YY2 >= ptArray[totalpoint - 1].Y) { LPVv[PN] = 1; continue; } }
          }
          if (PN == 2) {
            XX2 = YY1;
            for (int j = 1; j < totalpoint; j++) {
              ptArray[j].X = (float)Math.Round(Globals.Mom3[i, j - 1] / 1000000, 2); ptArray[j].Y = (float)Math.Round(Globals.PaL[i, j - 1] / 1000, 2);
            }
            if (XX2 == 0) { if (YY2 <= ptArray[1].Y & YY2 >= ptArray[totalpoint - 1].Y) { LPVv[PN] = 1; continue; } }
          }
          ptArray[totalpoint].X = ptArray[1].X; ptArray[totalpoint].Y = ptArray[1].Y;
          // Even-odd ray casting: every outline edge that straddles the height YY2, and whose
          // crossing lies to the right of XX2, flips ok1. An odd number of crossings means the
          // point is inside.
          bool ok1 = false; int tz = totalpoint, li = 1, lj = tz - 1;
          for (; li < tz; lj = li++) {
            if (((ptArray[li].Y > YY2) != (ptArray[lj].Y > YY2)) &&
                (XX2 < (ptArray[lj].X - ptArray[li].X) * (YY2 - ptArray[li].Y) / (ptArray[lj].Y - ptArray[li].Y) + ptArray[li].X))
              ok1 = !ok1;
          }
          // A point that exactly matches a curve point counts as inside, even if the crossing
          // count says otherwise.
          for (int j = 1; j < totalpoint; j++) {
            if (XX2 == ptArray[j].X & YY2 == ptArray[j].Y) { ok1 = true; break; }
          }
          if (ok1) LPVv[PN] = 1;
        }
        // Only the first curve that passes in both planes is kept; the scan stops there.
        if (LPVv[1] == 1 & LPVv[2] == 1) { TheCurve = i; TheAngle = Globals.angle[i] * 180 / Math.PI; aa = 1; break; }
      }
      // BarsDistance works as a pass flag, and ReinforcementAmount = -1 marks a failed area or
      // curve check.
      if (aa == 1) {
        BarsDistance = 1;
        if (ReinforcementAmount > OmaxReinforcementAmount) { ReinforcementAmount = -1; BarsDistance = 0; }
        if (ReinforcementAmount < OminReinforcementAmount) { ReinforcementAmount = -1; BarsDistance = 0; }
      }
      else {
        ReinforcementAmount = -1; BarsDistance = 0;
      }
    }
    /// <summary>
    /// Places bars for a rectangular section whose top-left corner is (EDX1R[1], EDY1R[1]).
    /// EDCoverR[1] to [4] are the top, right, bottom and left covers. The result is written to
    /// Globals.SectionBar, and BarsDistance is cleared.
    /// </summary>
    public static void SetDefaultReinforcement(int theSection) {
      int P_NumberOfDB2 = SectionStoreAccess.EnsureSection(theSection).NumberOfLongitudinalBars2;
      int P_NumberOfDB3 = SectionStoreAccess.EnsureSection(theSection).NumberOfLongitudinalBars3;
      double[] TempXR = new double[5]; double[] TempYR = new double[5]; int[] Mx = new int[5]; int[] My = new int[5];
      // Each sign pair points inward from its corner: 1 is top-left (right, down), 2 top-right
      // (left, down), 3 bottom-right (left, up), 4 bottom-left (right, up).
      Mx[1] = 1; My[1] = -1; Mx[2] = -1; My[2] = -1; Mx[3] = -1; My[3] = 1; Mx[4] = 1; My[4] = 1;
      // The core is the section minus its covers; for example, a width of 400 with covers of 40
      // gives EWidth = 320 and a centre 200 in from the left edge.
      double L = 0; int rrr = 0; double EWidth = WidthRec - EDCoverR[2] - EDCoverR[4], EHeight = HeightRec - EDCoverR[1] - EDCoverR[3];
      double CX = EDX1R[1] + EDCoverR[4] + EWidth / 2, CY = EDY1R[1] - EDCoverR[1] - EHeight / 2;
      // RONDNUM (4) also serves here as the number of corner rows. The section corners are stored
      // divided by 1000.
      const int RONDNUM = 4; secCoor1 = new double[RONDNUM, 2];
      secCoor1[0, 0] = EDX1R[1] / 1000; secCoor1[0, 1] = EDY1R[1] / 1000;
      secCoor1[1, 0] = EDX1R[2] / 1000; secCoor1[1, 1] = EDY1R[2] / 1000;
      secCoor1[2, 0] = EDX1R[3] / 1000; secCoor1[2, 1] = EDY1R[3] / 1000;
      secCoor1[3, 0] = EDX1R[4] / 1000; secCoor1[3, 1] = EDY1R[4] / 1000;
      TempXR[1] = CX - EWidth / 2; TempYR[1] = CY + EHeight / 2; TempXR[2] = CX + EWidth / 2; TempYR[2] = CY + EHeight / 2;
      TempXR[3] = CX + EWidth / 2; TempYR[3] = CY - EHeight / 2; TempXR[4] = CX - EWidth / 2; TempYR[4] = CY - EHeight / 2;
      for (int I = 1; I <= 4; I++) {
        // The top and bottom sides take NumberOfLongitudinalBars3, and the left and right sides
        // take NumberOfLongitudinalBars2.
        if (I == 1 || I == 3) { L = EWidth; EDBarsNumbers[I] = P_NumberOfDB3; }
        if (I == 2 || I == 4) { L = EHeight; EDBarsNumbers[I] = P_NumberOfDB2; }
      }
      // The four extra slots are for the corner bars placed after the side bars.
      int TotalNumber = EDBarsNumbers[1] + EDBarsNumbers[2] + EDBarsNumbers[3] + EDBarsNumbers[4] + 4;
      double[] DLX = new double[TotalNumber + 1]; double[] DLY = new double[TotalNumber + 1];
      int[] TheCircleDiameter = new int[TotalNumber + 1]; int[] TheCircleSteelGrade = new int[TotalNumber + 1];
      rrr = 0;
      for (int I = 1; I <= 4; I++) {
        int A1 = 0, B1 = 0;
        if (I == 1 || I == 3) { L = EWidth; A1 = 1; B1 = 0; }
        if (I == 2 || I == 4) { L = EHeight; A1 = 0; B1 = 1; }
        // Bars split the side length less two tie diameters into equal gaps: with L = 320, TIEDR =
        // 10 and 3 bars, SP = 300 / 4 = 75. A count of zero places no side bars.
        int TheNumber = EDBarsNumbers[I]; double SP = Math.Round((L - 2 * TIEDR) / (TheNumber + 1), 3);
        for (int I1 = 1; I1 <= TheNumber; I1++) {
          // Each bar moves along its side by I1 × SP and inward by TIEDR in both directions. It
          // also moves inward by half a bar diameter across the side, using My, which for sides 2
          // and 4 has the same sign as Mx. Continuing the example, the top bars fall at x = -75, 0
          // and 75.
          rrr++; DLX[rrr] = Math.Round(TempXR[I] + A1 * Mx[I] * (I1 * SP) + Mx[I] * TIEDR + B1 * My[I] * (BarDR / 2), 3);
          DLY[rrr] = Math.Round(TempYR[I] + B1 * My[I] * (I1 * SP) + My[I] * TIEDR + A1 * My[I] * (BarDR / 2), 3);
          // The (int) cast drops any fraction of BarDR, so 12.7 is stored as 12.
          TheCircleDiameter[rrr] = (int)BarDR; TheCircleSteelGrade[rrr] = SteelMaterialID;
        }
      }
      for (int I = 1; I <= 4; I++) {
        rrr++;
        // Corner bars are set from the section corners rather than the core, stepping inward by
        // half the corner bar diameter, the tie diameter and the covers of the two sides that meet
        // there.
        if (I == 1) { DLX[rrr] = Math.Round(EDX1R[1] + Mx[I] * (BarDRCorner / 2) + Mx[I] * TIEDR + Mx[I] * EDCoverR[4], 3); DLY[rrr] = Math.Round(EDY1R[1] + My[I] * (BarDRCorner / 2) + My[I] * TIEDR + My[I] * EDCoverR[1], 3); }
        if (I == 2) { DLX[rrr] = Math.Round(EDX1R[2] + Mx[I] * (BarDRCorner / 2) + Mx[I] * TIEDR + Mx[I] * EDCoverR[2], 3); DLY[rrr] = Math.Round(EDY1R[2] + My[I] * (BarDRCorner / 2) + My[I] * TIEDR + My[I] * EDCoverR[1], 3); }
        if (I == 3) { DLX[rrr] = Math.Round(EDX1R[3] + Mx[I] * (BarDRCorner / 2) + Mx[I] * TIEDR + Mx[I] * EDCoverR[2], 3); DLY[rrr] = Math.Round(EDY1R[3] + My[I] * (BarDRCorner / 2) + My[I] * TIEDR + My[I] * EDCoverR[3], 3); }
        if (I == 4) { DLX[rrr] = Math.Round(EDX1R[4] + Mx[I] * (BarDRCorner / 2) + Mx[I] * TIEDR + Mx[I] * EDCoverR[4], 3); DLY[rrr] = Math.Round(EDY1R[4] + My[I] * (BarDRCorner / 2) + My[I] * TIEDR + My[I] * EDCoverR[3], 3); }
        TheCircleDiameter[rrr] = (int)BarDRCorner; TheCircleSteelGrade[rrr] = SteelMaterialID;
      }
      // SectionBar is zero-based, while the work arrays start at 1, hence II + 1. The columns are
      // index, diameter, x, y, area, yield strength and elastic modulus.
      Globals.SectionBarsNumber = rrr; Globals.SectionBar = new double[Globals.SectionBarsNumber, 7];
      for (int II = 0; II < Globals.SectionBarsNumber; II++) {
        Globals.SectionBar[II, 0] = II; Globals.SectionBar[II, 1] = TheCircleDiameter[II + 1];
        Globals.SectionBar[II, 2] = DLX[II + 1]; Globals.SectionBar[II, 3] = DLY[II + 1];
        // The area is π d² / 4; for example, d = 20 gives 314.16.
        Globals.SectionBar[II, 4] = Math.Pow(Globals.SectionBar[II, 1], 2) * Math.PI / 4;
        MIBEZO.Classes.StructuralMaterial Steel;
        // If the steel material lookup fails or returns null, the strength and modulus are stored
        // as 0.
        Globals.SectionBar[II, 5] = MaterialStoreAccess.TryGetMaterial(TheCircleSteelGrade[II + 1], out Steel) && Steel != null ? Steel.MinYeildFy : 0.0;
        Globals.SectionBar[II, 6] = MaterialStoreAccess.TryGetMaterial(TheCircleSteelGrade[II + 1], out Steel) && Steel != null ? Steel.Elastisity : 0.0;
      }
      BarsDistance = 0;
    }
    /// <summary>
    /// Rebuilds only secCoor1 from the four section corners, divided by 1000, the same way
    /// SetDefaultReinforcement does, without placing any bars.
    /// </summary>
    public static void SetDefaultReinforcementForsectionDesiner() {
      const int RONDNUM = 4; secCoor1 = new double[RONDNUM, 2];
      secCoor1[0, 0] = EDX1R[1] / 1000; secCoor1[0, 1] = EDY1R[1] / 1000;
      secCoor1[1, 0] = EDX1R[2] / 1000; secCoor1[1, 1] = EDY1R[2] / 1000;
      secCoor1[2, 0] = EDX1R[3] / 1000; secCoor1[2, 1] = EDY1R[3] / 1000;
      secCoor1[3, 0] = EDX1R[4] / 1000; secCoor1[3, 1] = EDY1R[4] / 1000;
    }
  }
}
