/*
 * Projects every structural joint's model coordinates into the plan (2D), elevation and 3D views
 * and stores the results through StructuralModelAnalysisBridge. Each method calls an AmsDraw
 * projection routine for one point at a time and reads its output fields right away, so each call
 * and its read must stay paired. When analysis results exist, DrawDiagram is 3 and that view's
 * Tahreek flag is 0, each joint is first moved by its scaled displacement from Globals.UDispAll.
 * JointPlan and JointSEC points are projected as well when their display flags are set.
 */
using System.Runtime.CompilerServices;
using MIBEZO.Core.Model;
using MIBEZO.Classes.View3D;

namespace MIBEZO
{
    internal partial class DROWcls
    {
        public void CalculateJoint2d()
        {
            // Copies the current 2D origin and zoom into AmsDraw before any projection in this
            // method.
            AmsDraw.startX2d = Myglobals.startX2d;
            AmsDraw.startY2d = Myglobals.startY2d;
            AmsDraw.Zoom2d = Myglobals.Zoom2d;
            double xreal = 0.0;
            double yreal = 0.0;
            double zreal = 0.0;
            // The non-short-circuit & evaluates all three tests. The condition holds only for the
            // deformed-shape display with the 2D Tahreek flag at 0.
            if (Myglobals.IfAnalysis == 1 & Myglobals.DrawDiagram == 3 & Myglobals.TahreekMaskat2d == 0.0)
            {
                int tempForEndVar = StructuralModelAnalysisBridge.GetJointCount();
                for (int i = 1; i <= tempForEndVar; i++)
                {
                    // UDispAll columns are zero-based while joints are numbered from 1, so joint 1
                    // reads column 0. Rows 0 to 2 are the three components passed for scaling.
                    AnalysisModel.ScaleDeformedOffset(Globals.UDispAll[0, i - 1], Globals.UDispAll[1, i - 1], Globals.UDispAll[2, i - 1], Myglobals.DeformationScale, out double ScaledDof1, out double ScaledDof2, out double Scaleddof3);
                    xreal = StructuralModelAnalysisBridge.GetX(i) + ScaledDof1;
                    yreal = StructuralModelAnalysisBridge.GetY(i) + ScaledDof2;
                    zreal = StructuralModelAnalysisBridge.GetZ(i) + Scaleddof3;
                    // The projected point is left in AmsDraw.Xint and Yint. It must be read before
                    // the next call overwrites them.
                    AmsDraw.Get2DCoordinate(xreal, yreal, zreal);
                    StructuralModelAnalysisBridge.SetDisplay2dX(i, AmsDraw.Xint);
                    StructuralModelAnalysisBridge.SetDisplay2dY(i, AmsDraw.Yint);
                }
            }
            else
            {
                int tempForEndVar2 = StructuralModelAnalysisBridge.GetJointCount();
                for (int i = 1; i <= tempForEndVar2; i++)
                {
                    AmsDraw.Get2DCoordinate(StructuralModelAnalysisBridge.GetX(i), StructuralModelAnalysisBridge.GetY(i), StructuralModelAnalysisBridge.GetZ(i));
                    StructuralModelAnalysisBridge.SetDisplay2dX(i, AmsDraw.Xint);
                    StructuralModelAnalysisBridge.SetDisplay2dY(i, AmsDraw.Yint);
                }
            }
            // JointPlan arrays are read from index 1 to Number inclusive, so slot 0 is never
            // touched here.
            if (Myglobals.DrawJointPlan == 1)
            {
                int tempForEndVar3 = JointPlan.Number;
                for (int i = 1; i <= tempForEndVar3; i++)
                {
                    AmsDraw.Get2DCoordinate(JointPlan.XReal[i], JointPlan.YReal[i], JointPlan.ZReal[i]);
                    JointPlan.X2d[i] = AmsDraw.Xint;
                    JointPlan.Y2d[i] = AmsDraw.Yint;
                }
            }
            if (JointSEC.Show == 1)
            {
                int tempForEndVar4 = JointSEC.Number;
                for (int i = 1; i <= tempForEndVar4; i++)
                {
                    AmsDraw.Get2DCoordinate(JointSEC.XReal[i], JointSEC.YReal[i], JointSEC.ZReal[i]);
                    JointSEC.X2d[i] = AmsDraw.Xint;
                    JointSEC.Y2d[i] = AmsDraw.Yint;
                }
            }
        }

