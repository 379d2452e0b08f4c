/*
 * Analysis scope choice: a full run, or static linear over frames, optionally with shells.
 */
namespace MIBEZO.Analysis
{
    public enum AnalysisRunMode
    {
        Full,
        FrameStaticLinear,
        FrameAndShellStaticLinear
    }
}
