/*
 * Ties free joints that lie on shell elements to those shells with multipoint constraints, then
 * assembles and factors the global stiffness for a direct static solve. BuildShellPointConstraints
 * gathers per-element shell geometry and finds a host element for each qualifying joint through a
 * spatial grid. It writes one linear equation per slave DOF into an EquationConstraintSystem,
 * which it keeps in _eqConstraints. AssembleReducedStiffness scatters frame, shell, spring, link
 * and cable matrices through that system. SolvingequationsDirect1 first tries a scaled LDLT
 * factorization that pins zero-pivot DOFs, and falls back to a diagonally shifted Cholesky with
 * growing shifts. SolveStiffness later relies on the fields SolvingequationsDirect1 sets, reducing
 * and expanding load vectors when constraints exist.
 */
using MIBEZO.Analysis;
using MIBEZO.Core.Model;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

namespace MIBEZO
{
    internal partial class AnalysisModel
    {
        /// <summary>
        /// Builds one geometry record per four-node shell element, numbered from 1, holding corner
        /// coordinates, a padded bounding box and a normal-distance tolerance. Elements with any
        /// negative node index are dropped, so the list can be shorter than the element count.
        /// </summary>
        private List<ShellElementGeom> CollectShellElementGeometry()
        {
            var list = new List<ShellElementGeom>();
            if (ElementJoint == null) return list;

            // Bounds the loop by both the mesh count and the rows of ElementJoint, whose element
            // rows start at 1.
            int count = Math.Min(ShellMesh.Number, ElementJoint.GetLength(0) - 1);
            // Per-shell caches, so the thickness and edge-release lookups run once per shell
            // rather than once per element.
            var halfThickness = new Dictionary<int, double>();
            var autoEdge = new Dictionary<int, bool>();

            for (int el = 1; el <= count; el++)
            {
                int[] nodes = new int[4];
                bool ok = true;
                for (int n = 0; n < 4 && ok; n++)
                {
                    nodes[n] = ShellElementNode(el, n + 1);
                    ok = nodes[n] >= 0;
                }
                if (!ok) continue;

                int shell = ShellMesh.InShell[el];
                double half;
                // Half thickness counts only for a positive shell id whose thickness lies strictly
                // between 0 and 3; otherwise it is 0 and only the 0.005 base tolerance remains.
                // Example: thickness 0.2 gives half 0.1 and NormalTol 0.105.
                if (!halfThickness.TryGetValue(shell, out half))
                {
                    half = 0.0;
                    double et, thickness;
                    if (shell > 0 && TryGetShellEt(shell, out et, out thickness) && thickness > 0.0 && thickness < 3.0)
                        half = 0.5 * thickness;
                    halfThickness[shell] = half;
                    // AutoEdge is true only when the shell requests automatic edge constraints and
                    // has no edge release at all; it gates the second pass in
                    // BuildShellPointConstraints.
                    autoEdge[shell] = shell > 0
                        && StructuralModelAnalysisBridge.GetShellAutoEdgeConstraints(shell) != 0
                        && !ShellEdgeReleaseStore.ShellHasAnyRelease(shell);
                }

                // Min and Max start at the extreme doubles so that the first corner sets them.
                var geom = new ShellElementGeom
                {
                    El = el,
                    Nodes = nodes,
                    Xyz = new double[4][],
                    NormalTol = half + 0.005,
                    AutoEdge = autoEdge[shell],
                    Min = new double[] { double.MaxValue, double.MaxValue, double.MaxValue },
                    Max = new double[] { double.MinValue, double.MinValue, double.MinValue }
                };

                for (int n = 0; n < 4; n++)
                {
                    int node = nodes[n];
                    geom.Xyz[n] = new double[] { NodeX[node], NodeY[node], NodeZ[node] };
                    for (int axis = 0; axis < 3; axis++)
                    {
                        geom.Min[axis] = Math.Min(geom.Min[axis], geom.Xyz[n][axis]);
                        geom.Max[axis] = Math.Max(geom.Max[axis], geom.Xyz[n][axis]);
                    }
                }

                // Half is never negative, so NormalTol is at least 0.005 and the pad equals it.
                // Growing the box by the pad lets a point that lies off the mid-surface by up to
                // the tolerance still pass the box test in TryFindShellHost.
                double pad = Math.Max(geom.NormalTol, 0.005);
                for (int axis = 0; axis < 3; axis++)
                {
                    geom.Min[axis] -= pad;
                    geom.Max[axis] += pad;
                }
                list.Add(geom);
            }
            return list;
        }

