/*
 * Extends the API class with cable-check filtering, shell resultant recovery on the analysis mesh,
 * interactive point picking, survey point and add-in data editing, and footing queries. Most
 * public members do their work inside Invoke, and argument copies or checks that need no model
 * state happen before that call. Shell queries all follow one path: a results gate,
 * EnsureCaseResultsLoaded, BuildCaseSlots, output-name validation, a ShellRecoveryContext over the
 * global shell displacement array, and then an Evaluator whose Read callback supplies per-slot
 * force vectors. Survey point and add-in data edits end by setting the file-changed flag and
 * raising OnStoreModelChanged, and only the survey edits also request a redraw.
 */
using MIBEZO.Analysis;
using Microsoft.Web.WebView2.WinForms;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

using MIBEZO.Core.Model;



namespace MIBEZO
{
    public partial class AMSAPI : IAMSApi, IAMSModelingApi, IAMSSectionApi, IAMSSectionEditApi, IAMSFrameReleaseApi, IAMSShellQueryApi, IAMSGraphicsApi, IAMSResultsApi, IAMSAnalysisApi, IAMSResultsApi2, IAMSTagsApi, IAMSModelEditApi2, IAMSLoadsApi2, IAMSSectionApi2, IAMSLoadsApi3, IAMSModalApi, IAMSReportDataApi, IAMSSectionLibraryApi, IAMSSectionLibraryApi2241, IAMSSteelDesignApi, IAMSSteelDesignApi2, IAMSSteelDesignApi3, IAMSFrameNonlinearApi, IAMSCableApi, IAMSCableBatchApi, IAMSCableCheckApi, IAMSCableDefinitionApi, IAMSShellResultsApi, IAMSPointPickApi, IAMSSurveyPointApi, IAMSAddInDataApi, IAMSFoundationQueryApi, IAMSModelClearApi, IAMSLoadsApi, IAMSLoadQueryApi, IAMSFrameEditApi, IAMSReinforcementApi, IAMSArchitectureApi

    {
        /// <summary>
        /// Checks the whole model through the option-only overload and then keeps only the rows of
        /// the requested cables, in request order, recomputing MaxRatio over those rows alone.
        /// </summary>
        public CableCheckReport CheckCables(int[] cables, CableCheckOptions options)
        {
            // The cable list is validated first, so an invalid list throws before the full check
            // runs.
            Invoke(new Action(() => { CdRequireCables(cables); }));
            CableCheckReport all = CheckCables(options);
            // MaxRatio starts as NaN so that a report with no usable ratio keeps NaN rather than
            // zero; all load cases are carried over unfiltered.
            var report = new CableCheckReport { HasResults = all.HasResults, MaxRatio = double.NaN };
            report.Cases.AddRange(all.Cases);
            foreach (int cable in cables)
            {
                // Find returns the first row for the cable; a cable listed twice gets its row
                // added twice, and a cable with no row is silently dropped.
                CableCheckRow row = all.Rows.Find(r => r.Cable == cable);
                if (row == null) continue;
                report.Rows.Add(row);
                // NaN ratios never set the maximum. Example: ratios NaN, 0.8, 1.2 give NaN, then
                // 0.8, then 1.2 as MaxRatio.
                if (!double.IsNaN(row.Ratio) && (double.IsNaN(report.MaxRatio) || row.Ratio > report.MaxRatio)) report.MaxRatio = row.Ratio;
            }
            return report;
        }

        #region Shell results

        // ShellMesh/JointMesh indices are 1-based; a mesh joint id is 1..number.

        private static ShellResultsException ShellErr(ShellResultsErrorCode code, string msg)
        {
            // Central factory so every shell failure carries a ShellResultsErrorCode the caller
            // can switch on.
            return new ShellResultsException(code, msg);
        }

        /// <summary>Throwing gate: current results, a mesh, and result arrays.</summary>
        private static void RequireShellResultsCore()
        {
            // The currency test comes first, so a stale analysis reports AnalysisNotCurrent even
            // if mesh arrays still exist.
            if (!IsAnalysisCurrentCore())
                throw ShellErr(ShellResultsErrorCode.AnalysisNotCurrent,
                    "Shell results refused: the analysis is not current. Run the analysis first.");
            // The displacement array must have at least 6 entries in its first dimension and a
            // third dimension of at least JointMesh.Number; a model without meshed slabs, walls or
            // footings fails here.
            if (ShellMesh.Number <= 0 || JointMesh.Number <= 0
                || Globals.UDispAllPattern_Shell == null || Globals.UDispAllPattern_Shell.GetLength(0) < 6
                || Globals.UDispAllPattern_Shell.GetLength(2) < JointMesh.Number)
                throw ShellErr(ShellResultsErrorCode.NoShellResults,
                    "The analysis holds no shell mesh results (no meshed slab, wall or footing).");
        }

