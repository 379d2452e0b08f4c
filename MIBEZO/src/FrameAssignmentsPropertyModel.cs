/*
 * Holds an editable copy of one frame's assignment settings for a PropertyGrid. It reads them from
 * StructuralModelAnalysisBridge through the stored frame index and writes them back when asked.
 * The constructor calls ReloadFromModel, which fills every editable field and turns model codes
 * into panel values: the section number becomes a section label, the spring index becomes a spring
 * name, and integer flags become booleans or enum values. Property setters change only these
 * fields and raise PropertyChanged, so the model is untouched until ApplyToModel runs.
 * ApplyToModel reverses the conversions by searching the section and spring stores by name, while
 * calling ReloadFromModel again discards any edits not yet applied.
 */
using System.ComponentModel;
using MIBEZO.Core.Model;
using MIBEZO.Classes;

namespace MIBEZO
{
    /// <summary>
    /// Moves the fields on the 'Frame Assignments' panel in and out of the
    /// analysis model. Values are read from the model when the panel is loaded
    /// and written back into the model when ApplyToModel is called.
    /// </summary>
    public class FrameAssignmentsPropertyModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Frame index passed as the first argument to every bridge get and set call and to the
        /// hinge display. It is readonly, so one instance always edits the same frame.
        /// </summary>
        private readonly int f;

        /// <summary>
        /// Section label shown in the grid, not the section number. It is empty when the model's
        /// number does not resolve to a stored section.
        /// </summary>
        private string sectionProperty;
        private double localAxis;
        private FrameSupportPriorityOption supportPriority;
        private double dx1;
        private double dy1;
        private double dz1;
        private double dx2;
        private double dy2;
        private double dz2;
        private FrameReleaseEnds releaseAxial;
        private FrameReleaseEnds releaseShear2;
        private FrameReleaseEnds releaseShear3;
        private FrameReleaseEnds releaseTorsion;
        private FrameReleaseEnds releaseMoment22;
        private FrameReleaseEnds releaseMoment33;
        private double modifiersArea;
        private double modifiersShear2;
        private double modifiersShear3;
        private double modifiersTorsional;
        private double modifiersI2;
        private double modifiersI3;
        private double modifiersMass;
        private double modifiersWeight;
        /// <summary>
        /// Spring name, or the "no spring" text in the current language when the model index is 0
        /// or cannot be resolved.
        /// </summary>
        private string spring;
        /// <summary>
        /// Inverse of the model's end-offset-along-length flag: true when that flag is 0.
        /// </summary>
        private bool autoFromConnectivity;
        private double endOffsetI;
        private double endOffsetJ;
        private double rigidZoneFactor;
        private FrameSelfWeightOptionKind selfWeightOption;
        private bool autoMesh;
        private bool meshAtJoints;
        private bool meshAtIntersections;
        /// <summary>
        /// Acts as both switch and value. 0 means the minimum-segments option is off, and a
        /// positive number turns it on with that count.
        /// </summary>
        private int considerMinSegments;
        /// <summary>
        /// Same switch-and-value scheme as considerMinSegments, applied to the maximum segment
        /// length: 0.0 means off.
        /// </summary>
        private double considerMaxSegLength;
        private FrameIncludeInAnalysisMeshKind includeInAnalysisMesh;
        private FrameOutputStationsKind outputStations;
        private double maxStationSpacing;
        private int minNumberOfStations;
        private FrameHingesDisplay hinges;

        /// <summary>
        /// Loading happens here so the getters return model values as soon as the object exists.
        /// The Changed call made during loading reaches no handler, because nothing can subscribe
        /// before the constructor returns.
        /// </summary>
        public FrameAssignmentsPropertyModel(int frameIndex)
        {
            f = frameIndex;
            ReloadFromModel();
        }

        // ----- notification -----
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with a null property name. INotifyPropertyChanged listeners take
        /// that to mean all properties changed, so a single edit refreshes the whole grid.
        /// </summary>
        private void Changed()
        {
            // With no subscriber the event field is null, and this check skips raising it.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(null));
        }

