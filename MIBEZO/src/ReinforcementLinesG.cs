/*
 * Adds no members and takes all of its behaviour from StructuralReinforcementLineG.
 */
using MIBEZO.Core.Model;

namespace MIBEZO
{
    public class ReinforcementLinesG : StructuralReinforcementLineG
    {
    }
}
