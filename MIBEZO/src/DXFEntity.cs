using System.Drawing;

namespace MIBEZO
{
    /// <summary>
    /// Base of every entity the DXF reader builds. The reader sets <see cref="Converter"/> before it
    /// reads a file; each entity then reads its own group codes through ReadProperty, one pair at a
    /// time.
    /// </summary>
    public class DXFEntity
    {
        /// <summary>The reader whose current pair (FCode/FValue) ReadProperty looks at.</summary>
        public static CADImage Converter;

        public DXFLayer layer;
        /// <summary>Colour from code 62; stays ByLayer when the entity gives none.</summary>
        public Color FColor = DXFConst.clByLayer;
        /// <summary>True for entities that own child entities (sections, tables, blocks).</summary>
        public bool Complex;

        /// <summary>
        /// An entity is drawn unless its layer is frozen (flag bit 1). Entities without a layer
        /// are drawn.
        /// </summary>
        public bool FVisible
        {
            get
            {
                return layer == null || (layer.flags & 1) == 0;
            }
        }

        /// <summary>
        /// Only groups keep children; a plain entity refuses them.
        /// </summary>
        public virtual bool AddEntity(DXFEntity E)
        {
            return false;
        }

        /// <summary>
        /// Hands this entity to the callback. Inserts override it to walk their block instead.
        /// </summary>
        public virtual void Invoke(CADEntityProc Proc, CADIterate Params)
        {
            Proc(this);
        }

        /// <summary>
        /// Reads the current pair of Converter. The base reads nothing.
        /// </summary>
        public virtual void ReadProperty()
        {
        }

        /// <summary>
        /// Runs once all pairs (and children) of the entity are read.
        /// </summary>
        public virtual void Loaded()
        {
        }

        /// <summary>
        /// Adds the entity to the model. The base adds nothing.
        /// </summary>
        public virtual void InsertValues()
        {
        }
    }
}