        // ----- model -> panel -----
        public void ReloadFromModel()
        {
            // find the label of the section assigned to this frame
            int sectionNumber = StructuralModelAnalysisBridge.GetFrameSection(f);
            StructuralSection sec;
            // The range test comes first and && short-circuits, so TryGetSection is only asked for
            // numbers from 1 to Section.Number. For example, a frame with section number 0, or one
            // above Section.Number, gets an empty label, and ApplyToModel then leaves its section
            // unchanged.
            sectionProperty = (sectionNumber > 0 && sectionNumber <= Section.Number
                               && SectionStoreAccess.TryGetSection(sectionNumber, out sec) && sec != null)
                              ? sec.Label : string.Empty;
            localAxis = StructuralModelAnalysisBridge.GetFrameRotateAngle(f);
            // The integer code is cast to the enum without a range check. A code with no matching
            // member is still stored and is written back unchanged by ApplyToModel.
            supportPriority = (FrameSupportPriorityOption)StructuralModelAnalysisBridge.GetFrameSecondary(f);
            dx1 = StructuralModelAnalysisBridge.GetFrameDeltaX1(f);
            dy1 = StructuralModelAnalysisBridge.GetFrameDeltaY1(f);
            dz1 = StructuralModelAnalysisBridge.GetFrameDeltaZ1(f);
            dx2 = StructuralModelAnalysisBridge.GetFrameDeltaX2(f);
            dy2 = StructuralModelAnalysisBridge.GetFrameDeltaY2(f);
            dz2 = StructuralModelAnalysisBridge.GetFrameDeltaZ2(f);
            // Translational releases get the unit text kN/m, and torsion and the two moments get
            // kN-m/rad. Every reload replaces the previous objects with new ones.
            releaseAxial = new FrameReleaseEnds(StructuralModelAnalysisBridge.GetFrameReleaseAxialI(f), StructuralModelAnalysisBridge.GetFrameReleaseAxialJ(f), "kN/m");
            releaseShear2 = new FrameReleaseEnds(StructuralModelAnalysisBridge.GetFrameReleaseShear2I(f), StructuralModelAnalysisBridge.GetFrameReleaseShear2J(f), "kN/m");
            releaseShear3 = new FrameReleaseEnds(StructuralModelAnalysisBridge.GetFrameReleaseShear3I(f), StructuralModelAnalysisBridge.GetFrameReleaseShear3J(f), "kN/m");
            releaseTorsion = new FrameReleaseEnds(StructuralModelAnalysisBridge.GetFrameReleaseTorsionI(f), StructuralModelAnalysisBridge.GetFrameReleaseTorsionJ(f), "kN-m/rad");
            releaseMoment22 = new FrameReleaseEnds(StructuralModelAnalysisBridge.GetFrameReleaseMoment22I(f), StructuralModelAnalysisBridge.GetFrameReleaseMoment22J(f), "kN-m/rad");
            releaseMoment33 = new FrameReleaseEnds(StructuralModelAnalysisBridge.GetFrameReleaseMoment33I(f), StructuralModelAnalysisBridge.GetFrameReleaseMoment33J(f), "kN-m/rad");
            modifiersArea = StructuralModelAnalysisBridge.GetFrameModifiersArea(f);
            modifiersShear2 = StructuralModelAnalysisBridge.GetFrameModifiersShear2(f);
            modifiersShear3 = StructuralModelAnalysisBridge.GetFrameModifiersShear3(f);
            modifiersTorsional = StructuralModelAnalysisBridge.GetFrameModifiersTorsional(f);
            modifiersI2 = StructuralModelAnalysisBridge.GetFrameModifiersI2(f);
            modifiersI3 = StructuralModelAnalysisBridge.GetFrameModifiersI3(f);
            modifiersMass = StructuralModelAnalysisBridge.GetFrameModifiersMass(f);
            modifiersWeight = StructuralModelAnalysisBridge.GetFrameModifiersWeight(f);
            // spring: resolve the index stored in the model back to the spring name
            int springIndex = StructuralModelAnalysisBridge.GetFrameSpring(f);
            StructuralLineSpring ls;
            // Index 0 means no spring and is never looked up. An index the store cannot resolve is
            // also shown as the None text, so applying the panel afterwards writes 0 for this
            // frame.
            if (springIndex == 0 || !SpringStoreAccess.TryGetLineSpring(springIndex, out ls))
                spring = NoneLabel();
            else
                spring = ls.Name;
            // Any nonzero flag reads as false. ApplyToModel writes false as 1, so a stored flag of
            // 2 comes back as 1 after a load and apply.
            autoFromConnectivity = (StructuralModelAnalysisBridge.GetFrameEndOffsetAlongLength(f) == 0);
            endOffsetI = StructuralModelAnalysisBridge.GetFrameEndOffsetI(f);
            endOffsetJ = StructuralModelAnalysisBridge.GetFrameEndOffsetJ(f);
            rigidZoneFactor = StructuralModelAnalysisBridge.GetFrameRigidzonefactor(f);
            selfWeightOption = (FrameSelfWeightOptionKind)StructuralModelAnalysisBridge.GetFrameSelfWeightOption(f);
            // The three mesh flags follow the same rule: nonzero reads as true, and ApplyToModel
            // writes 1 or 0.
            autoMesh = (StructuralModelAnalysisBridge.GetFrameAutoMesh(f) != 0);
            meshAtJoints = (StructuralModelAnalysisBridge.GetFrameMeshAtJoints(f) != 0);
            meshAtIntersections = (StructuralModelAnalysisBridge.GetFrameMeshAtFrames(f) != 0);
            // The count is read only when the MinN flag is set. For example, flag 0 with a stored
            // count of 4 shows 0, and flag 1 with count 4 shows 4. Flag 1 with count 0 shows 0,
            // and ApplyToModel then turns the flag off.
            considerMinSegments = (StructuralModelAnalysisBridge.GetFrameMeshMinN(f) == 0)
                                  ? 0 : StructuralModelAnalysisBridge.GetFrameMeshMinNValue(f);
            // Same rule for the maximum segment length: flag 0 shows 0.0 whatever length is
            // stored.
            considerMaxSegLength = (StructuralModelAnalysisBridge.GetFrameMeshMaxL(f) == 0)
                                   ? 0.0 : StructuralModelAnalysisBridge.GetFrameMeshMaxLValue(f);
            includeInAnalysisMesh = (FrameIncludeInAnalysisMeshKind)StructuralModelAnalysisBridge.GetFrameSlabMesh(f);
            // Station type, spacing and minimum count are read independently, so spacing and count
            // are loaded whichever type is selected.
            outputStations = (FrameOutputStationsKind)StructuralModelAnalysisBridge.GetFrameStationsType(f);
            maxStationSpacing = StructuralModelAnalysisBridge.GetFrameMaxStationSpacingV(f);
            minNumberOfStations = StructuralModelAnalysisBridge.GetFrameMinNumberStationsV(f);
            // Hinge data is wrapped for display from the frame index, and the Hinges property has
            // no setter.
            hinges = new FrameHingesDisplay(f);
            // Sends one notification after all fields are set, rather than one per field.
            Changed();
        }

