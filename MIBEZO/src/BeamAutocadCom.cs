/*
 * Calls into an AutoCAD application reached through COM late binding, waiting out transient
 * "server busy" rejections instead of failing at once. WaitUntilReady polls every 250 ms until the
 * application is visible, has a document and exposes model space. InvokeWithRetry reruns an action
 * only while IsBusyRejected recognises the error. Both pump the Windows Forms message loop between
 * tries.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace MIBEZO
{
    /// <summary>
    /// Helpers for AutoCAD COM interop (busy rejection, late binding).
    /// </summary>
    public static class BeamAutocadCom
    {
        public const int RpcECallRejected = unchecked((int)0x80010001);
        public const int RpcEServerCallRetryLater = unchecked((int)0x8001010A);

        /// <summary>
        /// Any exception that is not a COMException gives false.
        /// </summary>
        public static bool IsBusyRejected(Exception ex)
        {
            COMException com = ex as COMException;
            return com != null &&
                   (com.ErrorCode == RpcECallRejected || com.ErrorCode == RpcEServerCallRetryLater);
        }

        public static void WaitUntilReady(object acadAppObj, int timeoutMs = 60000)
        {
            if (acadAppObj == null) return;
            dynamic acadApp = acadAppObj;
            int waited = 0;
            Exception last = null;
            // Only sleep time is counted, so real waiting can exceed timeoutMs. With the default
            // 60000 there are at most 240 attempts, and timeoutMs <= 0 goes straight to the
            // TimeoutException.
            while (waited < timeoutMs)
            {
                try
                {
                    acadApp.Visible = true;
                    if (acadApp.Documents.Count == 0)
                        acadApp.Documents.Add("");
                    // Reading ModelSpace is only a readiness probe; the value is unused.
                    object ms = acadApp.ActiveDocument.ModelSpace;
                    return;
                }
                catch (Exception ex)
                {
                    last = ex;
                }
                System.Threading.Thread.Sleep(250);
                waited += 250;
                try { Application.DoEvents(); } catch { }
            }
            if (last != null) throw last;
            throw new TimeoutException(UiLang.T("AutoCAD did not become ready in time.", "أوتوكاد لم يصبح جاهزاً في الوقت المحدد.", "AutoCAD не стал готов вовремя."));
        }

        public static void InvokeWithRetry(Action action, int maxAttempts = 40, int delayMs = 250)
        {
            if (action == null) return;
            Exception last = null;
            for (int attempt = 0; attempt < maxAttempts; attempt++)
            {
                try
                {
                    action();
                    return;
                }
                catch (Exception ex)
                {
                    last = ex;
                    // With the defaults this is at most 40 calls and 39 sleeps, about 9.75 s of
                    // waiting.
                    if (!IsBusyRejected(ex) || attempt == maxAttempts - 1)
                        throw;
                    System.Threading.Thread.Sleep(delayMs);
                    try { Application.DoEvents(); } catch { }
                }
            }
            // This is reached only when maxAttempts <= 0, and then the action never runs.
            if (last != null) throw last;
        }
    }
}
