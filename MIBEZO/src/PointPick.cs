using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace MIBEZO
{
    /// <summary>Thrown when a pick is requested with invalid options or while one is
    /// already running.</summary>
    public sealed class PointPickException : InvalidOperationException
    {
        public PointPickErrorCode Code { get; private set; }

        public PointPickException(PointPickErrorCode code, string message)
            : base(message) { Code = code; }
    }

    /// <summary>Parameters for one picking session.</summary>
    public sealed class PointPickOptions
    {
        /// <summary>Text shown on the toolbar while picking. Null keeps the default.</summary>
        public string Prompt { get; set; }

        /// <summary>Stop by itself once this many points are picked. 0 = until the
        /// user confirms. A negative value is rejected rather than coerced.</summary>
        public int MaxPoints { get; set; } = 0;

        /// <summary>true shows the rubber band from the last point to the cursor.
        /// false picks individual points only.</summary>
        public bool ShowRubberBand { get; set; } = true;

        /// <summary>If the object snap misses, pick at the mouse position on
        /// the requested plane level instead of failing. Defaults TRUE.</summary>
        public bool AllowPlaneFallback { get; set; } = true;
    }

    public sealed class PickedPoint
    {
        public int Sequence { get; private set; }
        public double X { get; private set; }
        public double Y { get; private set; }
        public double Z { get; private set; }

        /// <summary>Raw snap string ("Grid Intersection Point", ...). Empty when
        /// none was given.</summary>
        public string SnapType { get; private set; }

        public int EntityIndex { get; private set; }

        public PickedPoint(int sequence, double x, double y, double z,
            string snapType, int entityIndex)
        {
            Sequence = sequence; X = x; Y = y; Z = z;
            SnapType = snapType ?? string.Empty; EntityIndex = entityIndex;
        }
    }

    /// <summary>The terminal result of a pick.</summary>
    public sealed class PointPickResult
    {
        public PointPickEndReason Reason { get; private set; }

        /// <summary>Picked points in order. Empty unless the pick ended Confirmed —
        /// any other pick returns its points through the Progress handler only,
        /// never as half a result.</summary>
        public IReadOnlyList<PickedPoint> Points { get; private set; }

        public PointPickResult(PointPickEndReason reason, IReadOnlyList<PickedPoint> points)
        {
            // A null list becomes an empty array, so Points is never null.
            Reason = reason; Points = points ?? new PickedPoint[0];
        }
    }

    /// <summary>
    /// Transport-neutral state and lifecycle for a point pick. It opens no dialog;
    /// an interactor reads this state and calls back into the public mutation
    /// methods below.
    ///
    /// All mutation happens on the caller's UI thread. Caller cancellation is
    /// marshalled through the supplied post delegate.
    /// </summary>
    internal static class PointPickSession
    {
        sealed class State
        {
            public string Prompt;
            public int MaxPoints;
            public bool ShowRubberBand;
            public bool AllowPlaneFallback;
            public IProgress<PickedPoint> Progress;
            public TaskCompletionSource<PointPickResult> Tcs;
            public CancellationTokenRegistration Registration;
            public readonly List<PickedPoint> Points = new List<PickedPoint>();
        }

        static State _s;

        /// <summary>Reports whether some other owner currently drives the host
        /// window. Null means no other owner is detectable.</summary>
        internal static Func<bool> OtherHostToolActive;

        /// <summary>Non-fatal diagnostic sink.</summary>
        internal static Action<string> LogWarning;

        public static bool IsActive { get { return _s != null; } }
        public static int Count { get { return _s != null ? _s.Points.Count : 0; } }
        public static bool ShowRubberBand { get { return _s != null && _s.ShowRubberBand; } }
        /// <summary>
        /// With no pick running this reads true, the same as the option's default.
        /// </summary>
        public static bool AllowPlaneFallback { get { return _s == null || _s.AllowPlaneFallback; } }
        public static int MaxPoints { get { return _s != null ? _s.MaxPoints : 0; } }
        public static string Prompt { get { return _s != null ? _s.Prompt : null; } }

        /// <summary>Snapshot copy of the picked points (never the live list).</summary>
        public static IReadOnlyList<PickedPoint> Points
        {
            // A copy is returned so the caller cannot change the session's list.
            get { return _s != null ? _s.Points.ToArray() : new PickedPoint[0]; }
        }

        /// <summary>The last picked point: the rubber-band anchor.</summary>
        public static bool TryGetLast(out double x, out double y, out double z)
        {
            // Outputs are zeroed first because out parameters must be assigned on every path.
            x = y = z = 0d;
            if (_s == null || _s.Points.Count == 0) return false;
            PickedPoint p = _s.Points[_s.Points.Count - 1];
            x = p.X; y = p.Y; z = p.Z;
            return true;
        }

        /// <summary>
        /// Begins a pick; the returned task completes once (result or
        /// <see cref="PointPickException"/>). Only one pick runs per session.
        /// </summary>
        public static Task<PointPickResult> Begin(PointPickOptions options,
            IProgress<PickedPoint> progress, CancellationToken cancellationToken,
            Action<Action> post)
        {
            if (options == null) options = new PointPickOptions();
            // A negative MaxPoints is rejected here, before the already-running check.
            if (options.MaxPoints < 0)
                throw new PointPickException(PointPickErrorCode.InvalidOptions,
                    "MaxPoints must be >= 0.");

            // Only one pick may run; a second Begin throws instead of replacing the running one.
            if (_s != null)
                throw new PointPickException(PointPickErrorCode.PickAlreadyActive,
                    "A point pick is already running.");

            // Continuations run asynchronously, so code awaiting the task does not re-enter End or
            // the UI handler while the result is set.
            var tcs = new TaskCompletionSource<PointPickResult>(
                TaskCreationOptions.RunContinuationsAsynchronously);
            // An already-cancelled token completes at once with no state installed, no Idle hook
            // and no Ended event.
            if (cancellationToken.IsCancellationRequested)
            {
                tcs.SetResult(new PointPickResult(PointPickEndReason.CancelledByAddIn, null));
                return tcs.Task;
            }

            var s = new State
            {
                Prompt = options.Prompt,
                MaxPoints = options.MaxPoints,
                ShowRubberBand = options.ShowRubberBand,
                AllowPlaneFallback = options.AllowPlaneFallback,
                Progress = progress,
                Tcs = tcs,
            };
            // _s is set before the Idle hook and the cancellation registration, so either can
            // already find a running pick.
            _s = s;

            // Idle checker for supersession by another host tool.
            System.Windows.Forms.Application.Idle += OnIdle;

            // A token that cannot be cancelled needs no registration; the default Registration is
            // disposed harmlessly in End.
            if (cancellationToken.CanBeCanceled)
                s.Registration = cancellationToken.Register(delegate()
                {
                    // Caller cancellation may come from any thread; marshal.
                    post(delegate()
                    {
                        // A later pick may have replaced _s since the
                        // registration was created; only the caller's own pick
                        // may be cancelled.
                        if (ReferenceEquals(_s, s))
                            End(PointPickEndReason.CancelledByAddIn);
                    });
                });

            return tcs.Task;
        }

        /// <summary>UI-thread mutation. Returns false when no pick is running.</summary>
        public static bool AddPoint(double x, double y, double z,
            string snapType, int entityIndex)
        {
            // Capture the state in a local, because the progress handler may end this pick or
            // start another before the check below.
            State s = _s;
            if (s == null) return false;

            // Sequence numbers start at 1; after RemoveLast a later point reuses the freed number.
            PickedPoint pt = new PickedPoint(s.Points.Count + 1, x, y, z, snapType, entityIndex);
            s.Points.Add(pt);
            if (s.Progress != null)
            {
                // A handler exception is logged, not rethrown, so the point stays recorded and the
                // pick goes on.
                try { s.Progress.Report(pt); }
                catch (Exception ex)
                {
                    Action<string> w = LogWarning;
                    if (w != null) w("Point pick progress handler threw: " + ex.Message);
                }
            }
            RaisePointsChanged();

            // The progress handler may have ended this pick or started another one;
            // only a session that is still the current one may complete by max-count.
            if (ReferenceEquals(_s, s) && s.MaxPoints > 0 && s.Points.Count >= s.MaxPoints)
                End(PointPickEndReason.Confirmed);
            return true;
        }

        public static bool RemoveLast()
        {
            // Removing never ends the pick, even when the list becomes empty.
            if (_s == null || _s.Points.Count == 0) return false;
            _s.Points.RemoveAt(_s.Points.Count - 1);
            RaisePointsChanged();
            return true;
        }

        /// <summary>Ends the pick as Confirmed (empty -> NoPoints). Returns false
        /// when nothing is running.</summary>
        public static bool Confirm()
        {
            if (_s == null) return false;
            // Confirming with no points ends as NoPoints, so a Confirmed result always has at
            // least one point.
            End(_s.Points.Count > 0 ? PointPickEndReason.Confirmed : PointPickEndReason.NoPoints);
            return true;
        }

        public static bool Cancel()
        {
            if (_s == null) return false;
            End(PointPickEndReason.Cancelled);
            return true;
        }

        /// <summary>
        /// The model went away while a pick was running. The result is ModelClosed
        /// and carries no points, so a stale pick can never feed a different model.
        /// </summary>
        public static void NotifyModelClosed()
        {
            // Does nothing when no pick is running, so calling it unconditionally on every model
            // close is harmless.
            if (_s != null) End(PointPickEndReason.ModelClosed);
        }

        /// <summary>Ends the running pick for a given reason. Safe to call with no
        /// pick running.</summary>
        public static void End(PointPickEndReason reason)
        {
            State s = _s;
            if (s == null) return;
            // _s is cleared first, so a handler that calls End again, or Begin, sees no running
            // pick.
            _s = null;

            Application.Idle -= OnIdle;
            // Dispose exceptions are swallowed so the task is still completed below.
            try { s.Registration.Dispose(); } catch { }

            // Only a Confirmed end returns the points; every other reason returns an empty list.
            IReadOnlyList<PickedPoint> pts = (reason == PointPickEndReason.Confirmed)
                ? s.Points.ToArray()
                : new PickedPoint[0];

            // Raise Ended before the task completes, so a caller reacting to the
            // task is not overwritten by a late Ended handler.
            Action ended = Ended;
            if (ended != null) { try { ended(); } catch { } }
            // TrySetResult is used so a task that was already completed does not throw.
            s.Tcs.TrySetResult(new PointPickResult(reason, pts));
        }

        /// <summary>Raised whenever AddPoint/RemoveLast changes the picked count.</summary>
        internal static event Action PointsChanged;

        static void RaisePointsChanged()
        {
            Action h = PointsChanged;
            // Handler exceptions are swallowed so a faulty listener cannot break a pick mutation.
            if (h != null) { try { h(); } catch { } }
        }

        internal static event Action Ended;

        // Ends the pick as Superseded once another host tool reports itself active.
        static void OnIdle(object sender, EventArgs e)
        {
            if (_s == null) return;
            Func<bool> other = OtherHostToolActive;
            bool busy = false;
            // An exception from the probe counts as not busy, so the pick keeps running.
            try { busy = other != null && other(); } catch { }
            if (busy) End(PointPickEndReason.Superseded);
        }
    }
}
