/*
 * Keeps six integer lists, one per support direction, and exposes each one only through a
 * StructuralLegacyInt1DFacade built on it when the state object is created. The facades are
 * get-only and set once in the constructor, so each instance pairs every facade with exactly one
 * list for its whole lifetime.
 */
using System.Collections.Generic;
using MIBEZO.Core.Model;

namespace MIBEZO.Classes
{
    /// <summary>
    /// Support flags of the stair analysis nodes (1-based, one list per DOF); the facades grow on write.
    /// </summary>
    public class StructuralStairUiState
    {
        /// <summary>
        /// Field initialisers run before the constructor body, so these lists already exist when
        /// the facades are built from them.
        /// </summary>
        private readonly List<int> _fixX = new List<int>();
        private readonly List<int> _fixY = new List<int>();
        private readonly List<int> _fixZ = new List<int>();
        private readonly List<int> _fixRX = new List<int>();
        private readonly List<int> _fixRY = new List<int>();
        private readonly List<int> _fixRZ = new List<int>();

        public StructuralLegacyInt1DFacade FixXFacade { get; }
        public StructuralLegacyInt1DFacade FixYFacade { get; }
        public StructuralLegacyInt1DFacade FixZFacade { get; }
        public StructuralLegacyInt1DFacade FixRXFacade { get; }
        public StructuralLegacyInt1DFacade FixRYFacade { get; }
        public StructuralLegacyInt1DFacade FixRZFacade { get; }

        public StructuralStairUiState()
        {
            FixXFacade = new StructuralLegacyInt1DFacade(_fixX);
            FixYFacade = new StructuralLegacyInt1DFacade(_fixY);
            FixZFacade = new StructuralLegacyInt1DFacade(_fixZ);
            FixRXFacade = new StructuralLegacyInt1DFacade(_fixRX);
            FixRYFacade = new StructuralLegacyInt1DFacade(_fixRY);
            FixRZFacade = new StructuralLegacyInt1DFacade(_fixRZ);
        }
    }
}
