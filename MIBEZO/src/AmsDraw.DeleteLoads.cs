/*
 * Removes loads from the frames, stairs and joints of the structural model, choosing frame and
 * stair loads by their integer style tag. Frame loads are read through
 * StructuralModelAnalysisBridge, filtered by a predicate on style, and written back packed from
 * slot 1 after the load count is reset. DeleteAllLoadsFromFrames then commits each frame through
 * StructuralModelMutationService. Stair loads live in parallel 1-based arrays on the main form's
 * StairElement entries and are removed in place by shifting later entries down. Joint Z loads lose
 * their PowerZs share, and a few thin helpers forward shell queries and slab-load insertion to
 * other services.
 */
using MIBEZO.Core.Model;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Policy;
using System.Windows.Forms;

namespace MIBEZO
{
    public partial class AmsDraw
    {
        /// <summary>
        /// Rebuilds a frame's distributed-load list without the loads whose style satisfies
        /// shouldRemoveLoad, and keeps the survivors in their original order. Every field of each
        /// kept load is first copied into a list. Only then is the count set to zero and the list
        /// written back to slots 1..n. Example: styles 0,2,0,1 with a style != 0 predicate keep old
        /// slots 1 and 3, which become slots 1 and 2.
        /// </summary>
        private static void CompactFrameDistributedLoads(int frameIndex, Func<int, bool> shouldRemoveLoad)
        {
            // Bridge slots are 1-based. A count of zero skips the loop, and the reset below then
            // leaves the frame with no distributed loads.
            int loadCount = StructuralModelAnalysisBridge.GetFrameLoadDNumber(frameIndex);
            var retainedLoads = new System.Collections.Generic.List<MIBEZO.Classes.StructuralDistributedLoad>(loadCount);

            for (int loadIndex = 1; loadIndex <= loadCount; loadIndex++)
            {
                // Style is read before anything else, so a load that is dropped costs only this
                // one bridge call. The same value is reused as the kept load's Style.
                int loadStyle = StructuralModelAnalysisBridge.GetFrameLoadDStyle(frameIndex, loadIndex);
                if (shouldRemoveLoad(loadStyle))
                    continue;

                retainedLoads.Add(new MIBEZO.Classes.StructuralDistributedLoad
                {
                    PatternIndex = StructuralModelAnalysisBridge.GetFrameLoadDPattern(frameIndex, loadIndex),
                    LoadType = StructuralModelAnalysisBridge.GetFrameLoadDType(frameIndex, loadIndex),
                    Direction = StructuralModelAnalysisBridge.GetFrameLoadDDirection(frameIndex, loadIndex),
                    Style = loadStyle,
                    Uniform = StructuralModelAnalysisBridge.GetFrameLoadDUniform(frameIndex, loadIndex),
                    Value1 = StructuralModelAnalysisBridge.GetFrameLoadDValue1(frameIndex, loadIndex),
                    Value2 = StructuralModelAnalysisBridge.GetFrameLoadDValue2(frameIndex, loadIndex),
                    Value3 = StructuralModelAnalysisBridge.GetFrameLoadDValue3(frameIndex, loadIndex),
                    Value4 = StructuralModelAnalysisBridge.GetFrameLoadDValue4(frameIndex, loadIndex),
                    Distance1 = StructuralModelAnalysisBridge.GetFrameLoadDDistance1(frameIndex, loadIndex),
                    Distance2 = StructuralModelAnalysisBridge.GetFrameLoadDDistance2(frameIndex, loadIndex),
                    Distance3 = StructuralModelAnalysisBridge.GetFrameLoadDDistance3(frameIndex, loadIndex),
                    Distance4 = StructuralModelAnalysisBridge.GetFrameLoadDDistance4(frameIndex, loadIndex)
                });
            }

            // The count is cleared before the write-back. The list index is 0-based, so each kept
            // load goes to slot loadIndex + 1.
            StructuralModelAnalysisBridge.SetFrameLoadDNumber(frameIndex, 0);
            for (int loadIndex = 0; loadIndex < retainedLoads.Count; loadIndex++)
            {
                var load = retainedLoads[loadIndex];
                StructuralModelAnalysisBridge.SetFrameDistributedLoad(
                    frameIndex,
                    loadIndex + 1,
                    load.PatternIndex,
                    load.LoadType,
                    load.Direction,
                    load.Style,
                    load.Uniform,
                    load.Value1,
                    load.Value2,
                    load.Value3,
                    load.Value4,
                    load.Distance1,
                    load.Distance2,
                    load.Distance3,
                    load.Distance4);
            }
        }

