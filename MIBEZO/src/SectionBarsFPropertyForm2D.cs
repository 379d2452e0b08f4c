/*
 * Keeps the bar count, bar spacing and clear length in step for each of four sides of a section.
 * The code comments call the sides top and bottom flanges and left and right wings. Each of three
 * methods reads one cover value, four thicknesses and two overall dimensions from its own set of
 * text boxes. For the side in SelectedInED, it either derives spacing from a typed count (BarOrDis
 * 1) or derives a count from a typed spacing (BarOrDis 2), then writes the results back. All three
 * act only while comboBox1 has index 1. NrefixAbort reports that there is no section and then
 * closes the form.
 */
using ETABSv1;
using LibTessDotNet;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using NetTopologySuite.IO;
using NetTopologySuite.Operation.Union;
using NetTopologySuite.Triangulate;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using System.Diagnostics.Eventing;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Security.Policy;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using Tao.OpenGl;
using Application = System.Windows.Forms.Application;
using Button = System.Windows.Forms.Button;
using CheckBox = System.Windows.Forms.CheckBox;
using ComboBox = System.Windows.Forms.ComboBox;
using Control = System.Windows.Forms.Control;
using Cursor = System.Windows.Forms.Cursor;
using Cursors = System.Windows.Forms.Cursors;
using DataGridView = System.Windows.Forms.DataGridView;
using DataGridViewCellEventArgs = System.Windows.Forms.DataGridViewCellEventArgs;
using DataGridViewCellEventHandler = System.Windows.Forms.DataGridViewCellEventHandler;
using DataGridViewCellStyle = System.Windows.Forms.DataGridViewCellStyle;
using DataGridViewCellValueEventArgs = System.Windows.Forms.DataGridViewCellValueEventArgs;
using DataGridViewCellValueEventHandler = System.Windows.Forms.DataGridViewCellValueEventHandler;
using DataGridViewContentAlignment = System.Windows.Forms.DataGridViewContentAlignment;
using DataGridViewHeaderBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle;
using DialogResult = System.Windows.Forms.DialogResult;
using DockStyle = System.Windows.Forms.DockStyle;
using DragAction = System.Windows.Forms.DragAction;
using DrawItemEventArgs = System.Windows.Forms.DrawItemEventArgs;
using DrawItemEventHandler = System.Windows.Forms.DrawItemEventHandler;
using Font = System.Drawing.Font;
using FontFamily = System.Drawing.FontFamily;
using FormBorderStyle = System.Windows.Forms.FormBorderStyle;
using FormWindowState = System.Windows.Forms.FormWindowState;
using Image = System.Drawing.Image;
using Keys = System.Windows.Forms.Keys;
using Label = System.Windows.Forms.Label;
using MessageBox = System.Windows.Forms.MessageBox;
using MouseButtons = System.Windows.Forms.MouseButtons;
using MouseEventArgs = System.Windows.Forms.MouseEventArgs;
using MouseEventHandler = System.Windows.Forms.MouseEventHandler;
using PaintEventArgs = System.Windows.Forms.PaintEventArgs;
using PaintEventHandler = System.Windows.Forms.PaintEventHandler;
using Panel = System.Windows.Forms.Panel;
using PictureBox = System.Windows.Forms.PictureBox;
using Rectangle = System.Drawing.Rectangle;
using RichTextBox = System.Windows.Forms.RichTextBox;
using SaveFileDialog = System.Windows.Forms.SaveFileDialog;
using ScrollBars = System.Windows.Forms.ScrollBars;
using SearchOption = System.IO.SearchOption;
using SelectionMode = System.Windows.Forms.DataGridViewSelectionMode;
using Size = System.Drawing.Size;
using SmoothingMode = System.Drawing.Drawing2D.SmoothingMode;
using StringFormat = System.Drawing.StringFormat;
using TabControl = System.Windows.Forms.TabControl;
using TabPage = System.Windows.Forms.TabPage;
using TextBox = System.Windows.Forms.TextBox;
using Timer = System.Windows.Forms.Timer;
using ToolTip = System.Windows.Forms.ToolTip;
using View = System.Windows.Forms.View;

