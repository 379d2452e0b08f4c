/*
 * Models a roof assembly as a list of material layers, paired with a draft copy for editing. Each
 * StructuralRoofSection owns one StructuralRoofSectionDraft. CopyLiveToDraft fills the draft from
 * the live values, and CopyDraftToLive writes the draft back. Both go through CopyLayers, which
 * builds new layer objects, so after a copy the two lists share no layer instances.
 */
using System;
using System.Collections.Generic;
using MIBEZO.Core.Model;

namespace MIBEZO.Classes
{
    /// <summary>One material layer in a roof assembly.</summary>
    public class StructuralRoofLayer
    {
        public string Function { get; set; } = string.Empty;
        public int MaterialIndex { get; set; }
        /// <summary>Layer thickness in model units (m).</summary>
        public double Thickness { get; set; }
        /// <summary>0 = non-structural, 1 = structural.</summary>
        public int Structural { get; set; }
    }

    public class StructuralRoofSectionDraft
    {
        public string Name { get; set; } = string.Empty;
        public int LayersNumber { get; set; }
        /// <summary>
        /// Layers is get-only, so its content changes only through the list itself; CopyLayers
        /// relies on this by clearing and refilling it in place.
        /// </summary>
        public List<StructuralRoofLayer> Layers { get; } = new List<StructuralRoofLayer>();
        public double AllThickness { get; set; }
        public double TotalThickness { get; set; }
    }

    /// <summary>MEP-style roof assembly (SectionRoofData layout).</summary>
    public class StructuralRoofSection : IStructuralEntity
    {
        public int Index { get; set; }
        public string Name { get; set; } = string.Empty;
        public int LayersNumber { get; set; }
        public List<StructuralRoofLayer> Layers { get; } = new List<StructuralRoofLayer>();
        public double AllThickness { get; set; }
        public double TotalThickness { get; set; }

        public StructuralRoofSectionDraft Draft { get; } = new StructuralRoofSectionDraft();

        public void CopyLiveToDraft()
        {
            Draft.Name = Name;
            Draft.LayersNumber = LayersNumber;
            Draft.AllThickness = AllThickness;
            Draft.TotalThickness = TotalThickness;
            CopyLayers(Layers, Draft.Layers);
        }

        /// <summary>
        /// Overwrites every live field, including Name, from the draft. Without an earlier
        /// CopyLiveToDraft, this writes back the draft's defaults: an empty name, zero values and
        /// no layers.
        /// </summary>
        public void CopyDraftToLive()
        {
            Name = Draft.Name;
            LayersNumber = Draft.LayersNumber;
            AllThickness = Draft.AllThickness;
            TotalThickness = Draft.TotalThickness;
            CopyLayers(Draft.Layers, Layers);
        }

        /// <summary>
        /// Clears dest first, so it ends up replaced rather than appended to. A null source leaves
        /// dest empty, a null dest is ignored, and a null entry becomes a default layer.
        /// </summary>
        private static void CopyLayers(List<StructuralRoofLayer> source, List<StructuralRoofLayer> dest)
        {
            if (dest == null) return;
            dest.Clear();
            if (source == null) return;
            foreach (StructuralRoofLayer layer in source)
            {
                dest.Add(new StructuralRoofLayer
                {
                    Function = layer?.Function ?? string.Empty,
                    MaterialIndex = layer?.MaterialIndex ?? 0,
                    Thickness = layer?.Thickness ?? 0,
                    Structural = layer?.Structural ?? 0
                });
            }
        }
    }
}
