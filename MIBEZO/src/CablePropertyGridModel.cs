/*
 * Property-grid adapter for one cable. ReloadFromModel copies joints, chord, L0, self-weight,
 * section, mode text and the assigned definition name from the stores into private fields, and the
 * read-only properties only format those fields. CableDefinitionName is the one editable property.
 * The grid offers the names built by CableDefinitionNameConverter, and ApplyToModel turns the
 * chosen name back into a definition number before calling CableUi.ApplyDefinition. Each reload or
 * name edit raises PropertyChanged with a null name, so bound views refresh every property.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Globalization;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// ETABS-style cable property model for the property grid
    /// (Geometry, Self-weight, assigned cable definition).
    /// </summary>
    public sealed class CableElementPropertyModel : INotifyPropertyChanged
    {
        private readonly int _cableIndex;

        private string _definitionName;
        private string _sectionLabel;
        private string _modeText;
        private double _chord;
        private double _l0;
        private double _weight;
        private int _jointI;
        private int _jointJ;

        public CableElementPropertyModel(int cableIndex)
        {
            _cableIndex = cableIndex;
            ReloadFromModel();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void Changed()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
        }

        public void ReloadFromModel()
        {
            CableDefinitionStoreAccess.EnsureDefault();

            // Fields are reset before reading, so a failed read shows "Cable1", empty text and
            // zeros, not values from an earlier load. If an exception occurs partway, the catch
            // keeps the fields already set.
            _definitionName = "Cable1";
            _sectionLabel = "";
            _modeText = "";
            _chord = _l0 = _weight = 0.0;
            _jointI = _jointJ = 0;

            try
            {
                CableDef d = CableStore.Get(_cableIndex);
                _jointI = d.JointI;
                _jointJ = d.JointJ;
                _chord = CableUi.Chord(d);
                _l0 = d.L0;
                _sectionLabel = CableUi.SectionLabel(d.Section);
                // Unlike the dialog's readout, the tension text omits the end. The length mode
                // shows L0 instead of the stored value and appends nothing when L0 is 0.
                if (d.Mode == 'T')
                    _modeText = CableUi.TxtModeT + " = " + (d.Value / 1000.0).ToString("0.####", CultureInfo.InvariantCulture) + " kN";
                else if (d.Mode == 'S')
                    _modeText = CableUi.TxtModeS + " = " + d.Value.ToString("0.####", CultureInfo.InvariantCulture) + " m";
                else
                    _modeText = CableUi.TxtModeL + (_l0 > 0 ? " = " + _l0.ToString("0.####", CultureInfo.InvariantCulture) + " m" : "");

                double A, I;
                // Weight stays 0 when Props fails; otherwise it is the second output times L0, so
                // 10 N/m over 5 m gives 50.
                if (CableStore.Props(d.Section, out A, out I))
                    _weight = I * d.L0;

                // A definition index of 0 or less resolves to definition 1, the same rule the
                // dialog uses.
                int defIdx = d.DefinitionIndex > 0 ? d.DefinitionIndex : 1;
                StructuralCableDefinition cd;
                if (CableDefinitionStoreAccess.TryGet(defIdx, out cd) && cd != null && !string.IsNullOrEmpty(cd.Name))
                    _definitionName = cd.Name;
                else
                    _definitionName = "Cable" + defIdx.ToString();
            }
            catch { /* optional */ }

            Changed();
        }

        /// <summary>
        /// Definitions are scanned in order, and the scan stops at the first name equal to
        /// _definitionName, ignoring case. Names are built with the same fallback as the converter,
        /// so dropdown values round-trip. If no name matches, definition 1 is applied. On success
        /// the fields reload, so the readouts show the new definition.
        /// </summary>
        public bool ApplyToModel()
        {
            if (Myglobals.IfAnalysis == 1) return false;

            int defIndex = 1;
            for (int i = 1; i <= CableDefinition.Number; i++)
            {
                string nm = "Cable" + i.ToString();
                StructuralCableDefinition cd;
                if (CableDefinitionStoreAccess.TryGet(i, out cd) && cd != null && !string.IsNullOrEmpty(cd.Name))
                    nm = cd.Name;
                if (string.Equals(nm, _definitionName, StringComparison.OrdinalIgnoreCase))
                {
                    defIndex = i;
                    break;
                }
            }

            string err;
            if (!CableUi.ApplyDefinition(_cableIndex, defIndex, out err))
            {
                // A failure to show the warning is swallowed; the method still returns false.
                try { UiLang.MsgWarn(err, err, err); }
                catch { /* optional */ }
                return false;
            }

            ReloadFromModel();
            return true;
        }

        [LangCategory("General", "عام", "Общее")]
        [LangDisplayName("Cable", "الكابل", "Кабель")]
        [ReadOnly(true)]
        public int CableIndex { get { return _cableIndex; } }

        [LangCategory("General", "عام", "Общее")]
        [LangDisplayName("Joint I", "العقدة I", "Узел I")]
        [ReadOnly(true)]
        public int JointI { get { return _jointI; } }

        [LangCategory("General", "عام", "Общее")]
        [LangDisplayName("Joint J", "العقدة J", "Узел J")]
        [ReadOnly(true)]
        public int JointJ { get { return _jointJ; } }

        [LangCategory("Geometry", "هندسية", "Геометрия")]
        [LangDisplayName("Length / Chord (m)", "الطول / الوتر (م)", "Длина / хорда (м)")]
        [ReadOnly(true)]
        public string Length { get { return _chord.ToString("0.0000", CultureInfo.InvariantCulture); } }

        [LangCategory("Geometry", "هندسية", "Геометрия")]
        [LangDisplayName("Unstretched L0 (m)", "الطول غير المشدود L0 (م)", "Длина без натяжения L0 (м)")]
        [ReadOnly(true)]
        public string UnstretchedL0 { get { return _l0.ToString("0.0000", CultureInfo.InvariantCulture); } }

        [LangCategory("Geometry", "هندسية", "Геометрия")]
        [LangDisplayName("Self-weight (N)", "الوزن الذاتي (N)", "Собственный вес (N)")]
        [ReadOnly(true)]
        public string SelfWeight { get { return _weight.ToString("0.###", CultureInfo.InvariantCulture); } }

        [LangCategory("Assignments", "إسنادات", "Назначения")]
        [LangDisplayName("Cable definition", "تعريف الكابل", "Определение кабеля")]
        [TypeConverter(typeof(CableDefinitionNameConverter))]
        public string CableDefinitionName
        {
            get { return _definitionName; }
            // Null becomes empty text. No generated name is empty, so applying it falls back to
            // definition 1.
            set { _definitionName = value ?? ""; Changed(); }
        }

        [LangCategory("Assignments", "إسنادات", "Назначения")]
        [LangDisplayName("Section / material", "المقطع / المادة", "Сечение / материал")]
        [ReadOnly(true)]
        public string Section { get { return _sectionLabel; } }

        [LangCategory("Assignments", "إسنادات", "Назначения")]
        [LangDisplayName("Define by", "التعريف بواسطة", "Задать через")]
        [ReadOnly(true)]
        public string DefineBy { get { return _modeText; } }

    }

    /// <summary>Dropdown of structural cable definitions for the property grid.</summary>
    public sealed class CableDefinitionNameConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context) { return true; }
        /// <summary>
        /// Exclusive standard values limit the grid to a dropdown of the listed names, with no free
        /// text.
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) { return true; }
        /// <summary>
        /// The list is rebuilt on every call, so definitions added since the grid opened appear.
        /// </summary>
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            CableDefinitionStoreAccess.EnsureDefault();
            var names = new List<string>();
            for (int i = 1; i <= CableDefinition.Number; i++)
            {
                string nm = "Cable" + i.ToString();
                StructuralCableDefinition cd;
                if (CableDefinitionStoreAccess.TryGet(i, out cd) && cd != null && !string.IsNullOrEmpty(cd.Name))
                    nm = cd.Name;
                names.Add(nm);
            }
            return new StandardValuesCollection(names);
        }
    }
}