        /// <summary>
        /// Picks the shell element that will carry a joint. Candidates from the grid must contain
        /// the joint in their padded box and must not have it as a corner. They must also pass the
        /// optional accept filter and project successfully within their normal tolerance. The
        /// lowest score wins, and ties keep the first one found. Returns false when no candidate
        /// survives; host then stays default.
        /// </summary>
        private bool TryFindShellHost(ShellElementGrid grid, int node, Func<ShellElementGeom, bool> accept, out ShellPointHost host)
        {
            host = default(ShellPointHost);
            double x = NodeX[node];
            double y = NodeY[node];
            double z = NodeZ[node];
            List<ShellElementGeom> candidates = grid.Query(x, y, z);
            if (candidates == null) return false;

            double best = double.MaxValue;
            foreach (ShellElementGeom geom in candidates)
            {
                if (x < geom.Min[0] || x > geom.Max[0] || y < geom.Min[1] || y > geom.Max[1] || z < geom.Min[2] || z > geom.Max[2]) continue;
                // A corner node of an element cannot be constrained to that same element.
                if (Array.IndexOf(geom.Nodes, node) >= 0) continue;
                if (accept != null && !accept(geom)) continue;

                double[] weights, foot;
                double normalDist, outside;
                // TryLocate yields corner interpolation weights, the foot point on the element,
                // the signed distance along the normal and an outside measure; a normal distance
                // beyond half thickness plus 0.005 then rejects the element.
                if (!ShellPointLocator.TryLocate(geom.Xyz, x, y, z, 0.005, out weights, out foot, out normalDist, out outside)) continue;
                if (Math.Abs(normalDist) > geom.NormalTol) continue;

                // Distance outside the element is weighted by TcProbeRatio and added to the normal
                // distance, so for equal normal distance the element the point falls more inside
                // of wins.
                double score = outside * TcProbeRatio + Math.Abs(normalDist);
                if (score >= best) continue;
                best = score;
                host.Elem = geom;
                host.Weights = weights;
                // Offset runs from the foot point to the joint; AddShellPointConstraints uses it
                // as a rigid lever arm for the host rotations.
                host.Offset = new double[] { x - foot[0], y - foot[1], z - foot[2] };
            }
            return host.Elem != null;
        }

        /// <summary>
        /// Writes up to six constraint rows tying the slave joint to its host and returns how many
        /// the system accepted. Translation rows encode u_s = Σ w_n u_n + θ × offset, where θ is
        /// the weight-interpolated global rotation of the host corners. Rotation rows equate the
        /// slave's rotation DOF with that interpolated θ.
        /// </summary>
        private int AddShellPointConstraints(EquationConstraintSystem sys, int slave, ShellPointHost host)
        {
            // rotTerms[axis] holds θ about a global axis as a linear combination of equations.
            // Each corner's local rotation DOFs are mapped through its NodePackG matrix, or
            // through identity when that is null, and scaled by the corner weight.
            var rotTerms = new Dictionary<int, double>[3];
            for (int axis = 0; axis < 3; axis++) rotTerms[axis] = new Dictionary<int, double>();

            for (int n = 0; n < 4; n++)
            {
                int hostNode = host.Elem.Nodes[n];
                double w = host.Weights[n];
                if (w == 0.0) continue;
                double[,] pack = NodePackG(hostNode);
                for (int row = 0; row < 3; row++)
                {
                    for (int col = 0; col < 3; col++)
                    {
                        double t = pack != null ? pack[row, col] : (row == col ? 1.0 : 0.0);
                        if (t != 0.0) AddNodeDofTerms(hostNode, 3 + col, w * t, rotTerms[row]);
                    }
                }
            }

            // When the slave belongs to a diaphragm and every host corner shares its center node,
            // the rows for DOFs 0, 1 and 5 are skipped, leaving the diaphragm as their only tie.
            int center = DiaphragmCenterNode(slave);
            bool sameDiaphragm = center >= 0;
            if (sameDiaphragm)
            {
                foreach (int hn in host.Elem.Nodes)
                {
                    if (DiaphragmCenterNode(hn) != center)
                    {
                        sameDiaphragm = false;
                        break;
                    }
                }
            }

            // own collects the slave's active equation numbers, meaning the positive entries of
            // IDModifiedMatrix; for a diaphragm slave, DOFs 0, 1 and 5 are left out. This set and
            // the diaphragm test are handed to AddConstraint as predicates on equation numbers.
            var own = new HashSet<int>();
            for (int dof = 0; dof < 6; dof++)
            {
                bool isOwn;
                if (IDModifiedMatrix[dof, slave] > 0)
                    isOwn = center < 0 || (dof != 0 && dof != 1 && dof != 5);
                else
                    isOwn = false;
                if (isOwn) own.Add(IDModifiedMatrix[dof, slave]);
            }

            Func<int, bool> isOwnEq = eq => own.Contains(eq);
            Func<int, bool> isDiaphragmEq = eq =>
            {
                int eqNode = NEqNode[eq];
                // The bounds check covers equations whose node is negative or lies past the
                // diaphragm flag array.
                return eqNode >= 0 && eqNode < NodeIsDiaphram.Length && NodeIsDiaphram[eqNode] > 0;
            };

            double[] offset = host.Offset;
            double[,] slavePack = NodePackG(slave);
            int added = 0;

            for (int dof = 0; dof < 6; dof++)
            {
                if (sameDiaphragm && (dof == 0 || dof == 1 || dof == 5)) continue;

                var row = new Dictionary<int, double>();
                AddNodeDofTerms(slave, dof, 1.0, row);
                if (dof < 3)
                {
                    for (int n = 0; n < 4; n++)
                        AddNodeDofTerms(host.Elem.Nodes[n], dof, -host.Weights[n], row);
                    // next and after cycle the axes so the two accumulations form one component of
                    // θ × offset. Example: dof 0 with offset (0, 0, 0.1) adds -0.1 θy, so the row
                    // reads u_x,s - Σ w u_x - 0.1 θy = 0.
                    int next = (dof + 1) % 3;
                    int after = (dof + 2) % 3;
                    foreach (KeyValuePair<int, double> kv in rotTerms[next])
                        AccumulateTerm(row, kv.Key, -kv.Value * offset[after]);
                    foreach (KeyValuePair<int, double> kv in rotTerms[after])
                        AccumulateTerm(row, kv.Key, kv.Value * offset[next]);
                }
                else
                {
                    // Row r of the slave's pack, or identity when it has none, combines the
                    // interpolated global rotations, and the result is subtracted from the slave's
                    // own rotation DOF.
                    int r = dof - 3;
                    for (int c = 0; c < 3; c++)
                    {
                        double t = slavePack != null ? slavePack[r, c] : (r == c ? 1.0 : 0.0);
                        if (t == 0.0) continue;
                        foreach (KeyValuePair<int, double> kv in rotTerms[c])
                            AccumulateTerm(row, kv.Key, -t * kv.Value);
                    }
                }
                // Rows the system rejects do not count toward the return value.
                if (sys.AddConstraint(row, isOwnEq, isDiaphragmEq)) added++;
            }
            return added;
        }

