using System;
using System.Windows.Forms;
using MIBEZO.Analysis;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    internal partial class AnalysisModel
    {
        /// <summary>
        /// Totals the analysis cases, modal cases and modes after the load case table was edited,
        /// so the counters match the cases now in the store.
        /// </summary>
        public static void ArrangeCases()
        {
            GetCases();
        }

        /// <summary>
        /// Analyses the whole model. The steps run in the order their data needs: checks on the
        /// drawn model, the analysis copy of joints and frames (divided at intersections), the shell
        /// mesh joints, diaphragm masters and restraints, then the equation numbering, element
        /// matrices, loads and the solve, and last the results file. A failed check stops the run
        /// before anything is written; the results are saved only when every step finished.
        /// </summary>
        internal void AnalysisRun(AnalysisRunMode mode = AnalysisRunMode.Full)
        {
            preAnalysisAborted = false;
            preAnalysisWarnings.Clear();
            StaticLinearOnly = mode != AnalysisRunMode.Full;
            FrameStaticLinearOnly = mode == AnalysisRunMode.FrameStaticLinear;
            itIsBeamAnalysis = 0;
            // Each progress step moves the bar by an equal share: one per load pattern and case
            // plus the fixed stages of the run.
            ProgressBarValue = Math.Max(1, 90 / (Loads.Number + LoadsCase.Number + 10));

            DiagReset();
            DiagLog("RUN mode=" + mode);
            StructuralModelAnalysisBridge.EnsureAnalysisReady();
            if (!PreAnalysisCapacityOk(0))
            {
                PreAnalysisStopped();
                return;
            }

            try
            {
                RunWholeModel();
            }
            catch (Exception ex)
            {
                DiagLog("RUN_EXCEPTION " + ex);
                PreAnalysisAbortUi();
                if (IsSilentUi()) throw;
                MessageBox.Show("The analysis stopped: " + ex.Message, "AMS - analysis stopped", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (preAnalysisAborted)
            {
                PreAnalysisStopped();
                return;
            }

            SaveResaults();
            if (!StaticLinearOnly && Modals.NumberAll > 0) SaveResaultsModal();
            WriteHeadlessJointDump("done");
            DiagLog("RUN done joints=" + JointNumber + " elements=" + ElementNumberALL + " cases=" + Globals.CasesNumberAll);
            if (!IsSilentUi()) DrawMeAfterAnalysis();
        }

        // A stopped run writes no results; the dump and the status bar report the stop.
        private void PreAnalysisStopped()
        {
            WriteHeadlessJointDump("precheck-abort");
            PreAnalysisAbortUi();
        }

        private void RunWholeModel()
        {
            bool withShells = !FrameStaticLinearOnly;

            // Model edits the analysis copy must see: automatic end offsets and beam group
            // releases are written to the store frames before they are copied and divided.
            GetFramesEndOffsets();
            PrepareAnalysisBeamGroupReleases();
            if (withShells) EnsureWallMeshExists();

            // Joints: the bandwidth numbering is set in the store first, then every store joint
            // is copied with its order, restraints, spring, diaphragm and loads.
            ReOrderingJoints();
            int storeJoints = StructuralModelAnalysisBridge.GetJointCount();
            JointNumber = storeJoints;
            for (int i = 1; i <= storeJoints; i++)
            {
                StructuralModelAnalysisBridge.CopyJointToAnalysisWorkspace(i, JointOrder, JointXReal, JointYReal, JointZReal,
                    JointFixX, JointFixY, JointFixZ, JointFixRX, JointFixRY, JointFixRZ, JointSpring, JointDiaphindex,
                    JointPowerX, JointPowerY, JointPowerZ, JointMomentXX, JointMomentYY, JointMomentZZ,
                    JointTranslationX, JointTranslationY, JointTranslationZ, JointRotationX, JointRotationY, JointRotationZ,
                    JointLocalAxesMode, JointLocalAngleX, JointLocalAngleY, JointLocalAngleZ);
            }
            StampJointDiaphragmsFromStore(storeJoints);

            // Frames: every store frame is cut at crossings, point loads and rigid zones, and each
            // part becomes one analysis frame (FrameElement 1..FrameNumber).
            FrameNumber = 0;
            DivideBeamsByIntersections();
            int frames = StructuralModelAnalysisBridge.GetFrameCount();
            for (int frame = 1; frame <= frames; frame++)
            {
                int parts = FrameintersectionsN[frame];
                double[] partLength = new double[PreCheckMaxCases];
                for (int p = 1; p <= parts; p++) partLength[p] = FrameintersectionsL[frame, p];
                DivideBeamBySections(frame, parts, partLength);
            }
            for (int j = 1; j <= FrameNumber; j++) RLSetElementOffsets(j);
            ElementNumberALL = FrameNumber;
            // Joints made where a frame was cut are not in the store numbering; they follow it.
            for (int j = storeJoints + 1; j <= JointNumber; j++)
                if (JointOrder[j] == 0) JointOrder[j] = j;
            joJoint();
            GetJointsConnections();

            // Shells: analysis copies, divided panels and slab load transfer, then the mesh
            // joints joined to the frame joints.
            if (withShells)
            {
                BuildAnalysisShellCopies();
                ArrangeDivideShells();
                AddShellMeshJoints();
                BuildShellElementTables();
            }
            DiagModelSummary("after-mesh");
            if (!PreAnalysisCapacityOk(1)) return;

            // Masses feed the diaphragm masters, which are appended after the last joint. Free
            // joints are restrained before the masters exist, so the masters keep their own DOFs.
            CalculateJointsMasses();
            JointsRestriction();
            AddDiaphramsJoints(JointNumber);
            if (!PreAnalysisCapacityOk(1)) return;

            GetCases();
            DefineResaultsVariables();
            CheckIfLoadexists();
            SetFramePartStations();
            BeamsVariableSet();
            JointsArrangeForSolution();

            AllocateWholeModelElementArrays();
            // Element properties, transforms and local stiffness; ends with the location matrix.
            BasicMatrices1(0);
            if (withShells)
            {
                PreRegisterShellFrameSolverPacks();
                ShearWallAnalysis3();
            }
            ConvertAssignedJointDisplacementToJointLoads();
            if (withShells)
            {
                ApplyWallMeshSelfWeightToJointPower();
                ApplyShellSurfaceLoadsToJointPower();
                ApplyShellTemperatureLoadsToJointPower();
            }
            ShowPreAnalysisWarnings();

            if (!StaticLinearOnly && Pdelta.Do != 0) MakePDeltaLoads();
            SolveLinearCasesWithOptionalPDelta();
            if (StaticLinearOnly) return;

            FootingAnalys();
            if (Modals.NumberAll > 0)
            {
                ModalSolver();
                // The per-mode results are copied out for the modal results file and the
                // response spectrum before later passes reuse the result buffers.
                SaveResaultsModal1();
                // The modal pass wrote its mode results over the load case results in those
                // buffers, so the load cases are solved again for the results file.
                SolveLinearCasesWithOptionalPDelta();
            }
            bool anySeismic = false;
            for (int n = 1; n <= Loads.Number; n++)
                if (LoadsStoreAccess.EnsureLoadPattern(n).Type == "Seismic") anySeismic = true;
            if (anySeismic) Quake_Static_Codecal();
            if (PushOver.Do == 1) pushOver();
        }

        // Groups the mesh quads by their store shell for the shell stiffness pass: shell k
        // (0-based) is store shell InShell[k + 1] with ElementNo[k] quads, quad l being mesh
        // element ElementNumber[k, l] (1-based) with corners PSnode[k, l, 0..11] (x, y, z of
        // corners 1 to 4). ElementJoint[el, 1..4] gives each mesh element's analysis joints.
        private void BuildShellElementTables()
        {
            int meshN = ShellMesh.Number;
            ElementJoint = new int[meshN + 1, 5];
            var shells = new System.Collections.Generic.List<int>();
            var quads = new System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<int>>();
            for (int el = 1; el <= meshN; el++)
            {
                for (int c = 1; c <= 4; c++)
                {
                    int mj = ShellMesh.JointNo[el, c];
                    ElementJoint[el, c] = (mj > 0 && JointMesh_G != null && mj < JointMesh_G.Length) ? JointMesh_G[mj] : 0;
                }
                int s = ShellMesh.InShell[el];
                if (s <= 0) continue;
                if (!quads.TryGetValue(s, out var list)) { quads[s] = list = new System.Collections.Generic.List<int>(); shells.Add(s); }
                list.Add(el);
            }
            PSNumber = shells.Count;
            int maxQuads = 1;
            foreach (var kv in quads) if (kv.Value.Count > maxQuads) maxQuads = kv.Value.Count;
            InShell = new int[PSNumber + 1];
            ElementNo = new int[PSNumber];
            ElementNumber = new int[PSNumber, maxQuads];
            PSnode = new double[PSNumber, maxQuads, 12];
            PSE = new double[PSNumber];
            PSmue = new double[PSNumber];
            PSt = new double[PSNumber];
            PSEType = new int[PSNumber];
            for (int k = 0; k < PSNumber; k++)
            {
                int s = shells[k];
                InShell[k + 1] = s;
                var list = quads[s];
                ElementNo[k] = list.Count;
                for (int l = 0; l < list.Count; l++)
                {
                    int el = list[l];
                    ElementNumber[k, l] = el;
                    for (int c = 0; c < 4; c++)
                    {
                        int mj = ShellMesh.JointNo[el, c + 1];
                        if (mj <= 0 || mj > JointMesh.Number) continue;
                        PSnode[k, l, 3 * c] = JointMesh.XReal[mj];
                        PSnode[k, l, 3 * c + 1] = JointMesh.YReal[mj];
                        PSnode[k, l, 3 * c + 2] = JointMesh.ZReal[mj];
                    }
                }
                TryGetShellThermalMembraneProps(s, out double e, out double nu, out double t, out _);
                if (!(e > 0) || !(t > 0))
                {
                    TryGetShellEt(s, out double e2, out double t2);
                    if (!(e > 0)) e = e2;
                    if (!(t > 0)) t = t2;
                }
                PSE[k] = e;
                PSmue[k] = nu;
                PSt[k] = t;
                int st = StructuralModelAnalysisBridge.GetShellType(s);
                int section = StructuralModelAnalysisBridge.GetShellSection(s);
                int mt = 1;
                if (st == (int)MIBEZO.Classes.eShellType.ShellWall && WallStoreAccess.TryGetWall(section, out MIBEZO.Classes.StructuralWall wa) && wa != null)
                    mt = wa.MType;
                else if (st == (int)MIBEZO.Classes.eShellType.ShellFooting && FootingStoreAccess.TryGetFooting(section, out MIBEZO.Classes.StructuralFooting fa) && fa != null)
                    mt = fa.MType > 0 ? fa.MType : 1;
                else if (st == (int)MIBEZO.Classes.eShellType.ShellSlab && SlabStoreAccess.TryGetSlab(section, out MIBEZO.Classes.StructuralSlab sa) && sa != null)
                    mt = sa.MType > 0 ? sa.MType : 1;
                PSEType[k] = mt;
            }
            DiagLog("SHELL_TABLES shells=" + PSNumber + " quads=" + meshN);
        }

        // Gives every frame part its number of output intervals from the store frame's station
        // settings, by the same rules BeamsVariableSet uses to size the result arrays: spacing
        // based stations take ceil(part length / spacing); minimum-number stations spread the
        // minimum over the parts. Every part gets at least one interval.
        private void SetFramePartStations()
        {
            int frames = StructuralModelAnalysisBridge.GetFrameCount();
            for (int frame = 1; frame <= frames; frame++)
            {
                int parts = FramePartsN[frame];
                if (parts < 1) continue;
                int stationsType = StructuralModelAnalysisBridge.GetFrameStationsType(frame);
                double maxSpacing = StructuralModelAnalysisBridge.GetFrameMaxStationSpacingV(frame);
                int minStations = StructuralModelAnalysisBridge.GetFrameMinNumberStationsV(frame);
                int[] intervals = stationsType == 0 ? null : StationIntervalsMinN(frame, parts, 0, frame);
                for (int part = 1; part <= parts; part++)
                {
                    int element = FrameParts[frame, part];
                    int n;
                    if (stationsType == 0)
                        n = maxSpacing > 0 ? (int)Math.Ceiling(FrameElement[element].Length / (maxSpacing / TcProbeRatio)) : 1;
                    else if (intervals != null)
                        n = intervals[part];
                    else
                        n = parts > minStations ? 1 : minStations / parts;
                    FrameElement[element].AnalisesSecNumbers = Math.Max(1, n);
                }
            }
        }

        // Sizes the per-element arrays of the whole model as the strip and stair runs do for
        // theirs: element numbers are 0-based, release arrays 1-based.
        private void AllocateWholeModelElementArrays()
        {
            int n = ElementNumberALL;
            anyFrame = new int[n + 1];
            ElementInode = new int[n];
            ElementJnode = new int[n];
            ElementA = new double[n];
            FaiY = new double[n];
            FaiZ = new double[n];
            ElementE = new double[n];
            ElementG = new double[n];
            ElementWperV = new double[n];
            ElementI33 = new double[n];
            ElementI22 = new double[n];
            ElementAS22 = new double[n];
            ElementAS33 = new double[n];
            ElementJ = new double[n];
            ElementType = new int[n];
            ElementRigidzonefactor = new double[n];
            ElementEndOffsetI = new double[n];
            ElementEndOffsetJ = new double[n];
            ElementSelfWeightOption = new int[n];
            ElementAnalisesSecNumbers = new int[n];
            ElementL = new double[n];
            ReleaseAxialI = new double[n + 1];
            ReleaseAxialJ = new double[n + 1];
            ReleaseShear2I = new double[n + 1];
            ReleaseShear2J = new double[n + 1];
            ReleaseShear3I = new double[n + 1];
            ReleaseShear3J = new double[n + 1];
            ReleaseMoment22I = new double[n + 1];
            ReleaseMoment22J = new double[n + 1];
            ReleaseMoment33I = new double[n + 1];
            ReleaseMoment33J = new double[n + 1];
            ReleaseTorsionI = new double[n + 1];
            ReleaseTorsionJ = new double[n + 1];
            TLineElement = new double[n, 12, 12];
            KLineElement_L0 = new double[n, 12, 12];
            for (int i = 1; i <= n; i++) anyFrame[i] = i;
        }
    }
}
