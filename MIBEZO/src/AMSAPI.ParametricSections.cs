/*
 * Turns a chosen shape and its dimensions into a checked parametric section record and adds it to
 * the section store. BuildShapeInput fills a SectionShapeInput from FrameSectionDimensions,
 * choosing between thickness fields and rejecting bad values through Pos, NonNeg and Less, which
 * throw a SectionEditException built by DimErr and SecErr. CreateParametricSection writes that
 * input, the computed properties in a SectionCalcResult and a material id into the draft of a new
 * section. It then copies the draft to the live section and records the change for undo and
 * saving. The remaining helpers check names and material ids and find sections or materials by
 * name.
 */
using System;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    public partial class AMSAPI
    {
        #region SetSectionProperties + helpers

        /// <summary>
        /// Takes the id one past Section.Number (with 7 sections the new one is 8), fills its draft
        /// with fixed defaults, the shape dimensions and the computed properties, then commits it
        /// and returns the id. Nothing here checks s, p or materialId, so they must already be
        /// valid.
        /// </summary>
        private int CreateParametricSection(string label, SectionShapeInput s, SectionCalcResult p, int materialId)
        {
            Section.Numberd = Section.Number;
            int sn = Section.Number + 1;
            // EnsureSection returns the store entry for sn; edits made through T go to its Draft
            // and reach the live section at CopyDraftToLive.
            StructuralSection st = SectionStoreAccess.EnsureSection(sn);
            StructuralSectionDraft T = st.Draft;

            // Every modifier starts at 1.0; none is taken from the input.
            T.ModifiersArea = 1.0;
            T.ModifiersShear2 = 1.0;
            T.ModifiersShear3 = 1.0;
            T.ModifiersTorsional = 1.0;
            T.ModifiersI2 = 1.0;
            T.ModifiersI3 = 1.0;
            T.ModifiersMass = 1.0;
            T.ModifiersWeight = 1.0;

            // Design and reinforcement fields get fixed values that do not depend on the shape, so
            // every parametric section starts with the same covers, bar counts and bar sizes.
            T.DesignType = 1;
            T.RebarMaterial1 = 1;
            T.RebarMaterial2 = 1;
            T.CoverTop = 30.0;
            T.CoverBottom = 30.0;
            T.ReinTopI = 0.0;
            T.ReinTopJ = 0.0;
            T.ReinBottomI = 0.0;
            T.ReinBottomJ = 0.0;
            T.ReinforcementToBeChecked = 2;
            T.ReinforcementConfiguration = 1;
            T.TiesReinforcement = 1;
            T.ClearCover = 40.0;
            T.NumberOfLongitudinalBars2 = 3;
            T.NumberOfLongitudinalBars3 = 3;
            T.LongitudinalBarSize = 20;
            T.CornerBarSize = 20;
            T.ConfinementBarSize = 10;
            T.ConfinementBarSpacing = 150.0;
            T.NumberConfinementBars2 = 3;
            T.NumberConfinementBars3 = 3;

            T.Rotated33 = 0;
            T.Rotated22 = 0;
            T.IsLoaded = 0;

            T.Model = string.Empty;
            T.Description = "User Defined (API)";
            T.LengthUnits = string.Empty;

            // Dimension fields are copied as BuildShapeInput left them, and their meaning depends
            // on the designation: for a double channel or double angle, FlangeWidthB holds the
            // Gap.
            T.Label = label;
            T.Designation = s.Designation;
            T.Depth = s.D;
            T.FlangeWidth = s.BF;
            T.FlangeThickness = s.TF;
            T.FlangeWidthB = s.BFB;
            T.FlangeThicknessB = s.TFB;
            T.WebThickness = s.TW;
            T.WebThicknessB = s.TWB;

            // Height mirrors Depth, OuterDiameter takes FlangeWidth and DesignThickness takes
            // FlangeThickness. For a pipe of Depth 200, BuildShapeInput set BF to 200, so
            // OuterDiameter is 200.
            T.Width = s.B;
            T.Height = T.Depth;
            T.OuterDiameter = T.FlangeWidth;
            T.DesignThickness = T.FlangeThickness;

            // Geometric properties are copied from p unchanged; none are recomputed from the
            // dimensions here.
            T.Area = p.A;
            T.ShearArea3 = p.AS3;
            T.ShearArea2 = p.AS2;
            T.MomentOfInertia33 = p.I33;
            T.MomentOfInertia22 = p.I22;
            T.SectionModulus33Pos = p.S33Pos;
            T.SectionModulus33Neg = p.S33Neg;
            T.SectionModulus22Pos = p.S22Pos;
            T.SectionModulus22Neg = p.S22Neg;
            T.RadiusGyration33 = p.R33;
            T.RadiusGyration22 = p.R22;
            T.PlasticModulus33 = p.Z33;
            T.PlasticModulus22 = p.Z22;
            T.TorsionalConstant = p.J;
            T.CentroidX = p.X;
            T.CentroidY = p.Y;
            T.MaterialIndex = materialId;

            // These blocks match designations set by BuildShapeInput, such as "R" (Rect), "B"
            // (Tube), "L" (Angle, UnequalAngle), "CR" (Circle) and "P" (Pipe). Designations
            // without a block keep the values copied above. For input built by BuildShapeInput,
            // the width fields of "R", "B" and "L" already agree, so these assignments leave them
            // unchanged.
            string d = s.Designation;
            if (d == "R")
            {
                T.FlangeWidth = T.Width;
                T.FlangeWidthB = T.Width;
                T.Height = T.Depth;
            }
            if (d == "B")
            {
                T.Width = T.FlangeWidth;
                T.FlangeWidthB = T.FlangeWidth;
                T.Height = T.Depth;
            }
            if (d == "I" || d == "W")
            {
                T.Width = T.FlangeWidth;
                T.Height = T.Depth;
            }
            if (d == "L")
            {
                T.FlangeWidth = T.Width;
                T.FlangeWidthB = T.Width;
                T.Height = T.Depth;
            }
            if (d == "CR" || d == "P")
            {
                // For circle and pipe, the width is also written directly onto the live section's
                // BF, not only into the draft.
                st.BF = T.Depth;
                T.FlangeWidth = T.Depth;
                T.FlangeWidthB = T.Depth;
                T.Height = T.Depth;
            }

            T.IncludeRigidZone = 0;

            // The draft must be complete before this copy. Undo tracking, the store's dirty mark
            // and the file-changed flag come after it, once the live section holds the new values.
            st.CopyDraftToLive();
            // Section.Numberd is read again from Section.Number after the commit, so it reflects
            // any count change made while the section was created.
            Section.Numberd = Section.Number;
            SectionEditUndoTracker.TrackSection(sn, st);
            SectionStoreAccess.MarkDirty();
            Myglobals.TheFileIsChanged = 1;

            return sn;
        }

        /// <summary>
        /// Maps a shape and its dimensions to a SectionShapeInput, checking each value as it is
        /// read; the first bad value throws, so later fields are never checked. Each shape fills D,
        /// B, BF, BFB, TF, TW and TFB in its own way, and TWB copies TW after the switch. Example:
        /// a Tube with Depth 300, Width 200, WallThickness 10, FlangeThickness 0 and WebThickness
        /// 12 gets TF = First(0, 10) = 10 and TW = First(12, 10) = 12. It then passes 20 &lt; 300
        /// and 24 &lt; 200.
        /// </summary>
        private SectionShapeInput BuildShapeInput(FrameSectionShape shape, FrameSectionDimensions dims)
        {
            double thickness = dims.WallThickness;
            var s = new SectionShapeInput();

            switch (shape)
            {
                case FrameSectionShape.Rect:
                    s.Designation = "R";
                    s.D = Pos(dims.Depth, "Depth");
                    s.B = Pos(dims.Width, "Width");
                    s.BF = s.B;
                    s.BFB = s.B;
                    break;

                case FrameSectionShape.Circle:
                    s.Designation = "CR";
                    s.D = Pos(dims.Depth, "Depth");
                    s.B = s.D;
                    s.BF = s.D;
                    s.BFB = s.D;
                    break;

                case FrameSectionShape.Pipe:
                    s.Designation = "P";
                    s.D = Pos(dims.Depth, "Depth");
                    // Pipe wall thickness prefers WallThickness, then FlangeThickness, then
                    // WebThickness; if all three are zero, Pos(0) throws naming WallThickness.
                    s.TF = Pos(First(thickness, dims.FlangeThickness, dims.WebThickness), "WallThickness");
                    s.TW = s.TF;
                    s.TFB = s.TF;
                    s.B = s.D;
                    s.BF = s.D;
                    s.BFB = s.D;
                    // Twice the wall must be strictly less than the diameter: Depth 100 with wall
                    // 50 fails, because 100 is not below 100.
                    Less(2.0 * s.TF, s.D, "WallThickness");
                    break;

                case FrameSectionShape.Tube:
                    s.Designation = "B";
                    s.D = Pos(dims.Depth, "Depth");
                    s.BF = Pos(dims.Width, "Width");
                    s.B = s.BF;
                    s.BFB = s.BF;
                    // Tube flange and web thicknesses each fall back to WallThickness when their
                    // own field is 0.
                    s.TF = Pos(First(dims.FlangeThickness, thickness), "FlangeThickness");
                    s.TW = Pos(First(dims.WebThickness, thickness), "WebThickness");
                    s.TFB = s.TF;
                    Less(2.0 * s.TF, s.D, "FlangeThickness");
                    Less(2.0 * s.TW, s.BF, "WebThickness");
                    break;

                case FrameSectionShape.I:
                    s.Designation = "I";
                    s.D = Pos(dims.Depth, "Depth");
                    s.BF = Pos(dims.Width, "Width");
                    s.B = s.BF;
                    s.TF = Pos(dims.FlangeThickness, "FlangeThickness");
                    s.TW = Pos(dims.WebThickness, "WebThickness");
                    s.BFB = dims.BottomFlangeWidth == 0 ? s.BF : Pos(dims.BottomFlangeWidth, "BottomFlangeWidth");
                    s.TFB = dims.BottomFlangeThickness == 0 ? s.TF : Pos(dims.BottomFlangeThickness, "BottomFlangeThickness");
                    // Both flanges together must be thinner than the depth (Depth 300 with flanges
                    // 15 and 15 passes, since 30 < 300), and the web must be narrower than the
                    // smaller flange.
                    Less(s.TF + s.TFB, s.D, "FlangeThickness");
                    Less(s.TW, Math.Min(s.BF, s.BFB), "WebThickness");
                    break;

                case FrameSectionShape.Channel:
                case FrameSectionShape.DoubleChannel:
                    s.Designation = shape == FrameSectionShape.Channel ? "C" : "2C";
                    s.D = Pos(dims.Depth, "Depth");
                    s.BF = Pos(dims.Width, "Width");
                    s.B = s.BF;
                    s.TF = Pos(First(dims.FlangeThickness, thickness), "FlangeThickness");
                    s.TW = Pos(First(dims.WebThickness, thickness), "WebThickness");
                    s.TFB = s.TF;
                    // For a double channel, BFB holds the Gap between the two channels, which may
                    // be 0; a single channel copies BF.
                    s.BFB = shape == FrameSectionShape.Channel ? s.BF : NonNeg(dims.Gap, "Gap");
                    Less(2.0 * s.TF, s.D, "FlangeThickness");
                    Less(s.TW, s.BF, "WebThickness");
                    break;

                case FrameSectionShape.Tee:
                    s.Designation = "T";
                    s.D = Pos(dims.Depth, "Depth");
                    s.BF = Pos(dims.Width, "Width");
                    s.B = s.BF;
                    s.BFB = s.BF;
                    s.TF = Pos(dims.FlangeThickness, "FlangeThickness");
                    s.TW = Pos(dims.WebThickness, "WebThickness");
                    s.TFB = s.TF;
                    Less(s.TF, s.D, "FlangeThickness");
                    Less(s.TW, s.BF, "WebThickness");
                    break;

                case FrameSectionShape.Angle:
                    s.Designation = "L";
                    s.D = Pos(dims.Depth, "Depth");
                    // An equal-leg angle accepts Width 0, or a Width within GraphicDegenerateEps
                    // times max(1, Depth) of Depth; anything else must use UnequalAngle. Below
                    // Depth 1, the tolerance stays at GraphicDegenerateEps itself.
                    if (dims.Width != 0.0 &&
                        Math.Abs(dims.Width - s.D) > GraphicDegenerateEps * Math.Max(1.0, s.D))
                    {
                        throw DimErr("Width",
                            "An equal-leg angle needs Width = 0 or Width = Depth. Use UnequalAngle for different legs.",
                            "الزاوية متساوية الساقين تحتاج Width = 0 أو Width = Depth. استخدم UnequalAngle للساقين المختلفتين.",
                            "Для равнополочного уголка Width должно быть 0 или равно Depth. Для разных полок используйте UnequalAngle.");
                    }
                    s.B = s.D;
                    s.BF = s.D;
                    s.TF = Pos(First(thickness, dims.FlangeThickness, dims.WebThickness), "WallThickness");
                    s.TW = s.TF;
                    s.BFB = s.B;
                    s.TFB = s.TF;
                    Less(s.TF, s.D, "WallThickness");
                    break;

                case FrameSectionShape.UnequalAngle:
                case FrameSectionShape.DoubleAngle:
                    s.Designation = shape == FrameSectionShape.UnequalAngle ? "L" : "2L";
                    s.D = Pos(dims.Depth, "Depth");
                    s.B = Pos(dims.Width, "Width");
                    s.BF = s.B;
                    // Thickness fallbacks differ per leg: TF tries FlangeThickness, WallThickness,
                    // then WebThickness, while TW tries WebThickness, WallThickness, then
                    // FlangeThickness. A single given thickness therefore serves both legs.
                    s.TF = Pos(First(dims.FlangeThickness, thickness, dims.WebThickness), "FlangeThickness");
                    s.TW = Pos(First(dims.WebThickness, thickness, dims.FlangeThickness), "WebThickness");
                    s.TFB = s.TF;
                    // For DoubleAngle, BFB holds the Gap (0 allowed), as it does for
                    // DoubleChannel.
                    s.BFB = shape == FrameSectionShape.UnequalAngle ? s.B : NonNeg(dims.Gap, "Gap");
                    Less(s.TF, s.D, "FlangeThickness");
                    Less(s.TW, s.B, "WebThickness");
                    break;

                default:
                    // The messages carry the numeric enum value of the shape.
                    throw SecErr(SectionEditErrorCode.UnsupportedShape, "shape",
                        "Section shape " + ((int)shape).ToString() + " is not supported.",
                        "شكل المقطع " + ((int)shape).ToString() + " غير مدعوم.",
                        "Форма сечения " + ((int)shape).ToString() + " не поддерживается.");
            }

            // Every shape that reaches this line gets TWB equal to TW.
            s.TWB = s.TW;
            return s;
        }

        // First non-zero value in the priority order, or 0 when every candidate is zero.
        private static double First(params double[] v)
        {
            // NaN counts as non-zero and is returned, so it reaches Pos and is rejected there.
            foreach (double x in v)
                if (x != 0.0) return x;
            return 0.0;
        }

        private double Pos(double v, string member)
        {
            // Rejects NaN, infinity, zero and negatives. The value is printed with the invariant
            // culture, so 1.5 never shows as 1,5.
            if (!IsFinite(v) || v <= 0.0)
                throw DimErr(member, "Dimension " + member + " must be greater than 0 (got " + v.ToString(System.Globalization.CultureInfo.InvariantCulture) + ").",
                    "يجب أن يكون البعد " + member + " أكبر من 0 (القيمة " + v.ToString(System.Globalization.CultureInfo.InvariantCulture) + ").",
                    "Размер " + member + " должен быть больше 0 (получено " + v.ToString(System.Globalization.CultureInfo.InvariantCulture) + ").");
            return v;
        }

        private double NonNeg(double v, string member)
        {
            // Zero is allowed here, unlike in Pos; NaN and infinity are still rejected.
            if (!IsFinite(v) || v < 0.0)
                throw DimErr(member, "Dimension " + member + " must not be negative.",
                    "يجب ألا يكون البعد " + member + " سالباً.",
                    "Размер " + member + " не может быть отрицательным.");
            return v;
        }

        private void Less(double part, double whole, string member)
        {
            // Written as !(part < whole), so equal values fail, and a NaN on either side fails
            // too, because every comparison with NaN is false.
            if (!(part < whole))
                throw DimErr(member, "Dimension " + member + " is too large for this section (the section would have no opening / web).",
                    "البعد " + member + " كبير جداً بالنسبة لهذا المقطع.",
                    "Размер " + member + " слишком велик для этого сечения.");
        }

        private SectionEditException DimErr(string member, string en, string ar, string ru)
        {
            // Prefixes the member with "dims." so the error parameter reads like "dims.Depth".
            return SecErr(SectionEditErrorCode.InvalidDimension, "dims." + member, en, ar, ru);
        }

        private static bool IsFinite(double v)
        {
            return !double.IsNaN(v) && !double.IsInfinity(v);
        }

        private string RequireName(string name, string param)
        {
            // Null, empty and whitespace-only names throw InvalidName; otherwise the trimmed name
            // is returned, so "  Beam1 " becomes "Beam1".
            if (string.IsNullOrWhiteSpace(name))
                throw SecErr(SectionEditErrorCode.InvalidName, param,
                    "The name '" + param + "' must not be empty.",
                    "يجب ألا يكون الاسم '" + param + "' فارغاً.",
                    "Имя '" + param + "' не может быть пустым.");
            return name.Trim();
        }

        private void RequireMaterial(int materialId)
        {
            StructuralMaterial m;
            // Because || short-circuits, out-of-range ids fail before the store is queried; an id
            // in range still fails if the store has no entry or a null one.
            if (materialId < 1 || materialId > Material.Number
                || !MaterialStoreAccess.TryGetMaterial(materialId, out m)
                || m == null)
                throw MaterialNotFound(materialId);
        }

        private SectionEditException MaterialNotFound(int materialId)
        {
            return SecErr(SectionEditErrorCode.MaterialNotFound, "materialId",
                "Material " + materialId.ToString() + " does not exist.",
                "المادة " + materialId.ToString() + " غير موجودة.",
                "Материал " + materialId.ToString() + " не существует.");
        }

        /// <summary>
        /// Scans ids 1 to Section.Number in order. The stored name is trimmed and compared ignoring
        /// case, while label is compared as passed. Returns the first matching id, or 0, which no
        /// section uses because ids start at 1.
        /// </summary>
        private static int FindSectionByName(string label)
        {
            for (int id = 1; id <= Section.Number; id++)
            {
                StructuralSection m;
                if (SectionStoreAccess.TryGetSection(id, out m) && m != null
                    && string.Equals((m.Name ?? string.Empty).Trim(), label, StringComparison.OrdinalIgnoreCase))
                    return id;
            }
            return 0;
        }

        /// <summary>
        /// Same search over materials 1 to Material.Number, returning the first match or 0.
        /// </summary>
        internal static int FindMaterialByName(string name)
        {
            for (int id = 1; id <= Material.Number; id++)
            {
                StructuralMaterial m;
                if (MaterialStoreAccess.TryGetMaterial(id, out m) && m != null
                    && string.Equals((m.Name ?? string.Empty).Trim(), name, StringComparison.OrdinalIgnoreCase))
                    return id;
            }
            return 0;
        }

        private static SectionEditException SecErr(SectionEditErrorCode code, string param, string en, string ar, string ru)
        {
            // All three texts go into the exception together with the current
            // Myglobals.TheLanguage.
            return new SectionEditException(code, param, en, ar, ru, Myglobals.TheLanguage);
        }

        /// <summary>
        /// Returns a new CultureScope as an IDisposable, to be used in a using block.
        /// </summary>
        private static IDisposable InvariantScope()
        {
            return new CultureScope();
        }

        #endregion
    }
}
