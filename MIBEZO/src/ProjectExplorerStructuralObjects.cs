/*
 * Builds the Structural Objects tree: one node per story from the top down to the base, each with
 * nine category nodes filled with the joints, frames, shells and strips on that story. Placement
 * compares joint Z values, rounded to 3 decimals, with story levels. Horizontal items (joints,
 * beams, non-wall shells and strips) are placed by a single point. Columns, braces, other frames
 * and walls are placed by requiring two heights inside the band below the story. Tags take the
 * form "kind:index:story" so a node identifies both the object and the story it is listed under.
 */
using System;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>Structural Objects subtree (stories / joints / frames / shells).</summary>
    internal static class ProjectExplorerStructuralObjects
    {
        /// <summary>
        /// If reading a story fails partway, the catch appends a Base node after any stories
        /// already added, so the root is never left without children.
        /// </summary>
        public static TreeNode Build()
        {
            TreeNode parent = new TreeNode("Structural Objects") { Tag = "root:structuralObjects" };
            try
            {
                int topStory = StructuralModelAnalysisBridge.GetStoryNumbers();
                for (int story = topStory; story >= 0; story--)
                {
                    string storyName = StructuralModelAnalysisBridge.GetStoryName(story);
                    if (string.IsNullOrWhiteSpace(storyName))
                        storyName = story == 0 ? "Base" : "Story" + story;
                    parent.Nodes.Add(BuildStoryNode(story, storyName));
                }
            }
            catch { parent.Nodes.Add(BuildStoryNode(0, "Base")); }
            return parent;
        }

        /// <summary>
        /// All nine categories are attached in a fixed order even when empty, so every story shows
        /// the same children. Each fill step is wrapped separately, so one failing category leaves
        /// the others filled.
        /// </summary>
        private static TreeNode BuildStoryNode(int story, string storyName)
        {
            TreeNode node = new TreeNode(storyName) { Tag = "story:" + story };
            TreeNode joints = Cat("Joint Objects", "cat:joints:" + story);
            TreeNode columns = Cat("Columns", "cat:columns:" + story);
            TreeNode beams = Cat("Beams", "cat:beams:" + story);
            TreeNode braces = Cat("Braces", "cat:braces:" + story);
            TreeNode otherFrames = Cat("Other Frame Objects", "cat:otherFrames:" + story);
            TreeNode floors = Cat("Floors", "cat:floors:" + story);
            TreeNode walls = Cat("Walls", "cat:walls:" + story);
            TreeNode otherShell = Cat("Other Shell Objects", "cat:otherShells:" + story);
            TreeNode strips = Cat("Strip Objects", "cat:strips:" + story);
            try { FillJoints(joints, story); } catch { }
            try { FillFrames(columns, beams, braces, otherFrames, story); } catch { }
            try { FillShells(floors, walls, otherShell, story); } catch { }
            try { FillStrips(strips, story); } catch { }
            node.Nodes.Add(joints);
            node.Nodes.Add(columns);
            node.Nodes.Add(beams);
            node.Nodes.Add(braces);
            node.Nodes.Add(otherFrames);
            node.Nodes.Add(floors);
            node.Nodes.Add(walls);
            node.Nodes.Add(otherShell);
            node.Nodes.Add(strips);
            return node;
        }

        private static TreeNode Cat(string text, string tag) { return new TreeNode(text) { Tag = tag }; }

        /// <summary>
        /// A joint is listed only when its rounded Z equals the story level exactly, so a joint
        /// lying between levels appears under no story. Indices that TryGetJoint rejects are
        /// skipped.
        /// </summary>
        private static void FillJoints(TreeNode parent, int story)
        {
            double level = Round3(StructuralModelAnalysisBridge.GetStoryLevel(story));
            int n = StructuralModelAnalysisBridge.GetJointCount();
            for (int ij = 1; ij <= n; ij++)
            {
                StructuralJoint jt;
                if (!StructuralModelAnalysisBridge.TryGetJoint(ij, out jt)) continue;
                if (Round3(StructuralModelAnalysisBridge.GetZ(ij)) != level) continue;
                parent.Nodes.Add(new TreeNode("J" + ij) { Tag = "joint:" + ij + ":" + story });
            }
        }

        private static void FillFrames(TreeNode columns, TreeNode beams, TreeNode braces, TreeNode other, int story)
        {
            int n = StructuralModelAnalysisBridge.GetFrameCount();
            for (int f = 1; f <= n; f++)
            {
                StructuralFrameElement frame;
                if (!StructuralModelAnalysisBridge.TryGetFrame(f, out frame)) continue;
                int type = StructuralModelAnalysisBridge.GetFrameType(f);
                // The base story lists beams only, since every other frame type needs a band below
                // the story and story 0 has none. FrameBelongsToStory would also return false for
                // them.
                if (type != 1 && story == 0) continue;
                if (!FrameBelongsToStory(f, type, story)) continue;
                TreeNode parent; string label;
                if (type == 1) { parent = beams; label = "B" + f; }
                else if (type == 2) { parent = columns; label = "C" + f; }
                else if (type == 3) { parent = braces; label = "V" + f; }
                else { parent = other; label = "F" + f; }
                parent.Nodes.Add(new TreeNode(label) { Tag = "frame:" + f + ":" + story });
            }
        }

        /// <summary>
        /// Beams are placed by their first joint only: at the base, Z must equal the base level;
        /// otherwise level(s-1) &lt; zi &lt;= level(s). Every other type needs both ends inside the
        /// inclusive band [level(s-1), level(s)]. Example with levels 0, 3 and 6: a beam at z 3
        /// lands in story 1, not story 2. A column from 0 to 3 lands in story 1 only, and a column
        /// from 0 to 6 lands in no story.
        /// </summary>
        private static bool FrameBelongsToStory(int frameIndex, int type, int story)
        {
            int i = StructuralModelAnalysisBridge.GetFrameFirstJoint(frameIndex);
            int j = StructuralModelAnalysisBridge.GetFrameSecondJoint(frameIndex);
            double zi = Round3(StructuralModelAnalysisBridge.GetZ(i));
            double zj = Round3(StructuralModelAnalysisBridge.GetZ(j));
            double levelTop = Round3(StructuralModelAnalysisBridge.GetStoryLevel(story));
            if (type == 1) {
                if (story == 0) return zi == levelTop;
                double levelBot = Round3(StructuralModelAnalysisBridge.GetStoryLevel(story - 1));
                return zi <= levelTop && zi > levelBot;
            }
            if (story <= 0) return false;
            double bot = Round3(StructuralModelAnalysisBridge.GetStoryLevel(story - 1));
            return zi <= levelTop && zi >= bot && zj <= levelTop && zj >= bot;
        }

        /// <summary>
        /// Walls are skipped at the base. Labels are F for floors, W for walls, FT for type 4 and S
        /// for any other type.
        /// </summary>
        private static void FillShells(TreeNode floors, TreeNode walls, TreeNode other, int story)
        {
            int n = StructuralModelAnalysisBridge.GetShellCount();
            for (int s = 1; s <= n; s++)
            {
                int type = StructuralModelAnalysisBridge.GetShellType(s);
                if (type == 2 && story == 0) continue;
                if (!ShellBelongsToStory(s, type, story)) continue;
                if (type == 1) floors.Nodes.Add(new TreeNode("F" + s) { Tag = "shell:" + s + ":" + story });
                else if (type == 2) walls.Nodes.Add(new TreeNode("W" + s) { Tag = "shell:" + s + ":" + story });
                else other.Nodes.Add(new TreeNode((type == 4 ? "FT" : "S") + s) { Tag = "shell:" + s + ":" + story });
            }
        }

        /// <summary>
        /// Non-wall shells use their first point's Z with the same band rule as beams. Walls take
        /// the first later point whose Z differs from the first as their second height, and both
        /// heights must fall inside the inclusive band. A wall whose points all share one Z is
        /// tested on that Z alone. A shell with no points belongs to no story.
        /// </summary>
        private static bool ShellBelongsToStory(int shellIndex, int type, int story)
        {
            int n = StructuralModelAnalysisBridge.GetShellPointNumbers(shellIndex);
            if (n < 1) return false;
            int j1 = StructuralModelAnalysisBridge.GetShellJointNo(shellIndex, 1);
            double z1 = Round3(StructuralModelAnalysisBridge.GetZ(j1));
            double levelTop = Round3(StructuralModelAnalysisBridge.GetStoryLevel(story));
            if (type != 2) {
                if (story == 0) return z1 == levelTop;
                double levelBot = Round3(StructuralModelAnalysisBridge.GetStoryLevel(story - 1));
                return z1 <= levelTop && z1 > levelBot;
            }
            if (story <= 0) return false;
            double zTop = z1;
            for (int p = 2; p <= n; p++) {
                int jp = StructuralModelAnalysisBridge.GetShellJointNo(shellIndex, p);
                double zp = Round3(StructuralModelAnalysisBridge.GetZ(jp));
                if (zp != z1) { zTop = zp; break; }
            }
            double levelBotW = Round3(StructuralModelAnalysisBridge.GetStoryLevel(story - 1));
            return z1 <= levelTop && z1 >= levelBotW && zTop <= levelTop && zTop >= levelBotW;
        }

        /// <summary>
        /// A strip is listed when its first point's rounded Z equals the story level. Strips whose
        /// point cannot be read are skipped, and a blank name falls back to "ST" plus the index.
        /// </summary>
        private static void FillStrips(TreeNode parent, int story)
        {
            double level = Round3(StructuralModelAnalysisBridge.GetStoryLevel(story));
            int n = Strip.Number;
            for (int s = 1; s <= n; s++)
            {
                StripElements se;
                if (!StripStoreAccess.TryGetStrip(s, out se) || se == null) continue;
                try { if (Round3(Strip.PointZ[s, 1]) != level) continue; } catch { continue; }
                string label = string.IsNullOrWhiteSpace(se.Name) ? "ST" + s : se.Name;
                parent.Nodes.Add(new TreeNode(label) { Tag = "strip:" + s + ":" + story });
            }
        }

        private static double Round3(double v) { return Math.Round(v, 3); }
    }
}
