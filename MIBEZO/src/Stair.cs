/*
 * Exposes stair data through static members. The Fix properties forward to StairUiStateStoreAccess
 * on every read, and Number reads and resizes the stair collection in StructuralModelStore.
 */
using MIBEZO.Classes;
using MIBEZO.Core.Model;
using Tao.OpenGl;
using System;
using System.Linq;
using System.Windows.Forms;
namespace MIBEZO
{
    internal class Stair
    {
        public static int SelectedforProp;
        public static StructuralLegacyInt1DFacade FixX => StairUiStateStoreAccess.FixX;
        public static StructuralLegacyInt1DFacade FixY => StairUiStateStoreAccess.FixY;
        public static StructuralLegacyInt1DFacade FixZ => StairUiStateStoreAccess.FixZ;
        public static StructuralLegacyInt1DFacade FixRX => StairUiStateStoreAccess.FixRX;
        public static StructuralLegacyInt1DFacade FixRY => StairUiStateStoreAccess.FixRY;
        public static StructuralLegacyInt1DFacade FixRZ => StairUiStateStoreAccess.FixRZ;

        public static int Number
        {
            get => StructuralModelStore.Instance.Model.Stairs.Count;
            // Clamps negative input to 0, removes stairs while more than that many remain, then
            // calls EnsureStairCapacity. The count always comes from the collection, not from a
            // stored field.
            set
            {
                int v = value < 0 ? 0 : value;
                IndexedEntityCollection<StructuralStairElement> coll = StructuralModelStore.Instance.Model.Stairs;
                while (coll.Count > v) coll.RemoveAt(coll.Count);
                StairStoreAccess.EnsureStairCapacity(v);
            }
        }
    };
}