        // ----- panel -> model -----
        public void ApplyToModel()
        {
            // turn the section label back into the section number
            int sectionNumber = 0;
            // Searches section numbers 1 to Section.Number in order for the label in
            // sectionProperty. The first match wins, so when two sections share a label the lower
            // number is chosen.
            for (int i = 1; i <= Section.Number; i++)
            {
                StructuralSection secStore;
                string label = (SectionStoreAccess.TryGetSection(i, out secStore) && secStore != null) ? secStore.Label : string.Empty;
                // Empty labels never match, so neither an empty sectionProperty nor a missing
                // section can select a number.
                if (!string.IsNullOrEmpty(label) && label == sectionProperty)
                {
                    sectionNumber = i;
                    break;
                }
            }
            // With no match, sectionNumber stays 0 and the frame keeps its current section rather
            // than being cleared.
            if (sectionNumber > 0)
                StructuralModelAnalysisBridge.SetFrameSection(f, sectionNumber);
            // From here on each value is written unconditionally, whether or not it was edited.
            StructuralModelAnalysisBridge.SetFrameRotateAngle(f, localAxis);
            StructuralModelAnalysisBridge.SetFrameSecondary(f, (int)supportPriority);
            StructuralModelAnalysisBridge.SetFrameDeltaX1(f, dx1);
            StructuralModelAnalysisBridge.SetFrameDeltaY1(f, dy1);
            StructuralModelAnalysisBridge.SetFrameDeltaZ1(f, dz1);
            StructuralModelAnalysisBridge.SetFrameDeltaX2(f, dx2);
            StructuralModelAnalysisBridge.SetFrameDeltaY2(f, dy2);
            StructuralModelAnalysisBridge.SetFrameDeltaZ2(f, dz2);
            // Only EndI and EndJ are written; the unit text in each release object is not passed
            // to the model.
            StructuralModelAnalysisBridge.SetFrameReleaseAxialI(f, releaseAxial.EndI);
            StructuralModelAnalysisBridge.SetFrameReleaseAxialJ(f, releaseAxial.EndJ);
            StructuralModelAnalysisBridge.SetFrameReleaseShear2I(f, releaseShear2.EndI);
            StructuralModelAnalysisBridge.SetFrameReleaseShear2J(f, releaseShear2.EndJ);
            StructuralModelAnalysisBridge.SetFrameReleaseShear3I(f, releaseShear3.EndI);
            StructuralModelAnalysisBridge.SetFrameReleaseShear3J(f, releaseShear3.EndJ);
            StructuralModelAnalysisBridge.SetFrameReleaseTorsionI(f, releaseTorsion.EndI);
            StructuralModelAnalysisBridge.SetFrameReleaseTorsionJ(f, releaseTorsion.EndJ);
            StructuralModelAnalysisBridge.SetFrameReleaseMoment22I(f, releaseMoment22.EndI);
            StructuralModelAnalysisBridge.SetFrameReleaseMoment22J(f, releaseMoment22.EndJ);
            StructuralModelAnalysisBridge.SetFrameReleaseMoment33I(f, releaseMoment33.EndI);
            StructuralModelAnalysisBridge.SetFrameReleaseMoment33J(f, releaseMoment33.EndJ);
            StructuralModelAnalysisBridge.SetFrameModifiersArea(f, modifiersArea);
            StructuralModelAnalysisBridge.SetFrameModifiersShear2(f, modifiersShear2);
            StructuralModelAnalysisBridge.SetFrameModifiersShear3(f, modifiersShear3);
            StructuralModelAnalysisBridge.SetFrameModifiersTorsional(f, modifiersTorsional);
            StructuralModelAnalysisBridge.SetFrameModifiersI2(f, modifiersI2);
            StructuralModelAnalysisBridge.SetFrameModifiersI3(f, modifiersI3);
            StructuralModelAnalysisBridge.SetFrameModifiersMass(f, modifiersMass);
            StructuralModelAnalysisBridge.SetFrameModifiersWeight(f, modifiersWeight);
            // spring: back to the spring index, 0 = None
            int springIndex = 0;
            // Null, empty, or the None text of any supported language all map to index 0.
            if (!IsNoneLabel(spring))
            {
                // Searches spring numbers 1 to LineSpring.Number for the first spring whose name
                // equals the panel value, using ordinal, case-sensitive comparison. A name that
                // matches nothing leaves springIndex at 0.
                for (int i = 1; i <= LineSpring.Number; i++)
                {
                    StructuralLineSpring lsStore;
                    if (SpringStoreAccess.TryGetLineSpring(i, out lsStore) && lsStore.Name == spring)
                    {
                        springIndex = i;
                        break;
                    }
                }
            }
            // Unlike the section, the spring is always written, so an index of 0 clears any spring
            // the frame had.
            StructuralModelAnalysisBridge.SetFrameSpring(f, springIndex);
            // Reverses the read mapping: auto from connectivity is stored as 0 and manual offsets
            // as 1.
            StructuralModelAnalysisBridge.SetFrameEndOffsetAlongLength(f, autoFromConnectivity ? 0 : 1);
            StructuralModelAnalysisBridge.SetFrameEndOffsetI(f, endOffsetI);
            StructuralModelAnalysisBridge.SetFrameEndOffsetJ(f, endOffsetJ);
            StructuralModelAnalysisBridge.SetFrameRigidzonefactor(f, rigidZoneFactor);
            StructuralModelAnalysisBridge.SetFrameSelfWeightOption(f, (int)selfWeightOption);
            StructuralModelAnalysisBridge.SetFrameAutoMesh(f, autoMesh ? 1 : 0);
            StructuralModelAnalysisBridge.SetFrameMeshAtJoints(f, meshAtJoints ? 1 : 0);
            StructuralModelAnalysisBridge.SetFrameMeshAtFrames(f, meshAtIntersections ? 1 : 0);
            // The flag comes from the sign of the count, so zero or a negative count turns the
            // option off.
            StructuralModelAnalysisBridge.SetFrameMeshMinN(f, considerMinSegments > 0 ? 1 : 0);
            // The count is written only when positive, so switching the option off leaves the old
            // count stored. For example, changing 4 to 0 writes flag 0 and keeps 4 in the model,
            // and ReloadFromModel still shows 0.
            if (considerMinSegments > 0) StructuralModelAnalysisBridge.SetFrameMeshMinNValue(f, considerMinSegments);
            StructuralModelAnalysisBridge.SetFrameMeshMaxL(f, considerMaxSegLength > 0.0 ? 1 : 0);
            // Same pattern for the length: a value of 0.0 or below writes flag 0 and keeps the
            // stored length.
            if (considerMaxSegLength > 0.0) StructuralModelAnalysisBridge.SetFrameMeshMaxLValue(f, considerMaxSegLength);
            StructuralModelAnalysisBridge.SetFrameSlabMesh(f, (int)includeInAnalysisMesh);
            StructuralModelAnalysisBridge.SetFrameStationsType(f, (int)outputStations);
            // Spacing and minimum station count are written whatever output station type is
            // chosen.
            StructuralModelAnalysisBridge.SetFrameMaxStationSpacingV(f, maxStationSpacing);
            StructuralModelAnalysisBridge.SetFrameMinNumberStationsV(f, minNumberOfStations);
        }

