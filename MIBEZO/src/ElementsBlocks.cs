/*
 * Copies selected structural elements into a line-based text block file and pastes such a file
 * back into the model at a new position. SaveBlock1 collects the selected frames and shells and
 * numbers their joints locally from 1. It picks a base point, then writes joints, joint records,
 * frames, shells and selected arch walls in one fixed sequence. PasteBlock1 reads that same
 * sequence and shifts every point by the gap between the stored base point and the requested end
 * point. It then finds or creates joints, adds frames, shells and arch walls, and refreshes
 * connections and views. The two methods share only the file, so a field added on one side must be
 * added at the same place on the other.
 */
using MIBEZO.Classes;
using MIBEZO.Core.Model;
using System;
using System.IO;
using System.Windows.Forms;
namespace MIBEZO
{
  public partial class ElementsBlocks
  {
    /// <summary>
    /// Arrays here are 1-based with slot 0 unused, matching the model's 1-based element numbers.
    /// With hala equal to 0, the passed start coordinates are replaced by the minimum corner of the
    /// selection; with any other value they are written as given. A blank or whitespace theName
    /// writes to the shared FileToCopy target, otherwise to a .abf file named from theName under
    /// Blocks.
    /// </summary>
    public static void SaveBlock1(int hala, double startX, double startY, double startZ, string theName)
    {
      var singApp = MainForm.TryGetMainForm();
      var selectedFrameCount = 0;
      // Each array is sized to the model count plus one, so the largest model index fits; a
      // selected count can never exceed the model count.
      var selectedFrames = new int[StructuralModelAnalysisBridge.GetFrameCount() + 1];
      var frameFirstLocalJoint = new int[StructuralModelAnalysisBridge.GetFrameCount() + 1];
      var frameSecondLocalJoint = new int[StructuralModelAnalysisBridge.GetFrameCount() + 1];
      var selectedShellCount = 0;
      var selectedShells = new int[StructuralModelAnalysisBridge.GetShellCount() + 1];
      // One row per selected shell and one column per shell point; column 0 is unused, so a shell
      // can list points 1 to 199.
      var shellLocalJoints = new int[StructuralModelAnalysisBridge.GetShellCount() + 1, 200];
      var localJointCount = 0;
      // Maps a local joint number (1..localJointCount) to its model joint number; each model joint
      // is stored once however many selected elements share it, so the model's joint count bounds
      // the size.
      var localJointModelNumbers = new int[StructuralModelAnalysisBridge.GetJointCount() + 1];
      var modelJoint = 0;
      var secondModelJoint = 0;
      // Example: frames 4 (joints 7, 9) and 6 (joints 9, 12) are selected; local joints become
      // 1→7, 2→9, 3→12, frame 4 gets local ends (1, 2) and frame 6 gets (2, 3).
      for (var index = 1; index <= StructuralModelAnalysisBridge.GetFrameCount(); ++index)
      {
        if (StructuralModelAnalysisBridge.GetFrameSelected(index) == 1)
        {
          ++selectedFrameCount;
          selectedFrames[selectedFrameCount] = index;
          modelJoint = StructuralModelAnalysisBridge.GetFrameFirstJoint(index);
          secondModelJoint = StructuralModelAnalysisBridge.GetFrameSecondJoint(index);
          // Linear search among joints already numbered; 0 means not yet seen, which is why local
          // numbering starts at 1.
          var found1 = 0;
          for (var index1 = 1; index1 <= localJointCount; ++index1)
          {
            if (localJointModelNumbers[index1] == modelJoint)
            {
              found1 = index1;
              break;
            }
          }

          if (found1 == 0)
          {
            ++localJointCount;
            localJointModelNumbers[localJointCount] = modelJoint;
            found1 = localJointCount;
          }
          frameFirstLocalJoint[selectedFrameCount] = found1;

          // The second end may match the joint just added for the first end, so the lookup runs
          // again over the updated list.
          var found2 = 0;
          for (var index2 = 1; index2 <= localJointCount; ++index2)
          {
            if (localJointModelNumbers[index2] == secondModelJoint)
            {
              found2 = index2;
              break;
            }
          }

          if (found2 == 0)
          {
            ++localJointCount;
            localJointModelNumbers[localJointCount] = secondModelJoint;
            found2 = localJointCount;
          }
          frameSecondLocalJoint[selectedFrameCount] = found2;
        }
      }

      // Shell corner joints join the same local list, so a joint shared by a frame and a shell
      // gets a single local number.
      for (var index3 = 1; index3 <= StructuralModelAnalysisBridge.GetShellCount(); ++index3)
      {
        if (StructuralModelAnalysisBridge.GetShellSelected(index3) == 1)
        {
          ++selectedShellCount;
          selectedShells[selectedShellCount] = index3;
          for (var index4 = 1; index4 <= StructuralModelAnalysisBridge.GetShellPointNumbers(index3); ++index4)
          {
            modelJoint = StructuralModelAnalysisBridge.GetShellJointNo(index3, index4);
            var found = 0;
            for (var index5 = 1; index5 <= localJointCount; ++index5)
            {
              if (localJointModelNumbers[index5] == modelJoint)
              {
                found = index5;
                break;
              }
            }

            if (found == 0)
            {
              ++localJointCount;
              localJointModelNumbers[localJointCount] = modelJoint;
              found = localJointCount;
            }
            shellLocalJoints[selectedShellCount, index4] = found;
          }
        }
      }

      // Arch walls carry their own coordinates rather than model joints, so they are checked
      // separately for the empty-selection test.
      var hasSelectedArchWall = 0;
      for (var index = 1; index <= ShellArch.Number; ++index)
      {
        if (ShellArchStoreAccess.EnsureShellArch(index).Selected == 1)
        {
          hasSelectedArchWall = 1;
          break;
        }
      }

      // Nothing is written and no file is created when there are no local joints, no selected arch
      // wall and no selected stairs; the non-short-circuit & evaluates all three terms, including
      // the stair query.
      if (localJointCount == 0 & hasSelectedArchWall == 0 & !StructuralCopyPasteExtras.HasSelectedStairs())
      {
        return;
      }
      // Directory.GetParent on a path ending in a separator returns that path without the
      // separator, so savePath names FileToCopy itself, opened below as a file.
      var savePath = Convert.ToString(Directory.GetParent(Myglobals.theApplicationData + "/Blocks/FileToCopy/"));
      var usesCopyFile = 0;
      if (string.IsNullOrWhiteSpace(theName))
        usesCopyFile = 1;
      if (usesCopyFile == 0)
        savePath = Convert.ToString(Directory.GetParent(Myglobals.theApplicationData + "/Blocks/" + theName + ".abf/"));
      // StreamWriter replaces any existing file at this path.
      var blockWriter = new StreamWriter(savePath);
      if (hala == 0)
      {
        // Each axis starts at 1,000,000 so that the first smaller coordinate replaces it; joints,
        // selected arch wall points and selected stairs all feed the minimum.
        startX = 1000000.0;
        startY = 1000000.0;
        startZ = 1000000.0;
        for (var index8 = 1; index8 <= localJointCount; ++index8)
        {
          var index9 = localJointModelNumbers[index8];
          if (StructuralModelAnalysisBridge.GetX(index9) < startX)
            startX = StructuralModelAnalysisBridge.GetX(index9);
          if (StructuralModelAnalysisBridge.GetY(index9) < startY)
            startY = StructuralModelAnalysisBridge.GetY(index9);
          if (StructuralModelAnalysisBridge.GetZ(index9) < startZ)
            startZ = StructuralModelAnalysisBridge.GetZ(index9);
        }

        for (var index10 = 1; index10 <= ShellArch.Number; ++index10)
        {
          if (ShellArchStoreAccess.EnsureShellArch(index10).Selected == 1)
          {
            // Points are visited from last to first; the order has no effect on the minimum.
            for (var pointNumbers = ShellArchStoreAccess.EnsureShellArch(index10).PointNumbers; pointNumbers >= 1;
                 --pointNumbers)
            {
              if (ShellArchStoreAccess.EnsureShellArch(index10).PointXReal[pointNumbers] < startX)
                startX = ShellArchStoreAccess.EnsureShellArch(index10).PointXReal[pointNumbers];
              if (ShellArchStoreAccess.EnsureShellArch(index10).PointYReal[pointNumbers] < startY)
                startY = ShellArchStoreAccess.EnsureShellArch(index10).PointYReal[pointNumbers];
              if (ShellArchStoreAccess.EnsureShellArch(index10).PointZReal[pointNumbers] < startZ)
                startZ = ShellArchStoreAccess.EnsureShellArch(index10).PointZReal[pointNumbers];
            }
          }
        }

        for (var index = 1; index <= Stair.Number; ++index)
        {
          StairElements localStairElements;
          // Stairs that are missing from the store or not selected are skipped; here stairs only
          // shift the base point and the empty-selection test.
          if (!(StairStoreAccess.TryGetStair(index, out localStairElements) && localStairElements != null) ||
              localStairElements.Selected != 1)
          {
            continue;
          }

          for (int point = 1; point <= localStairElements.PointNumbers; point++)
          {
            if (localStairElements.PointXR[point] < startX) startX = localStairElements.PointXR[point];
            if (localStairElements.PointYR[point] < startY) startY = localStairElements.PointYR[point];
            if (localStairElements.PointZR[point] < startZ) startZ = localStairElements.PointZR[point];
          }
        }
      }
      // The base point is written after the hala == 0 branch above, so with hala == 0 the file
      // holds the minimum corner.
      blockWriter.WriteLine(startX);
      blockWriter.WriteLine(startY);
      blockWriter.WriteLine(startZ);
      blockWriter.WriteLine(localJointCount);
      for (var index6 = 1; index6 <= localJointCount; ++index6)
      {
        var index7 = localJointModelNumbers[index6];
        blockWriter.WriteLine(StructuralModelAnalysisBridge.GetX(index7));
        blockWriter.WriteLine(StructuralModelAnalysisBridge.GetY(index7));
        blockWriter.WriteLine(StructuralModelAnalysisBridge.GetZ(index7));
      }

      // Assignment records follow in the same local order as the coordinates. Loads.Number is
      // passed here, and again when reading on paste, where it is the pasting model's value at
      // that time.
      for (var index11 = 1; index11 <= localJointCount; ++index11)
      {
        var index12 = localJointModelNumbers[index11];
        StructuralModelAnalysisBridge.WriteJointBlockAssignmentRecord(blockWriter, index12, Loads.Number);
      }

      // Frame ends are stored as local joint numbers, not model numbers, so paste can map them
      // onto whichever model joints the shifted points land on.
      blockWriter.WriteLine(selectedFrameCount);
      for (var index13 = 1; index13 <= selectedFrameCount; ++index13)
      {
        var frameNo = selectedFrames[index13];
        blockWriter.WriteLine(frameFirstLocalJoint[index13]);
        blockWriter.WriteLine(frameSecondLocalJoint[index13]);
        blockWriter.WriteLine(StructuralModelAnalysisBridge.GetFrameLength(frameNo));
        blockWriter.WriteLine(StructuralModelAnalysisBridge.GetFrameType(frameNo));
        blockWriter.WriteLine(StructuralModelAnalysisBridge.GetFrameSecondary(frameNo));
        blockWriter.WriteLine(StructuralModelAnalysisBridge.GetFrameDeltaX1(frameNo));
        blockWriter.WriteLine(StructuralModelAnalysisBridge.GetFrameDeltaY1(frameNo));
        blockWriter.WriteLine(StructuralModelAnalysisBridge.GetFrameDeltaZ1(frameNo));
        blockWriter.WriteLine(StructuralModelAnalysisBridge.GetFrameDeltaX2(frameNo));
        blockWriter.WriteLine(StructuralModelAnalysisBridge.GetFrameDeltaY2(frameNo));
        blockWriter.WriteLine(StructuralModelAnalysisBridge.GetFrameDeltaZ2(frameNo));
        blockWriter.WriteLine(StructuralModelAnalysisBridge.GetFrameSection(frameNo));
        blockWriter.WriteLine(StructuralModelAnalysisBridge.GetFrameRotateAngle(frameNo));
        blockWriter.WriteLine(StructuralModelAnalysisBridge.GetFrameReleaseAxialI(frameNo));
        blockWriter.WriteLine(StructuralModelAnalysisBridge.GetFrameReleaseShear2I(frameNo));
        blockWriter.WriteLine(StructuralModelAnalysisBridge.GetFrameReleaseShear3I(frameNo));
        blockWriter.WriteLine(StructuralModelAnalysisBridge.GetFrameReleaseTorsionI(frameNo));
        blockWriter.WriteLine(StructuralModelAnalysisBridge.GetFrameReleaseMoment22I(frameNo));
        blockWriter.WriteLine(StructuralModelAnalysisBridge.GetFrameReleaseMoment33I(frameNo));
        blockWriter.WriteLine(StructuralModelAnalysisBridge.GetFrameReleaseAxialJ(frameNo));
        blockWriter.WriteLine(StructuralModelAnalysisBridge.GetFrameReleaseShear2J(frameNo));
        blockWriter.WriteLine(StructuralModelAnalysisBridge.GetFrameReleaseShear3J(frameNo));
        blockWriter.WriteLine(StructuralModelAnalysisBridge.GetFrameReleaseTorsionJ(frameNo));
        blockWriter.WriteLine(StructuralModelAnalysisBridge.GetFrameReleaseMoment22J(frameNo));
        blockWriter.WriteLine(StructuralModelAnalysisBridge.GetFrameReleaseMoment33J(frameNo));
        blockWriter.WriteLine(StructuralModelAnalysisBridge.GetFrameModifiersArea(frameNo));
        blockWriter.WriteLine(StructuralModelAnalysisBridge.GetFrameModifiersShear2(frameNo));
        blockWriter.WriteLine(StructuralModelAnalysisBridge.GetFrameModifiersShear3(frameNo));
        blockWriter.WriteLine(StructuralModelAnalysisBridge.GetFrameModifiersTorsional(frameNo));
        blockWriter.WriteLine(StructuralModelAnalysisBridge.GetFrameModifiersI2(frameNo));
        blockWriter.WriteLine(StructuralModelAnalysisBridge.GetFrameModifiersI3(frameNo));
        blockWriter.WriteLine(StructuralModelAnalysisBridge.GetFrameModifiersMass(frameNo));
        blockWriter.WriteLine(StructuralModelAnalysisBridge.GetFrameModifiersWeight(frameNo));
        // Each load count is written just before its entries, telling the reader how many groups
        // of lines to consume.
        var frameLoadDnumber = StructuralModelAnalysisBridge.GetFrameLoadDNumber(frameNo);
        var frameLoadPnumber = StructuralModelAnalysisBridge.GetFrameLoadPNumber(frameNo);
        blockWriter.WriteLine(frameLoadDnumber);
        for (var index15 = 1; index15 <= frameLoadDnumber; ++index15)
        {
          blockWriter.WriteLine(StructuralModelAnalysisBridge.GetFrameLoadDValue1(frameNo, index15));
          blockWriter.WriteLine(StructuralModelAnalysisBridge.GetFrameLoadDValue2(frameNo, index15));
          blockWriter.WriteLine(StructuralModelAnalysisBridge.GetFrameLoadDValue3(frameNo, index15));
          blockWriter.WriteLine(StructuralModelAnalysisBridge.GetFrameLoadDValue4(frameNo, index15));
          blockWriter.WriteLine(StructuralModelAnalysisBridge.GetFrameLoadDDistance1(frameNo, index15));
          blockWriter.WriteLine(StructuralModelAnalysisBridge.GetFrameLoadDDistance2(frameNo, index15));
          blockWriter.WriteLine(StructuralModelAnalysisBridge.GetFrameLoadDDistance3(frameNo, index15));
          blockWriter.WriteLine(StructuralModelAnalysisBridge.GetFrameLoadDDistance4(frameNo, index15));
          blockWriter.WriteLine(StructuralModelAnalysisBridge.GetFrameLoadDType(frameNo, index15));
          blockWriter.WriteLine(StructuralModelAnalysisBridge.GetFrameLoadDUniform(frameNo, index15));
          blockWriter.WriteLine(StructuralModelAnalysisBridge.GetFrameLoadDDirection(frameNo, index15));
          blockWriter.WriteLine(StructuralModelAnalysisBridge.GetFrameLoadDPattern(frameNo, index15));
          blockWriter.WriteLine(StructuralModelAnalysisBridge.GetFrameLoadDStyle(frameNo, index15));
        }

        blockWriter.WriteLine(frameLoadPnumber);
        for (var index16 = 1; index16 <= frameLoadPnumber; ++index16)
        {
          blockWriter.WriteLine(StructuralModelAnalysisBridge.GetFrameLoadPValue(frameNo, index16));
          blockWriter.WriteLine(StructuralModelAnalysisBridge.GetFrameLoadPDistance(frameNo, index16));
          blockWriter.WriteLine(StructuralModelAnalysisBridge.GetFrameLoadPType(frameNo, index16));
          blockWriter.WriteLine(StructuralModelAnalysisBridge.GetFrameLoadPDirection(frameNo, index16));
          blockWriter.WriteLine(StructuralModelAnalysisBridge.GetFrameLoadPPattern(frameNo, index16));
          blockWriter.WriteLine(StructuralModelAnalysisBridge.GetFrameLoadPStyle(frameNo, index16));
        }

        blockWriter.WriteLine(StructuralModelAnalysisBridge.GetFrameSpring(frameNo));
        blockWriter.WriteLine(StructuralModelAnalysisBridge.GetFrameSlabMesh(frameNo));
        blockWriter.WriteLine(StructuralModelAnalysisBridge.GetFrameAutoMesh(frameNo));
        blockWriter.WriteLine(StructuralModelAnalysisBridge.GetFrameMeshAtJoints(frameNo));
        blockWriter.WriteLine(StructuralModelAnalysisBridge.GetFrameMeshAtFrames(frameNo));
        blockWriter.WriteLine(StructuralModelAnalysisBridge.GetFrameMeshMinN(frameNo));
        blockWriter.WriteLine(StructuralModelAnalysisBridge.GetFrameMeshMinNValue(frameNo));
        blockWriter.WriteLine(StructuralModelAnalysisBridge.GetFrameMeshMaxL(frameNo));
        blockWriter.WriteLine(StructuralModelAnalysisBridge.GetFrameMeshMaxLValue(frameNo));
        blockWriter.WriteLine(StructuralModelAnalysisBridge.GetFrameEndOffsetAlongLength(frameNo));
        blockWriter.WriteLine(StructuralModelAnalysisBridge.GetFrameEndOffsetI(frameNo));
        blockWriter.WriteLine(StructuralModelAnalysisBridge.GetFrameEndOffsetJ(frameNo));
        blockWriter.WriteLine(StructuralModelAnalysisBridge.GetFrameRigidzonefactor(frameNo));
        blockWriter.WriteLine(StructuralModelAnalysisBridge.GetFrameSelfWeightOption(frameNo));
        blockWriter.WriteLine(StructuralModelAnalysisBridge.GetFrameStationsType(frameNo));
        blockWriter.WriteLine(StructuralModelAnalysisBridge.GetFrameMaxStationSpacingV(frameNo));
        blockWriter.WriteLine(StructuralModelAnalysisBridge.GetFrameMinNumberStationsV(frameNo));
      }

      // The bridge writes each shell with its row index17 into shellLocalJoints, so corner joints
      // are stored as local numbers like frame ends.
      blockWriter.WriteLine(selectedShellCount);
      for (var index17 = 1; index17 <= selectedShellCount; ++index17)
      {
        var shellIndex = selectedShells[index17];
        StructuralModelAnalysisBridge.WriteShellRecordForBlockSave(blockWriter, shellIndex, index17, shellLocalJoints);
      }

      // Selected arch walls are gathered again here; each is written with section, inversion flag,
      // point count and absolute point coordinates.
      var selectedArchWallCount = 0;
      var selectedArchWalls = new int[ShellArch.Number + 1];
      for (var index18 = 1; index18 <= ShellArch.Number; ++index18)
      {
        if (ShellArchStoreAccess.EnsureShellArch(index18).Selected == 1)
        {
          ++selectedArchWallCount;
          selectedArchWalls[selectedArchWallCount] = index18;
        }
      }

      blockWriter.WriteLine(selectedArchWallCount);
      for (var index19 = 1; index19 <= selectedArchWallCount; ++index19)
      {
        var archWallNo = selectedArchWalls[index19];
        blockWriter.WriteLine(ShellArchStoreAccess.EnsureShellArch(archWallNo).SectionIndex);
        blockWriter.WriteLine(ShellArchStoreAccess.EnsureShellArch(archWallNo).Inversed);
        blockWriter.WriteLine(ShellArchStoreAccess.EnsureShellArch(archWallNo).PointNumbers);
        for (var pointNumbers = 1;
             pointNumbers <= ShellArchStoreAccess.EnsureShellArch(archWallNo).PointNumbers;
             ++pointNumbers)
        {
          blockWriter.WriteLine(ShellArchStoreAccess.EnsureShellArch(archWallNo).PointXReal[pointNumbers]);
          blockWriter.WriteLine(ShellArchStoreAccess.EnsureShellArch(archWallNo).PointYReal[pointNumbers]);
          blockWriter.WriteLine(ShellArchStoreAccess.EnsureShellArch(archWallNo).PointZReal[pointNumbers]);
        }
      }

      // Closing flushes buffered lines to disk; the file is complete only after this call.
      blockWriter.Close();
    }

