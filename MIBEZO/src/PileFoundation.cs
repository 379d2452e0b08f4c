/*
 * Static state shared by the pile foundation forms: listed row count, the one-based selected row,
 * and the store's definition to place.
 */
namespace MIBEZO
{
    internal class PileFoundation
    {
        public static int Numberd;
        public static int Selected;

        public static int SelectedToDraw
        {
            get => MIBEZO.Core.Model.PileFoundationStoreAccess.DefinitionToPlace;
            set => MIBEZO.Core.Model.PileFoundationStoreAccess.DefinitionToPlace = value;
        }

        public PileFoundation()
        {
        }
    }
}