        // ----- editable properties (shown by the PropertyGrid) -----
        [LangCategory("Section Property", "خاصية المقطع", "Свойство сечения"),
         LangDisplayName("Section Property", "خاصية المقطع", "Свойство сечения"),
         TypeConverter(typeof(FrameSectionNameConverter))]
        public string SectionProperty
        {
            get { return sectionProperty; }
            // Setters store the value without validation and then notify. The label is resolved to
            // a section number only in ApplyToModel.
            set { sectionProperty = value; Changed(); }
        }

        /// <summary>
        /// Each property carries its grid category and display name as text in English, Arabic and
        /// Russian.
        /// </summary>
        [LangCategory("Section Property", "خاصية المقطع", "Свойство сечения"),
         LangDisplayName("Local Axis", "المحور المحلي", "Локальная ось")]
        public double LocalAxis
        {
            get { return localAxis; }
            // The angle is stored as entered and passed unchanged to SetFrameRotateAngle when
            // applied.
            set { localAxis = value; Changed(); }
        }

        [LangCategory("Section Property", "خاصية المقطع", "Свойство сечения"),
         LangDisplayName("Support Priority", "أولوية الاستناد", "Приоритет опирания")]
        public FrameSupportPriorityOption SupportPriority
        {
            get { return supportPriority; }
            set { supportPriority = value; Changed(); }
        }

