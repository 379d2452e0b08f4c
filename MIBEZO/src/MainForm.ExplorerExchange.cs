using System.Collections.Generic;
using MIBEZO.Classes;

namespace MIBEZO
{
    /// <summary>
    /// The IFC exports of the architectural model and of the bars of chosen columns and beams,
    /// and the Draw Roof settings in the property panel.
    /// </summary>
    public partial class MainForm
    {
        /// <summary>File > Export > IFC Architectural File: the model with its architectural walls, doors, windows, openings and stairs.</summary>
        void ExportIfcArchitecturalFile()
        {
            ExportIfcFile(() => IfcExportOptions(IFCExportMode.Architectural, false));
        }

        /// <summary>File > Export > IFC File with Reinforcement: the model with the bars of the columns and beams picked.</summary>
        void ExportIfcRebarFile()
        {
            ExportIfcFile(() => IfcExportOptions(IFCExportMode.Revit, true));
        }

        /// <summary>
        /// The export choices of <paramref name="mode"/>: the current ones, with the architectural
        /// elements, or (<paramref name="rebar"/>) with the bars of the columns and beams the user
        /// picks; null when a pick is cancelled.
        /// </summary>
        public ExportOptions IfcExportOptions(IFCExportMode mode, bool rebar)
        {
            ExportOptions options = ExportOptions.FromLegacyFlags(mode);
            if (!rebar)
            {
                options.IncludeArchitecturalWalls = options.IncludeDoors = options.IncludeWindows = options.IncludeOpenings = options.IncludeStairs = true;
                return options;
            }
            List<int> columns = Aamood.Number > 0 ? IFCRebarMemberPicker.PromptColumns(this, null) : new List<int>();
            if (columns == null) return null;
            List<int> beams = Jaez.Number > 0 ? IFCRebarMemberPicker.PromptBeams(this, null) : new List<int>();
            if (beams == null) return null;
            options.IncludeColumnRebar = columns.Count > 0;
            options.IncludeBeamRebar = beams.Count > 0;
            options.IncludeStirrups = true;
            options.ColumnRebarIndices = new HashSet<int>(columns);
            options.BeamRebarIndices = new HashSet<int>(beams);
            return options;
        }

        const int RoofDrawPropertyChoice = 29;
        bool roofDrawPanelHooked;

        /// <summary>
        /// Draw > Draw Roof: the roof to be drawn (section, reference story, level and footprint
        /// offsets) in the property panel; an edit there is what the next roof takes.
        /// </summary>
        void ShowRoofDrawProperties()
        {
            var roof = new RoofPropertyModel();
            roof.LoadLists();
            roof.SelectSection(RoofS.SelectedToDraw);
            roof.SelectStory(Myglobals.RoofDrawReferenceStory > 0 ? Myglobals.RoofDrawReferenceStory : Myglobals.SelectedStory);
            roof.LevelOffset = Myglobals.RoofDrawLevelOffset;
            roof.FootprintOffset = Myglobals.RoofDrawOffset;
            ShowInPropertyPanel(roof, RoofDrawPropertyChoice);
            if (roofDrawPanelHooked) return;
            roofDrawPanelHooked = true;
            propertyGridMain.PropertyValueChanged += (s, e) =>
            {
                var edited = propertyGridMain.SelectedObject as RoofPropertyModel;
                if (edited == null || e.ChangedItem?.PropertyDescriptor == null) return;
                switch (e.ChangedItem.PropertyDescriptor.Name)
                {
                    case "Section": RoofS.SelectedToDraw = edited.SectionId; break;
                    case "ReferenceStory": Myglobals.RoofDrawReferenceStory = edited.StoryId; break;
                    case "LevelOffset": Myglobals.RoofDrawLevelOffset = edited.LevelOffset; break;
                    case "FootprintOffset": Myglobals.RoofDrawOffset = edited.FootprintOffset; break;
                }
            };
        }
    }
}