        /// <summary>
        /// Rebuilds _eqConstraints on each call. It stays null for a beam analysis, for frame-only
        /// linear runs, when there are no equations or shells, and when no row produced a dependent
        /// equation. Both passes pick slaves in joint index order, so where meshes meet, which
        /// joint becomes a slave follows the numbering.
        /// </summary>
        private void BuildShellPointConstraints()
        {
            _eqConstraints = null;
            LastShellPointSlaves = 0;
            LastShellPointConstraints = 0;
            if (NEq <= 0 || ShellMesh.Number <= 0 || itIsBeamAnalysis != 0 || FrameStaticLinearOnly) return;

            List<ShellElementGeom> geoms = CollectShellElementGeometry();
            if (geoms.Count == 0) return;

            var grid = new ShellElementGrid(geoms);
            // onShell marks every corner node of a usable shell element; pass one excludes those
            // nodes.
            bool[] onShell = new bool[JointNumber];
            foreach (ShellElementGeom geom in geoms)
                foreach (int n in geom.Nodes) onShell[n] = true;

            var sys = new EquationConstraintSystem(NEq);
            bool[] isSlave = new bool[JointNumber];
            bool[] usedAsHost = new bool[JointNumber];
            int slaves = 0;
            int rows = 0;

            // Pass one: each joint that is off every shell and is not a diaphragm node is tied to
            // any host element found.
            for (int j = 0; j < JointNumber; j++)
            {
                if (onShell[j] || (j < NodeIsDiaphram.Length && NodeIsDiaphram[j] > 0)) continue;
                ShellPointHost host;
                if (!TryFindShellHost(grid, j, null, out host)) continue;
                rows += AddShellPointConstraints(sys, j, host);
                isSlave[j] = true;
                slaves++;
            }

            bool anyAutoEdge = false;
            foreach (ShellElementGeom geom in geoms)
            {
                if (geom.AutoEdge)
                {
                    anyAutoEdge = true;
                    break;
                }
            }

            // Pass two runs only when some shell has auto edges. A shell corner that is neither a
            // slave nor a host yet may be tied to another auto-edge element that has no slave
            // corner. Marking that element's corners usedAsHost keeps them from becoming slaves
            // later. The filter reads isSlave live, so slaves made earlier in this pass block
            // their elements.
            if (anyAutoEdge)
            {
                for (int j = 0; j < JointNumber; j++)
                {
                    if (!onShell[j] || isSlave[j] || usedAsHost[j]) continue;
                    Func<ShellElementGeom, bool> acceptHost = e =>
                    {
                        if (!e.AutoEdge) return false;
                        foreach (int s in e.Nodes)
                            if (isSlave[s]) return false;
                        return true;
                    };
                    ShellPointHost host;
                    if (!TryFindShellHost(grid, j, acceptHost, out host)) continue;
                    rows += AddShellPointConstraints(sys, j, host);
                    isSlave[j] = true;
                    foreach (int hn in host.Elem.Nodes) usedAsHost[hn] = true;
                    slaves++;
                }
            }

            LastShellPointSlaves = slaves;
            LastShellPointConstraints = rows;
            // With no dependent equation the system is discarded, and the solve proceeds on the
            // full equation set.
            if (sys.DependentCount == 0) return;
            sys.Build();
            _eqConstraints = sys;
            DiagLog("SHELL_POINT_MPC: slaves=" + slaves.ToString() + " rows=" + rows.ToString()
                    + " dependent=" + sys.DependentCount.ToString() + " redundant=" + sys.RedundantCount.ToString()
                    + " NEq=" + NEq.ToString() + " reduced=" + sys.ReducedCount.ToString());
        }