        /// <summary>Probing twin of RequireShellResultsCore — same decisions, no throw.</summary>
        private static bool HasShellResultsCore()
        {
            // Same conditions in the same order as RequireShellResultsCore; the two must be kept
            // in step so a true result here never leads to a throw there.
            return IsAnalysisCurrentCore()
                && ShellMesh.Number > 0 && JointMesh.Number > 0
                && Globals.UDispAllPattern_Shell != null && Globals.UDispAllPattern_Shell.GetLength(0) >= 6
                && Globals.UDispAllPattern_Shell.GetLength(2) >= JointMesh.Number;
        }

        public bool HasShellResults
        {
            // The result goes through the captured local r, which Invoke's delegate sets before
            // returning.
            get { bool r = false; Invoke(() => { r = HasShellResultsCore(); return r; }); return r; }
        }

        /// <summary>
        /// Builds the per-request context: element and joint counts, the displacement array, a
        /// slot-to-case map and the set of response-spectrum slots.
        /// </summary>
        private static ShellRecoveryContext NewShellContext(Dictionary<string, CaseSlots> cases)
        {
            var ctx = new ShellRecoveryContext
            {
                NElem = ShellMesh.Number,
                NJoint = JointMesh.Number,
                U = Globals.UDispAllPattern_Shell
            };
            foreach (CaseSlots cs in cases.Values)
                foreach (int slot in cs.Slots)
                {
                    // When two cases share a slot, the first case met in the dictionary's
                    // enumeration keeps the mapping; later ones are ignored.
                    if (!ctx.SlotCase.ContainsKey(slot)) ctx.SlotCase[slot] = cs.CaseIndex;
                    // Any slot of an IsRs case is recorded so the Read callbacks can refuse it
                    // with UnsupportedOutput.
                    if (cs.IsRs) ctx.RsSlots.Add(slot);
                }
            return ctx;
        }

        /// <summary>Throwing check of an output name: case, case step, load pattern or combination.</summary>
        private static void CheckShellOutputName(string name, Dictionary<string, CaseSlots> cases, Dictionary<string, CaseSlots> pats)
        {
            // Null, empty and whitespace names all end up here as UnknownOutput, which is how a
            // null output name passed by the public methods is rejected.
            if (string.IsNullOrWhiteSpace(name))
                throw ShellErr(ShellResultsErrorCode.UnknownOutput, "Output name is empty.");
            string trimmed = name.Trim();
            string baseName = trimmed;
            int tilde = trimmed.LastIndexOf('~');
            // A trailing "~n" with n >= 1 names a step of a case, so only the part before it is
            // looked up. Example: "DEAD~3" checks "DEAD", while "DEAD~0", "DEAD~x" and "~2" keep
            // the whole string as the base name.
            if (tilde > 0 && int.TryParse(trimmed.Substring(tilde + 1), out int sub) && sub >= 1)
                baseName = trimmed.Substring(0, tilde);
            if (!cases.ContainsKey(baseName) && !pats.ContainsKey(baseName) && FindCombo(baseName) == null)
                throw ShellErr(ShellResultsErrorCode.UnknownOutput,
                    "'" + name + "' is not a case, case step, load pattern or combination of the model.");
            // The tension/compression lookup uses the full trimmed name, step suffix included, and
            // only a solved entry is refused.
            var tc = FrameTcResults.Get(trimmed, true);
            if (tc != null && tc.Solved)
                throw ShellErr(ShellResultsErrorCode.UnsupportedOutput,
                    "'" + name + "' is a solved nonlinear tension/compression combination; its shell results are not superposable (not available in API 2.27).");
        }