        /// <summary>
        /// Drops only distributed loads with a positive style, so style 0 and negative styles
        /// remain. Point loads are left untouched.
        /// </summary>
        public static void DeleteAllLoadsFromFrame1(int i)
        {
            CompactFrameDistributedLoads(i, style => style > 0);
        }

        /// <summary>
        /// Keeps only style-0 loads, both distributed and point. The frame is not committed here;
        /// DeleteAllLoadsFromFrames commits after calling this.
        /// </summary>
        public static void DeleteAllTransferredLoadsFromFrame(int i)
        {
            CompactFrameDistributedLoads(i, style => style != 0);
            CompactFramePointLoads(i, style => style != 0);
        }



        /// <summary>
        /// Point-load counterpart of CompactFrameDistributedLoads. It uses the same copy,
        /// reset-to-zero and 1-based rewrite, but each load has a single value and distance.
        /// </summary>
        private static void CompactFramePointLoads(int frameIndex, Func<int, bool> shouldRemoveLoad)
        {
            int loadCount = StructuralModelAnalysisBridge.GetFrameLoadPNumber(frameIndex);
            var retainedLoads = new System.Collections.Generic.List<MIBEZO.Classes.StructuralPointLoad>(loadCount);

            for (int loadIndex = 1; loadIndex <= loadCount; loadIndex++)
            {
                int loadStyle = StructuralModelAnalysisBridge.GetFrameLoadPStyle(frameIndex, loadIndex);
                if (shouldRemoveLoad(loadStyle))
                    continue;

                retainedLoads.Add(new MIBEZO.Classes.StructuralPointLoad
                {
                    PatternIndex = StructuralModelAnalysisBridge.GetFrameLoadPPattern(frameIndex, loadIndex),
                    LoadType = StructuralModelAnalysisBridge.GetFrameLoadPType(frameIndex, loadIndex),
                    Direction = StructuralModelAnalysisBridge.GetFrameLoadPDirection(frameIndex, loadIndex),
                    Style = loadStyle,
                    Value = StructuralModelAnalysisBridge.GetFrameLoadPValue(frameIndex, loadIndex),
                    Distance = StructuralModelAnalysisBridge.GetFrameLoadPDistance(frameIndex, loadIndex)
                });
            }

            StructuralModelAnalysisBridge.SetFrameLoadPNumber(frameIndex, 0);
            for (int loadIndex = 0; loadIndex < retainedLoads.Count; loadIndex++)
            {
                var load = retainedLoads[loadIndex];
                StructuralModelAnalysisBridge.SetFramePointLoad(
                    frameIndex,
                    loadIndex + 1,
                    load.PatternIndex,
                    load.LoadType,
                    load.Direction,
                    load.Style,
                    load.Value,
                    load.Distance);
            }
        }

