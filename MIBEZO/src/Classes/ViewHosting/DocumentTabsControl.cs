using System.Windows.Forms;

namespace MIBEZO.Classes.ViewHosting
{
    /// <summary>Tab control with right-to-left layout disabled at the tab strip.</summary>
    internal sealed class DocumentTabsControl : TabControl
    {
        /// <summary>RTL layout is never used; kept for call-site compatibility.</summary>
        public void SetLayoutRightToLeft(bool enabled)
        {
            // The argument is ignored; the control is always forced to left-to-right.
            if (RightToLeft != RightToLeft.No)
                RightToLeft = RightToLeft.No;
        }

        /// <summary>Always false — mirrored tab strips are not supported.</summary>
        public bool IsLayoutRtl => false;

        protected override CreateParams CreateParams
        {
            get
            {
                var cp = base.CreateParams;
                // Clears the mirrored-layout style at window creation so the tab strip never
                // mirrors, even under a right-to-left parent.
                cp.ExStyle &= ~0x00400000; // WS_EX_LAYOUTRTL
                return cp;
            }
        }
    }
}