        /// <summary>
        /// Evaluates one output name on one element into lo and hi, using a flat vector of 8 values
        /// per corner at offsets 0, 8, 16 and 24, then the centre at 32.
        /// </summary>
        private static void EvalShellElement(ShellRecoveryContext ctx, Dictionary<string, CaseSlots> cases, Dictionary<string, CaseSlots> pats,
                                             int el, string name, bool averaged, double[] lo, double[] hi)
        {
            // Scratch buffer for one joint average, reused for every corner and every slot read
            // during this evaluation.
            var tmp = new double[8];
            var ev = new Evaluator
            {
                Cases = cases,
                Patterns = pats,
                N = ShellEvalN,
                Read = delegate (int slot, double[] into)
                {
                    // The response-spectrum refusal is checked before the range check, so such a
                    // case throws instead of silently yielding no result.
                    if (ctx.RsSlots.Contains(slot))
                        throw ShellErr(ShellResultsErrorCode.UnsupportedOutput,
                            "'" + name + "' is (or contains) a response-spectrum case; shell resultants of response-spectrum cases are not available in API 2.27.");
                    // A slot outside the displacement array, or an element with no nodal forces
                    // for that slot, makes Read return false for that slot.
                    if (!SlotInRange(ctx.U, 1, slot)) return false;
                    var nodal = ctx.Nodal(el, slot);
                    if (nodal == null) return false;
                    // The whole vector is cleared first because the centre block is accumulated
                    // with += below; without this it would carry over values from the previous
                    // slot.
                    for (int k = 0; k < ShellEvalN; k++) into[k] = 0;
                    for (int c = 0; c < 4; c++)
                    {
                        if (averaged)
                        {
                            // joint average FIRST, then the gauss average below
                            if (!ctx.JointAverage(ShellMesh.JointNo[el, c + 1], slot, tmp, out _)) return false;
                            for (int k = 0; k < 8; k++) into[c * 8 + k] = tmp[k];
                        }
                        else
                        {
                            // Unaveraged corner values are the element's own nodal forces for that
                            // corner.
                            for (int k = 0; k < 8; k++) into[c * 8 + k] = nodal[c, k];
                        }
                        // The centre is the plain mean of the four corners. Example: corner F11
                        // values 4, 6, 8, 2 give a centre F11 of 5.
                        for (int k = 0; k < 8; k++) into[32 + k] += 0.25 * into[c * 8 + k];
                    }
                    return true;
                }
            };
            // A false result from Eval is reported as UnknownOutput, which also covers a
            // combination item whose slots had nothing to read.
            if (!ev.Eval(name, 0, lo, hi))
                throw ShellErr(ShellResultsErrorCode.UnknownOutput,
                    "No shell result for '" + name + "' (unknown output, or a combination item without stored results).");
        }

        /// <summary>
        /// Maps eight consecutive values, starting at offset, to named components in the fixed
        /// order used by the vectors above: offset 16 reads corner 3, offset 32 the centre.
        /// </summary>
        private static ShellForceValues ShellValues(double[] v, int offset)
        {
            return new ShellForceValues
            {
                F11 = v[offset + 0],
                F22 = v[offset + 1],
                F12 = v[offset + 2],
                M11 = v[offset + 3],
                M22 = v[offset + 4],
                M12 = v[offset + 5],
                V13 = v[offset + 6],
                V23 = v[offset + 7]
            };
        }

        /// <summary>
        /// Accepts only elements in 1..ShellMesh.Number that have at least four points, belong to a
        /// shell, and whose shell type is 1, 2 or 4 with wall properties that TryGetWallProps can
        /// supply.
        /// </summary>
        private static void RequireElement(ShellRecoveryContext ctx, int el)
        {
            if (el < 1 || el > ShellMesh.Number)
                throw ShellErr(ShellResultsErrorCode.InvalidElement, "Mesh element " + el + " must be 1.." + ShellMesh.Number + ".");
            if (ShellMesh.PointNumbers[el] < 4 || ShellMesh.InShell[el] <= 0)
                throw ShellErr(ShellResultsErrorCode.InvalidElement, "Mesh element " + el + " is not a recovered shell quad.");
            switch (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellType(ShellMesh.InShell[el]))
            {
                case 1:
                case 2:
                case 4:
                    if (!ShellForceRecovery.TryGetWallProps(ShellMesh.InShell[el], out _, out _, out _, out _, out _))
                        throw ShellErr(ShellResultsErrorCode.InvalidElement, "Mesh element " + el + " has no recoverable section (type / material / thickness).");
                    break;
                default:
                    throw ShellErr(ShellResultsErrorCode.InvalidElement, "Mesh element " + el + " has no recoverable section (type / material / thickness).");
            }
        }

        private static ShellElementForces BuildShellElementForces(ShellRecoveryContext ctx, Dictionary<string, CaseSlots> cases, Dictionary<string, CaseSlots> pats,
                                                                  int el, IList<string> names, bool averaged)
        {
            // The element is checked before any evaluation, so a bad element throws without
            // evaluating any name.
            RequireElement(ctx, el);
            var lo = new double[ShellEvalN];
            var hi = new double[ShellEvalN];
            var clo = new double[ShellEvalN];
            var chi = new double[ShellEvalN];
            // Forms an envelope over the names: the first name sets lo and hi, and later names
            // widen them. Example: hi values 5 then 7 give 7, lo values -2 then 1 give -2.
            for (int j = 0; j < names.Count; j++)
            {
                // Names are trimmed for evaluation, but OutputName below joins them as given.
                EvalShellElement(ctx, cases, pats, el, names[j].Trim(), averaged, clo, chi);
                for (int i = 0; i < ShellEvalN; i++)
                {
                    if (j == 0) { lo[i] = clo[i]; hi[i] = chi[i]; }
                    else { lo[i] = Math.Min(lo[i], clo[i]); hi[i] = Math.Max(hi[i], chi[i]); }
                }
            }
            var fdata = new List<ShellForceRange>();
            var joints = new List<int>();
            for (int c = 0; c < 4; c++)
            {
                // Corner order follows JointNo columns 1..4, so Corners[i] belongs to
                // MeshJoints[i].
                fdata.Add(new ShellForceRange { Max = ShellValues(hi, c * 8), Min = ShellValues(lo, c * 8) });
                joints.Add(ShellMesh.JointNo[el, c + 1]);
            }
            return new ShellElementForces
            {
                Element = el,
                ShellIndex = ShellMesh.InShell[el],
                OutputName = string.Join(" | ", names),
                Averaged = averaged,
                MeshJoints = joints,
                Corners = fdata,
                Center = new ShellForceRange { Max = ShellValues(hi, 32), Min = ShellValues(lo, 32) }
            };
        }

