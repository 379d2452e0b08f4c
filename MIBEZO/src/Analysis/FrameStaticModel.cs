/*
 * Builds and solves a linear static 3D frame model with six degrees of freedom per node: three
 * translations, then three rotations. Nodes must exist before frames reference them. AddFrame gets
 * the local axes, the Timoshenko stiffness with rigid end offsets and the transformation from
 * FrameLocalStiffness, and caches a global stiffness per element. Member loads accumulate as
 * equivalent end forces in both local and global axes, and nodal loads go into one vector. Solve
 * assembles a dense global matrix, drops restrained DOFs, ties rigid-diaphragm slaves to their
 * master through a transformation matrix, and solves by Gauss-Jordan elimination. It then stores
 * displacements, reactions and local member forces; SolvePDelta repeats Solve with geometric
 * stiffness taken from the axial forces.
 */
using System;
using System.Collections.Generic;

namespace MIBEZO.Analysis
{
    public sealed class FrameSectionProps
    {
        /// <summary>
        /// Section data handed to FrameLocalStiffness. E and A also give the axial force in the
        /// P-delta update, and A and J go into the geometric stiffness.
        /// </summary>
        public double E, G, A, As2, As3, I22, I33, J;
    }

    public sealed class FrameStaticModel
    {
        private readonly List<double[]> _xyz = new List<double[]>();
        /// <summary>
        /// Six restraint flags per node, where 1 means restrained; Solve leaves those DOFs out.
        /// </summary>
        private readonly List<int[]> _fix = new List<int[]>();
        private readonly List<Elem> _elems = new List<Elem>();

        /// <summary>
        /// Three parallel lists with one entry per spring. Solve adds each stiffness on the
        /// diagonal of its global DOF, so repeated springs on one DOF add up.
        /// </summary>
        private readonly List<double> _springK = new List<double>();
        private readonly List<int> _springNode = new List<int>();
        private readonly List<int> _springDof = new List<int>();

        /// <summary>
        /// Nodal load vector indexed node·6 + dof, created lazily and resized by EnsureP.
        /// </summary>
        private double[] _p;

        private readonly List<Diaph> _diaphs = new List<Diaph>();

        public int AddNode(double x, double y, double z)
        {
            _xyz.Add(new double[] { x, y, z });
            _fix.Add(new int[6]);
            return _xyz.Count - 1;
        }

        /// <summary>
        /// Overwrites all six flags of the node, so a later call replaces earlier restraints
        /// instead of adding to them.
        /// </summary>
        public void Fix(int node, bool ux, bool uy, bool uz, bool rx, bool ry, bool rz)
        {
            var f = _fix[node];
            f[0] = ux ? 1 : 0;
            f[1] = uy ? 1 : 0;
            f[2] = uz ? 1 : 0;
            f[3] = rx ? 1 : 0;
            f[4] = ry ? 1 : 0;
            f[5] = rz ? 1 : 0;
        }

        /// <summary>
        /// Both nodes must already exist. refX/refY/refZ give the reference vector that orients the
        /// local axes, and the returned index is what every element-level method takes.
        /// </summary>
        public int AddFrame(int nI, int nJ, FrameSectionProps sec,
            double refX = 0, double refY = 0, double refZ = 1,
            double offsetI = 0, double offsetJ = 0)
        {
            var e = new Elem { I = nI, J = nJ, Sec = sec, OffsetI = offsetI, OffsetJ = offsetJ };
            double[] xi = _xyz[nI], xj = _xyz[nJ];
            e.Length = Math.Sqrt((xj[0] - xi[0]) * (xj[0] - xi[0]) +
                                 (xj[1] - xi[1]) * (xj[1] - xi[1]) +
                                 (xj[2] - xi[2]) * (xj[2] - xi[2]));
            FrameLocalStiffness.LocalAxesFromElement(xi[0], xi[1], xi[2], xj[0], xj[1], xj[2],
                refX, refY, refZ, e.R3);
            FrameLocalStiffness.FillTimoshenkoWithRigidEnds(e.Kl,
                sec.E, sec.A, sec.G, sec.J, sec.I22, sec.I33, sec.As2, sec.As3, e.Length,
                offsetI, offsetJ, out e.Faiy, out e.Faiz);
            FrameLocalStiffness.FillTransform(e.T, e.R3);
            RefreshGlobalStiffness(e);
            _elems.Add(e);
            return _elems.Count - 1;
        }

