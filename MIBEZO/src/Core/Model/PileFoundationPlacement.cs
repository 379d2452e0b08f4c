/*
 * Places pile foundation caps in the analysis model as four-corner shells, and keeps placed caps
 * in step with their catalog definitions. PlaceAt takes the active definition and may snap the
 * point to a nearby column base joint. It then finds or creates a footing section named "PileCap-"
 * plus the definition index, writes four rotated corners into the shared one-based temp point
 * arrays, asks AmsDraw to add a shell, and stores a placed instance linked to that shell, joint
 * and section. AssignDefinitionToSelected and SyncPlacedFromCatalog both go through
 * ApplyDefinitionToInstance, which copies the catalog data, repoints the shell's section and moves
 * its corner joints through ResizeCapShell. Because sections are looked up by that name, all
 * instances placed from one definition by PlaceAt share one footing section.
 */
using System;
using System.Globalization;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    /// <summary>
    /// Draws four-point footing caps as pile foundations.
    /// </summary>
    public static class PileFoundationPlacement
    {
        public static bool IsActive;

        /// <summary>
        /// Returns false with a short error code ("no-definition", "bad-size", "capacity" or
        /// "shell"). A cap must be longer and wider than 0.05, and its thickness and pile size must
        /// be positive.
        /// </summary>
        public static bool PlaceAt(double x, double y, double z, out string error)
        {
            error = null;
            StructuralPileFoundation def = PileFoundationStoreAccess.DefinitionOrDefault();
            if (def == null)
            {
                error = "no-definition";
                return false;
            }
            if (def.PileSize <= 0 || def.CapLength <= 0.05 || def.CapWidth <= 0.05 || def.CapThickness <= 0)
            {
                error = "bad-size";
                return false;
            }

            double px = x;
            double py = y;
            double pz = z;
            int snapJoint;
            // If no column joint qualifies, snapJoint stays 0 and px, py, pz keep the clicked
            // point.
            TrySnapColumn(x, y, z, out snapJoint, out px, out py, out pz);

            // The section is found or created before the shell is added, and
            // Footing.SelectedToDraw points at it during addshells.
            int footingSection = EnsureCapSection(def);
            Footing.SelectedToDraw = footingSection;

            // Corners are built in the cap's local frame in the order (-hl,-hw), (hl,-hw),
            // (hl,hw), (-hl,hw), then rotated by AngleDeg about the placement point. For example,
            // length 2, width 1 and angle 90 give hl=1 and hw=0.5, and the first corner lands at
            // (+0.5, -1) from the point.
            double hl = def.CapLength * 0.5;
            double hw = def.CapWidth * 0.5;
            double ang = def.AngleDeg * Math.PI / 180.0;
            double cosA = Math.Cos(ang);
            double sinA = Math.Sin(ang);
            double[] lx = { -hl, hl, hl, -hl };
            double[] ly = { -hw, -hw, hw, hw };

            // The temp arrays are read from index 1 to 4, so room for four points must exist
            // before they are written.
            if (!LegacyPointTempAllocator.EnsureCapacity(4, true))
            {
                error = "capacity";
                return false;
            }

            Myglobals.PointNumbersTemp = 4;
            for (int i = 0; i < 4; i++)
            {
                Myglobals.PointXTemp[i + 1] = px + lx[i] * cosA - ly[i] * sinA;
                Myglobals.PointYTemp[i + 1] = py + lx[i] * sinA + ly[i] * cosA;
                Myglobals.PointZTemp[i + 1] = pz;
            }

            // AmsDraw.addshells returns no shell index, so success is judged by the shell count
            // growing. The new shell is then taken to be the last one, at index after.
            int before = StructuralModelAnalysisBridge.GetShellCount();
            AmsDraw.addshells(4, 0, 0, def.AngleDeg);
            int after = StructuralModelAnalysisBridge.GetShellCount();
            if (after <= before)
            {
                error = "shell";
                return false;
            }

            int shellIdx = after;
            // Failures while computing shell properties are ignored, and placement continues.
            try { AmsDraw.CalculatePropertiesShell(shellIdx); } catch { }

            // The placed copy records the snapped joint (0 when not snapped), the new shell and
            // the cap section. Add then stores a further copy with its own store index.
            var item = def.CloneAsInstance();
            item.JointIndex = snapJoint;
            item.ShellIndex = shellIdx;
            item.FootingSectionIndex = footingSection;
            double capCx;
            double capCy;
            double capCz;
            // The origin is taken from the shell's plane when that succeeds, and otherwise falls
            // back to the snapped or clicked point.
            if (PileFoundationGeometry.TryShellAuthoringPlane(shellIdx, out capCx, out capCy, out capCz))
            {
                item.OriginX = capCx;
                item.OriginY = capCy;
                item.OriginZ = capCz;
            }
            else
            {
                item.OriginX = px;
                item.OriginY = py;
                item.OriginZ = pz;
            }

            PileFoundationStoreAccess.Add(item);
            try { AmsDraw.MakeAllSurfaceShells(); } catch { }
            Myglobals.TheFileIsChanged = 1;
            return true;
        }

        /// <summary>Applies a definition to the selected placed pile foundations.</summary>
        public static int AssignDefinitionToSelected(int definitionStoreIndex, out string error)
        {
            // Returns how many placed instances were updated, or 0 with an error code. The model
            // must not be in analysis or blocked. Only placed instances whose shell index is in
            // range and whose shell is selected (flag 1) are updated.
            error = null;
            if (Myglobals.IfAnalysis == 1 || Myglobals.StructureIsBlocked != 0)
            {
                error = "locked";
                return 0;
            }

            StructuralPileFoundation def;
            // Only an entry marked as a definition can be applied. Placed instances in the same
            // list are rejected here.
            if (!PileFoundationStoreAccess.TryGet(definitionStoreIndex, out def) || def == null || !def.IsDefinition)
            {
                error = "no-definition";
                return 0;
            }

            if (def.CapLength <= 0.05 || def.CapWidth <= 0.05 ||
                def.CapThickness <= 0 || def.PileSize <= 0)
            {
                error = "bad-size";
                return 0;
            }

            var items = StructuralModelStore.Instance.Model.PileFoundations;
            int applied = 0;
            // PileFoundations is one-based, so the loop runs from 1 to Count inclusive.
            for (int k = 1; k <= items.Count; k++)
            {
                var inst = items[k];
                if (inst == null || inst.IsDefinition)
                    continue;
                if (inst.ShellIndex < 1 || inst.ShellIndex > StructuralModelAnalysisBridge.GetShellCount())
                    continue;
                if (StructuralModelAnalysisBridge.GetShellSelected(inst.ShellIndex) != 1)
                    continue;
                if (ApplyDefinitionToInstance(inst, def))
                    applied++;
            }

            if (applied == 0)
            {
                error = "none-selected";
                return 0;
            }

            try { AmsDraw.MakeAllSurfaceShells(); } catch { }
            Myglobals.TheFileIsChanged = 1;
            // After a successful assignment, the applied definition also becomes the one used for
            // new placements.
            PileFoundationStoreAccess.DefinitionToPlace = definitionStoreIndex;
            return applied;
        }

        /// <summary>
        /// The instance keeps its own name when the definition's name is blank. It reuses its
        /// existing footing section without renaming it only when that section is already the
        /// definition's PileCap section; otherwise it creates or looks up that section.
        /// </summary>
        static bool ApplyDefinitionToInstance(StructuralPileFoundation inst, StructuralPileFoundation def)
        {
            if (inst == null || def == null)
                return false;
            // Catalog properties are copied first, so ApplyCap and ResizeCapShell below read the
            // definition's dimensions.
            inst.CopyCatalogPropsFrom(def);
            if (!string.IsNullOrWhiteSpace(def.Name))
                inst.Name = def.Name;

            int capIdx = inst.FootingSectionIndex;
            StructuralFooting fz;
            if (capIdx > 0 && FootingStoreAccess.TryGetFooting(capIdx, out fz) && fz != null &&
                string.Equals(fz.Name, "PileCap-" + def.Index.ToString(CultureInfo.InvariantCulture), StringComparison.Ordinal))
                ApplyCap(fz, def, false);
            else
            {
                capIdx = EnsureCapSection(def);
                inst.FootingSectionIndex = capIdx;
            }

            // When the shell index is out of range, the catalog data and section are still updated
            // and true is returned, but no shell is changed.
            if (inst.ShellIndex > 0 && inst.ShellIndex <= StructuralModelAnalysisBridge.GetShellCount())
            {
                try { StructuralModelAnalysisBridge.SetShellSection(inst.ShellIndex, capIdx); } catch { }
                ResizeCapShell(inst);
            }

            return true;
        }

        /// <summary>Applies catalog edits to placed instances with a matching name.</summary>
        public static bool SyncPlacedFromCatalog()
        {
            // Definitions are keyed by trimmed name, ignoring case. When two definitions share a
            // name, the later slot wins.
            var items = StructuralModelStore.Instance.Model.PileFoundations;
            var defs = new System.Collections.Generic.Dictionary<string, StructuralPileFoundation>(System.StringComparer.OrdinalIgnoreCase);
            for (int k = 1; k <= items.Count; k++)
            {
                var d = items[k];
                if (d == null || !d.IsDefinition || string.IsNullOrWhiteSpace(d.Name))
                    continue;
                defs[d.Name.Trim()] = d;
            }

            if (defs.Count == 0)
                return false;

            bool changed = false;
            for (int k = 1; k <= items.Count; k++)
            {
                var inst = items[k];
                if (inst == null || inst.IsDefinition)
                    continue;
                string name = string.IsNullOrWhiteSpace(inst.Name) ? null : inst.Name.Trim();
                StructuralPileFoundation def;
                if (name == null || !defs.TryGetValue(name, out def) || def == null)
                    continue;
                // An instance is skipped only when both it and its definition have a cap length at
                // or below 0.05.
                if (inst.CapLength <= 0.05 && def.CapLength <= 0.05)
                    continue;
                if (ApplyDefinitionToInstance(inst, def))
                    changed = true;
            }

            if (!changed)
                return false;
            try { AmsDraw.MakeAllSurfaceShells(); } catch { }
            Myglobals.TheFileIsChanged = 1;
            return true;
        }

        /// <summary>
        /// Moves the shell's first four joints to the cap corners around the instance origin, using
        /// the same corner order and rotation as PlaceAt. It needs at least four shell points and
        /// skips any vertex whose joint number is below 1. Afterwards the stored origin is
        /// refreshed from the shell plane when that can be computed.
        /// </summary>
        static bool ResizeCapShell(StructuralPileFoundation item)
        {
            int si = item.ShellIndex;
            if (si < 1 || si > StructuralModelAnalysisBridge.GetShellCount())
                return false;
            int np = StructuralModelAnalysisBridge.GetShellPointNumbers(si);
            if (np < 4)
                return false;

            double cx;
            double cy;
            double cz;
            // The origin from PileFoundationGeometry is preferred, and the stored origin is used
            // only when TryOrigin fails.
            if (!PileFoundationGeometry.TryOrigin(item, out cx, out cy, out cz))
            {
                cx = item.OriginX;
                cy = item.OriginY;
                cz = item.OriginZ;
            }

            double hl = item.CapLength * 0.5;
            double hw = item.CapWidth * 0.5;
            double ang = item.AngleDeg * Math.PI / 180.0;
            double cosA = Math.Cos(ang);
            double sinA = Math.Sin(ang);
            double[] lx = { -hl, hl, hl, -hl };
            double[] ly = { -hw, -hw, hw, hw };

            for (int vertex = 0; vertex < 4; vertex++)
            {
                int jNo = StructuralModelAnalysisBridge.GetShellJointNo(si, vertex + 1);
                if (jNo < 1)
                    continue;
                StructuralModelAnalysisBridge.SetCoordinates(
                    jNo,
                    cx + lx[vertex] * cosA - ly[vertex] * sinA,
                    cy + lx[vertex] * sinA + ly[vertex] * cosA,
                    cz);
            }

            try { AmsDraw.CalculatePropertiesShell(si); } catch { }

            double plateCx;
            double plateCy;
            double plateCz;
            if (PileFoundationGeometry.TryShellAuthoringPlane(si, out plateCx, out plateCy, out plateCz))
            {
                item.OriginX = plateCx;
                item.OriginY = plateCy;
                item.OriginZ = plateCz;
            }

            return true;
        }

        /// <summary>
        /// Finds the nearest joint within 0.35 horizontally whose Z is within 0.05 of the point and
        /// that has a vertical frame attached. Squared distances are compared against 0.35² =
        /// 0.1225, so a joint at dx 0.3, dy 0.1 (0.10) snaps. Because the test is a strict
        /// less-than, a tie keeps the lower-numbered joint.
        /// </summary>
        static void TrySnapColumn(double x, double y, double z, out int joint, out double jx, out double jy, out double jz)
        {
            joint = 0;
            jx = x;
            jy = y;
            jz = z;
            double best = 0.35 * 0.35;
            int n = StructuralModelAnalysisBridge.GetJointCount();
            for (int i = 1; i <= n; i++)
            {
                if (Math.Abs(StructuralModelAnalysisBridge.GetZ(i) - z) > 0.05)
                    continue;
                if (!JointHasVerticalFrame(i))
                    continue;
                double dx = StructuralModelAnalysisBridge.GetX(i) - x;
                double dy = StructuralModelAnalysisBridge.GetY(i) - y;
                double d2 = dx * dx + dy * dy;
                if (d2 < best)
                {
                    best = d2;
                    joint = i;
                    jx = StructuralModelAnalysisBridge.GetX(i);
                    jy = StructuralModelAnalysisBridge.GetY(i);
                    jz = StructuralModelAnalysisBridge.GetZ(i);
                }
            }
        }

        /// <summary>
        /// A connected frame counts as vertical when its end joints are less than 0.02 apart in
        /// plan (0.0004 squared) and more than 0.2 apart in Z. Frames with index 0 or below, or
        /// with a missing end joint, are skipped.
        /// </summary>
        static bool JointHasVerticalFrame(int joint)
        {
            int m = StructuralModelAnalysisBridge.GetBeamConnectionCount(joint);
            for (int k = 1; k <= m; k++)
            {
                int fr = StructuralModelAnalysisBridge.GetConnectedFrameIndex(joint, k);
                if (fr <= 0)
                    continue;
                int a0 = StructuralModelAnalysisBridge.GetFrameFirstJoint(fr);
                int a1 = StructuralModelAnalysisBridge.GetFrameSecondJoint(fr);
                if (a0 <= 0 || a1 <= 0)
                    continue;
                double dx = StructuralModelAnalysisBridge.GetX(a0) - StructuralModelAnalysisBridge.GetX(a1);
                double dy = StructuralModelAnalysisBridge.GetY(a0) - StructuralModelAnalysisBridge.GetY(a1);
                double dz = StructuralModelAnalysisBridge.GetZ(a0) - StructuralModelAnalysisBridge.GetZ(a1);
                if (dx * dx + dy * dy < 0.0004 && Math.Abs(dz) > 0.2)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the one-based index of the footing named "PileCap-" plus the definition index.
        /// The name is compared case-sensitively. The first match is refreshed from the definition;
        /// otherwise a new footing is appended at Count + 1, with Footing.Number set to that index
        /// before EnsureFooting runs.
        /// </summary>
        static int EnsureCapSection(StructuralPileFoundation definition)
        {
            string name = "PileCap-" + definition.Index.ToString(CultureInfo.InvariantCulture);
            var footings = StructuralModelStore.Instance.Model.Footings;
            for (int i = 1; i <= footings.Count; i++)
            {
                var flz = footings[i];
                if (flz != null && string.Equals(flz.Name, name, StringComparison.Ordinal))
                {
                    ApplyCap(flz, definition);
                    return i;
                }
            }

            int idx = footings.Count + 1;
            Footing.Number = idx;
            var fg = FootingStoreAccess.EnsureFooting(idx);
            fg.Name = name;
            ApplyCap(fg, definition);
            return idx;
        }

        /// <param name="rename">When false, keeps the existing footing name.</param>
        static void ApplyCap(StructuralFooting footing, StructuralPileFoundation definition, bool rename = true)
        {
            if (rename)
                footing.Name = "PileCap-" + definition.Index.ToString(CultureInfo.InvariantCulture);
            footing.Thickness = definition.CapThickness;
            footing.Length = definition.CapLength;
            footing.Width = definition.CapWidth;
            footing.MType = 1;
            footing.ProType = 1;
            if (definition.CapMaterialIndex > 0)
                footing.MaterialIndex = definition.CapMaterialIndex;
            else if (footing.MaterialIndex < 1)
                footing.MaterialIndex = 1;
            if (footing.Material2Index < 1)
                footing.Material2Index = 1;
            if (footing.SoilIndex < 1 && StructuralModelStore.Instance.Model.Soils.Count > 0)
                footing.SoilIndex = 1;
            // All stiffness, mass and weight modifiers are reset to 1 on every apply, so earlier
            // edits to them on this footing are replaced.
            footing.Modifiers.F11 = 1;
            footing.Modifiers.F22 = 1;
            footing.Modifiers.F12 = 1;
            footing.Modifiers.M11 = 1;
            footing.Modifiers.M22 = 1;
            footing.Modifiers.M12 = 1;
            footing.Modifiers.V13 = 1;
            footing.Modifiers.V23 = 1;
            footing.Modifiers.Mass = 1;
            footing.Modifiers.Weight = 1;
            // The draft copy is synced from the live values, and the footing store is marked
            // dirty.
            footing.CopyLiveToDraft();
            FootingStoreAccess.MarkDirty();
        }
    }
}
