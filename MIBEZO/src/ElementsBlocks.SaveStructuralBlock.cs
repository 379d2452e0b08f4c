/*
 * Writes the selected part of the structural model to a block text file, one value per line. First
 * the selected frames and shells are gathered and every joint they touch gets a block-local
 * number. Then the file gets a base corner, the joints, the frames, the shells and the selected
 * shell arches. After those come only the section, slab, wall, footing and arch wall definitions
 * that the written elements use. Element records carry model section numbers, and later lists map
 * them to positions in the written definition tables, so the element passes must run before the
 * table passes. A block extension writer appends the rest before the file is closed.
 */
using System;
using System.IO;
using System.Windows.Forms;
using MIBEZO.Classes;
using Model = MIBEZO.Core.Model;

namespace MIBEZO
{
    public partial class ElementsBlocks
    {
        /// <summary>
        /// Returns 0 without creating a file when nothing is selected, and 1 once the file has been
        /// written. With hala equal to 0 the passed start coordinates are discarded and replaced by
        /// the minimum corner of the selection. Any other hala value keeps the caller's start
        /// coordinates as given. A blank or whitespace theName writes to the fixed FileToCopy file;
        /// any other name writes to a file named theName plus .abf under the Blocks folder.
        /// </summary>
        public static int SaveBlock(int hala,double startX,double startY,double startZ,string theName)
        {
            // Stays 0 on the early return and is set to 1 only after the writer has been closed.
            int ret=0;

            Form f1 = MainForm.TryGetMainForm();
            int selectedFrameCount = 0;
            // The element arrays are indexed from 1, which is why each one has count plus one
            // slots. ei holds the model frame number of each selected frame in selection order. j1
            // and j2 hold the block-local numbers of its first and second joints.
            int[] ei = new int[Model.StructuralModelAnalysisBridge.GetFrameCount() + 1];
            int[] j1 = new int[Model.StructuralModelAnalysisBridge.GetFrameCount() + 1];
            int[] j2 = new int[Model.StructuralModelAnalysisBridge.GetFrameCount() + 1];
            int selectedShellCount = 0;
            // en holds the model shell number of each selected shell. jn holds, for each selected
            // shell and each corner point numbered from 1, the block-local joint number, with room
            // for 200 point slots per shell.
            int[] en = new int[Model.StructuralModelAnalysisBridge.GetShellCount() + 1];
            int[,] jn = new int[Model.StructuralModelAnalysisBridge.GetShellCount() + 1,200];
            int blockJointCount = 0;
            // jt maps a block-local joint number (1..blockJointCount) to the model joint number. Frames and
            // shells refer to joints by these local numbers in the file, so a shared joint is
            // written once.
            int[] jt = new int[Model.StructuralModelAnalysisBridge.GetJointCount() + 1];
            // pt and numP hold the model joint numbers currently being looked up in jt; the shell
            // loop reuses pt.
            int pt = 0;
            int numP = 0;
            // geti marks each model section used by a written frame, and secneed later maps that
            // section number to its 1-based position in the written section table. slabneed,
            // wallneed and footneed mark shell sections by shell type. geti2, geti3 and geti4 map
            // them to table positions, and geti5 and nwalif do the same for arch wall sections.
            int[] secneed = new int[Section.Number + 1];
            int[] geti = new int[Section.Number + 1];
            int[] slabneed = new int[Slab.Number + 1];
            int[] wallneed = new int[Wall.Number + 1];
            int[] footneed = new int[Footing.Number + 1];
            int[] geti2 = new int[Slab.Number + 1];
            int[] geti3 = new int[Wall.Number + 1];
            int[] geti4 = new int[Footing.Number + 1];
            int[] nwalif = new int[ArchWallS.Number + 1];
            int[] geti5 = new int[ArchWallS.Number + 1];
            int ww2;
            // Frames are scanned in model order, and for each one the first joint is resolved
            // before the second. Example: frame 1 from joint 10 to 12 and frame 2 from joint 12 to
            // 15 give jt = 10, 12, 15, with local pairs (1,2) and (2,3). Joint 12 is stored once
            // and shared by both frames.
            for (int n = 1; n <= Model.StructuralModelAnalysisBridge.GetFrameCount(); n++)
            {
                
                if (Model.StructuralModelAnalysisBridge.GetFrameSelected(n) == 1)
                {
                    
                    selectedFrameCount++;
                    ei[selectedFrameCount] = n;
                    pt = Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(n);
                    numP = Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(n);
                    int found = 0;
                    // Linear search over the joints numbered so far; a match reuses that local
                    // number, so each model joint appears at most once in jt.
                    for (int i = 1; i <= blockJointCount; i++)
                    {
                        if (jt[i] == pt)
                        {
                            j1[selectedFrameCount] = i;
                            found = 1;
                            break;
                        }
                    }
                    // On no match the joint is appended, so local numbers follow first-seen order
                    // with no gaps.
                    if (found == 0)
                    {
                        blockJointCount++;
                        jt[blockJointCount] = pt;
                        j1[selectedFrameCount] = blockJointCount;
                    }
                    found = 0;
                    // Same lookup for the second joint, which may match the first joint just added
                    // when both ends share a model joint.
                    for (int i = 1; i <= blockJointCount; i++)
                    {
                        if (jt[i] == numP)
                        {
                            j2[selectedFrameCount] = i;
                            found = 1;
                            break;
                        }
                    }
                    if (found == 0)
                    {
                        blockJointCount++;
                        jt[blockJointCount] = numP;
                        j2[selectedFrameCount] = blockJointCount;
                    }
                }
            }
            // Shells share the same jt table after the frames. A shell corner that is also a frame
            // end therefore gets the same local number and is written only once.
            for (int m = 1; m <= Model.StructuralModelAnalysisBridge.GetShellCount(); m++)
            {
                if (Model.StructuralModelAnalysisBridge.GetShellSelected(m) == 1)
                {

                    selectedShellCount++;
                    en[selectedShellCount] = m;
                    // Point numbers run from 1 to the shell's point count, matching the jn column
                    // index used when the shell is written.
                    for (int m2 = 1; m2 <= Model.StructuralModelAnalysisBridge.GetShellPointNumbers(m); m2++)
                    {
                        pt = Model.StructuralModelAnalysisBridge.GetShellJointNo(m, m2);
                        int found = 0;
                        for (int i = 1; i <= blockJointCount; i++)
                        {
                            if (jt[i] == pt)
                            {
                                // The local number is stored by the shell's position in selection
                                // order, not by its model number.
                                jn[selectedShellCount, m2] = i;
                                found = 1;
                                break;
                            }
                        }
                        if (found == 0)
                        {
                            blockJointCount++;
                            jt[blockJointCount] = pt;
                            jn[selectedShellCount, m2] = blockJointCount;
                        }
                    }
                }
            }
            // Only the presence of at least one selected shell arch matters here, so the scan
            // stops at the first one.
            int ArchSelectWalHast = 0;
            for (int i = 1; i <= ShellArch.Number; i++)
            {

                if (Model.ShellArchStoreAccess.EnsureShellArch(i).Selected == 1)
                {
                    ArchSelectWalHast = 1;
                    break;
                }
                
            }
            // Nothing is written when no frame or shell joints were collected, no shell arch is
            // selected and no stairs are selected. The single & operators evaluate every operand,
            // so the stairs check always runs. A selection of only arches or stairs still produces
            // a file with zero joints.
            if(blockJointCount ==0 & ArchSelectWalHast==0 & !StructuralCopyPasteExtras.HasSelectedStairs()) return ret;
            // The trailing separator makes GetParent return the path itself without that
            // separator, so address names a file called FileToCopy inside the Blocks folder rather
            // than a folder.
            string address = Convert.ToString(Directory.GetParent(Myglobals.theApplicationData + "/Blocks/FileToCopy/"));
            int finish = 0;
            // finish becomes 1 for a blank name, and the named address below is then skipped.
            if (string.IsNullOrWhiteSpace(theName)) finish = 1;
            // The same trailing separator trick turns the name into a file path ending in .abf
            // directly under Blocks.
            if (finish == 0) address = Convert.ToString(Directory.GetParent(Myglobals.theApplicationData + "/Blocks/" + theName+".abf/"));
            // Creates the Blocks folder if it is missing. The writer below then creates the file
            // or overwrites an existing one.
            Directory.CreateDirectory(Path.GetDirectoryName(address));
            StreamWriter sw = new StreamWriter(address);
            // Computes the smallest X, Y and Z over the selected joints, selected shell arch
            // points and selected stair points, each axis on its own. Example: joints at (2,5,0)
            // and (4,1,3) plus an arch point at (3,3,-1) give the corner (2,1,-1), which need not
            // be any single point.
            if (hala == 0)
            {
                // Each axis starts at 1000000, so an axis whose selected coordinates all lie above
                // that value keeps 1000000 as its start.
                startX = 1000000;
                startY = 1000000;
                startZ = 1000000;
                for (int i = 1; i <= blockJointCount; i++)
                {
                    int q = jt[i];
                    if (Model.StructuralModelAnalysisBridge.GetX(q) < startX) startX = Model.StructuralModelAnalysisBridge.GetX(q);
                    if (Model.StructuralModelAnalysisBridge.GetY(q) < startY) startY = Model.StructuralModelAnalysisBridge.GetY(q);
                    if (Model.StructuralModelAnalysisBridge.GetZ(q) < startZ) startZ = Model.StructuralModelAnalysisBridge.GetZ(q);
                }
                // -------------------- Start of shell arch --------------------------
                for (int kk = 1; kk <= ShellArch.Number; kk++)
                {

                    // Arch points are taken from their real coordinate arrays, the same arrays
                    // that are written for each arch further on.
                    if (Model.ShellArchStoreAccess.EnsureShellArch(kk).Selected == 1)
                    {
                        for (int kkk = 1; kkk <= Model.ShellArchStoreAccess.EnsureShellArch(kk).PointNumbers; kkk++)
                        {
                            if (Model.ShellArchStoreAccess.EnsureShellArch(kk).PointXReal[kkk] < startX) startX = Model.ShellArchStoreAccess.EnsureShellArch(kk).PointXReal[kkk];
                            if (Model.ShellArchStoreAccess.EnsureShellArch(kk).PointYReal[kkk] < startY) startY = Model.ShellArchStoreAccess.EnsureShellArch(kk).PointYReal[kkk];
                            if (Model.ShellArchStoreAccess.EnsureShellArch(kk).PointZReal[kkk] < startZ) startZ = Model.ShellArchStoreAccess.EnsureShellArch(kk).PointZReal[kkk];
                        }
                    }
                }
                // -------------------- Start of internal stairs boundary --------------------------
                for (int stairIndex = 1; stairIndex <= Stair.Number; stairIndex++)
                {
                    // Stairs that cannot be fetched, are null or are not selected are skipped, so
                    // only selected stairs move the corner.
                    if (!Model.StairStoreAccess.TryGetStair(stairIndex, out StairElements st) || st == null || st.Selected != 1) continue;
                    for (int stairPointIndex = 1; stairPointIndex <= st.PointNumbers; stairPointIndex++)
                    {
                        if (st.PointXR[stairPointIndex] < startX) startX = st.PointXR[stairPointIndex];
                        if (st.PointYR[stairPointIndex] < startY) startY = st.PointYR[stairPointIndex];
                        if (st.PointZR[stairPointIndex] < startZ) startZ = st.PointZR[stairPointIndex];
                    }
                }
            }
            // -------------------- END of internal stairs boundary ---------------------------
            // The three start values are written after the hala check, so with hala 0 the file holds
            // the minimum corner.
            sw.WriteLine(startX);
            sw.WriteLine(startY);
            sw.WriteLine(startZ);
            // The joint count comes before the coordinates so a reader knows how many triples
            // follow. Coordinates are the joints' model values, not offsets from the start corner.
            sw.WriteLine(blockJointCount);
            // Joints are written in local number order 1 to blockJointCount, so the position of a
            // triple in the file is the local number used by frames and shells.
            for (int i = 1; i <= blockJointCount; i++)
            {

                int q = jt[i];
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetX(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetY(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetZ(q));

            }

            // A second pass writes one assignment record per joint in the same local order. All
            // joint coordinates therefore precede all joint records.
            for (int i = 1; i <= blockJointCount; i++)
            {
                int q = jt[i];
                
                Model.StructuralModelAnalysisBridge.WriteJointBlockAssignmentRecord(sw, q, 20);
            }

            int sectionNumber = 0;
            // The frame count precedes the frame records; each record has a fixed field order,
            // apart from its two load lists, which carry their own counts.
            sw.WriteLine(selectedFrameCount);
            for (int i = 1; i <= selectedFrameCount; i++)
            {

                int q = ei[i];
                // Reading the section here marks it as used, so only these sections are written to
                // the section table later.
                sectionNumber = Model.StructuralModelAnalysisBridge.GetFrameSection(q);
                geti[sectionNumber] = 1;
                // Local joint numbers, not model joint numbers, so the frame can be reconnected to
                // the joints written above.
                sw.WriteLine(j1[i]);
                sw.WriteLine(j2[i]);
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetFrameLength(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetFrameType(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetFrameSecondary(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetFrameDeltaX1(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetFrameDeltaY1(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetFrameDeltaZ1(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetFrameDeltaX2(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetFrameDeltaY2(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetFrameDeltaZ2(q));
                // The model section number is written as is. The block-local section index for
                // each frame follows in a separate list after the section table.
                sw.WriteLine(sectionNumber);
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetFrameRotateAngle(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetFrameReleaseAxialI(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetFrameReleaseShear2I(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetFrameReleaseShear3I(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetFrameReleaseTorsionI(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetFrameReleaseMoment22I(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetFrameReleaseMoment33I(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetFrameReleaseAxialJ(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetFrameReleaseShear2J(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetFrameReleaseShear3J(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetFrameReleaseTorsionJ(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetFrameReleaseMoment22J(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetFrameReleaseMoment33J(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetFrameModifiersArea(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetFrameModifiersShear2(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetFrameModifiersShear3(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetFrameModifiersTorsional(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetFrameModifiersI2(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetFrameModifiersI3(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetFrameModifiersMass(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetFrameModifiersWeight(q));
                // Both load counts are read before writing because each list is written as its
                // count followed by its entries.
                int distributedLoadCount = Model.StructuralModelAnalysisBridge.GetFrameLoadDNumber(q);
                int pointLoadCount = Model.StructuralModelAnalysisBridge.GetFrameLoadPNumber(q);
                // Each distributed load takes 13 lines: four values, four distances, then type,
                // uniform flag, direction, pattern and style.
                sw.WriteLine(distributedLoadCount);
                for (int j = 1; j <= distributedLoadCount; j++)
                {
                    sw.WriteLine(Model.StructuralModelAnalysisBridge.GetFrameLoadDValue1(q, j));
                    sw.WriteLine(Model.StructuralModelAnalysisBridge.GetFrameLoadDValue2(q, j));
                    sw.WriteLine(Model.StructuralModelAnalysisBridge.GetFrameLoadDValue3(q, j));
                    sw.WriteLine(Model.StructuralModelAnalysisBridge.GetFrameLoadDValue4(q, j));
                    sw.WriteLine(Model.StructuralModelAnalysisBridge.GetFrameLoadDDistance1(q, j));
                    sw.WriteLine(Model.StructuralModelAnalysisBridge.GetFrameLoadDDistance2(q, j));
                    sw.WriteLine(Model.StructuralModelAnalysisBridge.GetFrameLoadDDistance3(q, j));
                    sw.WriteLine(Model.StructuralModelAnalysisBridge.GetFrameLoadDDistance4(q, j));
                    sw.WriteLine(Model.StructuralModelAnalysisBridge.GetFrameLoadDType(q, j));
                    sw.WriteLine(Model.StructuralModelAnalysisBridge.GetFrameLoadDUniform(q, j));
                    sw.WriteLine(Model.StructuralModelAnalysisBridge.GetFrameLoadDDirection(q, j));
                    sw.WriteLine(Model.StructuralModelAnalysisBridge.GetFrameLoadDPattern(q, j));
                    sw.WriteLine(Model.StructuralModelAnalysisBridge.GetFrameLoadDStyle(q, j));
                }
                // Each point load takes 6 lines: value, distance, type, direction, pattern and
                // style.
                sw.WriteLine(pointLoadCount);
                for (int jp = 1; jp <= pointLoadCount; jp++)
                {
                    sw.WriteLine(Model.StructuralModelAnalysisBridge.GetFrameLoadPValue(q, jp));
                    sw.WriteLine(Model.StructuralModelAnalysisBridge.GetFrameLoadPDistance(q, jp));
                    sw.WriteLine(Model.StructuralModelAnalysisBridge.GetFrameLoadPType(q, jp));
                    sw.WriteLine(Model.StructuralModelAnalysisBridge.GetFrameLoadPDirection(q, jp));
                    sw.WriteLine(Model.StructuralModelAnalysisBridge.GetFrameLoadPPattern(q, jp));
                    sw.WriteLine(Model.StructuralModelAnalysisBridge.GetFrameLoadPStyle(q, jp));
                }
                // Spring, mesh, end offset, self weight and station settings close the frame
                // record in this fixed order.
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetFrameSpring(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetFrameSlabMesh(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetFrameAutoMesh(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetFrameMeshAtJoints(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetFrameMeshAtFrames(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetFrameMeshMinN(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetFrameMeshMinNValue(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetFrameMeshMaxL(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetFrameMeshMaxLValue(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetFrameEndOffsetAlongLength(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetFrameEndOffsetI(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetFrameEndOffsetJ(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetFrameRigidzonefactor(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetFrameSelfWeightOption(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetFrameStationsType(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetFrameMaxStationSpacingV(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetFrameMinNumberStationsV(q));

            }

            // Shell records follow the frames in the same selection order as en, which the later
            // shell remap list relies on.
            sw.WriteLine(selectedShellCount);
            for (int i = 1; i <= selectedShellCount; i++)
            {


                int q = en[i];
                sectionNumber = Model.StructuralModelAnalysisBridge.GetShellSection(q);
                // The shell type decides which table the shell's section number indexes. Type 1
                // marks a slab, 2 a wall and 4 a footing, and other types mark nothing.
                ww2 = Model.StructuralModelAnalysisBridge.GetShellType(q);
                if (ww2 == 1) slabneed[sectionNumber] = 1;
                if (ww2 == 2) wallneed[sectionNumber] = 1;
                if (ww2 == 4) footneed[sectionNumber] = 1;
                // The point count comes first so a reader knows how many local joint numbers
                // follow the rib values.
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetShellPointNumbers(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetShellType(q));
                sw.WriteLine(sectionNumber);
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetShellRotateAngle(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetShellDX(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetShellDY(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetShellDZ(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetShellRibsD1(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetShellRibsD2(q));
                // One local joint number per corner point, taken from jn by the shell's selection
                // position i.
                for (int m2 = 1; m2 <= Model.StructuralModelAnalysisBridge.GetShellPointNumbers(q); m2++)
                {
                    sw.WriteLine(jn[i, m2]);
                }

                // A shell missing from the store still gets a load count of 0, so the fields after
                // it stay in place.
                if (Model.ShellStoreAccess.TryGetShell(q, out StructuralShellElement shell) && shell != null)
                {
                    // A null Loads list counts as no loads. The loop runs from 1 while the list
                    // itself is read from index 0.
                    int shellLoadCount = shell.Loads?.Count ?? 0;
                    sw.WriteLine(shellLoadCount);
                    for (int shellLoadIndex = 1; shellLoadIndex <= shellLoadCount; shellLoadIndex++)
                    {
                        // Each shell load takes 4 lines: pattern, load type, direction and uniform
                        // value.
                        StructuralShellLoad shellLoad = shell.Loads[shellLoadIndex - 1];
                        sw.WriteLine(shellLoad.PatternIndex);
                        sw.WriteLine(shellLoad.LoadType);
                        sw.WriteLine(shellLoad.Direction);
                        sw.WriteLine(shellLoad.Uniform);
                    }
                }
                else
                {
                    sw.WriteLine(0);
                }

                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetShellModifiersF11(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetShellModifiersF22(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetShellModifiersF12(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetShellModifiersM11(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetShellModifiersM22(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetShellModifiersM12(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetShellModifiersV13(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetShellModifiersV23(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetShellModifiersMass(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetShellModifiersWeight(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetShellMeshType(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetShellMeshEdgeRestraint(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetShellMeshDistance(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesX(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesY(q));
                // Each X mesh line takes 6 lines, its start and end coordinates, and the Y mesh
                // lines follow in the same form.
                for (int m = 1; m <= Model.StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesX(q); m++)
                {
                    sw.WriteLine(Model.StructuralModelAnalysisBridge.GetShellMeshLineXx1(q, m));
                    sw.WriteLine(Model.StructuralModelAnalysisBridge.GetShellMeshLineXy1(q, m));
                    sw.WriteLine(Model.StructuralModelAnalysisBridge.GetShellMeshLineXz1(q, m));
                    sw.WriteLine(Model.StructuralModelAnalysisBridge.GetShellMeshLineXx2(q, m));
                    sw.WriteLine(Model.StructuralModelAnalysisBridge.GetShellMeshLineXy2(q, m));
                    sw.WriteLine(Model.StructuralModelAnalysisBridge.GetShellMeshLineXz2(q, m));
                }
                for (int m2 = 1; m2 <= Model.StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesY(q); m2++)
                {
                    sw.WriteLine(Model.StructuralModelAnalysisBridge.GetShellMeshLineYx1(q, m2));
                    sw.WriteLine(Model.StructuralModelAnalysisBridge.GetShellMeshLineYy1(q, m2));
                    sw.WriteLine(Model.StructuralModelAnalysisBridge.GetShellMeshLineYz1(q, m2));
                    sw.WriteLine(Model.StructuralModelAnalysisBridge.GetShellMeshLineYx2(q, m2));
                    sw.WriteLine(Model.StructuralModelAnalysisBridge.GetShellMeshLineYy2(q, m2));
                    sw.WriteLine(Model.StructuralModelAnalysisBridge.GetShellMeshLineYz2(q, m2));
                }
                // Edge and refinement flags close the shell record.
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetShellMeshAtBeams(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetShellMeshAtWallEdges(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetShellMeshAtGrids(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetShellFurtherMesh(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetShellFurtherMeshVal(q));
                sw.WriteLine(Model.StructuralModelAnalysisBridge.GetShellAutoEdgeConstraints(q));
            }

            int somethingNeed = 0;
        //مشخصات دیوارهای کمانی که  شامل می شوند
        
            int[] arcx2 = new int[ShellArch.Number + 1];
            // arcx2 collects the model numbers of selected shell arches from index 1, and
            // somethingNeed ends as their count.
            for (int i = 1; i <= ShellArch.Number; i++)
            {
               
                if (Model.ShellArchStoreAccess.EnsureShellArch(i).Selected == 1)
                {
                    somethingNeed++;
                    arcx2[somethingNeed] = i;
                }
            }
            // The arch count is written before the arch records; the same arcx2 order is used
            // again for the arch remap list.
            sw.WriteLine(somethingNeed);
            for (int kc = 1; kc <= somethingNeed; kc++)
            {
                int arc5 = arcx2[kc];
                sectionNumber = Model.ShellArchStoreAccess.EnsureShellArch(arc5).SectionIndex;
                // Marks the arch's wall section as used, so only those arch wall sections are
                // written later.
                geti5[sectionNumber] = 1;
                sw.WriteLine(Model.ShellArchStoreAccess.EnsureShellArch(arc5).SectionIndex);
             
                sw.WriteLine(Model.ShellArchStoreAccess.EnsureShellArch(arc5).Inversed);
                // Point count, then each point's real X, Y and Z in model coordinates.
                sw.WriteLine(Model.ShellArchStoreAccess.EnsureShellArch(arc5).PointNumbers);
                for (int kkk = 1; kkk <= Model.ShellArchStoreAccess.EnsureShellArch(arc5).PointNumbers; kkk++)
                {
                    sw.WriteLine(Model.ShellArchStoreAccess.EnsureShellArch(arc5).PointXReal[kkk]);
                    sw.WriteLine(Model.ShellArchStoreAccess.EnsureShellArch(arc5).PointYReal[kkk]);
                    sw.WriteLine(Model.ShellArchStoreAccess.EnsureShellArch(arc5).PointZReal[kkk]);
                }
            }

            // A counting pass runs first because the table count must be written before any
            // section record.
            int p1 = 0;
            for (int ss = 1; ss <= Section.Number; ss++)
            {

                if (geti[ss] == 1)
                    p1++;
            }
            sw.WriteLine(p1);
            p1 = 0;
            // Used sections get consecutive positions in ascending model order. Example: frames
            // using sections 3 and 7 give a count of 2, secneed[3] = 1 and secneed[7] = 2.
            for (int ss = 1; ss <= Section.Number; ss++)
            {

                if (geti[ss] == 1)
                {
                    p1++;
                    secneed[ss] = p1;
                    // Every field fetches the section again. When the fetch fails or returns null,
                    // an empty string or 0 is written instead, so each section record keeps its
                    // full line count.
                    sw.WriteLine(Model.SectionStoreAccess.TryGetSection(ss, out var sectionLabel) && sectionLabel != null ? sectionLabel.Label : string.Empty);
                    sw.WriteLine(Model.SectionStoreAccess.TryGetSection(ss, out var sectionDescription) && sectionDescription != null ? sectionDescription.Description : string.Empty);
                    sw.WriteLine(Model.SectionStoreAccess.TryGetSection(ss, out var sectionLengthUnits) && sectionLengthUnits != null ? sectionLengthUnits.LengthUnits : string.Empty);
                    sw.WriteLine(Model.SectionStoreAccess.TryGetSection(ss, out var sectionModel) && sectionModel != null ? sectionModel.Model : string.Empty);
                    sw.WriteLine(Model.SectionStoreAccess.TryGetSection(ss, out var sectionEdiStd) && sectionEdiStd != null ? sectionEdiStd.EdiStd : string.Empty);
                    sw.WriteLine(Model.SectionStoreAccess.TryGetSection(ss, out var sectionDesignation) && sectionDesignation != null ? sectionDesignation.Designation : string.Empty);
                    sw.WriteLine(Model.SectionStoreAccess.TryGetSection(ss, out var sectionD) && sectionD != null ? sectionD.D : 0.0);
                    sw.WriteLine(Model.SectionStoreAccess.TryGetSection(ss, out var sectionB) && sectionB != null ? sectionB.B : 0.0);
                    sw.WriteLine(Model.SectionStoreAccess.TryGetSection(ss, out var sectionBf) && sectionBf != null ? sectionBf.BF : 0.0);
                    sw.WriteLine(Model.SectionStoreAccess.TryGetSection(ss, out var sectionTf) && sectionTf != null ? sectionTf.TF : 0.0);
                    sw.WriteLine(Model.SectionStoreAccess.TryGetSection(ss, out var sectionBfb) && sectionBfb != null ? sectionBfb.BFB : 0.0);
                    sw.WriteLine(Model.SectionStoreAccess.TryGetSection(ss, out var sectionTfb) && sectionTfb != null ? sectionTfb.TFB : 0.0);
                    sw.WriteLine(Model.SectionStoreAccess.TryGetSection(ss, out var sectionTw) && sectionTw != null ? sectionTw.TW : 0.0);
                    sw.WriteLine(Model.SectionStoreAccess.TryGetSection(ss, out var sectionA) && sectionA != null ? sectionA.A : 0.0);
                    sw.WriteLine(Model.SectionStoreAccess.TryGetSection(ss, out var sectionI33) && sectionI33 != null ? sectionI33.I33 : 0.0);
                    sw.WriteLine(Model.SectionStoreAccess.TryGetSection(ss, out var sectionZ33) && sectionZ33 != null ? sectionZ33.Z33 : 0.0);
                    sw.WriteLine(Model.SectionStoreAccess.TryGetSection(ss, out var sectionAs3) && sectionAs3 != null ? sectionAs3.AS3 : 0.0);
                    sw.WriteLine(Model.SectionStoreAccess.TryGetSection(ss, out var sectionI22) && sectionI22 != null ? sectionI22.I22 : 0.0);
                    sw.WriteLine(Model.SectionStoreAccess.TryGetSection(ss, out var sectionZ22) && sectionZ22 != null ? sectionZ22.Z22 : 0.0);
                    sw.WriteLine(Model.SectionStoreAccess.TryGetSection(ss, out var sectionAs2) && sectionAs2 != null ? sectionAs2.AS2 : 0.0);
                    sw.WriteLine(Model.SectionStoreAccess.TryGetSection(ss, out var sectionJ) && sectionJ != null ? sectionJ.J : 0.0);
                    sw.WriteLine(Model.SectionStoreAccess.TryGetSection(ss, out var sectionX) && sectionX != null ? sectionX.X : 0.0);
                    sw.WriteLine(Model.SectionStoreAccess.TryGetSection(ss, out var sectionY) && sectionY != null ? sectionY.Y : 0.0);
                    sw.WriteLine(Model.SectionStoreAccess.TryGetSection(ss, out var sectionS33Pos) && sectionS33Pos != null ? sectionS33Pos.S33POS : 0.0);
                    sw.WriteLine(Model.SectionStoreAccess.TryGetSection(ss, out var sectionS33Neg) && sectionS33Neg != null ? sectionS33Neg.S33NEG : 0.0);
                    sw.WriteLine(Model.SectionStoreAccess.TryGetSection(ss, out var sectionS22Pos) && sectionS22Pos != null ? sectionS22Pos.S22POS : 0.0);
                    sw.WriteLine(Model.SectionStoreAccess.TryGetSection(ss, out var sectionS22Neg) && sectionS22Neg != null ? sectionS22Neg.S22NEG : 0.0);
                    sw.WriteLine(Model.SectionStoreAccess.TryGetSection(ss, out var sectionR33) && sectionR33 != null ? sectionR33.R33 : 0.0);
                    sw.WriteLine(Model.SectionStoreAccess.TryGetSection(ss, out var sectionR22) && sectionR22 != null ? sectionR22.R22 : 0.0);
                    sw.WriteLine(Model.SectionStoreAccess.TryGetSection(ss, out var sectionHt) && sectionHt != null ? sectionHt.HT : 0.0);
                    sw.WriteLine(Model.SectionStoreAccess.TryGetSection(ss, out var sectionOd) && sectionOd != null ? sectionOd.OD : 0.0);
                    sw.WriteLine(Model.SectionStoreAccess.TryGetSection(ss, out var sectionTdes) && sectionTdes != null ? sectionTdes.TDES : 0.0);
                    sw.WriteLine(Model.SectionStoreAccess.TryGetSection(ss, out var sectionMaterial) && sectionMaterial != null ? sectionMaterial.Material : 0);
                    sw.WriteLine(Model.SectionStoreAccess.TryGetSection(ss, out var sectionModifierArea) && sectionModifierArea != null ? sectionModifierArea.Modifiers.Area : 0.0);
                    sw.WriteLine(Model.SectionStoreAccess.TryGetSection(ss, out var sectionModifierShear2) && sectionModifierShear2 != null ? sectionModifierShear2.Modifiers.Shear2 : 0.0);
                    sw.WriteLine(Model.SectionStoreAccess.TryGetSection(ss, out var sectionModifierShear3) && sectionModifierShear3 != null ? sectionModifierShear3.Modifiers.Shear3 : 0.0);
                    sw.WriteLine(Model.SectionStoreAccess.TryGetSection(ss, out var sectionModifierTorsional) && sectionModifierTorsional != null ? sectionModifierTorsional.Modifiers.Torsional : 0.0);
                    sw.WriteLine(Model.SectionStoreAccess.TryGetSection(ss, out var sectionModifierI2) && sectionModifierI2 != null ? sectionModifierI2.Modifiers.I2 : 0.0);
                    sw.WriteLine(Model.SectionStoreAccess.TryGetSection(ss, out var sectionModifierI3) && sectionModifierI3 != null ? sectionModifierI3.Modifiers.I3 : 0.0);
                    sw.WriteLine(Model.SectionStoreAccess.TryGetSection(ss, out var sectionModifierMass) && sectionModifierMass != null ? sectionModifierMass.Modifiers.Mass : 0.0);
                    sw.WriteLine(Model.SectionStoreAccess.TryGetSection(ss, out var sectionModifierWeight) && sectionModifierWeight != null ? sectionModifierWeight.Modifiers.Weight : 0.0);
                    sw.WriteLine(Model.SectionStoreAccess.TryGetSection(ss, out var sectionDesignType) && sectionDesignType != null ? sectionDesignType.DesignType : 0);
                    sw.WriteLine(Model.SectionStoreAccess.TryGetSection(ss, out var sectionRebarMaterial1) && sectionRebarMaterial1 != null ? sectionRebarMaterial1.RebarMaterial1 : 0);
                    sw.WriteLine(Model.SectionStoreAccess.TryGetSection(ss, out var sectionRebarMaterial2) && sectionRebarMaterial2 != null ? sectionRebarMaterial2.RebarMaterial2 : 0);
                    sw.WriteLine(Model.SectionStoreAccess.TryGetSection(ss, out var sectionCoverTop) && sectionCoverTop != null ? sectionCoverTop.CoverTop : 0.0);
                    sw.WriteLine(Model.SectionStoreAccess.TryGetSection(ss, out var sectionCoverBottom) && sectionCoverBottom != null ? sectionCoverBottom.CoverBottom : 0.0);
                    sw.WriteLine(Model.SectionStoreAccess.TryGetSection(ss, out var sectionReinTopI) && sectionReinTopI != null ? sectionReinTopI.ReinTopI : 0.0);
                    sw.WriteLine(Model.SectionStoreAccess.TryGetSection(ss, out var sectionReinTopJ) && sectionReinTopJ != null ? sectionReinTopJ.ReinTopJ : 0.0);
                    sw.WriteLine(Model.SectionStoreAccess.TryGetSection(ss, out var sectionReinBottomI) && sectionReinBottomI != null ? sectionReinBottomI.ReinBottomI : 0.0);
                    sw.WriteLine(Model.SectionStoreAccess.TryGetSection(ss, out var sectionReinBottomJ) && sectionReinBottomJ != null ? sectionReinBottomJ.ReinBottomJ : 0.0);
                    sw.WriteLine(Model.SectionStoreAccess.TryGetSection(ss, out var sectionReinforcementCheck) && sectionReinforcementCheck != null ? sectionReinforcementCheck.ReinforcementToBeChecked : 0);
                    sw.WriteLine(Model.SectionStoreAccess.TryGetSection(ss, out var sectionReinforcementConfiguration) && sectionReinforcementConfiguration != null ? sectionReinforcementConfiguration.ReinforcementConfiguration : 0);
                    sw.WriteLine(Model.SectionStoreAccess.TryGetSection(ss, out var sectionTiesReinforcement) && sectionTiesReinforcement != null ? sectionTiesReinforcement.TiesReinforcement : 0);
                    sw.WriteLine(Model.SectionStoreAccess.TryGetSection(ss, out var sectionClearCover) && sectionClearCover != null ? sectionClearCover.ClearCover : 0.0);
                    sw.WriteLine(Model.SectionStoreAccess.TryGetSection(ss, out var sectionNumberOfLongitudinalBars2) && sectionNumberOfLongitudinalBars2 != null ? sectionNumberOfLongitudinalBars2.NumberOfLongitudinalBars2 : 0);
                    sw.WriteLine(Model.SectionStoreAccess.TryGetSection(ss, out var sectionNumberOfLongitudinalBars3) && sectionNumberOfLongitudinalBars3 != null ? sectionNumberOfLongitudinalBars3.NumberOfLongitudinalBars3 : 0);
                    sw.WriteLine(Model.SectionStoreAccess.TryGetSection(ss, out var sectionLongitudinalBarSize) && sectionLongitudinalBarSize != null ? sectionLongitudinalBarSize.LongitudinalBarSize : 0);
                    sw.WriteLine(Model.SectionStoreAccess.TryGetSection(ss, out var sectionCornerBarSize) && sectionCornerBarSize != null ? sectionCornerBarSize.CornerBarSize : 0);
                    sw.WriteLine(Model.SectionStoreAccess.TryGetSection(ss, out var sectionConfinementBarSize) && sectionConfinementBarSize != null ? sectionConfinementBarSize.ConfinementBarSize : 0);
                    sw.WriteLine(Model.SectionStoreAccess.TryGetSection(ss, out var sectionConfinementBarSpacing) && sectionConfinementBarSpacing != null ? sectionConfinementBarSpacing.ConfinementBarSpacing : 0.0);
                    sw.WriteLine(Model.SectionStoreAccess.TryGetSection(ss, out var sectionConfinementBars2) && sectionConfinementBars2 != null ? sectionConfinementBars2.NumberConfinementBars2 : 0);
                    sw.WriteLine(Model.SectionStoreAccess.TryGetSection(ss, out var sectionConfinementBars3) && sectionConfinementBars3 != null ? sectionConfinementBars3.NumberConfinementBars3 : 0);
                    sw.WriteLine(Model.SectionStoreAccess.TryGetSection(ss, out var sectionIsLoaded) && sectionIsLoaded != null ? sectionIsLoaded.IsLoaded : 0);
                    sw.WriteLine(Model.SectionStoreAccess.TryGetSection(ss, out var sectionTwb) && sectionTwb != null ? sectionTwb.TWB : 0.0);
                    sw.WriteLine(Model.SectionStoreAccess.TryGetSection(ss, out var sectionRotated33) && sectionRotated33 != null ? sectionRotated33.Rotated33 : 0);
                    sw.WriteLine(Model.SectionStoreAccess.TryGetSection(ss, out var sectionRotated22) && sectionRotated22 != null ? sectionRotated22.Rotated22 : 0);
                }
            }

            // One line per frame, in the same order as the frame records, giving the frame's
            // position in the section table just written.
            for (int i = 1; i <= selectedFrameCount; i++)
            {

                int q = ei[i];
                sectionNumber = Model.StructuralModelAnalysisBridge.GetFrameSection(q);
                sw.WriteLine(secneed[sectionNumber]);
            }

            // Slab table: the count of marked slabs, then one record per marked slab in ascending
            // model order.
            int p2 = 0;
            for (int ss = 1; ss <= Slab.Number; ss++)
            {

                if (slabneed[ss] == 1)
                    p2++;
            }
            sw.WriteLine(p2);
            p2 = 0;
            for (int ss = 1; ss <= Slab.Number; ss++)
            {

                if (slabneed[ss] == 1)
                {
                    // A slab that cannot be fetched gets no record and no position, so its geti2
                    // slot stays 0.
                    if (!Model.SlabStoreAccess.TryGetSlab(ss, out StructuralSlab slab) || slab == null)
                        continue;

                    p2++;
                    // geti2 maps the model slab number to its 1-based position among the written
                    // slab records.
                    geti2[ss] = p2;
                    sw.WriteLine(slab.Name);
                    sw.WriteLine(slab.MaterialIndex);
                    sw.WriteLine(slab.MType);
                    sw.WriteLine(slab.OneWay);
                    sw.WriteLine(slab.ProType);
                    sw.WriteLine(slab.Thickness);
                    sw.WriteLine(slab.OverallDepth);
                    sw.WriteLine(slab.SlabThickness);
                    sw.WriteLine(slab.StemWidthatTop);
                    sw.WriteLine(slab.StemWidthatBottom);
                    sw.WriteLine(slab.RibSpacing);
                    sw.WriteLine(slab.RibDirection);
                    sw.WriteLine(slab.RibSpacing1);
                    sw.WriteLine(slab.RibSpacing2);


                }
            }

            // Wall table in the same form as the slab table, with geti3 holding the positions.
            int p3 = 0;
            for (int ss = 1; ss <= Wall.Number; ss++)
            {
                if (wallneed[ss] == 1)
                    p3++;
            }

            sw.WriteLine(p3);
            p3 = 0;
            for (int ss = 1; ss <= Wall.Number; ss++)
            {
                if (wallneed[ss] == 1)
                {
                    // A wall that cannot be fetched gets no record and its geti3 slot stays 0.
                    if (!Model.WallStoreAccess.TryGetWall(ss, out StructuralWall wall) || wall == null)
                        continue;

                    p3++;
                    geti3[ss] = p3;
                    sw.WriteLine(wall.Name);
                    sw.WriteLine(wall.MaterialIndex);
                    sw.WriteLine(wall.MType);
                    sw.WriteLine(wall.ProType);
                    sw.WriteLine(wall.Thickness);
                }
            }

            // Footing table, with geti4 holding the positions.
            int p4 = 0;
            for (int ss = 1; ss <= Footing.Number; ss++)
            {
                if (footneed[ss] == 1)
                    p4++;
            }

            sw.WriteLine(p4);
            p4 = 0;
            for (int ss = 1; ss <= Footing.Number; ss++)
            {
                if (footneed[ss] == 1)
                {
                    p4++;
                    geti4[ss] = p4;
                    if (!Model.FootingStoreAccess.TryGetFooting(ss, out StructuralFooting footing) || footing == null)
                        continue;

                    sw.WriteLine(footing.Name);
                    sw.WriteLine(footing.MaterialIndex);
                    sw.WriteLine(footing.Material2Index);
                    sw.WriteLine(footing.MType);
                    sw.WriteLine(footing.ProType);
                    sw.WriteLine(footing.Thickness);
                    sw.WriteLine(footing.SoilIndex);
                    sw.WriteLine(footing.BaseLevel);
                    sw.WriteLine(footing.BaseLevelType);
                    sw.WriteLine(footing.Length);
                    sw.WriteLine(footing.Width);


                }
            }

            // Shell remap list, in the same order as the shell records. Types 1, 2 and 4 each
            // write their table position; shells of any other type write no line here.
            for (int i = 1; i <= selectedShellCount; i++)
            {

                int q = en[i];
                sectionNumber = Model.StructuralModelAnalysisBridge.GetShellSection(q);
                ww2 = Model.StructuralModelAnalysisBridge.GetShellType(q);
                if (ww2 == 1) sw.WriteLine(geti2[sectionNumber]);
                if (ww2 == 2) sw.WriteLine(geti3[sectionNumber]);
                if (ww2 == 4) sw.WriteLine(geti4[sectionNumber]);
            }

            // Arch wall section table: the count of sections marked by the selected arches, then
            // their records.
            int p5 = 0;
            for (int ss = 1; ss <= ArchWallS.Number; ss++)
            {
                if (geti5[ss] == 1)
                    p5++;
            }
            sw.WriteLine(p5);
            p5 = 0;
            for (int i = 1; i <= ArchWallS.Number; i++)
            {

                if (geti5[i] == 1)

                {
                    // A section that cannot be fetched is skipped and its nwalif slot stays 0.
                    if (!Model.ArchWallStoreAccess.TryGetArchWall(i, out StructuralArchWallSection archWallSection) || archWallSection == null)
                        continue;

                    p5++;
                    // nwalif maps the model arch wall section number to its 1-based position in
                    // this table.
                    nwalif[i] = p5;
                    sw.WriteLine(archWallSection.Name);
                    sw.WriteLine(archWallSection.Weight);
                    sw.WriteLine(archWallSection.Height);
                    sw.WriteLine(archWallSection.AllThickness);
                    sw.WriteLine(archWallSection.TotalThickness);
                    // The layer count precedes the layers. Each layer takes 4 lines: function,
                    // material, thickness and structural flag.
                    sw.WriteLine(archWallSection.LayersNumber);
                    for (int l1 = 1; l1 <= archWallSection.LayersNumber; l1++)
                    {
                        sw.WriteLine(Model.ArchWallStoreAccess.GetLayerFunction(archWallSection, l1, false));
                        sw.WriteLine(Model.ArchWallStoreAccess.GetLayerMaterial(archWallSection, l1, false));
                        sw.WriteLine(Model.ArchWallStoreAccess.GetLayerThickness(archWallSection, l1, false));
                        sw.WriteLine(Model.ArchWallStoreAccess.GetLayerStructural(archWallSection, l1, false));
                    }
                }




            }

            // One line per selected arch, in arcx2 order, giving its section's position in the
            // arch wall table.
            for (int mk = 1; mk <= somethingNeed; mk++)
            {

                int arc5 = arcx2[mk];
                sectionNumber = Model.ShellArchStoreAccess.EnsureShellArch(arc5).SectionIndex;
                sw.WriteLine(nwalif[sectionNumber]);
            }
            // Receives the selected arch list and its count and writes after every record above,
            // so it must run before the writer is closed.
            StructuralCopyPasteExtras.WriteBlockExtension(sw, arcx2, somethingNeed);
            // Closing flushes buffered output to the file.
            sw.Close();
            // Success is reported only after the whole file has been written and closed.
            ret = 1;
            return ret;
        }
    }
}