        /// <summary>
        /// Lists the recovered quad elements of one model shell in ascending element order; a valid
        /// shell with no such elements yields an empty list.
        /// </summary>
        public IReadOnlyList<int> GetShellMeshElements(int shellIndex)
        {
            return Invoke(() =>
            {
                RequireShellResultsCore();
                // The shell must be within 1..GetShellCount() and TryGetShell must succeed for it;
                // otherwise InvalidShell is thrown.
                if (shellIndex < 1 || shellIndex > MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCount() || !MIBEZO.Core.Model.StructuralModelAnalysisBridge.TryGetShell(shellIndex, out _))
                    throw ShellErr(ShellResultsErrorCode.InvalidShell, "Shell " + shellIndex + " must be 1.." + MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCount() + " (non-empty).");
                var elems = new List<int>();
                for (int e = 1; e <= ShellMesh.Number; e++)
                    if (ShellMesh.InShell[e] == shellIndex && ShellMesh.PointNumbers[e] >= 4)
                        elems.Add(e);
                return elems;
            });
        }

        /// <summary>
        /// Reports the corner joints, coordinates, centroid, local axes and thickness of one
        /// recovered quad element.
        /// </summary>
        public ShellMeshElementInfo GetShellMeshElement(int element)
        {
            return Invoke(() =>
            {
                RequireShellResultsCore();
                // Runs the same element checks as the force queries, which also guarantees that
                // TryGetWallProps below succeeds.
                RequireElement(null, element);
                var joints = new List<int>();
                var xyz = new List<double[]>();
                var center = new double[3];
                for (int c = 1; c <= 4; c++)
                {
                    int jo = ShellMesh.JointNo[element, c];
                    joints.Add(jo);
                    var p = new[] { JointMesh.XReal[jo], JointMesh.YReal[jo], JointMesh.ZReal[jo] };
                    xyz.Add(p);
                    // The centroid is the mean of the four corners, matching the centre used for
                    // forces.
                    for (int k = 0; k < 3; k++) center[k] += 0.25 * p[k];
                }
                var a1 = new double[3];
                var a2 = new double[3];
                var a3 = new double[3];
                // The local axes are built from corners 1, 2 and 4, the two edges that meet at
                // corner 1.
                ShellForceKernel.LocalAxes(xyz[0][0], xyz[0][1], xyz[0][2],
                    xyz[1][0], xyz[1][1], xyz[1][2],
                    xyz[3][0], xyz[3][1], xyz[3][2], a1, a2, a3);
                ShellForceRecovery.TryGetWallProps(ShellMesh.InShell[element], out _, out _, out double geomT, out _, out _);
                return new ShellMeshElementInfo
                {
                    Element = element,
                    ShellIndex = ShellMesh.InShell[element],
                    ShellType = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellType(ShellMesh.InShell[element]),
                    MeshJoints = joints,
                    CornerXYZ = xyz,
                    CenterXYZ = center,
                    Axis1 = a1,
                    Axis2 = a2,
                    Axis3 = a3,
                    Thickness = geomT
                };
            });
        }

        public ShellElementForces GetShellElementForces(int element, string outputName, bool averaged)
        {
            // A null name becomes "", which CheckShellOutputName rejects as an empty name.
            return GetShellElementForcesEnvelope(element, new[] { outputName == null ? "" : outputName }, averaged);
        }