        /// <summary>
        /// Adds TᵀkT for one element into the accumulator's upper triangle. terms[a] lists
        /// (equation, coefficient) pairs for local DOF a, and k(a, b) reads the element matrix.
        /// Every ordered pair (a, b) is visited, so each entry with p ≤ q receives its complete sum
        /// and entries with p &gt; q are never stored. Null or empty terms mark DOFs with no
        /// equation; zero or non-finite k values are dropped.
        /// </summary>
        private static void ScatterElement(ReducedStiffnessAccumulator acc, KeyValuePair<int, double>[][] terms, Func<int, int, double> k)
        {
            int n = terms.Length;
            for (int a = 0; a < n; a++)
            {
                KeyValuePair<int, double>[] rowTerms = terms[a];
                if (rowTerms == null || rowTerms.Length == 0) continue;
                for (int b = 0; b < n; b++)
                {
                    KeyValuePair<int, double>[] colTerms = terms[b];
                    if (colTerms == null || colTerms.Length == 0) continue;
                    double kab = k(a, b);
                    if (kab == 0.0 || double.IsNaN(kab) || double.IsInfinity(kab)) continue;
                    foreach (KeyValuePair<int, double> rt in rowTerms)
                        foreach (KeyValuePair<int, double> ct in colTerms)
                            if (rt.Key <= ct.Key) acc.AddFullUpper(rt.Key, ct.Key, rt.Value * ct.Value * kab);
                }
            }
        }

        /// <summary>
        /// A positive equation number maps to itself with coefficient 1. Zero or negative means no
        /// equation and gives null, so ScatterElement skips that DOF.
        /// </summary>
        private static KeyValuePair<int, double>[] SingleTerm(int eq)
        {
            return eq > 0 ? new KeyValuePair<int, double>[] { new KeyValuePair<int, double>(eq, 1.0) } : null;
        }

        /// <summary>
        /// Assembles stiffness through an accumulator built with the current _eqConstraints, so
        /// BuildShellPointConstraints must already have run. Frames use 14 DOFs from LMMatrix,
        /// shells use 24 (four corners by six) from NodeDofTerms, and springs use 6 from JointLM.
        /// Links and cables are added by their own routines.
        /// </summary>
        private ReducedStiffnessAccumulator AssembleReducedStiffness()
        {
            var acc = new ReducedStiffnessAccumulator(NEq, _eqConstraints);

            for (int el = 0; el < ElementNumberALL; el++)
            {
                var terms = new KeyValuePair<int, double>[14][];
                for (int i = 0; i < 14; i++) terms[i] = SingleTerm(LMMatrix[el, i]);
                int frame = el;
                ScatterElement(acc, terms, (a, b) => KLineElement_G_F[frame, a, b]);
            }

            // Shell stiffness is skipped under the same analysis flags that skip shell point
            // constraints.
            if (itIsBeamAnalysis == 0 && !FrameStaticLinearOnly && ElementJoint != null)
            {
                int count = Math.Min(ShellMesh.Number, ElementJoint.GetLength(0) - 1);
                for (int el = 1; el <= count; el++)
                {
                    var terms = new KeyValuePair<int, double>[24][];
                    bool ok = true;
                    for (int n = 0; n < 4 && ok; n++)
                    {
                        int node = ShellElementNode(el, n + 1);
                        if (node < 0)
                        {
                            ok = false;
                            break;
                        }
                        for (int dof = 0; dof < 6; dof++) terms[6 * n + dof] = NodeDofTerms(node, dof);
                    }
                    if (!ok) continue;
                    // Shell elements count from 1 here, but shellkglobal is indexed from 0.
                    int shell = el - 1;
                    ScatterElement(acc, terms, (a, b) => shellkglobal[shell, a, b]);
                }
            }

            for (int s = 0; s < SpringJoints; s++)
            {
                var terms = new KeyValuePair<int, double>[6][];
                for (int dof = 0; dof < 6; dof++) terms[dof] = SingleTerm(JointLM[s, dof]);
                int spring = s;
                ScatterElement(acc, terms, (a, b) => TJointMatrixJ[spring, a, b]);
            }

            AssembleLinearLinkStiffness(acc);
            AssembleCableStiffness(acc);
            return acc;
        }

