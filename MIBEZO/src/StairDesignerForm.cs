/*
 * Lets a property grid edit the stair form through a nested adapter, StairSheet, which reads the
 * form's text boxes and combo box in its getters. Its setters check the value, write it back only
 * when the text would change, mark the designer dirty and then ask the form to refresh. Bar
 * diameters held in the boxes are shown as millimetre labels, snapped to the nearest size in the
 * fixed list that BarDiameterConverter offers as a closed dropdown. The classes after the form are
 * plain field holders for a stair calculation report: header values plus lists of span, support
 * and bar rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MIBEZO
{
    public partial class StairForm : Form
    {
        private static readonly Color IconInk = Color.FromArgb(45, 62, 80);

        #region PropertySheet - خصائص لوح بيانات الدرج

        /// <summary>
        /// Each property carries an English, Arabic and Russian display name and category. The
        /// ReadOnly ones pass the box text through unparsed, so the grid shows exactly what the
        /// form wrote there.
        /// </summary>
        private sealed class StairSheet
        {
            private readonly StairForm _f;
            public StairSheet(StairForm form) { _f = form; }

            [LangDisplayName("Stair Height (m)", "ارتفاع الدرج (م)", "Высота лестницы (м)"), LangCategory("Stair Data", "بيانات الدرج", "Данные лестницы"), System.ComponentModel.ReadOnly(true)] public string StairHeight { get { return _f.textBox1.Text; } }
            [LangDisplayName("Stair Section", "مقطع الدرج", "Сечение лестницы"), LangCategory("Stair Data", "بيانات الدرج", "Данные лестницы"), System.ComponentModel.ReadOnly(true)] public string StairSection { get { return _f.textBox7.Text; } }
            [LangDisplayName("Stair Thickness (m)", "سماكة الدرج (م)", "Толщина лестницы (м)"), LangCategory("Stair Data", "بيانات الدرج", "Данные лестницы"), System.ComponentModel.ReadOnly(true)] public string StairThickness { get { return _f.textBox5.Text; } }
            /// <summary>
            /// The getter falls back to 1.0 when the text does not parse. The setter ignores zero
            /// or negative widths and only writes, marks dirty and rebuilds when the string
            /// differs. Any exception from the preview rebuild is discarded, so the new width stays
            /// in the box.
            /// </summary>
            [LangDisplayName("Stair Width (m)", "عرض الدرج (م)", "Ширина лестницы (м)"), LangCategory("Stair Data", "بيانات الدرج", "Данные лестницы")]
            public double StairWidth { get { return ParseDouble(_f.textBox6.Text, 1.0); } set { if (value <= 0) return; string s = value.ToString(); if (_f.textBox6.Text != s) { _f.textBox6.Text = s; _f.MarkStairDesignerDirty(); try { _f.RebuildGlPreview(); } catch { } } } }
            /// <summary>
            /// An unparseable box reads as 1. The setter hands every value to ApplyStepsNumber
            /// without checking it here.
            /// </summary>
            [LangDisplayName("Steps Number", "عدد الدرجات", "Число ступеней"), LangCategory("Stair Data", "بيانات الدرج", "Данные лестницы")]
            public int StepsNumber { get { return ParseInt(_f.textBox2.Text, 1); } set { _f.ApplyStepsNumber(value); } }
            [LangDisplayName("Step Width (m)", "عرض الدرجة (م)", "Ширина ступени (м)"), LangCategory("Stair Data", "بيانات الدرج", "Данные лестницы"), System.ComponentModel.ReadOnly(true)] public string StepWidth { get { return _f.textBox4.Text; } }
            [LangDisplayName("Step Height (m)", "ارتفاع الدرجة (م)", "Высота ступени (м)"), LangCategory("Stair Data", "بيانات الدرج", "Данные лестницы"), System.ComponentModel.ReadOnly(true)] public string StepHeight { get { return _f.textBox3.Text; } }
            [LangDisplayName("Bar Diameter (mm)", "قطر القضيب (مم)", "Диаметр стержня (мм)"), LangCategory("Reinforcement", "التسليح", "Армирование"), System.ComponentModel.TypeConverter(typeof(BarDiameterConverter))]
            public string BarDiameter
            {
                get { return _f.comboBox1.Text; }
                // A value that is not one of the combo's items is ignored, so the selection stays
                // as it was. This path passes true to RefreshAfterDiameterEdit, while the step and
                // transverse diameter setters pass false.
                set { if (_f.comboBox1.Text == value) return; int idx = _f.comboBox1.Items.IndexOf(value); if (idx < 0) return; _f.comboBox1.SelectedIndex = idx; _f.MarkStairDesignerDirty(); _f.RefreshAfterDiameterEdit(true); }
            }
            /// <summary>
            /// Counts read as 0 when the box text does not parse, and SetIntBox rejects negative
            /// counts.
            /// </summary>
            [LangDisplayName("Stirrups (/m)", "الكانات (/م)", "Хомуты (/м)"), LangCategory("Steps Reinforcement", "تسليح الدرجات", "Армирование ступеней")]
            public int StirrupsPerMeter { get { return ParseInt(_f.textBox10.Text, 0); } set { SetIntBox(_f.textBox10, value); } }
            [LangDisplayName("Stirrup Diameter (mm)", "قطر الكانة (مم)", "Диаметр хомута (мм)"), LangCategory("Steps Reinforcement", "تسليح الدرجات", "Армирование ступеней"), System.ComponentModel.TypeConverter(typeof(BarDiameterConverter))]
            public string StirrupDiameter { get { return MmLabel(_f.textBox8.Text); } set { SetMmBox(_f.textBox8, value); } }
            [LangDisplayName("Transverse Diameter (mm)", "قطر العرضي (مم)", "Диаметр поперечного (мм)"), LangCategory("Steps Reinforcement", "تسليح الدرجات", "Армирование ступеней"), System.ComponentModel.TypeConverter(typeof(BarDiameterConverter))]
            public string StepTransverseDiameter { get { return MmLabel(_f.textBox9.Text); } set { SetMmBox(_f.textBox9, value); } }
            [LangDisplayName("Upper Number (/m)", "عدد العلوي (/م)", "Верхние, число (/м)"), LangCategory("Transverse Bars", "قضبان عرضية", "Поперечные стержни")]
            public int UpperBarsPerMeter { get { return ParseInt(_f.textBox11.Text, 0); } set { SetIntBox(_f.textBox11, value); } }
            [LangDisplayName("Upper Diameter (mm)", "قطر العلوي (مم)", "Диаметр верхнего (мм)"), LangCategory("Transverse Bars", "قضبان عرضية", "Поперечные стержни"), System.ComponentModel.TypeConverter(typeof(BarDiameterConverter))]
            public string UpperDiameter { get { return MmLabel(_f.textBox12.Text); } set { SetMmBox(_f.textBox12, value); } }
            [LangDisplayName("Lower Number (/m)", "عدد السفلي (/م)", "Нижние, число (/м)"), LangCategory("Transverse Bars", "قضبان عرضية", "Поперечные стержни")]
            public int LowerBarsPerMeter { get { return ParseInt(_f.textBox13.Text, 0); } set { SetIntBox(_f.textBox13, value); } }
            [LangDisplayName("Lower Diameter (mm)", "قطر السفلي (مم)", "Диаметр нижнего (мм)"), LangCategory("Transverse Bars", "قضبان عرضية", "Поперечные стержни"), System.ComponentModel.TypeConverter(typeof(BarDiameterConverter))]
            public string LowerDiameter { get { return MmLabel(_f.textBox14.Text); } set { SetMmBox(_f.textBox14, value); } }

            private static double ParseDouble(string text, double fallback)
            {
                double v;
                return double.TryParse(text, out v) ? v : fallback;
            }

            /// <summary>
            /// Zero is accepted here. Only the dirty flag is raised, with no preview or diameter
            /// refresh.
            /// </summary>
            private void SetIntBox(TextBox box, int value)
            {
                if (value < 0) return;
                string s = value.ToString();
                if (box.Text == s) return;
                box.Text = s;
                _f.MarkStairDesignerDirty();
            }

            /// <summary>
            /// Works like SetIntBox but also rejects zero, writing the default ToString form of the
            /// double.
            /// </summary>
            private void SetDoubleBox(TextBox box, double value)
            {
                if (value <= 0) return;
                string s = value.ToString();
                if (box.Text == s) return;
                box.Text = s;
                _f.MarkStairDesignerDirty();
            }

            private static string MmLabel(string text)
            {
                double v;
                // Text that does not parse, or is zero or negative, is reported as the 12 mm
                // default.
                if (!double.TryParse(text, out v) || v <= 0) return "12";
                // Numbers above 0.05 are taken as millimetres already, and smaller ones as metres.
                // For example "0.012" becomes 12 and "16" stays 16, but exactly "0.05" becomes 50,
                // which SnapDiameter turns into 32.
                int mm = v > 0.05 ? (int)Math.Round(v) : (int)Math.Round(v * 1000.0);
                return SnapDiameter(mm);
            }

            /// <summary>
            /// Returns the list entry closest to mm. Because the test is a strict less-than, a tie
            /// keeps the earlier, smaller size: 13 is 1 away from both 12 and 14 and gives 12,
            /// while 24 gives 25.
            /// </summary>
            private static string SnapDiameter(int mm)
            {
                int best = 12, bestDiff = int.MaxValue;
                for (int i = 0; i < BarDiameterConverter.Values.Length; i++)
                {
                    int v = int.Parse(BarDiameterConverter.Values[i]);
                    int d = Math.Abs(v - mm);
                    if (d < bestDiff) { bestDiff = d; best = v; }
                }
                return best.ToString();
            }

            private void SetMmBox(TextBox box, string value)
            {
                int mm;
                // Only whole positive millimetre strings are taken, which matches what the
                // dropdown supplies.
                if (!int.TryParse(value, out mm) || mm <= 0) return;
                // The box holds metres with at most three decimals, so "12" is stored as "0.012"
                // and MmLabel reads it back as 12.
                string s = (mm / 1000.0).ToString("0.###");
                if (box.Text == s) return;
                box.Text = s;
                _f.MarkStairDesignerDirty();
                _f.RefreshAfterDiameterEdit(false);
            }

            /// <summary>
            /// Whole numbers parse directly. Otherwise a decimal is rounded with Math.Round's
            /// default banker's rounding, so "2.6" gives 3 and "2.5" gives 2, and anything else
            /// gives the fallback.
            /// </summary>
            private static int ParseInt(string text, int fallback)
            {
                int v;
                if (int.TryParse(text, out v)) return v;
                double d;
                return double.TryParse(text, out d) ? (int)Math.Round(d) : fallback;
            }
        }

        /// <summary>
        /// قائمة الأقطار لمنسدلة القضيب.
        /// </summary>
        private sealed class BarDiameterConverter : StringConverter
        {
            /// <summary>
            /// These are ascending sizes in millimetres, shared by the dropdown and SnapDiameter.
            /// SnapDiameter int.Parses each one, so every entry must be a plain integer string.
            /// </summary>
            internal static readonly string[] Values = { "6", "8", "10", "12", "14", "16", "18", "20", "22", "25", "28", "32" };

            public override bool GetStandardValuesSupported(ITypeDescriptorContext context) { return true; }
            /// <summary>
            /// Returning true makes the grid offer only these entries, with no free text.
            /// </summary>
            public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) { return true; }
            public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
            {
                return new StandardValuesCollection(Values);
            }
        }

        #endregion

    }

    /// <summary>
    /// Every string field starts empty rather than null. The three lists are readonly fields
    /// created once, so callers fill them by adding rows rather than by swapping lists.
    /// </summary>
    public sealed class StairCalcReportData
    {
        public string Project = "";
        public string Title = "";
        public string SectionName = "";
        public string Concrete = "";
        public string Steel = "";
        public double WidthM, HeightM, ThicknessM, CoverTopMm, CoverBottomMm;
        public double StepRise, StepRun;
        public int Steps;
        public readonly List<StairSpanCalcRow> Spans = new List<StairSpanCalcRow>();
        public readonly List<StairSupportCalcRow> Supports = new List<StairSupportCalcRow>();
        public readonly List<StairBarCalcRow> Bars = new List<StairBarCalcRow>();
        public bool HasMoments;
        public bool HasDesign;
        public string DistTop = "";
        public string DistBottom = "";
        public string StepBars = "";
        public string NosingBars = "";
    }

    public sealed class StairSpanCalcRow
    {
        public int Index;
        public bool IsFlight;
        public double PlanLength, DevelopedLength;
        /// <summary>
        /// Each position along the span (left, middle, right) keeps a separate positive and
        /// negative moment value.
        /// </summary>
        public double MomentPosLeft, MomentNegLeft, MomentPosMid, MomentNegMid, MomentPosRight, MomentNegRight;
        public double AsTop, AsBottom;
        public string BarsTop = "", BarsBottom = "";
    }

    public sealed class StairSupportCalcRow
    {
        /// <summary>
        /// A support row keeps only top and bottom steel areas and their bar texts, with no
        /// moments.
        /// </summary>
        public int Index;
        public double AsTop, AsBottom;
        public string BarsTop = "", BarsBottom = "";
    }

    public sealed class StairBarCalcRow
    {
        /// <summary>
        /// One bar entry per Mark, with TopFace marking which face it belongs to, and Spec and
        /// Segments kept as ready-made text.
        /// </summary>
        public int Mark;
        public bool TopFace;
        public double Length;
        public string Spec = "";
        public string Segments = "";
    }
}
