/*
 * Builds and edits the structural model for add-ins: frames, beams, joints, shells, shell loads
 * and element groups, plus the change and language notifications that go with them. Most public
 * entry points call InvalidateAnalysisForEdit, copy their input, then run a private core routine
 * through Invoke. The core routines drive the drawing routines in AmsDraw and detect success by
 * comparing element counts before and after the call. Batch methods wrap their loops in
 * BeginUpdate, so store change notifications collect in changePending and reach add-ins as one
 * ModelChanged once updateDepth returns to zero. All event fields are guarded by eventLock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Collections;
using System.Threading;


using System.ComponentModel.Design;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace MIBEZO
{
    public partial class AMSAPI : IAMSApi, IAMSModelingApi, IAMSSectionApi, IAMSSectionEditApi, IAMSFrameReleaseApi, IAMSShellQueryApi, IAMSGraphicsApi, IAMSResultsApi, IAMSAnalysisApi, IAMSResultsApi2, IAMSTagsApi, IAMSModelEditApi2, IAMSLoadsApi2, IAMSSectionApi2, IAMSLoadsApi3, IAMSModalApi, IAMSReportDataApi, IAMSSectionLibraryApi, IAMSSectionLibraryApi2241, IAMSSteelDesignApi, IAMSSteelDesignApi2, IAMSSteelDesignApi3, IAMSFrameNonlinearApi, IAMSCableApi, IAMSCableBatchApi, IAMSCableCheckApi, IAMSCableDefinitionApi, IAMSShellResultsApi, IAMSPointPickApi, IAMSSurveyPointApi, IAMSAddInDataApi, IAMSFoundationQueryApi, IAMSModelClearApi, IAMSLoadsApi, IAMSLoadQueryApi, IAMSFrameEditApi, IAMSReinforcementApi, IAMSArchitectureApi
    {
        /// <summary>
        /// Returns the 1-based index of the new frame, or 0 when nothing was created. Invalid joint
        /// or section indices throw from inside the core routine.
        /// </summary>
        public int AddFrame(int jointI, int jointJ, int section, double rotateAngle = 0.0)
        {
            // The angle check runs before Invoke, so a NaN or infinite angle fails on the caller's
            // thread without touching the model.
            InvalidateAnalysisForEdit(); RequireFinite(rotateAngle, "rotateAngle");
            return Invoke<int>(() => AddFrameCore(jointI, jointJ, section, rotateAngle));
        }

        /// <summary>
        /// Shared by AddFrame and AddFrames. addbeams is given joint coordinates, not joint
        /// indices, so the frame is placed at whatever coordinates the two joints have when this
        /// runs.
        /// </summary>
        private int AddFrameCore(int jointI, int jointJ, int section, double rotateAngle)
        {
            // Each index is checked before anything is read, so a bad index throws before the
            // frame count is sampled or addbeams runs.
            EnsureJointIndex(jointI);
            EnsureJointIndex(jointJ);
            EnsureSectionIndex(section);
            // A zero-length frame is reported as skipped (0) rather than as an error.
            if (jointI == jointJ)
            {
                return 0;
            }
            // addbeams returns nothing usable, so success is read from the frame count. Frames are
            // numbered 1..count, so a new frame takes the index equal to the new count.
            int oldCount = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount();
            AmsDraw.addbeams(1, 0, 
                 MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(jointI), MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(jointI), MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(jointI),
                 MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(jointJ), MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(jointJ), MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(jointJ), section, rotateAngle, 0);
            // For example, 10 frames before and 11 after returns 11. If addbeams refused the
            // segment, the count stays at 10 and the result is 0.
            int newCount = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount();
            return newCount > oldCount ? newCount : 0;
        }

        /// <summary>
        /// Unlike AddFrame, the coordinates are handed to AddBeamCore as given; any joints are
        /// found or made there. The return value is whatever AddBeamCore produces.
        /// </summary>
        public int AddBeam(double firstX, double firstY, double firstZ, double secondX, double secondY, double secondZ, int section, double rotateAngel = 0)
        {
            InvalidateAnalysisForEdit();
            return Invoke<int>(() => AddBeamCore(firstX, firstY, firstZ, secondX, secondY, secondZ, section, rotateAngel));
        }

        /// <summary>
        /// Frames are created in list order inside one update scope. A failing item is counted and
        /// the loop continues; earlier items stay in the model.
        /// </summary>
        public BatchResult AddFrames(IEnumerable<FrameRequest> frames,
                                     CancellationToken cancellationToken = default(CancellationToken),
                                     Action<int, int> progress = null)
        {
            InvalidateAnalysisForEdit();
            if (frames == null) throw new ArgumentNullException("frames");
            // The sequence is copied up front, so it is enumerated once on the caller's thread and
            // Requested is fixed before any work starts.
            List<FrameRequest> items = new List<FrameRequest>(frames);
            return Invoke<BatchResult>(() =>
            {
                BatchResult result = new BatchResult { Requested = items.Count };
                // While this scope is open, store changes only set changePending. One ModelChanged
                // is posted when the scope is disposed.
                using (BeginUpdate())
                {
                    for (int i = 0; i < items.Count; i++)
                    {
                        // Cancellation is checked only between items. Items already created stay,
                        // and later items are counted neither as skipped nor as failed.
                        if (cancellationToken.IsCancellationRequested) { result.Cancelled = true; break; }
                        FrameRequest fr = items[i];
                        try
                        {
                            int idx = AddFrameCore(fr.JointI, fr.JointJ, fr.Section, fr.RotateAngle);
                            // End offsets are written only when the frame was created and at least
                            // one of the six offsets is nonzero. An all-zero request avoids the
                            // extra setters and commit.
                            if (idx > 0 && (fr.DeltaX1 != 0 || fr.DeltaY1 != 0 || fr.DeltaZ1 != 0
                                            || fr.DeltaX2 != 0 || fr.DeltaY2 != 0 || fr.DeltaZ2 != 0))
                            {
                                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameDeltaX1(idx, fr.DeltaX1);
                                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameDeltaY1(idx, fr.DeltaY1);
                                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameDeltaZ1(idx, fr.DeltaZ1);
                                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameDeltaX2(idx, fr.DeltaX2);
                                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameDeltaY2(idx, fr.DeltaY2);
                                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameDeltaZ2(idx, fr.DeltaZ2);
                                // The offsets are written through the bridge one by one, and
                                // CommitFrame follows all six setters.
                                MIBEZO.Core.Model.StructuralModelMutationService.CommitFrame(idx);
                            }
                            RecordBatchItem(result, idx);
                        }
                        catch (Exception ex) { RecordBatchError(result, ex); }
                        // Progress counts processed items, including skipped and failed ones. With
                        // 4 requests it reports 1/4, 2/4, 3/4, 4/4, unless cancellation stops the
                        // loop early.
                        if (progress != null) progress.Invoke(i + 1, items.Count);
                    }
                }
                return result;
            });
        }

        /// <summary>
        /// Same loop, cancellation, error and progress rules as AddFrames, but each item gives
        /// endpoint coordinates instead of joint indices.
        /// </summary>
        public BatchResult AddBeams(IEnumerable<BeamRequest> beams,
                                    CancellationToken cancellationToken = default(CancellationToken),
                                    Action<int, int> progress = null)
        {
            InvalidateAnalysisForEdit();
            if (beams == null) throw new ArgumentNullException("beams");
            List<BeamRequest> items = new List<BeamRequest>(beams);
            return Invoke<BatchResult>(() =>
            {
                BatchResult result = new BatchResult { Requested = items.Count };
                using (BeginUpdate())
                {
                    for (int i = 0; i < items.Count; i++)
                    {
                        if (cancellationToken.IsCancellationRequested) { result.Cancelled = true; break; }
                        BeamRequest fr = items[i];
                        try
                        {
                            // The section is validated here because AddBeamCore is called
                            // directly. An unknown section is then counted as Failed, not Skipped.
                            EnsureSectionIndex(fr.Section);
                            // The new frame index is found by the frame-count comparison also used
                            // in AddFrameCore.
                            int before = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount();
                            AddBeamCore(fr.X1, fr.Y1, fr.Z1, fr.X2, fr.Y2, fr.Z2, fr.Section, fr.RotateAngle);
                            int after = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount();
                            RecordBatchItem(result, after > before ? after : 0);
                        }
                        catch (Exception ex) { RecordBatchError(result, ex); }
                        if (progress != null) progress.Invoke(i + 1, items.Count);
                    }
                }
                return result;
            });
        }

        /// <summary>
        /// A positive index means created and is kept in FrameIndices. Zero or a negative index
        /// counts as Skipped.
        /// </summary>
        private static void RecordBatchItem(BatchResult result, int frameIndex)
        {
            if (frameIndex > 0) { result.Created++; result.FrameIndices.Add(frameIndex); }
            else result.Skipped++;
        }

        /// <summary>
        /// Failed counts every exception. The Errors list keeps each distinct message once and
        /// stops growing at MaxBatchErrors, so a batch where 500 items fail with one message stores
        /// that message once.
        /// </summary>
        private static void RecordBatchError(BatchResult result, Exception ex)
        {
            result.Failed++;
            if (result.Errors.Count < MaxBatchErrors && !result.Errors.Contains(ex.Message)) result.Errors.Add(ex.Message);
        }

        /// <summary>
        /// Finds an existing joint near the point or creates one, returning its 1-based index or 0
        /// on failure. Coordinates are rounded first, so points that differ only beyond
        /// AmsDraw.rounding decimals map to the same joint.
        /// </summary>
        private static int AddJointCore(double x, double y, double z, double tolerance, bool applyStoryRestraints)
        {
            // Math.Round uses round-half-to-even by default. With two decimals, 1.005 as stored
            // may round down, and 2.345 may become 2.34 or 2.35.
            x = Math.Round(x, AmsDraw.rounding);
            y = Math.Round(y, AmsDraw.rounding);
            z = Math.Round(z, AmsDraw.rounding);
            int index; bool created; double ox, oy, oz;
            // The callback sets up restraints on a joint: story restraints when requested,
            // otherwise all six fixes cleared. The tolerance decides how close an existing joint
            // must be to be reused.
            if (!MIBEZO.Core.Model.StructuralModelMutationService.FindOrCreateJoint(x, y, z, out index, out created, out ox, out oy, out oz,
                    joint => { if (applyStoryRestraints) MIBEZO.Core.Model.StructuralModelMutationService.ApplyStoryRestraints(joint, z, 1, 1, 1, 0, 0, 0); else { joint.Restraints.FixX = 0; joint.Restraints.FixY = 0; joint.Restraints.FixZ = 0; joint.Restraints.FixRX = 0; joint.Restraints.FixRY = 0; joint.Restraints.FixRZ = 0; } }, tolerance) || index <= 0) return 0;
            // Loads, visibility and commit are touched only for a new joint. A reused joint keeps
            // its loads and restraints as they were.
            if (created)
            {
                MIBEZO.Core.Model.StructuralModelAnalysisBridge.ClearAllJointLoads(index);
                if (applyStoryRestraints) MIBEZO.Core.Model.StructuralModelAnalysisBridge.ApplyStoryDefaultRestraints(index, z, 1, 1, 1, 0, 0, 0);
                // SetVisible(index, 0) is applied to every newly created joint before the commit.
                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetVisible(index, 0);
                MIBEZO.Core.Model.StructuralModelMutationService.CommitJoint(index);
            }
            return index;
        }
        /// <summary>
        /// SetJointRestraints is called inside Invoke, so the joint index is checked there, not on
        /// the caller's thread.
        /// </summary>
        public void SetSupport(int jointIndex, SupportType support)
        {
            InvalidateAnalysisForEdit();
            Invoke(() =>
            {
                // Fixed sets all six flags, Pinned only the first three, and Roller only the
                // third. Any other value, including Free or an undefined enum value, clears all
                // six.
                switch (support)
                {
                    case SupportType.Fixed: SetJointRestraints(jointIndex, 1, 1, 1, 1, 1, 1); break;
                    case SupportType.Pinned: SetJointRestraints(jointIndex, 1, 1, 1, 0, 0, 0); break;
                    case SupportType.Roller: SetJointRestraints(jointIndex, 0, 0, 1, 0, 0, 0); break;
                    default: SetJointRestraints(jointIndex, 0, 0, 0, 0, 0, 0); break;
                }
            });
        }

        /// <summary>
        /// Unlike the edit methods, this does not call InvalidateAnalysisForEdit.
        /// </summary>
        public void CleanModel()
        {
            Invoke(() => CleanModelCore());
            // ModelCleared is raised after the clean finishes, on the thread that called
            // CleanModel, not posted to the form.
            RaiseSafe(modelCleared, "ModelCleared");
        }

        /// <summary>
        /// Read fresh from Myglobals.TheLanguage each time, so CurrentCulture and IsRightToLeft
        /// follow a language switch at once.
        /// </summary>
        public AmsLanguage CurrentLanguage
        {
            get { return AmsLanguages.FromCode(Myglobals.TheLanguage); }
        }

        public System.Globalization.CultureInfo CurrentCulture
        {
            get { return AmsLanguages.GetCulture(CurrentLanguage); }
        }

        public bool IsRightToLeft
        {
            get { return AmsLanguages.IsRightToLeft(CurrentLanguage); }
        }

        /// <summary>
        /// No language event exists in the host, so the first subscriber starts polling on
        /// Application.Idle. Removing handlers leaves the idle hook in place.
        /// </summary>
        public event EventHandler<LanguageChangedEventArgs> LanguageChanged
        {
            add
            {
                lock (eventLock)
                {
                    languageChanged += value;
                    if (!languageHooked)
                    {
                        languageHooked = true;
                        // The baseline is taken at subscription time, so the first idle check does
                        // not report a change that happened before anyone listened.
                        lastLanguage = CurrentLanguage;
                        // Application.Idle belongs to the thread that attaches to it, so the hook
                        // is attached through Invoke.
                        Invoke(() => Application.Idle += OnApplicationIdleCheckLanguage);
                    }
                }
            }
            remove
            {
                lock (eventLock) { languageChanged -= value; }
            }
        }

        /// <summary>
        /// Runs on every idle pass. It does nothing until CurrentLanguage differs from the last
        /// value seen.
        /// </summary>
        private void OnApplicationIdleCheckLanguage(object sender, EventArgs e)
        {
            AmsLanguage now = CurrentLanguage;
            if (now == lastLanguage) return;
            AmsLanguage before = lastLanguage;
            // lastLanguage is updated before any handler runs, so a handler that triggers more
            // idle passes does not get the same change twice.
            lastLanguage = now;
            EventHandler<LanguageChangedEventArgs> handler;
            // The delegate is read under the lock and invoked outside it, so a handler can
            // subscribe or unsubscribe without deadlocking.
            lock (eventLock) { handler = languageChanged; }
            if (handler == null) return;
            LanguageChangedEventArgs args = new LanguageChangedEventArgs(before, now);
            foreach (Delegate d in handler.GetInvocationList())
            {
                // Each handler runs in its own try. One failing add-in is logged as a warning and
                // the rest still receive the change.
                try { ((EventHandler<LanguageChangedEventArgs>)d)(this, args); }
                catch (Exception ex) { Log("LanguageChanged handler failed: " + ex.Message, LogLevel.Warning); }
            }
        }

        /// <summary>
        /// Raised on the UI thread after the structural model changes.
        /// Coalesced: one event per burst of edits, and suppressed while an
        /// update scope is open. Subscribing is what wires the store-to-UI
        /// bridge — add-ins that never subscribe cost nothing.
        /// </summary>
        public event EventHandler ModelChanged
        {
            // The first subscription hooks the store once. storeHooked stays true after every
            // handler is removed, and OnStoreModelChanged keeps running with nothing to raise.
            add
            {
                lock (eventLock)
                {
                    modelChanged += value;
                    if (!storeHooked)
                    {
                        Core.Model.StructuralModelStore.Instance.ModelChanged += OnStoreModelChanged;
                        storeHooked = true;
                    }
                }
            }
            remove
            {
                lock (eventLock) { modelChanged -= value; }
            }
        }

        public event EventHandler ModelCleared
        {
            add { lock (eventLock) { modelCleared += value; } }
            remove { lock (eventLock) { modelCleared -= value; } }
        }

        /// <summary>
        /// Store callback. It always records the change and defers the event while an update scope
        /// is open; EndUpdate posts it later.
        /// </summary>
        private void OnStoreModelChanged()
        {
            changePending = true;
            // VolatileRead gives the current depth even when scopes are opened on other threads
            // through Interlocked.
            if (Thread.VolatileRead(ref updateDepth) > 0) return;
            PostModelChanged();
        }

        /// <summary>
        /// changePosted keeps at most one post outstanding. Three store changes in one burst
        /// produce one BeginInvoke and one ModelChanged.
        /// </summary>
        private void PostModelChanged()
        {
            if (changePosted) return;
            changePosted = true;
            Action post = () =>
            {
                // The flag is cleared before raising, so a change made by a handler queues a new
                // post instead of being lost.
                changePosted = false;
                // The check repeats when the post runs, because a scope may have opened since it
                // was queued. In that case EndUpdate posts again when the scope closes.
                if (Thread.VolatileRead(ref updateDepth) > 0 || !changePending) return;
                changePending = false;
                RaiseSafe(modelChanged, "ModelChanged");
            };
            // With no live window handle, BeginInvoke cannot be used, so the event is raised at
            // once on the current thread.
            if (mainForm.IsHandleCreated && !mainForm.IsDisposed) mainForm.BeginInvoke(post);
            else post();
        }

        /// <summary>
        /// Takes the delegate value passed in and isolates each subscriber. A throwing add-in is
        /// logged at error level and does not stop the others.
        /// </summary>
        private void RaiseSafe(EventHandler handler, string name)
        {
            EventHandler snapshot;
            lock (eventLock) { snapshot = handler; }
            if (snapshot == null) return;
            foreach (Delegate d in snapshot.GetInvocationList())
            {
                try { ((EventHandler)d)(this, EventArgs.Empty); }
                catch (Exception ex) { Log("Add-in handler for " + name + " threw: " + ex.Message, LogLevel.Error); }
            }
        }

        /// <summary>
        /// Scopes nest. Only the decrement in EndUpdate that brings the depth back to zero posts a
        /// pending change.
        /// </summary>
        public IDisposable BeginUpdate()
        {
            Interlocked.Increment(ref updateDepth);
            return new UpdateScope(this);
        }

        private void EndUpdate()
        {
            // For example, with two nested scopes, closing the inner one takes the depth to 1 and
            // posts nothing. Closing the outer one takes it to 0 and posts if a change is pending.
            if (Interlocked.Decrement(ref updateDepth) == 0 && changePending) PostModelChanged();
        }

        /// <summary>
        /// A null or empty name gets a generic label.
        /// </summary>
        public IAMSTransaction BeginTransaction(string name)
        {
            return new Transaction(this, string.IsNullOrEmpty(name) ? "Add-in transaction" : name);
        }

        /// <summary>
        /// Returns false instead of throwing when the snapshot fails, leaving the caller to decide
        /// whether to go ahead.
        /// </summary>
        private bool CreateUndoSnapshot()
        {
            return Invoke<bool>(() =>
            {
                // MakeTempFiles runs through Invoke on the main form, and any exception from it
                // becomes a logged warning.
                try { mainForm.MakeTempFiles(true); return true; }
                catch (Exception ex) { Log("Undo snapshot could not be created: " + ex.Message, LogLevel.Warning); return false; }
            });
        }

        public IProgressScope BeginProgressScope(string status, bool allowCancel = true)
        {
            return new ProgressScope(this, status, allowCancel);
        }

        public IAddInSettings GetSettings(string addInId)
        {
            return AddInSettingsStore.Get(addInId);
        }

        public string GetAddInDataFolder(string addInId)
        {
            return AddInSettingsStore.GetFolder(addInId);
        }

        /// <summary>
        /// Rejects NaN, positive infinity and negative infinity. Every other double passes,
        /// including zero and negative values.
        /// </summary>
        private static void RequireFinite(double value, string name)
        {
            if (double.IsNaN(value) || double.IsInfinity(value))
                throw new ArgumentException("Value must be a finite number.", name);
        }

        /// <summary>
        /// Indices are 1-based. The range test runs first, so TryGetJoint is reached only for an
        /// index between 1 and the joint count.
        /// </summary>
        private static bool JointExists(int index)
        {
            Classes.StructuralJoint j;
            return index >= 1 && index <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount() && MIBEZO.Core.Model.StructuralModelAnalysisBridge.TryGetJoint(index, out j);
        }

        private static bool FrameExists(int index)
        {
            Classes.StructuralFrameElement f;
            return index >= 1 && index <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount() && MIBEZO.Core.Model.StructuralModelAnalysisBridge.TryGetFrame(index, out f);
        }

        /// <summary>
        /// Copies one joint's coordinates, six restraint flags and selection into a detached
        /// JointData. Later model edits do not update it.
        /// </summary>
        private static JointData BuildJointData(int i)
        {
            return new JointData
            {
                Index = i,
                X = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(i), Y = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(i), Z = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(i),
                FixX = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFixX(i), FixY = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFixY(i), FixZ = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFixZ(i),
                FixRx = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFixRx(i), FixRy = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFixRy(i), FixRz = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFixRz(i),
                IsSelected = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetSelected(i) == 1
            };
        }

        /// <summary>
        /// Builds a FrameData from separate bridge reads: end joints, section, angle, length,
        /// selection flag and the six end offsets. IsSelected is true only when the stored flag is
        /// exactly 1.
        /// </summary>
        private static FrameData BuildFrameData(int i)
        {
            return new FrameData
            {
                Index = i,
                StartJoint = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(i), EndJoint = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(i),
                Section = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSection(i), RotateAngle = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameRotateAngle(i),
                Length = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLength(i), IsSelected = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSelected(i) == 1,
                DeltaX1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameDeltaX1(i), DeltaY1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameDeltaY1(i), DeltaZ1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameDeltaZ1(i),
                DeltaX2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameDeltaX2(i), DeltaY2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameDeltaY2(i), DeltaZ2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameDeltaZ2(i)
            };
        }

        /// <summary>
        /// Three conditions must hold: the index is within 1..section count, the store lookup
        /// succeeds, and the section is not null. Any failure throws ArgumentOutOfRangeException
        /// naming the index.
        /// </summary>
        private static void EnsureSectionIndex(int section)
        {
            Classes.StructuralSection s;
            if (!(section >= 1 && section <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetSectionCount() && MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(section, out s)) || s == null) throw new ArgumentOutOfRangeException("section", string.Format("Section {0} does not exist.", section));
        }

        /// <summary>
        /// Counts every entry of the Slabs collection, including null entries, which
        /// GetSlabSections leaves out.
        /// </summary>
        public int SlabSectionCount
        {
            get { return Invoke<int>(() => MIBEZO.Core.Model.StructuralModelStore.Instance.Model.Slabs.Count); }
        }

        public int WallSectionCount
        {
            get { return Invoke<int>(() => MIBEZO.Core.Model.StructuralModelStore.Instance.Model.Walls.Count); }
        }

        /// <summary>
        /// Entries are copied into new ShellSectionInfo objects, and a missing name becomes an
        /// empty string.
        /// </summary>
        public IReadOnlyList<ShellSectionInfo> GetSlabSections()
        {
            return Invoke<IReadOnlyList<ShellSectionInfo>>(() =>
            {
                List<ShellSectionInfo> list = new List<ShellSectionInfo>();
                foreach (Classes.StructuralSlab s in MIBEZO.Core.Model.StructuralModelStore.Instance.Model.Slabs)
                {
                    if (s != null) list.Add(new ShellSectionInfo { Index = s.Index, Name = s.Name ?? string.Empty, MaterialIndex = s.MaterialIndex, Thickness = s.Thickness });
                }
                return list;
            });
        }

        public IReadOnlyList<ShellSectionInfo> GetWallSections()
        {
            return Invoke<IReadOnlyList<ShellSectionInfo>>(() =>
            {
                List<ShellSectionInfo> list = new List<ShellSectionInfo>();
                foreach (Classes.StructuralWall w in MIBEZO.Core.Model.StructuralModelStore.Instance.Model.Walls)
                {
                    if (w != null) list.Add(new ShellSectionInfo { Index = w.Index, Name = w.Name ?? string.Empty, MaterialIndex = w.MaterialIndex, Thickness = w.Thickness });
                }
                return list;
            });
        }

        /// <summary>
        /// Returns the 1-based shell index, or 0 if addshells created nothing. Validation errors
        /// throw from AddShellCore.
        /// </summary>
        public int AddShell(IReadOnlyList<int> joints, ShellKind kind, int section)
        {
            InvalidateAnalysisForEdit();
            if (joints == null) throw new ArgumentNullException("joints");
            // The joint list is copied before Invoke, so later changes to the caller's list cannot
            // affect the shell.
            List<int> copy = new List<int>(joints);
            return Invoke<int>(() => AddShellCore(copy, kind, section));
        }

        /// <summary>
        /// Same loop as AddFrames, with shell indices collected. A null Joints list in a request
        /// throws inside the try and is counted as Failed.
        /// </summary>
        public ShellBatchResult AddShells(IEnumerable<ShellRequest> shells,
                                          CancellationToken cancellationToken = default(CancellationToken),
                                          Action<int, int> progress = null)
        {
            InvalidateAnalysisForEdit();
            if (shells == null) throw new ArgumentNullException("shells");
            List<ShellRequest> items = new List<ShellRequest>(shells);
            return Invoke<ShellBatchResult>(() =>
            {
                ShellBatchResult result = new ShellBatchResult { Requested = items.Count };
                using (BeginUpdate())
                {
                    for (int i = 0; i < items.Count; i++)
                    {
                        if (cancellationToken.IsCancellationRequested) { result.Cancelled = true; break; }
                        ShellRequest r = items[i];
                        try
                        {
                            int idx = AddShellCore(new List<int>(r.Joints), r.Kind, r.Section);
                            if (idx > 0) { result.Created++; result.ShellIndices.Add(idx); }
                            else result.Skipped++;
                        }
                        catch (Exception ex)
                        {
                            // Error recording is repeated here because RecordBatchError takes a
                            // BatchResult; the dedup and cap rules match.
                            result.Failed++;
                            if (result.Errors.Count < MaxBatchErrors && !result.Errors.Contains(ex.Message)) result.Errors.Add(ex.Message);
                        }
                        if (progress != null) progress.Invoke(i + 1, items.Count);
                    }
                }
                return result;
            });
        }

        /// <summary>
        /// Checks run in this order: joint count, kind, each joint, the section for that kind, then
        /// level. The model is touched only after all of them pass.
        /// </summary>
        private int AddShellCore(List<int> joints, ShellKind kind, int section)
        {
            if (joints.Count < 3) throw new ArgumentException("A shell needs at least 3 joints.", "joints");
            if (kind != ShellKind.Slab && kind != ShellKind.Wall) throw new ArgumentOutOfRangeException("kind");
            // A duplicate joint index passes this check; only existence is tested.
            foreach (int i in joints) EnsureJointIndex(i);
            // Slab sections and wall sections are looked up in separate stores, so the same number
            // can be valid for one kind and not the other.
            if (kind == ShellKind.Slab)
            {
                Classes.StructuralSlab probe;
                if (!(section >= 1 && MIBEZO.Core.Model.SlabStoreAccess.TryGetSlab(section, out probe)) || probe == null) throw new ArgumentOutOfRangeException("section", "Slab section " + section + " does not exist.");
            }
            else
            {
                Classes.StructuralWall probe;
                if (!(section >= 1 && MIBEZO.Core.Model.WallStoreAccess.TryGetWall(section, out probe)) || probe == null) throw new ArgumentOutOfRangeException("section", "Wall section " + section + " does not exist.");
            }
            int n = joints.Count;
            double[] xc = new double[n], yc = new double[n], zc = new double[n];
            double minZ = double.MaxValue, maxZ = double.MinValue;
            for (int k = 0; k < n; k++)
            {
                xc[k] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(joints[k]); yc[k] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(joints[k]); zc[k] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(joints[k]);
                minZ = Math.Min(minZ, zc[k]); maxZ = Math.Max(maxZ, zc[k]);
            }
            // Slabs must be flat within LevelTolerance, while walls must span more than it. Joints
            // at Z 0, 0, 3, 3 give a range of 3, which fails as a slab and passes as a wall.
            if (kind == ShellKind.Slab && maxZ - minZ > LevelTolerance)
                throw new ArgumentException("A slab needs all joints on one level (Z differs by " + (maxZ - minZ) + ").", "joints");
            if (kind == ShellKind.Wall && maxZ - minZ <= LevelTolerance)
                throw new ArgumentException("A wall needs joints on at least two different levels.", "joints");

            // addshells reads its input through the global point slots; borrow
            // them and put the caller's picks back afterwards.
            Core.Model.LegacyPointTempAllocator.EnsureCapacity(n, true);
            // EnsureCapacity runs before this save, so slots 1..n exist to be read. Only slots
            // 1..n are saved because only those are overwritten below.
            int oldPointCount = Myglobals.PointNumbersTemp;
            double[] oldX = new double[n + 1], oldY = new double[n + 1], oldZ = new double[n + 1];
            for (int j = 1; j <= n; j++) { oldX[j] = Myglobals.PointXTemp[j]; oldY[j] = Myglobals.PointYTemp[j]; oldZ[j] = Myglobals.PointZTemp[j]; }
            // Both selected-section globals are saved, because addshells takes the section from
            // whichever one matches the kind.
            int oldSelectedSlab = Slab.SelectedToDraw;
            int oldSelectedWall = Wall.SelectedToDraw;
            int oldCount = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCount();
            // The finally block restores the globals even if addshells throws, so the caller's
            // pending picks and section choice survive a failed shell.
            try
            {
                Myglobals.PointNumbersTemp = n;
                for (int k = 0; k < n; k++)
                {
                    Myglobals.PointXTemp[k + 1] = xc[k]; Myglobals.PointYTemp[k + 1] = yc[k]; Myglobals.PointZTemp[k + 1] = zc[k];
                }
                if (kind == ShellKind.Slab) Slab.SelectedToDraw = section;
                else Wall.SelectedToDraw = section;
                // The temp slots are 1-based, which is why coordinate k is written to slot k + 1.
                AmsDraw.addshells(0, 0, 0, 0);
            }
            finally
            {
                Slab.SelectedToDraw = oldSelectedSlab;
                Wall.SelectedToDraw = oldSelectedWall;
                for (int j = 1; j <= n; j++) { Myglobals.PointXTemp[j] = oldX[j]; Myglobals.PointYTemp[j] = oldY[j]; Myglobals.PointZTemp[j] = oldZ[j]; }
                Myglobals.PointNumbersTemp = oldPointCount;
            }
            // The shell count is compared as for frames. For example, 7 shells before and 8 after
            // returns 8.
            int newCount = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCount();
            return newCount > oldCount ? newCount : 0;
        }

        /// <summary>
        /// Appends one uniform load to the shell for the given 1-based load pattern. A zero value
        /// is accepted but adds nothing.
        /// </summary>
        public void AddShellUniformLoad(int shellIndex, int loadPattern, double value)
        {
            InvalidateAnalysisForEdit(); RequireFinite(value, "value");
            Invoke(() =>
            {
                // Out-of-range shells throw IndexOutOfRangeException, not
                // ArgumentOutOfRangeException as the other checks here do.
                if (shellIndex < 1 || shellIndex > MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCount()) throw new IndexOutOfRangeException("Shell " + shellIndex + " does not exist.");
                if (loadPattern < 1 || loadPattern > Loads.Number) throw new ArgumentOutOfRangeException("loadPattern", "Load pattern " + loadPattern + " does not exist.");
                // Zero is tested after the index checks, so a bad shell or pattern still throws
                // even when the value is zero.
                if (value == 0) return;
                // Loads are appended, not replaced. A shell with 2 loads gets entry 3, and the
                // existing entries stay.
                int number = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellLoadNumber(shellIndex) + 1;
                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellLoadNumber(shellIndex, number);
                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellLoadType(shellIndex, number, 0);
                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellLoadUniform(shellIndex, number, value);
                // The type 0 and direction 5 written here are fixed for every load added through
                // this method.
                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellLoadDirection(shellIndex, number, 5);
                // The caller's pattern is 1-based but it is stored 0-based. Pattern 1 is saved as
                // 0.
                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellLoadPattern(shellIndex, number, loadPattern - 1);
                MIBEZO.Core.Model.StructuralModelMutationService.CommitShell(shellIndex);
            });
        }

        /// <summary>
        /// Returns the 1-based index of the group with this name, creating it when absent.
        /// </summary>
        public int EnsureGroup(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) throw new ArgumentException("A group needs a name.", "name");
            // Names are trimmed and compared ignoring case, so " Beams " and "beams" resolve to
            // the same group.
            string wanted = name.Trim();
            return Invoke<int>(() =>
            {
                int n = GroupsElements.Number;
                for (int i = 1; i <= n; i++)
                    if (string.Equals(GroupsElements.Name[i], wanted, StringComparison.OrdinalIgnoreCase)) return i;
                // New groups are appended after the last one, so existing group indices never
                // shift.
                int g = n + 1;
                GroupsElements.Number = g;
                GroupsElements.Name[g] = wanted;
                // Spread the default colors around the wheel so groups stay
                // distinguishable in the model.
                double hue = (g * 137.508) % 360.0;
                int r, gr, b;
                // For group 1 the hue is 137.508; for group 2 it is 275.016; for group 3 it is
                // 412.524 mod 360, which is 52.524.
                HsvToRgb(hue, 0.55, 0.9, out r, out gr, out b);
                GroupsElements.ColorR[g] = r;
                GroupsElements.ColorG[g] = gr;
                GroupsElements.ColorB[g] = b;
                // Marks the store dirty but does not call InvalidateAnalysisForEdit.
                MIBEZO.Core.Model.StructuralModelStore.Instance.MarkDirty();
                return g;
            });
        }

        /// <summary>
        /// Returns how many memberships were added. Unknown element indices, elements already in
        /// the group and elements at MaxGroupsPerElement are skipped silently.
        /// </summary>
        public int AddToGroup(int group, IEnumerable<int> frames, IEnumerable<int> shells)
        {
            // A null sequence is treated as empty, so passing frames only with shells as null is
            // valid.
            List<int> fl = frames == null ? new List<int>() : new List<int>(frames);
            List<int> sl = shells == null ? new List<int>() : new List<int>(shells);
            return Invoke<int>(() =>
            {
                // The group is checked before any element is changed, so a bad group leaves all
                // elements as they were.
                if (group < 1 || group > GroupsElements.Number) throw new ArgumentOutOfRangeException("group", "Group " + group + " does not exist.");
                int added = 0;
                int frameCount = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount();
                foreach (int f in fl)
                {
                    if (f < 1 || f > frameCount) continue;
                    int n = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameGroupNUM(f);
                    bool already = false;
                    // A linear scan over the element's current groups. Because the count is
                    // updated right away, a frame listed twice in the input is added only once.
                    for (int k = 1; k <= n; k++) if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameGroupIN(f, k) == group) { already = true; break; }
                    if (already || n >= MaxGroupsPerElement) continue;
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameGroupNUM(f, n + 1);
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameGroupIN(f, n + 1, group);
                    added++;
                }
                int shellCount = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCount();
                foreach (int s in sl)
                {
                    if (s < 1 || s > shellCount) continue;
                    int n = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellGroupNUM(s);
                    bool already = false;
                    for (int k = 1; k <= n; k++) if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellGroupIN(s, k) == group) { already = true; break; }
                    if (already || n >= MaxGroupsPerElement) continue;
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellGroupNUM(s, n + 1);
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellGroupIN(s, n + 1, group);
                    added++;
                }
                // Nothing is marked dirty when every element was skipped.
                if (added > 0) MIBEZO.Core.Model.StructuralModelStore.Instance.MarkDirty();
                return added;
            });
        }

        /// <summary>
        /// Converts hue in degrees [0, 360), saturation and value in [0, 1] to 0..255 channels. The
        /// hue range picks which channel gets the chroma c and which gets the secondary x.
        /// </summary>
        private static void HsvToRgb(double h, double s, double v, out int r, out int g, out int b)
        {
            // For h = 137.508, s = 0.55 and v = 0.9: c = 0.495, x ≈ 0.144 and m = 0.405. Since h
            // falls in [120, 180), red = 0, green = c and blue = x before m is added.
            double c = v * s;
            double x = c * (1 - Math.Abs((h / 60.0) % 2 - 1));
            double m = v - c;
            double r1, g1, b1;
            if (h < 60) { r1 = c; g1 = x; b1 = 0; }
            else if (h < 120) { r1 = x; g1 = c; b1 = 0; }
            else if (h < 180) { r1 = 0; g1 = c; b1 = x; }
            else if (h < 240) { r1 = 0; g1 = x; b1 = c; }
            else if (h < 300) { r1 = x; g1 = 0; b1 = c; }
            else { r1 = c; g1 = 0; b1 = x; }
            // Each channel adds m and scales by 255. In the example, red is 103, blue is about
            // 140, and green is about 230.
            r = (int)Math.Round((r1 + m) * 255);
            g = (int)Math.Round((g1 + m) * 255);
            b = (int)Math.Round((b1 + m) * 255);
        }
    }
}
