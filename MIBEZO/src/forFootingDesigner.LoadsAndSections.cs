using System;
using System.Globalization;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    internal partial class forFootingDesigner
    {
        /// <summary>
        /// Fills the three shared per-frame arrays FrameResultValue1D, FrameResultValue3D and
        /// FrameResultValue5D with result values at each frame's footing-design station, for either
        /// one load case or one combination. GetBasicDataValues reads these arrays afterwards, so
        /// this must run first. Both selection indexes are zero-based and are shifted by one for
        /// the store lookups.
        /// </summary>
        public static void CalculateLoadComponations(int PatternOrCompination, int SelectedLoadPattern, int SelectedLoadCompination)
        {
            // PatternOrCompination=1 :Pattern
            // PatternOrCompination=2 :Compination
            int ModificationDFPandM = 1;
            // Always 0 here, so the sign flip for type-2 cases below never runs; the value is also
            // passed on to TcGuiRedirect.
            int ModificationDForLF = 0;
            var mainForm = MainForm.TryGetMainForm();

            // The arrays are reallocated before any guard, so every early return below still
            // leaves zero-filled arrays of the right size. Slot 0 is unused because frames are
            // numbered from 1.
            FrameResultValue1D = new double[StructuralModelAnalysisBridge.GetFrameCount() + 1];
            FrameResultValue3D = new double[StructuralModelAnalysisBridge.GetFrameCount() + 1];
            FrameResultValue5D = new double[StructuralModelAnalysisBridge.GetFrameCount() + 1];

            // Without analysis results the arrays stay all zero.
            if (Myglobals.IfAnalysis == 0)
                return;

            int PatternS = SelectedLoadPattern;

            if (AnalysisModel.TcStaleBlock())
                return;

            if (Myglobals.ItIsModalResaults == 1)
                return;

            // A type-1 case selected as a pattern gives no values and leaves the arrays at zero.
            if (LoadsStoreAccess.EnsureLoadCase(SelectedLoadPattern + 1).Type == 1 & PatternOrCompination == 1)
                return;

            // For type-2 cases the result slot sits after all PatternsNumberAll patterns, offset
            // by the case's IsAnyResponse number.
            if (LoadsStoreAccess.EnsureLoadCase(SelectedLoadPattern + 1).Type == 2)
            {
                int IsAnyResponseNO = LoadsStoreAccess.EnsureLoadCase(SelectedLoadPattern + 1).IsAnyResponse;
                PatternS = Globals.PatternsNumberAll + IsAnyResponseNO;
            }

            // For type-0 cases the result slot is worked out from the pattern named by the case
            // and from the direction counts of the patterns before it.
            if (LoadsStoreAccess.EnsureLoadCase(SelectedLoadPattern + 1).Type == 0)
            {
                // Stays 1 when no pattern name matches AnyLoadPattern.
                int thePattern = 1;
                int NoOfSeismicPatterns = 0;

                for (int pcon = 1; pcon <= Loads.Number; pcon++)
                {
                    if (LoadsStoreAccess.EnsureLoadCase(SelectedLoadPattern + 1).AnyLoadPattern == LoadsStoreAccess.EnsureLoadPattern(pcon).Name) thePattern = pcon;
                    // This counts patterns whose type is not "Seismic"; the count is used only as
                    // the base offset for a seismic pattern.
                    if (LoadsStoreAccess.EnsureLoadPattern(pcon).Type != "Seismic") NoOfSeismicPatterns += 1;
                }

                int ForDirections;
                int ForPaterns;
                int ForPatern;

                // Starts at 1 and is capped at the pattern's direction count, so a pattern with
                // DirNum 0 gives ForDirections 0.
                ForDirections = ModificationDFPandM;
                if (ForDirections > LoadsStoreAccess.EnsureLoadPattern(thePattern).Asce.DirNum) ForDirections = LoadsStoreAccess.EnsureLoadPattern(thePattern).Asce.DirNum;

                ForPaterns = 0;
                if (LoadsStoreAccess.EnsureLoadPattern(thePattern).Type != "Seismic")
                {
                    // For a non-seismic pattern, the offset is the sum of DirNum over the earlier
                    // non-seismic patterns.
                    for (int ppat = 1; ppat <= thePattern - 1; ++ppat)
                        if (LoadsStoreAccess.EnsureLoadPattern(ppat).Type != "Seismic")
                            ForPaterns += LoadsStoreAccess.EnsureLoadPattern(ppat).Asce.DirNum;
                }

                if (LoadsStoreAccess.EnsureLoadPattern(thePattern).Type == "Seismic")
                {
                    // For a seismic pattern, the offset is that non-seismic count plus the DirNum
                    // of the earlier seismic patterns.
                    ForPaterns = NoOfSeismicPatterns;
                    for (int hcon = 1; hcon <= thePattern - 1; hcon++)
                        if (LoadsStoreAccess.EnsureLoadPattern(hcon).Type == "Seismic")
                            ForPaterns += LoadsStoreAccess.EnsureLoadPattern(hcon).Asce.DirNum;
                }

                // Example: two earlier non-seismic patterns with DirNum 2 and 3 and ForDirections
                // 1 give 2 + 3 + 1 − 1 = 5.
                ForPatern = ForPaterns + ForDirections - 1;
                PatternS = ForPatern;
            }

            // Pattern mode copies values straight from slot PatternS, with no scaling.
            if (PatternOrCompination == 1)
            {
                for (int i = 1; i <= StructuralModelAnalysisBridge.GetFrameCount(); i++)
                {
                    int StationForFootingDesignBase = StationForFootingDesign(i);
                    FrameResultValue1D[i] = StructuralModelAnalysisBridge.FrameResults.ResultValue1[i, PatternS, StationForFootingDesignBase];
                    FrameResultValue3D[i] = StructuralModelAnalysisBridge.FrameResults.ResultValue3[i, PatternS, StationForFootingDesignBase];
                    FrameResultValue5D[i] = StructuralModelAnalysisBridge.FrameResults.ResultValue5[i, PatternS, StationForFootingDesignBase];
                }
            }
            else
            {
                // lcon counts the matched combination entries. The arrays have 40 slots with slot
                // 0 unused, so at most 39 entries fit.
                int lcon = 0;
                int[] NumberOfPattern = new int[40];
                double[] ScaleFactor = new double[40];

                for (int I = 1, loopTo = LoadsStoreAccess.EnsureLoadCombination(SelectedLoadCompination + 1).NumberRow; I <= loopTo; I++)
                {
                    int Num = 0;
                    // Num counts the type-1 cases up to and including case i, so the stored number
                    // skips them. Example: with case 1 type 0, case 2 type 1 and case 3 type 0,
                    // case 3 maps to 3 − 1 = 2.
                    for (int i = 1; i <= LoadsCase.Number; i++)
                    {
                        if (LoadsStoreAccess.EnsureLoadCase(i).Type == 1) Num += 1;
                        // A combination row matches every case with the same name, so duplicate
                        // case names add more than one entry.
                        if (LoadsStoreAccess.EnsureLoadCase(i).Name == LoadsStoreAccess.EnsureLoadCombination(SelectedLoadCompination + 1).LoadName[I])
                        {
                            lcon += 1;
                            NumberOfPattern[lcon] = i - Num;
                            ScaleFactor[lcon] = LoadsStoreAccess.EnsureLoadCombination(SelectedLoadCompination + 1).ScaleFactor[I];
                            if (LoadsStoreAccess.EnsureLoadCase(i).Type == 2 & ModificationDForLF == 1) ScaleFactor[lcon] *= -1;
                        }
                    }
                }

                // lcon is passed by reference, so the summation loop below uses whatever count
                // this call leaves.
                AnalysisModel.TcGuiRedirect(SelectedLoadCompination + 1, 0, ModificationDForLF, ref lcon, NumberOfPattern, null, ScaleFactor);

                for (int i = 1; i <= StructuralModelAnalysisBridge.GetFrameCount(); i++)
                {
                    int StationForFootingDesignBase = StationForFootingDesign(i);
                    for (int StepNumber = 1; StepNumber <= lcon; StepNumber++)
                    {
                        // Unlike the pattern path, this index is one less than the stored pattern
                        // number.
                        int CaseNo = NumberOfPattern[StepNumber] - 1;

                        // Linear superposition: each component adds factor × case result. Example:
                        // 1.2 × 100 + 1.6 × 50 = 200.
                        FrameResultValue1D[i] = FrameResultValue1D[i] + ScaleFactor[StepNumber] * StructuralModelAnalysisBridge.FrameResults.ResultValue1[i, CaseNo, StationForFootingDesignBase];
                        FrameResultValue3D[i] = FrameResultValue3D[i] + ScaleFactor[StepNumber] * StructuralModelAnalysisBridge.FrameResults.ResultValue3[i, CaseNo, StationForFootingDesignBase];
                        FrameResultValue5D[i] = FrameResultValue5D[i] + ScaleFactor[StepNumber] * StructuralModelAnalysisBridge.FrameResults.ResultValue5[i, CaseNo, StationForFootingDesignBase];
                    }
                }
            }
        }

        /// <summary>
        /// Reports whether footing design has usable frame results: the analysis flag is set, all
        /// three result arrays exist, and the first array has at least one frame past the unused
        /// slot 0 plus non-empty case and station dimensions. Any exception while reading counts as
        /// no results.
        /// </summary>
        public static bool HasFootingAnalysisResults()
        {
            if (Myglobals.IfAnalysis != 1)
                return false;

            try
            {
                FrameAnalysisResultsCache results = StructuralModelAnalysisBridge.FrameResults;
                return results != null
                    && results.ResultValue1 != null
                    && results.ResultValue3 != null
                    && results.ResultValue5 != null
                    && results.ResultValue1.GetLength(0) > 1
                    && results.ResultValue1.GetLength(1) > 0
                    && results.ResultValue1.GetLength(2) > 0;
            }
            catch
            {
                return false;
            }
        }

        public static void WarnFootingAnalysisRequired()
        {
            // Shows the same warning in English, Arabic and Russian; UiLang decides which text
            // appears.
            UiLang.MsgWarn(
                "The footing designer opens only when analysis results are available. Run analysis first.",
                "لا يُفتح مصمم الأساسات إلا إذا كانت نتائج التحليل موجودة. نفّذ التحليل أولاً.",
                "Проектирование фундамента открывается только при наличии результатов анализа. Сначала выполните анализ.");
        }

        /// <summary>
        /// Returns the last values stored by CalculateLoadComponations for one frame. The outputs
        /// are zeroed first, so a false result always leaves all three at 0.
        /// </summary>
        public static bool TryGetCombinedFrameForces(int frameIndex, out double axial, out double moment3, out double moment2)
        {
            axial = 0;
            moment3 = 0;
            moment2 = 0;

            if (FrameResultValue1D == null || FrameResultValue3D == null || FrameResultValue5D == null)
                return false;

            // A valid frame index runs from 1 up to one less than the length of every array; slot
            // 0 is never returned.
            if (frameIndex < 1 || frameIndex >= FrameResultValue1D.Length || frameIndex >= FrameResultValue3D.Length
                || frameIndex >= FrameResultValue5D.Length)
                return false;

            axial = FrameResultValue1D[frameIndex];
            moment3 = FrameResultValue3D[frameIndex];
            moment2 = FrameResultValue5D[frameIndex];
            return true;
        }

        /// <summary>
        /// Picks the column frame at a joint. Only frames whose ends are within 0.02 of each other
        /// in plan count. Each candidate scores its height difference, plus 1000 when its far end
        /// lies above the joint, so an upward frame beats any downward one.
        /// </summary>
        public static int FindColumnFrame(int joint)
        {
            // A zero or negative joint number gives 0 at once.
            if (joint <= 0)
                return 0;

            int bestFrame = 0;
            // Starting at −1 lets even a zero-length vertical frame with score 0 be chosen.
            double bestScore = -1;
            int connectionCount = StructuralModelAnalysisBridge.GetBeamConnectionCount(joint);
            for (int c = 1; c <= connectionCount; c++)
            {
                int frame = StructuralModelAnalysisBridge.GetConnectedFrameIndex(joint, c);
                if (frame <= 0) continue;

                int jI = StructuralModelAnalysisBridge.GetFrameFirstJoint(frame);
                int jJ = StructuralModelAnalysisBridge.GetFrameSecondJoint(frame);
                if (jI <= 0 || jJ <= 0) continue;

                double dx = StructuralModelAnalysisBridge.GetX(jI) - StructuralModelAnalysisBridge.GetX(jJ);
                double dy = StructuralModelAnalysisBridge.GetY(jI) - StructuralModelAnalysisBridge.GetY(jJ);
                double dz = StructuralModelAnalysisBridge.GetZ(jI) - StructuralModelAnalysisBridge.GetZ(jJ);

                // Compares the squared plan offset with 0.0004, so the plan distance is at most
                // 0.02.
                if (dx * dx + dy * dy > 0.0004)
                    continue;

                double score = Math.Abs(dz);
                int other = jI == joint ? jJ : jI;
                // Example: a frame rising 3 scores 1003 and a frame falling 4 scores 4, so the
                // rising frame wins.
                if (other > 0 && StructuralModelAnalysisBridge.GetZ(other) > StructuralModelAnalysisBridge.GetZ(joint))
                    score += 1000;

                if (score > bestScore)
                {
                    bestScore = score;
                    bestFrame = frame;
                }
            }

            // When no frame passes the plan test, the first connected frame is returned, whatever
            // its direction; that can still be 0.
            return bestFrame > 0 ? bestFrame : StructuralModelAnalysisBridge.GetConnectedFrameIndex(joint, 1);
        }

        /// <summary>
        /// Uses the footing's stored thickness when its index fits inside FootingHF; otherwise it
        /// falls back to the shared HF value.
        /// </summary>
        public static bool ApplyGeometryToModel(int footingIndex, double lengthL, double widthB)
        {
            double thicknessH = FootingHF != null && footingIndex < FootingHF.Length
                ? FootingHF[footingIndex]
                : HF;
            return ApplyGeometryToModel(footingIndex, lengthL, widthB, thicknessH);
        }

        /// <summary>
        /// Resizes the footing's shell to a length × width rectangle centred on its joint and
        /// turned with the column's rotation, then assigns a matching foundation section. Returns
        /// false, with nothing changed, when the index, shell, joint or size checks fail. This
        /// method does not touch the analysis flags; MarkAnalysisStaleAfterGeometryChange clears
        /// those.
        /// </summary>
        public static bool ApplyGeometryToModel(int footingIndex, double lengthL, double widthB, double thicknessH)
        {
            if (footingIndex < 1 || footingIndex > FootingNumber)
                return false;

            int shell = FootingInShell[footingIndex];
            int joint = JointInFooting[footingIndex];
            if (shell < 1 || shell > StructuralModelAnalysisBridge.GetShellCount() || joint < 1)
                return false;

            // Either plan dimension must be over 0.05.
            if (lengthL <= 0.05 || widthB <= 0.05)
                return false;

            double cx = StructuralModelAnalysisBridge.GetX(joint);
            double cy = StructuralModelAnalysisBridge.GetY(joint);
            double cz = StructuralModelAnalysisBridge.GetZ(joint);

            // The column's rotation angle is in degrees and is turned into radians; with no column
            // the footing stays unrotated.
            int colFrame = FindColumnFrame(joint);
            double angle = 0;
            if (colFrame > 0)
                angle = StructuralModelAnalysisBridge.GetFrameRotateAngle(colFrame) * Math.PI / 180.0;

            // The corners go into the shared temporary point buffers, which are overwritten here;
            // a failed allocation aborts before any coordinate is changed.
            if (!LegacyPointTempAllocator.EnsureCapacity(4))
                return false;
            Myglobals.PointNumbersTemp = 4;

            // Example at angle 0 with L = 2 and W = 1: the formulas send A to (cx−1, cy−0.5), B to
            // (cx+1, cy−0.5), D to (cx+1, cy+0.5) and E to (cx−1, cy+0.5), so local Y comes out
            // flipped.
            double halfL = lengthL / 2;
            double halfW = widthB / 2;

            // Local corners in footing plan (X along L, Y along B).
            double ax = -halfL, ay = halfW;
            double bx = halfL, by = halfW;
            double dx = halfL, dy = -halfW;
            double ex = -halfL, ey = -halfW;

            // Rotate local A,B,D,E to global (vs,xs -> x=cx+vs*cos+xs*sin, y=cy+vs*sin-xs*cos).
            Myglobals.PointXTemp[1] = cx + ax * Math.Cos(angle) + ay * Math.Sin(angle);
            Myglobals.PointYTemp[1] = cy + ax * Math.Sin(angle) - ay * Math.Cos(angle);
            Myglobals.PointXTemp[2] = cx + bx * Math.Cos(angle) + by * Math.Sin(angle);
            Myglobals.PointYTemp[2] = cy + bx * Math.Sin(angle) - by * Math.Cos(angle);
            Myglobals.PointXTemp[3] = cx + dx * Math.Cos(angle) + dy * Math.Sin(angle);
            Myglobals.PointYTemp[3] = cy + dx * Math.Sin(angle) - dy * Math.Cos(angle);
            Myglobals.PointXTemp[4] = cx + ex * Math.Cos(angle) + ey * Math.Sin(angle);
            Myglobals.PointYTemp[4] = cy + ex * Math.Sin(angle) - ey * Math.Cos(angle);

            // Every corner keeps the joint's elevation, so the footing stays flat.
            Myglobals.PointZTemp[1] = cz;
            Myglobals.PointZTemp[2] = cz;
            Myglobals.PointZTemp[3] = cz;
            Myglobals.PointZTemp[4] = cz;

            // Shell joints take the corners in order A, B, D, E. A shell with fewer than four
            // points only gets its first corners, and extra points past four are left as they are.
            int points = StructuralModelAnalysisBridge.GetShellPointNumbers(shell);
            for (int i = 1; i <= points && i <= 4; i++)
            {
                int jtNo = StructuralModelAnalysisBridge.GetShellJointNo(shell, i);
                StructuralModelAnalysisBridge.SetCoordinates(jtNo, Myglobals.PointXTemp[i], Myglobals.PointYTemp[i], Myglobals.PointZTemp[i]);
            }
            try
            {
                // A failure while recalculating shell properties is ignored, and the section
                // assignment still runs.
                AmsDraw.CalculatePropertiesShell(shell);
            }
            catch
            {
            }

            AssignDesignedFoundationSection(shell, lengthL, widthB, thicknessH);

            return true;
        }

        /// <summary>
        /// Makes the shell use a foundation section with these exact dimensions, reusing a matching
        /// one or creating it. When that is not possible, it stores the thickness as a per-shell
        /// override instead.
        /// </summary>
        public static void AssignDesignedFoundationSection(int shell, double lengthL, double widthB, double thicknessH)
        {
            if (shell < 1)
                return;

            // Shells not modelled as foundations, or a non-positive thickness, skip section
            // matching; a positive thickness is still recorded as an override.
            if (thicknessH <= 0 || !DROWcls.ShellIsFoundationModeling(shell))
            {
                if (thicknessH > 0)
                    StructuralModelAnalysisBridge.SetShellFootingThicknessOverride(shell, thicknessH);
                return;
            }

            int preferredSection = StructuralModelAnalysisBridge.GetShellSection(shell);
            // If the current section is not found, sourceFooting stays without a value, and
            // matching then checks only type and dimensions.
            FootingStoreAccess.TryGetFooting(preferredSection, out StructuralFooting sourceFooting);

            int targetSection = FindMatchingFoundationSection(preferredSection, sourceFooting, thicknessH, lengthL, widthB);
            if (targetSection < 1)
                targetSection = CreateFoundationSection(sourceFooting, thicknessH, lengthL, widthB);

            if (targetSection < 1)
            {
                StructuralModelAnalysisBridge.SetShellFootingThicknessOverride(shell, thicknessH);
                return;
            }

            if (preferredSection != targetSection)
                StructuralModelAnalysisBridge.SetShellSection(shell, targetSection);
            // The override is cleared because the assigned section now carries the thickness.
            // Commit failures are ignored.
            StructuralModelAnalysisBridge.SetShellFootingThicknessOverride(shell, 0);
            try
            {
                StructuralModelMutationService.CommitShell(shell);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Checks the shell's current section first, then scans all other sections in index order
        /// and returns the first match. Returns 0 when none matches.
        /// </summary>
        private static int FindMatchingFoundationSection(
            int preferred,
            StructuralFooting source,
            double thicknessH,
            double lengthL,
            double widthB)
        {
            int numberOfFootings = Footing.Number;
            if (preferred > 0 && preferred <= numberOfFootings
                && FootingStoreAccess.TryGetFooting(preferred, out var preferredFooting)
                && FoundationSectionMatches(preferredFooting, source, thicknessH, lengthL, widthB))
                return preferred;

            for (int i = 1; i <= numberOfFootings; i++)
            {
                if (i == preferred)
                    continue;
                if (!FootingStoreAccess.TryGetFooting(i, out var footing) || footing == null)
                    continue;
                if (FoundationSectionMatches(footing, source, thicknessH, lengthL, widthB))
                    return i;
            }

            return 0;
        }

        /// <summary>
        /// A candidate matches when its modelling type is 5 and its thickness, length and width are
        /// each within 0.001. With a source footing, it must also share the materials, type, base
        /// level and soil and have equal modifiers.
        /// </summary>
        private static bool FoundationSectionMatches(
            StructuralFooting candidate,
            StructuralFooting source,
            double thicknessH,
            double lengthL,
            double widthB)
        {
            if (candidate == null)
                return false;
            if (FootingModelingType(candidate) != 5)
                return false;
            if (!NearMetres(candidate.Thickness, thicknessH))
                return false;
            if (!NearMetres(candidate.Length, lengthL) || !NearMetres(candidate.Width, widthB))
                return false;
            if (source == null)
                return true;

            if (candidate.MaterialIndex != source.MaterialIndex)
                return false;
            if (candidate.Material2Index != source.Material2Index)
                return false;
            if (candidate.ProType != source.ProType)
                return false;
            if (candidate.BaseLevelType != source.BaseLevelType)
                return false;
            if (!NearMetres(candidate.BaseLevel, source.BaseLevel))
                return false;
            if (!SameSoilProperties(candidate.SoilIndex, source.SoilIndex))
                return false;
            if (!SameFootingModifiers(candidate.Modifiers, source.Modifiers))
                return false;
            return true;
        }

        /// <summary>
        /// Appends a new type-5 foundation section and returns its index. The index is one past the
        /// larger of Footing.Number and the model's list count; for example Number 3 and Count 5
        /// give 6. Numberd is raised to at least that index as well.
        /// </summary>
        private static int CreateFoundationSection(StructuralFooting source, double thicknessH, double lengthL, double widthB)
        {
            var footings = StructuralModelStore.Instance.Model.Footings;
            int nextIndex = Math.Max(Footing.Number, footings.Count) + 1;
            Footing.Number = nextIndex;
            if (Footing.Numberd < nextIndex)
                Footing.Numberd = nextIndex;

            StructuralFooting footing = FootingStoreAccess.EnsureFooting(nextIndex);

            if (source != null)
            {
                footing.MaterialIndex = source.MaterialIndex;
                footing.Material2Index = source.Material2Index;
                footing.ProType = source.ProType;
                footing.SoilIndex = source.SoilIndex;
                footing.BaseLevel = source.BaseLevel;
                footing.BaseLevelType = source.BaseLevelType;
                CopyFootingModifiers(source.Modifiers, footing.Modifiers);
            }
            else
            {
                // Without a source section, the defaults are material 1, secondary material 1,
                // ProType 1 and base level −1.5.
                footing.MaterialIndex = 1;
                footing.Material2Index = 1;
                footing.ProType = 1;
                footing.BaseLevel = -1.5;
                footing.BaseLevelType = 1;
            }

            // Type 5 makes the new section pass FoundationSectionMatches on the next lookup.
            footing.MType = 5;
            footing.Thickness = thicknessH;
            footing.Length = lengthL;
            footing.Width = widthB;
            footing.Name = NextFoundationSectionName(source?.Name, thicknessH);
            footing.Index = nextIndex;
            // The draft is synced and the store is marked changed after all fields are set.
            footing.CopyLiveToDraft();
            FootingStoreAccess.MarkDirty();
            return nextIndex;
        }

        /// <summary>
        /// Builds a unique section name from the source name, or "Foundation", plus the thickness
        /// with up to three decimals. Example: "Foundation" with 0.6 gives "Foundation 0.6". A name
        /// that already ends in " 0.6" is kept as it is.
        /// </summary>
        private static string NextFoundationSectionName(string sourceName, double thicknessH)
        {
            string baseName = string.IsNullOrWhiteSpace(sourceName) ? "Foundation" : sourceName.Trim();
            string suffix = thicknessH.ToString("0.###", CultureInfo.InvariantCulture);
            string candidate = baseName.EndsWith(" " + suffix, StringComparison.Ordinal)
                ? baseName
                : baseName + " " + suffix;

            if (!FoundationSectionNameTaken(candidate))
                return candidate;

            // Numbered variants are tried, such as "Foundation 0.6 2" and "Foundation 0.6 3", up
            // to 9999.
            for (int attempt = 2; attempt < 10000; attempt++)
            {
                string ranked = candidate + " " + attempt.ToString(CultureInfo.InvariantCulture);
                if (!FoundationSectionNameTaken(ranked))
                    return ranked;
            }

            // This last fallback is not checked against the existing names.
            return candidate + " " + (Footing.Number + 1).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The comparison is ordinal and case-sensitive, and it skips indexes that have no stored
        /// footing.
        /// </summary>
        private static bool FoundationSectionNameTaken(string name)
        {
            for (int i = 1; i <= Footing.Number; i++)
            {
                if (!FootingStoreAccess.TryGetFooting(i, out var f) || f == null)
                    continue;
                if (string.Equals(f.Name, name, StringComparison.Ordinal))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Uses the live MType, and the draft's MType only when the live value is zero or negative;
        /// a null footing gives 0.
        /// </summary>
        private static int FootingModelingType(StructuralFooting footing)
        {
            if (footing == null)
                return 0;
            int mtype = footing.MType;
            if (mtype <= 0 && footing.Draft != null)
                mtype = footing.Draft.MType;
            return mtype;
        }

        /// <summary>
        /// Absolute tolerance of 0.001.
        /// </summary>
        private static bool NearMetres(double a, double b)
        {
            return Math.Abs(a - b) <= 0.001;
        }

        /// <summary>
        /// Equal indexes always match. Otherwise both soils must exist and agree on every listed
        /// property within NearValue's tolerance, with Type compared exactly.
        /// </summary>
        private static bool SameSoilProperties(int indexA, int indexB)
        {
            if (indexA == indexB)
                return true;

            bool hasA = SoilStoreAccess.TryGetSoil(indexA, out var soilA) && soilA != null;
            bool hasB = SoilStoreAccess.TryGetSoil(indexB, out var soilB) && soilB != null;
            if (!hasA || !hasB)
                return false;

            return NearValue(soilA.WeightPerVolume, soilB.WeightPerVolume)
                && NearValue(soilA.MassPerVolume, soilB.MassPerVolume)
                && NearValue(soilA.Capacity, soilB.Capacity)
                && NearValue(soilA.EModule, soilB.EModule)
                && NearValue(soilA.GModule, soilB.GModule)
                && NearValue(soilA.HStiff, soilB.HStiff)
                && NearValue(soilA.e0, soilB.e0)
                && NearValue(soilA.Cc, soilB.Cc)
                && NearValue(soilA.Cr, soilB.Cr)
                && NearValue(soilA.VS, soilB.VS)
                && NearValue(soilA.A, soilB.A)
                && soilA.Type == soilB.Type;
        }

        /// <summary>
        /// Two null modifier sets are equal; one null and one non-null are not.
        /// </summary>
        private static bool SameFootingModifiers(StructuralFootingModifiers a, StructuralFootingModifiers b)
        {
            if (a == null && b == null)
                return true;
            if (a == null || b == null)
                return false;

            return NearValue(a.F11, b.F11)
                && NearValue(a.F22, b.F22)
                && NearValue(a.F12, b.F12)
                && NearValue(a.M11, b.M11)
                && NearValue(a.M22, b.M22)
                && NearValue(a.M12, b.M12)
                && NearValue(a.V13, b.V13)
                && NearValue(a.V23, b.V23)
                && NearValue(a.Mass, b.Mass)
                && NearValue(a.Weight, b.Weight);
        }

        /// <summary>
        /// Does nothing when either side is null.
        /// </summary>
        private static void CopyFootingModifiers(StructuralFootingModifiers source, StructuralFootingModifiers target)
        {
            if (source == null || target == null)
                return;

            target.F11 = source.F11;
            target.F22 = source.F22;
            target.F12 = source.F12;
            target.M11 = source.M11;
            target.M22 = source.M22;
            target.M12 = source.M12;
            target.V13 = source.V13;
            target.V23 = source.V23;
            target.Mass = source.Mass;
            target.Weight = source.Weight;
        }

        /// <summary>
        /// Relative tolerance of 1e-6, with the scale held at no less than 1, so values under 1 use
        /// an absolute 1e-6. Example: 2000 and 2000.001 have scale 2000, tolerance 0.002, and
        /// match.
        /// </summary>
        private static bool NearValue(double a, double b)
        {
            double scale = Math.Max(1.0, Math.Max(Math.Abs(a), Math.Abs(b)));
            return Math.Abs(a - b) <= 1e-6 * scale;
        }

        /// <summary>
        /// Clearing IfAnalysis makes HasFootingAnalysisResults return false and
        /// CalculateLoadComponations return early until analysis runs again.
        /// </summary>
        public static void MarkAnalysisStaleAfterGeometryChange()
        {
            Myglobals.IfAnalysis = 0;
            Myglobals.IfDesign = 0;
            Myglobals.TheFileIsChanged = 1;
        }

        /// <summary>
        /// Turns a stored material reference into a material number, in three steps. First, a
        /// direct index whose material has the expected type. Next, the stored value used as a
        /// position in the filtered list, where slot 0 holds a 0 placeholder. Last, the first entry
        /// in the list. Returns 0 when the list has none. Example: list [0, 4, 7], stored 2
        /// pointing at a material of the wrong type, gives 7.
        /// </summary>
        private static int ResolveFootingMaterialId(int storedIndex, System.Collections.Generic.List<int> filteredWithLeadingZero, int expectedMType)
        {
            if (storedIndex >= 1 && storedIndex <= Material.Number)
            {
                try
                {
                    StructuralMaterial mat = MaterialStoreAccess.EnsureMaterial(storedIndex);
                    if (mat != null && mat.MType == expectedMType)
                        return storedIndex;
                }
                catch
                {
                }
            }

            if (filteredWithLeadingZero != null && storedIndex >= 0 && storedIndex < filteredWithLeadingZero.Count)
            {
                int mapped = filteredWithLeadingZero[storedIndex];
                if (mapped > 0)
                    return mapped;
            }

            if (filteredWithLeadingZero != null)
            {
                for (int i = 1; i < filteredWithLeadingZero.Count; i++)
                {
                    if (filteredWithLeadingZero[i] > 0)
                        return filteredWithLeadingZero[i];
                }
            }

            return 0;
        }

        /// <summary>
        /// Loads the shared design inputs for one footing: column size, combined forces, soil,
        /// materials and geometry. The forces come from the arrays filled by
        /// CalculateLoadComponations.
        /// </summary>
        public static void GetBasicDataValues(int theFooting)
        {
            var mainForm = MainForm.TryGetMainForm();
            int jointInFooting = JointInFooting[theFooting];
            int frame1 = FindColumnFrame(jointInFooting);
            if (frame1 < 1)
                frame1 = StructuralModelAnalysisBridge.GetConnectedFrameIndex(jointInFooting, 1);
            int column1Sec = StructuralModelAnalysisBridge.GetFrameSection(frame1);

            // The column's B and D become bC and lC; a missing section gives 0.
            bC = SectionStoreAccess.TryGetSection(column1Sec, out var column1) && column1 != null ? column1.B : 0;
            lC = SectionStoreAccess.TryGetSection(column1Sec, out var column1b) && column1b != null ? column1b.D : 0;

            // Only FrameResultValue1D is range-checked, because CalculateLoadComponations
            // allocates all three arrays together with the same length.
            if (FrameResultValue1D != null && frame1 > 0 && frame1 < FrameResultValue1D.Length)
            {
                // Each force is divided by 10000 and rounded to three decimals.
                P = Math.Round(FrameResultValue1D[frame1] / 10000.0, 3);
                Moment3 = Math.Round(FrameResultValue3D[frame1] / 10000.0, 3);
                Moment2 = Math.Round(FrameResultValue5D[frame1] / 10000.0, 3);
            }
            else
            {
                P = 0;
                Moment3 = 0;
                Moment2 = 0;
            }

            int footingSection = StructuralModelAnalysisBridge.GetShellSection(FootingInShell[theFooting]);

            int soil = 0;
            int concreteMat = 0;
            int rebarMat = 0;
            // Reset so that a footing with no section gets depth 0.
            DF = 0;
            {
                var filteredFc = new System.Collections.Generic.List<int>();
                var filteredSt = new System.Collections.Generic.List<int>();
                // Slot 0 holds a placeholder, so list positions line up with
                // ResolveFootingMaterialId's position lookup.
                filteredFc.Add(0);
                filteredSt.Add(0);
                for (int u = 1; u <= Material.Number; u++)
                {
                    if (MaterialStoreAccess.EnsureMaterial(u).MType == 0)
                        filteredSt.Add(u);
                    if (MaterialStoreAccess.EnsureMaterial(u).MType == 1)
                        filteredFc.Add(u);
                }

                if (FootingStoreAccess.TryGetFooting(footingSection, out StructuralFooting fo) && fo != null)
                {
                    soil = fo.SoilIndex;
                    concreteMat = ResolveFootingMaterialId(fo.MaterialIndex, filteredFc, 1);
                    rebarMat = ResolveFootingMaterialId(fo.Material2Index, filteredSt, 0);
                    DF = fo.BaseLevel;
                }
            }

            double soilCapacity = 0;
            double soilWpv = 0;
            // The soil statics are only assigned when the soil is found; otherwise they keep
            // whatever values they held before.
            if (SoilStoreAccess.TryGetSoil(soil, out StructuralSoil so) && so != null)
            {
                soilCapacity = so.Capacity;
                SoilHStiff = so.HStiff;
                SoilEModule = so.EModule;
                SoilVS = so.VS;
                SoilA = so.A;
                e0 = so.e0;
                Cc = so.Cc;
                // The shear modulus is multiplied by 1e6, and the elastic modulus below gets the
                // same factor.
                SoilG = so.GModule * 1e6;
                SoilType = so.Type;
                soilWpv = so.WeightPerVolume;
            }

            double concreteFc = MaterialStoreAccess.TryGetMaterial(concreteMat, out var mat0) && mat0 != null ? mat0.fc : 0;
            double rebarFy = MaterialStoreAccess.TryGetMaterial(rebarMat, out var mat1) && mat1 != null ? mat1.MinYeildFy : 0;
            double materialWpv = MaterialStoreAccess.TryGetMaterial(concreteMat, out var mat2b) && mat2b != null ? mat2b.WperV : 0;

            // Capacity and unit weights are divided by 10, and strengths are multiplied by 10.
            qa = soilCapacity / 10.0;
            f0c = concreteFc * 10.0;
            fy = rebarFy * 10.0;

            // The base level is negated into a positive depth; for example, −1.5 becomes 1.5.
            DF = -DF;

            gamaC = materialWpv / 10.0;
            gamaS = soilWpv / 10.0;

            BF = FootingBF[theFooting];
            LF = FootingLF[theFooting];
            dF = FootingdF[theFooting];
            HF = FootingHF[theFooting];

            // A zero thickness is replaced by the shell's effective thickness, and a positive
            // result is written back to FootingHF.
            if (HF <= 1e-9 && FootingInShell != null && theFooting > 0 && theFooting < FootingInShell.Length)
            {
                HF = StructuralModelAnalysisBridge.EffectiveFootingThickness(FootingInShell[theFooting]);
                if (HF > 1e-9)
                    FootingHF[theFooting] = HF;
            }

            // With no effective depth, 0.05 is taken off the thickness; for example, HF 0.6 gives
            // dF 0.55, which is cached in FootingdF.
            if (dF <= 1e-9 && HF > 0.05)
            {
                dF = HF - 0.05;
                FootingdF[theFooting] = dF;
            }

            N1 = FootingN1[theFooting];
            N2 = FootingN2[theFooting];
            D1 = FootingD1[theFooting];
            D2 = FootingD2[theFooting];

            MaterialE = (MaterialStoreAccess.TryGetMaterial(concreteMat, out var mat1b) && mat1b != null ? mat1b.Elastisity : 0) * 1e6;
            MaterialVS = MaterialStoreAccess.TryGetMaterial(concreteMat, out var mat01b) && mat01b != null ? mat01b.PoissonRatio : 0;
        }
    }
}
