using System.Collections.Generic;
using System.Linq;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// The model the main window holds: the plan and elevation graphics, the RC members and the
    /// section-designer bar and shape arrays, plus the editing state other forms read. All lists
    /// are 1-based; slot 0 is a scratch slot that is never saved.
    /// </summary>
    public partial class MainForm
    {
        // Plan-view graphics. The facades read and write the model store on every access, so a
        // reset or a newly opened project is seen without rebuilding them.
        public GraphicElementListFacade<LineObjects, StructuralGraphicLine> LineObject =
            new GraphicElementListFacade<LineObjects, StructuralGraphicLine>(() => StructuralModelStore.Instance.Model.GraphicLines, GraphicViewSpace.Plan);
        public GraphicElementListFacade<CircleObjects, StructuralGraphicCircle> CircleObject =
            new GraphicElementListFacade<CircleObjects, StructuralGraphicCircle>(() => StructuralModelStore.Instance.Model.GraphicCircles, GraphicViewSpace.Plan);
        public GraphicElementListFacade<ArchObjects, StructuralGraphicArch> ArchObject =
            new GraphicElementListFacade<ArchObjects, StructuralGraphicArch>(() => StructuralModelStore.Instance.Model.GraphicArches, GraphicViewSpace.Plan);
        public GraphicElementListFacade<EllipseObjects, StructuralGraphicEllipse> EllipseObject =
            new GraphicElementListFacade<EllipseObjects, StructuralGraphicEllipse>(() => StructuralModelStore.Instance.Model.GraphicEllipses, GraphicViewSpace.Plan);
        public GraphicElementListFacade<ArchEllipseObjects, StructuralGraphicArchEllipse> ArchEllipseObject =
            new GraphicElementListFacade<ArchEllipseObjects, StructuralGraphicArchEllipse>(() => StructuralModelStore.Instance.Model.GraphicArchEllipses, GraphicViewSpace.Plan);
        public GraphicElementListFacade<TextObjects, StructuralGraphicText> TextObject =
            new GraphicElementListFacade<TextObjects, StructuralGraphicText>(() => StructuralModelStore.Instance.Model.GraphicTexts, GraphicViewSpace.Plan);
        public GraphicElementListFacade<DimensionObjects, StructuralGraphicDimension> DimensionObject =
            new GraphicElementListFacade<DimensionObjects, StructuralGraphicDimension>(() => StructuralModelStore.Instance.Model.GraphicDimensions, GraphicViewSpace.Plan);
        public GraphicElementListFacade<RegionObjects, StructuralGraphicRegion> RegionObject =
            new GraphicElementListFacade<RegionObjects, StructuralGraphicRegion>(() => StructuralModelStore.Instance.Model.GraphicRegions, GraphicViewSpace.Plan);

        // Elevation-view twins of the lists above.
        public GraphicElementListFacade<LineObjectsE, StructuralGraphicLine> LineObjectE =
            new GraphicElementListFacade<LineObjectsE, StructuralGraphicLine>(() => StructuralModelStore.Instance.Model.GraphicLinesE, GraphicViewSpace.Elevation);
        public GraphicElementListFacade<CircleObjectsE, StructuralGraphicCircle> CircleObjectE =
            new GraphicElementListFacade<CircleObjectsE, StructuralGraphicCircle>(() => StructuralModelStore.Instance.Model.GraphicCirclesE, GraphicViewSpace.Elevation);
        public GraphicElementListFacade<ArchObjectsE, StructuralGraphicArch> ArchObjectE =
            new GraphicElementListFacade<ArchObjectsE, StructuralGraphicArch>(() => StructuralModelStore.Instance.Model.GraphicArchesE, GraphicViewSpace.Elevation);
        public GraphicElementListFacade<EllipseObjectsE, StructuralGraphicEllipse> EllipseObjectE =
            new GraphicElementListFacade<EllipseObjectsE, StructuralGraphicEllipse>(() => StructuralModelStore.Instance.Model.GraphicEllipsesE, GraphicViewSpace.Elevation);
        public GraphicElementListFacade<ArchEllipseObjectsE, StructuralGraphicArchEllipse> ArchEllipseObjectE =
            new GraphicElementListFacade<ArchEllipseObjectsE, StructuralGraphicArchEllipse>(() => StructuralModelStore.Instance.Model.GraphicArchEllipsesE, GraphicViewSpace.Elevation);
        public GraphicElementListFacade<TextObjectsE, StructuralGraphicText> TextObjectE =
            new GraphicElementListFacade<TextObjectsE, StructuralGraphicText>(() => StructuralModelStore.Instance.Model.GraphicTextsE, GraphicViewSpace.Elevation);
        public GraphicElementListFacade<DimensionObjectsE, StructuralGraphicDimension> DimensionObjectE =
            new GraphicElementListFacade<DimensionObjectsE, StructuralGraphicDimension>(() => StructuralModelStore.Instance.Model.GraphicDimensionsE, GraphicViewSpace.Elevation);
        public GraphicElementListFacade<RegionObjectsE, StructuralGraphicRegion> RegionObjectE =
            new GraphicElementListFacade<RegionObjectsE, StructuralGraphicRegion>(() => StructuralModelStore.Instance.Model.GraphicRegionsE, GraphicViewSpace.Elevation);

        // RC members: beams (jaez), columns (aamood), stairs and strips, all kept in the model store.
        public JaezElementListFacade JaezElement = new JaezElementListFacade();
        public AamoodElementListFacade AamoodElement = new AamoodElementListFacade();
        public StairElementListFacade StairElement = new StairElementListFacade();
        public StripElementListFacade StripElement = new StripElementListFacade();
        public ReinforcementLineListFacade ReinforcementLineG = new ReinforcementLineListFacade();

        // Section-designer drawing caches (bars, bar groups and the shapes that hold them). Their
        // live counts are Myglobals.BarsNumber, RecBarsNumber, LineBarsNumber, RecShapeNumber,
        // TeeShapeNumber, FlangedWallShapeNumber, CircleShapeNumber and CircleBarsNumber; the
        // slots are filled by the callers with new objects before use.
        public BarsG[] BarG = new BarsG[50000];
        public MultiLineBarsG[] MultiLineBarsG = new MultiLineBarsG[20000];
        public LineBarsG[] LineBarG = new LineBarsG[20000];
        public RecShapesG[] RecShapeG = new RecShapesG[10000];
        public TeeShapesG[] TeeShapeG = new TeeShapesG[10000];
        public FlangedWallsG[] FlangedWallShapeG = new FlangedWallsG[10000];
        public CircleShapesG[] CircleShapeG = new CircleShapesG[10000];
        public CircleLineBarsG[] CircleLineBarG = new CircleLineBarsG[10000];

        // Ids of the plan graphics (ID lines, ID1 circles, ID2 arches, ID3 ellipses, ID5 regions,
        // ID6 arch ellipses) and of the elevation graphics (IDE ... ID6E). A list assigned by
        // SetIDValues/SetIDValuesE is kept; until then every stored slot 1..Count is listed.
        private IEnumerable<int> _id, _id1, _id2, _id3, _id5, _id6;
        private IEnumerable<int> _idE, _id1E, _id2E, _id3E, _id5E, _id6E;

        public IEnumerable<int> ID { get { return _id ?? Ids(LineObject.Count); } set { _id = value; } }
        public IEnumerable<int> ID1 { get { return _id1 ?? Ids(CircleObject.Count); } set { _id1 = value; } }
        public IEnumerable<int> ID2 { get { return _id2 ?? Ids(ArchObject.Count); } set { _id2 = value; } }
        public IEnumerable<int> ID3 { get { return _id3 ?? Ids(EllipseObject.Count); } set { _id3 = value; } }
        public IEnumerable<int> ID5 { get { return _id5 ?? Ids(RegionObject.Count); } set { _id5 = value; } }
        public IEnumerable<int> ID6 { get { return _id6 ?? Ids(ArchEllipseObject.Count); } set { _id6 = value; } }
        public IEnumerable<int> IDE { get { return _idE ?? Ids(LineObjectE.Count); } set { _idE = value; } }
        public IEnumerable<int> ID1E { get { return _id1E ?? Ids(CircleObjectE.Count); } set { _id1E = value; } }
        public IEnumerable<int> ID2E { get { return _id2E ?? Ids(ArchObjectE.Count); } set { _id2E = value; } }
        public IEnumerable<int> ID3E { get { return _id3E ?? Ids(EllipseObjectE.Count); } set { _id3E = value; } }
        public IEnumerable<int> ID5E { get { return _id5E ?? Ids(RegionObjectE.Count); } set { _id5E = value; } }
        public IEnumerable<int> ID6E { get { return _id6E ?? Ids(ArchEllipseObjectE.Count); } set { _id6E = value; } }

        private static IEnumerable<int> Ids(int count)
        {
            return Enumerable.Range(1, count < 0 ? 0 : count).ToArray();
        }

        /// <summary>Drops the id lists set by SetIDValues/SetIDValuesE, so they follow the store again.</summary>
        private void ClearIdLists()
        {
            _id = _id1 = _id2 = _id3 = _id5 = _id6 = null;
            _idE = _id1E = _id2E = _id3E = _id5E = _id6E = null;
        }

        // Editing state.
        /// <summary>1 while a loaded scheme is on screen; callers save it, set 0 around a redraw, and restore it.</summary>
        public int IWasLoaded;
        /// <summary>Story picked when drawing on all stories.</summary>
        public int SelectedStorytodrowallstory;
        /// <summary>Section designer: the picked flanged-wall shape and the bar groups of its stem and flanges.</summary>
        public int SelectedFlangedWallShape;
        public int SelectedRecBar;
        public int SelectedRecBar1;
        public int SelectedRecBar2;
        public int SelectedRecBar3;
        /// <summary>Last clicked point in the plan view, and in the frame (elevation) view.</summary>
        public double ClickedPointX;
        public double ClickedPointY;
        public double ClickedPointZ;
        public double ClickedPointXFrame;
        public double ClickedPointYFrame;
        public double ClickedPointZFrame;
        /// <summary>True while a rubber-band selection is being dragged in a document view.</summary>
        public bool DocumentSelectionRubberBandActive;
        /// <summary>1 after the last SaveProjectFile wrote the file completely, 0 otherwise.</summary>
        public int theSaveIsDone;
        /// <summary>
        /// The Add-Ins menu (filled from the add-in manager) and the Define menu. The menu bar
        /// that shows them adds them; tests reach both through reflection by these names.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem addInsMenu = new System.Windows.Forms.ToolStripMenuItem { Name = "addInsMenu", Text = "Add-Ins" };
        private System.Windows.Forms.ToolStripMenuItem defineToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem { Name = "defineToolStripMenuItem", Text = "Define" };
        /// <summary>Program version shown in About and written into project and IFC files.</summary>
        public string thisVersion = typeof(MainForm).Assembly.GetName().Version.ToString();
    }
}
