/*
 * Property-grid types for editing a stair. Two string converters turn the section-name and
 * alignment properties into closed drop-down lists. StairLoadsModel shows the stair's existing
 * loads as arrays of expandable drafts. Read must run before the grid shows the loads: it fills
 * one draft per load and converts forces from newtons to display units. The grid edits those
 * drafts in place. Write then walks the same 1-based load indices, converts back to newtons, maps
 * pattern names to zero-based indices and clamps relative distances into 0..1.
 */
using System;
using System.ComponentModel;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// Offers the stair section names loaded into the geometry model being edited.
    /// </summary>
    public sealed class StairSectionNameConverter : StringConverter {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context) {
            return true;
        }

        /// <summary>
        /// Exclusive values make the grid offer a drop-down list only, so the user cannot type a
        /// section name that is not in the list.
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context) {
            // The list comes from the object the grid is editing. With no context, or an instance
            // that is not a StairPropsModel, the drop-down is empty rather than failing.
            StairPropsModel model = context == null ? null : context.Instance as StairPropsModel;
            var names = new System.Collections.Generic.List<string>();
            if (model != null)
                names.AddRange(model.SectionNames);
            return new StandardValuesCollection(names);
        }
    }

    /// <summary>
    /// Offers the three stair alignments (center, left, right) in the current language.
    /// </summary>
    public sealed class StairAlignConverter : StringConverter {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context) {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context) {
            // The grid stores whichever label text is picked, so the property value is the label
            // text itself, in the language that was current when the list was built.
            return new StandardValuesCollection(new[] {
                StairSection.PickPointLabel(0),
                StairSection.PickPointLabel(1),
                StairSection.PickPointLabel(2)
            });
        }
    }

    /// <summary>
    /// Loads tab: the distributed and point loads already on the stair. Read copies them into
    /// drafts in display units; Write puts the edited drafts back on the same loads. Loads are
    /// neither added nor removed here.
    /// </summary>
    public class StairLoadsModel {
        /// <summary>
        /// Both arrays start empty, so the grid shows no items until Read replaces them with new
        /// arrays. Drafts handed out before a later Read are no longer the ones Write reads.
        /// </summary>
        StairDistributedLoadDraft[] _distributed = new StairDistributedLoadDraft[0];
        StairPointLoadDraft[] _point = new StairPointLoadDraft[0];

        [LangCategory("Loads", "الحمولات", "Нагрузки")]
        [LangDisplayName("Distributed Loads", "الحمولات الموزعة", "Распределённые нагрузки")]
        public StairDistributedLoadDraft[] Distributed {
            get {
                return _distributed;
            }
        }

        [LangCategory("Loads", "الحمولات", "Нагрузки")]
        [LangDisplayName("Point Loads", "الحمولات المركزة", "Сосредоточенные нагрузки")]
        public StairPointLoadDraft[] Point {
            get {
                return _point;
            }
        }

        /// <summary>
        /// Builds one draft per load slot, 1 through LoadDNumber and 1 through LoadPNumber. Draft
        /// i-1 stands for stair load i, which is the pairing Write relies on.
        /// </summary>
        internal void Read(StairElements stair) {
            _distributed = new StairDistributedLoadDraft[stair.LoadDNumber];
            for (int i = 1; i <= stair.LoadDNumber; i++) {
                StructuralStairDistributedLoad load;
                // A slot with no load, or a null one, still gets a draft, filled from a default
                // load. Write skips that slot because TryGetDistributedLoad fails again, so edits
                // to such a draft are not kept.
                if (!stair.TryGetDistributedLoad(i, out load) || load == null)
                    load = new StructuralStairDistributedLoad();
                // Only Value3/Value4 and Distance3/Distance4 are shown as start and end. Distances
                // stay unconverted because they are fractions of the stair length.
                _distributed[i - 1] = new StairDistributedLoadDraft {
                    Pattern = PatternName(load.Pattern),
                    Direction = FrameLoadDirections.Name(load.Direction),
                    Uniform = DisplayUnits.FromNewton(DisplayQty.ForcePerLength, load.Uniform),
                    StartValue = DisplayUnits.FromNewton(DisplayQty.ForcePerLength, load.Value3),
                    EndValue = DisplayUnits.FromNewton(DisplayQty.ForcePerLength, load.Value4),
                    StartDistance = load.Distance3,
                    EndDistance = load.Distance4
                };
            }

            _point = new StairPointLoadDraft[stair.LoadPNumber];
            for (int i = 1; i <= stair.LoadPNumber; i++) {
                StructuralStairPointLoad load;
                if (!stair.TryGetPointLoad(i, out load) || load == null)
                    load = new StructuralStairPointLoad();
                _point[i - 1] = new StairPointLoadDraft {
                    Pattern = PatternName(load.Pattern),
                    Direction = FrameLoadDirections.Name(load.Direction),
                    Value = DisplayUnits.FromNewton(DisplayQty.Force, load.Value),
                    Distance = load.Distance
                };
            }
        }

        /// <summary>
        /// Edits the existing load objects in place. The loop stops at the shorter of the draft
        /// array and the stair's current load count, so loads added or removed since Read are not
        /// matched up.
        /// </summary>
        internal void Write(StairElements stair) {
            for (int i = 1; i <= _distributed.Length && i <= stair.LoadDNumber; i++) {
                StructuralStairDistributedLoad load;
                if (!stair.TryGetDistributedLoad(i, out load) || load == null)
                    continue;
                StairDistributedLoadDraft d = _distributed[i - 1];
                // An unknown or empty pattern name keeps the load's current pattern instead of
                // resetting it.
                load.Pattern = PatternIndex(d.Pattern, load.Pattern);
                load.Direction = FrameLoadDirections.Index(d.Direction);
                load.Uniform = DisplayUnits.ToNewton(DisplayQty.ForcePerLength, d.Uniform);
                load.Value3 = DisplayUnits.ToNewton(DisplayQty.ForcePerLength, d.StartValue);
                load.Value4 = DisplayUnits.ToNewton(DisplayQty.ForcePerLength, d.EndValue);
                // Min and Max put reversed distances in order, and Clamp01 then bounds them.
                // Example: Start 0.8 and End -0.2 give start 0 and end 0.8.
                double start = Clamp01(Math.Min(d.StartDistance, d.EndDistance));
                double end = Clamp01(Math.Max(d.StartDistance, d.EndDistance));
                // A load stored as one trapezoid has its first two points collapsed onto the
                // start; they move with it so the shape stays the same.
                if (load.Distance1 == load.Distance3)
                    load.Distance1 = start;
                // These checks compare against the old Distance3, so they must run before
                // Distance3 is overwritten on the next line.
                if (load.Distance2 == load.Distance3)
                    load.Distance2 = start;
                load.Distance3 = start;
                load.Distance4 = end;
            }

            for (int i = 1; i <= _point.Length && i <= stair.LoadPNumber; i++) {
                StructuralStairPointLoad load;
                if (!stair.TryGetPointLoad(i, out load) || load == null)
                    continue;
                StairPointLoadDraft p = _point[i - 1];
                load.Pattern = PatternIndex(p.Pattern, load.Pattern);
                load.Direction = FrameLoadDirections.Index(p.Direction);
                load.Value = DisplayUnits.ToNewton(DisplayQty.Force, p.Value);
                // Out-of-range positions are clamped: a distance of 1.4 is stored as 1.
                load.Distance = Clamp01(p.Distance);
            }
        }

        /// <summary>
        /// Stair loads keep a zero-based pattern index.
        /// </summary>
        static string PatternName(int pattern) {
            // Converts the zero-based stored index to the 1-based pattern number. Example: stored
            // 0 gives pattern 1. Stored -1, or any value at or past Loads.Number, gives an empty
            // name.
            int i = pattern + 1;
            return i <= 0 || i > Loads.Number ? string.Empty : LoadsStoreAccess.EnsureLoadPattern(i).Name;
        }

        /// <summary>
        /// A name that matches no pattern keeps the load's current pattern.
        /// </summary>
        static int PatternIndex(string name, int current) {
            // Scans patterns in order, so with duplicate names the first match wins. It returns i
            // - 1 to go back to the zero-based form the loads store.
            for (int i = 1; i <= Loads.Number; i++) {
                if (LoadsStoreAccess.EnsureLoadPattern(i).Name == name)
                    return i - 1;
            }
            return current;
        }

        /// <summary>
        /// NaN passes through unchanged, because both comparisons are false for NaN.
        /// </summary>
        static double Clamp01(double v) {
            if (v < 0) return 0;
            if (v > 1) return 1;
            return v;
        }
    }

    /// <summary>
    /// One distributed stair load as the grid edits it: values in display units, distances as
    /// fractions of the stair length.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class StairDistributedLoadDraft {
        [LangDisplayName("Pattern", "النمط", "Шаблон")]
        public string Pattern { get; set; }

        [LangDisplayName("Direction", "الاتجاه", "Направление")]
        [TypeConverter(typeof(LoadDirectionConverter))]
        public string Direction { get; set; }

        [LangDisplayName("Uniform", "منتظم", "Равномерная")]
        public double Uniform { get; set; }

        [LangDisplayName("Start Value", "قيمة البداية", "Начальное значение")]
        public double StartValue { get; set; }

        [LangDisplayName("End Value", "قيمة النهاية", "Конечное значение")]
        public double EndValue { get; set; }

        [LangDisplayName("Start Distance (relative)", "مسافة البداية (نسبية)", "Начальное расстояние (отн.)")]
        public double StartDistance { get; set; }

        [LangDisplayName("End Distance (relative)", "مسافة النهاية (نسبية)", "Конечное расстояние (отн.)")]
        public double EndDistance { get; set; }

        /// <summary>
        /// This text shows on the collapsed row in the grid. It shows Uniform when that is nonzero
        /// and otherwise StartValue. Example: Uniform 0 and StartValue 2.5 on pattern "Dead" show
        /// "Dead: 2.5".
        /// </summary>
        public override string ToString() {
            return Pattern + ": " + (Uniform != 0 ? Uniform : StartValue).ToString();
        }
    }

    /// <summary>
    /// One point stair load as the grid edits it: value in display units, distance as a fraction
    /// of the stair length.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class StairPointLoadDraft {
        [LangDisplayName("Pattern", "النمط", "Шаблон")]
        public string Pattern { get; set; }

        [LangDisplayName("Direction", "الاتجاه", "Направление")]
        [TypeConverter(typeof(LoadDirectionConverter))]
        public string Direction { get; set; }

        [LangDisplayName("Value", "القيمة", "Значение")]
        public double Value { get; set; }

        [LangDisplayName("Distance (relative)", "المسافة (نسبية)", "Расстояние (отн.)")]
        public double Distance { get; set; }

        public override string ToString() {
            return Pattern + ": " + Value.ToString();
        }
    }
}