        /// <summary>
        /// Releases the local moment at index 5 (end I) and/or 11 (end J). Only equivalent loads
        /// already in FeqLocal are condensed, using a copy of Kl taken before the release; loads
        /// added later go through AddLocalLoad, which only adds them.
        /// </summary>
        public void ReleaseMoments33(int elem, bool atI, bool atJ)
        {
            Elem e = _elems[elem];
            double[,] kl = (double[,])e.Kl.Clone();
            FrameLocalStiffness.CondenseReleasedForce(kl, e.FeqLocal, atI, atJ, false, false);

            double[] release = new double[12];
            // All slots start at −1, and only the released ones are set to 0 before
            // ApplyEndReleases reads the array.
            for (int i = 0; i < 12; i++) release[i] = -1d;
            if (atI) release[5] = 0d;
            if (atJ) release[11] = 0d;

            double[,] kSaved = new double[12, 12];
            // A false return throws before the global stiffness and the global loads are
            // refreshed.
            if (!FrameLocalStiffness.ApplyEndReleases(e.Kl, release, kSaved))
                throw new InvalidOperationException("Release condensation failed (mechanism).");

            RefreshGlobalStiffness(e);
            // FeqGlobal is rebuilt as Tᵀ·FeqLocal so it matches the condensed local loads.
            for (int i = 0; i < 12; i++) e.FeqGlobal[i] = 0d;
            for (int i = 0; i < 12; i++)
            {
                double s = 0d;
                for (int k = 0; k < 12; k++) s += e.T[k, i] * e.FeqLocal[k];
                e.FeqGlobal[i] = s;
            }
        }

        public void AddSpring(int node, int globalDof, double k)
        {
            _springNode.Add(node);
            _springDof.Add(globalDof);
            _springK.Add(k);
        }

        /// <summary>
        /// Ties UX, UY and RZ of each listed node to a master, the node closest in plan to the
        /// joints' centroid; the strict comparison keeps the earlier node on ties. Example: nodes
        /// at (0,0), (4,0) and (4,3) have centroid (8/3, 1), so the second node, at squared
        /// distance 25/9, becomes master.
        /// </summary>
        public int AddRigidDiaphragm(params int[] nodes)
        {
            if (nodes == null || nodes.Length < 2)
                throw new ArgumentException("A rigid diaphragm needs at least two joints.");

            var d = new Diaph();
            double sx = 0, sy = 0;
            for (int i = 0; i < nodes.Length; i++)
            {
                int n = nodes[i];
                if (n < 0 || n >= _xyz.Count) throw new ArgumentOutOfRangeException("nodes");
                d.Nodes.Add(n);
                sx += _xyz[n][0];
                sy += _xyz[n][1];
            }
            d.Xm = sx / nodes.Length;
            d.Ym = sy / nodes.Length;

            double best = double.MaxValue;
            d.Master = nodes[0];
            for (int i = 0; i < d.Nodes.Count; i++)
            {
                int nd = d.Nodes[i];
                double dx = _xyz[nd][0] - d.Xm;
                double dy = _xyz[nd][1] - d.Ym;
                double r = dx * dx + dy * dy;
                if (r < best) { best = r; d.Master = nd; }
            }
            _diaphs.Add(d);
            return _diaphs.Count - 1;
        }

