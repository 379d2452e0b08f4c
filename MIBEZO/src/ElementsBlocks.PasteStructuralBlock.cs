/*
 * Reads a saved block file line by line through one StreamReader and merges its contents into the
 * live structural model, shifted so the stored base point lands on (endX, endY, endZ). The stream
 * is read in a fixed order: base point, joint coordinates, joint assignment records, frames,
 * shells, arch wall shells, frame sections, frame section indices, slab, wall and footing
 * properties, shell property indices, arch wall sections, arch shell section indices, then an
 * optional extension. Every branch must therefore read or skip exactly its own lines. File-local
 * indices become model slots through map arrays, and an existing property record is reused when
 * all its values match. At the end joint connections are rebuilt, the model is flagged as changed
 * and the views are refreshed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace MIBEZO
{
    /// <summary>
    /// Paste-block placement: reads a saved block file (joints, frames, shells,
    /// arch wall shells and their sections) and adds it to the model, moved so that
    /// the block's base point lands on the given end point.
    /// </summary>
    public partial class ElementsBlocks
    {
        /// <summary>
        /// When theName is blank the fixed FileToCopy entry is read and no grouping is applied.
        /// Otherwise the named block is read and, if grouping is on, one new group number is taken
        /// before any element is created. If the resolved file does not exist the method returns
        /// before the model is touched; the hala parameter is not read in this body.
        /// </summary>
        public static void PasteBlock(int hala, double endX, double endY, double endZ, string theName)
        {
            // draw is used twice: for shell mesh lines and mesh joints in the shell remap loop,
            // and for the 2D, elevation and 3D renders on the full refresh path at the end.
            DROWcls draw = new DROWcls();
            // frm is cast to MainForm at the end, on both refresh paths, to rebuild the temp files
            // after the paste.
            Form frm = MainForm.TryGetMainForm();
            // From here on NumberOfJoints counts newly created sections, not joints.
            // ORIGINIALNumberOfJoints holds the section count and later the slab count, and
            // ORIGINIALNumberOfFrames holds the wall count, so read these variables by their use,
            // not their names.
            int NumberOfJoints = 0;
            int NumberOfShells = 0;
            int NumberOfSlabs = 0;
            int NumberOfWalls = 0;
            int NumberOfFootings = 0;
            int NumberOfSections = 0;
            int NumberOfArchSectionsNew = 0;
            int ORIGINIALNumberOfJoints = 0;
            int ORIGINIALNumberOfFrames = 0;
            int ORIGINIALNumberOfShells = 0;
            int NumberOfArchwshells = 0;
            // Directory.GetParent on a path that ends in a separator returns that path without the
            // separator. filetoread is therefore the full path of the FileToCopy entry in the
            // Blocks folder, and File.Exists later requires that entry to be a file.
            string filetoread = Convert.ToString(Directory.GetParent(Myglobals.theApplicationData + "/Blocks/FileToCopy/"));
            int iii = 0;
            // iii is 1 when no block name is given and 0 otherwise. The frame, shell and arch
            // shell loops apply the group number only when iii is 0 and Myglobals.Groupelements is
            // 1, and iii is also passed to the extension reader.
            if (string.IsNullOrWhiteSpace(theName)) iii = 1;
            if (iii == 0)
            {
                filetoread = Convert.ToString(Directory.GetParent(Myglobals.theApplicationData + "/Blocks/" + theName + "/"));
                // The group counter is raised once per paste, before anything is read, so every
                // grouped element of this paste carries the same new number.
                if (Myglobals.Groupelements == 1) Groups.Number = Groups.Number + 1;
            }
            // Both an empty path and a missing file end the paste with no model change and no
            // redraw.
            if (string.IsNullOrEmpty(filetoread) || !File.Exists(filetoread)) return;
            StreamReader n = new StreamReader(filetoread);
            // The first three lines are the base point the block was saved with; only its
            // difference to the end point is used.
            double xstart = Convert.ToDouble(n.ReadLine());
            double ystart = Convert.ToDouble(n.ReadLine());
            double zstart = Convert.ToDouble(n.ReadLine());
            int r = 0;
            int FIRSTJOINT = 0, SECONDJOINT = 0, TEMP = 0;
            // r is the joint count. The coordinate arrays and MapPart are sized r + 1 and used
            // from index 1, so slot 0 is never filled.
            r = Convert.ToInt32(n.ReadLine());
            double[] dX = new double[r + 1];
            double[] dY = new double[r + 1];
            double[] dZ = new double[r + 1];
            // MapPart[i] receives the model joint number for file joint i. Frame ends and the
            // shell records are translated through it, so it must be complete before the frame
            // section is read.
            int[] MapPart = new int[r + 1];
            // All r coordinate triples come first in the file. The per-joint assignment records
            // follow them and are consumed one per joint in the find-or-create loop below.
            for (int Jl = 1; Jl <= r; Jl++)
            {
                dX[Jl] = Convert.ToDouble(n.ReadLine());
                dY[Jl] = Convert.ToDouble(n.ReadLine());
                dZ[Jl] = Convert.ToDouble(n.ReadLine());
            }
            // The offset is end point minus base point. For example, base (1, 2, 0) and end (5, 2,
            // 3) give an offset of (4, 0, 3), so a block joint at (1, 2, 0) is placed at (5, 2, 3)
            // and one at (1, 6, 0) at (5, 6, 3).
            double offX = endX - xstart;
            double offY = endY - ystart;
            double offZ = endZ - zstart;
            for (int Jl = 1; Jl <= r; Jl++)
            {
                // Shifting happens once here, so the joint search and creation below work with
                // final model coordinates.
                dX[Jl] = dX[Jl] + offX;
                dY[Jl] = dY[Jl] + offY;
                dZ[Jl] = dZ[Jl] + offZ;
            }
            // With the example offset (4, 0, 3), translateShellZ is true. A purely horizontal move
            // such as (4, 0, 0) leaves it false, so the shell records are not offset here and the
            // slab and footing DZ values are kept in the shell remap loop.
            bool translateShellZ = Math.Abs(offZ) > 0.001;
            for (int Jl = 1; Jl <= r; Jl++)
            {
                // FindOrCreateJoint returns a model joint within 0.001 of the shifted point if one
                // exists, so a block pasted against existing geometry shares the coincident joints
                // instead of duplicating them.
                int foundJoint = 0;
                bool wasCreatedJoint = false;
                // If no joint can be found or created, the reader is closed and the method
                // returns. Joints placed in earlier iterations stay in the model, and no frames,
                // shells or sections of the block are read.
                if (!MIBEZO.Core.Model.StructuralModelMutationService.FindOrCreateJoint(
                        dX[Jl], dY[Jl], dZ[Jl], out foundJoint, out wasCreatedJoint,
                        out _, out _, out _, null, 0.001))
                {
                    n.Close();
                    return;
                }
                MapPart[Jl] = foundJoint;
                // Only a newly created joint takes the block's coordinates and assignment record.
                // A reused joint keeps its own data and its record is skipped, so the stream stays
                // aligned in both cases. Both calls are given 20.
                if (wasCreatedJoint)
                {
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetCoordinates(foundJoint, dX[Jl], dY[Jl], dZ[Jl]);
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.ReadJointBlockAssignmentRecord(n, foundJoint, 20);
                }
                else MIBEZO.Core.Model.StructuralModelAnalysisBridge.SkipJointBlockAssignmentRecord(n, 20);
            }
            int RRR = 0;
            int[] MapFrame;
            // RRR is the frame count. MapFrame[i] receives the model frame slot for file frame i,
            // or 0 when that frame is skipped, and the later section pass uses RRR and MapFrame
            // again.
            RRR = Convert.ToInt32(n.ReadLine());
            MapFrame = new int[RRR + 1];
            for (int Jl = 1; Jl <= RRR; Jl++)
            {
                // Frame ends are stored as file joint indices. MapPart turns them into model
                // joints, so a frame whose ends were welded to existing joints connects to those
                // joints.
                FIRSTJOINT = Convert.ToInt32(n.ReadLine());
                SECONDJOINT = Convert.ToInt32(n.ReadLine());
                // When TryBeginFrame refuses the pair, the frame's record body is skipped so the
                // next frame starts on the right line. MapFrame stays 0, which makes the section
                // pass skip it.
                if (!MIBEZO.Core.Model.StructuralModelMutationService.TryBeginFrame(MapPart[FIRSTJOINT], MapPart[SECONDJOINT], out int NumFrames))
                {
                    SkipFrameBlockRecordBody(n);
                    MapFrame[Jl] = 0;
                    continue;
                }
                else
                {
                    // Both end joints record the new frame number before its body is read and
                    // before the frame is committed.
                    MIBEZO.Core.Model.StructuralModelMutationService.RegisterFrameConnection(MapPart[FIRSTJOINT], NumFrames);
                    MIBEZO.Core.Model.StructuralModelMutationService.RegisterFrameConnection(MapPart[SECONDJOINT], NumFrames);
                    MapFrame[Jl] = NumFrames;
                    // The single & evaluates both sides, so the grouping test has no
                    // short-circuit; the group number used is the one raised at the start of this
                    // paste.
                    if (iii == 0 & Myglobals.Groupelements == 1) MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameGroup(NumFrames, Groups.Number);
                    // The rest of the frame record is applied with the mapped end joints. The
                    // frame's section is assigned later, in the section-index pass after the block
                    // sections are merged.
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.ApplyFrameRecordBodyFromBlockFile(n, NumFrames, MapPart[FIRSTJOINT], MapPart[SECONDJOINT]);
                    // Surfaces, local axes and the commit run now and run again after the section
                    // is assigned, so each created frame is committed twice.
                    AmsDraw.MakeSurfaceFrames(NumFrames);
                    AmsDraw.CalculateFrameLocalAxis(NumFrames, 0);
                    MIBEZO.Core.Model.StructuralModelMutationService.CommitFrame(NumFrames);
                }
            }
            // NumberOfShells shell records follow. AppendShellCount grows the shell store, and the
            // loop fills slots ORIGINIALNumberOfShells + 1 up to the new count. The same range is
            // walked again later for the property remap.
            NumberOfShells = Convert.ToInt32(n.ReadLine());
            ORIGINIALNumberOfShells = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCount();
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.AppendShellCount(NumberOfShells);
            for (int Jl = ORIGINIALNumberOfShells + 1; Jl <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCount(); Jl++)
            {
                if (iii == 0 & Myglobals.Groupelements == 1) MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellGroup(Jl, Groups.Number);
                // The shell record is read with MapPart so its corner joints point at the model
                // joints placed or reused above.
                MIBEZO.Core.Model.StructuralModelAnalysisBridge.ReadShellRecordFromBlockFileExtended(n, Jl, MapPart);
                // Mesh lines are offset in place only when the vertical offset is nonzero. For
                // every pasted shell, mesh lines and mesh joints are recomputed in the remap loop
                // further down.
                if (translateShellZ)
                    OffsetShellMeshLinesInPlace(Jl, offX, offY, offZ);
            }
            // The reimport runs once, after all shell records have been read, rather than once per
            // shell.
            MIBEZO.Core.Model.LegacyModelBridge.ReimportShellsFromLegacy();

            // Arch / wall shells
            NumberOfArchwshells = Convert.ToInt32(n.ReadLine());
            // archOldCount marks the last arch shell slot before the paste. ShellArch.Number is
            // raised before filling, so every slot EnsureShellArch touches in the loop lies inside
            // the new count.
            int archOldCount = ShellArch.Number;
            ShellArch.Number = ShellArch.Number + NumberOfArchwshells;
            int iNew;
            for (int Jl = archOldCount + 1; Jl <= ShellArch.Number; Jl++)
            {
                if (iii == 0 & Myglobals.Groupelements == 1) MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(Jl).GroupIndex = Groups.Number;
                // Pasted arch shells start with Visible and Selected set to 0.
                MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(Jl).Visible = 0;
                MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(Jl).Selected = 0;
                // The stored SectionIndex is still a file-local arch wall section number. The
                // remap loop after the arch wall sections replaces it with a model slot from
                // BeforeArchWalls.
                MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(Jl).SectionIndex = Convert.ToInt32(n.ReadLine());
                MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(Jl).Inversed = Convert.ToInt32(n.ReadLine());
                MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(Jl).PointNumbers = Convert.ToInt32(n.ReadLine());
                // Points are read from index 1 up to PointNumbers. Each point gets the full
                // offset: with offset (4, 0, 3), a point saved at (0, 0, 0) is stored at (4, 0,
                // 3).
                for (iNew = 1; iNew <= MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(Jl).PointNumbers; iNew++)
                {
                    MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(Jl).PointXReal[iNew] = Convert.ToDouble(n.ReadLine()) + offX;
                    MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(Jl).PointYReal[iNew] = Convert.ToDouble(n.ReadLine()) + offY;
                    MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(Jl).PointZReal[iNew] = Convert.ToDouble(n.ReadLine()) + offZ;
                }
                // The level binding runs after all points hold their final shifted coordinates.
                MIBEZO.Classes.ArchWallLevelBinding.BindFromGeometry(MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(Jl));
            }
            // NumberOfSections section records follow. Before[i] will hold the model section slot
            // for file section i, and ORIGINIALNumberOfJoints now keeps the section count from
            // before the paste.
            NumberOfSections = Convert.ToInt32(n.ReadLine());
            ORIGINIALNumberOfJoints = Section.Number;
            int[] Before = new int[NumberOfSections + 1];
            int h;
            string __vLabel, __vDescription, __vLengthUnits, __vModel, __vEdiStd, __vDesignation;
            double __vD, __vB, __vBF, __vTF, __vBFB, __vTFB, __vTW, __vA, __vI33, __vZ33, __vAS3, __vI22, __vZ22, __vAS2, __vJ, __vX, __vY, __vS33POS, __vS33NEG, __vS22POS, __vS22NEG, __vR33, __vR22, __vHT, __vOD, __vTDES;
            int __vMaterial, __vDesignType, __vRebarMaterial1, __vRebarMaterial2;
            double __vCoverTop, __vCoverBottom;
            double __vReinTopI, __vReinTopJ, __vReinBottomI, __vReinBottomJ;
            int __vReinforcementToBeChecked, __vReinforcementConfiguration, __vTiesReinforcement;
            double __vClearCover;
            int __vNumberOfLongitudinalBars2, __vNumberOfLongitudinalBars3, __vLongitudinalBarSize, __vCornerBarSize, __vConfinementBarSize;
            double __vConfinementBarSpacing;
            int __vNumberConfinementBars2, __vNumberConfinementBars3, __vIsLoaded;
            double __vTWB;
            // Each section record is a fixed sequence of lines in this order. A field added here
            // must also be added to the match test and to the write-out below, in the same
            // position, or later records shift.
            for (int Jl = 1; Jl <= NumberOfSections; Jl++)
            {
                __vLabel = Convert.ToString(n.ReadLine());
                __vDescription = Convert.ToString(n.ReadLine());
                __vLengthUnits = Convert.ToString(n.ReadLine());
                __vModel = Convert.ToString(n.ReadLine());
                __vEdiStd = Convert.ToString(n.ReadLine());
                __vDesignation = Convert.ToString(n.ReadLine());
                __vD = Convert.ToDouble(n.ReadLine());
                __vB = Convert.ToDouble(n.ReadLine());
                __vBF = Convert.ToDouble(n.ReadLine());
                __vTF = Convert.ToDouble(n.ReadLine());
                __vBFB = Convert.ToDouble(n.ReadLine());
                __vTFB = Convert.ToDouble(n.ReadLine());
                __vTW = Convert.ToDouble(n.ReadLine());
                __vA = Convert.ToDouble(n.ReadLine());
                __vI33 = Convert.ToDouble(n.ReadLine());
                __vZ33 = Convert.ToDouble(n.ReadLine());
                __vAS3 = Convert.ToDouble(n.ReadLine());
                __vI22 = Convert.ToDouble(n.ReadLine());
                __vZ22 = Convert.ToDouble(n.ReadLine());
                __vAS2 = Convert.ToDouble(n.ReadLine());
                __vJ = Convert.ToDouble(n.ReadLine());
                __vX = Convert.ToDouble(n.ReadLine());
                __vY = Convert.ToDouble(n.ReadLine());
                __vS33POS = Convert.ToDouble(n.ReadLine());
                __vS33NEG = Convert.ToDouble(n.ReadLine());
                __vS22POS = Convert.ToDouble(n.ReadLine());
                __vS22NEG = Convert.ToDouble(n.ReadLine());
                __vR33 = Convert.ToDouble(n.ReadLine());
                __vR22 = Convert.ToDouble(n.ReadLine());
                __vHT = Convert.ToDouble(n.ReadLine());
                __vOD = Convert.ToDouble(n.ReadLine());
                __vTDES = Convert.ToDouble(n.ReadLine());
                __vMaterial = Convert.ToInt32(n.ReadLine());
                double __vModifiersArea = Convert.ToDouble(n.ReadLine());
                double __vModifiersShear2 = Convert.ToDouble(n.ReadLine());
                double __vModifiersShear3 = Convert.ToDouble(n.ReadLine());
                double __vModifiersTorsional = Convert.ToDouble(n.ReadLine());
                double __vModifiersI2 = Convert.ToDouble(n.ReadLine());
                double __vModifiersI3 = Convert.ToDouble(n.ReadLine());
                double __vModifiersMass = Convert.ToDouble(n.ReadLine());
                double __vModifiersWeight = Convert.ToDouble(n.ReadLine());
                __vDesignType = Convert.ToInt32(n.ReadLine());
                __vRebarMaterial1 = Convert.ToInt32(n.ReadLine());
                __vRebarMaterial2 = Convert.ToInt32(n.ReadLine());
                __vCoverTop = Convert.ToDouble(n.ReadLine());
                __vCoverBottom = Convert.ToDouble(n.ReadLine());
                __vReinTopI = Convert.ToDouble(n.ReadLine());
                __vReinTopJ = Convert.ToDouble(n.ReadLine());
                __vReinBottomI = Convert.ToDouble(n.ReadLine());
                __vReinBottomJ = Convert.ToDouble(n.ReadLine());
                __vReinforcementToBeChecked = Convert.ToInt32(n.ReadLine());
                __vReinforcementConfiguration = Convert.ToInt32(n.ReadLine());
                __vTiesReinforcement = Convert.ToInt32(n.ReadLine());
                __vClearCover = Convert.ToDouble(n.ReadLine());
                __vNumberOfLongitudinalBars2 = Convert.ToInt32(n.ReadLine());
                __vNumberOfLongitudinalBars3 = Convert.ToInt32(n.ReadLine());
                __vLongitudinalBarSize = Convert.ToInt32(n.ReadLine());
                __vCornerBarSize = Convert.ToInt32(n.ReadLine());
                __vConfinementBarSize = Convert.ToInt32(n.ReadLine());
                __vConfinementBarSpacing = Convert.ToDouble(n.ReadLine());
                __vNumberConfinementBars2 = Convert.ToInt32(n.ReadLine());
                __vNumberConfinementBars3 = Convert.ToInt32(n.ReadLine());
                __vIsLoaded = Convert.ToInt32(n.ReadLine());
                __vTWB = Convert.ToDouble(n.ReadLine());
                int __vRotated33 = Convert.ToInt32(n.ReadLine());
                int __vRotated22 = Convert.ToInt32(n.ReadLine());
                // A file section is reused when an existing section matches it; a new slot is
                // created only when none matches.
                bool foundSection = false;
                for (h = 1; h <= Section.Number; h++)
                {
                    // Every field except Label is compared, including the modifiers and rebar
                    // data. Doubles are compared with exact equality, so a value differing only in
                    // its last digit creates a new section rather than reusing one.
                    if (MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(h).Description == __vDescription & MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(h).LengthUnits == __vLengthUnits & MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(h).Model == __vModel & MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(h).EdiStd == __vEdiStd & MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(h).Designation == __vDesignation & MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(h).D == __vD & MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(h).B == __vB & MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(h).BF == __vBF & MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(h).TF == __vTF & MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(h).BFB == __vBFB & MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(h).TFB == __vTFB & MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(h).TW == __vTW & MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(h).A == __vA & MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(h).I33 == __vI33 & MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(h).Z33 == __vZ33 & MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(h).AS3 == __vAS3 & MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(h).I22 == __vI22 & MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(h).Z22 == __vZ22 & MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(h).AS2 == __vAS2 & MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(h).J == __vJ & MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(h).X == __vX & MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(h).Y == __vY & MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(h).S33POS == __vS33POS & MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(h).S33NEG == __vS33NEG & MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(h).S22POS == __vS22POS & MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(h).S22NEG == __vS22NEG & MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(h).R33 == __vR33 & MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(h).R22 == __vR22 & MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(h).HT == __vHT & MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(h).OD == __vOD & MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(h).TDES == __vTDES & MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(h).Material == __vMaterial & MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(h).Modifiers.Area == __vModifiersArea & MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(h).Modifiers.Shear2 == __vModifiersShear2 & MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(h).Modifiers.Shear3 == __vModifiersShear3 & MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(h).Modifiers.Torsional == __vModifiersTorsional & MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(h).Modifiers.I2 == __vModifiersI2 & MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(h).Modifiers.I3 == __vModifiersI3 & MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(h).Modifiers.Mass == __vModifiersMass & MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(h).Modifiers.Weight == __vModifiersWeight & MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(h).DesignType == __vDesignType & MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(h).RebarMaterial1 == __vRebarMaterial1 & MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(h).RebarMaterial2 == __vRebarMaterial2 & MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(h).CoverTop == __vCoverTop & MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(h).CoverBottom == __vCoverBottom & MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(h).ReinTopI == __vReinTopI & MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(h).ReinTopJ == __vReinTopJ & MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(h).ReinBottomI == __vReinBottomI & MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(h).ReinBottomJ == __vReinBottomJ & MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(h).ReinforcementToBeChecked == __vReinforcementToBeChecked & MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(h).ReinforcementConfiguration == __vReinforcementConfiguration & MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(h).TiesReinforcement == __vTiesReinforcement & MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(h).ClearCover == __vClearCover & MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(h).NumberOfLongitudinalBars2 == __vNumberOfLongitudinalBars2 & MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(h).NumberOfLongitudinalBars3 == __vNumberOfLongitudinalBars3 & MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(h).LongitudinalBarSize == __vLongitudinalBarSize & MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(h).CornerBarSize == __vCornerBarSize & MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(h).ConfinementBarSize == __vConfinementBarSize & MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(h).ConfinementBarSpacing == __vConfinementBarSpacing & MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(h).NumberConfinementBars2 == __vNumberConfinementBars2 & MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(h).NumberConfinementBars3 == __vNumberConfinementBars3 & MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(h).IsLoaded == __vIsLoaded & MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(h).TWB == __vTWB & MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(h).Rotated33 == __vRotated33 & MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(h).Rotated22 == __vRotated22)
                    {
                        Before[Jl] = h;
                        foundSection = true;
                        break;
                    }
                }
                // On a match, Before already points at the existing section, and no new slot or
                // label change is made.
                if (foundSection) continue;
                MIBEZO.Classes.StructuralSection existingSection;
                // Renaming walks the existing sections in order. Wherever the label equals that
                // section's label, "1" is appended until it differs; for example, "C30" next to an
                // existing "C30" becomes "C301".
                for (int __bk = 1; __bk <= Section.Number; __bk++)
                {
                    if ((MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(__bk, out existingSection) && existingSection != null ? existingSection.Label : string.Empty) == __vLabel) { for (; __vLabel == (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(__bk, out var existingSection2) && existingSection2 != null ? existingSection2.Label : string.Empty); __vLabel += Convert.ToString(1)) ; }
                }
                // The new section goes to the slot after the pre-paste count plus the sections
                // created so far. With 12 existing sections, the second new one lands in slot 14.
                NumberOfJoints = NumberOfJoints + 1;
                Before[Jl] = NumberOfJoints + ORIGINIALNumberOfJoints;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(NumberOfJoints + ORIGINIALNumberOfJoints).Label = __vLabel;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(NumberOfJoints + ORIGINIALNumberOfJoints).Description = __vDescription;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(NumberOfJoints + ORIGINIALNumberOfJoints).LengthUnits = __vLengthUnits;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(NumberOfJoints + ORIGINIALNumberOfJoints).Model = __vModel;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(NumberOfJoints + ORIGINIALNumberOfJoints).EdiStd = __vEdiStd;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(NumberOfJoints + ORIGINIALNumberOfJoints).Designation = __vDesignation;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(NumberOfJoints + ORIGINIALNumberOfJoints).D = __vD;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(NumberOfJoints + ORIGINIALNumberOfJoints).B = __vB;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(NumberOfJoints + ORIGINIALNumberOfJoints).BF = __vBF;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(NumberOfJoints + ORIGINIALNumberOfJoints).TF = __vTF;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(NumberOfJoints + ORIGINIALNumberOfJoints).BFB = __vBFB;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(NumberOfJoints + ORIGINIALNumberOfJoints).TFB = __vTFB;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(NumberOfJoints + ORIGINIALNumberOfJoints).TW = __vTW;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(NumberOfJoints + ORIGINIALNumberOfJoints).A = __vA;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(NumberOfJoints + ORIGINIALNumberOfJoints).I33 = __vI33;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(NumberOfJoints + ORIGINIALNumberOfJoints).Z33 = __vZ33;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(NumberOfJoints + ORIGINIALNumberOfJoints).AS3 = __vAS3;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(NumberOfJoints + ORIGINIALNumberOfJoints).I22 = __vI22;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(NumberOfJoints + ORIGINIALNumberOfJoints).Z22 = __vZ22;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(NumberOfJoints + ORIGINIALNumberOfJoints).AS2 = __vAS2;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(NumberOfJoints + ORIGINIALNumberOfJoints).J = __vJ;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(NumberOfJoints + ORIGINIALNumberOfJoints).X = __vX;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(NumberOfJoints + ORIGINIALNumberOfJoints).Y = __vY;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(NumberOfJoints + ORIGINIALNumberOfJoints).S33POS = __vS33POS;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(NumberOfJoints + ORIGINIALNumberOfJoints).S33NEG = __vS33NEG;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(NumberOfJoints + ORIGINIALNumberOfJoints).S22POS = __vS22POS;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(NumberOfJoints + ORIGINIALNumberOfJoints).S22NEG = __vS22NEG;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(NumberOfJoints + ORIGINIALNumberOfJoints).R33 = __vR33;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(NumberOfJoints + ORIGINIALNumberOfJoints).R22 = __vR22;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(NumberOfJoints + ORIGINIALNumberOfJoints).HT = __vHT;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(NumberOfJoints + ORIGINIALNumberOfJoints).OD = __vOD;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(NumberOfJoints + ORIGINIALNumberOfJoints).TDES = __vTDES;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(NumberOfJoints + ORIGINIALNumberOfJoints).Material = __vMaterial;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(NumberOfJoints + ORIGINIALNumberOfJoints).Modifiers.Area = __vModifiersArea;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(NumberOfJoints + ORIGINIALNumberOfJoints).Modifiers.Shear2 = __vModifiersShear2;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(NumberOfJoints + ORIGINIALNumberOfJoints).Modifiers.Shear3 = __vModifiersShear3;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(NumberOfJoints + ORIGINIALNumberOfJoints).Modifiers.Torsional = __vModifiersTorsional;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(NumberOfJoints + ORIGINIALNumberOfJoints).Modifiers.I2 = __vModifiersI2;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(NumberOfJoints + ORIGINIALNumberOfJoints).Modifiers.I3 = __vModifiersI3;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(NumberOfJoints + ORIGINIALNumberOfJoints).Modifiers.Mass = __vModifiersMass;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(NumberOfJoints + ORIGINIALNumberOfJoints).Modifiers.Weight = __vModifiersWeight;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(NumberOfJoints + ORIGINIALNumberOfJoints).DesignType = __vDesignType;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(NumberOfJoints + ORIGINIALNumberOfJoints).RebarMaterial1 = __vRebarMaterial1;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(NumberOfJoints + ORIGINIALNumberOfJoints).RebarMaterial2 = __vRebarMaterial2;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(NumberOfJoints + ORIGINIALNumberOfJoints).CoverTop = __vCoverTop;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(NumberOfJoints + ORIGINIALNumberOfJoints).CoverBottom = __vCoverBottom;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(NumberOfJoints + ORIGINIALNumberOfJoints).ReinTopI = __vReinTopI;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(NumberOfJoints + ORIGINIALNumberOfJoints).ReinTopJ = __vReinTopJ;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(NumberOfJoints + ORIGINIALNumberOfJoints).ReinBottomI = __vReinBottomI;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(NumberOfJoints + ORIGINIALNumberOfJoints).ReinBottomJ = __vReinBottomJ;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(NumberOfJoints + ORIGINIALNumberOfJoints).ReinforcementToBeChecked = __vReinforcementToBeChecked;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(NumberOfJoints + ORIGINIALNumberOfJoints).ReinforcementConfiguration = __vReinforcementConfiguration;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(NumberOfJoints + ORIGINIALNumberOfJoints).TiesReinforcement = __vTiesReinforcement;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(NumberOfJoints + ORIGINIALNumberOfJoints).ClearCover = __vClearCover;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(NumberOfJoints + ORIGINIALNumberOfJoints).NumberOfLongitudinalBars2 = __vNumberOfLongitudinalBars2;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(NumberOfJoints + ORIGINIALNumberOfJoints).NumberOfLongitudinalBars3 = __vNumberOfLongitudinalBars3;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(NumberOfJoints + ORIGINIALNumberOfJoints).LongitudinalBarSize = __vLongitudinalBarSize;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(NumberOfJoints + ORIGINIALNumberOfJoints).CornerBarSize = __vCornerBarSize;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(NumberOfJoints + ORIGINIALNumberOfJoints).ConfinementBarSize = __vConfinementBarSize;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(NumberOfJoints + ORIGINIALNumberOfJoints).ConfinementBarSpacing = __vConfinementBarSpacing;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(NumberOfJoints + ORIGINIALNumberOfJoints).NumberConfinementBars2 = __vNumberConfinementBars2;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(NumberOfJoints + ORIGINIALNumberOfJoints).NumberConfinementBars3 = __vNumberConfinementBars3;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(NumberOfJoints + ORIGINIALNumberOfJoints).IsLoaded = __vIsLoaded;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(NumberOfJoints + ORIGINIALNumberOfJoints).TWB = __vTWB;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(NumberOfJoints + ORIGINIALNumberOfJoints).Rotated33 = __vRotated33;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(NumberOfJoints + ORIGINIALNumberOfJoints).Rotated22 = __vRotated22;
            }
            // Section.Number is raised only after the loop, so the match and rename scans above
            // see only the sections that existed before this paste.
            Section.Number += NumberOfJoints;
            TEMP = 0;
            // One section index line follows per file frame, in frame order. It is read before the
            // MapFrame check, so skipped frames still consume their line.
            for (int Jl = 1; Jl <= RRR; Jl++)
            {
                TEMP = Convert.ToInt32(n.ReadLine());
                int frameSlot = MapFrame[Jl];
                if (frameSlot <= 0) continue;
                // The file section index goes through Before to the model slot. Surfaces and axes
                // are then rebuilt and the frame is committed again with its section.
                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameSection(frameSlot, Before[TEMP]);
                AmsDraw.MakeSurfaceFrames(frameSlot);
                AmsDraw.CalculateFrameLocalAxis(frameSlot, 0);
                MIBEZO.Core.Model.StructuralModelMutationService.CommitFrame(frameSlot);
            }
            // Slab properties follow the same scheme as sections. ORIGINIALNumberOfJoints now
            // holds the slab count from before the paste, NumberOfSlabs counts new slabs, and
            // BeforeSlab maps file slab indices to model slots.
            int NumberOfSlabsOP = Convert.ToInt32(n.ReadLine());
            ORIGINIALNumberOfJoints = Slab.Number;
            NumberOfSlabs = 0;
            int[] BeforeSlab = new int[NumberOfSlabsOP + 1];
            string __sLabel;
            int __sMaterialIndex, __sMType, __sOneWay, __sProType, __sRibDirection;
            double __sThickness, __sOverallDepth, __sSlabThickness, __sStemWidthatTop, __sStemWidthatBottom, __sRibSpacing, __sRibSpacing1, __sRibSpacing2;
            for (int Jl = 1; Jl <= NumberOfSlabsOP; Jl++)
            {
                __sLabel = Convert.ToString(n.ReadLine());
                __sMaterialIndex = Convert.ToInt32(n.ReadLine());
                __sMType = Convert.ToInt32(n.ReadLine());
                __sOneWay = Convert.ToInt32(n.ReadLine());
                __sProType = Convert.ToInt32(n.ReadLine());
                __sThickness = Convert.ToDouble(n.ReadLine());
                __sOverallDepth = Convert.ToDouble(n.ReadLine());
                __sSlabThickness = Convert.ToDouble(n.ReadLine());
                __sStemWidthatTop = Convert.ToDouble(n.ReadLine());
                __sStemWidthatBottom = Convert.ToDouble(n.ReadLine());
                __sRibSpacing = Convert.ToDouble(n.ReadLine());
                __sRibDirection = Convert.ToInt32(n.ReadLine());
                __sRibSpacing1 = Convert.ToDouble(n.ReadLine());
                __sRibSpacing2 = Convert.ToDouble(n.ReadLine());
                bool foundSlab = false;
                for (h = 1; h <= Slab.Number; h++)
                {
                    MIBEZO.Classes.StructuralSlab __tmpSlab;
                    // Slots that are empty or cannot be read are skipped, so gaps in the slab
                    // store are neither matched nor renamed against.
                    if (!MIBEZO.Core.Model.SlabStoreAccess.TryGetSlab(h, out __tmpSlab) || __tmpSlab == null) continue;
                    // Name is left out of the comparison, so an identically built slab under
                    // another name is reused under its existing name.
                    if (__tmpSlab.MaterialIndex == __sMaterialIndex & __tmpSlab.MType == __sMType & __tmpSlab.OneWay == __sOneWay & __tmpSlab.ProType == __sProType & __tmpSlab.Thickness == __sThickness & __tmpSlab.OverallDepth == __sOverallDepth & __tmpSlab.SlabThickness == __sSlabThickness & __tmpSlab.StemWidthatTop == __sStemWidthatTop & __tmpSlab.StemWidthatBottom == __sStemWidthatBottom & __tmpSlab.RibSpacing == __sRibSpacing & __tmpSlab.RibDirection == __sRibDirection & __tmpSlab.RibSpacing1 == __sRibSpacing1 & __tmpSlab.RibSpacing2 == __sRibSpacing2)
                    {
                        BeforeSlab[Jl] = h;
                        foundSlab = true;
                        break;
                    }
                }
                if (foundSlab) continue;
                for (int __bk2 = 1; __bk2 <= Slab.Number; __bk2++)
                {
                    MIBEZO.Classes.StructuralSlab existingSlab;
                    if (!MIBEZO.Core.Model.SlabStoreAccess.TryGetSlab(__bk2, out existingSlab) || existingSlab == null) continue;
                    // The same append-"1" rule as for sections: a label equal to an existing slab
                    // name is extended until it differs from that slab's name.
                    if (existingSlab.Name == __sLabel) { while (__sLabel == existingSlab.Name) { __sLabel += Convert.ToString(1); } }
                }
                NumberOfSlabs = NumberOfSlabs + 1;
                // New slabs take consecutive slots after the pre-paste count, and Slab.Number is
                // raised only after the loop.
                BeforeSlab[Jl] = NumberOfSlabs + ORIGINIALNumberOfJoints;
                {
                    MIBEZO.Classes.StructuralSlab tsl = MIBEZO.Core.Model.SlabStoreAccess.EnsureSlab(NumberOfSlabs + ORIGINIALNumberOfJoints);
                    tsl.Name = __sLabel;
                    tsl.MaterialIndex = __sMaterialIndex;
                    tsl.MType = __sMType;
                    tsl.OneWay = __sOneWay;
                    tsl.ProType = __sProType;
                    tsl.Thickness = __sThickness;
                    tsl.OverallDepth = __sOverallDepth;
                    tsl.SlabThickness = __sSlabThickness;
                    tsl.StemWidthatTop = __sStemWidthatTop;
                    tsl.StemWidthatBottom = __sStemWidthatBottom;
                    tsl.RibSpacing = __sRibSpacing;
                    tsl.RibDirection = __sRibDirection;
                    tsl.RibSpacing1 = __sRibSpacing1;
                    tsl.RibSpacing2 = __sRibSpacing2;
                }
            }
            Slab.Number += NumberOfSlabs;
            // Wall properties follow, matched on material, MType, ProType and thickness only.
            // ORIGINIALNumberOfFrames holds the wall count from before the paste, and BeforeWalls
            // maps file wall indices to model slots.
            int NumberOfWallsOP = Convert.ToInt32(n.ReadLine());
            ORIGINIALNumberOfFrames = Wall.Number;
            NumberOfWalls = 0;
            int[] BeforeWalls = new int[NumberOfWallsOP + 1];
            string __wLabel;
            int __wMaterialIndex, __wMType, __wProType;
            double __wThickness;
            for (int Jl = 1; Jl <= NumberOfWallsOP; Jl++)
            {
                __wLabel = Convert.ToString(n.ReadLine());
                __wMaterialIndex = Convert.ToInt32(n.ReadLine());
                __wMType = Convert.ToInt32(n.ReadLine());
                __wProType = Convert.ToInt32(n.ReadLine());
                __wThickness = Convert.ToDouble(n.ReadLine());
                bool foundWall = false;
                for (h = 1; h <= Wall.Number; h++)
                {
                    MIBEZO.Classes.StructuralWall __tmpWall;
                    if (!MIBEZO.Core.Model.WallStoreAccess.TryGetWall(h, out __tmpWall) || __tmpWall == null) continue;
                    // Name is not compared, so matching ignores labels and a reused wall keeps its
                    // existing name.
                    if (__tmpWall.MaterialIndex == __wMaterialIndex & __tmpWall.MType == __wMType & __tmpWall.ProType == __wProType & __tmpWall.Thickness == __wThickness)
                    {
                        BeforeWalls[Jl] = h;
                        foundWall = true;
                        break;
                    }
                }
                if (foundWall) continue;
                for (int __bk3 = 1; __bk3 <= Wall.Number; __bk3++)
                {
                    MIBEZO.Classes.StructuralWall existingWall;
                    if (!MIBEZO.Core.Model.WallStoreAccess.TryGetWall(__bk3, out existingWall) || existingWall == null) continue;
                    if (existingWall.Name == __wLabel) { while (__wLabel == existingWall.Name) { __wLabel += Convert.ToString(1); } }
                }
                NumberOfWalls = NumberOfWalls + 1;
                // New walls take consecutive slots after the pre-paste count; the name must not
                // already be taken, as the rename loop above enforces.
                BeforeWalls[Jl] = NumberOfWalls + ORIGINIALNumberOfFrames;
                {
                    MIBEZO.Classes.StructuralWall tw = MIBEZO.Core.Model.WallStoreAccess.EnsureWall(NumberOfWalls + ORIGINIALNumberOfFrames);
                    tw.Name = __wLabel;
                    tw.MaterialIndex = __wMaterialIndex;
                    tw.MType = __wMType;
                    tw.ProType = __wProType;
                    tw.Thickness = __wThickness;
                }
            }
            Wall.Number += NumberOfWalls;
            // Footing properties follow the same scheme, and BeforeFootings maps file footing
            // indices to model slots.
            int NumberOfFootingsOP = Convert.ToInt32(n.ReadLine());
            int ORIGINIALNumberOfFootings = Footing.Number;
            NumberOfFootings = 0;
            int[] BeforeFootings = new int[NumberOfFootingsOP + 1];
            string __fLabel;
            int __fMaterialIndex, __fMaterial2Index, __fMType, __fProType, __fSoilIndex;
            double __fThickness, __fBaseLevel, __fLength, __fWidth;
            int __fBaseLevelType;
            for (int Jl = 1; Jl <= NumberOfFootingsOP; Jl++)
            {
                __fLabel = Convert.ToString(n.ReadLine());
                __fMaterialIndex = Convert.ToInt32(n.ReadLine());
                __fMaterial2Index = Convert.ToInt32(n.ReadLine());
                __fMType = Convert.ToInt32(n.ReadLine());
                __fProType = Convert.ToInt32(n.ReadLine());
                __fThickness = Convert.ToDouble(n.ReadLine());
                __fSoilIndex = Convert.ToInt32(n.ReadLine());
                __fBaseLevel = Convert.ToDouble(n.ReadLine());
                __fBaseLevelType = Convert.ToInt32(n.ReadLine());
                __fLength = Convert.ToDouble(n.ReadLine());
                __fWidth = Convert.ToDouble(n.ReadLine());
                bool foundFooting = false;
                for (h = 1; h <= Footing.Number; h++)
                {
                    MIBEZO.Classes.StructuralFooting __tmpFoot;
                    if (!MIBEZO.Core.Model.FootingStoreAccess.TryGetFooting(h, out __tmpFoot) || __tmpFoot == null) continue;
                    // All ten numeric fields must match exactly, including base level and its
                    // type; Name is ignored.
                    if (__tmpFoot.MaterialIndex == __fMaterialIndex & __tmpFoot.Material2Index == __fMaterial2Index & __tmpFoot.MType == __fMType & __tmpFoot.ProType == __fProType & __tmpFoot.Thickness == __fThickness & __tmpFoot.SoilIndex == __fSoilIndex & __tmpFoot.BaseLevel == __fBaseLevel & __tmpFoot.BaseLevelType == __fBaseLevelType & __tmpFoot.Length == __fLength & __tmpFoot.Width == __fWidth)
                    {
                        BeforeFootings[Jl] = h;
                        foundFooting = true;
                        break;
                    }
                }
                if (foundFooting) continue;
                for (int __bk4 = 1; __bk4 <= Footing.Number; __bk4++)
                {
                    MIBEZO.Classes.StructuralFooting existingFooting;
                    if (!MIBEZO.Core.Model.FootingStoreAccess.TryGetFooting(__bk4, out existingFooting) || existingFooting == null) continue;
                    if (existingFooting.Name == __fLabel) { while (__fLabel == existingFooting.Name) { __fLabel += Convert.ToString(1); } }
                }
                NumberOfFootings = NumberOfFootings + 1;
                // New footings take consecutive slots after the pre-paste count, and
                // Footing.Number is raised after the loop.
                BeforeFootings[Jl] = NumberOfFootings + ORIGINIALNumberOfFootings;
                {
                    MIBEZO.Classes.StructuralFooting tf2 = MIBEZO.Core.Model.FootingStoreAccess.EnsureFooting(NumberOfFootings + ORIGINIALNumberOfFootings);
                    tf2.Name = __fLabel;
                    tf2.MaterialIndex = __fMaterialIndex;
                    tf2.Material2Index = __fMaterial2Index;
                    tf2.MType = __fMType;
                    tf2.ProType = __fProType;
                    tf2.Thickness = __fThickness;
                    tf2.SoilIndex = __fSoilIndex;
                    tf2.BaseLevel = __fBaseLevel;
                    tf2.BaseLevelType = __fBaseLevelType;
                    tf2.Length = __fLength;
                    tf2.Width = __fWidth;
                }
            }
            Footing.Number += NumberOfFootings;
            // Re-map every pasted shell: type 1 -> BeforeSlab[], type 2 -> BeforeWalls[], type 4 -> BeforeFootings[].
            for (int Jl = ORIGINIALNumberOfShells + 1; Jl <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCount(); Jl++)
            {
                // One property index line follows per pasted shell, in slot order. It is read for
                // every shell, and shells of types other than 1, 2 and 4 keep the section they
                // were read with.
                TEMP = Convert.ToInt32(n.ReadLine());
                int __stype = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellType(Jl);
                if (__stype == 1) MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellSection(Jl, BeforeSlab[TEMP]);
                if (__stype == 2) MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellSection(Jl, BeforeWalls[TEMP]);
                if (__stype == 4) MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellSection(Jl, BeforeFootings[TEMP]);
                // Only slab and footing shells, types 1 and 4, have their DZ set to 0 when the
                // block moves vertically. Wall shells keep theirs.
                if (translateShellZ && (__stype == 1 || __stype == 4))
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellDZ(Jl, 0.0);
                // Recompute mesh lines / joints, refresh surfaces and properties.
                draw.CalculateShellMeshLines(Jl, 1);
                // Mesh joints are computed from the mesh lines recomputed just before.
                draw.CalculateMeshJoints(Jl);
                AmsDraw.MakeSurfaceShells(Jl);
                AmsDraw.CalculatePropertiesShell(Jl);
                // Each shell is committed only after its section, mesh, surfaces and properties
                // are final.
                MIBEZO.Core.Model.StructuralModelMutationService.CommitShell(Jl);
            }
            // Arch wall section records follow. BeforeArchWalls maps file section indices to model
            // slots, and ORIGNumberOfArchW holds the count from before the paste.
            int NumberOfArchWOP = Convert.ToInt32(n.ReadLine());
            int ORIGNumberOfArchW = ArchWallS.Number;
            NumberOfArchSectionsNew = 0;
            int[] BeforeArchWalls = new int[NumberOfArchWOP + 1];
            for (int Jl = 1; Jl <= NumberOfArchWOP; Jl++)
            {
                string __wsLabel = Convert.ToString(n.ReadLine());
                double __wsWeight = Convert.ToDouble(n.ReadLine());
                double __wsHeight = Convert.ToDouble(n.ReadLine());
                double __wsAllThickness = Convert.ToDouble(n.ReadLine());
                double __wsTotalThickness = Convert.ToDouble(n.ReadLine());
                // Each record carries LayersNumber layers of four lines each, read into arrays
                // used from index 1.
                int __wsLayersNumber = Convert.ToInt32(n.ReadLine());
                string[] __wsLayerFunction = new string[__wsLayersNumber + 1];
                int[] __wsMaterialIndex = new int[__wsLayersNumber + 1];
                double[] __wsThicknessArr = new double[__wsLayersNumber + 1];
                int[] __wsStructural = new int[__wsLayersNumber + 1];
                for (int __wk = 1; __wk <= __wsLayersNumber; __wk++)
                {
                    __wsLayerFunction[__wk] = Convert.ToString(n.ReadLine());
                    __wsMaterialIndex[__wk] = Convert.ToInt32(n.ReadLine());
                    __wsThicknessArr[__wk] = Convert.ToDouble(n.ReadLine());
                    __wsStructural[__wk] = Convert.ToInt32(n.ReadLine());
                }
                bool foundArchWall = false;
                for (int __wk2 = 1; __wk2 <= ArchWallS.Number; __wk2++)
                {
                    MIBEZO.Classes.StructuralArchWallSection __tmpArch;
                    if (!MIBEZO.Core.Model.ArchWallStoreAccess.TryGetArchWall(__wk2, out __tmpArch) || __tmpArch == null) continue;
                    // An existing section is a candidate only when its weight, height, both
                    // thicknesses and layer count are equal. Its layers are then compared one by
                    // one.
                    if (__tmpArch.Weight == __wsWeight & __tmpArch.Height == __wsHeight & __tmpArch.AllThickness == __wsAllThickness & __tmpArch.TotalThickness == __wsTotalThickness & __tmpArch.LayersNumber == __wsLayersNumber)
                    {
                        // __cnt counts matching layers, and reuse needs all of them to match. With
                        // three layers of which two match, __cnt is 2, not 3, so the search
                        // continues.
                        int __cnt = 0;
                        for (int __wk3 = 1; __wk3 <= __wsLayersNumber; __wk3++)
                        {
                            // The layer getters are called with false, the same flag the setters
                            // below use when writing new layers.
                            if (MIBEZO.Core.Model.ArchWallStoreAccess.GetLayerFunction(__tmpArch, __wk3, false) == __wsLayerFunction[__wk3] & MIBEZO.Core.Model.ArchWallStoreAccess.GetLayerMaterial(__tmpArch, __wk3, false) == __wsMaterialIndex[__wk3] & MIBEZO.Core.Model.ArchWallStoreAccess.GetLayerThickness(__tmpArch, __wk3, false) == __wsThicknessArr[__wk3] & MIBEZO.Core.Model.ArchWallStoreAccess.GetLayerStructural(__tmpArch, __wk3, false) == __wsStructural[__wk3])
                            {
                                __cnt = __cnt + 1;
                            }
                        }
                        if (__cnt == __wsLayersNumber)
                        {
                            BeforeArchWalls[Jl] = __wk2;
                            foundArchWall = true;
                            break;
                        }
                    }
                }
                if (foundArchWall) continue;
                for (int __wk4 = 1; __wk4 <= ArchWallS.Number; __wk4++)
                {
                    MIBEZO.Classes.StructuralArchWallSection existingArchWall;
                    // The append-"1" rename rule is applied against each existing arch wall
                    // section's name.
                    if (MIBEZO.Core.Model.ArchWallStoreAccess.TryGetArchWall(__wk4, out existingArchWall) && existingArchWall != null && existingArchWall.Name == __wsLabel) { while (__wsLabel == existingArchWall.Name) { __wsLabel += Convert.ToString(1); } }
                }
                NumberOfArchSectionsNew = NumberOfArchSectionsNew + 1;
                // New arch wall sections take consecutive slots after the pre-paste count.
                BeforeArchWalls[Jl] = NumberOfArchSectionsNew + ORIGNumberOfArchW;
                {
                    MIBEZO.Classes.StructuralArchWallSection tas = MIBEZO.Core.Model.ArchWallStoreAccess.EnsureArchWall(NumberOfArchSectionsNew + ORIGNumberOfArchW);
                    tas.Name = __wsLabel;
                    tas.Weight = __wsWeight;
                    tas.Height = __wsHeight;
                    tas.AllThickness = __wsAllThickness;
                    tas.TotalThickness = __wsTotalThickness;
                    tas.LayersNumber = __wsLayersNumber;
                    for (int __wk = 1; __wk <= __wsLayersNumber; __wk++)
                    {
                        MIBEZO.Core.Model.ArchWallStoreAccess.SetLayerFunction(tas, __wk, false, __wsLayerFunction[__wk]);
                        MIBEZO.Core.Model.ArchWallStoreAccess.SetLayerMaterial(tas, __wk, false, __wsMaterialIndex[__wk]);
                        MIBEZO.Core.Model.ArchWallStoreAccess.SetLayerThickness(tas, __wk, false, __wsThicknessArr[__wk]);
                        MIBEZO.Core.Model.ArchWallStoreAccess.SetLayerStructural(tas, __wk, false, __wsStructural[__wk]);
                    }
                }
            }
            ArchWallS.Number += NumberOfArchSectionsNew;
            // The store is marked dirty only when at least one new arch wall section was created.
            if (NumberOfArchSectionsNew > 0) MIBEZO.Core.Model.ArchWallStoreAccess.MarkDirty();
            // Re-map the wall shells to the local section indices.
            for (int Jl = archOldCount + 1; Jl <= ShellArch.Number; Jl++)
            {
                // One line follows per pasted arch shell. It replaces the file-local SectionIndex
                // stored earlier with the mapped model slot.
                TEMP = Convert.ToInt32(n.ReadLine());
                MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(Jl).SectionIndex = BeforeArchWalls[TEMP];
            }
            // Collect the slots of the pasted arch wall shells.
            var dispPathSlotsExisting = new HashSet<int>();
            // The set holds every arch shell slot added by this paste, from archOldCount + 1 to
            // the new count.
            for (int __dpk = archOldCount + 1; __dpk <= ShellArch.Number; __dpk++)
                dispPathSlotsExisting.Add(__dpk);
            // The extension reader takes the first slot, the pasted arch shell count, the offset
            // and iii, and reads whatever follows in the stream. A null result becomes an empty
            // list so the count checks below work.
            var dispPathSlotsPasted = MIBEZO.Classes.StructuralCopyPasteExtras.TryReadBlockExtension(n, archOldCount, NumberOfArchwshells, offX, offY, offZ, iii)
                                       ?? new System.Collections.Generic.List<int>();
            // The reader is closed before the model-wide passes, once all block data has been
            // consumed.
            n.Close();
            // Joint connectivity for frames and shells is rebuilt from the whole model after all
            // elements are committed. DeleteJoints and the persistence preparation run after that
            // rebuild.
            Form1Modules.GetJointsConnectionsFrames();
            Form1Modules.GetJointsConnectionsShells();
            Form1Modules.DeleteJoints();
            Form1Modules.PrepareModelForPersistence();
            // The model is flagged as changed for any paste that gets this far, even one whose
            // counts were all zero.
            Myglobals.TheFileIsChanged = 1;
            // Joints, frames or shells pasted: take the full refresh path.
            bool __vPasteNeedsFullSlabsPath = !(r <= 0 && RRR <= 0) || NumberOfShells > 0;
            // Pasted arch shells are committed on both refresh paths.
            if (dispPathSlotsExisting.Count > 0)
                ArchOpeningSupport.CommitNewArchWalls(dispPathSlotsExisting);
            {
                // Slots returned by the extension reader get their own refresh, and any exception
                // it throws is ignored.
                if (dispPathSlotsPasted.Count > 0)
                {
                    try
                    {
                        MIBEZO.RenderForm.RefreshAllOpenAfterStairAdds(dispPathSlotsPasted, true);
                    }
                    catch
                    {
                    }
                }
            }
            // The light path is taken only when no joints, frames or shells were pasted and at
            // least one arch shell or extension slot was. It schedules a deferred view refresh and
            // rebuilds temp files with alone set to false, ignoring any exception from either
            // step.
            if (!__vPasteNeedsFullSlabsPath
                && (dispPathSlotsExisting.Count > 0 || dispPathSlotsPasted.Count > 0))
            {
                try { RenderForm.ScheduleDeferredGdiViewsRefreshOnly(); } catch { }
                try
                {
                    var __vP_Make0 = (MainForm)frm;
                    __vP_Make0.MakeTempFiles(alone: false);
                }
                catch { }
            }
            else
            {
                { var __vP_Make1 = (MainForm)frm; __vP_Make1.MakeTempFiles(alone: true); }
                { draw.Render2d(); draw.Renderelev(); draw.Render3d(); }
            }
        }
    }
}
