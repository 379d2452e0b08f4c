/*
 * Keeps the list of open view sessions and the single active one, and moves view state between
 * sessions and the global Myglobals store. SetActive captures the outgoing session from Myglobals
 * before applying the incoming one, so the globals reflect the active session's view. When the
 * active session leaves the list, Remove and ClearActiveIfMissing fall back to the last session in
 * the list, which is the most recently added of those remaining. One shared instance is exposed
 * through Shared.
 */
using System;
using System.Collections.Generic;

namespace MIBEZO.Classes.ViewHosting
{
    /// <summary>
    /// Tracks open view sessions and which session is active.
    /// </summary>
    public sealed class ViewSessionManager
    {
        public static readonly ViewSessionManager Shared = new ViewSessionManager();

        private readonly List<ViewSession> _sessions = new List<ViewSession>();

        public ViewSession ActiveSession { get; private set; }

        public IReadOnlyList<ViewSession> Sessions => _sessions;

        public event EventHandler ActiveSessionChanged;

        /// <summary>
        /// Duplicates are not checked: adding a session twice lists it twice, and Remove then takes
        /// out only the first occurrence.
        /// </summary>
        public ViewSession Add(ViewSession session)
        {
            if (session == null) throw new ArgumentNullException(nameof(session));
            _sessions.Add(session);
            return session;
        }

        public bool Remove(ViewSession session)
        {
            if (session == null) return false;
            bool removed = _sessions.Remove(session);
            if (removed && ReferenceEquals(ActiveSession, session))
            {
                // The fallback is applied to Myglobals, but the removed session's state is not
                // captured first and ActiveSessionChanged is not raised.
                ActiveSession = _sessions.Count > 0 ? _sessions[_sessions.Count - 1] : null;
                ActiveSession?.ApplyToMyglobals();
            }
            return removed;
        }

        /// <summary>
        /// Makes the given session the active render target. Captures the
        /// outgoing session's state and applies the incoming one so legacy
        /// render paths (which read from Myglobals) draw the right view.
        /// </summary>
        public void SetActive(ViewSession session)
        {
            // Re-activating the current session is a no-op: no capture/apply round trip and no
            // change event.
            if (ReferenceEquals(ActiveSession, session)) return;

            if (ActiveSession != null)
                ActiveSession.CaptureFromMyglobals(false, false, false);

            ActiveSession = session;

            if (ActiveSession != null)
            {
                ActiveSession.ApplyToMyglobals();
                // Errors preparing diagram buffers are swallowed so the switch still completes and
                // the event still fires.
                try { DocumentViewService.EnsureDiagramWorkingBuffersForActiveSession(); } catch { }
            }

            // Also raised when the new session is null.
            ActiveSessionChanged?.Invoke(this, EventArgs.Empty);
        }

        public void ClearActiveIfMissing()
        {
            if (ActiveSession == null) return;
            if (_sessions.Contains(ActiveSession)) return;
            // Unlike Remove, the fallback is not applied to Myglobals here; only the reference
            // changes and the event is raised.
            ActiveSession = _sessions.Count > 0 ? _sessions[_sessions.Count - 1] : null;
            ActiveSessionChanged?.Invoke(this, EventArgs.Empty);
        }

        public void CaptureActiveFromMyglobals()
        {
            ActiveSession?.CaptureFromMyglobals(false, false, false);
        }
    }
}