        /// <summary>
        /// Unlike the 2D method, this copies no view settings into AmsDraw and tests for
        /// deformation inside the loop, once per joint. Its results are stored as floats cast from
        /// Xdouble and Ydouble rather than as the integer outputs.
        /// </summary>
        public void CalculateJointelev()
        {
            int tempForEndVar5 = StructuralModelAnalysisBridge.GetJointCount();
            for (int i = 1; i <= tempForEndVar5; i++)
            {
                double xreal = StructuralModelAnalysisBridge.GetX(i);
                double yreal = StructuralModelAnalysisBridge.GetY(i);
                double zreal4 = StructuralModelAnalysisBridge.GetZ(i);
                // When this holds, the undeformed values read just above are replaced by displaced
                // ones. Otherwise those undeformed values are projected.
                if (Myglobals.IfAnalysis == 1 & Myglobals.DrawDiagram == 3 & Myglobals.TahreekMaskatelev == 0.0)
                {
                    AnalysisModel.ScaleDeformedOffset(Globals.UDispAll[0, i - 1], Globals.UDispAll[1, i - 1], Globals.UDispAll[2, i - 1], Myglobals.DeformationScale, out double ScaledDof12, out double ScaledDof22, out double Scaleddof32);
                    xreal = StructuralModelAnalysisBridge.GetX(i) + ScaledDof12;
                    yreal = StructuralModelAnalysisBridge.GetY(i) + ScaledDof22;
                    zreal4 = StructuralModelAnalysisBridge.GetZ(i) + Scaleddof32;
                }
                AmsDraw.getElevationPoint(xreal, yreal, zreal4);
                StructuralModelAnalysisBridge.SetDisplayElevX(i, (float)AmsDraw.Xdouble);
                StructuralModelAnalysisBridge.SetDisplayElevY(i, (float)AmsDraw.Ydouble);
            }
            // Only JointSEC points get elevation positions. JointPlan is not projected in this
            // view.
            if (JointSEC.Show == 1)
            {
                int tempForEndVar6 = JointSEC.Number;
                for (int i = 1; i <= tempForEndVar6; i++)
                {
                    double Xreal = JointSEC.XReal[i];
                    double Yreal = JointSEC.YReal[i];
                    double Zreal = JointSEC.ZReal[i];
                    AmsDraw.getElevationPoint(Xreal, Yreal, Zreal);
                    JointSEC.Xelev[i] = (float)AmsDraw.Xdouble;
                    JointSEC.Yelev[i] = (float)AmsDraw.Ydouble;
                }
            }
        }


        public void CalculateJoint3d()
        {
            // Loads the shared 3D camera into AmsDraw so every Get3DCoordinate call below uses the
            // same view.
            ViewCamera3D.Shared.ApplyToAmsDraw();

            // `|` binds tighter than `||`, so this reads as (IfAnalysis == 0 | DrawDiagram != 3)
            // || TahreekMaskat3d == 1.0. When IfAnalysis and TahreekMaskat3d are each 0 or 1,
            // exactly one of this block and the next runs. With other values, both can be skipped,
            // and the joints' 3D display values stay as they were.
            if (Myglobals.IfAnalysis == 0 | Myglobals.DrawDiagram != 3 || Myglobals.TahreekMaskat3d == 1.0)
            {
                int tempForEndVar7 = StructuralModelAnalysisBridge.GetJointCount();
                for (int i = 1; i <= tempForEndVar7; i++)
                {
                    AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetX(i), StructuralModelAnalysisBridge.GetY(i), StructuralModelAnalysisBridge.GetZ(i));
                    StructuralModelAnalysisBridge.SetDisplay3dX(i, AmsDraw.Xint);
                    StructuralModelAnalysisBridge.SetDisplay3dY(i, AmsDraw.Yint);
                }
            }
            if (Myglobals.IfAnalysis == 1 & Myglobals.DrawDiagram == 3 & Myglobals.TahreekMaskat3d == 0.0)
            {
                int tempForEndVar8 = StructuralModelAnalysisBridge.GetJointCount();
                for (int i = 1; i <= tempForEndVar8; i++)
                {
                    AnalysisModel.ScaleDeformedOffset(Globals.UDispAll[0, i - 1], Globals.UDispAll[1, i - 1], Globals.UDispAll[2, i - 1], Myglobals.DeformationScale, out double ScaledDof1, out double ScaledDof2, out double Scaleddof3);
                    // Displacements are added inline rather than stored in locals, so the stored
                    // model coordinates are left unchanged.
                    AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetX(i) + ScaledDof1, StructuralModelAnalysisBridge.GetY(i) + ScaledDof2, StructuralModelAnalysisBridge.GetZ(i) + Scaleddof3);
                    StructuralModelAnalysisBridge.SetDisplay3dX(i, AmsDraw.Xint);
                    StructuralModelAnalysisBridge.SetDisplay3dY(i, AmsDraw.Yint);
                }
            }
            // JointSEC 3D positions go into its own X3d and Y3d arrays. They are always
            // undeformed, whatever the analysis state.
            if (JointSEC.Show == 1)
            {
                int tempForEndVar9 = JointSEC.Number;
                for (int i = 1; i <= tempForEndVar9; i++)
                {
                    AmsDraw.Get3DCoordinate(JointSEC.XReal[i], JointSEC.YReal[i], JointSEC.ZReal[i]);
                    JointSEC.X3d[i] = AmsDraw.Xint;
                    JointSEC.Y3d[i] = AmsDraw.Yint;
                }
            }
        }
    }
}
