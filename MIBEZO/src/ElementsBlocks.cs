using MIBEZO.Classes;
using MIBEZO.Core.Model;
using System;
using System.IO;
using System.Windows.Forms;
namespace MIBEZO
{
  public partial class ElementsBlocks
  {
    public static void SaveBlock1(int hala, double startX, double startY, double startZ, string theName)
    {
      // Block layout as written: the base point, the joint table, each joint's assignment record,
      // then frames, shells and architectural walls. Each part starts with its count, one value
      // per line. PasteBlock1 reads the same order, so any field added here has to be read back at
      // the same position.
      var singApp = MainForm.TryGetMainForm();
      var num1 = 0;
      // The frame, shell and joint arrays are 1-based with slot 0 unused, so each is sized count +
      // 1. The joint table can never hold more entries than the model has joints, because
      // duplicates are folded.
      var numArray1 = new int[StructuralModelAnalysisBridge.GetFrameCount() + 1];
      var numArray2 = new int[StructuralModelAnalysisBridge.GetFrameCount() + 1];
      var numArray3 = new int[StructuralModelAnalysisBridge.GetFrameCount() + 1];
      var num2 = 0;
      var numArray4 = new int[StructuralModelAnalysisBridge.GetShellCount() + 1];
      // A selected shell's corner k is stored at column k. Columns run from 0 to 199, so this
      // assumes every shell has at most 199 corner points.
      var numArray5 = new int[StructuralModelAnalysisBridge.GetShellCount() + 1, 200];
      var num3 = 0;
      var numArray6 = new int[StructuralModelAnalysisBridge.GetJointCount() + 1];
      var num4 = 0;
      var num5 = 0;
      for (var index = 1; index <= StructuralModelAnalysisBridge.GetFrameCount(); ++index)
      {
        if (StructuralModelAnalysisBridge.GetFrameSelected(index) == 1)
        {
          ++num1;
          numArray1[num1] = index;
          num4 = StructuralModelAnalysisBridge.GetFrameFirstJoint(index);
          num5 = StructuralModelAnalysisBridge.GetFrameSecondJoint(index);
          // Looks up the frame's first joint in the local joint table. A joint already taken from
          // an earlier frame or shell reuses its local number, so elements that share a joint in
          // the model still share it when pasted.
          var found1 = 0;
          for (var index1 = 1; index1 <= num3; ++index1)
          {
            if (numArray6[index1] == num4)
            {
              found1 = index1;
              break;
            }
          }

          // Zero means the joint has not been seen yet. Local numbers start at 1, so zero can
          // never be a valid match.
          if (found1 == 0)
          {
            ++num3;
            numArray6[num3] = num4;
            found1 = num3;
          }
          // Frames record local table numbers rather than model joint numbers. The paste maps
          // these back through its own joint-number table.
          numArray2[num1] = found1;

          var found2 = 0;
          for (var index2 = 1; index2 <= num3; ++index2)
          {
            if (numArray6[index2] == num5)
            {
              found2 = index2;
              break;
            }
          }

          if (found2 == 0)
          {
            ++num3;
            numArray6[num3] = num5;
            found2 = num3;
          }
          numArray3[num1] = found2;
        }
      }

      for (var index3 = 1; index3 <= StructuralModelAnalysisBridge.GetShellCount(); ++index3)
      {
        if (StructuralModelAnalysisBridge.GetShellSelected(index3) == 1)
        {
          ++num2;
          numArray4[num2] = index3;
          for (var index4 = 1; index4 <= StructuralModelAnalysisBridge.GetShellPointNumbers(index3); ++index4)
          {
            num4 = StructuralModelAnalysisBridge.GetShellJointNo(index3, index4);
            var found = 0;
            for (var index5 = 1; index5 <= num3; ++index5)
            {
              if (numArray6[index5] == num4)
              {
                found = index5;
                break;
              }
            }

            if (found == 0)
            {
              ++num3;
              numArray6[num3] = num4;
              found = num3;
            }
            numArray5[num2, index4] = found;
          }
        }
      }

      var num6 = 0;
      for (var index = 1; index <= ShellArch.Number; ++index)
      {
        if (ShellArchStoreAccess.EnsureShellArch(index).Selected == 1)
        {
          num6 = 1;
          break;
        }
      }

      // Nothing is written when the selection has no joints, no architectural walls and no stairs.
      // In that case any existing block file is left unchanged.
      if (num3 == 0 & num6 == 0 & !StructuralCopyPasteExtras.HasSelectedStairs())
      {
        return;
      }
      // Directory.GetParent on a path that ends in a separator gives the path without that final
      // separator. Here that is the file ".../Blocks/FileToCopy", and with a name it is
      // ".../Blocks/<name>.abf".
      var path2 = Convert.ToString(Directory.GetParent(Myglobals.theApplicationData + "/Blocks/FileToCopy/"));
      var num7 = 0;
      if (string.IsNullOrWhiteSpace(theName))
        num7 = 1;
      if (num7 == 0)
        path2 = Convert.ToString(Directory.GetParent(Myglobals.theApplicationData + "/Blocks/" + theName + ".abf/"));
      var text1 = new StreamWriter(path2);
      // The base point is written before the hala == 0 branch below changes it. With hala == 0 the
      // file therefore keeps the caller's point, not the minimum corner.
      text1.WriteLine(startX);
      text1.WriteLine(startY);
      text1.WriteLine(startZ);
      text1.WriteLine(num3);
      for (var index6 = 1; index6 <= num3; ++index6)
      {
        var index7 = numArray6[index6];
        text1.WriteLine(StructuralModelAnalysisBridge.GetX(index7));
        text1.WriteLine(StructuralModelAnalysisBridge.GetY(index7));
        text1.WriteLine(StructuralModelAnalysisBridge.GetZ(index7));
      }

      // Finds the minimum corner over the joints, arch wall points and stair points. For example,
      // joints at (2,5,0) and (4,1,3) give (2,1,0).
      if (hala == 0)
      {
        // The 1,000,000 start value assumes every coordinate is below it. If the selection has no
        // points, the result stays at 1,000,000.
        startX = 1000000.0;
        startY = 1000000.0;
        startZ = 1000000.0;
        for (var index8 = 1; index8 <= num3; ++index8)
        {
          var index9 = numArray6[index8];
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

      for (var index11 = 1; index11 <= num3; ++index11)
      {
        var index12 = numArray6[index11];
        // Each joint's assignment record is written in the same order as the coordinate table. The
        // paste reads them back one joint at a time, in that same order.
        StructuralModelAnalysisBridge.WriteJointBlockAssignmentRecord(text1, index12, Loads.Number);
      }

      // Every frame record has a fixed field order. The distributed-load and point-load lists are
      // each preceded by their own count, and PasteBlock1 replays the body in this exact order.
      text1.WriteLine(num1);
      for (var index13 = 1; index13 <= num1; ++index13)
      {
        var index14 = numArray1[index13];
        text1.WriteLine(numArray2[index13]);
        text1.WriteLine(numArray3[index13]);
        text1.WriteLine(StructuralModelAnalysisBridge.GetFrameLength(index14));
        text1.WriteLine(StructuralModelAnalysisBridge.GetFrameType(index14));
        text1.WriteLine(StructuralModelAnalysisBridge.GetFrameSecondary(index14));
        text1.WriteLine(StructuralModelAnalysisBridge.GetFrameDeltaX1(index14));
        text1.WriteLine(StructuralModelAnalysisBridge.GetFrameDeltaY1(index14));
        text1.WriteLine(StructuralModelAnalysisBridge.GetFrameDeltaZ1(index14));
        text1.WriteLine(StructuralModelAnalysisBridge.GetFrameDeltaX2(index14));
        text1.WriteLine(StructuralModelAnalysisBridge.GetFrameDeltaY2(index14));
        text1.WriteLine(StructuralModelAnalysisBridge.GetFrameDeltaZ2(index14));
        text1.WriteLine(StructuralModelAnalysisBridge.GetFrameSection(index14));
        text1.WriteLine(StructuralModelAnalysisBridge.GetFrameRotateAngle(index14));
        text1.WriteLine(StructuralModelAnalysisBridge.GetFrameReleaseAxialI(index14));
        text1.WriteLine(StructuralModelAnalysisBridge.GetFrameReleaseShear2I(index14));
        text1.WriteLine(StructuralModelAnalysisBridge.GetFrameReleaseShear3I(index14));
        text1.WriteLine(StructuralModelAnalysisBridge.GetFrameReleaseTorsionI(index14));
        text1.WriteLine(StructuralModelAnalysisBridge.GetFrameReleaseMoment22I(index14));
        text1.WriteLine(StructuralModelAnalysisBridge.GetFrameReleaseMoment33I(index14));
        text1.WriteLine(StructuralModelAnalysisBridge.GetFrameReleaseAxialJ(index14));
        text1.WriteLine(StructuralModelAnalysisBridge.GetFrameReleaseShear2J(index14));
        text1.WriteLine(StructuralModelAnalysisBridge.GetFrameReleaseShear3J(index14));
        text1.WriteLine(StructuralModelAnalysisBridge.GetFrameReleaseTorsionJ(index14));
        text1.WriteLine(StructuralModelAnalysisBridge.GetFrameReleaseMoment22J(index14));
        text1.WriteLine(StructuralModelAnalysisBridge.GetFrameReleaseMoment33J(index14));
        text1.WriteLine(StructuralModelAnalysisBridge.GetFrameModifiersArea(index14));
        text1.WriteLine(StructuralModelAnalysisBridge.GetFrameModifiersShear2(index14));
        text1.WriteLine(StructuralModelAnalysisBridge.GetFrameModifiersShear3(index14));
        text1.WriteLine(StructuralModelAnalysisBridge.GetFrameModifiersTorsional(index14));
        text1.WriteLine(StructuralModelAnalysisBridge.GetFrameModifiersI2(index14));
        text1.WriteLine(StructuralModelAnalysisBridge.GetFrameModifiersI3(index14));
        text1.WriteLine(StructuralModelAnalysisBridge.GetFrameModifiersMass(index14));
        text1.WriteLine(StructuralModelAnalysisBridge.GetFrameModifiersWeight(index14));
        var frameLoadDnumber = StructuralModelAnalysisBridge.GetFrameLoadDNumber(index14);
        var frameLoadPnumber = StructuralModelAnalysisBridge.GetFrameLoadPNumber(index14);
        // A count of zero writes no load lines, and the next field follows straight after it.
        text1.WriteLine(frameLoadDnumber);
        for (var index15 = 1; index15 <= frameLoadDnumber; ++index15)
        {
          text1.WriteLine(StructuralModelAnalysisBridge.GetFrameLoadDValue1(index14, index15));
          text1.WriteLine(StructuralModelAnalysisBridge.GetFrameLoadDValue2(index14, index15));
          text1.WriteLine(StructuralModelAnalysisBridge.GetFrameLoadDValue3(index14, index15));
          text1.WriteLine(StructuralModelAnalysisBridge.GetFrameLoadDValue4(index14, index15));
          text1.WriteLine(StructuralModelAnalysisBridge.GetFrameLoadDDistance1(index14, index15));
          text1.WriteLine(StructuralModelAnalysisBridge.GetFrameLoadDDistance2(index14, index15));
          text1.WriteLine(StructuralModelAnalysisBridge.GetFrameLoadDDistance3(index14, index15));
          text1.WriteLine(StructuralModelAnalysisBridge.GetFrameLoadDDistance4(index14, index15));
          text1.WriteLine(StructuralModelAnalysisBridge.GetFrameLoadDType(index14, index15));
          text1.WriteLine(StructuralModelAnalysisBridge.GetFrameLoadDUniform(index14, index15));
          text1.WriteLine(StructuralModelAnalysisBridge.GetFrameLoadDDirection(index14, index15));
          text1.WriteLine(StructuralModelAnalysisBridge.GetFrameLoadDPattern(index14, index15));
          text1.WriteLine(StructuralModelAnalysisBridge.GetFrameLoadDStyle(index14, index15));
        }

        text1.WriteLine(frameLoadPnumber);
        for (var index16 = 1; index16 <= frameLoadPnumber; ++index16)
        {
          text1.WriteLine(StructuralModelAnalysisBridge.GetFrameLoadPValue(index14, index16));
          text1.WriteLine(StructuralModelAnalysisBridge.GetFrameLoadPDistance(index14, index16));
          text1.WriteLine(StructuralModelAnalysisBridge.GetFrameLoadPType(index14, index16));
          text1.WriteLine(StructuralModelAnalysisBridge.GetFrameLoadPDirection(index14, index16));
          text1.WriteLine(StructuralModelAnalysisBridge.GetFrameLoadPPattern(index14, index16));
          text1.WriteLine(StructuralModelAnalysisBridge.GetFrameLoadPStyle(index14, index16));
        }

        text1.WriteLine(StructuralModelAnalysisBridge.GetFrameSpring(index14));
        text1.WriteLine(StructuralModelAnalysisBridge.GetFrameSlabMesh(index14));
        text1.WriteLine(StructuralModelAnalysisBridge.GetFrameAutoMesh(index14));
        text1.WriteLine(StructuralModelAnalysisBridge.GetFrameMeshAtJoints(index14));
        text1.WriteLine(StructuralModelAnalysisBridge.GetFrameMeshAtFrames(index14));
        text1.WriteLine(StructuralModelAnalysisBridge.GetFrameMeshMinN(index14));
        text1.WriteLine(StructuralModelAnalysisBridge.GetFrameMeshMinNValue(index14));
        text1.WriteLine(StructuralModelAnalysisBridge.GetFrameMeshMaxL(index14));
        text1.WriteLine(StructuralModelAnalysisBridge.GetFrameMeshMaxLValue(index14));
        text1.WriteLine(StructuralModelAnalysisBridge.GetFrameEndOffsetAlongLength(index14));
        text1.WriteLine(StructuralModelAnalysisBridge.GetFrameEndOffsetI(index14));
        text1.WriteLine(StructuralModelAnalysisBridge.GetFrameEndOffsetJ(index14));
        text1.WriteLine(StructuralModelAnalysisBridge.GetFrameRigidzonefactor(index14));
        text1.WriteLine(StructuralModelAnalysisBridge.GetFrameSelfWeightOption(index14));
        text1.WriteLine(StructuralModelAnalysisBridge.GetFrameStationsType(index14));
        text1.WriteLine(StructuralModelAnalysisBridge.GetFrameMaxStationSpacingV(index14));
        text1.WriteLine(StructuralModelAnalysisBridge.GetFrameMinNumberStationsV(index14));
      }

      text1.WriteLine(num2);
      for (var index17 = 1; index17 <= num2; ++index17)
      {
        var shellIndex = numArray4[index17];
        // The shell writer receives the local joint numbers gathered above, indexed by the shell's
        // position in the selection.
        StructuralModelAnalysisBridge.WriteShellRecordForBlockSave(text1, shellIndex, index17, numArray5);
      }

      var num11 = 0;
      var numArray7 = new int[ShellArch.Number + 1];
      for (var index18 = 1; index18 <= ShellArch.Number; ++index18)
      {
        if (ShellArchStoreAccess.EnsureShellArch(index18).Selected == 1)
        {
          ++num11;
          numArray7[num11] = index18;
        }
      }

      // Architectural walls are saved with absolute point coordinates and no joint references. The
      // paste shifts each point by the offset on its own.
      text1.WriteLine(num11);
      for (var index19 = 1; index19 <= num11; ++index19)
      {
        var index20 = numArray7[index19];
        text1.WriteLine(ShellArchStoreAccess.EnsureShellArch(index20).SectionIndex);
        text1.WriteLine(ShellArchStoreAccess.EnsureShellArch(index20).Inversed);
        text1.WriteLine(ShellArchStoreAccess.EnsureShellArch(index20).PointNumbers);
        for (var pointNumbers = 1;
             pointNumbers <= ShellArchStoreAccess.EnsureShellArch(index20).PointNumbers;
             ++pointNumbers)
        {
          text1.WriteLine(ShellArchStoreAccess.EnsureShellArch(index20).PointXReal[pointNumbers]);
          text1.WriteLine(ShellArchStoreAccess.EnsureShellArch(index20).PointYReal[pointNumbers]);
          text1.WriteLine(ShellArchStoreAccess.EnsureShellArch(index20).PointZReal[pointNumbers]);
        }
      }

      text1.Close();
    }

    /// <summary>
    /// Reads a block saved by SaveBlock1 and recreates it shifted by the end point minus the stored
    /// base point. For example, a base of (0,0,0) and an end of (5,0,3) moves everything by
    /// (5,0,3).
    /// </summary>
    public static void PasteBlock1(int hala, double endX, double endY, double endZ, string theName)
    {
      var drow = new DROWcls();
      var singApp = MainForm.TryGetMainForm();
      var path2 = Convert.ToString(Directory.GetParent(Myglobals.theApplicationData + "/Blocks/FileToCopy/"));
      var num1 = 0;
      if (string.IsNullOrWhiteSpace(theName))
        num1 = 1;
      if (num1 == 0)
      {
        // A named block is read from ".../Blocks/<name>" with no ".abf" added here. Any extension
        // has to come in with the name.
        path2 = Convert.ToString(Directory.GetParent(Myglobals.theApplicationData + "/Blocks/" + theName + "/"));
        // Each named paste with grouping on opens a new group, and every new frame, shell and wall
        // below is put into it.
        if (Myglobals.Groupelements == 1)
          ++Groups.Number;
      }

      var text1 = new StreamReader(path2);
      var startX = Convert.ToDouble(text1.ReadLine());
      var startY = Convert.ToDouble(text1.ReadLine());
      var startZ = Convert.ToDouble(text1.ReadLine());
      var jointCount = Convert.ToInt32(text1.ReadLine());
      var jointX = new double[jointCount + 1];
      var jointY = new double[jointCount + 1];
      var jointZ = new double[jointCount + 1];
      // Numbersofjoint2 marks the joints that were newly created. numArray3 maps each local joint
      // number to its joint number in the model.
      var Numbersofjoint2 = new int[jointCount + 1];
      var numArray3 = new int[jointCount + 1];
      for (var index = 1; index <= jointCount; ++index)
      {
        jointX[index] = Convert.ToDouble(text1.ReadLine());
        jointY[index] = Convert.ToDouble(text1.ReadLine());
        jointZ[index] = Convert.ToDouble(text1.ReadLine());
      }

      var num9 = endX - startX;
      var num10 = endY - startY;
      var num11 = endZ - startZ;
      for (var index = 1; index <= jointCount; ++index)
      {
        jointX[index] += num9;
        jointY[index] += num10;
        jointZ[index] += num11;
      }

      for (var index = 1; index <= jointCount; ++index)
      {
        var Numbersofjoint1 = 0;
        bool flag;
        // Joints within 0.001 of an existing joint are merged into it rather than duplicated. If
        // the lookup fails, the paste stops at this point, and elements already added by this
        // paste stay in the model.
        if (!StructuralModelMutationService.FindOrCreateJoint(
              jointX[index],
              jointY[index],
              jointZ[index],
              out Numbersofjoint1,
              out flag,
              out _,
              out _,
              out _,
              null,
              0.001))
        {
          text1.Close();
          return;
        }

        numArray3[index] = Numbersofjoint1;
        if (flag)
          Numbersofjoint2[index] = 1;
        // Only new joints get their coordinates set. A merged joint keeps its own position.
        if (flag)
          StructuralModelAnalysisBridge.SetCoordinates(Numbersofjoint1, jointX[index], jointY[index], jointZ[index]);
        // The assignment record is read even for merged joints. Skipping it would misalign every
        // line read after it, and the block's assignments are applied to the existing joint.
        StructuralModelAnalysisBridge.ReadJointBlockAssignmentRecord(text1, Numbersofjoint1, Loads.Number);
      }

      var frameCount = Convert.ToInt32(text1.ReadLine());
      for (var index = 0; index < frameCount; ++index)
      {
        var firstJoint = Convert.ToInt32(text1.ReadLine());
        var secondJoint = Convert.ToInt32(text1.ReadLine());
        int frameIndex;
        // A frame that cannot be started still has its record body consumed. This keeps the reader
        // aligned with the next frame.
        if (!StructuralModelMutationService.TryBeginFrame(numArray3[firstJoint], numArray3[secondJoint], out frameIndex))
        {
          SkipFrameBlockRecordBody(text1);
        }
        else
        {
          StructuralModelMutationService.RegisterFrameConnection(numArray3[firstJoint], frameIndex);
          StructuralModelMutationService.RegisterFrameConnection(numArray3[secondJoint], frameIndex);
          if (num1 == 0 & Myglobals.Groupelements == 1)
            StructuralModelAnalysisBridge.SetFrameGroup(frameIndex, Groups.Number);
          StructuralModelAnalysisBridge.ApplyFrameRecordBodyFromBlockFile(text1, frameIndex, numArray3[firstJoint], numArray3[secondJoint]);
          AmsDraw.MakeSurfaceFrames(frameIndex);
          AmsDraw.CalculateFrameLocalAxis(frameIndex, 0);
          StructuralModelMutationService.CommitFrame(frameIndex);
        }
      }

      var num6 = Convert.ToInt32(text1.ReadLine());
      var shellCount = StructuralModelAnalysisBridge.GetShellCount();
      // The shell count is raised first, and the new slots are then filled in order straight from
      // the file.
      StructuralModelAnalysisBridge.AppendShellCount(num6);
      var num8 = shellCount + 1;
      var num13 = num8;
      while (num13 <= StructuralModelAnalysisBridge.GetShellCount())
      {
        if (num1 == 0 & Myglobals.Groupelements == 1)
          StructuralModelAnalysisBridge.SetShellGroup(num13, Groups.Number);
        StructuralModelAnalysisBridge.ReadShellRecordFromBlockFile(text1, num13, numArray3);
        // When the paste moves vertically by more than 0.001, shells of type 1 or 4 get their DZ
        // reset to 0.
        if (Math.Abs(num11) > 0.001)
        {
          var num14 = StructuralModelAnalysisBridge.GetShellType(num13);
          if (num14 == 1 || num14 == 4)
          {
            StructuralModelAnalysisBridge.SetShellDZ(num13, 0.0);
          }
        }

        drow.CalculateShellMeshLines(num13, 1);
        drow.CalculateMeshJoints(num13);
        AmsDraw.MakeSurfaceShells(num13);
        AmsDraw.CalculatePropertiesShell(num13);
        StructuralModelMutationService.CommitShell(num13);
        ++num13;
      }

      // This runs once, after all new shells have been committed.
      LegacyModelBridge.ReimportShellsFromLegacy();

      num6 = Convert.ToInt32(text1.ReadLine());
      var num15 = ShellArch.Number;
      ShellArch.Number += num6;
      num8 = num15 + 1;
      var num16 = num8;
      while (num16 <= ShellArch.Number)
      {
        if (num1 == 0 & Myglobals.Groupelements == 1)
          ShellArchStoreAccess.EnsureShellArch(num16).GroupIndex = Groups.Number;
        ShellArchStoreAccess.EnsureShellArch(num16).Visible = 0;
        ShellArchStoreAccess.EnsureShellArch(num16).Selected = 0;
        ShellArchStoreAccess.EnsureShellArch(num16).SectionIndex = Convert.ToInt32(text1.ReadLine());
        ShellArchStoreAccess.EnsureShellArch(num16).Inversed = Convert.ToInt32(text1.ReadLine());
        ShellArchStoreAccess.EnsureShellArch(num16).PointNumbers = Convert.ToInt32(text1.ReadLine());
        // Point indices are 1-based, matching the save loop.
        num8 = 1;
        var num17 = num8;
        while (num17 <= ShellArchStoreAccess.EnsureShellArch(num16).PointNumbers)
        {
          ShellArchStoreAccess.EnsureShellArch(num16).PointXReal[num17] =
            Convert.ToDouble(text1.ReadLine()) + num9;
          ShellArchStoreAccess.EnsureShellArch(num16).PointYReal[num17] =
            Convert.ToDouble(text1.ReadLine()) + num10;
          ShellArchStoreAccess.EnsureShellArch(num16).PointZReal[num17] =
            Convert.ToDouble(text1.ReadLine()) + num11;
          ++num17;
        }
        // The wall's level binding is worked out from its already shifted coordinates, so it must
        // come after the points are set.
        ArchWallLevelBinding.BindFromGeometry(ShellArchStoreAccess.EnsureShellArch(num16));
        AmsDraw.MakeSurfaceArchWalls(num16);
        ++num16;
      }

      // Connections are rebuilt only after every element exists, then joint cleanup runs before
      // the model is prepared for saving and the views are redrawn.
      text1.Close();
      Form1Modules.GetJointsConnectionsFrames();
      Form1Modules.GetJointsConnectionsShells();
      Form1Modules.DeleteJoints();
      Form1Modules.PrepareModelForPersistence();
      Myglobals.TheFileIsChanged = 1;

            singApp.MakeTempFiles(true);
      drow.Render2d();
      drow.Renderelev();
      drow.Render3d();
    }
  }
}