        /// <summary>
        /// Maps a 1-based reduced equation index to its full equation number; without constraints
        /// the two are equal.
        /// </summary>
        private int ReducedEqToFull(int r1)
        {
            return _eqConstraints != null ? _eqConstraints.ReducedToFull(r1) : r1;
        }

        /// <summary>
        /// Builds a symmetrically scaled copy of the reduced stiffness, factors it as LDLT and
        /// returns the D pivots in piv. Each unpinned row is scaled by √diag so its scaled diagonal
        /// is 1, while pinned rows keep scale 1 and only a unit diagonal. Example: diagonals 4 and
        /// 9 with a coupling of 2 give scales 2 and 3 and a scaled entry of 2/6 ≈ 0.333.
        /// </summary>
        private bool TryFactorLdlt(
            ReducedStiffnessAccumulator acc, int nr, bool[] mech,
            out alglib.sparsedecompositionanalysis analysis, out double[] scale, out double[] piv)
        {
            analysis = null;
            scale = new double[nr];
            piv = null;

            for (int r = 0; r < nr; r++)
            {
                bool pinned = mech != null && mech[r];
                double d = 1.0;
                if (!pinned)
                {
                    d = acc.Diagonal(r + 1);
                    if (d <= 0.0 || double.IsNaN(d) || double.IsInfinity(d)) d = 1.0;
                }
                scale[r] = pinned ? 1.0 : Math.Sqrt(d);
            }

            var a = new alglib.sparsematrix();
            alglib.sparsecreate(nr, nr, out a);

            for (int r = 0; r < nr; r++)
            {
                bool pinned = mech != null && mech[r];
                // The diagonal is written as one, which matches d/(√d·√d), instead of being read
                // from acc.
                alglib.sparseset(a, r, r, 1.0 + 1e-15);
                if (pinned) continue;

                foreach (KeyValuePair<int, double> kv in acc.Row(r + 1))
                {
                    int c = kv.Key - 1;
                    // Only the upper triangle is stored, and entries in pinned columns are
                    // dropped, which decouples the pinned DOFs from all others.
                    if (c <= r || c >= nr || (mech != null && mech[c])) continue;
                    double v = kv.Value;
                    if (v == 0.0 || double.IsNaN(v) || double.IsInfinity(v)) continue;
                    alglib.sparseset(a, r, c, v / (scale[r] * scale[c]));
                }
            }

            // The isupper flag matches the upper-only fill above; a failed analysis fails the
            // whole attempt.
            if (!alglib.sparsecholeskyanalyze(a, true, 1, 0, out analysis)) return false;

            alglib.sparsematrix L;
            int[] pivoting;
            return alglib.sparsecholeskyfactorize(analysis, true, out L, out piv, out pivoting) && piv != null;
        }

        // Classifies LDLT pivots: a negative pivot marks the matrix indefinite, a near-zero one is collected
        // as a null DOF. Returns false if the pivots are missing or not finite.
        private bool ClassifyPivots(double[] piv, int[] inv, int nr, bool[] already, out bool indefinite, List<int> nulls)
        {
            indefinite = false;
            if (piv == null) { indefinite = true; return false; }
            // Pivots come in factor order. inv maps each position back to a reduced index, so both
            // nulls and already use reduced numbering.
            for (int k = 0; k < piv.Length && k < nr; k++)
            {
                double p = piv[k];
                if (double.IsNaN(p) || double.IsInfinity(p)) { indefinite = true; return false; }
                int red = (inv != null && k < inv.Length) ? inv[k] : k;
                if (red < 0 || red >= nr) continue;
                if (already != null && already[red]) continue;
                // A pivot below -1e-14 marks the matrix indefinite; values from there up to
                // MechPivotTol are zero-stiffness candidates.
                if (p < -1e-14) indefinite = true;
                else if (p <= MechPivotTol) nulls.Add(red);
            }
            return true;
        }

        // Human-readable list of restrained zero-stiffness DOFs (reduced index -> joint + DOF name).
        private string DescribeMech(List<int> found)
        {
            string sb = "";
            foreach (int r in found)
            {
                // r is 0-based while reduced equations are 1-based; joint numbers are shifted to
                // 1-based for the coordinate arrays.
                int e = ReducedEqToFull(r + 1);
                int joint = NEqNode[e] + 1;
                sb += " [joint " + joint.ToString() + " " + DofName(NEqDOF[e]) + " at ("
                    + JointXReal[joint].ToString("0.###") + ", " + JointYReal[joint].ToString("0.###") + ", " + JointZReal[joint].ToString("0.###") + ")]";
            }
            return sb;
        }