        /// <summary>
        /// Returns the first diaphragm that lists the node as a non-master member; a node that is
        /// master of one diaphragm can still be found as a slave of another.
        /// </summary>
        private bool IsDiaphragmSlave(int node, out Diaph d)
        {
            d = null;
            for (int k = 0; k < _diaphs.Count; k++)
            {
                Diaph dd = _diaphs[k];
                if (node == dd.Master) continue;
                for (int i = 0; i < dd.Nodes.Count; i++)
                    if (dd.Nodes[i] == node) { d = dd; return true; }
            }
            return false;
        }

        /// <summary>
        /// Loads the clear span between the rigid offsets; if that span is 1e-4 of the length or
        /// less, the full length is used. Example: L = 5 with offsets 2.5 and 2.5 leaves 0, so 5 is
        /// used.
        /// </summary>
        public void AddUniformLocal(int elem, double q, int localAxis)
        {
            Elem e = _elems[elem];
            double[] f = new double[12];
            double lClear = e.Length - e.OffsetI - e.OffsetJ;
            if (lClear <= e.Length * 1.0e-4) lClear = e.Length;
            FrameLocalStiffness.UniformLoadLocal(q, lClear, localAxis, f);
            FrameLocalStiffness.TransformLoadThroughRigidArms(f, e.OffsetI, e.OffsetJ);
            AddLocalLoad(e, f);
        }

        public void AddPointLocal(int elem, double p, double distFromI, int localAxis)
        {
            Elem e = _elems[elem];
            var f = new double[12];
            double lClear = e.Length - e.OffsetI - e.OffsetJ;
            if (lClear <= e.Length * 1.0e-4) lClear = e.Length;
            // distFromI is measured from node I, so OffsetI is subtracted to place the load on the
            // clear span.
            FrameLocalStiffness.PointLoadLocal(p, distFromI - e.OffsetI, lClear, localAxis, f);
            FrameLocalStiffness.TransformLoadThroughRigidArms(f, e.OffsetI, e.OffsetJ);
            AddLocalLoad(e, f);
        }

        /// <summary>
        /// Adds to any force already on that DOF; dof runs 0-5 in the Fix order.
        /// </summary>
        public void AddNodalForce(int node, int dof, double value)
        {
            EnsureP();
            _p[node * 6 + dof] += value;
        }

        /// <summary>
        /// Accumulates into both FeqLocal and FeqGlobal, the latter through Tᵀ·f.
        /// </summary>
        private void AddLocalLoad(Elem e, double[] fLocal)
        {
            for (int i = 0; i < 12; i++) e.FeqLocal[i] += fLocal[i];
            for (int i = 0; i < 12; i++)
            {
                double s = 0d;
                for (int k = 0; k < 12; k++) s += e.T[k, i] * fLocal[k];
                e.FeqGlobal[i] += s;
            }
        }

        /// <summary>
        /// Reallocates when the node count has changed since the last call and copies the old
        /// entries. Nodes are only appended, so loads added before later nodes keep their places.
        /// </summary>
        private void EnsureP()
        {
            if (_p != null && _p.Length == _xyz.Count * 6) return;
            double[] p = new double[_xyz.Count * 6];
            if (_p != null) Array.Copy(_p, p, Math.Min(_p.Length, p.Length));
            _p = p;
        }

        /// <summary>
        /// Results of the last Solve; null until Solve has run.
        /// </summary>
        private double[] _u;
        private double[] _reac;
        private double[] _pAssembled;

        /// <summary>
        /// Number of Solve calls made by the last SolvePDelta, and whether its tolerance was met.
        /// </summary>
        public int LastPDeltaIterations { get; private set; }
        public bool LastPDeltaConverged { get; private set; }

        /// <summary>
        /// Kg is the global form of the elastic plus geometric local stiffness, so it must be
        /// refreshed whenever either of them changes.
        /// </summary>
        private void RefreshGlobalStiffness(Elem e)
        {
            double[,] kSum = new double[12, 12];
            for (int i = 0; i < 12; i++)
                for (int k = 0; k < 12; k++) kSum[i, k] = e.Kl[i, k] + e.KgeomLocal[i, k];
            FrameLocalStiffness.TransformToGlobal(kSum, e.T, e.Kg);
        }

