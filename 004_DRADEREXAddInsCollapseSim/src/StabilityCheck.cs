using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using MIBEZO;
using MIBEZO.Core.Model;

namespace DRADEREX.AddIns.CollapseSim
{
    public enum MemberKind
    {
        Column,
        Beam,
        Slab,
        Wall,
        ArchWall,
        Stair,
        Roof
    }

    // The verdict of one member removal.
    public enum StayVerdict
    {
        Error,   // The check could not be run or the model could not be put back.
        Stands,  // No watched joint settles past the limit and no frame is over-stressed.
        Local,   // A watched joint settles past the limit or a frame near the removal is over-stressed.
        Global   // A joint off to the side of the removal and well above it settles past the limit.
    }

    public struct UvRect
    {
        public double U0;
        public double V0;
        public double U1;
        public double V1;
    }

    // One question: is the building still up once the members around a point have
    // gone, and if not, does it fail locally or come down from above.
    //
    // The members in the zone are removed from the model, the analysis is run with
    // the project path pointed at a temporary file, and the verdict is read from the
    // results of that run. The model is put back afterwards, through the host's
    // transaction or through a rollback snapshot, the project path is restored and
    // the temporary files are deleted.
    public static class StabilityCheck
    {
        public static StayResult Run(AMSAPI api, StayRequest request)
        {
            var r = new StayResult();
            if (api == null) { r.Detail = "AMS API is not available."; return r; }
            if (request == null) request = new StayRequest();

            double radius = request.Radius;
            // A radius below 0.30 is raised to it, so the zone always takes at least the members
            // passing near the point. This also keeps the drop limit above zero.
            if (radius < 0.30) radius = 0.30;
            double liveFactor = request.LiveFactor;
            // The live factor stays within 0 to 2. At 0, live patterns drop out of the gravity
            // cases altogether.
            if (liveFactor < 0) liveFactor = 0;
            if (liveFactor > 2) liveFactor = 2;
            double dropDivisor = request.DropDivisor;
            if (dropDivisor < 5) dropDivisor = 5;
            double ratioLimit = request.RatioLimit;
            // The interaction limit stays within 0.2 to 5. Frames above it are counted as failed.
            if (ratioLimit < 0.2) ratioLimit = 0.2;
            if (ratioLimit > 5) ratioLimit = 5;

            // The settlement limit is the zone's diameter over the divisor. A radius of 1.5 and a
            // divisor of 10 give 2 × 1.5 / 10 = 0.3. The divisor's floor of 5 caps the limit at
            // 0.4 × radius.
            r.DropLimit = 2.0 * radius / dropDivisor;
            // A joint must lie above this height before it can take part in the verdict.
            r.FallAboveZ = request.Point.Z - 0.25;

            var pathField = ProjectPathField();
            if (pathField == null) { r.Detail = "The project path is not reachable."; return r; }
            string savedPath = pathField.GetValue(null) as string;
            // The analysis writes next to the project file, so an unsaved project has no path to
            // redirect from. The short code "SAVE" is the only result in that case.
            if (string.IsNullOrWhiteSpace(savedPath)) { r.Detail = "SAVE"; return r; }

            var resultsApi = api as IAMSResultsApi2;
            var analysis = api as IAMSAnalysisApi;
            if (resultsApi == null || analysis == null)
            { r.Detail = "This AMS build has no analysis API."; return r; }

            var removedFrames = new List<int>();
            var removedShells = new List<int>();
            var watchJoints = new HashSet<int>();
            // CollectZone sorts both index lists in descending order before the removal loops use
            // them.
            if (!CollectZone(api, request.Point, radius, removedFrames, removedShells,
                    watchJoints, r))
                return r;

            // A fresh GUID in each name keeps concurrent or leftover runs from sharing files in
            // the temp folder.
            string tempPath = Path.Combine(Path.GetTempPath(),
                "AMS_damage_check_" + Guid.NewGuid().ToString("N") + ".amsf");
            string snapshotPath = Path.Combine(Path.GetTempPath(),
                "AMS_damage_snap_" + Guid.NewGuid().ToString("N") + ".tmp");
            Form host = FindHost();
            // The window title is kept so it can be put back once the check has finished.
            string savedFocus = host != null ? host.Text : null;
            bool pathRedirected = false;
            bool hostRedirected = false;
            IAMSTransaction2 checkTransaction = null;

            try
            {
                // When this fails, the transaction may already be open, so it is released before
                // the snapshot fallback takes over.
                string snapshotProblem = TryHostSnapshot(api, out checkTransaction);
                if (snapshotProblem != null)
                {
                    // Without a usable transaction the model is copied aside through
                    // the host window's own rollback snapshot instead.
                    string problem = WriteSnapshot(host, snapshotPath);
                    ReleaseTransaction(ref checkTransaction);
                    if (problem != null)
                    {
                        r.Detail = "SNAP " + snapshotProblem + " | " + problem;
                        return r;
                    }
                    // From here on, the finally block restores through the snapshot rather than
                    // the transaction.
                    hostRedirected = true;
                }

                // Results already held belong to the building before the removal,
                // so they are dropped before anything is changed.
                analysis.InvalidateAnalysis();

                // Shells first, then frames, each from the highest index down.
                for (int i = 0; i < removedShells.Count; i++)
                    StructuralModelMutationService.RemoveShell(removedShells[i]);
                // Frames are removed after shells.
                for (int i = 0; i < removedFrames.Count; i++)
                    StructuralModelMutationService.RemoveFrame(removedFrames[i]);

                // The run saves to the temporary file, so the project file on disk is left as the
                // user saved it.
                pathField.SetValue(null, tempPath);
                pathRedirected = true;

                // No cancellation is possible, so a long solve blocks until it ends.
                var result = analysis.RunAnalysis(null, System.Threading.CancellationToken.None);

                // An invalid model gets one more run after the analysis is invalidated.
                if (result != null && result.Status == AnalysisRunStatus.InvalidModel)
                {
                    analysis.InvalidateAnalysis();
                    result = analysis.RunAnalysis(null, System.Threading.CancellationToken.None);
                }
                if (result == null || result.Status != AnalysisRunStatus.Completed
                    || !result.ResultsCurrent)
                {
                    // A null result gives an empty message, which falls through to the generic
                    // text below.
                    string message = result != null ? result.Message : "";
                    // A solver failure outside the pre-analysis stage is read as a
                    // local failure, with no results to judge.
                    if (result != null && result.Status == AnalysisRunStatus.SolverFailed
                        && (message == null || message.IndexOf("pre-analysis",
                            StringComparison.OrdinalIgnoreCase) < 0))
                    {
                        // A solver failure at this stage is taken as a mechanism in the damaged
                        // structure, not as a fault in the check. It leaves no settlements or
                        // ratios to report.
                        r.Verdict = StayVerdict.Local;
                        r.FallAbove = false;
                        r.Detail = "SOLVER";
                        r.LoadName = "";
                        return r;
                    }
                    r.Detail = string.IsNullOrEmpty(message) ? "Analysis did not finish." : message;
                    return r;
                }

                var cases = GravityCases(api, liveFactor, r);
                // Without solved gravity cases nothing can be judged. The verdict stays at its
                // default, and the model is still restored in the finally block.
                if (cases.Count == 0) { r.Detail = "NOLOAD"; return r; }
                Judge(api, resultsApi, cases, watchJoints, removedFrames, ratioLimit,
                    request.Point, radius, r);
                return r;
            }
            catch (Exception ex)
            {
                // Whatever failed, the finally block still puts the model, the path and the title
                // back.
                r.Verdict = StayVerdict.Error;
                r.Detail = ex.Message;
                return r;
            }
            finally
            {
                // The project path is put back first.
                if (pathRedirected)
                {
                    // Without this the host would keep pointing at the temporary file, which is
                    // deleted below.
                    try { pathField.SetValue(null, savedPath); } catch { }
                }
                // The removal is taken back through the transaction it was made in.
                if (checkTransaction != null)
                {
                    try
                    {
                        // A transaction that has already ended must not be rolled back a second
                        // time.
                        if (!checkTransaction.IsRolledBack && !checkTransaction.IsCommitted)
                            checkTransaction.Rollback();
                    }
                    catch (Exception restoreFail)
                    {
                        // A failed restore overrides any verdict, since the model may now differ
                        // from what the user had.
                        r.Verdict = StayVerdict.Error;
                        r.Detail = "RESTORE " + restoreFail.Message;
                    }
                    ReleaseTransaction(ref checkTransaction);
                }
                if (hostRedirected)
                {
                    try { RestoreSnapshot(host, snapshotPath); }
                    catch (Exception restoreFail)
                    {
                        r.Verdict = StayVerdict.Error;
                        r.Detail = "RESTORE " + restoreFail.Message;
                    }
                }
                // The results in memory belong to the damaged model, so they are discarded once it
                // is put back.
                try { analysis.InvalidateAnalysis(); } catch { }
                if (host != null && savedFocus != null)
                {
                    try { pathField.SetValue(null, savedPath); } catch { }
                    host.Text = savedFocus;
                }
                try { if (File.Exists(tempPath)) File.Delete(tempPath); } catch { }
                try { if (File.Exists(snapshotPath)) File.Delete(snapshotPath); } catch { }
                // The result files a run may leave beside the temporary project file.
                try
                {
                    string tempDir = Path.GetDirectoryName(tempPath);
                    string tempBase = Path.GetFileNameWithoutExtension(tempPath);
                    // These three names are the companions of the temporary project file, derived
                    // from its base name.
                    string r1 = Path.Combine(tempDir, tempBase + "Results");
                    string r2 = Path.Combine(tempDir, tempBase + ".Results");
                    string r3 = Path.Combine(tempDir, tempBase + ".back");
                    if (File.Exists(r1)) File.Delete(r1);
                    if (File.Exists(r2)) File.Delete(r2);
                    if (File.Exists(r3)) File.Delete(r3);
                }
                catch { }
            }
        }