        [LangCategory("Endpoint Offsets", "انزياحات نقاط النهايات", "Смещения концов"),
         LangDisplayName("Delta X1", "Delta X1", "Delta X1")]
        public double DX1
        {
            get { return dx1; }
            set { dx1 = value; Changed(); }
        }

        [LangCategory("Endpoint Offsets", "انزياحات نقاط النهايات", "Смещения концов"),
         LangDisplayName("Delta Y1", "Delta Y1", "Delta Y1")]
        public double DY1
        {
            get { return dy1; }
            set { dy1 = value; Changed(); }
        }

        [LangCategory("Endpoint Offsets", "انزياحات نقاط النهايات", "Смещения концов"),
         LangDisplayName("Delta Z1", "Delta Z1", "Delta Z1")]
        public double DZ1
        {
            get { return dz1; }
            set { dz1 = value; Changed(); }
        }

        [LangCategory("Endpoint Offsets", "انزياحات نقاط النهايات", "Смещения концов"),
         LangDisplayName("Delta X2", "Delta X2", "Delta X2")]
        public double DX2
        {
            get { return dx2; }
            set { dx2 = value; Changed(); }
        }

        [LangCategory("Endpoint Offsets", "انزياحات نقاط النهايات", "Смещения концов"),
         LangDisplayName("Delta Y2", "Delta Y2", "Delta Y2")]
        public double DY2
        {
            get { return dy2; }
            set { dy2 = value; Changed(); }
        }