        public ShellElementForces GetShellElementForcesEnvelope(int element, IEnumerable<string> outputNames, bool averaged)
        {
            // The names are copied before Invoke, so later changes to the caller's sequence have
            // no effect on the query.
            var names = outputNames == null ? new List<string>() : new List<string>(outputNames);
            return Invoke(() =>
            {
                RequireShellResultsCore();
                if (names.Count == 0)
                    throw ShellErr(ShellResultsErrorCode.UnknownOutput, "No output name given.");
                // Case results are loaded before BuildCaseSlots so that the slot map matches the
                // stored results.
                EnsureCaseResultsLoaded();
                var cases = BuildCaseSlots(out var pats);
                // whole-request validation first: no partial results
                foreach (string n in names) CheckShellOutputName(n, cases, pats);
                var ctx = NewShellContext(cases);
                // The element itself is validated only here, after all names have passed.
                return BuildShellElementForces(ctx, cases, pats, element, names, averaged);
            });
        }

        /// <summary>
        /// Computes one output for every recovered element of a shell; any element that fails its
        /// checks aborts the whole call, so either the full list or an exception is returned.
        /// </summary>
        public IReadOnlyList<ShellElementForces> GetShellForces(int shellIndex, string outputName, bool averaged)
        {
            // This is a separate Invoke, so the shell is checked before the results gate and the
            // name check below.
            var elems = GetShellMeshElements(shellIndex); // validates the shell, whole call
            return Invoke(() =>
            {
                RequireShellResultsCore();
                EnsureCaseResultsLoaded();
                var cases = BuildCaseSlots(out var pats);
                // The name is checked even when the shell has no elements, so a bad name still
                // throws on an empty shell.
                CheckShellOutputName(outputName, cases, pats);
                var ctx = NewShellContext(cases);
                var names = new[] { outputName == null ? "" : outputName };
                var list = new List<ShellElementForces>();
                foreach (int e in elems)
                    list.Add(BuildShellElementForces(ctx, cases, pats, e, names, averaged));
                return list;
            });
        }

        /// <summary>
        /// Returns the envelope of the joint-averaged forces at one mesh joint, with the number of
        /// contributing elements.
        /// </summary>
        public ShellJointForces GetShellJointForces(int meshJoint, string outputName)
        {
            return Invoke(() =>
            {
                RequireShellResultsCore();
                if (meshJoint < 1 || meshJoint > JointMesh.Number)
                    throw ShellErr(ShellResultsErrorCode.InvalidJoint, "Mesh joint " + meshJoint + " must be 1.." + JointMesh.Number + ".");
                EnsureCaseResultsLoaded();
                var cases = BuildCaseSlots(out var pats);
                CheckShellOutputName(outputName, cases, pats);
                var ctx = NewShellContext(cases);
                // Filled through the out argument of JointAverage on each Read, so after Eval it
                // holds the count from the last slot read.
                int found = 0;
                var ev = new Evaluator
                {
                    Cases = cases,
                    Patterns = pats,
                    N = 8,
                    Read = delegate (int slot, double[] into)
                    {
                        if (ctx.RsSlots.Contains(slot))
                            throw ShellErr(ShellResultsErrorCode.UnsupportedOutput,
                                "'" + outputName + "' is (or contains) a response-spectrum case; shell resultants of response-spectrum cases are not available in API 2.27.");
                        if (!SlotInRange(ctx.U, 1, slot)) return false;
                        // The averaged 8-value vector goes straight into the evaluator's buffer,
                        // since N is 8 here and there is no per-corner layout.
                        return ctx.JointAverage(meshJoint, slot, into, out found);
                    }
                };
                var lo = new double[8];
                var hi = new double[8];
                // A joint that no element uses is refused before evaluation, which keeps it apart
                // from the case where no recovered element contributes.
                if (ctx.ElementsAtJoint(meshJoint).Count == 0)
                    throw ShellErr(ShellResultsErrorCode.InvalidJoint,
                        "Mesh joint " + meshJoint + " is not a corner of any shell mesh element.");
                if (!ev.Eval((outputName ?? "").Trim(), 0, lo, hi))
                {
                    // A zero count means elements touch the joint but none gave a recovered
                    // average, so this is reported as a joint error rather than an output error.
                    if (found == 0)
                        throw ShellErr(ShellResultsErrorCode.InvalidJoint,
                            "Mesh joint " + meshJoint + " is not a corner of any recovered shell element.");
                    throw ShellErr(ShellResultsErrorCode.UnknownOutput,
                        "No shell result for '" + outputName + "'.");
                }
                return new ShellJointForces
                {
                    MeshJoint = meshJoint,
                    XYZ = new[] { JointMesh.XReal[meshJoint], JointMesh.YReal[meshJoint], JointMesh.ZReal[meshJoint] },
                    ElementCount = found,
                    OutputName = outputName,
                    Value = new ShellForceRange { Max = ShellValues(hi, 0), Min = ShellValues(lo, 0) }
                };
            });
        }

        #endregion

        #region Point picking

        public bool IsPickActive
        {
            // Reads the session flag inside Invoke, like every other pick state access.
            get { return Invoke(() => PointPickSession.IsActive); }
        }