        private void UpdateGeometricFromAxial()
        {
            for (int idx = 0; idx < _elems.Count; idx++)
            {
                Elem e = _elems[idx];
                double lBend = e.Length - e.OffsetI - e.OffsetJ;
                if (lBend <= e.Length * 1.0e-4) lBend = e.Length;
                // Axial force from the local axial elongation of the last solve over the clear
                // length: EA = 1000, lBend = 2 and elongation −0.001 give n = −0.5.
                double n = e.Sec.E * e.Sec.A / lBend * (e.Ulocal[6] - e.Ulocal[0]);
                FrameLocalStiffness.FillGeometricStiffness(e.KgeomLocal, n, lBend,
                    e.Faiy, e.Faiz, e.Sec.A, e.Sec.J);
                if (e.OffsetI != 0 || e.OffsetJ != 0)
                    FrameLocalStiffness.ApplyRigidArms(e.KgeomLocal, e.OffsetI, e.OffsetJ);
                RefreshGlobalStiffness(e);
            }
        }

        /// <summary>
        /// The first Solve runs with geometric stiffness cleared, so it gives the linear solution,
        /// and each later pass rebuilds the geometric stiffness from the previous displacements.
        /// Convergence compares the largest DOF change with relTol times the largest displacement,
        /// floored at 1e-12. If maxIter ≤ 1, it stops after the linear solve with
        /// LastPDeltaConverged true.
        /// </summary>
        public void SolvePDelta(int maxIter = 20, double relTol = 1.0e-8)
        {
            for (int e = 0; e < _elems.Count; e++)
            {
                for (int i = 0; i < 12; i++)
                    for (int k = 0; k < 12; k++) _elems[e].KgeomLocal[i, k] = 0d;
                RefreshGlobalStiffness(_elems[e]);
            }
            Solve();
            LastPDeltaIterations = 1;
            LastPDeltaConverged = true;
            if (maxIter <= 1) return;

            int ndof = _xyz.Count * 6;
            for (int iter = 1; iter < maxIter; iter++)
            {
                double[] uOld = (double[])_u.Clone();
                UpdateGeometricFromAxial();
                Solve();
                LastPDeltaIterations = iter + 1;

                double diff = 0d, scale = 0d;
                for (int i = 0; i < ndof; i++)
                {
                    double d = Math.Abs(_u[i] - uOld[i]);
                    if (d > diff) diff = d;
                    double a = Math.Abs(_u[i]);
                    if (a > scale) scale = a;
                }
                if (diff <= relTol * Math.Max(1.0e-12, scale))
                {
                    LastPDeltaConverged = true;
                    return;
                }
            }
            LastPDeltaConverged = false;
        }