        [LangCategory("Endpoint Offsets", "انزياحات نقاط النهايات", "Смещения концов"),
         LangDisplayName("Delta Z2", "Delta Z2", "Delta Z2")]
        public double DZ2
        {
            get { return dz2; }
            set { dz2 = value; Changed(); }
        }

        [LangCategory("End Releases", "تحريرات النهايات", "Освобождения концов"),
         LangDisplayName("Axial", "محوري", "Осевой"),
         TypeConverter(typeof(FrameReleaseEndsConverter))]
        public FrameReleaseEnds ReleaseAxial
        {
            // Read-only: the grid cannot assign a new release object, and ReloadFromModel replaces
            // the instance this getter returns.
            get { return releaseAxial; }
        }

        [LangCategory("End Releases", "تحريرات النهايات", "Освобождения концов"),
         LangDisplayName("Shear 2 (Major)", "القص 2 (رئيسي)", "Сдвиг 2 (главный)"),
         TypeConverter(typeof(FrameReleaseEndsConverter))]
        public FrameReleaseEnds ReleaseShear2
        {
            get { return releaseShear2; }
        }

        [LangCategory("End Releases", "تحريرات النهايات", "Освобождения концов"),
         LangDisplayName("Shear 3 (Minor)", "القص 3 (ثانوي)", "Сдвиг 3 (второстепенный)"),
         TypeConverter(typeof(FrameReleaseEndsConverter))]
        public FrameReleaseEnds ReleaseShear3
        {
            get { return releaseShear3; }
        }

        [LangCategory("End Releases", "تحريرات النهايات", "Освобождения концов"),
         LangDisplayName("Torsion", "الفتل", "Кручение"),
         TypeConverter(typeof(FrameReleaseEndsConverter))]
        public FrameReleaseEnds ReleaseTorsion
        {
            get { return releaseTorsion; }
        }

        [LangCategory("End Releases", "تحريرات النهايات", "Освобождения концов"),
         LangDisplayName("Moment 22 (Minor)", "العزم 22 (ثانوي)", "Момент 22"),
         TypeConverter(typeof(FrameReleaseEndsConverter))]
        public FrameReleaseEnds ReleaseMoment22
        {
            get { return releaseMoment22; }
        }

        [LangCategory("End Releases", "تحريرات النهايات", "Освобождения концов"),
         LangDisplayName("Moment 33 (Major)", "العزم 33 (رئيسي)", "Момент 33"),
         TypeConverter(typeof(FrameReleaseEndsConverter))]
        public FrameReleaseEnds ReleaseMoment33
        {
            get { return releaseMoment33; }
        }

        [LangCategory("Property Modifiers", "معاملات التخفيض", "Модификаторы свойств"),
         LangDisplayName("Area", "المساحة", "Площадь")]
        public double ModifiersArea
        {
            get { return modifiersArea; }
            set { modifiersArea = value; Changed(); }
        }

        [LangCategory("Property Modifiers", "معاملات التخفيض", "Модификаторы свойств"),
         LangDisplayName("AS2", "AS2", "AS2")]
        public double ModifiersShear2
        {
            get { return modifiersShear2; }
            set { modifiersShear2 = value; Changed(); }
        }

        [LangCategory("Property Modifiers", "معاملات التخفيض", "Модификаторы свойств"),
         LangDisplayName("AS3", "AS3", "AS3")]
        public double ModifiersShear3
        {
            get { return modifiersShear3; }
            set { modifiersShear3 = value; Changed(); }
        }