        public Task<PointPickResult> PickPointsAsync(PointPickOptions options, IProgress<PickedPoint> progress = null,
                                                     CancellationToken cancellationToken = default)
        {
            // Negative MaxPoints is refused on the calling side before any model check; null
            // options are passed through unchanged.
            if (options != null && options.MaxPoints < 0)
                throw new PointPickException(PointPickErrorCode.InvalidOptions, "MaxPoints must be >= 0.");
            return Invoke(() =>
            {
                // The checks run in a fixed order, so an open model, then no running pick, then an
                // available view are what the caller learns about, one reason at a time.
                if (MIBEZO.Core.Model.StructuralModelStore.Instance.Model == null)
                    throw new PointPickException(PointPickErrorCode.NoModel, "No model is open.");
                if (PointPickSession.IsActive)
                    throw new PointPickException(PointPickErrorCode.PickAlreadyActive, "A point pick is already running.");
                // probe only — the view must not be touched on rejection
                string unavailable = PointPickViewUnavailableReason();
                if (unavailable != null)
                    throw new PointPickException(PointPickErrorCode.ViewNotAvailable, unavailable);
                return BeginPointPickCore(options, progress, cancellationToken);
            });
        }

        /// <summary>The availability checks that are free of side effects:
        /// analysis running, modal dialog open, 3D view not active.</summary>
        private static string PointPickViewUnavailableReason()
        {
            // Volatile.Read gives the current value of analysisRunning when another thread may
            // write it. The analysis check comes first, so it wins over a modal dialog or an
            // inactive 3D view.
            if (Volatile.Read(ref analysisRunning) != 0) return "An analysis is running.";
            // Any visible, undisposed modal form among the open forms blocks picking.
            foreach (Form form in Application.OpenForms)
                if (form != null && !form.IsDisposed && form.Visible && form.Modal) return "A modal dialog is open.";
            if (!GlExplorerSectionNav.IsOpenGlViewActive()) return "The 3D view is not the active view.";
            return null;
        }

        /// <summary>
        /// Starts a pick session and returns its task; the caller must already have passed
        /// PickPointsAsync's checks.
        /// </summary>
        internal Task<PointPickResult> BeginPointPickCore(PointPickOptions options, IProgress<PickedPoint> progress,
                                                          CancellationToken cancellationToken)
        {
            GlPointPick.EnsureHooked();
            // The warning sink is reassigned on every start and sends session warnings to the log
            // at warning level.
            PointPickSession.LogWarning = m => Log(m, LogLevel.Warning);
            // When another host tool is active the select tool is switched on before the session
            // starts.
            if (GlPointPick.OtherHostToolActive()) mainForm.ActivateSelectTool();

            // Session callbacks are posted to the main form with BeginInvoke while its handle is
            // live; once the handle is gone or the form is disposed they run inline on the calling
            // thread.
            Action<Action> toUi = action =>
            {
                if (mainForm.IsHandleCreated && !mainForm.IsDisposed) mainForm.BeginInvoke(action);
                else action();
            };
            Task<PointPickResult> task = PointPickSession.Begin(options, progress, cancellationToken, toUi);
            // The redraw is requested after Begin so the first frame is drawn with the session
            // already active.
            GlPointPick.RequestRedraw();
            return task;
        }

        #endregion

        #region Survey points

        /// <summary>After every effective edit: dirty flag, persistence event and redraw.</summary>
        private void AfterSurveyPointEdit()
        {
            // Setting the changed flag to 1 marks the file as modified; OnStoreModelChanged then
            // raises the persistence event.
            Myglobals.TheFileIsChanged = 1;
            OnStoreModelChanged();
            GlPointPick.RequestRedraw();
        }

        private static void CheckSurveyModel()
        {
            // Only edits call this; the read methods below work without an open model.
            if (MIBEZO.Core.Model.StructuralModelStore.Instance.Model == null)
                throw new SurveyPointException(SurveyPointErrorCode.NoModel, "No model is open.");
        }

        public IReadOnlyList<SurveyPointData> GetSurveyPoints()
        {
            return Invoke(() => SurveyPointStore.GetAll());
        }

        public bool TryGetSurveyPoint(int id, out SurveyPointData point)
        {
            SurveyPointData found = null;
            // Lambdas cannot capture out parameters, so the result goes through the local found
            // and is copied to point afterwards.
            bool ok = Invoke(() => SurveyPointStore.TryGet(id, out found));
            point = found;
            return ok;
        }

        public bool TryFindSurveyPoint(string name, out SurveyPointData point)
        {
            SurveyPointData found = null;
            // Looks a point up by name, using the same local-capture pattern as TryGetSurveyPoint.
            bool ok = Invoke(() => SurveyPointStore.TryFind(name, out found));
            point = found;
            return ok;
        }

