/*
 * Gives a Windows Forms dialog whose export button runs openAutocad only when
 * License.IsFullVersion is true, and otherwise shows a message and stops. The other button closes
 * the dialog. Fields hold AutoCAD COM interop objects, shape point buffers and joint elevation
 * arrays for that export.
 */
using System;
using System.Windows.Forms;
using MIBEZO.Core.Model;

using Autodesk.AutoCAD.Interop;
using Autodesk.AutoCAD.Interop.Common;

namespace MIBEZO
{
	public partial class AutocadExportForm : Form
	{
		private Form F = MainForm.TryGetMainForm();

		public static AcadDocument gbl_doc;
		public static AcadLayer SwitchLayer;
		AcadCircle Circle = null;
		AcadLine Line = null;
		AcadArc Arc = null;
		AcadText Texts = null;
		AcadApplication AcadApp = null;
		AcadEllipse Ellipse;
		double[] Point1, Point2;
		double VarA, VarB, VarC, VarD;
		int ShapePointNumberE;
		private System.ComponentModel.IContainer components = null;
		private float[] ShapePointX2DE = new float[5];
		private float[] ShapePointY2DE = new float[5];
		/// <summary>
		/// Sized from the bridge's joint count plus one when the form is constructed, so the size
		/// is fixed from then on.
		/// </summary>
		private float[] JointXelev =
		new float[StructuralModelAnalysisBridge.GetJointCount() + 1];
		private float[] JointYelev =
			new float[StructuralModelAnalysisBridge.GetJointCount() + 1];
		private Button button1;
		private Button button2;
		private ListBox listBox1;
		private ListBox listBox2;
		private RadioButton radioButton1;
		private RadioButton radioButton2;
		private Label label1;
		private Label label2;

		public AutocadExportForm()
		{
			InitializeComponent();
		}


		private void button2_Click(object sender, EventArgs e)
		{
			this.Close();
		}
		private void button1_Click(object sender, EventArgs e)
		{

			// Returns before openAutocad, so no AutoCAD work starts without the full version.
			if (!License.IsFullVersion)
			{
				MessageBox.Show("This feature is only available in the activated version!");
				return;
			}
			openAutocad();
		}
	}
}