        /// <summary>
        /// Clears transferred shell loads through ArchWallLoadTransfer, then removes every
        /// nonzero-style load from all frames and all stairs. Each frame is committed right after
        /// its compaction. Stair arrays are edited in place on the main form and are not passed to
        /// any commit call here.
        /// </summary>
        public static void DeleteAllLoadsFromFrames()
        {
           // The main form is fetched once, and each stair access below casts it to MainForm to
           // reach the StairElement arrays.
           Form frm = MainForm.TryGetMainForm();

            ArchWallLoadTransfer.ClearTransferredShellLoads();

            for (int i = 1; i <= StructuralModelAnalysisBridge.GetFrameCount(); i++)
            {
                // Compaction runs before CommitFrame so that the filtered list is what gets
                // committed.
                DeleteAllTransferredLoadsFromFrame(i);
                StructuralModelMutationService.CommitFrame(i);
            }

            //Stairs

            for (int i = 1; i <= Stair.Number; i++)
            {
                // max keeps the original load count and bounds every scan, even as LoadDNumber
                // shrinks. iii counts passes, and ii is the slot where the next pass starts.
                int max = ((MainForm)frm).StairElement[i].LoadDNumber;
                int iii = 0;
                int ii = 1;
            Start2:
                iii = iii + 1;
                // Example with styles 1,0,2 (max 3): pass 1 removes slot 1, giving 0,2 and count
                // 2. Pass 2 starts at slot 1 and removes slot 2, giving count 1. Pass 3 finds only
                // style 0 up to slot 3 and ends, leaving the style-0 load in slot 1.
                for (int j = ii; j <= max; j++)
                {
                    if (((MainForm)frm).StairElement[i].LoadDStyle[j] != 0)
                    {
                        // Removing slot j moves the entry from j+1 into j, so the next pass
                        // resumes at j to test that entry. Earlier slots were already checked and
                        // do not move.
                        ii = j;


                        ((MainForm)frm).StairElement[i].LoadDNumber = ((MainForm)frm).StairElement[i].LoadDNumber - 1;
                        // After the count drops by one, k runs only to the new count, so the last
                        // read is k + 1 = old count and the read stays within the loads that
                        // existed.
                        for (int k = j; k <= ((MainForm)frm).StairElement[i].LoadDNumber; k++)
                        {
                            ((MainForm)frm).StairElement[i].LoadDValue1[k] = ((MainForm)frm).StairElement[i].LoadDValue1[k + 1];
                            ((MainForm)frm).StairElement[i].LoadDValue2[k] = ((MainForm)frm).StairElement[i].LoadDValue2[k + 1];
                            ((MainForm)frm).StairElement[i].LoadDValue3[k] = ((MainForm)frm).StairElement[i].LoadDValue3[k + 1];
                            ((MainForm)frm).StairElement[i].LoadDValue4[k] = ((MainForm)frm).StairElement[i].LoadDValue4[k + 1];
                            ((MainForm)frm).StairElement[i].LoadDDistance1[k] = ((MainForm)frm).StairElement[i].LoadDDistance1[k + 1];
                            ((MainForm)frm).StairElement[i].LoadDDistance2[k] = ((MainForm)frm).StairElement[i].LoadDDistance2[k + 1];
                            ((MainForm)frm).StairElement[i].LoadDDistance3[k] = ((MainForm)frm).StairElement[i].LoadDDistance3[k + 1];
                            ((MainForm)frm).StairElement[i].LoadDDistance4[k] = ((MainForm)frm).StairElement[i].LoadDDistance4[k + 1];
                            ((MainForm)frm).StairElement[i].LoadDType[k] = ((MainForm)frm).StairElement[i].LoadDType[k + 1];
                            ((MainForm)frm).StairElement[i].LoadDUniform[k] = ((MainForm)frm).StairElement[i].LoadDUniform[k + 1];
                            ((MainForm)frm).StairElement[i].LoadDDirection[k] = ((MainForm)frm).StairElement[i].LoadDDirection[k + 1];
                            ((MainForm)frm).StairElement[i].LoadDPattern[k] = ((MainForm)frm).StairElement[i].LoadDPattern[k + 1];
                            ((MainForm)frm).StairElement[i].LoadDStyle[k] = ((MainForm)frm).StairElement[i].LoadDStyle[k + 1];



                        }

                        ((MainForm)frm).StairElement[i].LoadDStyle[((MainForm)frm).StairElement[i].LoadDNumber + 1] = 0;
                        // The vacated last slot had its style set to 0 just above. Scans still run
                        // to the original max, so a leftover nonzero style there would be matched
                        // again and lower the count a second time. The iii < max + 1 test limits
                        // restarts to max + 1 passes; once that limit is reached, the for loop
                        // simply continues from j + 1.
                        if (iii < max + 1)
                            goto Start2;
                    }
                }

                // Point loads go through the same shift-down and restart scheme. max, iii and ii
                // are reset, and the restart label is Start3.
                max = ((MainForm)frm).StairElement[i].LoadPNumber;
                iii = 0;
                ii = 1;
            Start3:
                iii = iii + 1;
                for (int j = ii; j <= max; j++)
                {
                    if (((MainForm)frm).StairElement[i].LoadPStyle[j] != 0)
                    {
                        ii = j;


                        ((MainForm)frm).StairElement[i].LoadPNumber = ((MainForm)frm).StairElement[i].LoadPNumber - 1;
                        // As with distributed loads, k stops at the new count, so the value,
                        // distance, type, direction, pattern and style arrays each shift down one
                        // place.
                        for (int k = j; k <= ((MainForm)frm).StairElement[i].LoadPNumber; k++)
                        {

                            ((MainForm)frm).StairElement[i].LoadPValue[k] = ((MainForm)frm).StairElement[i].LoadPValue[k + 1];
                            ((MainForm)frm).StairElement[i].LoadPDistance[k] = ((MainForm)frm).StairElement[i].LoadPDistance[k + 1];
                            ((MainForm)frm).StairElement[i].LoadPType[k] = ((MainForm)frm).StairElement[i].LoadPType[k + 1];
                            ((MainForm)frm).StairElement[i].LoadPDirection[k] = ((MainForm)frm).StairElement[i].LoadPDirection[k + 1];
                            ((MainForm)frm).StairElement[i].LoadPPattern[k] = ((MainForm)frm).StairElement[i].LoadPPattern[k + 1];
                            ((MainForm)frm).StairElement[i].LoadPStyle[k] = ((MainForm)frm).StairElement[i].LoadPStyle[k + 1];
                        }

                        ((MainForm)frm).StairElement[i].LoadPStyle[((MainForm)frm).StairElement[i].LoadPNumber + 1] = 0;




                        // Same pass limit as for distributed loads, based on the original
                        // point-load count.
                        if (iii < max + 1)
                            goto Start3;
                    }
                }

            }




        }
        /// <summary>
        /// For every joint and every pattern, subtracts PowerZs from PowerZ, zeroes PowerZs, and
        /// then commits the joint. Example: PowerZ 12 and PowerZs 5 become 7 and 0. A second run
        /// changes nothing because PowerZs is then 0.
        /// </summary>
        public static void DeleteAllLoadsFromNodes()
        {
            for (int i = 1; i <= StructuralModelAnalysisBridge.GetJointCount(); i++)
            {
                // The pattern index starts at 0 and includes Loads.Number, so Loads.Number + 1
                // pattern entries are processed per joint.
                for (int j = 0; j <= Loads.Number; j++)
                {

                    // The difference is computed before PowerZs is cleared; clearing first would
                    // subtract 0.
                    double ll = StructuralModelAnalysisBridge.GetPowerZ(i, j) - StructuralModelAnalysisBridge.GetPowerZs(i, j);
                    StructuralModelAnalysisBridge.SetPowerZ(i, j, ll);
                    StructuralModelAnalysisBridge.SetPowerZs(i, j, 0);

                }
                // The commit comes after all patterns of the joint are updated, so each joint is
                // committed once.
                StructuralModelMutationService.CommitJoint(i);
            }
        }

