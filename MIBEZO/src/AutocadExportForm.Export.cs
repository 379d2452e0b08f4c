using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using MIBEZO.Core.Model;

using Autodesk.AutoCAD.Interop.Common;

namespace MIBEZO
{
    public partial class AutocadExportForm : Form
    {
        /// <summary>
        /// Sends the chosen view to AutoCAD: with "Plan" checked, every frame whose two joints lie
        /// on the level chosen in listBox1 as a line in plan (X, Y); otherwise every frame whose
        /// joints lie on the elevation chosen in listBox2 as its outline in the elevation plane.
        /// A running AutoCAD is reused; otherwise one is started. Joints are drawn as circles.
        /// </summary>
        private void openAutocad()
        {
            Point1 = new double[3];
            Point2 = new double[3];

            dynamic acad = null;
            string failure = null;
            const string progId = "AutoCAD.Application";
            // A few attempts, 5 s apart, give a starting AutoCAD time to register; an AutoCAD
            // that is not installed (class not registered) ends the attempts at once.
            for (int attempt = 0; attempt < 4 && acad == null; attempt++)
            {
                try
                {
                    acad = Marshal.GetActiveObject(progId);
                }
                catch
                {
                    try
                    {
                        acad = new Autodesk.AutoCAD.Interop.AcadApplication();
                    }
                    catch (COMException ex) when (ex.ErrorCode == unchecked((int)0x80040154))
                    {
                        failure = ex.Message;
                        break;
                    }
                    catch
                    {
                    }
                }
                if (acad == null) Thread.Sleep(5000);
            }
            if (acad == null)
            {
                MessageBox.Show("AutoCAD could not be started." + (failure == null ? "" : "\n" + failure));
                return;
            }

            try
            {
                dynamic doc = acad.ActiveDocument;
                dynamic space = doc.ModelSpace;
                SwitchLayer = doc.Layers.Add("Frames");
                SwitchLayer.color = AcColor.acWhite;
                dynamic jointLayer = doc.Layers.Add("Joints");
                jointLayer.color = AcColor.acYellow;

                if (radioButton1.Checked)
                    ExportPlan(space);
                else
                    ExportElevation(space);

                acad.Visible = true;
                acad.ZoomAll();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Export to AutoCAD failed: " + ex.Message);
            }
        }

        private void ExportPlan(dynamic space)
        {
            int level = DROWcls.AllLevels - listBox1.SelectedIndex;
            if (listBox1.SelectedIndex < 0 || DROWcls.levelValue == null || level < 1 || level >= DROWcls.levelValue.Length) return;
            double z = DROWcls.levelValue[level];
            for (int i = 1; i <= StructuralModelAnalysisBridge.GetFrameCount(); i++)
            {
                int j1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(i);
                int j2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(i);
                if (Math.Abs(StructuralModelAnalysisBridge.GetZ(j1) - z) > 0.001 || Math.Abs(StructuralModelAnalysisBridge.GetZ(j2) - z) > 0.001) continue;
                AddLine(space, StructuralModelAnalysisBridge.GetX(j1), StructuralModelAnalysisBridge.GetY(j1),
                    StructuralModelAnalysisBridge.GetX(j2), StructuralModelAnalysisBridge.GetY(j2), "Frames");
            }
            for (int j = 1; j <= StructuralModelAnalysisBridge.GetJointCount(); j++)
            {
                if (Math.Abs(StructuralModelAnalysisBridge.GetZ(j) - z) > 0.001) continue;
                AddJoint(space, StructuralModelAnalysisBridge.GetX(j), StructuralModelAnalysisBridge.GetY(j));
            }
        }

        private void ExportElevation(dynamic space)
        {
            int elev = listBox2.SelectedIndex + 1;
            if (elev < 1) return;
            GetElevationVariants(elev);
            for (int i = 1; i <= StructuralModelAnalysisBridge.GetFrameCount(); i++)
            {
                int j1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(i);
                int j2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(i);
                if (!OnElevationPlane(j1) || !OnElevationPlane(j2)) continue;
                CalculateFrameShapeRealHECAD(i, elev);
                for (int k = 1; k <= ShapePointNumberE; k++)
                {
                    int n = k == ShapePointNumberE ? 1 : k + 1;
                    AddLine(space, ShapePointX2DE[k], ShapePointY2DE[k], ShapePointX2DE[n], ShapePointY2DE[n], "Frames");
                }
            }
            for (int j = 1; j <= StructuralModelAnalysisBridge.GetJointCount(); j++)
            {
                if (OnElevationPlane(j)) AddJoint(space, JointXelev[j], JointYelev[j]);
            }
        }

        /// <summary>True when the joint lies on the elevation plane VarA·x + VarB·y + VarC·z + VarD = 0 (within 1 mm).</summary>
        private bool OnElevationPlane(int joint)
        {
            double norm = Math.Sqrt(VarA * VarA + VarB * VarB + VarC * VarC);
            if (norm < 1e-12 || joint < 1 || joint >= JointXelev.Length) return false;
            double dist = (VarA * StructuralModelAnalysisBridge.GetX(joint) + VarB * StructuralModelAnalysisBridge.GetY(joint)
                + VarC * StructuralModelAnalysisBridge.GetZ(joint) + VarD) / norm;
            return Math.Abs(dist) <= 0.001;
        }

        private void AddLine(dynamic space, double x1, double y1, double x2, double y2, string layer)
        {
            Point1 = new double[] { x1, y1, 0 };
            Point2 = new double[] { x2, y2, 0 };
            dynamic line = space.AddLine(Point1, Point2);
            line.Layer = layer;
        }

        private void AddJoint(dynamic space, double x, double y)
        {
            dynamic circle = space.AddCircle(new double[] { x, y, 0 }, 0.05);
            circle.Layer = "Joints";
        }
    }
}