        /// <summary>
        /// Each call reassembles from scratch, so the loads, springs, releases and geometric
        /// stiffness set before it all take effect.
        /// </summary>
        public void Solve()
        {
            int n = _xyz.Count;
            int ndof = n * 6;
            EnsureP();

            // Applied loads are the nodal vector plus each element's equivalent end forces in
            // global axes.
            _pAssembled = new double[ndof];
            Array.Copy(_p, _pAssembled, ndof);
            for (int e = 0; e < _elems.Count; e++)
            {
                Elem el = _elems[e];
                int[] gi = Map(el);
                for (int i = 0; i < 12; i++) _pAssembled[gi[i]] += el.FeqGlobal[i];
            }

            // Dense ndof×ndof matrix with ndof = 6 × node count; memory grows with its square and
            // elimination time with its cube.
            double[,] k = new double[ndof, ndof];
            for (int e = 0; e < _elems.Count; e++)
            {
                Elem el = _elems[e];
                int[] gi = Map(el);
                for (int i = 0; i < 12; i++)
                    for (int j = 0; j < 12; j++)
                        k[gi[i], gi[j]] += el.Kg[i, j];
            }

            for (int s = 0; s < _springK.Count; s++)
                k[_springNode[s] * 6 + _springDof[s], _springNode[s] * 6 + _springDof[s]] += _springK[s];

            // Free DOFs are the unrestrained ones. For diaphragm slaves, UX, UY and RZ (indices 0,
            // 1, 5) are also dropped, because BuildDiaphragmT expresses them through the master.
            var free = new List<int>();
            for (int i = 0; i < n; i++)
            {
                Diaph dia; bool isSlave = IsDiaphragmSlave(i, out dia);
                for (int d = 0; d < 6; d++)
                {
                    if (_fix[i][d] == 1) continue;
                    if (isSlave && (d == 0 || d == 1 || d == 5)) continue;
                    free.Add(i * 6 + d);
                }
            }
            int nf = free.Count;

            // Without diaphragms, the free rows and columns are extracted directly, and restrained
            // DOFs keep zero displacement.
            if (_diaphs.Count == 0)
            {
                double[,] kff = new double[nf, nf];
                double[] pf = new double[nf];
                for (int a = 0; a < nf; a++)
                {
                    pf[a] = _pAssembled[free[a]];
                    for (int b = 0; b < nf; b++) kff[a, b] = k[free[a], free[b]];
                }
                double[] uf = SolveDense(kff, pf);
                _u = new double[ndof];
                for (int a = 0; a < nf; a++) _u[free[a]] = uf[a];
            }
            else
            {
                // With diaphragms, the reduced system is Tᵀ·K·T·u_r = Tᵀ·p, and the full
                // displacements are T·u_r; zero entries of T are skipped in the first product.
                double[,] T = BuildDiaphragmT(ndof, free);
                double[,] TtK = new double[nf, ndof];
                for (int a = 0; a < nf; a++)
                    for (int b = 0; b < ndof; b++)
                    {
                        double s = 0;
                        for (int cIdx = 0; cIdx < ndof; cIdx++)
                            if (T[cIdx, a] != 0) s += T[cIdx, a] * k[cIdx, b];
                        TtK[a, b] = s;
                    }
                double[,] kRed = new double[nf, nf];
                double[] pRed = new double[nf];
                for (int a = 0; a < nf; a++)
                {
                    double sp = 0;
                    for (int i = 0; i < ndof; i++) if (T[i, a] != 0) sp += T[i, a] * _pAssembled[i];
                    pRed[a] = sp;
                    for (int b = 0; b < nf; b++)
                    {
                        double s = 0;
                        for (int cI = 0; cI < ndof; cI++) s += TtK[a, cI] * T[cI, b];
                        kRed[a, b] = s;
                    }
                }
                double[] uRed = SolveDense(kRed, pRed);
                _u = new double[ndof];
                for (int i = 0; i < ndof; i++)
                {
                    double s = 0;
                    for (int a = 0; a < nf; a++) s += T[i, a] * uRed[a];
                    _u[i] = s;
                }
            }

            // Reactions are K·u − p at every DOF, so restrained DOFs give the support forces.
            _reac = new double[ndof];
            for (int a = 0; a < ndof; a++)
            {
                double s = 0;
                for (int b = 0; b < ndof; b++) s += k[a, b] * _u[b];
                _reac[a] = s - _pAssembled[a];
            }

            // Member end forces in local axes are (Kl + KgeomLocal)·u_local minus the equivalent
            // loads, so span loads show up in the end forces.
            for (int e = 0; e < _elems.Count; e++)
            {
                Elem el = _elems[e];
                int[] gi = Map(el);
                double[] uG = new double[12];
                for (int i = 0; i < 12; i++) uG[i] = _u[gi[i]];
                for (int i = 0; i < 12; i++)
                {
                    double s = 0;
                    for (int k2 = 0; k2 < 12; k2++) s += el.T[i, k2] * uG[k2];
                    el.Ulocal[i] = s;
                }
                for (int i = 0; i < 12; i++)
                {
                    double s = 0;
                    for (int k2 = 0; k2 < 12; k2++) s += (el.Kl[i, k2] + el.KgeomLocal[i, k2]) * el.Ulocal[k2];
                    el.Flocal[i] = s - el.FeqLocal[i];
                }
            }
        }

