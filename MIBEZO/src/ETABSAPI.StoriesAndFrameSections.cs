#pragma warning disable CS1591
using System;
using System.Collections.Generic;
using System.Globalization;
using MIBEZO.Classes;
using MIBEZO.Core.Model;
using ETABSv1;

namespace MIBEZO
{
    internal partial class ETABSAPI
    {
        /// <summary>
        /// Name of the load pattern with the 0-based index used by joint and frame loads (pattern
        /// p is store pattern p + 1). An index outside the defined patterns gives an empty name,
        /// and the caller then skips the load.
        /// </summary>
        private static string GetEtabsLoadPatternName(int zeroBasedPattern)
        {
            if (zeroBasedPattern < 0 || zeroBasedPattern >= Loads.Number) return string.Empty;
            var pattern = LoadsStoreAccess.EnsureLoadPattern(zeroBasedPattern + 1);
            return pattern != null ? pattern.Name ?? string.Empty : string.Empty;
        }

        /// <summary>
        /// Writes the stories as one table, from the top story down, with each story's height
        /// taken from the level difference to the story below (or its stored height when the
        /// levels give none). Legacy story 0 is the base: its name and level go to the base story
        /// table.
        /// </summary>
        private static int ExportEtabsStories(cSapModel SapModel)
        {
            int storyCount = StructuralModelAnalysisBridge.GetStoryNumbers();
            if (storyCount <= 0) return 1;

            int fatal = 0, errors = 0, warnings = 0, infos = 0;
            string log = "";
            int version = 0;

            string baseName = StructuralModelAnalysisBridge.GetStoryName(0);
            if (string.IsNullOrEmpty(baseName)) baseName = "Base";
            string[] baseFields = { "Tower", "BSName", "BSElev" };
            string[] baseData = { "T1", baseName, Num(StructuralModelAnalysisBridge.GetStoryLevel(0)) };
            int ret = SapModel.DatabaseTables.SetTableForEditingArray("Tower and Base Story Definitions", ref version, ref baseFields, 1, ref baseData);

            string[] fields = { "Tower", "Story", "Height", "Master Story", "Similar To", "Splice Story", "Splice Height" };
            string[] data = new string[fields.Length * storyCount];
            int offset = 0;
            for (int s = storyCount; s >= 1; s--)
            {
                double height = StructuralModelAnalysisBridge.GetStoryLevel(s) - StructuralModelAnalysisBridge.GetStoryLevel(s - 1);
                if (height <= 0) height = StructuralModelAnalysisBridge.GetStoryHeight(s);
                string name = StructuralModelAnalysisBridge.GetStoryName(s);
                if (string.IsNullOrEmpty(name)) name = "Story" + s.ToString(CultureInfo.InvariantCulture);
                data[offset] = "T1";
                data[1 + offset] = name;
                data[2 + offset] = Num(height);
                // The top story is the master story; the others are marked similar to it.
                data[3 + offset] = s == storyCount ? "Yes" : "No";
                data[4 + offset] = s == storyCount ? "None" : data[1];
                data[5 + offset] = "No";
                data[6 + offset] = "0";
                offset += fields.Length;
            }
            version = 0;
            ret |= SapModel.DatabaseTables.SetTableForEditingArray("Story Definitions", ref version, ref fields, storyCount, ref data);
            ret |= SapModel.DatabaseTables.ApplyEditedTables(true, ref fatal, ref errors, ref warnings, ref infos, ref log);
            return ret;
        }

