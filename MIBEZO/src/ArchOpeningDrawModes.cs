namespace MIBEZO
{
    /// <summary>
    /// Hinge side of a single door leaf (door SwingSide, ArchDoorS.SwingSideToDraw): Right hinges
    /// the leaf at the opening's start (S0), Left at its end (S1). A pair of leaves uses Right for
    /// the first half and Left for the second, so both are hinged on the outer jambs.
    /// </summary>
    public enum SwingSideMode
    {
        Right = 0,
        Left = 1
    }

    /// <summary>
    /// Swing direction of a door (door SwingOut, ArchDoorS.SwingOutToDraw): Inside opens toward the
    /// wall's left-hand normal (the hosted space), Outside toward the other face.
    /// </summary>
    public enum SwingOutMode
    {
        Inside = 0,
        Outside = 1
    }

    /// <summary>Window shapes, as stored in StructuralArchWindowType.Shape (see ArchWindowTypeSketch).</summary>
    public enum WindowShapeMode
    {
        Rectangular = ArchWindowTypeSketch.ShapeRectangular,
        Circular = ArchWindowTypeSketch.ShapeCircular,
        Arched = ArchWindowTypeSketch.ShapeComposite
    }

    /// <summary>Door placement tool state (Myglobals.DrawArchDoorMode): 0 = off.</summary>
    public enum DoorDrawMode
    {
        Off = 0,
        PickType = 1
    }

    /// <summary>Window placement tool state (Myglobals.DrawArchWindowMode): 0 = off.</summary>
    public enum WindowDrawMode
    {
        Off = 0,
        PickType = 1
    }

    /// <summary>Wall opening placement tool state (Myglobals.DrawArchOpeningMode): 0 = off.</summary>
    public enum OpeningDrawMode
    {
        Off = 0,
        PickType = 1
    }
}