        [LangCategory("Property Modifiers", "معاملات التخفيض", "Модификаторы свойств"),
         LangDisplayName("Torsion", "الفتل", "Кручение")]
        public double ModifiersTorsional
        {
            get { return modifiersTorsional; }
            set { modifiersTorsional = value; Changed(); }
        }

        [LangCategory("Property Modifiers", "معاملات التخفيض", "Модификаторы свойств"),
         LangDisplayName("I22", "I22", "I22")]
        public double ModifiersI2
        {
            get { return modifiersI2; }
            set { modifiersI2 = value; Changed(); }
        }

        [LangCategory("Property Modifiers", "معاملات التخفيض", "Модификаторы свойств"),
         LangDisplayName("I33", "I33", "I33")]
        public double ModifiersI3
        {
            get { return modifiersI3; }
            set { modifiersI3 = value; Changed(); }
        }

        [LangCategory("Property Modifiers", "معاملات التخفيض", "Модификаторы свойств"),
         LangDisplayName("Mass", "الكتلة", "Масса")]
        public double ModifiersMass
        {
            get { return modifiersMass; }
            set { modifiersMass = value; Changed(); }
        }

        [LangCategory("Property Modifiers", "معاملات التخفيض", "Модификаторы свойств"),
         LangDisplayName("Weight", "الوزن", "Вес")]
        public double ModifiersWeight
        {
            get { return modifiersWeight; }
            set { modifiersWeight = value; Changed(); }
        }

        [LangCategory("Hinges", "المفاصل", "Шарниры"),
         LangDisplayName("Hinges", "المفاصل", "Шарниры"),
         TypeConverter(typeof(FrameHingesDisplayConverter))]
        public FrameHingesDisplay Hinges
        {
            // Read-only and not written by ApplyToModel; it shows the hinges as they were when
            // loaded.
            get { return hinges; }
        }

        [LangCategory("Spring", "النابض", "Пружина"),
         LangDisplayName("Spring", "النابض", "Пружина"),
         TypeConverter(typeof(FrameSpringNameConverter))]
        public string Spring
        {
            get { return spring; }
            // Holds a spring name or a None text. The name is matched against the spring store
            // only when ApplyToModel runs.
            set { spring = value; Changed(); }
        }

        [LangCategory("End Length Offsets", "إزاحات طول النهايات", "Смещения по длине"),
         LangDisplayName("Auto from Connectivity", "تلقائي من الاتصال", "Авто из связности")]
        public bool AutoFromConnectivity
        {
            get { return autoFromConnectivity; }
            // ApplyToModel writes the model flag as 0 when this is true and 1 when false. It
            // writes EndOffsetI and EndOffsetJ in both cases.
            set { autoFromConnectivity = value; Changed(); }
        }

        [LangCategory("End Length Offsets", "إزاحات طول النهايات", "Смещения по длине"),
         LangDisplayName("End I", "النهاية I", "Конец I")]
        public double EndOffsetI
        {
            get { return endOffsetI; }
            set { endOffsetI = value; Changed(); }
        }

        [LangCategory("End Length Offsets", "إزاحات طول النهايات", "Смещения по длине"),
         LangDisplayName("End J", "النهاية J", "Конец J")]
        public double EndOffsetJ
        {
            get { return endOffsetJ; }
            set { endOffsetJ = value; Changed(); }
        }

        [LangCategory("End Length Offsets", "إزاحات طول النهايات", "Смещения по длине"),
         LangDisplayName("Rigid Zone Factor", "عامل المنطقة الصلبة", "Коэффициент жесткой зоны")]
        public double RigidZoneFactor
        {
            get { return rigidZoneFactor; }
            set { rigidZoneFactor = value; Changed(); }
        }

        [LangCategory("End Length Offsets", "إزاحات طول النهايات", "Смещения по длине"),
         LangDisplayName("Self Weight Option", "خيار الوزن الذاتي", "Собственный вес")]
        public FrameSelfWeightOptionKind SelfWeightOption
        {
            get { return selfWeightOption; }
            set { selfWeightOption = value; Changed(); }
        }