        // Solves the diagonally scaled LDLT system for the reduced vector; restrained zero-stiffness DOFs return 0.
        private double[] SolveLdlt(double[] rhs)
        {
            // Solves (S⁻¹KS⁻¹)y = S⁻¹b and then takes u = S⁻¹y, where S holds the √diag scales
            // from TryFactorLdlt. Pinned DOFs take zero load in and are zeroed on the way out.
            int nr = _ldltScale.Length;
            var v = new double[nr];
            for (int r = 0; r < nr; r++)
            {
                double b = (rhs != null && r < rhs.Length) ? rhs[r] : 0.0;
                if (_mechDof != null && _mechDof[r]) b = 0.0;
                v[r] = b / _ldltScale[r];
            }

            // spsymmsolve overwrites v in place with the solution.
            alglib.spchol.spsymmsolve(_ldltAnalysis.innerobj.analysis, v, null);

            for (int r = 0; r < nr; r++)
                v[r] = (_mechDof != null && _mechDof[r]) ? 0.0 : v[r] / _ldltScale[r];
            return v;
        }

        /// <summary>
        /// Returns a copy with the pinned DOFs zeroed and leaves the caller's vector unchanged;
        /// with null input or no pins it returns the input itself.
        /// </summary>
        private double[] MaskMechDofs(double[] v)
        {
            if (_mechDof == null || v == null) return v;
            var c = (double[])v.Clone();
            for (int r = 0; r < _mechDof.Length && r < c.Length; r++)
                if (_mechDof[r]) c[r] = 0.0;
            return c;
        }

        /// <summary>
        /// Solves K u = rhs with the factor SolvingequationsDirect1 left behind: the scaled LDLT
        /// when _useLdlt is set, otherwise the shifted Cholesky in aDirect with pivoting. With
        /// shell point constraints, the full-length load is reduced, solved, and expanded back to
        /// all NEq equations.
        /// </summary>
        private void SolveStiffness(double[] rhs, out double[] u)
        {
            if (_eqConstraints == null)
            {
                double[] b = MaskMechDofs(rhs);
                if (_useLdlt) u = SolveLdlt(b);
                else alglib.sparsespdsolveANAS(aDirect, pivoting, b, out u);
            }
            else
            {
                double[] rFull = rhs;
                // A shorter rhs is zero-padded and a longer one truncated to NEq before the
                // reduction.
                if (rFull.Length != NEq)
                {
                    rFull = new double[NEq];
                    Array.Copy(rhs, rFull, Math.Min(NEq, rhs.Length));
                }
                double[] rhsR = MaskMechDofs(_eqConstraints.ReduceVector(rFull));
                double[] ur;
                if (_useLdlt) ur = SolveLdlt(rhsR);
                else alglib.sparsespdsolveANAS(aDirect, pivoting, rhsR, out ur);
                u = _eqConstraints.ExpandVector(ur);
            }
        }

