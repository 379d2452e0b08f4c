using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using Autodesk.AutoCAD.Interop;
using Autodesk.AutoCAD.Interop.Common;

namespace MIBEZO
{
    /// <summary>Handles COM calls made from the UI thread while the AutoCAD process is busy and returning "Call was rejected by callee" (0x80010001).</summary>
    public sealed class BeamAutocadOleMessageFilter : IOleMessageFilter
    {
        private const int SERVERCALL_ISHANDLED = 0;
        private const int SERVERCALL_RETRYLATER = 2;
        private const int PENDINGMSG_WAITDEFPROCESS = 2;

        [DllImport("Ole32.dll", EntryPoint = "CoRegisterMessageFilter")]
        private static extern int CoRegisterMessageFilter(IOleMessageFilter newFilter, out IOleMessageFilter oldFilter);

        /// <summary>Must run on the UI thread that will issue COM calls (e.g. inside the save button click handler).</summary>
        public static void Register()
        {
            IOleMessageFilter old;
            // The previous filter is discarded, so Revoke leaves no filter rather than restoring
            // it.
            CoRegisterMessageFilter(new BeamAutocadOleMessageFilter(), out old);
        }

        /// <summary>Removes the message filter from the current thread.</summary>
        public static void Revoke()
        {
            IOleMessageFilter old;
            CoRegisterMessageFilter(null, out old);
        }

        int IOleMessageFilter.HandleInComingCall(int dwCallType, IntPtr hTaskCaller, int dwTickCount, IntPtr lpInterfaceInfo)
        {
            // Every incoming call is accepted, so callbacks from AutoCAD are not blocked.
            return SERVERCALL_ISHANDLED;
        }

        int IOleMessageFilter.RetryRejectedCall(IntPtr hTaskCallee, int dwTickCount, int dwRejectType)
        {
            // Only "retry later" rejections are retried, after 150 ms. Returning -1 cancels the
            // call, and the COM call then fails.
            if (dwRejectType == SERVERCALL_RETRYLATER)
                return 150;
            return -1;
        }

        int IOleMessageFilter.MessagePending(IntPtr hTaskCallee, int dwTickCount, int dwPendingType)
        {
            // Pending messages get default processing while the outgoing call waits.
            return PENDINGMSG_WAITDEFPROCESS;
        }
    }
}