        /// <summary>
        /// Defines every frame section by its label, with the shape found from the section
        /// (rectangle, circle, pipe, box, I, tee, angle, channel) and its dimensions in metres. A
        /// section of another shape, or one whose dimensions are missing, goes in as a general
        /// section with its stored properties.
        /// </summary>
        private static void ExportEtabsFrameSectionProperties(cSapModel SapModel)
        {
            for (int n = 1; n <= Section.Number; n++)
            {
                if (!SectionStoreAccess.TryGetSection(n, out var sec) || sec == null) continue;
                string label = EtabsSectionName(sec, n);
                string mat = EtabsSectionMaterial(sec);
                string kind = IFCSectionProfileMapping.ResolveKind(sec);

                double d = sec.Depth > 0 ? sec.Depth : sec.Height;
                double b = sec.Width > 0 ? sec.Width : sec.FlangeWidth;
                double bf = sec.FlangeWidth > 0 ? sec.FlangeWidth : b;
                double tf = sec.FlangeThickness;
                double tw = sec.WebThickness;
                double bfb = sec.FlangeWidthB > 0 ? sec.FlangeWidthB : bf;
                double tfb = sec.FlangeThicknessB > 0 ? sec.FlangeThicknessB : tf;
                double od = sec.OuterDiameter > 0 ? sec.OuterDiameter : d;
                double t = sec.DesignThickness > 0 ? sec.DesignThickness : tw;

                int ret = 1;
                switch (kind)
                {
                    case "R":
                        if (d > 0 && b > 0) ret = SapModel.PropFrame.SetRectangle(label, mat, d, b);
                        break;
                    case "CR":
                        if (od > 0) ret = SapModel.PropFrame.SetCircle(label, mat, od);
                        break;
                    case "P":
                        if (od > 0 && t > 0) ret = SapModel.PropFrame.SetPipe(label, mat, od, t);
                        break;
                    case "B":
                        if (d > 0 && b > 0 && tf > 0 && t > 0) ret = SapModel.PropFrame.SetTube(label, mat, d, b, tf, t);
                        break;
                    case "I":
                        if (d > 0 && bf > 0 && tf > 0 && tw > 0) ret = SapModel.PropFrame.SetISection(label, mat, d, bf, tf, tw, bfb, tfb);
                        break;
                    case "T":
                        if (d > 0 && bf > 0 && tf > 0 && tw > 0) ret = SapModel.PropFrame.SetTee(label, mat, d, bf, tf, tw);
                        break;
                    case "L":
                        if (d > 0 && bf > 0 && tf > 0 && tw > 0) ret = SapModel.PropFrame.SetAngle(label, mat, d, bf, tf, tw);
                        break;
                    case "C":
                        if (d > 0 && bf > 0 && tf > 0 && tw > 0) ret = SapModel.PropFrame.SetChannel(label, mat, d, bf, tf, tw);
                        break;
                }
                if (ret != 0)
                {
                    SapModel.PropFrame.SetGeneral(label, mat, d, b, sec.Area, sec.ShearArea2, sec.ShearArea3, sec.TorsionalConstant,
                        sec.MomentOfInertia22, sec.MomentOfInertia33, sec.SectionModulus22Pos, sec.SectionModulus33Pos,
                        sec.PlasticModulus22, sec.PlasticModulus33, sec.RadiusGyration22, sec.RadiusGyration33);
                }
            }
        }

        /// <summary>
        /// Adds frame n between the joints named by their indexes, with its section label (or the
        /// program's default section when the frame has none). The frame is named n; the name
        /// given back goes to frameName.
        /// </summary>
        private static int AddEtabsFrameWithSection(cSapModel SapModel, int n, int jointI, int jointJ, ref string frameName)
        {
            return SapModel.FrameObj.AddByPoint(jointI.ToString(), jointJ.ToString(), ref frameName,
                FrameSectionLabel(n), n.ToString());
        }

        /// <summary>
        /// Sets the section of every frame again, finding each model frame in the program by its
        /// two end joints (in either order), so that it holds even where the program renamed a
        /// frame.
        /// </summary>
        private static void AssignEtabsFrameSectionsByJoints(cSapModel SapModel)
        {
            int count = 0;
            string[] names = null;
            if (SapModel.FrameObj.GetNameList(ref count, ref names) != 0 || names == null) return;

            var byJoints = new Dictionary<string, string>();
            for (int k = 0; k < count && k < names.Length; k++)
            {
                string p1 = "", p2 = "";
                if (SapModel.FrameObj.GetPoints(names[k], ref p1, ref p2) != 0) continue;
                byJoints[JointKey(p1, p2)] = names[k];
            }

            for (int n = 1; n <= StructuralModelAnalysisBridge.GetFrameCount(); n++)
            {
                string label = FrameSectionLabel(n);
                if (label == "Default") continue;
                string key = JointKey(StructuralModelAnalysisBridge.GetFrameFirstJoint(n).ToString(),
                    StructuralModelAnalysisBridge.GetFrameSecondJoint(n).ToString());
                if (byJoints.TryGetValue(key, out var name))
                    SapModel.FrameObj.SetSection(name, label, eItemType.Objects);
            }
        }

        private static string JointKey(string a, string b)
        {
            return string.CompareOrdinal(a, b) <= 0 ? a + "|" + b : b + "|" + a;
        }

        private static string FrameSectionLabel(int frame)
        {
            int s = StructuralModelAnalysisBridge.GetFrameSection(frame);
            if (s > 0 && SectionStoreAccess.TryGetSection(s, out var sec) && sec != null)
                return EtabsSectionName(sec, s);
            return "Default";
        }

        private static string EtabsSectionName(StructuralSection sec, int index)
        {
            return !string.IsNullOrEmpty(sec.Label) ? sec.Label : "SEC" + index.ToString(CultureInfo.InvariantCulture);
        }

        private static string EtabsSectionMaterial(StructuralSection sec)
        {
            if (MaterialStoreAccess.TryGetMaterial(sec.MaterialIndex, out var m) && m != null && !string.IsNullOrEmpty(m.Name))
                return m.Name;
            return sec.MaterialName ?? string.Empty;
        }

        private static string Num(double v)
        {
            return v.ToString(CultureInfo.InvariantCulture);
        }
    }
}