        // Begins a transaction on the model and checks that AMS wrote a new, non-empty
        // rollback file for it into the temp folder. Returns null when it did, and the
        // reason otherwise.
        private static string TryHostSnapshot(AMSAPI api, out IAMSTransaction2 tx)
        {
            tx = null;
            string dir = Path.GetTempPath();
            var before = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            try
            {
                // The rollback files that exist before the transaction are listed, so that only
                // the file this transaction writes is checked.
                string[] files = Directory.GetFiles(dir, "AMS_api_rollback_*.tmp");
                foreach (string f in files) before.Add(f);
            }
            catch (Exception ex) { return ex.Message; }

            try { tx = api.BeginTransaction("Damage stay check") as IAMSTransaction2; }
            catch (Exception ex) { return ex.Message; }
            if (tx == null) { return "The transaction API is missing."; }

            try
            {
                string[] files = Directory.GetFiles(dir, "AMS_api_rollback_*.tmp");
                foreach (string f in files)
                {
                    if (before.Contains(f)) continue;
                    // The new rollback file has to be larger than 32 bytes to count as a real copy
                    // of the model, and not an empty shell.
                    if (new FileInfo(f).Length > 32L) return null;
                }
            }
            catch (Exception ex) { return ex.Message; }
            // A transaction without a rollback file cannot be trusted to take the removal back, so
            // the caller falls back to its own snapshot.
            return "AMS did not write a rollback file.";
        }

