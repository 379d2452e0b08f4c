/*
 * Lets a property grid edit the loads on one joint, with one expandable row per load pattern. The
 * model copies each pattern's forces, moments, translations, rotations, temperature and
 * coordinate-system choice from the analysis bridge into JointLoadDraft rows. The grid edits those
 * rows through JointLoadCollection, JointLoadDescriptor and JointLoadItem, and nothing reaches the
 * bridge until ApplyToModel writes every row back. ReloadFromModel discards edits that have not
 * been applied. The drafts list is shared by reference with every collection and item built over
 * it, so an edit made through any of them is seen by the others.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>Joint loads grid: one row per load pattern.</summary>
    public class JointLoadsPropertyModel
    {
        /// <summary>
        /// Joint passed to every bridge read and write; it is fixed for the life of this model.
        /// </summary>
        private readonly int jointIndex;
        /// <summary>
        /// Draft rows in pattern order. Because the field is readonly, it is cleared and refilled
        /// rather than replaced, which keeps collections already handed out pointing at the current
        /// rows.
        /// </summary>
        private readonly List<JointLoadDraft> loads = new List<JointLoadDraft>();

        public JointLoadsPropertyModel(int jointIndex)
        {
            this.jointIndex = jointIndex;
            // Filled at construction so Loads has rows before the grid first asks for them.
            ReloadFromModel();
        }

        public void ReloadFromModel()
        {
            // Clearing first lets the method run repeatedly without duplicating rows, and it
            // throws away edits not yet applied.
            loads.Clear();
            // Pattern indices are zero-based here, from 0 to Loads.Number - 1, and with zero
            // patterns the list stays empty. MIBEZO.Loads is qualified because inside this class
            // the bare name Loads would bind to the Loads property.
            for (int p = 0; p < MIBEZO.Loads.Number; p++)
            {
                // Each draft remembers its pattern so ApplyToModel writes to the same slot it was
                // read from.
                var draft = new JointLoadDraft(p);
                draft.PowerX = StructuralModelAnalysisBridge.GetPowerX(jointIndex, p);
                draft.PowerY = StructuralModelAnalysisBridge.GetPowerY(jointIndex, p);
                draft.PowerZ = StructuralModelAnalysisBridge.GetPowerZ(jointIndex, p);
                draft.MomentXX = StructuralModelAnalysisBridge.GetMomentXx(jointIndex, p);
                draft.MomentYY = StructuralModelAnalysisBridge.GetMomentYy(jointIndex, p);
                draft.MomentZZ = StructuralModelAnalysisBridge.GetMomentZz(jointIndex, p);
                draft.TranslationX = StructuralModelAnalysisBridge.GetTranslationX(jointIndex, p);
                draft.TranslationY = StructuralModelAnalysisBridge.GetTranslationY(jointIndex, p);
                draft.TranslationZ = StructuralModelAnalysisBridge.GetTranslationZ(jointIndex, p);
                draft.RotationX = StructuralModelAnalysisBridge.GetRotationX(jointIndex, p);
                draft.RotationY = StructuralModelAnalysisBridge.GetRotationY(jointIndex, p);
                draft.RotationZ = StructuralModelAnalysisBridge.GetRotationZ(jointIndex, p);
                draft.Temperature = StructuralModelAnalysisBridge.GetJointTemperature(jointIndex, p);
                draft.CoordinateSystem = StructuralModelAnalysisBridge.GetLoadCoordinateSystem(jointIndex, p);
                loads.Add(draft);
            }
        }

        /// <summary>
        /// Pushes every draft back to the bridge, field by field, in the order they were read.
        /// Drafts already hold stored-unit values because JointLoadItem converts on each set, so no
        /// conversion happens here.
        /// </summary>
        public void ApplyToModel()
        {
            for (int i = 0; i < loads.Count; i++)
            {
                var item = loads[i];
                // Uses the stored pattern index rather than the list position, though
                // ReloadFromModel makes the two equal.
                int p = item.PatternIndex;
                StructuralModelAnalysisBridge.SetPowerX(jointIndex, p, item.PowerX);
                StructuralModelAnalysisBridge.SetPowerY(jointIndex, p, item.PowerY);
                StructuralModelAnalysisBridge.SetPowerZ(jointIndex, p, item.PowerZ);
                StructuralModelAnalysisBridge.SetMomentXx(jointIndex, p, item.MomentXX);
                StructuralModelAnalysisBridge.SetMomentYy(jointIndex, p, item.MomentYY);
                StructuralModelAnalysisBridge.SetMomentZz(jointIndex, p, item.MomentZZ);
                StructuralModelAnalysisBridge.SetTranslationX(jointIndex, p, item.TranslationX);
                StructuralModelAnalysisBridge.SetTranslationY(jointIndex, p, item.TranslationY);
                StructuralModelAnalysisBridge.SetTranslationZ(jointIndex, p, item.TranslationZ);
                StructuralModelAnalysisBridge.SetRotationX(jointIndex, p, item.RotationX);
                StructuralModelAnalysisBridge.SetRotationY(jointIndex, p, item.RotationY);
                StructuralModelAnalysisBridge.SetRotationZ(jointIndex, p, item.RotationZ);
                StructuralModelAnalysisBridge.SetJointTemperature(jointIndex, p, item.Temperature);
                StructuralModelAnalysisBridge.SetLoadCoordinateSystem(jointIndex, p, item.CoordinateSystem);
            }
        }

        /// <summary>
        /// Each read builds a new JointLoadCollection over the same drafts list, so it shows the
        /// current rows, including after ReloadFromModel.
        /// </summary>
        [LangCategory("Loads", "الحمولات", "Нагрузки")]
        [LangDisplayName("Loads", "الحمولات", "Нагрузки")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public JointLoadCollection Loads => new JointLoadCollection(loads);
    }

    /// <summary>Mutable row; edits stay here until ApplyToModel.</summary>
    internal sealed class JointLoadDraft
    {
        /// <summary>
        /// Zero-based pattern index this row was read from.
        /// </summary>
        public readonly int PatternIndex;
        public double PowerX, PowerY, PowerZ;
        public double MomentXX, MomentYY, MomentZZ;
        public double TranslationX, TranslationY, TranslationZ;
        public double RotationX, RotationY, RotationZ;
        public double Temperature;
        /// <summary>
        /// 0 for global and 1 for joint local, per the grid description; JointLoadItem turns any
        /// other input into 0.
        /// </summary>
        public int CoordinateSystem;

        public JointLoadDraft(int patternIndex)
        {
            PatternIndex = patternIndex;
        }
    }

    /// <summary>
    /// Exposes each draft row as a separate expandable property, named after its load pattern.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class JointLoadCollection : ICustomTypeDescriptor
    {
        private readonly List<JointLoadDraft> items;

        /// <summary>
        /// Keeps the caller's list reference instead of copying it, so edits land in the model's
        /// own drafts.
        /// </summary>
        internal JointLoadCollection(List<JointLoadDraft> items)
        {
            this.items = items;
        }

        public PropertyDescriptorCollection GetProperties()
        {
            var list = new List<PropertyDescriptor>();
            for (int i = 0; i < items.Count; i++)
            {
                // Pattern names are 1-based, so row i uses pattern i + 1. For example, with two
                // patterns where the first has an empty name, row 0 shows "Load 1" and row 1 shows
                // the second pattern's name. Rows past Loads.Number fall back to "Load n".
                string name = i + 1 <= Loads.Number && !string.IsNullOrEmpty(LoadsStoreAccess.EnsureLoadPattern(i + 1).Name)
                    ? LoadsStoreAccess.EnsureLoadPattern(i + 1).Name
                    : "Load " + (i + 1);
                list.Add(new JointLoadDescriptor(items[i], name));
            }
            return new PropertyDescriptorCollection(list.ToArray());
        }

        /// <summary>
        /// Attribute filters are ignored and every row is returned.
        /// </summary>
        public PropertyDescriptorCollection GetProperties(Attribute[] attributes) => GetProperties();
        public AttributeCollection GetAttributes() => AttributeCollection.Empty;
        public string GetClassName() => null;
        public string GetComponentName() => null;
        /// <summary>
        /// Passing true skips this class's custom descriptor, so the lookup does not call back into
        /// GetConverter; it finds the ExpandableObjectConverter declared on the class instead.
        /// </summary>
        public TypeConverter GetConverter() => TypeDescriptor.GetConverter(this, true);
        public EventDescriptor GetDefaultEvent() => null;
        public PropertyDescriptor GetDefaultProperty() => null;
        public object GetEditor(Type editorBaseType) => null;
        public EventDescriptorCollection GetEvents(Attribute[] attributes) => EventDescriptorCollection.Empty;
        public EventDescriptorCollection GetEvents() => EventDescriptorCollection.Empty;
        public object GetPropertyOwner(PropertyDescriptor pd) => this;
        /// <summary>
        /// The collapsed text is the row count, for example "3" for three patterns.
        /// </summary>
        public override string ToString() => items.Count.ToString();
    }

    /// <summary>
    /// Property descriptor for one row; it holds the draft directly and ignores the component
    /// passed in.
    /// </summary>
    internal sealed class JointLoadDescriptor : PropertyDescriptor
    {
        private readonly JointLoadDraft draft;

        public JointLoadDescriptor(JointLoadDraft draft, string name)
            : base(name, null)
        {
            this.draft = draft;
        }

        public override Type ComponentType => typeof(JointLoadCollection);
        public override Type PropertyType => typeof(JointLoadItem);
        public override bool IsReadOnly => false;
        /// <summary>
        /// Builds a fresh wrapper on each read, and that wrapper writes straight through to the
        /// shared draft.
        /// </summary>
        public override object GetValue(object component) => new JointLoadItem(draft);
        /// <summary>
        /// Nothing is done here because edits reach the draft through the JointLoadItem setters,
        /// not by replacing the value.
        /// </summary>
        public override void SetValue(object component, object value) { }
        public override bool CanResetValue(object component) => false;
        public override void ResetValue(object component) { }
        public override bool ShouldSerializeValue(object component) => false;
    }

    /// <summary>
    /// Grid-facing view of one draft that converts force and moment values between display units
    /// and stored values.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class JointLoadItem : INotifyPropertyChanged
    {
        private readonly JointLoadDraft d;

        internal JointLoadItem(JointLoadDraft draft) { d = draft; }

        public event PropertyChangedEventHandler PropertyChanged;

        private void Changed()
        {
            // A null property name signals that every property may have changed, so the grid
            // refreshes the whole row.
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(null));
        }

        [LangCategory("Force", "قوة", "Сила")]
        [LangDisplayName("Force X", "قوة X", "Сила X")]
        public double PowerX
        {
            // The draft holds the stored value. The getter converts it to the current display unit
            // through FromNewton, and the setter converts typed input back through ToNewton before
            // storing.
            get { return DisplayUnits.FromNewton(DisplayQty.Force, d.PowerX); }
            set { d.PowerX = DisplayUnits.ToNewton(DisplayQty.Force, value); Changed(); }
        }

        [LangCategory("Force", "قوة", "Сила")]
        [LangDisplayName("Force Y", "قوة Y", "Сила Y")]
        public double PowerY
        {
            get { return DisplayUnits.FromNewton(DisplayQty.Force, d.PowerY); }
            set { d.PowerY = DisplayUnits.ToNewton(DisplayQty.Force, value); Changed(); }
        }

        [LangCategory("Force", "قوة", "Сила")]
        [LangDisplayName("Force Z", "قوة Z", "Сила Z")]
        public double PowerZ
        {
            get { return DisplayUnits.FromNewton(DisplayQty.Force, d.PowerZ); }
            set { d.PowerZ = DisplayUnits.ToNewton(DisplayQty.Force, value); Changed(); }
        }

        [LangCategory("Moment", "عزم", "Момент")]
        [LangDisplayName("Moment XX", "عزم XX", "Момент XX")]
        public double MomentXX
        {
            // Moments are converted with the Moment quantity rather than Force.
            get { return DisplayUnits.FromNewton(DisplayQty.Moment, d.MomentXX); }
            set { d.MomentXX = DisplayUnits.ToNewton(DisplayQty.Moment, value); Changed(); }
        }

        [LangCategory("Moment", "عزم", "Момент")]
        [LangDisplayName("Moment YY", "عزم YY", "Момент YY")]
        public double MomentYY
        {
            get { return DisplayUnits.FromNewton(DisplayQty.Moment, d.MomentYY); }
            set { d.MomentYY = DisplayUnits.ToNewton(DisplayQty.Moment, value); Changed(); }
        }

        [LangCategory("Moment", "عزم", "Момент")]
        [LangDisplayName("Moment ZZ", "عزم ZZ", "Момент ZZ")]
        public double MomentZZ
        {
            get { return DisplayUnits.FromNewton(DisplayQty.Moment, d.MomentZZ); }
            set { d.MomentZZ = DisplayUnits.ToNewton(DisplayQty.Moment, value); Changed(); }
        }

        [LangCategory("Coordinate System", "Coordinate System", "Coordinate System")]
        [LangDisplayName("Coordinate System", "Coordinate System", "Coordinate System")]
        [System.ComponentModel.Description("0 = Global (default), 1 = Joint Local")]
        public int CoordinateSystem
        {
            get { return d.CoordinateSystem; }
            // Only 1 is kept; any other input, such as 2 or -1, is stored as 0.
            set { d.CoordinateSystem = value == 1 ? 1 : 0; Changed(); }
        }

        [LangCategory("Displacement", "انتقال", "Перемещение")]
        [LangDisplayName("Translation X", "انتقال X", "Перемещение X")]
        public double TranslationX
        {
            // Translation, rotation and temperature values are stored and shown as entered, with
            // no unit conversion.
            get { return d.TranslationX; }
            set { d.TranslationX = value; Changed(); }
        }

        [LangCategory("Displacement", "انتقال", "Перемещение")]
        [LangDisplayName("Translation Y", "انتقال Y", "Перемещение Y")]
        public double TranslationY
        {
            get { return d.TranslationY; }
            set { d.TranslationY = value; Changed(); }
        }

        [LangCategory("Displacement", "انتقال", "Перемещение")]
        [LangDisplayName("Translation Z", "انتقال Z", "Перемещение Z")]
        public double TranslationZ
        {
            get { return d.TranslationZ; }
            set { d.TranslationZ = value; Changed(); }
        }

        [LangCategory("Displacement", "انتقال", "Перемещение")]
        [LangDisplayName("Rotation X", "دوران X", "Поворот X")]
        public double RotationX
        {
            get { return d.RotationX; }
            set { d.RotationX = value; Changed(); }
        }

        [LangCategory("Displacement", "انتقال", "Перемещение")]
        [LangDisplayName("Rotation Y", "دوران Y", "Поворот Y")]
        public double RotationY
        {
            get { return d.RotationY; }
            set { d.RotationY = value; Changed(); }
        }

        [LangCategory("Displacement", "انتقال", "Перемещение")]
        [LangDisplayName("Rotation Z", "دوران Z", "Поворот Z")]
        public double RotationZ
        {
            get { return d.RotationZ; }
            set { d.RotationZ = value; Changed(); }
        }

        [LangCategory("Temperature", "حرارة", "Температура")]
        [LangDisplayName("Temperature", "حرارة", "Температура")]
        [System.ComponentModel.Description("Uniform joint temperature change (°C). Used by frames/shells with Include Joint Temperatures.")]
        public double Temperature
        {
            get { return d.Temperature; }
            set { d.Temperature = value; Changed(); }
        }

        /// <summary>
        /// The collapsed row text lists the three force components in display units, for example
        /// "10, 0, -5".
        /// </summary>
        public override string ToString() => PowerX + ", " + PowerY + ", " + PowerZ;
    }
}