        // Direct solution of equilibrium equations
        private void SolvingequationsDirect1()
        {
            // The factorization state is reset first so that an empty or failed run leaves no
            // stale factor for SolveStiffness.
            LastStiffnessFactorizationOk = true;
            LastUnusedDofPins = 0;
            _mechDof = null;
            _useLdlt = false;
            _ldltAnalysis = null;
            _ldltScale = null;
            _modalKrN = 0;
            if (NEq == 0) return;
            BuildShellPointConstraints();
            ReducedStiffnessAccumulator acc = AssembleReducedStiffness();
            int nr = acc.Count;

            // Non-positive or non-finite diagonals are set to 1 and counted in LastUnusedDofPins,
            // so DOFs with no stiffness become isolated unit rows. maxDiagK is taken after this
            // replacement and sizes the later shift.
            double maxDiagK = 0.0;
            for (int i = 1; i <= nr; i++)
            {
                double d = acc.Diagonal(i);
                if (d <= 0.0 || double.IsNaN(d) || double.IsInfinity(d)) { d = 1.0; LastUnusedDofPins++; }
                if (d > maxDiagK) maxDiagK = d;
                acc.SetDiagonal(i, d);
            }

            bool[] mech = null;
            bool done = false;
            // Up to five LDLT attempts, each pinning the DOFs with near-zero pivots and
            // refactoring. Success needs a factor with no new null pivot and no negative pivot. A
            // failed analysis, a non-finite pivot or a negative pivot leaves the loop early for
            // the Cholesky path, as does running out of attempts. mech keeps any pins made so far.
            for (int attempt = 0; attempt < 5 && !done; attempt++)
            {
                alglib.sparsedecompositionanalysis ldltA;
                double[] ldltScale;
                double[] piv;
                if (!TryFactorLdlt(acc, nr, mech, out ldltA, out ldltScale, out piv)) break;
                // Needed to translate pivot positions back to reduced indices.
                int[] inv = ldltA.innerobj.analysis.inveffectiveperm;

                var nulls = new List<int>();
                if (!ClassifyPivots(piv, inv, nr, mech, out bool indefinite, nulls) || indefinite) break;
                if (nulls.Count == 0)
                {
                    _ldltAnalysis = ldltA;
                    _ldltScale = ldltScale;
                    _useLdlt = true;
                    _mechDof = mech;                 // restrained zero-stiffness DOFs, solution forced 0
                    LastStiffnessFactorizationOk = true;
                    done = true;
                    break;
                }
                if (mech == null) mech = new bool[nr];
                foreach (int r in nulls) mech[r] = true;
                // Published at once so the pins carry into the fallback path if later attempts
                // fail.
                _mechDof = mech;
                DiagLog("MECH_DOF_RESTRAINED: zero-stiffness mechanism. Restraining " + nulls.Count.ToString()
                        + " DOF(s), solution forced to 0 (like ETABS):" + DescribeMech(nulls)
                        + ". Remove the mechanism (restrain / keep a moment connection) to clear this warning.");
            }

            // CaptureModalKr receives the assembled accumulator; an exception only sets _modalKrN
            // to 0, and the static factor stays in place.
            if (done)
            {
                try { CaptureModalKr(acc); }
                catch (Exception ex) { _modalKrN = 0; DiagLog("Ritz Kr capture skipped: " + ex.Message); }
                return;
            }

            // Shift example: maxDiagK 1e12 gives max(1e-8, 1e-6) = 1e-6, and for maxDiagK below
            // 1e10 the 1e-8 floor wins. The shift is written into acc, so later readers of acc see
            // the shifted diagonal.
            double epsRel = 1e-18;                                  // eps = max(epsAbs, epsRel * max(diag(K)))
            double baseEps = Math.Max(1e-8, epsRel * maxDiagK);
            for (int i = 1; i <= nr; i++)
                acc.SetDiagonal(i, acc.Diagonal(i) + baseEps);

            DiagLog("PD_EPS_STIFF: eps=" + baseEps.ToString("0.###E0")
                    + "  epsRel=" + epsRel.ToString("0.###E0") + "  epsAbs=" + 1e-8.ToString("0.###E0")
                    + "  maxDiagK=" + maxDiagK.ToString("0.###E0")
                    + "  NEq=" + NEq.ToString() + " reduced=" + nr.ToString() + " unusedDOF=" + LastUnusedDofPins.ToString());

            double[,] denseK = null;
            double eps = baseEps;
            int retryCount = 0;

            // Each pass rebuilds aDirect from acc and tries Cholesky. There are at most five
            // tries, with the shift growing tenfold each time, so a base of 1e-8 ends at 1e-4.
            while (true)
            {
                aDirect = new alglib.sparsematrix();
                alglib.sparsecreate(nr, nr, out aDirect);
                // A dense mirror of up to 3000 equations feeds the bad-pivot search and the
                // failure dump; larger models skip those diagnostics.
                denseK = nr <= 3000 ? new double[nr, nr] : null;

                for (int i = 1; i <= nr; i++)
                {
                    // Pinned DOFs carry only a unit row, and their columns are skipped in every
                    // other row below.
                    if (mech != null && mech[i - 1])
                    {
                        // Restrained zero-stiffness DOF -> identity row, solution forced 0 (ETABS-style).
                        alglib.sparseset(aDirect, i - 1, i - 1, 1.0);
                        if (denseK != null) denseK[i - 1, i - 1] = 1.0;
                        continue;
                    }
                    // sparsecholeskyp is told to read the upper triangle, while the dense copy is
                    // filled symmetrically for the diagnostics.
                    foreach (KeyValuePair<int, double> kv in acc.Row(i))
                    {
                        if (mech != null && mech[kv.Key - 1]) continue;
                        double k = kv.Value;
                        if (k == 0.0 || double.IsNaN(k) || double.IsInfinity(k)) continue;
                        alglib.sparseset(aDirect, i - 1, kv.Key - 1, k);
                        if (denseK != null)
                        {
                            denseK[i - 1, kv.Key - 1] = k;
                            denseK[kv.Key - 1, i - 1] = k;
                        }
                    }
                }

                LastStiffnessFactorizationOk = alglib.sparsecholeskyp(aDirect, true, out pivoting);
                if (LastStiffnessFactorizationOk) break;

                if (retryCount >= 4) break;

                string bpInfo = "";
                if (denseK != null)
                {
                    double badPivot;
                    int badIdx = FindFirstBadPivot(denseK, nr, out badPivot);
                    if (badIdx >= 0)
                    {
                        int badEq = ReducedEqToFull(badIdx + 1);
                        int badNode = NEqNode[badEq] + 1;
                        bpInfo = " first bad pivot: joint " + badNode.ToString() + " " + DofName(NEqDOF[badEq])
                            + " at (" + JointXReal[badNode].ToString("0.###") + ", " + JointYReal[badNode].ToString("0.###") + ", " + JointZReal[badNode].ToString("0.###")
                            + ") pivot=" + badPivot.ToString("0.###E0") + " Kdiag=" + denseK[badIdx, badIdx].ToString("0.###E0");
                    }
                }

                double newEps = eps * 10.0;
                // acc already holds eps, so adding newEps - eps leaves each diagonal at its
                // original value plus newEps instead of summing every shift.
                for (int i = 1; i <= nr; i++)
                    acc.SetDiagonal(i, acc.Diagonal(i) + (newEps - eps));

                retryCount++;
                DiagLog("PD_EPS_RETRY: Cholesky failed with eps=" + eps.ToString("0.###E0") + " (zero-stiffness DOF / mechanism)."
                        + bpInfo + " Retrying with eps=" + newEps.ToString("0.###E0")
                        + " (attempt " + retryCount.ToString() + " of " + 4.ToString() + ").");

                eps = newEps;
            }

            if (LastStiffnessFactorizationOk && eps != baseEps)
                DiagLog("PD_EPS_RETRY: factorization succeeded with eps=" + eps.ToString("0.###E0")
                        + " (base " + baseEps.ToString("0.###E0") + "). The model has zero-stiffness DOF(s) (mechanism);"
                        + " results are valid only if no load acts on them. Restrain them to remove the warning.");

            // On final failure the pins are dropped and the failure reported, and
            // LastStiffnessFactorizationOk stays false for callers.
            if (!LastStiffnessFactorizationOk)
            {
                _mechDof = null;
                ReportFactorizationFailure(denseK, nr);
            }

            // Runs after the fallback whether it succeeded or not, with acc holding the shifted
            // diagonal.
            try { CaptureModalKr(acc); }
            catch (Exception ex) { _modalKrN = 0; DiagLog("Ritz Kr capture skipped: " + ex.Message); }
        }
        // Factorization failed (singular / indefinite stiffness): log diagnostics and tell the user.
        private void ReportFactorizationFailure(double[,] denseK, int nr)
        {
            string where = "";
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("---- Cholesky FAILED ----");
            sb.AppendLine("NEq=" + NEq.ToString() + " reduced=" + nr.ToString()
                          + " ElementNumberALL=" + ElementNumberALL.ToString()
                          + " ShellMesh.Number=" + ShellMesh.Number.ToString()
                          + " SpringJoints=" + SpringJoints.ToString()
                          + " unusedDOF=" + LastUnusedDofPins.ToString()
                          + " shellPointSlaves=" + LastShellPointSlaves.ToString());
            // Pivot details and the matrix dump need the dense copy, so models above 3000 reduced
            // equations log only the counts.
            if (denseK != null)
            {
                double badPivot;
                int badIdx = FindFirstBadPivot(denseK, nr, out badPivot);
                if (badIdx >= 0)
                {
                    int badEq = ReducedEqToFull(badIdx + 1);
                    int badNode = NEqNode[badEq] + 1;
                    int badDir = NEqDOF[badEq];
                    where = Environment.NewLine + "First bad pivot: eq " + badEq.ToString() + "  joint " + badNode.ToString()
                      + " " + DofName(badDir) + " at (" + JointXReal[badNode].ToString("0.###") + ", " + JointYReal[badNode].ToString("0.###") + ", " + JointZReal[badNode].ToString("0.###") + ")"
                      + "  pivot=" + badPivot.ToString("0.###E0") + "  Kdiag=" + denseK[badIdx, badIdx].ToString("0.###E0");
                    sb.AppendLine(where.Trim());
                }
                // Dumps every reduced row with its nonzero entries labelled by full equation
                // number, so the log can grow with the square of nr.
                for (int i = 0; i < nr; i++)
                {
                    int fe = ReducedEqToFull(i + 1);
                    sb.Append("  eq " + fe.ToString() + " joint " + (NEqNode[fe] + 1).ToString() + " " + DofName(NEqDOF[fe]) + " diag=" + denseK[i, i].ToString("0.###E0") + " row:");
                    for (int j = 0; j < nr; j++)
                        if (denseK[i, j] != 0.0) sb.Append(" [" + ReducedEqToFull(j + 1).ToString() + "]" + denseK[i, j].ToString("0.##E0"));
                    sb.AppendLine();
                }
            }

            DiagLog(sb.ToString());
            // The dialog appears only in interactive runs; headless analysis gets only the log.
            if (!IsHeadlessAnalyze())
                MessageBox.Show("Stiffness matrix is not positive definite. Check supports (possible mechanism)." + Environment.NewLine +
                                "NEq=" + NEq.ToString() + "  frames=" + ElementNumberALL.ToString() + "  shells=" + ShellMesh.Number.ToString() +
                                "  unusedDOF=" + LastUnusedDofPins.ToString() + where + Environment.NewLine + "Log: " + DiagPath,
                                "Analysis", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }
}