namespace MIBEZO
{
    public partial class SectionBarsFPropertyForm2D : Form
    {
        /// <summary>
        /// The spacing methods read and write three sets of these boxes. calcrecRECALL uses
        /// textBox19, 47–50, 3, 4, 27–30, 32–35, 37–40 and 42–45. calcrecRECALLL uses textBox15,
        /// 63, 57, 51, 21, 5, 6, 22–25, 52–55, 58–61 and 64–67. calcrecRECALLR uses textBox69, 92,
        /// 86, 80, 74, 8, 9, 75–78, 81–84, 87–90 and 93–96.
        /// </summary>
        private Label label58;
        private TextBox textBox57;
        private Label label60;
        /// <summary>
        /// Every public TextBox in this list is an input that one of the three methods reads: a
        /// cover, the left thickness or an overall dimension. Being public, it can be filled from
        /// outside the form before a method runs.
        /// </summary>
        public TextBox textBox63;
        private Label label59;
        private TextBox textBox58;
        private Label label67;
        private TextBox textBox59;
        private Label label61;
        private Label label65;
        private Label label66;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.GroupBox groupBox19;
        private Label label50;
        private ComboBox comboBox1;
        private System.Windows.Forms.GroupBox groupBox17;
        private TextBox textBox1;
        private Label label47;
        private Label label48;
        private TextBox textBox2;
        private System.Windows.Forms.GroupBox groupBox16;
        private Label label4;
        private TextBox textBox10;
        private Label label5;
        public TextBox textBox9;
        private Label label6;
        public TextBox textBox8;
        private Label label3;
        private TextBox textBox7;
        private Label label2;
        public TextBox textBox6;
        private Label label1;
        public TextBox textBox5;
        public TextBox textBox3;
        private Label label45;
        private Label label46;
        public TextBox textBox4;
        private TextBox textBox64;
        private Label label62;
        private TextBox textBox65;
        private Label label63;
        private Label label68;
        private Label label69;
        public TextBox textBox69;
        private Label label72;
        private TextBox textBox70;
        private Label label73;
        private TextBox textBox71;
        private CheckBox checkBox3;
        private System.Windows.Forms.GroupBox groupBox26;
        private System.Windows.Forms.GroupBox groupBox25;
        private System.Windows.Forms.GroupBox groupBox27;
        private System.Windows.Forms.GroupBox groupBox28;
        private Label label74;
        private System.Windows.Forms.GroupBox groupBox29;
        private TextBox textBox72;
        private Label label75;
        private System.Windows.Forms.GroupBox groupBox30;
        private TextBox textBox73;
        private Label label76;
        private System.Windows.Forms.GroupBox groupBox31;
        private Label label77;
        private TextBox textBox74;
        private Label label78;
        private Label label79;
        private TextBox textBox75;
        private TextBox textBox76;
        private Label label80;
        private Label label81;
        private Label label82;
        private TextBox textBox77;
        private TextBox textBox78;
        private TextBox textBox79;
        private System.Windows.Forms.GroupBox groupBox32;
        private Label label83;
        private TextBox textBox80;
        private Label label84;
        private Label label85;
        private TextBox textBox81;
        private TextBox textBox82;
        private Label label86;
        private Label label87;
        private Label label88;
        private TextBox textBox83;
        private TextBox textBox84;
        private TextBox textBox85;
        private System.Windows.Forms.GroupBox groupBox33;
        private Label label89;
        private TextBox textBox86;
        private Label label90;
        private Label label91;
        private TextBox textBox87;
        private TextBox textBox88;
        private Label label92;
        private Label label93;
        private Label label94;
        private TextBox textBox89;
        private TextBox textBox90;
        private TextBox textBox91;
        private System.Windows.Forms.GroupBox groupBox34;
        private Label label95;
        public TextBox textBox92;
        private Label label96;
        private Label label97;
        private TextBox textBox93;
        private TextBox textBox94;
        private Label label98;
        private Label label99;
        private Label label100;
        private TextBox textBox95;
        private TextBox textBox96;
        private TextBox textBox97;
        private TextBox textBox66;
        private TextBox textBox67;
        private TabPage tabPage3;
        private TextBox textBox68;
        private Label label64;
        private Label label19;
        private Label label20;
        private System.Windows.Forms.GroupBox groupBox21;
        private Label label12;
        private TextBox textBox21;
        private Label label13;
        private Label label14;
        private TextBox textBox22;
        private TextBox textBox23;
        private Label label15;
        private Label label16;
        private Label label17;
        private TextBox textBox24;
        private TextBox textBox25;
        private TextBox textBox26;
        private TextBox textBox51;
        private TextBox textBox52;
        private Label label18;
        private Label label11;
        private System.Windows.Forms.GroupBox groupBox22;
        private TextBox textBox53;
        private Label label55;
        private Label label56;
        private Label label57;
        private TextBox textBox54;
        private TextBox textBox55;
        private TextBox textBox56;
        private TextBox textBox60;
        private System.Windows.Forms.GroupBox groupBox24;
        private TextBox textBox61;
        private System.Windows.Forms.GroupBox groupBox23;
        private TextBox textBox62;
        private TextBox textBox20;
        private System.Windows.Forms.GroupBox groupBox20;
        private Label label44;
        private System.Windows.Forms.GroupBox groupBox14;
        private TextBox textBox13;
        private Label label43;
        private TextBox textBox12;
        private Label label42;
        private System.Windows.Forms.GroupBox groupBox18;
        public TextBox textBox19;
        private Label label49;
        private TextBox textBox14;
        private System.Windows.Forms.GroupBox groupBox15;
        private System.Windows.Forms.GroupBox groupBox12;
        private TextBox textBox11;
        private Label label41;
        private System.Windows.Forms.GroupBox groupBox13;
        private System.Windows.Forms.GroupBox groupBox11;
        private Label label54;
        private TextBox textBox50;
        private Label label36;
        private Label label37;
        private TextBox textBox42;
        private TextBox textBox43;
        private Label label38;
        private Label label39;
        private Label label40;
        private TextBox textBox44;
        private TextBox textBox45;
        private TextBox textBox46;
        private System.Windows.Forms.GroupBox groupBox10;
        private Label label53;
        private TextBox textBox49;
        private Label label31;
        private Label label32;
        private TextBox textBox37;
        private TextBox textBox38;
        private Label label33;
        private Label label34;
        private Label label35;
        private TextBox textBox39;
        private TextBox textBox40;
        private TextBox textBox41;
        private CheckBox checkBox1;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox9;
        private Label label52;
        private TextBox textBox48;
        private Label label26;
        private Label label27;
        private TextBox textBox32;
        private TextBox textBox33;
        private Label label28;
        private Label label29;
        private Label label30;
        private TextBox textBox34;
        private TextBox textBox35;
        private TextBox textBox36;
        private System.Windows.Forms.GroupBox groupBox8;
        private Label label51;
        public TextBox textBox47;
        private Label label21;
        private Label label22;
        private TextBox textBox27;
        private TextBox textBox28;
        private Label label23;
        private Label label24;
        private Label label25;
        private TextBox textBox29;
        private TextBox textBox30;
        private TextBox textBox31;
        private TabPage tabPage1;
        private TabControl tabControl1;
        private TabPage tabPage2;
        private System.Windows.Forms.GroupBox groupBox2;
        private CheckBox checkBox2;
        private System.Windows.Forms.GroupBox groupBox3;
        public TextBox textBox15;
        private Label label7;
        private System.Windows.Forms.GroupBox groupBox5;
        private TextBox textBox16;
        private Label label8;
        private System.Windows.Forms.GroupBox groupBox6;
        private TextBox textBox17;
        private Label label9;
        private System.Windows.Forms.GroupBox groupBox7;
        private TextBox textBox18;
        private Label label10;
        private Button button2;
        private Button button1;
        private System.Windows.Forms.GroupBox groupBox35;
        private Label label70;
        private TextBox textBox103;
        private Label label71;
        private TextBox textBox102;
        private Label label101;
        private TextBox textBox101;
        private Label label102;
        private TextBox textBox100;
        private ComboBox comboBox4;
        private Label label103;
        private System.Windows.Forms.GroupBox groupBox36;
        private Label label104;
        private Label label105;
        private TextBox textBox98;
        private Label label106;
        private TextBox textBox99;
        private Label label107;
        private TextBox textBox104;
        private Label label108;
        private TextBox textBox105;
        private ComboBox comboBox2;
        private System.Windows.Forms.GroupBox groupBox37;
        private Label label109;
        private Label label110;
        private TextBox textBox106;
        private Label label111;
        private TextBox textBox107;
        private Label label112;
        private TextBox textBox108;
        private Label label113;
        private TextBox textBox109;
        private ComboBox comboBox3;
        private Label label114;
        private TextBox ScaleTxt;
        private Label label611;
        private TextBox RotationTxt;