        /// <summary>
        /// Removes only the distributed and point loads whose style equals hala, keeping every
        /// other style.
        /// </summary>
        private static void DeleteAllLoadsFromFrame(int i, int hala)
        {
            // No CommitFrame call is made here, unlike in DeleteAllLoadsFromFrames.
            CompactFrameDistributedLoads(i, style => style == hala);
            CompactFramePointLoads(i, style => style == hala);
        }

        /// <summary>
        /// Stair counterpart of DeleteAllLoadsFromFrame: removes the distributed and point loads of
        /// stair i whose style equals hala. It uses the same shift-down, restart and pass-limit
        /// scheme as the stair loop in DeleteAllLoadsFromFrames, matching on equality instead of
        /// nonzero.
        /// </summary>
        private static void DeleteAllLoadsFromStair(int i, int hala)
        {
            Form frm = MainForm.TryGetMainForm();

            // max is the count before any removal, and all passes below scan up to it.
            int max = ((MainForm)frm).StairElement[i].LoadDNumber;
            int iii = 0;
            int ii = 1;
        Start2:
            iii = iii + 1;
            for (int j = ii; j <= max; j++)
            {
                if (((MainForm)frm).StairElement[i].LoadDStyle[j] == hala)
                {
                    // The next pass resumes at j, where the shifted-down entry now sits.
                    ii = j;


                    ((MainForm)frm).StairElement[i].LoadDNumber = ((MainForm)frm).StairElement[i].LoadDNumber - 1;
                    // The loop bound is the already-decremented count, so the copy reads up to the
                    // old last slot.
                    for (int k = j; k <= ((MainForm)frm).StairElement[i].LoadDNumber; k++)
                    {
                        ((MainForm)frm).StairElement[i].LoadDValue1[k] = ((MainForm)frm).StairElement[i].LoadDValue1[k + 1];
                        ((MainForm)frm).StairElement[i].LoadDValue2[k] = ((MainForm)frm).StairElement[i].LoadDValue2[k + 1];
                        ((MainForm)frm).StairElement[i].LoadDValue3[k] = ((MainForm)frm).StairElement[i].LoadDValue3[k + 1];
                        ((MainForm)frm).StairElement[i].LoadDValue4[k] = ((MainForm)frm).StairElement[i].LoadDValue4[k + 1];
                        ((MainForm)frm).StairElement[i].LoadDDistance1[k] = ((MainForm)frm).StairElement[i].LoadDDistance1[k + 1];
                        ((MainForm)frm).StairElement[i].LoadDDistance2[k] = ((MainForm)frm).StairElement[i].LoadDDistance2[k + 1];
                        ((MainForm)frm).StairElement[i].LoadDDistance3[k] = ((MainForm)frm).StairElement[i].LoadDDistance3[k + 1];
                        ((MainForm)frm).StairElement[i].LoadDDistance4[k] = ((MainForm)frm).StairElement[i].LoadDDistance4[k + 1];
                        ((MainForm)frm).StairElement[i].LoadDType[k] = ((MainForm)frm).StairElement[i].LoadDType[k + 1];
                        ((MainForm)frm).StairElement[i].LoadDUniform[k] = ((MainForm)frm).StairElement[i].LoadDUniform[k + 1];
                        ((MainForm)frm).StairElement[i].LoadDDirection[k] = ((MainForm)frm).StairElement[i].LoadDDirection[k + 1];
                        ((MainForm)frm).StairElement[i].LoadDPattern[k] = ((MainForm)frm).StairElement[i].LoadDPattern[k + 1];
                        ((MainForm)frm).StairElement[i].LoadDStyle[k] = ((MainForm)frm).StairElement[i].LoadDStyle[k + 1];



                    }

                    ((MainForm)frm).StairElement[i].LoadDStyle[((MainForm)frm).StairElement[i].LoadDNumber + 1] = 0;
                    if (iii < max + 1)
                        goto Start2;
                }
            }

            // max, iii and ii are reset for the point-load arrays, which are handled independently
            // of the distributed loads.
            max = ((MainForm)frm).StairElement[i].LoadPNumber;
            iii = 0;
            ii = 1;
        Start3:
            iii = iii + 1;
            for (int j = ii; j <= max; j++)
            {
                if (((MainForm)frm).StairElement[i].LoadPStyle[j] == hala)
                {
                    // As above, the point-load pass resumes at the removed slot.
                    ii = j;


                    ((MainForm)frm).StairElement[i].LoadPNumber = ((MainForm)frm).StairElement[i].LoadPNumber - 1;
                    for (int k = j; k <= ((MainForm)frm).StairElement[i].LoadPNumber; k++)
                    {

                        ((MainForm)frm).StairElement[i].LoadPValue[k] = ((MainForm)frm).StairElement[i].LoadPValue[k + 1];
                        ((MainForm)frm).StairElement[i].LoadPDistance[k] = ((MainForm)frm).StairElement[i].LoadPDistance[k + 1];
                        ((MainForm)frm).StairElement[i].LoadPType[k] = ((MainForm)frm).StairElement[i].LoadPType[k + 1];
                        ((MainForm)frm).StairElement[i].LoadPDirection[k] = ((MainForm)frm).StairElement[i].LoadPDirection[k + 1];
                        ((MainForm)frm).StairElement[i].LoadPPattern[k] = ((MainForm)frm).StairElement[i].LoadPPattern[k + 1];
                        ((MainForm)frm).StairElement[i].LoadPStyle[k] = ((MainForm)frm).StairElement[i].LoadPStyle[k + 1];
                    }

                    ((MainForm)frm).StairElement[i].LoadPStyle[((MainForm)frm).StairElement[i].LoadPNumber + 1] = 0;




                    if (iii < max + 1)
                        goto Start3;
                }
            }

        }