        private static void ReleaseTransaction(ref IAMSTransaction2 tx)
        {
            if (tx == null) return;
            // Errors while disposing are swallowed, since this runs during cleanup.
            try { tx.Dispose(); } catch { }
            tx = null;
        }

        private static string WriteSnapshot(Form host, string path)
        {
            if (host == null)
                return "AMS window was not found. Open forms: " + OpenFormNames();

            // The host method is found by name through reflection. Non-public methods are included
            // because it need not be public.
            MethodInfo writer = host.GetType().GetMethod("ApiWriteRollbackSnapshot",
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (writer == null)
                return "ApiWriteRollbackSnapshot is missing on " + host.GetType().FullName;

            string problem = InvokeSnapshot(host, writer, path);
            // Only this one failure is retried. Any other error is returned as it stands.
            if (problem != null && problem.IndexOf("not initialised",
                    StringComparison.OrdinalIgnoreCase) >= 0)
            {
                // A fresh window has no temporary files yet; they are made and the
                // write is tried once more.
                MethodInfo maker = host.GetType().GetMethod("MakeTempFiles",
                    new Type[] { typeof(bool) });
                if (maker != null)
                {
                    try { maker.Invoke(host, new object[] { false }); }
                    catch (Exception ex) { return Unwrap(ex).Message; }
                    problem = InvokeSnapshot(host, writer, path);
                }
            }
            if (problem != null) return problem;

            // The same 32-byte floor as for the host's rollback files decides whether the snapshot
            // holds a model.
            if (!File.Exists(path) || new FileInfo(path).Length <= 32L)
                return "The snapshot file was empty.";
            return null;
        }

        private static string InvokeSnapshot(Form host, MethodInfo method, string path)
        {
            try { method.Invoke(host, new object[] { path }); return null; }
            catch (Exception ex) { return Unwrap(ex).Message; }
        }

        private static Exception Unwrap(Exception ex)
        {
            var tie = ex as TargetInvocationException;
            // Reflection wraps the exception the host threw, and its message is the one worth
            // reporting.
            return tie != null && tie.InnerException != null ? tie.InnerException : ex;
        }

        private static void RestoreSnapshot(Form host, string path)
        {
            if (host == null) throw new InvalidOperationException("AMS window is not open.");
            MethodInfo loader = host.GetType().GetMethod("ApiRestoreRollbackSnapshot",
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (loader == null) throw new InvalidOperationException("Rollback is not available.");
            string problem = InvokeSnapshot(host, loader, path);
            // Throwing lets the caller mark the verdict as Error with the host's own message.
            if (problem != null) throw new InvalidOperationException(problem);
        }

        private static string OpenFormNames()
        {
            var names = new List<string>();
            foreach (Form form in Application.OpenForms)
            {
                if (form == null) continue;
                names.Add(form.GetType().Name);
                // The list is cut at eight names to keep the error text short.
                if (names.Count >= 8) break;
            }
            return names.Count == 0 ? "(none)" : string.Join(", ", names.ToArray());
        }

        // Everything that is taken away: frames whose axis comes within the radius of
        // the point, and area elements whose polygon comes within it. Their joints
        // become the watchlist, and so does every joint within twice the radius.
        private static bool CollectZone(AMSAPI api, Vec3 point, double radius,
            List<int> frames, List<int> shells, HashSet<int> joints, StayResult result)
        {
            var jointByIndex = new Dictionary<int, JointData>();
            foreach (JointData jnt in api.GetJointList())
                if (jnt != null) jointByIndex[jnt.Index] = jnt;

            foreach (FrameData frame in api.GetFrameList())
            {
                if (frame == null) continue;
                JointData a, b;
                if (!jointByIndex.TryGetValue(frame.StartJoint, out a) ||
                    !jointByIndex.TryGetValue(frame.EndJoint, out b)) continue;
                var pa = new Vec3(a.X, a.Y, a.Z);
                var pb = new Vec3(b.X, b.Y, b.Z);
                // The distance is to the frame's axis segment, not to its end joints, so a long
                // beam passing by the point is taken as well.
                if (DistToSeg(point, pa, pb) > radius) continue;
                frames.Add(frame.Index);
                joints.Add(frame.StartJoint);
                joints.Add(frame.EndJoint);
                // Frames are recorded with positive indexes.
                result.Removed.Add(frame.Index);
            }
            frames.Sort();
            // Descending order keeps the lower indexes valid while each higher one is removed.
            frames.Reverse();

            var shellApi = api as IAMSShellQueryApi;
            if (shellApi != null)
            {
                foreach (ShellData shell in shellApi.GetShellList())
                {
                    // A polygon needs at least three corners, and a shell missing a corner joint
                    // is skipped rather than measured.
                    if (shell == null || shell.Joints == null || shell.Joints.Count < 3) continue;
                    var poly = new List<Vec3>(shell.Joints.Count);
                    bool ok = true;
                    for (int i = 0; i < shell.Joints.Count; i++)
                    {
                        JointData j;
                        if (!jointByIndex.TryGetValue(shell.Joints[i], out j)) { ok = false; break; }
                        poly.Add(new Vec3(j.X, j.Y, j.Z));
                    }
                    if (!ok) continue;
                    if (DistToPolygon(point, poly) > radius) continue;
                    shells.Add(shell.Index);
                    // Shells are recorded as negated indexes, so that they stay distinct from
                    // frames in one list. Shell 0 would read as frame 0.
                    result.Removed.Add(-shell.Index);
                    for (int i = 0; i < shell.Joints.Count; i++) joints.Add(shell.Joints[i]);
                }
            }
            shells.Sort();
            shells.Reverse();

            result.RemovedFrames = frames.Count;
            result.RemovedShells = shells.Count;
            if (frames.Count == 0 && shells.Count == 0)
            { result.Detail = "EMPTY"; return false; }

            // Joints within twice the radius are watched as well, to catch settlement in the
            // surrounding structure.
            double reach = radius * 2.0;
            foreach (var kv in jointByIndex)
            {
                JointData jnt = kv.Value;
                if ((new Vec3(jnt.X, jnt.Y, jnt.Z) - point).Length <= reach)
                    joints.Add(jnt.Index);
            }
            return true;
        }
        // The judgement on the results the run just produced: the largest settlement
        // of the watched joints, and the interaction ratio of every remaining frame
        // attached to them.
        private static void Judge(AMSAPI api, IAMSResultsApi2 results,
            List<CaseScale> cases, HashSet<int> watchJoints, List<int> removedFrames,
            double ratioLimit, Vec3 point, double radius, StayResult result)
        {
            double maxDrop = 0;
            bool fallAbove = false;
            foreach (int joint in watchJoints)
            {
                // Settlement is judged by magnitude, so upward movement past the limit counts too.
                double uz = Math.Abs(CombinedUz(results, joint, cases));
                if (uz > maxDrop) maxDrop = uz;
                // A joint that settles past the limit counts as a fall from above only
                // when it lies off to the side of the removal and clearly above it.
                if (uz > result.DropLimit)
                {
                    JointData jd;
                    // A joint whose data cannot be read still raises the maximum drop, but it
                    // cannot mark a fall from above.
                    if (api.TryGetJointData(joint, out jd))
                    {
                        double drx = jd.X - point.X, dry = jd.Y - point.Y;
                        // The 0.5 margin past the radius, and the 3.0 height below, keep members
                        // at the edge of the removal from counting as a fall from above.
                        bool offSide = Math.Sqrt(drx * drx + dry * dry) > radius + 0.5;
                        bool above = jd.Z > point.Z + 3.0;
                        if (offSide && above) fallAbove = true;
                    }
                }
            }
            result.MaxDrop = maxDrop;

            var gone = new HashSet<int>(removedFrames);
            var removedAscending = new List<int>(removedFrames);
            removedAscending.Sort();
            // A value of -1 stays when no remaining frame could be judged.
            double maxRatio = -1;
            var sectionByIndex = new Dictionary<int, SectionInfo>();
            foreach (SectionInfo sec in api.GetSectionList())
                if (sec != null) sectionByIndex[sec.Index] = sec;
            var materialByIndex = new Dictionary<int, MaterialInfo>();
            var matApi = api as IAMSSectionEditApi;
            if (matApi != null)
                foreach (MaterialInfo material in matApi.GetMaterials())
                    if (material != null) materialByIndex[material.Index] = material;
            var profileApi = api as IAMSSectionApi;
            foreach (FrameData frame in api.GetFrameList())
            {
                if (frame == null) continue;
                int original = frame.Index;
                foreach (int old in removedAscending) if (old <= original) original++;
                if (gone.Contains(original)) continue;
                // Only frames that touch a watched joint are checked.
                if (!watchJoints.Contains(frame.StartJoint) &&
                    !watchJoints.Contains(frame.EndJoint)) continue;
                SectionInfo section;
                if (!sectionByIndex.TryGetValue(frame.Section, out section) || section == null) continue;
                MaterialInfo material;
                // A missing material leaves this null, and Interaction then passes the frame over.
                materialByIndex.TryGetValue(section.MaterialIndex, out material);
                double ratio = Interaction(results, profileApi, frame, section, material, cases);
                if (ratio < 0) continue;
                if (ratio > maxRatio) maxRatio = ratio;
                if (ratio > ratioLimit)
                {
                    result.Failed.Add(frame.Index);
                    result.FailedFrames++;
                }
            }
            result.MaxRatio = maxRatio;

            if (fallAbove)
            {
                result.Verdict = StayVerdict.Global;
                result.FallAbove = true;
            }
            else if (maxDrop > result.DropLimit || result.FailedFrames > 0)
                result.Verdict = StayVerdict.Local;
            else
                result.Verdict = StayVerdict.Stands;
        }

        // Axial force over the axial capacity, plus the bending moment about each axis
        // over its bending capacity. A frame without material, strength, area or axial
        // capacity is passed over with -1 rather than judged.
        private static double Interaction(IAMSResultsApi2 results, IAMSSectionApi profiles,
            FrameData frame, SectionInfo section, MaterialInfo material, List<CaseScale> cases)
        {
            if (material == null) return -1;
            double fy = material.Fy, fc = material.Fc;
            // Without a usable steel or concrete strength there is no capacity, so the frame is
            // not judged.
            if (fy <= 1.0 && fc <= 1.0) return -1;
            double A = section.Area;
            if (A < 1e-8) return -1;

            // Outer dimensions come from the section profile, falling back to the
            // side of a square of the section's area.
            double depth = 0, width = 0;
            SectionProfileInfo profile;
            if (profiles != null && profiles.TryGetSectionProfile(section.Index, out profile)
                && profile != null)
            {
                depth = profile.Depth > 0 ? profile.Depth : profile.OuterDiameter;
                width = profile.Width > 0 ? profile.Width : profile.OuterDiameter;
            }
            // With no profile, a square section of the same area is assumed. An area of 0.09 gives
            // 0.3 × 0.3.
            if (depth <= 0) depth = Math.Sqrt(A);
            if (width <= 0) width = depth;

            double aAxial, i22, i33;
            // Concrete is taken whenever fc is set, unless the material is steel with a yield
            // strength.
            if (fc > 1.0 && (!material.IsSteel || fy <= 1.0))
            {
                // Concrete: a share of fc over the whole section, and bending on the
                // outer dimensions about each principal axis.
                aAxial = 0.35 * fc * A;
                // This is 0.12·fc·b·h². For b = 0.3, h = 0.5 and fc = 30000, that gives 0.12 ×
                // 30000 × 0.3 × 0.25 = 270.
                i33 = 0.12 * fc * width * depth * depth;
                i22 = 0.12 * fc * depth * width * width;
            }
            else
            {
                aAxial = 0.5 * fy * A;
                double cHalfY = width * 0.5, cHalfZ = depth * 0.5;
                // Elastic capacity is fy · I / c, with c taken as half the outer dimension.
                i22 = cHalfY > 1e-6 ? fy * section.I22 / cHalfY : 0;
                i33 = cHalfZ > 1e-6 ? fy * section.I33 / cHalfZ : 0;
            }
            // A near-zero axial capacity would make every ratio enormous, so the frame is passed
            // over instead.
            if (aAxial < 1.0) return -1;

            double p, m2, m3;
            CombinedForces(results, frame.Index, cases, out p, out m2, out m3);
            double ratio = Math.Abs(p) / aAxial;
            // Negligible strength is not a figure to divide by: a bending term over
            // a near-zero capacity turns into an enormous ratio that says nothing.
            if (i22 > 1.0) ratio += Math.Abs(m2) / i22;
            if (i33 > 1.0) ratio += Math.Abs(m3) / i33;
            return ratio;
        }

        private static void CombinedForces(IAMSResultsApi2 results, int frame,
            List<CaseScale> cases, out double p, out double m2, out double m3)
        {
            p = m2 = m3 = 0;
            // The first case with results sets the number of stations. Later cases are added only
            // up to that count.
            int n = -1;
            var p0 = new List<double>();
            var m20 = new List<double>();
            var m30 = new List<double>();

            IReadOnlyList<FrameForceRange> range;
            for (int c = 0; c < cases.Count; c++)
            {
                if (!results.TryGetFrameForces(frame, cases[c].Name, out range) ||
                    range == null || range.Count == 0) continue;
                if (n < 0)
                {
                    n = range.Count;
                    for (int i = 0; i < n; i++) { p0.Add(0); m20.Add(0); m30.Add(0); }
                }
                int take = Math.Min(n, range.Count);
                double k = cases[c].Scale;
                for (int i = 0; i < take; i++)
                {
                    FrameForceRange range0 = range[i];
                    if (range0 == null) continue;
                    // Each station takes whichever of max and min is larger in magnitude, keeping
                    // its sign.
                    double ap = LargerAbs(range0.Max != null ? range0.Max.AxialP : 0,
                        range0.Min != null ? range0.Min.AxialP : 0);
                    double am2 = LargerAbs(range0.Max != null ? range0.Max.MomentM2 : 0,
                        range0.Min != null ? range0.Min.MomentM2 : 0);
                    double am3 = LargerAbs(range0.Max != null ? range0.Max.MomentM3 : 0,
                        range0.Min != null ? range0.Min.MomentM3 : 0);
                    // Signed values are summed, so cases that act in opposite directions can
                    // cancel at a station.
                    p0[i] += k * ap; m20[i] += k * am2; m30[i] += k * am3;
                }
            }
            for (int i = 0; i < p0.Count; i++)
            {
                // The governing values of P, M2 and M3 are each the largest in magnitude. They may
                // come from different stations.
                if (Math.Abs(p0[i]) > Math.Abs(p)) p = p0[i];
                if (Math.Abs(m20[i]) > Math.Abs(m2)) m2 = m20[i];
                if (Math.Abs(m30[i]) > Math.Abs(m3)) m3 = m30[i];
            }
        }

        private static double LargerAbs(double a, double b)
        { return Math.Abs(a) >= Math.Abs(b) ? a : b; }

        // The vertical displacement of a joint: the larger end of each case's range,
        // scaled by the case factor and summed over the cases that have a result.
        private static double CombinedUz(IAMSResultsApi2 results, int joint, List<CaseScale> cases)
        {
            double drop = 0;
            for (int c = 0; c < cases.Count; c++)
            {
                JointResultRange jr;
                if (!results.TryGetJointDisplacement(joint, cases[c].Name, out jr) || jr == null)
                    continue;
                double hi = 0;
                // Index 2 of the displacement arrays is the vertical component.
                if (jr.Max != null && jr.Max.Length > 2) hi = jr.Max[2];
                if (jr.Min != null && jr.Min.Length > 2 && Math.Abs(jr.Min[2]) > Math.Abs(hi))
                    hi = jr.Min[2];
                drop += cases[c].Scale * hi;
            }
            return drop;
        }

        private sealed class CaseScale
        {
            public string Name;
            public double Scale;
        }

        // The cases that carry the building: dead patterns at full weight and live
        // patterns at the live factor, leaving out seismic and settlement patterns.
        // The combination taken is written to the result's load name.
        private static List<CaseScale> GravityCases(AMSAPI api, double liveFactor,
            StayResult result)
        {
            var cases = new List<CaseScale>();
            var results = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var output = ((IAMSResultsApi2)api).GetOutputItems();
            if (output != null)
                for (int i = 0; i < output.Count; i++)
                {
                    OutputItemInfo item = output[i];
                    if (item != null && item.Kind == OutputItemKind.LoadCase
                        && !string.IsNullOrEmpty(item.Name)
                        && item.Name.IndexOf('~') < 0)
                        results.Add(item.Name);
                }
            if (results.Count == 0) return cases;

            var done = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var excluded = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            bool typed = false;
            foreach (LoadPatternInfo lp in api.GetLoadPatterns())
            {
                if (lp == null || string.IsNullOrEmpty(lp.Name)) continue;
                // A pattern name met a second time is ignored, so no case is counted twice.
                if (!done.Add(lp.Name)) continue;
                string type = lp.Type ?? "";
                if (type.IndexOf("Seismic", StringComparison.OrdinalIgnoreCase) >= 0
                    || type.IndexOf("Settlement", StringComparison.OrdinalIgnoreCase) >= 0)
                { excluded.Add(lp.Name); continue; }
                bool isLive = type.IndexOf("Live", StringComparison.OrdinalIgnoreCase) >= 0;
                bool isDead = type.IndexOf("Dead", StringComparison.OrdinalIgnoreCase) >= 0
                    || (lp.SelfWeight > 0 && !isLive);
                if (!isDead && !isLive) continue;
                double factor = isDead ? 1.0 : liveFactor;
                // A live factor of 0 drops live patterns rather than adding cases that weigh
                // nothing.
                if (factor == 0) continue;
                typed = true;
                if (!results.Contains(lp.Name)) continue;
                cases.Add(new CaseScale { Name = lp.Name, Scale = factor });
            }
            // A model whose patterns carry no dead or live type. Every solved load
            // case is taken, except what is known to be seismic or settlement.
            if (cases.Count == 0 && !typed)
                foreach (string name in results)
                    if (!excluded.Contains(name))
                        cases.Add(new CaseScale { Name = name, Scale = 1.0 });
            if (cases.Count > 0)
            {
                result.LoadName = "";
                for (int i = 0; i < cases.Count; i++)
                {
                    if (i > 0) result.LoadName += " + ";
                    // This produces text such as "1 DEAD + 0.5 LIVE". The invariant culture always
                    // writes a point as the decimal separator.
                    result.LoadName += TrimNum(cases[i].Scale) + " " + cases[i].Name;
                }
            }
            return cases;
        }

        private static string TrimNum(double v)
        {
            return v.ToString("0.##", CultureInfo.InvariantCulture);
        }

        // The static field the host reads the project location from, in the host's
        // own assembly.
        private static FieldInfo ProjectPathField()
        {
            Type myGlobals = typeof(AMSAPI).Assembly.GetType("MIBEZO.Myglobals");
            // A null return makes Run stop before anything has been changed.
            return myGlobals == null
                ? null
                : myGlobals.GetField("TheFileName",
                    BindingFlags.Public | BindingFlags.Static);
        }

        // The host window, found among the open forms by its type or by its type name.
        private static Form FindHost()
        {
            foreach (Form candidate in Application.OpenForms)
            {
                if (candidate == null || candidate.IsDisposed) continue;
                // The type name is also compared, to catch a MainForm that does not match the
                // referenced type.
                if (candidate is MainForm) return candidate;
                Type t = candidate.GetType();
                if (t != null && t.FullName == "MIBEZO.MainForm") return candidate;
            }
            return null;
        }

        private static double DistToSeg(Vec3 p, Vec3 a, Vec3 b)
        {
            Vec3 ab = b - a;
            double len2 = ab.Length2;
            // A degenerate segment, shorter than 1e-6, is measured as a point.
            if (len2 < 1e-12) return (p - a).Length;
            double t = Vec3.Dot(p - a, ab) / len2;
            if (t < 0) t = 0;
            if (t > 1) t = 1;
            return (p - (a + ab * t)).Length;
        }

        private static double DistToPolygon(Vec3 p, IList<Vec3> poly)
        {
            Vec3 origin, u, v, normal;
            if (!Polygons.TryPlaneBasis(poly, out origin, out u, out v, out normal))
            {
                double d = double.MaxValue;
                for (int i = 0; i < poly.Count; i++)
                {
                    double t = (poly[i] - p).Length;
                    if (t < d) d = t;
                }
                return d;
            }
            double dist = Vec3.Dot(p - origin, normal);
            // When the foot of the perpendicular lies inside the polygon, the distance to the
            // plane is the answer. Otherwise the nearest edge decides.
            if (Inside(p - normal * dist, poly, origin, u, v))
                return Math.Abs(dist);

            double best = double.MaxValue;
            for (int i = 0; i < poly.Count; i++)
            {
                double t = DistToSeg(p, poly[i], poly[(i + 1) % poly.Count]);
                if (t < best) best = t;
            }
            return best;
        }

        // Even-odd crossing test of a planar point against a polygon in its own surface axes.
        private static bool Inside(Vec3 point, IList<Vec3> poly, Vec3 origin, Vec3 u, Vec3 v)
        {
            double x = Vec3.Dot(point - origin, u), y = Vec3.Dot(point - origin, v);
            bool inside = false;
            for (int i = 0, j = poly.Count - 1; i < poly.Count; j = i++)
            {
                double xi = Vec3.Dot(poly[i] - origin, u), yi = Vec3.Dot(poly[i] - origin, v);
                double xj = Vec3.Dot(poly[j] - origin, u), yj = Vec3.Dot(poly[j] - origin, v);
                // The 1e-18 term avoids a division by zero on an edge parallel to the u axis. The
                // comparison before it already skips such edges.
                if ((yi > y) != (yj > y) && x < (xj - xi) * (y - yi) / (yj - yi + 1e-18) + xi)
                    inside = !inside;
            }
            return inside;
        }
    }
}