        public int AddSurveyPoint(SurveyPointData point)
        {
            if (point == null) throw new ArgumentNullException("point");
            // Returns the id that AddSurveyPoints assigns to the single element.
            return AddSurveyPoints(new[] { point })[0];
        }

        public IReadOnlyList<int> AddSurveyPoints(IEnumerable<SurveyPointData> points)
        {
            if (points == null) throw new ArgumentNullException("points");
            // Each point is cloned before the Invoke call, so the store never holds the caller's
            // objects; null entries stay null in the copied list.
            var copies = points.Select(p => p != null ? p.Clone() : null).ToList();
            return Invoke(() =>
            {
                CheckSurveyModel();
                var ids = SurveyPointStore.AddRange(copies);
                // The edit hooks run only when at least one id came back, so an add that stores
                // nothing leaves the file unmarked.
                if (ids.Count > 0) AfterSurveyPointEdit();
                return ids;
            });
        }

        public void UpdateSurveyPoint(SurveyPointData point)
        {
            if (point == null) throw new ArgumentNullException("point");
            // Cloned for the same reason as in AddSurveyPoints.
            SurveyPointData copy = point.Clone();
            Invoke(new Action(() =>
            {
                CheckSurveyModel();
                SurveyPointStore.Update(copy);
                // Unlike adds and deletes, an update always marks the file changed and redraws,
                // whether or not any value differs.
                AfterSurveyPointEdit();
            }));
        }

        public bool DeleteSurveyPoint(int id)
        {
            // True exactly when the batch delete removed at least one point.
            return DeleteSurveyPoints(new[] { id }) > 0;
        }

        public int DeleteSurveyPoints(IEnumerable<int> ids)
        {
            if (ids == null) throw new ArgumentNullException("ids");
            // The ids are enumerated once, before Invoke, so a lazy sequence is not run inside the
            // delegate.
            var list = ids.ToList();
            return Invoke(() =>
            {
                CheckSurveyModel();
                int deleted = 0;
                foreach (int id in list)
                {
                    // Only ids that the store reports as deleted are counted; ids with no match
                    // add nothing.
                    if (SurveyPointStore.Delete(id)) deleted++;
                }
                if (deleted > 0) AfterSurveyPointEdit();
                return deleted;
            });
        }

        public bool ShowSurveyPoints
        {
            get { return Invoke(() => SurveyPointStore.Show); }
            set
            {
                // Setting the current value again returns early, with no redraw.
                Invoke(new Action(() =>
                {
                    // display only: not dirty, no persistence event
                    if (SurveyPointStore.Show == value) return;
                    SurveyPointStore.Show = value;
                    GlPointPick.RequestRedraw();
                }));
            }
        }

        #endregion

        #region Add-in floating data

        /// <summary>Same persistence contract as the survey points: dirty flag, persistence event.
        /// No redraw — the store is not drawn.</summary>
        private void AfterAddInDataEdit()
        {
            // Same dirty flag and persistence event as survey point edits, but no redraw.
            Myglobals.TheFileIsChanged = 1;
            OnStoreModelChanged();
        }

        private static void CheckAddInDataModel()
        {
            // Only the write methods call this; the reads and GetUsedBytes answer with no model
            // open.
            if (MIBEZO.Core.Model.StructuralModelStore.Instance.Model == null)
                throw new AddInDataException(AddInDataErrorCode.NoModel, "No model is open.");
        }

        IReadOnlyList<string> IAMSAddInDataApi.GetKeys(string addInId)
        {
            // The id is normalized and the key checked before Invoke, so argument errors throw on
            // the calling side before any model check.
            string id = AddInDataStore.NormalizeId(addInId);
            return Invoke(() => AddInDataStore.GetKeys(id));
        }

        string IAMSAddInDataApi.GetString(string addInId, string key)
        {
            string id = AddInDataStore.NormalizeId(addInId);
            AddInDataStore.CheckKey(key);
            return Invoke(() => AddInDataStore.GetString(id, key));
        }

        void IAMSAddInDataApi.SetString(string addInId, string key, string value)
        {
            string id = AddInDataStore.NormalizeId(addInId);
            AddInDataStore.CheckKey(key);
            Invoke(new Action(() =>
            {
                CheckAddInDataModel();
                // A null value means delete, and the file is marked changed only if an entry was
                // actually removed.
                if (value == null)
                {
                    if (AddInDataStore.Delete(id, key)) AfterAddInDataEdit();
                }
                else
                {
                    // A string is stored with the byte slot null; SetBytes below does the
                    // opposite.
                    AddInDataStore.Set(id, key, value, null);
                    AfterAddInDataEdit();
                }
            }));
        }