        /// <summary>
        /// Columns are the reduced unknowns: identity on free DOFs, plus rigid in-plane motion for
        /// each slave, where ux = ux_m − dy·rz_m, uy = uy_m + dx·rz_m and rz = rz_m. Example: a
        /// slave at dx = 3, dy = 4 with master rz = 0.01 gets −0.04 in ux and 0.03 in uy.
        /// </summary>
        private double[,] BuildDiaphragmT(int ndof, List<int> free)
        {
            int nf = free.Count;
            double[,] t = new double[ndof, nf];
            // Maps a global DOF to its reduced column, or −1 when it is not free. A master DOF
            // that is not free adds no term, so the slave gets nothing from that DOF.
            int[] machine = new int[ndof];
            for (int i = 0; i < ndof; i++) machine[i] = -1;
            for (int a = 0; a < nf; a++) machine[free[a]] = a;
            for (int a = 0; a < nf; a++) t[free[a], a] = 1.0;

            for (int di = 0; di < _diaphs.Count; di++)
            {
                Diaph dia = _diaphs[di];
                int im = machine[dia.Master * 6 + 0];
                int jm = machine[dia.Master * 6 + 1];
                int rm = machine[dia.Master * 6 + 5];
                for (int k = 0; k < dia.Nodes.Count; k++)
                {
                    int nd = dia.Nodes[k];
                    if (nd == dia.Master) continue;
                    double dx = _xyz[nd][0] - _xyz[dia.Master][0];
                    double dy = _xyz[nd][1] - _xyz[dia.Master][1];
                    int uI = nd * 6 + 0, uJ = nd * 6 + 1, rR = nd * 6 + 5;
                    if (im >= 0) t[uI, im] = 1.0;
                    if (rm >= 0) t[uI, rm] = -dy;
                    if (jm >= 0) t[uJ, jm] = 1.0;
                    if (rm >= 0) t[uJ, rm] = dx;
                    if (rm >= 0) t[rR, rm] = 1.0;
                }
            }
            return t;
        }

        /// <summary>
        /// Element DOF order: the six DOFs of node I, then the six of node J.
        /// </summary>
        private static int[] Map(Elem e)
        {
            return new int[]
            {
                e.I * 6 + 0, e.I * 6 + 1, e.I * 6 + 2, e.I * 6 + 3, e.I * 6 + 4, e.I * 6 + 5,
                e.J * 6 + 0, e.J * 6 + 1, e.J * 6 + 2, e.J * 6 + 3, e.J * 6 + 4, e.J * 6 + 5
            };
        }

        /// <summary>
        /// These read arrays filled by Solve and fail if it has not run.
        /// </summary>
        public double U(int node, int dof) { return _u[node * 6 + dof]; }
        public double Reaction(int node, int dof) { return _reac[node * 6 + dof]; }
        public double ElementForce(int elem, int localDof) { return _elems[elem].Flocal[localDof]; }

        public int ElementCount { get { return _elems.Count; } }
        public int NodeCount { get { return _xyz.Count; } }
        public int NodalDofCount { get { return _xyz.Count * 6; } }
        public double Length(int elem) { return _elems[elem].Length; }

        public void CopyU(double[] dest)
        {
            if (_u == null) throw new InvalidOperationException("Solve first.");
            if (dest == null || dest.Length != _u.Length) throw new ArgumentException("dest must be NodalDofCount long.");
            Array.Copy(_u, dest, _u.Length);
        }