    /// <summary>
    /// Reads a block written by SaveBlock1 and adds its contents to the model, translated so that
    /// the stored base point lands on (endX, endY, endZ). Reads must follow the exact order of the
    /// writes, because every value is one line with no labels.
    /// </summary>
    public static void PasteBlock1(int hala, double endX, double endY, double endZ, string theName)
    {
      var drow = new DROWcls();
      var singApp = MainForm.TryGetMainForm();
      // A blank theName reads the shared FileToCopy target; a named paste uses theName as given,
      // with no extension appended.
      var loadPath = Convert.ToString(Directory.GetParent(Myglobals.theApplicationData + "/Blocks/FileToCopy/"));
      var isUnnamed = 0;
      if (string.IsNullOrWhiteSpace(theName))
        isUnnamed = 1;
      if (isUnnamed == 0)
      {
        loadPath = Convert.ToString(Directory.GetParent(Myglobals.theApplicationData + "/Blocks/" + theName + "/"));
        // A named paste with grouping on takes the next group number before any reading, so every
        // pasted frame, shell and arch wall shares it; the increment stays even if the paste
        // returns early.
        if (Myglobals.Groupelements == 1)
          ++Groups.Number;
      }

      var blockReader = new StreamReader(loadPath);
      var startX = Convert.ToDouble(blockReader.ReadLine());
      var startY = Convert.ToDouble(blockReader.ReadLine());
      var startZ = Convert.ToDouble(blockReader.ReadLine());
      var jointCount = Convert.ToInt32(blockReader.ReadLine());
      var jointX = new double[jointCount + 1];
      var jointY = new double[jointCount + 1];
      var jointZ = new double[jointCount + 1];
      // Numbersofjoint2 marks the joints that were newly created. modelJointOfLocal maps each local joint
      // number to its joint number in the model.
      var Numbersofjoint2 = new int[jointCount + 1];
      var modelJointOfLocal = new int[jointCount + 1];
      for (var index = 1; index <= jointCount; ++index)
      {
        jointX[index] = Convert.ToDouble(blockReader.ReadLine());
        jointY[index] = Convert.ToDouble(blockReader.ReadLine());
        jointZ[index] = Convert.ToDouble(blockReader.ReadLine());
      }

      // Example: base point (0, 0, 0) and end point (5, 0, 3) give offset (5, 0, 3), so a stored
      // joint at (2, 1, 0) is placed at (7, 1, 3).
      var offsetX = endX - startX;
      var offsetY = endY - startY;
      var offsetZ = endZ - startZ;
      for (var index = 1; index <= jointCount; ++index)
      {
        jointX[index] += offsetX;
        jointY[index] += offsetY;
        jointZ[index] += offsetZ;
      }

      for (var index = 1; index <= jointCount; ++index)
      {
        var Numbersofjoint1 = 0;
        bool isNewJoint;
        // If the call reports an existing joint, its coordinates are left alone and pasted
        // elements attach to it. If the call fails, the reader is closed and the method returns;
        // joints and joint records already applied stay in the model, and no frames, shells or
        // walls are added.
        if (!StructuralModelMutationService.FindOrCreateJoint(
              jointX[index],
              jointY[index],
              jointZ[index],
              out Numbersofjoint1,
              out isNewJoint,
              out _,
              out _,
              out _,
              null,
              0.001))
        {
          blockReader.Close();
          return;
        }

        // From here on, local joint numbers read from the file are translated to model joints only
        // through this array.
        modelJointOfLocal[index] = Numbersofjoint1;
        if (isNewJoint)
          Numbersofjoint2[index] = 1;
        if (isNewJoint)
          StructuralModelAnalysisBridge.SetCoordinates(Numbersofjoint1, jointX[index], jointY[index], jointZ[index]);
        // The record is read for every joint, new or reused, so the stream stays aligned with what
        // SaveBlock1 wrote.
        StructuralModelAnalysisBridge.ReadJointBlockAssignmentRecord(blockReader, Numbersofjoint1, Loads.Number);
      }

      var frameCount = Convert.ToInt32(blockReader.ReadLine());
      // The loop runs frameCount times, and each pass reads two local joint numbers followed by
      // one record body.
      for (var index = 0; index < frameCount; ++index)
      {
        var firstJoint = Convert.ToInt32(blockReader.ReadLine());
        var secondJoint = Convert.ToInt32(blockReader.ReadLine());
        int frameIndex;
        if (!StructuralModelMutationService.TryBeginFrame(modelJointOfLocal[firstJoint], modelJointOfLocal[secondJoint], out frameIndex))
        {
          // When a frame cannot be started, its body is still consumed so the next frame and the
          // shell section read from the right lines.
          SkipFrameBlockRecordBody(blockReader);
        }
        else
        {
          // Both ends are registered before the record body is applied; surfaces and local axes
          // are then computed from the applied data, and the frame is committed last.
          StructuralModelMutationService.RegisterFrameConnection(modelJointOfLocal[firstJoint], frameIndex);
          StructuralModelMutationService.RegisterFrameConnection(modelJointOfLocal[secondJoint], frameIndex);
          if (isUnnamed == 0 & Myglobals.Groupelements == 1)
            StructuralModelAnalysisBridge.SetFrameGroup(frameIndex, Groups.Number);
          StructuralModelAnalysisBridge.ApplyFrameRecordBodyFromBlockFile(blockReader, frameIndex, modelJointOfLocal[firstJoint], modelJointOfLocal[secondJoint]);
          AmsDraw.MakeSurfaceFrames(frameIndex);
          AmsDraw.CalculateFrameLocalAxis(frameIndex, 0);
          StructuralModelMutationService.CommitFrame(frameIndex);
        }
      }

      var addedCount = Convert.ToInt32(blockReader.ReadLine());
      // The shell count is grown first and the new slots are then filled in order. Example: 40
      // existing shells and 3 in the file give shells 41 to 43.
      var shellCount = StructuralModelAnalysisBridge.GetShellCount();
      StructuralModelAnalysisBridge.AppendShellCount(addedCount);
      var startIndex = shellCount + 1;
      var shellNo = startIndex;
      while (shellNo <= StructuralModelAnalysisBridge.GetShellCount())
      {
        if (isUnnamed == 0 & Myglobals.Groupelements == 1)
          StructuralModelAnalysisBridge.SetShellGroup(shellNo, Groups.Number);
        StructuralModelAnalysisBridge.ReadShellRecordFromBlockFile(blockReader, shellNo, modelJointOfLocal);
        // When the paste moves vertically by more than 0.001, shells of type 1 or 4 get DZ set to
        // 0; a purely horizontal paste keeps the DZ read from the file.
        if (Math.Abs(offsetZ) > 0.001)
        {
          var shellType = StructuralModelAnalysisBridge.GetShellType(shellNo);
          if (shellType == 1 || shellType == 4)
          {
            StructuralModelAnalysisBridge.SetShellDZ(shellNo, 0.0);
          }
        }

        // Mesh lines, then mesh joints, surfaces and properties are built from the record just
        // read before the shell is committed.
        drow.CalculateShellMeshLines(shellNo, 1);
        drow.CalculateMeshJoints(shellNo);
        AmsDraw.MakeSurfaceShells(shellNo);
        AmsDraw.CalculatePropertiesShell(shellNo);
        StructuralModelMutationService.CommitShell(shellNo);
        ++shellNo;
      }

      // Runs once after all pasted shells are committed.
      LegacyModelBridge.ReimportShellsFromLegacy();

      addedCount = Convert.ToInt32(blockReader.ReadLine());
      var oldArchWallCount = ShellArch.Number;
      // The wall count is raised first and the new slots are filled in order, as for shells.
      ShellArch.Number += addedCount;
      startIndex = oldArchWallCount + 1;
      var archWallIndex = startIndex;
      while (archWallIndex <= ShellArch.Number)
      {
        if (isUnnamed == 0 & Myglobals.Groupelements == 1)
          ShellArchStoreAccess.EnsureShellArch(archWallIndex).GroupIndex = Groups.Number;
        // New walls start hidden and unselected, whatever their state was when saved.
        ShellArchStoreAccess.EnsureShellArch(archWallIndex).Visible = 0;
        ShellArchStoreAccess.EnsureShellArch(archWallIndex).Selected = 0;
        ShellArchStoreAccess.EnsureShellArch(archWallIndex).SectionIndex = Convert.ToInt32(blockReader.ReadLine());
        ShellArchStoreAccess.EnsureShellArch(archWallIndex).Inversed = Convert.ToInt32(blockReader.ReadLine());
        ShellArchStoreAccess.EnsureShellArch(archWallIndex).PointNumbers = Convert.ToInt32(blockReader.ReadLine());
        startIndex = 1;
        var pointNo = startIndex;
        while (pointNo <= ShellArchStoreAccess.EnsureShellArch(archWallIndex).PointNumbers)
        {
          // Arch wall points are shifted here rather than through joints, because walls store
          // their own coordinates.
          ShellArchStoreAccess.EnsureShellArch(archWallIndex).PointXReal[pointNo] =
            Convert.ToDouble(blockReader.ReadLine()) + offsetX;
          ShellArchStoreAccess.EnsureShellArch(archWallIndex).PointYReal[pointNo] =
            Convert.ToDouble(blockReader.ReadLine()) + offsetY;
          ShellArchStoreAccess.EnsureShellArch(archWallIndex).PointZReal[pointNo] =
            Convert.ToDouble(blockReader.ReadLine()) + offsetZ;
          ++pointNo;
        }
        // Level binding runs after all points are set, since it works from the wall's geometry.
        ArchWallLevelBinding.BindFromGeometry(ShellArchStoreAccess.EnsureShellArch(archWallIndex));
        AmsDraw.MakeSurfaceArchWalls(archWallIndex);
        ++archWallIndex;
      }

      blockReader.Close();
      // After the reader is closed, joint connections are rebuilt from frames and shells before
      // DeleteJoints runs, and the model is then prepared for saving and flagged as changed.
      Form1Modules.GetJointsConnectionsFrames();
      Form1Modules.GetJointsConnectionsShells();
      Form1Modules.DeleteJoints();
      Form1Modules.PrepareModelForPersistence();
      Myglobals.TheFileIsChanged = 1;

            // Temp files are refreshed before the plan, elevation and 3D views are redrawn.
            singApp.MakeTempFiles(true);
      drow.Render2d();
      drow.Renderelev();
      drow.Render3d();
    }
  }
}