        byte[] IAMSAddInDataApi.GetBytes(string addInId, string key)
        {
            string id = AddInDataStore.NormalizeId(addInId);
            AddInDataStore.CheckKey(key);
            return Invoke(() => AddInDataStore.GetBytes(id, key));
        }

        void IAMSAddInDataApi.SetBytes(string addInId, string key, byte[] value)
        {
            string id = AddInDataStore.NormalizeId(addInId);
            AddInDataStore.CheckKey(key);
            // The array is cloned before Invoke, so later writes to the caller's array never reach
            // the store; a null array means delete, as with strings.
            byte[] copy = value != null ? (byte[])value.Clone() : null;
            Invoke(new Action(() =>
            {
                CheckAddInDataModel();
                if (copy == null)
                {
                    if (AddInDataStore.Delete(id, key)) AfterAddInDataEdit();
                }
                else
                {
                    AddInDataStore.Set(id, key, null, copy);
                    AfterAddInDataEdit();
                }
            }));
        }

        bool IAMSAddInDataApi.Delete(string addInId, string key)
        {
            string id = AddInDataStore.NormalizeId(addInId);
            AddInDataStore.CheckKey(key);
            return Invoke(() =>
            {
                CheckAddInDataModel();
                // Returns whether an entry existed, and marks the file changed only in that case.
                bool deleted = AddInDataStore.Delete(id, key);
                if (deleted) AfterAddInDataEdit();
                return deleted;
            });
        }

        int IAMSAddInDataApi.DeleteAll(string addInId)
        {
            string id = AddInDataStore.NormalizeId(addInId);
            return Invoke(() =>
            {
                CheckAddInDataModel();
                // The file is marked changed only when at least one entry was removed.
                int deleted = AddInDataStore.DeleteAll(id);
                if (deleted > 0) AfterAddInDataEdit();
                return deleted;
            });
        }

        long IAMSAddInDataApi.GetUsedBytes(string addInId)
        {
            string id = AddInDataStore.NormalizeId(addInId);
            // The explicit type argument selects the overload of Invoke that returns a long.
            return Invoke<long>(() => AddInDataStore.GetUsedBytes(id));
        }

        #endregion

        #region Foundation queries

        private static FoundationQueryException FoundErr(FoundationQueryErrorCode code, string msg)
        {
            // Foundation failures carry a FoundationQueryErrorCode, as shell failures do.
            return new FoundationQueryException(code, msg);
        }

        public int GetFootingCount()
        {
            return Invoke(() =>
            {
                int n = 0;
                // Shells are numbered 1..GetShellCount(), and the count is reread on each loop
                // test.
                for (int si = 1; si <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCount(); si++)
                    if (IsFootingShell(si)) n++;
                return n;
            });
        }

        public IReadOnlyList<FootingData> GetFootingList()
        {
            return Invoke(() =>
            {
                var list = new List<FootingData>();
                for (int si = 1; si <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCount(); si++)
                    if (IsFootingShell(si)) list.Add(BuildFootingData(si));
                return list;
            });
        }

        public bool TryGetFootingData(int shellIndex, out FootingData data)
        {
            FootingData found = null;
            bool ok = Invoke(() =>
            {
                // Anything that IsFootingShell rejects, including an index out of range, gives
                // false with data left null instead of an exception.
                if (!IsFootingShell(shellIndex)) return false;
                found = BuildFootingData(shellIndex);
                return true;
            });
            data = found;
            return ok;
        }

        public FootingData GetFootingData(int shellIndex)
        {
            return Invoke(() =>
            {
                // Unlike TryGetFootingData, this method tells a missing shell (InvalidShell) apart
                // from a shell of another type (NotAFooting).
                if (shellIndex < 1 || shellIndex > MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCount() || !MIBEZO.Core.Model.StructuralModelAnalysisBridge.TryGetShell(shellIndex, out _))
                    throw FoundErr(FoundationQueryErrorCode.InvalidShell,
                        "Shell " + shellIndex + " does not exist.");
                int type = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellType(shellIndex);
                // Shell type 4 is the only type accepted as a footing; the message reports the
                // actual type.
                if (type != 4)
                    throw FoundErr(FoundationQueryErrorCode.NotAFooting,
                        "Shell " + shellIndex + " is not a footing (LegacyType " + type + ").");
                return BuildFootingData(shellIndex);
            });
        }

        public IReadOnlyList<int> GetSelectedFootings()
        {
            return Invoke(() =>
            {
                var list = new List<int>();
                for (int si = 1; si <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCount(); si++)
                    if (IsFootingShell(si) && MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellSelected(si) == 1) list.Add(si);
                return list;
            });
        }

        #endregion
    }
}
