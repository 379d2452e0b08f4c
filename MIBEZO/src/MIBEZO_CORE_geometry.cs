/*
 * Static access points to the graphic polylines (plan and elevation lists) and blocks held in the
 * shared model store, exposed as integer metadata arrays. Number reads the current count of the
 * matching model list, and setting it asks GraphicStoreAccess to provide that many slots. Each
 * metadata field pairs a delegate that fetches the list from the store's current model with a
 * getter and setter for one element flag.
 */
using MIBEZO.Core.Model;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using Microsoft.Win32;

namespace MIBEZO
{
     /// <summary>
     /// Plan-view polylines, backed by the model's GraphicPolyLines list, with Selected, InLayer
     /// and IsClosed flags.
     /// </summary>
     class PolyLineObject
    {
  public    static int Number
  {
            get => StructuralModelStore.Instance.Model.GraphicPolyLines.Count;
    // After a set, the getter still reports the list's actual Count, so the value read back
    // depends on what EnsurePolyLineSlots does. The false flag here contrasts with true in
    // PolyLineObjectE.
    set => GraphicStoreAccess.EnsurePolyLineSlots(value, false);
  }

        /// <summary>
        /// The list is supplied as a delegate, not fetched once here, so each call reads
        /// StructuralModelStore.Instance.Model at that moment. The two getter and setter lambdas
        /// map the flag onto each polyline's Selected property.
        /// </summary>
        public    static readonly GraphicMetadataInt1D<StructuralGraphicPolyLine> Selected = new GraphicMetadataInt1D<StructuralGraphicPolyLine>(
            () => StructuralModelStore.Instance.Model.GraphicPolyLines,
            GraphicViewSpace.Plan, 100000,
            x => x.Selected,
            (x, v) => x.Selected = v,
            10000);

        public    static readonly GraphicMetadataInt1D<StructuralGraphicPolyLine> InLayer = new GraphicMetadataInt1D<StructuralGraphicPolyLine>(
            () => StructuralModelStore.Instance.Model.GraphicPolyLines,
            GraphicViewSpace.Plan, 100000,
            x => x.InLayer,
            (x, v) => x.InLayer = v,
            10000);

        public    static readonly GraphicMetadataInt1D<StructuralGraphicPolyLine> IsClosed = new GraphicMetadataInt1D<StructuralGraphicPolyLine>(
            () => StructuralModelStore.Instance.Model.GraphicPolyLines,
            GraphicViewSpace.Plan, 100000,
            x => x.IsClosed,
            (x, v) => x.IsClosed = v,
            10000);

    }
     /// <summary>
     /// Same layout as PolyLineObject but bound to GraphicPolyLinesE and
     /// GraphicViewSpace.Elevation.
     /// </summary>
     class PolyLineObjectE
    {
        public    static int Number
  {
            get => StructuralModelStore.Instance.Model.GraphicPolyLinesE.Count;
    // Passes true to EnsurePolyLineSlots, unlike the plan class.
    set => GraphicStoreAccess.EnsurePolyLineSlots(value, true);
  }

        public    static readonly GraphicMetadataInt1D<StructuralGraphicPolyLine> Selected = new GraphicMetadataInt1D<StructuralGraphicPolyLine>(
            () => StructuralModelStore.Instance.Model.GraphicPolyLinesE,
            GraphicViewSpace.Elevation, 100000,
            x => x.Selected,
            (x, v) => x.Selected = v,
            10000);

        public    static readonly GraphicMetadataInt1D<StructuralGraphicPolyLine> InLayer = new GraphicMetadataInt1D<StructuralGraphicPolyLine>(
            () => StructuralModelStore.Instance.Model.GraphicPolyLinesE,
            GraphicViewSpace.Elevation, 100000,
            x => x.InLayer,
            (x, v) => x.InLayer = v,
            10000);

        public    static readonly GraphicMetadataInt1D<StructuralGraphicPolyLine> IsClosed = new GraphicMetadataInt1D<StructuralGraphicPolyLine>(
            () => StructuralModelStore.Instance.Model.GraphicPolyLinesE,
            GraphicViewSpace.Elevation, 100000,
            x => x.IsClosed,
            (x, v) => x.IsClosed = v,
            10000);

    }
     /// <summary>
     /// Plan-view blocks, backed by GraphicBlocks. They expose only Selected and InLayer, and use
     /// smaller numeric arguments than the polyline wrappers.
     /// </summary>
     class BlockObject
    {
        public    static int Number
  {
            get => StructuralModelStore.Instance.Model.GraphicBlocks.Count;
    set => GraphicStoreAccess.EnsureBlockSlots(value);
  }

        /// <summary>
        /// Same pattern as the polyline wrappers, but element type StructuralGraphicBlock and
        /// arguments 10000 and 1000.
        /// </summary>
        public    static readonly GraphicMetadataInt1D<StructuralGraphicBlock> Selected = new GraphicMetadataInt1D<StructuralGraphicBlock>(
            () => StructuralModelStore.Instance.Model.GraphicBlocks,
            GraphicViewSpace.Plan, 10000,
            x => x.Selected,
            (x, v) => x.Selected = v,
            1000);

        public    static readonly GraphicMetadataInt1D<StructuralGraphicBlock> InLayer = new GraphicMetadataInt1D<StructuralGraphicBlock>(
            () => StructuralModelStore.Instance.Model.GraphicBlocks,
            GraphicViewSpace.Plan, 10000,
            x => x.InLayer,
            (x, v) => x.InLayer = v,
            1000);

    }
}
