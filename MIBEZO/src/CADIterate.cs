namespace MIBEZO
{
    /// <summary>
    /// Callback the DXF reader calls for every entity it walks.
    /// </summary>
    public delegate void CADEntityProc(DXFEntity Entity);

    /// <summary>
    /// State handed down while walking entities: the matrix and scale of the insert being walked,
    /// and the insert itself (null at the top level). It is copied by value, so an insert can
    /// change it for its block and put the outer one back afterwards.
    /// </summary>
    public struct CADIterate
    {
        public DXFMatrix matrix;
        public SFPoint Scale;
        public DXFInsert Insert;
    }
}
