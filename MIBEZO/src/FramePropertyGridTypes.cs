using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>Support priority of a frame, as the model's Secondary code.</summary>
    public enum FrameSupportPriorityOption
    {
        Main = 0,
        Secondary = 1
    }

    /// <summary>
    /// Self weight option of a frame, as the model's code: 1 loads the full length; 0 and 2 load
    /// the length between the end offsets.
    /// </summary>
    public enum FrameSelfWeightOptionKind
    {
        Auto = 0,
        FullLength = 1,
        ClearLength = 2
    }

    /// <summary>Output stations rule of a frame: 0 = maximum spacing, 1 = minimum number.</summary>
    public enum FrameOutputStationsKind
    {
        MaxStationSpacing = 0,
        MinNumberOfStations = 1
    }

    /// <summary>Whether the frame takes part in the floor analysis mesh (model code 0 or 1).</summary>
    public enum FrameIncludeInAnalysisMeshKind
    {
        No = 0,
        Yes = 1
    }

    /// <summary>
    /// The I-end and J-end values of one frame end release, with the unit text shown beside them.
    /// The grid edits EndI and EndJ in place; the property model writes them to the frame.
    /// </summary>
    public class FrameReleaseEnds
    {
        private readonly string unit;

        public FrameReleaseEnds(double endI, double endJ, string unit)
        {
            EndI = endI;
            EndJ = endJ;
            this.unit = unit ?? string.Empty;
        }

        [LangDisplayName("End I", "النهاية I", "Конец I")]
        public double EndI { get; set; }

        [LangDisplayName("End J", "النهاية J", "Конец J")]
        public double EndJ { get; set; }

        public string Unit
        {
            get { return unit; }
        }

        public override string ToString()
        {
            return "I: " + EndI.ToString(CultureInfo.CurrentCulture) + "; J: " + EndJ.ToString(CultureInfo.CurrentCulture)
                + (unit.Length > 0 ? " " + unit : string.Empty);
        }
    }

    /// <summary>
    /// Shows a FrameReleaseEnds as one summary line that expands into its End I and End J rows.
    /// </summary>
    public sealed class FrameReleaseEndsConverter : ExpandableObjectConverter
    {
        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            // Only the two end values are edited; the unit stays with the summary line.
            PropertyDescriptorCollection all = TypeDescriptor.GetProperties(value, attributes);
            return new PropertyDescriptorCollection(new[] { all["EndI"], all["EndJ"] });
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is FrameReleaseEnds)
                return value.ToString();
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    /// <summary>
    /// Read-only list of the hinges assigned to one frame, one text line each, shown through
    /// FrameHingesDisplayConverter.
    /// </summary>
    public class FrameHingesDisplay
    {
        private readonly List<string> lines = new List<string>();

        public FrameHingesDisplay(int frameIndex)
        {
            int n = StructuralModelAnalysisBridge.GetFrameHingeCount(frameIndex);
            for (int i = 0; i < n; i++)
            {
                StructuralFrameHingeAssignment h = StructuralModelAnalysisBridge.GetFrameHinge(frameIndex, i);
                if (h == null) continue;
                // A null property name is the automatic M3 hinge, as in the hinge assignment form.
                lines.Add((h.PropertyName ?? "Auto M3") + " @ " + h.RelativeDistance.ToString("0.###", CultureInfo.CurrentCulture));
            }
        }

        public int Count
        {
            get { return lines.Count; }
        }

        public string LineAt(int index)
        {
            return index >= 0 && index < lines.Count ? lines[index] : string.Empty;
        }

        public override string ToString()
        {
            if (lines.Count == 0)
                return UiLang.T("None", "بلا", "Нет");
            return lines.Count.ToString(CultureInfo.CurrentCulture);
        }
    }

    /// <summary>Offers the labels of the defined frame sections.</summary>
    public sealed class FrameSectionNameConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context) { return true; }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) { return true; }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            List<string> names = new List<string>();
            for (int i = 1; i <= Section.Number; i++)
            {
                StructuralSection sec;
                if (SectionStoreAccess.TryGetSection(i, out sec) && sec != null && !string.IsNullOrEmpty(sec.Label))
                    names.Add(sec.Label);
            }
            return new StandardValuesCollection(names);
        }
    }

    /// <summary>
    /// Offers "None" in the current language followed by the names of the defined line springs.
    /// </summary>
    public sealed class FrameSpringNameConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context) { return true; }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) { return true; }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            List<string> names = new List<string>();
            names.Add(UiLang.T("None", "بلا", "Нет"));
            for (int i = 1; i <= LineSpring.Number; i++)
            {
                StructuralLineSpring ls;
                if (SpringStoreAccess.TryGetLineSpring(i, out ls) && ls != null && !string.IsNullOrEmpty(ls.Name))
                    names.Add(ls.Name);
            }
            return new StandardValuesCollection(names);
        }
    }
}
