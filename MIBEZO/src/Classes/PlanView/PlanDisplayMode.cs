/*
 * Plan view display style choice; Auto is zero and so is the default value.
 */
namespace MIBEZO.Classes.PlanView
{
    public enum PlanDisplayMode
    {
        Auto,
        Draft,
        Presentation,
        Analysis
    }
}