        [LangCategory("Frame Auto Mesh", "تقسيم الإطار التلقائي", "Автосеть рамы"),
         LangDisplayName("Auto Mesh", "تقسيم تلقائي", "Автосеть")]
        public bool AutoMesh
        {
            get { return autoMesh; }
            set { autoMesh = value; Changed(); }
        }

        [LangCategory("Frame Auto Mesh", "تقسيم الإطار التلقائي", "Автосеть рамы"),
         LangDisplayName("Mesh at Joints", "تقسيم عند العقد", "Сетка в узлах")]
        public bool MeshAtJoints
        {
            get { return meshAtJoints; }
            set { meshAtJoints = value; Changed(); }
        }

        [LangCategory("Frame Auto Mesh", "تقسيم الإطار التلقائي", "Автосеть рамы"),
         LangDisplayName("Mesh at Intersections", "تقسيم عند التقاطعات", "Сетка на пересечениях")]
        public bool MeshAtIntersections
        {
            get { return meshAtIntersections; }
            set { meshAtIntersections = value; Changed(); }
        }

        [LangCategory("Frame Auto Mesh", "تقسيم الإطار التلقائي", "Автосеть рамы"),
         LangDisplayName("Min Number of Segments", "الحد الأدنى لعدد الأجزاء", "Мин. число сегментов")]
        public int ConsiderMinSegments
        {
            get { return considerMinSegments; }
            // A value of 0 turns the minimum-segments option off in ApplyToModel. Negative values
            // are accepted here and are also treated as off.
            set { considerMinSegments = value; Changed(); }
        }

        [LangCategory("Frame Auto Mesh", "تقسيم الإطار التلقائي", "Автосеть рамы"),
         LangDisplayName("Max Segment Length", "أقصى طول جزء", "Макс. длина сегмента")]
        public double ConsiderMaxSegLength
        {
            get { return considerMaxSegLength; }
            // Same switch-and-value rule: 0.0 or less turns the maximum-length option off when
            // applied.
            set { considerMaxSegLength = value; Changed(); }
        }

        [LangCategory("Frame Auto Mesh", "تقسيم الإطار التلقائي", "Автосеть рамы"),
         LangDisplayName("Include in Floor Mesh", "تضمين في شبكة البلاطة", "Включить в сетку перекрытия")]
        public FrameIncludeInAnalysisMeshKind IncludeInAnalysisMesh
        {
            get { return includeInAnalysisMesh; }
            // Cast to int when applied and stored through SetFrameSlabMesh.
            set { includeInAnalysisMesh = value; Changed(); }
        }

        [LangCategory("Output Stations", "محطات الإخراج", "Выходные станции"),
         LangDisplayName("Output Stations", "محطات الإخراج", "Выходные станции")]
        public FrameOutputStationsKind OutputStations
        {
            get { return outputStations; }
            set { outputStations = value; Changed(); }
        }

        [LangCategory("Output Stations", "محطات الإخراج", "Выходные станции"),
         LangDisplayName("Max Station Spacing", "أقصى تباعد محطات", "Макс. шаг станций")]
        public double MaxStationSpacing
        {
            get { return maxStationSpacing; }
            set { maxStationSpacing = value; Changed(); }
        }

        [LangCategory("Output Stations", "محطات الإخراج", "Выходные станции"),
         LangDisplayName("Min Number of Stations", "الحد الأدنى لعدد المحطات", "Мин. число станций")]
        public int MinNumberOfStations
        {
            get { return minNumberOfStations; }
            set { minNumberOfStations = value; Changed(); }
        }

        // text shown for "no spring" in the current language
        private static string NoneLabel()
        {
            // Returns the None text for the current language, with English as the fallback for any
            // other language.
            if (Myglobals.TheLanguage == Language.Arabic) return "بلا";
            if (Myglobals.TheLanguage == Language.Russian) return "Нет";
            return "None";
        }

        private static bool IsNoneLabel(string value)
        {
            // Accepts every localized None text regardless of the current language, plus one
            // further form that NoneLabel never returns. A label loaded under one language
            // therefore still means no spring after the language changes. For example, "بلا"
            // loaded in Arabic and then applied with Russian selected still writes index 0.
            return string.IsNullOrEmpty(value) || value == "None" || value == "بلا"
                   || value == "Нет" || value == "لا";
        }
    }
}
