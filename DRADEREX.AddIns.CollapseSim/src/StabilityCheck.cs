/*
 * Simulates removing the structural members near a chosen point, follows the fallen weight and any
 * member failures through repeated analyses, and then puts the model back. Run clamps the request
 * and collects the members within the radius. It then takes a rollback snapshot, through a host
 * transaction or else through the main window, points the host's project path field at a temporary
 * file and hands over to Cascade. Cascade builds a catalog of member weights and bearing bodies,
 * then runs up to five rounds. Each round loads the members below with fallen weight, deletes the
 * lost members, re-solves and judges nearby members. Frames are keyed by their index and shells by
 * their negated index throughout, and two maps track how host indices shift as members are
 * deleted.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using MIBEZO;
using System.Windows.Forms;

namespace DRADEREX.AddIns.CollapseSim
{
    public static class StabilityCheck
    {
        /// <summary>
        /// Setup problems are reported in Detail, as a short code such as "SAVE" or "EMPTY" or as a
        /// plain message, rather than thrown. Exceptions raised inside the try block become an
        /// Error verdict carrying the exception message.
        /// </summary>
        public static StayResult Run(AMSAPI api, StayRequest request)
        {
            StayResult result = new StayResult();
            if (api == null) { result.Detail = "AMS API is not available."; return result; }
            // A null request is replaced by a default one so that the clamps below still produce
            // usable values.
            if (request == null) request = new StayRequest();

            // Inputs are clamped rather than rejected: the radius is at least 0.3, the live factor
            // lies within 0 to 2, the drop divisor is at least 5 and the ratio limit lies within
            // 0.2 to 5. For example, a request with radius 0.2, divisor 3 and ratio limit 7 runs
            // with 0.3, 5 and 5.
            double radius = request.Radius < 0.3 ? 0.3 : request.Radius;
            double live = request.LiveFactor;
            if (live < 0) live = 0;
            if (live > 2) live = 2;
            double divisor = request.DropDivisor < 5 ? 5 : request.DropDivisor;
            double limit = request.RatioLimit < 0.2 ? 0.2 : (request.RatioLimit > 5 ? 5 : request.RatioLimit);
            // The allowed drop scales with the removal diameter: radius 3 and divisor 250 give 2 ×
            // 3 / 250 = 0.024.
            result.DropLimit = 2.0 * radius / divisor;
            result.FallAboveZ = request.Point.Z - 0.25;

            // The project path is a static field in the host, found by reflection; without it the
            // model cannot be pointed at the temporary copy, so the run stops here.
            FieldInfo pathField = ProjectPathField();
            if (pathField == null) { result.Detail = "The project path is not reachable."; return result; }
            string realPath = pathField.GetValue(null) as string;
            // An empty project path yields the code "SAVE", and nothing is removed or solved.
            if (string.IsNullOrWhiteSpace(realPath)) { result.Detail = "SAVE"; return result; }

            IAMSResultsApi2 results = api;
            IAMSAnalysisApi analysis = api;
            if (results == null || analysis == null) { result.Detail = "This AMS build has no analysis API."; return result; }

            List<int> frames = new List<int>();
            List<int> shells = new List<int>();
            HashSet<int> joints = new HashSet<int>();
            // CollectZone fills the frame, shell and joint sets and result.Removed; it returns
            // false with Detail "EMPTY" when nothing lies within the radius.
            if (!CollectZone(api, request.Point, radius, frames, shells, joints, result)) return result;

            // Both names carry a fresh GUID so that separate runs never share a file; the finally
            // block deletes them together with the files derived from the copy's name.
            string copy = Path.Combine(Path.GetTempPath(), "AMS_damage_check_" + Guid.NewGuid().ToString("N") + ".amsf");
            string snapshot = Path.Combine(Path.GetTempPath(), "AMS_damage_snap_" + Guid.NewGuid().ToString("N") + ".tmp");
            Form host = FindHost();
            // The window title is captured so that the finally block can put it back.
            string before = host == null ? null : host.Text;
            bool relinked = false;
            // On success exactly one undo route stays armed: tx stays set when the host
            // transaction produced its rollback file, and restoreNeeded is set when the window
            // fallback wrote its snapshot.
            bool restoreNeeded = false;
            IAMSTransaction2 tx = null;
            try
            {
                // The host transaction is tried first. On any error that transaction is released
                // and the snapshot is written through the main window instead; when both fail,
                // both messages are reported under the "SNAP" prefix.
                string hostError = TryHostSnapshot(api, out tx);
                if (hostError != null)
                {
                    string fileError = WriteSnapshot(host, snapshot);
                    ReleaseTransaction(tx); tx = null;
                    if (fileError != null)
                    {
                        result.Detail = "SNAP " + hostError + " | " + fileError;
                        return result;
                    }
                    restoreNeeded = true;
                }

                // Results computed for the intact model are cleared so that the first solve in the
                // cascade works on the damaged model.
                analysis.InvalidateAnalysis();
                // From here on the host's project path names the temporary copy; relinked makes
                // the finally block point it back even if the cascade throws.
                pathField.SetValue(null, copy);
                relinked = true;

                string deadName;
                // The chosen dead pattern receives the debris loads; 0 means none qualified, and
                // ApplyDebris then adds nothing.
                int dead = DeadPattern(api, out deadName);
                Cascade(api, analysis, results, result, request.Point, radius, live, limit, joints, dead);
                return result;
            }
            catch (Exception e) { result.Verdict = StayVerdict.Error; result.Detail = e.Message; return result; }
            finally
            {
                // Cleanup runs in a fixed order: path back, transaction rollback or file restore,
                // analysis cleared, title, then temporary files. Each step is guarded so that one
                // failure does not stop the rest. Restore failures overwrite the verdict with
                // Error and a "RESTORE" message.
                if (relinked) { try { pathField.SetValue(null, realPath); } catch { } }
                if (tx != null)
                {
                    // The rollback runs only while the transaction is neither rolled back nor
                    // committed; the transaction is released in either case.
                    try { if (!tx.IsRolledBack && !tx.IsCommitted) tx.Rollback(); }
                    catch (Exception e) { result.Verdict = StayVerdict.Error; result.Detail = "RESTORE " + e.Message; }
                    ReleaseTransaction(tx); tx = null;
                }
                if (restoreNeeded) { try { RestoreSnapshot(host, snapshot); } catch (Exception e) { result.Verdict = StayVerdict.Error; result.Detail = "RESTORE " + e.Message; } }
                try { analysis.InvalidateAnalysis(); } catch { }
                // This runs whether or not relinked was set, so the real path is written back
                // whenever a title was captured.
                if (host != null && before != null) { try { pathField.SetValue(null, realPath); } catch { } host.Text = before; }
                try { if (File.Exists(copy)) File.Delete(copy); } catch { }
                try { if (File.Exists(snapshot)) File.Delete(snapshot); } catch { }
                try
                {
                    // Files named after the copy's stem with the suffixes Results, .Results and
                    // .back are deleted along with the copy.
                    string folder = Path.GetDirectoryName(copy);
                    string stem = Path.GetFileNameWithoutExtension(copy);
                    string rr = Path.Combine(folder, stem + "Results");
                    string rd = Path.Combine(folder, stem + ".Results");
                    string back = Path.Combine(folder, stem + ".back");
                    if (File.Exists(rr)) File.Delete(rr);
                    if (File.Exists(rd)) File.Delete(rd);
                    if (File.Exists(back)) File.Delete(back);
                }
                catch { }
            }
        }

        // AMS saves the live model to a temp file before a transaction and restores from it on rollback.
        // That file is how we take a snapshot, so a removal can be undone without saving the project.
        private static string TryHostSnapshot(AMSAPI api, out IAMSTransaction2 tx)
        {
            tx = null;
            string temp = Path.GetTempPath();
            // The rollback files that already exist are recorded first, so only a file that
            // appears after BeginTransaction counts as this transaction's snapshot.
            HashSet<string> before = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            try
            {
                string[] old = Directory.GetFiles(temp, "AMS_api_rollback_*.tmp");
                foreach (string item in old) before.Add(item);
            }
            catch (Exception e) { return e.Message; }

            // A transaction that is not an IAMSTransaction2 counts as missing, because Run needs
            // its IsRolledBack and IsCommitted state.
            try { tx = api.BeginTransaction("Damage stay check") as IAMSTransaction2; }
            catch (Exception e) { return e.Message; }
            if (tx == null) return "The transaction API is missing.";

            try
            {
                string[] after = Directory.GetFiles(temp, "AMS_api_rollback_*.tmp");
                foreach (string item in after)
                    if (!before.Contains(item) && new FileInfo(item).Length > 32) return null;
            }
            catch (Exception e) { return e.Message; }
            // The transaction has begun here but left no usable file; tx stays set so that Run can
            // release it.
            return "AMS did not write a rollback file.";
        }

        /// <summary>
        /// Disposal errors are swallowed so that the steps after it still run.
        /// </summary>
        private static void ReleaseTransaction(IAMSTransaction2 tx)
        {
            if (tx == null) return;
            try { tx.Dispose(); } catch { }
        }

        // The snapshot is written through the host window. When its temporary files are not initialised,
        // MakeTempFiles is called and the write is repeated.
        private static string WriteSnapshot(Form host, string path)
        {
            // When no host window exists, the message lists up to eight open form type names.
            if (host == null) return "AMS window was not found. Open forms: " + OpenFormNames();

            // The lookup covers public and non-public instance methods of the window's runtime
            // type.
            MethodInfo write = host.GetType().GetMethod("ApiWriteRollbackSnapshot",
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (write == null) return "ApiWriteRollbackSnapshot is missing on " + host.GetType().FullName;

            string error = InvokeSnapshot(host, write, path);
            // Only an error whose message contains "not initialised" triggers MakeTempFiles(false)
            // and one retry; any other error is returned unchanged.
            if (error != null && error.IndexOf("not initialised", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                // This GetMethod overload searches public methods only, matching the exact single
                // bool parameter.
                MethodInfo makeTemp = host.GetType().GetMethod("MakeTempFiles",
                    new Type[] { typeof(bool) });
                if (makeTemp != null)
                {
                    try { makeTemp.Invoke(host, new object[] { false }); }
                    catch (Exception e) { return Unwrap(e).Message; }
                    error = InvokeSnapshot(host, write, path);
                }
            }
            if (error != null) return error;
            // A call that reports no error is still rejected when the file is missing or is 32
            // bytes or smaller, the same size test used for host rollback files.
            if (!File.Exists(path) || new FileInfo(path).Length <= 32) return "The snapshot file was empty.";
            return null;
        }

        /// <summary>
        /// The error is returned as a string rather than thrown, with the reflection wrapper
        /// removed.
        /// </summary>
        private static string InvokeSnapshot(Form host, MethodInfo method, string path)
        {
            try { method.Invoke(host, new object[] { path }); return null; }
            catch (Exception e) { return Unwrap(e).Message; }
        }

        /// <summary>
        /// MethodInfo.Invoke wraps any exception thrown by the target in TargetInvocationException;
        /// the inner exception carries the host's own message.
        /// </summary>
        private static Exception Unwrap(Exception ex)
        {
            TargetInvocationException tie = ex as TargetInvocationException;
            return tie != null && tie.InnerException != null ? tie.InnerException : ex;
        }

        /// <summary>
        /// Unlike WriteSnapshot this method throws, so that Run's finally block records the failure
        /// as an Error verdict with "RESTORE".
        /// </summary>
        private static void RestoreSnapshot(Form host, string path)
        {
            if (host == null) throw new InvalidOperationException("AMS window is not open.");

            MethodInfo restore = host.GetType().GetMethod("ApiRestoreRollbackSnapshot",
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (restore == null) throw new InvalidOperationException("Rollback is not available.");

            string error = InvokeSnapshot(host, restore, path);
            if (error != null) throw new InvalidOperationException(error);
        }

        private static string OpenFormNames()
        {
            List<string> names = new List<string>();
            foreach (Form form in Application.OpenForms)
            {
                if (form == null) continue;
                names.Add(form.GetType().Name);
                // The list stops at eight names; "(none)" is returned when no form is open.
                if (names.Count >= 8) break;
            }
            return names.Count == 0 ? "(none)" : string.Join(", ", names.ToArray());
        }

        // ------------------------------------------------------------------ zone

        private static bool CollectZone(AMSAPI api, Vec3 point, double radius, List<int> frames, List<int> shells, HashSet<int> joints, StayResult result)
        {
            // Joints are indexed by their Index; a later entry with the same Index replaces the
            // earlier one.
            Dictionary<int, JointData> positions = new Dictionary<int, JointData>();
            foreach (JointData joint in api.GetJointList()) if (joint != null) positions[joint.Index] = joint;

            foreach (FrameData frame in api.GetFrameList())
            {
                if (frame == null) continue;
                JointData a;
                JointData b;
                // Frames with an end joint missing from the joint list are skipped.
                if (!positions.TryGetValue(frame.StartJoint, out a) || !positions.TryGetValue(frame.EndJoint, out b)) continue;
                Vec3 pa = new Vec3(a.X, a.Y, a.Z);
                Vec3 pb = new Vec3(b.X, b.Y, b.Z);
                // A frame is in the zone when the nearest point of its segment lies within the
                // radius of the chosen point.
                if (DistToSeg(point, pa, pb) > radius) continue;
                frames.Add(frame.Index);
                joints.Add(frame.StartJoint);
                joints.Add(frame.EndJoint);
                result.Removed.Add(frame.Index);
            }
            frames.Sort();
            frames.Reverse();

            IAMSShellQueryApi queries = api;
            if (queries != null)
            {
                foreach (ShellData shell in queries.GetShellList())
                {
                    // Shells with fewer than three joints, or with any joint missing from the
                    // list, cannot form a polygon and are skipped.
                    if (shell == null || shell.Joints == null || shell.Joints.Count < 3) continue;
                    List<Vec3> ring = new List<Vec3>(shell.Joints.Count);
                    bool missing = false;
                    for (int i = 0; i < shell.Joints.Count; i++)
                    {
                        JointData j;
                        if (!positions.TryGetValue(shell.Joints[i], out j)) { missing = true; break; }
                        ring.Add(new Vec3(j.X, j.Y, j.Z));
                    }
                    if (missing || DistToPolygon(point, ring) > radius) continue;
                    shells.Add(shell.Index);
                    // Shells are stored negated so that frames and shells share one key space;
                    // shell 5 becomes -5.
                    result.Removed.Add(-shell.Index);
                    for (int i = 0; i < shell.Joints.Count; i++) joints.Add(shell.Joints[i]);
                }
            }
            shells.Sort();
            shells.Reverse();

            result.RemovedFrames = frames.Count;
            result.RemovedShells = shells.Count;
            // No removal means nothing to simulate, and the false return stops Run before any
            // snapshot is taken.
            if (frames.Count == 0 && shells.Count == 0) { result.Detail = "EMPTY"; return false; }

            // The watched joints are the joints of removed members plus every joint within twice
            // the radius by full 3D distance. With radius 3, a joint 5.9 away is watched and one
            // 6.1 away is not.
            double zone = radius * 2.0;
            foreach (KeyValuePair<int, JointData> pair in positions)
            {
                JointData j = pair.Value;
                if ((new Vec3(j.X, j.Y, j.Z) - point).Length <= zone) joints.Add(j.Index);
            }
            return true;
        }

        // ------------------------------------------------------------------ cascade

        private static void Cascade(AMSAPI api, IAMSAnalysisApi analysis, IAMSResultsApi2 resultsApi, StayResult result,
            Vec3 point, double radius, double live, double ratioLimit, HashSet<int> watchJoints, int deadPattern)
        {
            // The catalog is built from the intact model before anything is deleted, so the weight
            // and position of every member removed later remain known.
            Catalog cat = BuildCatalog(api);
            // Both maps start as the identity from key to current host index. Remap shifts them as
            // deletions renumber the host's lists, and a value of 0 marks a deleted member.
            Dictionary<int, int> frameMap = new Dictionary<int, int>();
            Dictionary<int, int> shellMap = new Dictionary<int, int>();
            foreach (FrameData f in api.GetFrameList()) if (f != null) frameMap[f.Index] = f.Index;
            IAMSShellQueryApi queries = api;
            if (queries != null) foreach (ShellData s in queries.GetShellList()) if (s != null) shellMap[s.Index] = s.Index;

            // batch starts as the initially removed keys and grows with each round's failures.
            // done stops a member's weight from being passed down twice, and RemoveLost uses lost
            // to stop a member from being deleted twice. dropped holds the weight each member has
            // received so far.
            HashSet<int> batch = new HashSet<int>(result.Removed);
            HashSet<int> done = new HashSet<int>();
            HashSet<int> lost = new HashSet<int>();
            Dictionary<int, double> dropped = new Dictionary<int, double>();
            HashSet<int> everLoaded = new HashSet<int>();

            // There are at most five rounds; the loop ends early on a global verdict or when a
            // round adds no new failure.
            for (int round = 1; round <= 5; round++)
            {
                result.Rounds = round;

                // 1. This round's removal adds its own weight onto what is already in the air.
                Dictionary<int, double> extra = new Dictionary<int, double>();
                foreach (int key in batch)
                {
                    if (done.Contains(key)) continue;
                    Mem me;
                    if (!cat.ById.TryGetValue(key, out me)) { done.Add(key); continue; }
                    // The id returned by Bearing.Find is taken as the member this piece lands on,
                    // and 0 counts as none.
                    int onto = Bearing.Find(cat.Bodies, me.Body, batch);
                    // The weight passed on includes what the member itself received, so debris
                    // accumulates down a chain: a 4000 member that carried 6000 passes 10000
                    // onward once it is in the batch.
                    double weight = me.Weight + Dict(dropped, key);
                    // Weights of 1.0 or less and targets outside the catalog pass nothing on, but
                    // the member is still marked done.
                    if (onto != 0 && weight > 1.0 && cat.ById.ContainsKey(onto))
                    {
                        Add(extra, onto, weight);
                        Add(dropped, onto, weight);
                        everLoaded.Add(onto);
                    }
                    done.Add(key);
                }

                // 2. The fallen weight is added as debris load.
                ApplyDebris(api, extra, frameMap, shellMap, deadPattern, cat);

                // 3. The pieces are gone, so the structure is recalculated without them.
                RemoveLost(batch, lost, frameMap, shellMap);
                // A failed solve ends the cascade with the verdict Solve set; the loaded count and
                // the failure counts are still filled in.
                if (!Solve(analysis, result, round == 1)) { result.LoadedMembers = everLoaded.Count; CountFailed(result); return; }

                // 4. Judge the members around the zone under the gravity cases.
                List<CaseScale> cases = GravityCases(api, live, result);
                // Without a usable gravity case nothing can be judged, so the run ends as an Error
                // with "NOLOAD".
                if (cases.Count == 0) { result.Detail = "NOLOAD"; result.Verdict = StayVerdict.Error; result.LoadedMembers = everLoaded.Count; return; }

                int found = result.Failed.Count;
                Judge(api, resultsApi, cases, watchJoints, cat, frameMap, shellMap, batch, everLoaded, ratioLimit, point, radius, result);

                if (result.Verdict == StayVerdict.Global) break;
                // Equal means nothing new failed, so the loop would find nothing new next round.
                if (result.Failed.Count == found) break;
                // Newly failed members join the batch, so the next round drops their weight and
                // deletes them.
                foreach (int key in result.Failed) batch.Add(key);
            }
            result.LoadedMembers = everLoaded.Count;
            CountFailed(result);
        }

        /// <summary>
        /// Returns true only for a completed run whose results are current. A Failed run whose
        /// message lacks "pre-analysis" is taken as the damaged structure not solving and gives a
        /// Local verdict, with Detail "SOLVER" set only in the first round. Any other outcome,
        /// including a null run, gives Error with the host's message or a default.
        /// </summary>
        private static bool Solve(IAMSAnalysisApi analysis, StayResult result, bool first)
        {
            AnalysisRunResult run = analysis.RunAnalysis(null, default(System.Threading.CancellationToken));
            // AlreadyCurrent gets one retry after clearing the analysis; a second one ends
            // as an error.
            if (run != null && run.Status == AnalysisRunStatus.AlreadyCurrent)
            {
                analysis.InvalidateAnalysis();
                run = analysis.RunAnalysis(null, default(System.Threading.CancellationToken));
            }
            if (run != null && run.Status == AnalysisRunStatus.Completed && run.ResultsCurrent) return true;

            string message = run != null ? run.Message : "";
            if (run != null && run.Status == AnalysisRunStatus.Failed &&
                (message == null || message.IndexOf("pre-analysis", StringComparison.OrdinalIgnoreCase) < 0))
            {
                result.Verdict = StayVerdict.Local; result.FallAbove = false;
                if (first) { result.Detail = "SOLVER"; result.LoadName = ""; }
                return false;
            }
            result.Verdict = StayVerdict.Error;
            result.Detail = string.IsNullOrEmpty(message) ? "Analysis did not finish." : message;
            return false;
        }

        private static void Judge(AMSAPI api, IAMSResultsApi2 resultsApi, List<CaseScale> cases, HashSet<int> watchJoints,
            Catalog cat, Dictionary<int, int> frameMap, Dictionary<int, int> shellMap, HashSet<int> lost,
            HashSet<int> loaded, double ratioLimit, Vec3 point, double radius, StayResult result)
        {
            // Each watched joint's combined vertical movement updates MaxDrop. fell is set when a
            // joint beyond DropLimit lies more than radius + 0.5 from the point in plan and more
            // than 3.0 above it.
            double maxDrop = 0;
            bool fell = false;
            foreach (int joint in watchJoints)
            {
                double drop = Math.Abs(CombinedUz(resultsApi, joint, cases));
                if (drop > maxDrop) maxDrop = drop;
                JointData data = new JointData();
                if (drop > result.DropLimit && api.TryGetJointData(joint, out data))
                {
                    double dx = data.X - point.X, dy = data.Y - point.Y;
                    if (Math.Sqrt(dx * dx + dy * dy) > radius + 0.5 && data.Z > point.Z + 3.0) fell = true;
                }
            }
            result.MaxDrop = maxDrop;

            // Footprint of the removed members.
            double minX, maxX, minY, maxY, topZ;
            // The lost set here is the cascade's batch, so the footprint covers every member
            // removed or failed so far.
            Footprint(cat, lost, out minX, out maxX, out minY, out maxY, out topZ);

            // worst starts at -1, so MaxRatio stays -1 when no member could be checked.
            double worst = -1;
            Dictionary<int, SectionInfo> sections = new Dictionary<int, SectionInfo>();
            foreach (SectionInfo s in api.GetSectionList()) if (s != null) sections[s.Index] = s;
            Dictionary<int, MaterialInfo> materials = new Dictionary<int, MaterialInfo>();
            IAMSSectionEditApi sectionEdit = api;
            if (sectionEdit != null) foreach (MaterialInfo m in sectionEdit.GetMaterials()) if (m != null) materials[m.Index] = m;
            IAMSSectionApi profiles = api;

            foreach (FrameData frame in api.GetFrameList())
            {
                if (frame == null) continue;
                // Frames are judged under their original key, found by searching frameMap for the
                // current index; members without a key or already lost are skipped.
                int key = Reverse(frameMap, frame.Index);
                if (key == 0 || lost.Contains(key)) continue;
                bool hasLoad = loaded.Contains(key);
                bool hasWatch = watchJoints.Contains(frame.StartJoint) || watchJoints.Contains(frame.EndJoint);
                Mem me;
                cat.ById.TryGetValue(key, out me);
                bool under = me != null && Under(me, minX, maxX, minY, maxY, topZ);
                // A frame is judged only when it received debris, touches a watched joint, or sits
                // under the footprint.
                if (!hasLoad && !hasWatch && !under) continue;

                SectionInfo section;
                if (!sections.TryGetValue(frame.Section, out section) || section == null) continue;
                MaterialInfo material;
                materials.TryGetValue(section.MaterialIndex, out material);
                double ratio = Interaction(resultsApi, profiles, frame, section, material, cases);
                if (ratio > worst) worst = ratio;

                // A member fails on stress when its ratio was computed (not -1) and exceeds the
                // limit; it fails on drag when it took debris and one of its joints dropped more
                // than DropLimit. With limit 1.0, a ratio of 1.3 fails and a ratio of -1 never
                // fails on stress.
                bool stress = ratio >= 0 && ratio > ratioLimit;
                bool drag = hasLoad && JointDrop(resultsApi, me, cases) > result.DropLimit;
                if (stress || drag) result.Failed.Add(key);
            }

            IAMSShellResultsApi shellResults = api;
            IAMSShellQueryApi queryApi = api;
            if (queryApi != null)
            {
                foreach (ShellData shell in queryApi.GetShellList())
                {
                    if (shell == null) continue;
                    // The negated original index gives the same key the catalog uses for this
                    // shell.
                    int key = -Reverse(shellMap, shell.Index);
                    if (key == 0 || lost.Contains(key)) continue;
                    bool hasLoad = loaded.Contains(key);
                    Mem me;
                    if (!cat.ById.TryGetValue(key, out me)) continue;
                    bool hasWatch = JointWatched(me, watchJoints);
                    // Shells are judged only when loaded or touching a watched joint; the
                    // footprint test is not applied to them.
                    if (!hasLoad && !hasWatch) continue;

                    double ratio = -1;
                    // A stress ratio is computed only for shells that received debris.
                    if (hasLoad && shellResults != null) ratio = ShellRatio(shellResults, shell.Index, me, cases);
                    if (ratio > worst) worst = ratio;
                    bool stress = ratio >= 0 && ratio > ratioLimit;
                    bool drag = hasLoad && JointDrop(resultsApi, me, cases) > result.DropLimit;
                    if (stress || drag) result.Failed.Add(key);
                }
            }
            result.MaxRatio = worst;
            CountFailed(result);

            // Verdicts take precedence in order: Global when a high joint fell, else Local when
            // any drop exceeds the limit or any member has failed in this or an earlier round,
            // else Stands.
            if (fell) { result.Verdict = StayVerdict.Global; result.FallAbove = true; return; }
            if (maxDrop > result.DropLimit || result.Failed.Count > 0) { result.Verdict = StayVerdict.Local; result.FallAbove = false; return; }
            result.Verdict = StayVerdict.Stands; result.FallAbove = false;
        }

        // The fallen weight becomes a uniform load on the member it lands on.
        private static void ApplyDebris(AMSAPI api, Dictionary<int, double> batch, Dictionary<int, int> frameMap,
            Dictionary<int, int> shellMap, int pattern, Catalog cat)
        {
            IAMSLoadsApi loads = api;
            // A pattern below 1 means DeadPattern found no dead pattern, so no debris is applied.
            if (loads == null || pattern < 1 || batch.Count == 0) return;
            foreach (KeyValuePair<int, double> pair in batch)
            {
                Mem me;
                if (!cat.ById.TryGetValue(pair.Key, out me) || pair.Value < 1.0) continue;
                // Negative keys are shells and receive the weight divided by 1000 and by the area:
                // 12000 on an area of 20 gives 0.6. Frames receive the weight over the length:
                // 12000 over a length of 4 gives 3000. Areas and lengths below 0.05 are raised to
                // 0.05 so that tiny members do not get huge loads.
                if (me.Body != null && pair.Key < 0)
                {
                    int current;
                    // The map lookup converts the key to the current host index and skips deleted
                    // members.
                    if (!shellMap.TryGetValue(-pair.Key, out current) || current < 1) continue;
                    double area = me.Area > 0.05 ? me.Area : 0.05;
                    loads.AddShellUniformLoad(current, pattern, pair.Value / 1000.0 / area, ShellLoadDirectionKind.Gravity);
                }
                else
                {
                    int current;
                    if (!frameMap.TryGetValue(pair.Key, out current) || current < 1) continue;
                    double length = me.Length > 0.05 ? me.Length : 0.05;
                    loads.AddFrameUniformLoad(current, pattern, pair.Value / length, ShellLoadDirectionKind.Gravity);
                }
            }
        }

        /// <summary>
        /// The first set holds the keys to delete and the second holds those already deleted; each
        /// key is deleted at most once across all rounds.
        /// </summary>
        private static void RemoveLost(HashSet<int> lost, HashSet<int> already, Dictionary<int, int> frameMap, Dictionary<int, int> shellMap)
        {
            List<int> shells = new List<int>();
            List<int> frames = new List<int>();
            foreach (int key in lost)
            {
                if (!already.Add(key)) continue;
                int current;
                if (key < 0) { if (shellMap.TryGetValue(-key, out current) && current > 0) shells.Add(current); }
                else if (frameMap.TryGetValue(key, out current) && current > 0) frames.Add(current);
            }
            // Deleting the highest current index first leaves the lower indices still waiting in
            // the list unchanged. Remap then shifts both maps, and shells are deleted before
            // frames.
            shells.Sort(); shells.Reverse();
            frames.Sort(); frames.Reverse();
            for (int i = 0; i < shells.Count; i++) { MIBEZO.Core.Model.StructuralModelMutationService.RemoveShell(shells[i]); Remap(shellMap, shells[i]); }
            for (int i = 0; i < frames.Count; i++) { MIBEZO.Core.Model.StructuralModelMutationService.RemoveFrame(frames[i]); Remap(frameMap, frames[i]); }
        }

        /// <summary>
        /// Values above the removed index move down by one and the removed one becomes 0: values 1,
        /// 2, 3, 4 with 2 removed become 1, 0, 2, 3.
        /// </summary>
        private static void Remap(Dictionary<int, int> map, int removedCurrent)
        {
            List<int> keys = new List<int>(map.Keys);
            for (int i = 0; i < keys.Count; i++)
            {
                int key = keys[i];
                int value = map[key];
                if (value == removedCurrent) map[key] = 0;
                else if (value > removedCurrent) map[key] = value - 1;
            }
        }

        /// <summary>
        /// Picks the dead-type pattern, whose type contains "Dead" or which has self weight without
        /// "Live", with the largest SelfWeight; seismic and settlement types are skipped and ties
        /// keep the earlier pattern. best starts at -1, so a Dead pattern with zero self weight
        /// still qualifies. Returns 0 and an empty name when none does.
        /// </summary>
        private static int DeadPattern(AMSAPI api, out string name)
        {
            name = "";
            int index = 0;
            double best = -1;
            foreach (LoadPatternInfo pattern in api.GetLoadPatterns())
            {
                if (pattern == null || string.IsNullOrEmpty(pattern.Name)) continue;
                string type = pattern.Type ?? "";
                if (type.IndexOf("Seismic", StringComparison.OrdinalIgnoreCase) >= 0) continue;
                if (type.IndexOf("Settlement", StringComparison.OrdinalIgnoreCase) >= 0) continue;
                bool live = type.IndexOf("Live", StringComparison.OrdinalIgnoreCase) >= 0;
                bool dead = type.IndexOf("Dead", StringComparison.OrdinalIgnoreCase) >= 0
                    || (pattern.SelfWeight > 0 && !live);
                if (!dead || pattern.SelfWeight <= best) continue;
                best = pattern.SelfWeight;
                index = pattern.Index;
                name = pattern.Name;
            }
            return index;
        }

        // ------------------------------------------------------------------ catalog

        private sealed class Mem
        {
            /// <summary>
            /// Id uses the shared key: the frame index, or the negated shell index.
            /// </summary>
            public int Id;
            /// <summary>
            /// Weight is area × length or area × thickness, times Gamma; it is 0 when the area or
            /// the length is missing.
            /// </summary>
            public double Weight;
            public double Area;       // section area of a frame, surface area of a shell
            /// <summary>
            /// Length is the frame length for frames and the largest plan span for shells.
            /// </summary>
            public double Length;
            /// <summary>
            /// Thickness is 0 for frames and the shell thickness, with a fallback of 0.2, for
            /// shells.
            /// </summary>
            public double Thickness;
            public double Fc;
            public double Fy;
            public bool Steel;
            public int[] Joints;      // its joints
            public BearingBody Body;  // where it lies
        }

        private sealed class Catalog
        {
            /// <summary>
            /// ById and Bodies hold the same BearingBody objects, one per catalogued member.
            /// </summary>
            public readonly Dictionary<int, Mem> ById = new Dictionary<int, Mem>();
            public readonly List<BearingBody> Bodies = new List<BearingBody>();
        }

        private static Catalog BuildCatalog(AMSAPI api)
        {
            Catalog cat = new Catalog();
            Dictionary<int, JointData> joints = new Dictionary<int, JointData>();
            foreach (JointData j in api.GetJointList()) if (j != null) joints[j.Index] = j;

            Dictionary<int, SectionInfo> sections = new Dictionary<int, SectionInfo>();
            foreach (SectionInfo s in api.GetSectionList()) if (s != null) sections[s.Index] = s;
            Dictionary<int, MaterialInfo> materials = new Dictionary<int, MaterialInfo>();
            IAMSSectionEditApi sectionEdit = api;
            if (sectionEdit != null) foreach (MaterialInfo m in sectionEdit.GetMaterials()) if (m != null) materials[m.Index] = m;
            Dictionary<int, ShellSectionInfo> slabs = new Dictionary<int, ShellSectionInfo>();
            Dictionary<int, ShellSectionInfo> walls = new Dictionary<int, ShellSectionInfo>();
            IAMSModelingApi modeling = api;
            if (modeling != null)
            {
                foreach (ShellSectionInfo s in modeling.GetSlabSections()) if (s != null) slabs[s.Index] = s;
                foreach (ShellSectionInfo s in modeling.GetWallSections()) if (s != null) walls[s.Index] = s;
            }

            foreach (FrameData frame in api.GetFrameList())
            {
                if (frame == null) continue;
                JointData a, b;
                if (!joints.TryGetValue(frame.StartJoint, out a) || !joints.TryGetValue(frame.EndJoint, out b)) continue;
                Vec3 pa = new Vec3(a.X, a.Y, a.Z), pb = new Vec3(b.X, b.Y, b.Z);
                // frame.Length is used when it exceeds 0.01; otherwise the distance between the
                // end joints is used.
                double length = frame.Length > 0.01 ? frame.Length : (pb - pa).Length;
                SectionInfo section;
                sections.TryGetValue(frame.Section, out section);
                MaterialInfo material = null;
                if (section != null) materials.TryGetValue(section.MaterialIndex, out material);
                double area = section != null ? section.Area : 0.0;
                double gamma = Gamma(material);
                // The samples are the two ends and then the midpoint; Under relies on the midpoint
                // being last.
                List<Vec3> samples = new List<Vec3> { pa, pb, (pa + pb) * 0.5 };
                BearingBody body = new BearingBody
                {
                    Id = frame.Index,
                    BotZ = Math.Min(pa.Z, pb.Z), TopZ = Math.Max(pa.Z, pb.Z),
                    P0 = pa, P1 = pb, Samples = samples,
                    Flat = Math.Abs(pb.Z - pa.Z) < 0.8
                };
                // MidZ is set after the initializer because it depends on BotZ and TopZ.
                body.MidZ = (body.BotZ + body.TopZ) * 0.5;
                Mem rec = new Mem
                {
                    Id = frame.Index,
                    Weight = area > 0 && length > 0 ? area * length * gamma : 0,
                    Area = area,
                    Length = length,
                    Thickness = 0,
                    Fc = material != null ? material.Fc : 0,
                    Fy = material != null ? material.Fy : 0,
                    Steel = material != null && material.IsSteel,
                    Joints = new int[] { frame.StartJoint, frame.EndJoint },
                    Body = body
                };
                cat.ById[rec.Id] = rec;
                cat.Bodies.Add(body);
            }

            IAMSShellQueryApi queries = api;
            if (queries == null) return cat;
            foreach (ShellData shell in queries.GetShellList())
            {
                if (shell == null || shell.Joints == null || shell.Joints.Count < 3) continue;
                List<Vec3> ring = new List<Vec3>(shell.Joints.Count);
                List<int> ids = new List<int>(shell.Joints.Count);
                bool missing = false;
                for (int i = 0; i < shell.Joints.Count; i++)
                {
                    JointData j;
                    if (!joints.TryGetValue(shell.Joints[i], out j)) { missing = true; break; }
                    ring.Add(new Vec3(j.X, j.Y, j.Z));
                    ids.Add(shell.Joints[i]);
                }
                if (missing) continue;

                ShellSectionInfo section = null;
                if (shell.Kind == ShellKind.Wall) walls.TryGetValue(shell.SectionId, out section);
                else slabs.TryGetValue(shell.SectionId, out section);
                // The thickness falls back to 0.2 when there is no section or its thickness is
                // 0.01 or less.
                double t = section != null && section.Thickness > 0.01 ? section.Thickness : 0.2;
                MaterialInfo material = null;
                if (section != null) materials.TryGetValue(section.MaterialIndex, out material);

                double minZ = ring[0].Z, maxZ = ring[0].Z;
                Vec3 centroid = Vec3.Zero;
                for (int i = 0; i < ring.Count; i++)
                {
                    if (ring[i].Z < minZ) minZ = ring[i].Z;
                    if (ring[i].Z > maxZ) maxZ = ring[i].Z;
                    centroid += ring[i];
                }
                // Flat shells are given a vertical extent equal to their thickness, centred on
                // their plane: at z 3.0 with t 0.2 the body spans 2.9 to 3.1.
                bool flat = maxZ - minZ < 0.8;
                if (flat) { minZ -= t * 0.5; maxZ += t * 0.5; }
                double area = Polygons.Area(ring);
                double gamma = Gamma(material);

                // The span across a shell is largest between its two farthest joints in plan.
                Vec3 span0 = ring[0];
                Vec3 span1 = ring[1];
                double spanSq = 0;
                // Pairs are compared by squared plan distance only, so a difference in height does
                // not lengthen the span.
                for (int i = 0; i < ring.Count; i++)
                    for (int j = i + 1; j < ring.Count; j++)
                    {
                        double dx = ring[i].X - ring[j].X, dy = ring[i].Y - ring[j].Y;
                        double d = dx * dx + dy * dy;
                        if (d <= spanSq) continue;
                        spanSq = d;
                        span0 = ring[i];
                        span1 = ring[j];
                    }

                // The samples are the corners and the centroid.
                List<Vec3> samples = new List<Vec3>(ring); samples.Add(centroid * (1.0 / ring.Count));
                BearingBody body = new BearingBody
                {
                    Id = -shell.Index,
                    BotZ = minZ, TopZ = maxZ, MidZ = (minZ + maxZ) * 0.5,
                    Flat = flat,
                    P0 = span0, P1 = span1,
                    Samples = samples,
                    Poly = flat ? ring : null
                };
                Mem rec = new Mem
                {
                    Id = -shell.Index,
                    Weight = area > 0 ? area * t * gamma : 0,
                    Area = area,
                    Length = Math.Sqrt(spanSq),
                    Thickness = t,
                    Fc = material != null ? material.Fc : 0,
                    Fy = material != null ? material.Fy : 0,
                    Steel = material != null && material.IsSteel,
                    Joints = ids.ToArray(),
                    Body = body
                };
                cat.ById[rec.Id] = rec;
                cat.Bodies.Add(body);
            }
            return cat;
        }

        /// <summary>
        /// UnitWeight above 1 is scaled by 1000; otherwise Density above 1 is multiplied by 9.81;
        /// otherwise a fixed fallback is chosen by IsSteel, and a null material gets 25000.
        /// UnitWeight 24 gives 24000 and Density 7850 gives 77008.5.
        /// </summary>
        private static double Gamma(MaterialInfo material)
        {
            if (material != null && material.UnitWeight > 1.0) return material.UnitWeight * 1000.0;
            if (material != null && material.Density > 1.0) return material.Density * 9.81;
            return material != null && material.IsSteel ? 77000.0 : 25000.0;
        }

        // ------------------------------------------------------------------ judging

        // The bounding box of the removed members.
        private static void Footprint(Catalog cat, HashSet<int> lost, out double minX, out double maxX, out double minY, out double maxY, out double topZ)
        {
            minX = minY = double.MaxValue;
            maxX = maxY = double.MinValue;
            topZ = double.NegativeInfinity;
            foreach (int id in lost)
            {
                Mem m;
                // Members without a catalog entry or samples do not widen the box.
                if (!cat.ById.TryGetValue(id, out m) || m.Body == null || m.Body.Samples == null) continue;
                if (m.Body.TopZ > topZ) topZ = m.Body.TopZ;
                for (int k = 0; k < m.Body.Samples.Count; k++)
                {
                    Vec3 p = m.Body.Samples[k];
                    if (p.X < minX) minX = p.X;
                    if (p.X > maxX) maxX = p.X;
                    if (p.Y < minY) minY = p.Y;
                    if (p.Y > maxY) maxY = p.Y;
                }
            }
            // When nothing contributed, the box and topZ collapse to zero.
            if (minX > maxX) { minX = maxX = minY = maxY = 0; topZ = 0; }
        }

        /// <summary>
        /// The last sample, the frame midpoint or shell centroid, must lie inside the footprint
        /// grown by 1.5 on each side, and the body's MidZ must not be more than 0.25 above the
        /// highest removed member.
        /// </summary>
        private static bool Under(Mem mem, double minX, double maxX, double minY, double maxY, double topZ)
        {
            if (mem.Body == null || mem.Body.Samples == null || mem.Body.Samples.Count == 0) return false;
            Vec3 p = mem.Body.Samples[mem.Body.Samples.Count - 1];
            if (p.X < minX - 1.5 || p.X > maxX + 1.5 || p.Y < minY - 1.5 || p.Y > maxY + 1.5) return false;
            return mem.Body.MidZ <= topZ + 0.25;
        }

        private static bool JointWatched(Mem mem, HashSet<int> watch)
        {
            if (mem.Joints == null) return false;
            for (int i = 0; i < mem.Joints.Length; i++) if (watch.Contains(mem.Joints[i])) return true;
            return false;
        }

        /// <summary>
        /// Returns the largest absolute combined vertical movement over the member's joints, or 0
        /// for a null member or joint list.
        /// </summary>
        private static double JointDrop(IAMSResultsApi2 results, Mem mem, List<CaseScale> cases)
        {
            if (mem == null || mem.Joints == null) return 0;
            double worst = 0;
            for (int i = 0; i < mem.Joints.Length; i++)
            {
                double v = Math.Abs(CombinedUz(results, mem.Joints[i], cases));
                if (v > worst) worst = v;
            }
            return worst;
        }

        private static double ShellRatio(IAMSShellResultsApi results, int shellIndex, Mem mem, List<CaseScale> cases)
        {
            // Capacities per unit width come from the thickness and the Fc or Fy value. The method
            // returns -1 when the thickness is below 0.02, no strength value exceeds 1, or a
            // capacity is below 1.
            if (results == null || mem == null || mem.Thickness < 0.02) return -1;
            double axial; double moment;
            if (mem.Fc > 1 && !mem.Steel) { axial = 0.35 * mem.Fc * mem.Thickness; moment = 0.12 * mem.Fc * mem.Thickness * mem.Thickness; }
            else if (mem.Fy > 1) { axial = 0.5 * mem.Fy * mem.Thickness; moment = mem.Fy * mem.Thickness * mem.Thickness / 6.0; }
            else return -1;
            if (axial < 1 || moment < 1) return -1;

            Dictionary<int, double> pAbs = new Dictionary<int, double>();
            Dictionary<int, double> mAbs = new Dictionary<int, double>();
            try
            {
                for (int c = 0; c < cases.Count; c++)
                {
                    IReadOnlyList<ShellElementForces> forces = results.GetShellForces(shellIndex, cases[c].Name, false);
                    if (forces == null) continue;
                    // At most 24 force entries per shell are read, and the same entry index is
                    // summed across cases.
                    int n = forces.Count > 24 ? 24 : forces.Count;
                    double scale = cases[c].Scale;
                    for (int i = 0; i < n; i++)
                    {
                        ShellElementForces f = forces[i];
                        if (f == null || f.Center == null) continue;
                        // Each case adds its scale times the largest force or moment magnitude, so
                        // these sums are envelopes of magnitudes rather than signed values.
                        pAbs[i] = Dict(pAbs, i) + scale * ShellAbs(f.Center, false);
                        mAbs[i] = Dict(mAbs, i) + scale * ShellAbs(f.Center, true);
                    }
                }
            }
            catch (ShellResultsException) { return -1; }
            catch (Exception) { return -1; }

            double worst = -1;
            foreach (KeyValuePair<int, double> kv in pAbs)
            {
                double mm;
                mAbs.TryGetValue(kv.Key, out mm);
                // For example, an axial sum of 300 against a capacity of 1000 and a moment sum of
                // 50 against 100 give 0.3 + 0.5 = 0.8.
                double ratio = Math.Abs(kv.Value) / axial + Math.Abs(mm) / moment;
                if (ratio > worst) worst = ratio;
            }
            return worst;
        }

        /// <summary>
        /// Takes the largest magnitude of the 11 and 22 components over Max and Min: F11 -40 and
        /// F22 10 on Max with 25 and -5 on Min give 40.
        /// </summary>
        private static double ShellAbs(ShellForceRange range, bool moment)
        {
            double v = 0;
            Take(range.Max, moment, ref v);
            Take(range.Min, moment, ref v);
            return v;
        }

        private static void Take(ShellForceValues values, bool moment, ref double v)
        {
            if (values == null) return;
            double a = Math.Abs(moment ? values.M11 : values.F11);
            double b = Math.Abs(moment ? values.M22 : values.F22);
            if (a > v) v = a;
            if (b > v) v = b;
        }

        /// <summary>
        /// A linear search returns the first key whose current index matches, or 0 when none does.
        /// </summary>
        private static int Reverse(Dictionary<int, int> map, int current)
        {
            foreach (KeyValuePair<int, int> kv in map) if (kv.Value == current) return kv.Key;
            return 0;
        }

        /// <summary>
        /// A missing key reads as 0.
        /// </summary>
        private static double Dict(Dictionary<int, double> map, int key) { double v; return map.TryGetValue(key, out v) ? v : 0; }

        private static void Add(Dictionary<int, double> map, int key, double value) { map[key] = Dict(map, key) + value; }

        private static void CountFailed(StayResult result)
        {
            int frames = 0, shells = 0;
            // Negative keys count as shells and the others as frames.
            foreach (int key in result.Failed) { if (key < 0) shells++; else frames++; }
            result.FailedFrames = frames;
            result.FailedShells = shells;
        }

        // Demand over capacity, summed for the axial force and both bending moments.
        // -1 means the member could not be checked.
        private static double Interaction(IAMSResultsApi2 results, IAMSSectionApi profiles, FrameData frame,
            SectionInfo section, MaterialInfo material, List<CaseScale> cases)
        {
            // Returns -1 when there is no material, neither strength exceeds 1, the area is below
            // 1e-8, or the axial capacity is below 1.
            if (material == null) return -1;
            // The host gives strengths in MPa, the unit it stores them in, while the forces
            // come in N and N·m; they are turned into N/m² here.
            double fy = material.Fy * 1e6;
            double fc = material.Fc * 1e6;
            if (fy <= 1.0 && fc <= 1.0) return -1;
            double ax = section.Area;
            if (ax < 1e-8) return -1;
            double flanges = 0;
            double depth = 0;
            SectionProfileInfo profile;
            if (profiles != null && profiles.TryGetSectionProfile(section.Index, out profile) && profile != null)
            {
                // The profile depth is used, or the outer diameter when the depth is not positive;
                // the width falls back the same way.
                depth = profile.Depth > 0 ? profile.Depth : profile.OuterDiameter;
                flanges = profile.Width > 0 ? profile.Width : profile.OuterDiameter;
            }
            // Without profile data the section is treated as square: an area of 0.09 gives a depth
            // and width of 0.3.
            if (depth <= 0) depth = Math.Sqrt(ax);
            if (flanges <= 0) flanges = depth;

            double pLimit; double sLimit; double weak;
            // The Fc branch is taken when Fc exists and the material is not steel or has no Fy;
            // every other case uses Fy with bending capacities from I22 and I33 over half the
            // width and half the depth.
            if (fc > 1.0 && (!material.IsSteel || fy <= 1.0))
            {
                pLimit = 0.35 * fc * ax;
                weak = 0.12 * fc * flanges * depth * depth;
                sLimit = 0.12 * fc * depth * flanges * flanges;
            }
            else
            {
                pLimit = 0.5 * fy * ax;
                double weakArm = flanges * 0.5;
                double strongArm = depth * 0.5;
                sLimit = weakArm > 1e-6 ? fy * section.I22 / weakArm : 0;
                weak = strongArm > 1e-6 ? fy * section.I33 / strongArm : 0;
            }
            if (pLimit < 1.0) return -1;

            double pMax; double m2; double m3;
            CombinedForces(results, frame.Index, cases, out pMax, out m2, out m3);
            // Moment terms are added only when their capacity exceeds 1, so an unknown capacity
            // does not divide by zero.
            double ratio = Math.Abs(pMax) / pLimit;
            if (sLimit > 1.0) ratio += Math.Abs(m2) / sLimit;
            if (weak > 1.0) ratio += Math.Abs(m3) / weak;
            return ratio;
        }

        // Each station is summed over the cases, then the largest magnitude of each force is kept.
        private static void CombinedForces(IAMSResultsApi2 results, int frame, List<CaseScale> cases, out double p, out double m2, out double m3)
        {
            p = 0;
            m2 = 0;
            m3 = 0;
            // n is fixed by the first case that returns forces; later cases add only to the first
            // min(n, count) stations.
            int n = -1;
            List<double> ps = new List<double>();
            List<double> m2s = new List<double>();
            List<double> m3s = new List<double>();
            IReadOnlyList<FrameForceRange> ranges = null;
            for (int c = 0; c < cases.Count; c++)
            {
                if (!results.TryGetFrameForces(frame, cases[c].Name, out ranges) || ranges == null || ranges.Count == 0) continue;
                if (n < 0) { n = ranges.Count; for (int i = 0; i < n; i++) { ps.Add(0); m2s.Add(0); m3s.Add(0); } }
                int m = Math.Min(n, ranges.Count);
                double scale = cases[c].Scale;
                for (int i = 0; i < m; i++)
                {
                    FrameForceRange r = ranges[i];
                    if (r == null) continue;
                    // LargerAbs keeps the sign of the larger magnitude: a Max of 10 and a Min of
                    // -30 give -30.
                    double a = LargerAbs(r.Max != null ? r.Max.AxialP : 0, r.Min != null ? r.Min.AxialP : 0);
                    double b = LargerAbs(r.Max != null ? r.Max.MomentM2 : 0, r.Min != null ? r.Min.MomentM2 : 0);
                    double c3 = LargerAbs(r.Max != null ? r.Max.MomentM3 : 0, r.Min != null ? r.Min.MomentM3 : 0);
                    ps[i] += scale * a;
                    m2s[i] += scale * b;
                    m3s[i] += scale * c3;
                }
            }
            // Each force is then reduced to the station with the largest summed magnitude, keeping
            // its sign.
            for (int i = 0; i < ps.Count; i++)
            {
                if (Math.Abs(ps[i]) > Math.Abs(p)) p = ps[i];
                if (Math.Abs(m2s[i]) > Math.Abs(m2)) m2 = m2s[i];
                if (Math.Abs(m3s[i]) > Math.Abs(m3)) m3 = m3s[i];
            }
        }

        private static double LargerAbs(double a, double b) { return Math.Abs(a) >= Math.Abs(b) ? a : b; }

        private static double CombinedUz(IAMSResultsApi2 results, int joint, List<CaseScale> cases)
        {
            double sum = 0;
            JointResultRange range = null;
            for (int c = 0; c < cases.Count; c++)
            {
                // Cases without joint results are skipped and add nothing.
                if (!results.TryGetJointDisplacement(joint, cases[c].Name, out range) || range == null) continue;
                double worst = 0;
                // Index 2 of Max and Min is used. Per case the one with the larger magnitude is
                // kept with its sign, scaled and summed: -0.01 at scale 1 plus -0.004 at scale 0.5
                // give -0.012.
                if (range.Max != null && range.Max.Length > 2) worst = range.Max[2];
                if (range.Min != null && range.Min.Length > 2 && Math.Abs(range.Min[2]) > Math.Abs(worst)) worst = range.Min[2];
                sum += cases[c].Scale * worst;
            }
            return sum;
        }

        // Dead patterns at full scale and live patterns at the live factor. When none is declared, every case that
        // ran is used, except seismic and settlement ones.
        private static List<CaseScale> GravityCases(AMSAPI api, double liveFactor, StayResult result)
        {
            List<CaseScale> cases = new List<CaseScale>();
            HashSet<string> ran = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Only linear static case outputs count as run.
            IReadOnlyList<OutputItemInfo> outputs = ((IAMSResultsApi2)api).GetOutputItems();
            if (outputs != null)
                for (int i = 0; i < outputs.Count; i++)
                {
                    OutputItemInfo o = outputs[i];
                    if (o == null || o.Kind != OutputItemKind.LinearStaticCase || string.IsNullOrEmpty(o.Name)) continue;
                    // Output names containing '~' are left out.
                    if (o.Name.IndexOf('~') >= 0) continue;
                    ran.Add(o.Name);
                }
            if (ran.Count == 0) return cases;   // nothing has been run

            HashSet<string> declared = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            HashSet<string> excite = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            bool typed = false;
            foreach (LoadPatternInfo p in api.GetLoadPatterns())
            {
                if (p == null || string.IsNullOrEmpty(p.Name)) continue;
                // A repeated pattern name is counted once.
                if (!declared.Add(p.Name)) continue;
                string type = p.Type ?? "";
                if (type.IndexOf("Seismic", StringComparison.OrdinalIgnoreCase) >= 0
                    || type.IndexOf("Settlement", StringComparison.OrdinalIgnoreCase) >= 0)
                { excite.Add(p.Name); continue; }
                bool live = type.IndexOf("Live", StringComparison.OrdinalIgnoreCase) >= 0;
                bool dead = type.IndexOf("Dead", StringComparison.OrdinalIgnoreCase) >= 0
                    || (p.SelfWeight > 0 && !live);
                if (!dead && !live) continue;
                double scale = dead ? 1.0 : liveFactor;
                // A live pattern is dropped when the live factor is 0.
                if (scale == 0) continue;
                // A typed pattern whose case has not run is left out, so no zero results count.
                typed = true;
                if (!ran.Contains(p.Name)) continue;
                cases.Add(new CaseScale { Name = p.Name, Scale = scale });
            }
            // The fallback to every run case applies only when no dead or live pattern was
            // declared at all; if such patterns exist but none ran, the list stays empty and
            // Cascade reports NOLOAD.
            if (cases.Count == 0 && !typed)
                foreach (string name in ran)
                    if (!excite.Contains(name)) cases.Add(new CaseScale { Name = name, Scale = 1.0 });

            if (cases.Count > 0)
            {
                result.LoadName = "";
                for (int i = 0; i < cases.Count; i++)
                {
                    if (i > 0) result.LoadName += " + ";
                    // A dead DL at scale 1 and a live LL at factor 0.5 give "1 DL + 0.5 LL".
                    result.LoadName += TrimNum(cases[i].Scale) + " " + cases[i].Name;
                }
            }
            return cases;
        }

        /// <summary>
        /// Up to two decimals, with trailing zeros dropped: 1.0 gives "1" and 0.333 gives "0.33".
        /// </summary>
        private static string TrimNum(double v) { return v.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture); }

        // ------------------------------------------------------------------ host

        private static FieldInfo ProjectPathField()
        {
            // The type is looked up in the assembly that defines AMSAPI; null is returned when the
            // type or the public static field is absent.
            Type type = typeof(AMSAPI).Assembly.GetType("MIBEZO.Myglobals");
            return type == null ? null : type.GetField("TheFileName", BindingFlags.Public | BindingFlags.Static);
        }

        private static Form FindHost()
        {
            foreach (Form form in Application.OpenForms)
            {
                if (form == null || form.IsDisposed) continue;
                // The main window is matched by its type, or by its full type name; disposed forms
                // are skipped.
                if (form is MainForm) return form;
                Type t = form.GetType();
                if (t != null && t.FullName == "MIBEZO.MainForm") return form;
            }
            return null;
        }

        // ------------------------------------------------------------------ geometry

        private static double DistToSeg(Vec3 p, Vec3 a, Vec3 b)
        {
            Vec3 ab = b - a;
            double lenSq = ab.Length2;
            // A degenerate segment shorter than 1e-6 falls back to the distance to its start.
            if (lenSq < 1e-12) return (p - a).Length;
            double t = Vec3.Dot(p - a, ab) / lenSq;
            if (t < 0) t = 0;
            // The projection is clamped to the segment: for a = (0,0,0), b = (4,0,0) and p =
            // (6,3,0), t = 24/16 = 1.5 becomes 1, and the distance is √(4 + 9) ≈ 3.61.
            if (t > 1) t = 1;
            return (p - (a + ab * t)).Length;
        }

        // Distance to the shell surface, or to its nearest edge when the point projects outside it.
        private static double DistToPolygon(Vec3 p, IList<Vec3> poly)
        {
            Vec3 origin;
            Vec3 u;
            Vec3 v;
            Vec3 normal;
            // Without a plane basis, the distance to the nearest corner is used instead.
            if (!Polygons.TryPlaneBasis(poly, out origin, out u, out v, out normal))
            {
                double near = double.MaxValue;
                for (int i = 0; i < poly.Count; i++)
                {
                    double d = (poly[i] - p).Length;
                    if (d < near) near = d;
                }
                return near;
            }

            double off = Vec3.Dot(p - origin, normal);
            // The point is projected onto the plane; when the projection lies inside the polygon,
            // the perpendicular offset is the distance.
            if (Inside(p - normal * off, poly, origin, u, v)) return Math.Abs(off);

            double edge = double.MaxValue;
            for (int i = 0; i < poly.Count; i++)
            {
                // The modulo closes the ring by pairing the last corner with the first.
                double d = DistToSeg(p, poly[i], poly[(i + 1) % poly.Count]);
                if (d < edge) edge = d;
            }
            return edge;
        }

        private static bool Inside(Vec3 point, IList<Vec3> poly, Vec3 origin, Vec3 u, Vec3 v)
        {
            double px = Vec3.Dot(point - origin, u);
            double py = Vec3.Dot(point - origin, v);
            bool inside = false;
            int j = poly.Count - 1;
            for (int i = 0; i < poly.Count; i++)
            {
                double xi = Vec3.Dot(poly[i] - origin, u), yi = Vec3.Dot(poly[i] - origin, v);
                double xj = Vec3.Dot(poly[j] - origin, u), yj = Vec3.Dot(poly[j] - origin, v);
                // Even-odd ray crossing in plane coordinates; the 1e-18 term avoids dividing by
                // zero on an edge parallel to the ray.
                if ((yi > py) != (yj > py) && px < (xj - xi) * (py - yi) / (yj - yi + 1e-18) + xi) inside = !inside;
                j = i;
            }
            return inside;
        }

        private sealed class CaseScale
        {
            /// <summary>
            /// Name is a load pattern or case name as listed among the host's output items, and
            /// Scale is its factor in the combination.
            /// </summary>
            public string Name;
            public double Scale;
        }
    }
}