        /// <summary>
        /// Evaluated once when the form instance is created. Field initializers run before the
        /// constructor body, so F is assigned before InitializeComponent is called.
        /// </summary>
        MainForm F = MainForm.TryGetMainForm();
        int SelectedFlangedWallShape = 0;
        /// <summary>
        /// kx and ky each hold five ints, indexable 0 to 4, and start at zero.
        /// </summary>
        int[] kx = new int[5];
        int[] ky = new int[5];
        /// <summary>
        /// The three methods test only for 1 and 2. Any other value skips both branches and changes
        /// no box.
        /// </summary>
        int BarOrDis = 1; // 1=bar, 2=dist
        /// <summary>
        /// Side selector read by all three methods; the values they test are listed in their own
        /// comments. The start value 0, or any value outside 1–4, makes them do nothing.
        /// </summary>
        int SelectedInED = 0;
        /// <summary>
        /// In count mode the methods write their results only when this equals 1. Spacing mode
        /// writes whatever its value, so a count-mode call made before this becomes 1 computes a
        /// spacing and discards it.
        /// </summary>
        int loaded = 0;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Field initializers, including the lookup that sets F, have already run when this body
        /// starts.
        /// </summary>
        public SectionBarsFPropertyForm2D()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Recomputes one side of the first box set. The clear length is an overall dimension minus
        /// two thicknesses. Bars are laid out so that the clear length less a cover at each end
        /// splits into count + 1 equal gaps. The side comes from SelectedInED and the direction
        /// (count to spacing, or spacing to count) from BarOrDis. The spacing and clear length are
        /// echoed into read-back boxes for that side.
        /// </summary>
        void calcrecRECALL()
        {
            // Copied once per call. The four side blocks test this single value, so at most one of
            // them runs.
            int SelectedI = SelectedInED; // 1 Top, 2 Left, 3 Bottom, 4 Right
            // coverv is the cover taken off each end of the clear length. coverri receives the
            // typed bar count in count mode. cnt and sprcng hold the derived count and spacing.
            double coverv, coverri = 0; int cnt; double sprcng;
            // Only index 1 starts any work. Any other selection, including -1 when nothing is
            // selected, returns with every box unchanged.
            if (comboBox1.SelectedIndex == 1)
            {
                coverv = Convert.ToDouble(textBox19.Text);
                double Al = Convert.ToDouble(textBox47.Text); // Left Wing Thickness
                double At = Convert.ToDouble(textBox48.Text); // Top Flange Thickness
                double Ar = Convert.ToDouble(textBox49.Text); // Right Wing Thickness
                double Ab = Convert.ToDouble(textBox50.Text); // Bottom Flange Thickness
                if (SelectedI == 1) // Top Flange
                {
                    // The clear length between the two thicknesses, for example 300 - 20 - 20 =
                    // 260. The top and bottom blocks both start from textBox3 and subtract At and
                    // Ab.
                    double hreco = Convert.ToDouble(textBox3.Text) - At - Ab;
                    if (BarOrDis == 1)
                    {
                        // Convert.ToInt32 on a string accepts whole numbers only. Text such as 4.5
                        // throws FormatException, so the count box must hold an integer.
                        coverri = Convert.ToInt32(textBox29.Text);
                        // With a clear length of 260, cover 30 and 4 bars: (260 - 60) / (4 + 1) =
                        // 40. Math.Round to three places rounds exact midpoints to the even digit.
                        sprcng = Math.Round((hreco - 2 * coverv) / (coverri + 1), 3);
                        // When loaded is not 1 the result is dropped here, so the boxes keep
                        // whatever they held before.
                        if (loaded == 1)
                        {
                            // Writing the derived spacing into textBox30, the box spacing mode
                            // reads, means a later switch to spacing mode starts from this value.
                            textBox30.Text = sprcng.ToString();
                            textBox27.Text = sprcng.ToString();
                            textBox28.Text = Math.Round(hreco, 3).ToString();
                        }
                    }
                    if (BarOrDis == 2)
                    {
                        // A spacing of 0 makes the quotient infinite, and Convert.ToInt32 then
                        // throws OverflowException.
                        sprcng = Convert.ToDouble(textBox30.Text);
                        // The gap count is rounded up so that no gap exceeds the typed spacing.
                        // Spacing 45 over 200 gives 4.44, which rounds up to 5 gaps and so 4 bars.
                        // A spacing of exactly 40 gives 5 gaps and 4 bars as well. Any spacing
                        // larger than 200 gives 1 gap and 0 bars.
                        cnt = Convert.ToInt32(Math.Ceiling((hreco - 2 * coverv) / sprcng)) - 1;
                        // The spacing is then recomputed from the whole gap count so that all gaps
                        // are equal: 200 / 5 = 40. Only textBox27 shows the 40; the typed 45 stays
                        // in textBox30.
                        sprcng = Math.Round((hreco - 2 * coverv) / (cnt + 1), 3);
                        // The count is written back to the count box that count mode reads, so the
                        // two modes share one pair of boxes per side.
                        textBox29.Text = cnt.ToString();
                        textBox27.Text = sprcng.ToString();
                        textBox28.Text = Math.Round(hreco, 3).ToString();
                    }
                }
                // The left and right blocks start from textBox4 less Al and Ar. For left,
                // textBox34 and textBox35 are the count and spacing inputs, and textBox32 and
                // textBox33 receive the spacing and clear length.
                if (SelectedI == 2) // Left Wing
                {
                    double hreco = Convert.ToDouble(textBox4.Text) - Al - Ar;
                    if (BarOrDis == 1)
                    {
                        coverri = Convert.ToInt32(textBox34.Text);
                        sprcng = Math.Round((hreco - 2 * coverv) / (coverri + 1), 3);
                        if (loaded == 1)
                        {
                            textBox35.Text = sprcng.ToString();
                            textBox32.Text = sprcng.ToString();
                            textBox33.Text = Math.Round(hreco, 3).ToString();
                        }
                    }
                    if (BarOrDis == 2)
                    {
                        sprcng = Convert.ToDouble(textBox35.Text);
                        cnt = Convert.ToInt32(Math.Ceiling((hreco - 2 * coverv) / sprcng)) - 1;
                        sprcng = Math.Round((hreco - 2 * coverv) / (cnt + 1), 3);
                        textBox34.Text = cnt.ToString();
                        textBox32.Text = sprcng.ToString();
                        textBox33.Text = Math.Round(hreco, 3).ToString();
                    }
                }
                // The bottom block uses the same clear length as the top block. textBox39 and
                // textBox40 are its inputs, and textBox37 and textBox38 its outputs.
                if (SelectedI == 3) // Bottom Flange
                {
                    double hreco = Convert.ToDouble(textBox3.Text) - At - Ab;
                    if (BarOrDis == 1)
                    {
                        coverri = Convert.ToInt32(textBox39.Text);
                        sprcng = Math.Round((hreco - 2 * coverv) / (coverri + 1), 3);
                        if (loaded == 1)
                        {
                            textBox40.Text = sprcng.ToString();
                            textBox37.Text = sprcng.ToString();
                            textBox38.Text = Math.Round(hreco, 3).ToString();
                        }
                    }
                    if (BarOrDis == 2)
                    {
                        sprcng = Convert.ToDouble(textBox40.Text);
                        cnt = Convert.ToInt32(Math.Ceiling((hreco - 2 * coverv) / sprcng)) - 1;
                        sprcng = Math.Round((hreco - 2 * coverv) / (cnt + 1), 3);
                        textBox39.Text = cnt.ToString();
                        textBox37.Text = sprcng.ToString();
                        textBox38.Text = Math.Round(hreco, 3).ToString();
                    }
                }
                // The right block uses the same clear length as the left block. textBox44 and
                // textBox45 are its inputs, and textBox42 and textBox43 its outputs.
                if (SelectedI == 4) // Right Wing
                {
                    double hreco = Convert.ToDouble(textBox4.Text) - Al - Ar;
                    if (BarOrDis == 1)
                    {
                        coverri = Convert.ToInt32(textBox44.Text);
                        sprcng = Math.Round((hreco - 2 * coverv) / (coverri + 1), 3);
                        if (loaded == 1)
                        {
                            textBox45.Text = sprcng.ToString();
                            textBox42.Text = sprcng.ToString();
                            textBox43.Text = Math.Round(hreco, 3).ToString();
                        }
                    }
                    if (BarOrDis == 2)
                    {
                        sprcng = Convert.ToDouble(textBox45.Text);
                        cnt = Convert.ToInt32(Math.Ceiling((hreco - 2 * coverv) / sprcng)) - 1;
                        sprcng = Math.Round((hreco - 2 * coverv) / (cnt + 1), 3);
                        textBox44.Text = cnt.ToString();
                        textBox42.Text = sprcng.ToString();
                        textBox43.Text = Math.Round(hreco, 3).ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Same steps and formulas as calcrecRECALL, applied to the second set of boxes and driven
        /// by the same SelectedInED, BarOrDis and loaded values.
        /// </summary>
        void calcrecRECALLL()
        {
            int SelectedI = SelectedInED; // 1 Top, 2 Left, 3 Bottom, 4 Right
            double coverv, coverri = 0; int cnt; double sprcng;
            if (comboBox1.SelectedIndex == 1)
            {
                // Cover from textBox15. The thicknesses come from textBox63, 57, 51 and 21, and
                // every one is parsed before the side test, so each must hold a number.
                coverv = Convert.ToDouble(textBox15.Text);
                double Al = Convert.ToDouble(textBox63.Text); // Left Wing Thickness
                double At = Convert.ToDouble(textBox57.Text); // Top Flange Thickness
                double Ar = Convert.ToDouble(textBox51.Text); // Right Wing Thickness
                double Ab = Convert.ToDouble(textBox21.Text); // Bottom Flange Thickness
                if (SelectedI == 1) // Top Flange
                {
                    // Top and bottom start from textBox6, and left and right from textBox5. For
                    // example, 300 - 20 - 20 = 260 of clear length.
                    double hreco = Convert.ToDouble(textBox6.Text) - At - Ab;
                    if (BarOrDis == 1)
                    {
                        // Count mode for the top side reads textBox66 as a whole number. It fills
                        // textBox67, 64 and 65 only when loaded is 1.
                        coverri = Convert.ToInt32(textBox66.Text);
                        sprcng = Math.Round((hreco - 2 * coverv) / (coverri + 1), 3);
                        if (loaded == 1)
                        {
                            textBox67.Text = sprcng.ToString();
                            textBox64.Text = sprcng.ToString();
                            textBox65.Text = Math.Round(hreco, 3).ToString();
                        }
                    }
                    if (BarOrDis == 2)
                    {
                        // Spacing mode reads textBox67 and writes the rounded-up count to
                        // textBox66 and the equalised spacing to textBox64. A zero spacing throws
                        // OverflowException.
                        sprcng = Convert.ToDouble(textBox67.Text);
                        cnt = Convert.ToInt32(Math.Ceiling((hreco - 2 * coverv) / sprcng)) - 1;
                        sprcng = Math.Round((hreco - 2 * coverv) / (cnt + 1), 3);
                        textBox66.Text = cnt.ToString();
                        textBox64.Text = sprcng.ToString();
                        textBox65.Text = Math.Round(hreco, 3).ToString();
                    }
                }
                // For the left side, textBox60 and 61 are the count and spacing inputs, and
                // textBox58 and 59 receive the spacing and clear length.
                if (SelectedI == 2) // Left Wing
                {
                    double hreco = Convert.ToDouble(textBox5.Text) - Al - Ar;
                    if (BarOrDis == 1)
                    {
                        coverri = Convert.ToInt32(textBox60.Text);
                        sprcng = Math.Round((hreco - 2 * coverv) / (coverri + 1), 3);
                        if (loaded == 1)
                        {
                            textBox61.Text = sprcng.ToString();
                            textBox58.Text = sprcng.ToString();
                            textBox59.Text = Math.Round(hreco, 3).ToString();
                        }
                    }
                    if (BarOrDis == 2)
                    {
                        sprcng = Convert.ToDouble(textBox61.Text);
                        cnt = Convert.ToInt32(Math.Ceiling((hreco - 2 * coverv) / sprcng)) - 1;
                        sprcng = Math.Round((hreco - 2 * coverv) / (cnt + 1), 3);
                        textBox60.Text = cnt.ToString();
                        textBox58.Text = sprcng.ToString();
                        textBox59.Text = Math.Round(hreco, 3).ToString();
                    }
                }
                // For the bottom side, textBox54 and 55 are the inputs, and textBox52 and 53 the
                // outputs.
                if (SelectedI == 3) // Bottom Flange
                {
                    double hreco = Convert.ToDouble(textBox6.Text) - At - Ab;
                    if (BarOrDis == 1)
                    {
                        coverri = Convert.ToInt32(textBox54.Text);
                        sprcng = Math.Round((hreco - 2 * coverv) / (coverri + 1), 3);
                        if (loaded == 1)
                        {
                            textBox55.Text = sprcng.ToString();
                            textBox52.Text = sprcng.ToString();
                            textBox53.Text = Math.Round(hreco, 3).ToString();
                        }
                    }
                    if (BarOrDis == 2)
                    {
                        sprcng = Convert.ToDouble(textBox55.Text);
                        cnt = Convert.ToInt32(Math.Ceiling((hreco - 2 * coverv) / sprcng)) - 1;
                        sprcng = Math.Round((hreco - 2 * coverv) / (cnt + 1), 3);
                        textBox54.Text = cnt.ToString();
                        textBox52.Text = sprcng.ToString();
                        textBox53.Text = Math.Round(hreco, 3).ToString();
                    }
                }
                // For the right side, textBox24 and 25 are the inputs, and textBox22 and 23 the
                // outputs.
                if (SelectedI == 4) // Right Wing
                {
                    double hreco = Convert.ToDouble(textBox5.Text) - Al - Ar;
                    if (BarOrDis == 1)
                    {
                        coverri = Convert.ToInt32(textBox24.Text);
                        sprcng = Math.Round((hreco - 2 * coverv) / (coverri + 1), 3);
                        if (loaded == 1)
                        {
                            textBox25.Text = sprcng.ToString();
                            textBox22.Text = sprcng.ToString();
                            textBox23.Text = Math.Round(hreco, 3).ToString();
                        }
                    }
                    if (BarOrDis == 2)
                    {
                        sprcng = Convert.ToDouble(textBox25.Text);
                        cnt = Convert.ToInt32(Math.Ceiling((hreco - 2 * coverv) / sprcng)) - 1;
                        sprcng = Math.Round((hreco - 2 * coverv) / (cnt + 1), 3);
                        textBox24.Text = cnt.ToString();
                        textBox22.Text = sprcng.ToString();
                        textBox23.Text = Math.Round(hreco, 3).ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Same steps and formulas as calcrecRECALL, applied to the third set of boxes and sharing
        /// the same SelectedInED, BarOrDis and loaded state.
        /// </summary>
        void calcrecRECALLR()
        {
            int SelectedI = SelectedInED; // 1 Top, 2 Left, 3 Bottom, 4 Right
            double coverv, coverri = 0; int cnt; double sprcng;
            if (comboBox1.SelectedIndex == 1)
            {
                // Cover from textBox69. The thicknesses come from textBox92, 86, 80 and 74, all
                // parsed before the side is checked.
                coverv = Convert.ToDouble(textBox69.Text);
                double Al = Convert.ToDouble(textBox92.Text); // Left Wing Thickness
                double At = Convert.ToDouble(textBox86.Text); // Top Flange Thickness
                double Ar = Convert.ToDouble(textBox80.Text); // Right Wing Thickness
                double Ab = Convert.ToDouble(textBox74.Text); // Bottom Flange Thickness
                if (SelectedI == 1) // Top Flange
                {
                    // Top and bottom start from textBox9, and left and right from textBox8.
                    double hreco = Convert.ToDouble(textBox9.Text) - At - Ab;
                    if (BarOrDis == 1)
                    {
                        // Count mode for the top side reads textBox95 and fills textBox96, 93 and
                        // 94 when loaded is 1. Spacing mode reads textBox96 and writes the count
                        // back to textBox95.
                        coverri = Convert.ToInt32(textBox95.Text);
                        sprcng = Math.Round((hreco - 2 * coverv) / (coverri + 1), 3);
                        if (loaded == 1)
                        {
                            textBox96.Text = sprcng.ToString();
                            textBox93.Text = sprcng.ToString();
                            textBox94.Text = Math.Round(hreco, 3).ToString();
                        }
                    }
                    if (BarOrDis == 2)
                    {
                        sprcng = Convert.ToDouble(textBox96.Text);
                        // With 260 clear, cover 30 and a typed spacing of 45, the gap count is 5
                        // and the bar count 4. textBox93 then shows 40.
                        cnt = Convert.ToInt32(Math.Ceiling((hreco - 2 * coverv) / sprcng)) - 1;
                        sprcng = Math.Round((hreco - 2 * coverv) / (cnt + 1), 3);
                        textBox95.Text = cnt.ToString();
                        textBox93.Text = sprcng.ToString();
                        textBox94.Text = Math.Round(hreco, 3).ToString();
                    }
                }
                // For the left side, textBox89 and 90 are the inputs, and textBox87 and 88 the
                // outputs.
                if (SelectedI == 2) // Left Wing
                {
                    double hreco = Convert.ToDouble(textBox8.Text) - Al - Ar;
                    if (BarOrDis == 1)
                    {
                        coverri = Convert.ToInt32(textBox89.Text);
                        sprcng = Math.Round((hreco - 2 * coverv) / (coverri + 1), 3);
                        if (loaded == 1)
                        {
                            textBox90.Text = sprcng.ToString();
                            textBox87.Text = sprcng.ToString();
                            textBox88.Text = Math.Round(hreco, 3).ToString();
                        }
                    }
                    if (BarOrDis == 2)
                    {
                        sprcng = Convert.ToDouble(textBox90.Text);
                        cnt = Convert.ToInt32(Math.Ceiling((hreco - 2 * coverv) / sprcng)) - 1;
                        sprcng = Math.Round((hreco - 2 * coverv) / (cnt + 1), 3);
                        textBox89.Text = cnt.ToString();
                        textBox87.Text = sprcng.ToString();
                        textBox88.Text = Math.Round(hreco, 3).ToString();
                    }
                }
                // For the bottom side, textBox83 and 84 are the inputs, and textBox81 and 82 the
                // outputs.
                if (SelectedI == 3) // Bottom Flange
                {
                    double hreco = Convert.ToDouble(textBox9.Text) - At - Ab;
                    if (BarOrDis == 1)
                    {
                        coverri = Convert.ToInt32(textBox83.Text);
                        sprcng = Math.Round((hreco - 2 * coverv) / (coverri + 1), 3);
                        if (loaded == 1)
                        {
                            textBox84.Text = sprcng.ToString();
                            textBox81.Text = sprcng.ToString();
                            textBox82.Text = Math.Round(hreco, 3).ToString();
                        }
                    }
                    if (BarOrDis == 2)
                    {
                        sprcng = Convert.ToDouble(textBox84.Text);
                        cnt = Convert.ToInt32(Math.Ceiling((hreco - 2 * coverv) / sprcng)) - 1;
                        sprcng = Math.Round((hreco - 2 * coverv) / (cnt + 1), 3);
                        textBox83.Text = cnt.ToString();
                        textBox81.Text = sprcng.ToString();
                        textBox82.Text = Math.Round(hreco, 3).ToString();
                    }
                }
                // For the right side, textBox77 and 78 are the inputs, and textBox75 and 76 the
                // outputs.
                if (SelectedI == 4) // Right Wing
                {
                    double hreco = Convert.ToDouble(textBox8.Text) - Al - Ar;
                    if (BarOrDis == 1)
                    {
                        coverri = Convert.ToInt32(textBox77.Text);
                        sprcng = Math.Round((hreco - 2 * coverv) / (coverri + 1), 3);
                        if (loaded == 1)
                        {
                            textBox78.Text = sprcng.ToString();
                            textBox75.Text = sprcng.ToString();
                            textBox76.Text = Math.Round(hreco, 3).ToString();
                        }
                    }
                    if (BarOrDis == 2)
                    {
                        sprcng = Convert.ToDouble(textBox78.Text);
                        cnt = Convert.ToInt32(Math.Ceiling((hreco - 2 * coverv) / sprcng)) - 1;
                        sprcng = Math.Round((hreco - 2 * coverv) / (cnt + 1), 3);
                        textBox77.Text = cnt.ToString();
                        textBox75.Text = sprcng.ToString();
                        textBox76.Text = Math.Round(hreco, 3).ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Shows an information box and then closes this form. Callers should return straight after
        /// calling it, since the form stays open until the queued close runs.
        /// </summary>
        private void NrefixAbort()
        {
            // The box is modal and owned by this form, so the close below is queued only after the
            // user dismisses it. BeginInvoke runs that close from the message loop after the
            // calling handler has returned, not in the middle of it. BeginInvoke needs the form's
            // window handle to exist.
            System.Windows.Forms.MessageBox.Show(this, "No section is selected or no model is loaded. Open this window from a selected section in the Section Designer.", "AMS", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
            // Close safe (وسط handlers)
            this.BeginInvoke(() => this.Close());
        }
    }

}