        /// <summary>
        /// These wrappers pass the shell type, section, point count, joint number and rotation
        /// angle for shellIndex straight to the bridge unchanged.
        /// </summary>
        private static int LegacyShellTypeForLoadTransfer(int shellIndex) =>
            StructuralModelAnalysisBridge.GetShellType(shellIndex);

        private static int LegacyShellSectionForLoadTransfer(int shellIndex) =>
            StructuralModelAnalysisBridge.GetShellSection(shellIndex);

        private static int LegacyShellPointCountForLoadTransfer(int shellIndex) =>
            StructuralModelAnalysisBridge.GetShellPointNumbers(shellIndex);

        private static int LegacyShellJointForLoadTransfer(int shellIndex, int pointIndex) =>
            StructuralModelAnalysisBridge.GetShellJointNo(shellIndex, pointIndex);

        private static double LegacyShellRotateAngleForLoadTransfer(int shellIndex) =>
            StructuralModelAnalysisBridge.GetShellRotateAngle(shellIndex);


        /// <summary>
        /// Returns without doing anything when frame index j is outside 1..GetFrameCount().
        /// Otherwise it passes all arguments unchanged to
        /// SlabLoadTransferEngine.InsertAllLoadsOnStoreFrame; i is not checked here.
        /// </summary>
        public static void InsertLoadsFromSlabs(int i, int j, double Dis1, double Dis2, double Val1, double Val2)
        {
            if (j < 1 || j > StructuralModelAnalysisBridge.GetFrameCount()) return;
            SlabLoadTransferEngine.InsertAllLoadsOnStoreFrame(i, j, Dis1, Dis2, Val1, Val2);
        }

        /// <summary>
        /// Commits frames 1 through GetFrameCount() in order, one CommitFrame call per frame.
        /// </summary>
        private static void CommitAllFrameLoadsToStore()
        {
            for (int f = 1; f <= StructuralModelAnalysisBridge.GetFrameCount(); f++)
                StructuralModelMutationService.CommitFrame(f);
        }
    }
}