        public void CopyReactions(double[] dest)
        {
            if (_reac == null) throw new InvalidOperationException("Solve first.");
            if (dest == null || dest.Length != _reac.Length) throw new ArgumentException("dest must be NodalDofCount long.");
            Array.Copy(_reac, dest, _reac.Length);
        }

        /// <summary>
        /// Sums applied load plus reaction over all nodes for each global translation. Since the
        /// reaction is K·u − p, this equals the sum of K·u in each direction. Solve must run first.
        /// </summary>
        public void GlobalLoadBalance(out double sx, out double sy, out double sz)
        {
            sx = sy = sz = 0d;
            for (int i = 0; i < _xyz.Count; i++)
            {
                sx += _pAssembled[i * 6 + 0] + _reac[i * 6 + 0];
                sy += _pAssembled[i * 6 + 1] + _reac[i * 6 + 1];
                sz += _pAssembled[i * 6 + 2] + _reac[i * 6 + 2];
            }
        }

        /// <summary>
        /// Gauss-Jordan elimination with partial pivoting on copies of a and b. Each pivot row is
        /// scaled to 1 and eliminated from every other row, so x ends as the solution without back
        /// substitution. A pivot below 1e-30 in absolute value throws; the test is absolute, not
        /// scaled.
        /// </summary>
        private static double[] SolveDense(double[,] a, double[] b)
        {
            int n = b.Length;
            var m = new double[n, n];
            var x = new double[n];
            for (int i = 0; i < n; i++)
            {
                x[i] = b[i];
                for (int c = 0; c < n; c++) m[i, c] = a[i, c];
            }

            for (int k = 0; k < n; k++)
            {
                int piv = k;
                double best = Math.Abs(m[k, k]);
                for (int r = k + 1; r < n; r++)
                    if (Math.Abs(m[r, k]) > best) { best = Math.Abs(m[r, k]); piv = r; }
                if (best < 1e-30)
                    throw new InvalidOperationException("Singular stiffness (mechanism or missing restraint).");
                if (piv != k)
                {
                    for (int c = 0; c < n; c++) { double t = m[k, c]; m[k, c] = m[piv, c]; m[piv, c] = t; }
                    double tx = x[k]; x[k] = x[piv]; x[piv] = tx;
                }

                double key = m[k, k];
                for (int c = k; c < n; c++) m[k, c] /= key;
                x[k] /= key;

                for (int r = 0; r < n; r++)
                {
                    if (r == k) continue;
                    double f = m[r, k];
                    if (f == 0.0) continue;
                    for (int c = k; c < n; c++) m[r, c] -= f * m[k, c];
                    x[r] -= f * x[k];
                }
            }
            return x;
        }

        /// <summary>
        /// Kl is the elastic local stiffness (condensed after releases), KgeomLocal the geometric
        /// part and Kg the global form of their sum. T maps global to local (Ulocal = T·u),
        /// Faiy/Faiz are the shear parameters returned with Kl, and Solve fills Ulocal and Flocal.
        /// </summary>
        private sealed class Elem
        {
            public int I, J;
            public FrameSectionProps Sec;
            public double Length;
            public double OffsetI, OffsetJ;
            public double Faiy, Faiz;
            public double[,] R3 = new double[3, 3];
            public double[,] Kl = new double[12, 12];
            public double[,] KgeomLocal = new double[12, 12];
            public double[,] Kg = new double[12, 12];
            public double[,] T = new double[12, 12];
            public double[] FeqLocal = new double[12];
            public double[] FeqGlobal = new double[12];
            public double[] Ulocal = new double[12];
            public double[] Flocal = new double[12];
        }

        /// <summary>
        /// Master is the node whose UX, UY and RZ the other nodes follow; Xm, Ym is the plan
        /// centroid used to pick it.
        /// </summary>
        private sealed class Diaph
        {
            public int Master;
            public double Xm, Ym;
            public readonly List<int> Nodes = new List<int>();
        }
    }
}
