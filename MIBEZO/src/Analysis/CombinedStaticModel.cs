/*
 * Builds and solves a linear static model of frame members and four-node shells in which every
 * node carries six DOFs (three translations, three rotations) numbered node*6+dof. Nodes,
 * restraints, elements, loads, shell ties and penalty springs are added first. Element stiffnesses
 * are formed and turned to global axes as they are added, and member loads become global
 * equivalent nodal loads. Solve copies these, optionally re-expresses shell-node DOFs in a
 * per-shell basis through a matrix G, assembles a dense matrix with loads and penalties, drops
 * restrained DOFs and solves, reducing tie constraints first when any exist. Displacements,
 * reactions, end forces and the residual are read from what the last Solve stored, so they need a
 * prior Solve.
 */
using System;
using System.Collections.Generic;

namespace MIBEZO.Analysis
{
    /// <summary>
    /// Direct-stiffness assembly + static solve for a combined linear model:
    /// frame nodes (6 DOF) + shell nodes (6 DOF). Solver-independent: pure .NET.
    /// </summary>
    public sealed class CombinedStaticModel
    {
        /// <summary>
        /// Node coordinates {x, y, z}; the list index is the node number used everywhere else, and
        /// _fix stays index-aligned with it because AddNode appends to both.
        /// </summary>
        private readonly List<double[]> _xyz = new List<double[]>();
        /// <summary>
        /// Six restraint flags per node in the order ux, uy, uz, rx, ry, rz; 1 means the DOF is
        /// held at zero displacement and is left out of the solved system.
        /// </summary>
        private readonly List<int[]> _fix = new List<int[]>();
        /// <summary>
        /// Shell elements in insertion order; TryPlateGAtNode and TryShellNormalAt take the first
        /// shell in this order that contains a node, so the order decides which shell's axes a
        /// shared node uses.
        /// </summary>
        private readonly List<ShellQuad> _shells = new List<ShellQuad>();
        /// <summary>
        /// Frame elements in insertion order; the int returned by AddFrame indexes this list and
        /// every per-element method uses that index.
        /// </summary>
        private readonly List<FrameElem> _frames = new List<FrameElem>();
        /// <summary>
        /// When true, Solve converts nodal loads at shell nodes and each shell stiffness into the
        /// packed basis given by the shell's G, and SolveTied and ResidualResultant also apply G at
        /// shell nodes.
        /// </summary>
        public bool ApplyShellPlatePack { get; set; } = true;
        /// <summary>프레임 plate-pack: true면 같은 판에 붙은 프레임 노드 변위를 판 packed와 위상 맞춘 뒤 연결.</summary>
        public bool ApplyFramePlatePack { get; set; } = true;
        /// <summary>
        /// Tie constraints collected by TieNodeToShell; a non-empty list makes Solve go through
        /// SolveTied instead of the plain dense solve.
        /// </summary>
        private readonly List<ShellTie> _ties = new List<ShellTie>();

        /// <summary>
        /// Accumulated nodal loads over all global DOFs, in physical axes; EnsureP grows it when
        /// nodes are added after loads, and Solve only reads a copy so repeated solves do not alter
        /// it.
        /// </summary>
        private double[] _p;
        /// <summary>
        /// Displacements from the last Solve, over all global DOFs; restrained entries stay 0, and
        /// at shell nodes the values are in the packed basis when plate packing was applied.
        /// </summary>
        private double[] _u;
        /// <summary>
        /// Assembled global matrix from the last Solve (after packing, frames, coplanar terms and
        /// penalties, before tie reduction); Reaction and Kij read it.
        /// </summary>
        private double[,] _lastK;
        /// <summary>
        /// Load vector that went with _lastK, including frame equivalent loads and packed
        /// conversion, so Reaction computes K·u − P on the same basis.
        /// </summary>
        private double[] _lastP;

        /// <summary>
        /// Static, so the setting is shared by every instance; 1 flips the drilling-rotation
        /// coupling of shell corners that meet a coplanar frame, 2 does that and also adds the
        /// coplanar chord stiffness for frames.
        /// </summary>
        public static int CoplanarJoinMode;

        /// <summary>판 로컬축(ex, ey, ez)에서 packed 변환 G를 만드는 사용자 함수(null이면 기본).</summary>
        public Func<double[], double[], double[], double[,]> CustomSolverPackG { get; set; }

        /// <summary>프레임 pack 시 I/J 단 G를 서로 바꿔 적용.</summary>
        public bool FramePackSwapEnds { get; set; }

        /// <summary>
        /// Appends a node with all six DOFs free and returns its index; duplicates are not checked
        /// here, so two nodes at the same point stay unconnected unless an element, tie or penalty
        /// joins them.
        /// </summary>
        public int AddNode(double x, double y, double z)
        {
            _xyz.Add(new[] { x, y, z });
            _fix.Add(new[] { 0, 0, 0, 0, 0, 0 });
            return _xyz.Count - 1;
        }

        /// <summary>
        /// Linear scan returning the lowest-index node within tol of the point, or -1; comparing
        /// squared distances avoids a square root.
        /// </summary>
        public int FindNode(double x, double y, double z, double tol = 1e-6)
        {
            for (int i = 0; i < _xyz.Count; i++)
            {
                double dx = _xyz[i][0] - x, dy = _xyz[i][1] - y, dz = _xyz[i][2] - z;
                // Example with tol = 1e-6: a node at (0, 0, 5e-7) gives 2.5e-13 ≤ 1e-12 and
                // matches a query at (0, 0, 0); one at (0, 0, 2e-6) gives 4e-12 and does not.
                if (dx * dx + dy * dy + dz * dz <= tol * tol) return i;
            }
            return -1;
        }

        /// <summary>
        /// Reuses an existing node within tol or creates one, which lets elements built from
        /// coordinates share nodes and therefore connect.
        /// </summary>
        public int GetOrAddNode(double x, double y, double z, double tol = 1e-6)
        {
            int i = FindNode(x, y, z, tol);
            return i >= 0 ? i : AddNode(x, y, z);
        }

        /// <summary>
        /// Overwrites all six flags at once, so a later call can also release DOFs; PinDof instead
        /// sets a single flag without touching the others.
        /// </summary>
        public void Fix(int node, bool ux, bool uy, bool uz, bool rx, bool ry, bool rz)
        {
            var f = _fix[node];
            f[0] = ux ? 1 : 0; f[1] = uy ? 1 : 0; f[2] = uz ? 1 : 0;
            f[3] = rx ? 1 : 0; f[4] = ry ? 1 : 0; f[5] = rz ? 1 : 0;
        }

        /// <summary>노드 DOF 1개를 강지지(한 점 하중 지지 등).</summary>
        public void PinDof(int node, int dof) => _fix[node][dof] = 1;

        /// <summary>
        /// 노드를 가장 가까운 셸 사각형에 스냅해 강결(4노드 보간 + 편심 오프셋).
        /// inPlaneTol(면내), normalTol(면외). Solve() 전에 호출.
        /// </summary>
        public bool TieNodeToShell(int slave, double inPlaneTol = 0.005, double normalTol = 0.5)
        {
            // The slave is compared against every shell, and the best candidate is kept as a new
            // ShellTie rather than modifying an existing one.
            var p = _xyz[slave];
            ShellTie best = null;
            double bestScore = double.MaxValue;
            foreach (var q in _shells)
            {
                // A shell that already has the slave as a corner is skipped, since tying a node to
                // its own element would make it constrain itself.
                if (Array.IndexOf(q.N, slave) >= 0) continue;
                var corners = new double[4][];
                for (int m = 0; m < 4; m++) corners[m] = _xyz[q.N[m]];
                double[] w, proj;
                double normalDist, outside;
                // TryLocate supplies the interpolation weights w, the projected point, the signed
                // normal distance and an out-of-element measure, and returns false when the point
                // lies beyond inPlaneTol of the quad.
                if (!ShellPointLocator.TryLocate(corners, p[0], p[1], p[2], inPlaneTol, out w, out proj, out normalDist, out outside))
                    continue;
                // Points farther than normalTol off the shell plane are rejected even when their
                // projection falls inside the quad.
                if (Math.Abs(normalDist) > normalTol) continue;
                // Being outside the quad weighs 1000 times more than normal distance; example: a
                // quad with outside 0 and normal distance 0.3 scores 0.3 and beats one with
                // outside 0.001 and distance 0, which scores 1.0.
                double score = outside * 1000.0 + Math.Abs(normalDist);
                if (score >= bestScore) continue;
                bestScore = score;
                // Offset is slave minus projection, so SolveTied can carry the slave at an
                // eccentric lever arm from the shell surface through the interpolated rotation.
                best = new ShellTie
                {
                    Slave = slave,
                    Nodes = (int[])q.N.Clone(),
                    Weights = w,
                    Offset = new[] { p[0] - proj[0], p[1] - proj[1], p[2] - proj[2] }
                };
            }
            // Returns false with no tie recorded when no shell passes the tolerances; calling this
            // again for the same slave records another tie.
            if (best == null) return false;
            _ties.Add(best);
            return true;
        }

        /// <summary>DOF 벌칙 구속: K += k · c cᵀ (dofs의 전역 DOF 위).</summary>
        public void AddPenalty(int[] dofs, double[] coef, double k) { _penDof.Add(dofs); _penC.Add(coef); _penK.Add(k); }

        public void AddNodalForce(int node, int dof, double value)
        {
            // Growing the load vector first lets loads be applied to nodes added after earlier
            // loads.
            EnsureP();
            // Loads add up rather than replace; example: node 3, dof 2 (uz) lands at index 3*6+2 =
            // 20.
            _p[node * 6 + dof] += value;
        }

        // 4노드 쉘(n1→n2→n3→n4 순서).
        public int AddShellQuad(int n1, int n2, int n3, int n4, ShellSectionProps sec)
        {
            // Corners are stored in the given order n1→n2→n3→n4, which MapShell turns into global
            // DOFs and from which corners 0, 1 and 3 later rebuild the shell's axes.
            var q = new ShellQuad { N = new[] { n1, n2, n3, n4 } };
            // Only n1, n2 and n4 are read: the local axes and element size come from these three
            // points and n3's coordinates do not enter the stiffness.
            var A = _xyz[n1]; var B = _xyz[n2]; var D = _xyz[n4];
            // Half the lengths of edges n1–n4 and n1–n2 are passed to FillQuad24 as the element
            // dimensions; example: a 2 m by 3 m panel gives 1.0 and 1.5.
            double len1 = 0.5 * Dist(A, D);   // 엣지1: n1-n4
            double len2 = 0.5 * Dist(A, B);   // 엣지2: n1-n2
            // Coincident corners would give zero size; the floor of 1e-9 keeps FillQuad24 away
            // from division by zero.
            if (len1 < 1e-9) len1 = 1e-9;
            if (len2 < 1e-9) len2 = 1e-9;
            bool facReflect;
            double[] r1, r2, n;
            ShellCsiLocalAxes.TryBuild(A[0], A[1], A[2], B[0], B[1], B[2], D[0], D[1], D[2],
                out r1, out r2, out n, out facReflect);
            // The sense of the plate rotations depends on whether the face axes were reflected and
            // on the normal, and the result goes into FillQuad24 as theta.
            int theta = ShellLocalStiffness.PlateThetaSenseForFace(facReflect, n);
            double f11w = sec.F11;
            var kl = new double[24, 24];
            // Builds the 24x24 local stiffness (6 DOFs at each of 4 corners) from the section
            // modulus, Poisson ratio, thickness and plate options.
            ShellLocalStiffness.FillQuad24(kl, len1, len2, sec.E, sec.Nu, sec.Thickness, sec.IncludePlate, sec.KirchhoffThin, theta,
                -1.0, -1.0, 1.0, 1.0, 1.0, 1.0, f11w,
                1.0, 1.0, 1.0, 1.0, 1.0, 1.0, 1.0);
            // 로컬→전역 변환.
            var T = new double[24, 24];
            var Tt = new double[24, 24];
            // T comes from the same three corners as the local axes, so the local and global
            // frames match.
            FillShellT(T, Tt, A[0], A[1], A[2], B[0], B[1], B[2], D[0], D[1], D[2]);
            // The global stiffness is formed once and stored on the quad; Solve clones it before
            // any packing so later solves start from the same matrix.
            Transform24(kl, T, Tt, q.Kg);
            _shells.Add(q);
            return _shells.Count - 1;
        }

        /// <summary>XZ 평면 벽(Y=y0 고정) → AddShellQuad 격자. i+1 = X 방향(width),
        /// k+1 = Z 방향(height). quad 순서 (i+1,k+1)→(i+1,k)→(i,k)→(i,k+1).
        /// 반환: (xi,zi)에 대한 node 인덱스 2D 배열.</summary>
        public int[,] AddWallGridXz(double x0, double y0, double z0,
                                    double width, double height,
                                    int nx, int ny, ShellSectionProps sec)
        {
            // Zero or negative division counts are raised to 1 so the wall has at least one
            // element.
            if (nx < 1) nx = 1;
            if (ny < 1) ny = 1;
            var grid = new int[nx + 1, ny + 1];
            // Nodes are numbered with i (along X) varying fastest; example: nx = 2, ny = 1 creates
            // 6 nodes, grid[0..2, 0] at z0 and grid[0..2, 1] at z0 + height.
            for (int k = 0; k <= ny; k++)
                for (int i = 0; i <= nx; i++)
                    grid[i, k] = AddNode(x0 + width * i / nx, y0, z0 + height * k / ny);
            // AddNode is used rather than GetOrAddNode, so a grid placed against existing nodes
            // gets its own duplicates at shared points and is not joined to them automatically.
            for (int k = 0; k < ny; k++)
                for (int i = 0; i < nx; i++)
                    AddShellQuad(grid[i + 1, k + 1], grid[i + 1, k], grid[i, k], grid[i, k + 1], sec);
            return grid;
        }

        /// <summary>YZ 평면 벽(X=x0 고정) → AddShellQuad 격자. i+1 = Y 방향(width),
        /// k+1 = Z 방향(height). quad 순서 (i+1,k+1)→(i+1,k)→(i,k)→(i,k+1).</summary>
        public int[,] AddWallGridYz(double x0, double y0, double z0,
                                    double width, double height,
                                    int ny, int nz, ShellSectionProps sec)
        {
            // Same layout as AddWallGridXz with the grid spanning Y and Z at constant X; counts
            // below 1 are raised to 1.
            if (ny < 1) ny = 1;
            if (nz < 1) nz = 1;
            var grid = new int[ny + 1, nz + 1];
            for (int k = 0; k <= nz; k++)
                for (int i = 0; i <= ny; i++)
                    grid[i, k] = AddNode(x0, y0 + width * i / ny, z0 + height * k / nz);
            // Corner order (i+1,k+1), (i+1,k), (i,k), (i,k+1) gives every quad the same
            // orientation, so adjacent quads get matching local axes.
            for (int k = 0; k < nz; k++)
                for (int i = 0; i < ny; i++)
                    AddShellQuad(grid[i + 1, k + 1], grid[i + 1, k], grid[i, k], grid[i, k + 1], sec);
            return grid;
        }

        /// <summary>6자유도 프레임 요소 추가: Kg = Tᵀ·Kl·T.</summary>
        public int AddFrame(int nGeomI, int nGeomJ, FrameSectionProps sec,
                            double refX = 0, double refY = 0, double refZ = 1)
        {
            var gI = _xyz[nGeomI]; var gJ = _xyz[nGeomJ];
            // Only the geometry and section are set here; Release starts all negative, so the
            // release step below has nothing to change for a new element.
            var f=new FrameElem { I = nGeomI, J = nGeomJ, Sec = sec };
            f.Length=Dist(gI, gJ);
            // Fills R3 with the local axes in global components, row 0 being the member axis I→J;
            // the reference point or vector defaults to global +Z.
            FrameLocalStiffness.LocalAxesFromElement(
                gI[0], gI[1], gI[2], gJ[0], gJ[1], gJ[2], refX, refY, refZ, f.R3);
            double l6i;
            double l6j;
            // Timoshenko stiffness includes shear deformation through the shear areas As2 and As3.
            FrameLocalStiffness.FillTimoshenko(
                f.Kl, sec.E, sec.A, sec.G, sec.J, sec.I22, sec.I33, sec.As2, sec.As3, f.Length, out l6i, out l6j);
            // Releases act on local DOFs, so they must be applied to Kl before the transform to
            // global.
            ApplyFrameReleasesToKl(f);
            FrameLocalStiffness.FillTransform(f.T, f.R3);
            // Kg is the global-axis, physical-DOF stiffness; Solve and FrameEndForceGlobal convert
            // a clone of it to packed DOFs when needed.
            FrameLocalStiffness.TransformToGlobal(f.Kl, f.T, f.Kg);
            _frames.Add(f);
            return _frames.Count - 1;
        }

        /// <summary>프레임 로컬 2·3축을 로컬1축 둘레로 angDeg 회전하고 강성을 재계산(등가하중 초기화).</summary>
        public void RotateFrameLocal23AboutE1(int elem, double angDeg)
        {
            var e = _frames[elem];
            // Angles below 1e-15 rad return at once, leaving stiffness and stored member loads
            // untouched.
            double rot = angDeg * Math.PI / 180.0;
            if (Math.Abs(rot) < 1e-15) return;
            double c = Math.Cos(rot), s = Math.Sin(rot);
            // local2' = cos·local2 + sin·(e1 × local2)
            double e10=e.R3[0,0], e11=e.R3[0,1], e12=e.R3[0,2];
            // Rows 1 and 2 of R3 are local 2 and local 3; the next three lines form e1 × local2,
            // which is local 3.
            double e30=e.R3[1,0], e31=e.R3[1,1], e32=e.R3[1,2];
            double e20 = e11*e32 - e12*e31;
            double e21 = e12*e30 - e10*e32;
            double e22 = e10*e31 - e11*e30;
            // Example with 90 degrees: c = 0 and s = 1, so the new local 2 becomes the old local 3
            // and the new local 3 (e1 × new local 2) becomes minus the old local 2.
            double n30 = c*e30 + s*e20;
            double n31 = c*e31 + s*e21;
            double n32 = c*e32 + s*e22;
            // Renormalising removes drift; a near-zero length means R3 held no usable local 2, and
            // the method returns without changes.
            double nn = Math.Sqrt(n30*n30 + n31*n31 + n32*n32);
            if (nn < 1e-14) return;
            n30/=nn; n31/=nn; n32/=nn;
            // local3' = e1 × local2'
            double n20 = e11*n32 - e12*n31;
            double n21 = e12*n30 - e10*n32;
            double n22 = e10*n31 - e11*n30;
            double nn2 = Math.Sqrt(n20*n20 + n21*n21 + n22*n22);
            n20/=nn2; n21/=nn2; n22/=nn2;
            e.R3[1,0]=n30; e.R3[1,1]=n31; e.R3[1,2]=n32;
            e.R3[2,0]=n20; e.R3[2,1]=n21; e.R3[2,2]=n22;
            var sec = e.Sec;
            double l6i, l6j;
            // Kl is rebuilt from scratch and the stored releases are reapplied, so existing
            // releases survive a rotation.
            FrameLocalStiffness.FillTimoshenko(
                e.Kl, sec.E, sec.A, sec.G, sec.J, sec.I22, sec.I33, sec.As2, sec.As3, e.Length, out l6i, out l6j);
            ApplyFrameReleasesToKl(e);
            FrameLocalStiffness.FillTransform(e.T, e.R3);
            FrameLocalStiffness.TransformToGlobal(e.Kl, e.T, e.Kg);
            // Equivalent loads are cleared because they were projected with the old axes; member
            // loads must be added again after rotating.
            for (int i = 0; i < 12; i++) e.FeqGlobal[i] = 0.0;
        }

        /// <summary>Release가 하나라도 지정되어 있으면 Kl에 단부 release를 적용.</summary>
        private static void ApplyFrameReleasesToKl(FrameElem e)
        {
            // Elements without a Release array are left unchanged.
            if (e == null || e.Release == null) return;
            // Clearing Con first means a release set later reset to all negative leaves no stale
            // map behind for AddLocalLoad.
            e.Con = null;
            bool any = false;
            // A value ≥ 0 marks a released DOF: 0 means fully free, a positive value means a
            // spring of that stiffness, and a negative value means fully connected.
            for (int i = 0; i < 12; i++)
                if (e.Release[i] >= 0.0) { any = true; break; }
            if (!any) return;
            var tmp = new double[12, 12];
            FrameLocalStiffness.ApplyEndReleases(e.Kl, e.Release, tmp);
            // The map is kept so member loads are condensed the same way (AddLocalLoad).
            e.Con = tmp;
        }

        /// <summary>J단 M33 회전 스프링(다른 release는 초기화).</summary>
        public void SetFrameJMoment33Spring(int elem, double kSpring)
        {
            var fe = _frames[elem];
            // All earlier releases are discarded, so this replaces any previous release setting on
            // the element rather than combining with it.
            for (int i = 0; i < 12; i++) fe.Release[i] = -1.0;
            // A positive kSpring gives a rotational spring; 0 makes it a full M33 release at the J
            // end.
            fe.Release[11] = kSpring;               // 로컬 DOF11 = M33J
            var sec = fe.Sec;
            double l6i, l6j;
            // Rebuilding Kl from the section and length avoids applying the new release on top of
            // a previously condensed matrix.
            FrameLocalStiffness.FillTimoshenko(
                fe.Kl, sec.E, sec.A, sec.G, sec.J, sec.I22, sec.I33, sec.As2, sec.As3, fe.Length, out l6i, out l6j);
            ApplyFrameReleasesToKl(fe);
            FrameLocalStiffness.FillTransform(fe.T, fe.R3);
            FrameLocalStiffness.TransformToGlobal(fe.Kl, fe.T, fe.Kg);
            // Equivalent loads are cleared because the release map changed; member loads must be
            // added again afterwards.
            for (int i = 0; i < 12; i++) fe.FeqGlobal[i] = 0.0;
        }

        /// <summary>I/J 단 M22·M33 모멘트를 개별 해제.</summary>
        public void SetFrameEndMomentReleasesSelective(int elem, bool m22I, bool m33I, bool m22J, bool m33J)
        {
            var fe = _frames[elem];
            // Releases are reset first, so only the flags passed in this call end up released.
            for (int i = 0; i < 12; i++) fe.Release[i] = -1.0;
            // Local DOF indices: 4 and 5 are the I-end rotations about local 2 and 3, and 10 and
            // 11 the same at J.
            if (m22I) fe.Release[4] = 0.0;  // M22I
            if (m33I) fe.Release[5] = 0.0;  // M33I
            if (m22J) fe.Release[10] = 0.0; // M22J
            if (m33J) fe.Release[11] = 0.0; // M33J
            // Same rebuild sequence as the other release setters, so the stored Kl never carries
            // stacked condensations.
            var sec = fe.Sec;
            double l6i, l6j;
            FrameLocalStiffness.FillTimoshenko(
                fe.Kl, sec.E, sec.A, sec.G, sec.J, sec.I22, sec.I33, sec.As2, sec.As3, fe.Length, out l6i, out l6j);
            ApplyFrameReleasesToKl(fe);
            FrameLocalStiffness.FillTransform(fe.T, fe.R3);
            FrameLocalStiffness.TransformToGlobal(fe.Kl, fe.T, fe.Kg);
            // Previously added member loads are dropped here as well and must be reapplied after
            // changing releases.
            for (int i = 0; i < 12; i++) fe.FeqGlobal[i] = 0.0;
        }

        /// <summary>I/J 단 M22·M33 모멘트 해제.</summary>
        public void SetFrameEndMomentReleases(int elem, bool releaseI, bool releaseJ)
        {
            var fe = _frames[elem];
            // releaseI or releaseJ frees both bending moments at that end; torsion and the other
            // DOFs stay connected.
            for (int i = 0; i < 12; i++) fe.Release[i] = -1.0;
            if (releaseI) { fe.Release[4] = 0.0; fe.Release[5] = 0.0; }
            if (releaseJ) { fe.Release[10] = 0.0; fe.Release[11] = 0.0; }
            var sec = fe.Sec;
            double l6i, l6j;
            FrameLocalStiffness.FillTimoshenko(
                fe.Kl, sec.E, sec.A, sec.G, sec.J, sec.I22, sec.I33, sec.As2, sec.As3, fe.Length, out l6i, out l6j);
            ApplyFrameReleasesToKl(fe);
            FrameLocalStiffness.FillTransform(fe.T, fe.R3);
            FrameLocalStiffness.TransformToGlobal(fe.Kl, fe.T, fe.Kg);
            // Clearing FeqGlobal means member loads should be applied only after releases are
            // chosen.
            for (int i = 0; i < 12; i++) fe.FeqGlobal[i] = 0.0;
        }

        /// <summary>기둥 로컬2축을 +X(불가하면 +Y) 쪽으로 맞추고 로컬3 = 로컬1 × 로컬2로 재설정.</summary>
        public void SetVerticalColumnLocal2PlusX(int elem)
        {
            var fe = _frames[elem];
            var gI = _xyz[fe.I]; var gJ = _xyz[fe.J];
            double dx = gJ[0] - gI[0], dy = gJ[1] - gI[1], dz = gJ[2] - gI[2];
            double m = Math.Sqrt(dx*dx + dy*dy + dz*dz);
            // A zero-length element has no axis, so R3 and stiffness are left as they are.
            if (m < 1e-15) return;
            double tx = dx/m, ty = dy/m, tz = dz/m;
            // Local 2 is the part of +X perpendicular to the member axis; example: a column from
            // (0,0,0) to (0,0,3) gives t = (0,0,1), d = 0 and local 2 = (1,0,0).
            double rx=1.0, ry=0.0, rz=0.0;
            double d = rx*tx + ry*ty + rz*tz;
            rx -= d*tx; ry -= d*ty; rz -= d*tz;
            double lr = Math.Sqrt(rx*rx + ry*ry + rz*rz);
            // A member parallel to X leaves no perpendicular part of +X, so +Y is used; example: t
            // = (1,0,0) gives local 2 = (0,1,0) and local 3 = t × local 2 = (0,0,1).
            if (lr < 1e-14)
            {
                rx=0; ry=1.0; rz=0;
                d = ry*ty; ry -= d*ty;
                lr = Math.Sqrt(rx*rx + ry*ry + rz*rz);
            }
            rx/=lr; ry/=lr; rz/=lr;
            // Flipping the sign keeps the X component of local 2 non-negative, so local 2 points
            // toward +X whenever it has an X part.
            if (rx < 0)
            {
                rx=-rx; ry=-ry; rz=-rz;
            }
            // Local 3 = local 1 × local 2 keeps a right-handed set; for the vertical column above
            // it gives (0,1,0).
            double sx = ty*rz - tz*ry, sy = tz*rx - tx*rz, sz = tx*ry - ty*rx;
            double ls = Math.Sqrt(sx*sx+sy*sy+sz*sz);
            sx/=ls; sy/=ls; sz/=ls;
            fe.R3[0,0]=tx; fe.R3[0,1]=ty; fe.R3[0,2]=tz;
            fe.R3[1,0]=rx; fe.R3[1,1]=ry; fe.R3[1,2]=rz;
            fe.R3[2,0]=sx; fe.R3[2,1]=sy; fe.R3[2,2]=sz;
            var sec = fe.Sec;
            double l6i, l6j;
            FrameLocalStiffness.FillTimoshenko(
                fe.Kl, sec.E, sec.A, sec.G, sec.J, sec.I22, sec.I33, sec.As2, sec.As3, fe.Length, out l6i, out l6j);
            ApplyFrameReleasesToKl(fe);
            FrameLocalStiffness.FillTransform(fe.T, fe.R3);
            FrameLocalStiffness.TransformToGlobal(fe.Kl, fe.T, fe.Kg);
            // As in the other axis and release setters, stored equivalent loads are cleared and
            // loads must be added after this call.
            for (int i = 0; i < 12; i++) fe.FeqGlobal[i] = 0.0;
        }

        /// <summary>Global -Z body force (per unit length) for a frame element (gravity self-weight).</summary>
        public void AddFrameSelfWeight(int elem, double gammaA)
        {
            var fe = _frames[elem];
            // R3 rows hold local axes in global components, so the load (0,0,−gammaA) projected on
            // local 2 is −gammaA·R3[1,2]; example: a horizontal beam with local 2 = +Z gets fl2 =
            // −gammaA and fl3 = 0.
            double fl2 = -gammaA * fe.R3[1, 2];
            double fl3 = -gammaA * fe.R3[2, 2];
            var fLocal = new double[12];
            // Only the two transverse components are applied; nothing is loaded along local 1, and
            // components below 1e-18 are skipped.
            if (Math.Abs(fl2) > 1e-18)
            {
                FrameLocalStiffness.UniformLoadLocal(fl2, fe.Length, 2, fLocal);
                AddLocalLoad(fe, fLocal);
            }
            if (Math.Abs(fl3) > 1e-18)
            {
                FrameLocalStiffness.UniformLoadLocal(fl3, fe.Length, 3, fLocal);
                AddLocalLoad(fe, fLocal);
            }
        }

        /// <summary>Global (Fx,Fy,Fz) body force per length (uniform along element).</summary>
        public void AddFrameUniformGlobal(int elem, double qx, double qy, double qz)
        {
            var fe = _frames[elem];
            // Same projection as self weight but for any global direction; example: q = (0,0,−5)
            // on a beam with local 3 = +Y gives fl3 = 0 and only local 2 receives load.
            double fl2 = qx * fe.R3[1, 0] + qy * fe.R3[1, 1] + qz * fe.R3[1, 2];
            double fl3 = qx * fe.R3[2, 0] + qy * fe.R3[2, 1] + qz * fe.R3[2, 2];
            var fLocal = new double[12];
            if (Math.Abs(fl2) > 1e-18)
            {
                FrameLocalStiffness.UniformLoadLocal(fl2, fe.Length, 2, fLocal);
                AddLocalLoad(fe, fLocal);
            }
            if (Math.Abs(fl3) > 1e-18)
            {
                // The local vector is cleared before the second component so the local-2 fixed-end
                // forces are not counted twice.
                for (int k = 0; k < 12; k++) fLocal[k] = 0.0;
                FrameLocalStiffness.UniformLoadLocal(fl3, fe.Length, 3, fLocal);
                AddLocalLoad(fe, fLocal);
            }
        }

        /// <summary>
        /// Converts a 12-term local fixed-end load vector to global equivalent nodal loads and adds
        /// it to FeqGlobal, so several loads on one element add up.
        /// </summary>
        private void AddLocalLoad(FrameElem e, double[] fLocal)
        {
            // A released or spring end takes the fixed-end load through the same map as the
            // stiffness (Conᵀ·f), so a released end carries no fixed-end moment.
            if (e.Con != null)
            {
                // The product uses Con transposed (Con[k,i]), matching the way ApplyEndReleases
                // condensed the stiffness.
                var fc = new double[12];
                for (int i = 0; i < 12; i++)
                    for (int k = 0; k < 12; k++) fc[i] += e.Con[k, i] * fLocal[k];
                fLocal = fc;
            }
            // T[k,i] summed over k is Tᵀ·f, which turns local forces into global components
            // without any plate packing; packing happens later in Solve.
            for (int i = 0; i < 12; i++)
            {
                double s = 0;
                for (int k = 0; k < 12; k++) s += e.T[k, i] * fLocal[k];
                e.FeqGlobal[i] += s;
            }
        }

        /// <summary>Global assembly → dense (nNode*6) matrix.</summary>
        public double[,] AssembledStiffness()
        {
            // Only shell stiffnesses are summed, with no plate packing, frames or penalties; it
            // gives the raw shell assembly rather than the matrix Solve uses.
            int nNode = _xyz.Count;
            int ndof = nNode * 6;
            var R = new double[ndof, ndof];
            foreach (var q in _shells)
            {
                var map = MapShell(q);
                for (int i = 0; i < 24; i++)
                    for (int j = 0; j < 24; j++)
                        R[map[i], map[j]] += q.Kg[i, j];
            }
            return R;
        }

        /// <summary>
        /// 정적 해석: 전체 강성 조립(쉘 + 프레임 + 벌칙) 후 자유 DOF에 대해 K·u = P를 풀고
        /// 자유물체 잔차 합력을 LastResidualResultant에 기록.
        /// </summary>
        public void Solve()
        {
            int nNode = _xyz.Count;
            int ndof = nNode * 6;
            // EnsureP makes the load vector match the current node count even when no load was
            // added after the last node.
            EnsureP();
            var p = new double[ndof];
            Array.Copy(_p, p, ndof);
            // 물리 하중 → packed DOF 변환은 ApplyShellPlatePack가 켜져 있을 때만
            if (ApplyShellPlatePack)
            {
                // Every node is tested, but only nodes on some shell have a G; at those nodes the
                // six load components are converted to the packed basis.
                for (int n = 0; n < nNode; n++)
                {
                    var g = TryPlateGAtNode(n);
                    if (g == null) continue;
                    var p6 = new double[6];
                    for (int k = 0; k < 6; k++) p6[k] = p[n * 6 + k];
                    ShellFrameRotationPack.PhysMomentToPacked6(p6, g);
                    for (int k = 0; k < 6; k++) p[n * 6 + k] = p6[k];
                }
            }

            var R = new double[ndof, ndof];
            for (int sidx = 0; sidx < _shells.Count; sidx++)
            {
                var q = _shells[sidx];
                // Cloning keeps the stored Kg in physical global axes, so repeated Solve calls and
                // FrameKgAt are not affected by packing.
                var kg = (double[,])q.Kg.Clone();
                // packed: C = Gᵀ·kg·G
                if (ApplyShellPlatePack)
                {
                    var N0 = _xyz[q.N[0]];
                    var N1 = _xyz[q.N[1]];
                    var N3 = _xyz[q.N[3]];
                    double[] ex, ey, ez;
                    // Axes are rebuilt from corners 0, 1 and 3, as in AddShellQuad and
                    // TryPlateGAtNode, so the G used here matches the one applied to loads at this
                    // shell's nodes.
                    if (ShellCsiLocalAxes.TryBuild(N0[0], N0[1], N0[2], N1[0], N1[1], N1[2], N3[0], N3[1], N3[2],
                        out ex, out ey, out ez))
                    {
                        // A user-supplied CustomSolverPackG takes precedence; a null result leaves
                        // the shell stiffness unpacked.
                        var pk = CustomSolverPackG != null
                            ? CustomSolverPackG(ex, ey, ez)
                            : ShellFrameRotationPack.BuildSolverPackCongruence(ex, ey, ez);
                        if (pk != null)
                            ShellFrameRotationPack.CongruenceShellKg24(kg, pk, pk, pk, pk);
                        if (CoplanarJoinMode == 1 || CoplanarJoinMode == 2)
                            FlipDrillingAtCoplanarEnds(kg, q, ez);
                    }
                }
                var map = MapShell(q);
                for (int i = 0; i < 24; i++)
                    for (int j = 0; j < 24; j++)
                        R[map[i], map[j]] += kg[i, j];
            }
            if (_frames.Count > 0)
            {
                for (int fidx = 0; fidx < _frames.Count; fidx++)
                {
                    var el = _frames[fidx];
                    var kg = (double[,])el.Kg.Clone();
                    // Equivalent loads are cloned too, since they get converted to packed form
                    // below.
                    var feq = (double[])el.FeqGlobal.Clone();
                    // packed DOF: 판에 붙은 단부는 판 G로 변환
                    if (ApplyFramePlatePack)
                    {
                        // An end not on any shell gives a null G, which the pack routines receive
                        // for that end.
                        var gI = TryPlateGAtNode(el.I);
                        var gJ = TryPlateGAtNode(el.J);
                        // With FramePackSwapEnds the J-end G is applied to the I-end DOFs and vice
                        // versa; FrameEndForceGlobal follows the same rule so end forces match the
                        // assembled system.
                        if (FramePackSwapEnds)
                        {
                            ShellFrameRotationPack.CongruenceFrameKg12(kg, gJ, gI);
                            ShellFrameRotationPack.PhysForceToPacked12(feq, gJ, gI);
                        }
                        else
                        {
                            ShellFrameRotationPack.CongruenceFrameKg12(kg, gI, gJ);
                            ShellFrameRotationPack.PhysForceToPacked12(feq, gI, gJ);
                        }
                    }

                    var map = MapFrame(el);
                    for (int i = 0; i < 12; i++)
                    {
                        // Frame equivalent loads enter the right-hand side here, so member loads
                        // and nodal loads are solved together.
                        p[map[i]] += feq[i];
                        for (int j = 0; j < 12; j++)
                            R[map[i], map[j]] += kg[i, j];
                    }
                    if (CoplanarJoinMode == 2)
                        AddCoplanarChordStiffness(R, el, kg);
                }
            }

            // 벌칙 구속
            for (int pi = 0; pi < _penK.Count; pi++)
            {
                // Penalty DOF indices are global (node*6+dof) and are added to the full matrix
                // before restrained DOFs are dropped; example: dofs {a,b}, coef {1,−1} add k at
                // (a,a) and (b,b) and −k at (a,b) and (b,a).
                var idx = _penDof[pi];
                var cf = _penC[pi];
                double kpen = _penK[pi];
                for (int a = 0; a < idx.Length; a++)
                for (int b = 0; b < idx.Length; b++)
                    R[idx[a], idx[b]] += kpen * cf[a] * cf[b];   // k · c cᵀ
            }
            var free = new List<int>();
            // Free DOFs are listed in increasing global order; restrained DOFs are held at zero,
            // so their columns contribute nothing to the free equations.
            for (int n = 0; n < nNode; n++)
                for (int d = 0; d < 6; d++)
                    if (_fix[n][d] == 0) free.Add(n * 6 + d);
            int nf = free.Count;
            var kf = new double[nf, nf]; var pf = new double[nf];
            for (int i = 0; i < nf; i++)
            {
                pf[i] = p[free[i]];
                for (int j = 0; j < nf; j++) kf[i, j] = R[free[i], free[j]];
            }
            // With no free DOFs kf is empty and SolveDense returns an empty vector, leaving every
            // displacement 0.
            var uf = _ties.Count > 0 ? SolveTied(kf, pf, free, ndof) : SolveDense(kf, pf);
            _u = new double[ndof];
            // Restrained entries of _u stay 0 because the array is freshly allocated.
            for (int i = 0; i < nf; i++) _u[free[i]] = uf[i];
            // K and P are stored as assembled so Reaction and Kij use exactly what was solved.
            _lastK = R; _lastP = p;
            LastResidualResultant = ResidualResultant(R, p);
        }

        /// <summary>
        /// Six values Fx, Fy, Fz, Mx, My, Mz about the global origin, set by each Solve; null
        /// before the first one.
        /// </summary>
        public double[] LastResidualResultant { get; private set; }

        /// <summary>구속 DOF의 반력(K·u − P). 해석 전이거나 자유 DOF면 0.</summary>
        public double Reaction(int node, int dof)
        {
            // Returns 0 before any Solve or for a free DOF, so it only gives support reactions.
            if (_lastK == null || _u == null || _fix[node][dof] == 0) return 0.0;
            int r = node * 6 + dof;
            // Reaction = row r of K times u minus the applied load at r; with plate packing,
            // shell-node rows are in the packed basis.
            double s = -_lastP[r];
            for (int j = 0; j < _u.Length; j++) s += _lastK[r, j] * _u[j];
            return s;
        }

        /// <summary>셸 타이 구속식을 방정식 구속계로 축약해 푼 뒤 자유 DOF 해로 확장.</summary>
        private double[] SolveTied(double[,] kf, double[] pf, List<int> free, int ndof)
        {
            int nf = pf.Length;
            // Maps each global DOF to its 1-based position in the free list; restrained DOFs keep
            // 0, which Acc ignores, so their terms drop out of every constraint row.
            var eqOf = new int[ndof];   // 전역 DOF → 1-based 방정식 번호(0 = 구속)
            for (int i = 0; i < nf; i++) eqOf[free[i]] = i + 1;
            var ecs = new EquationConstraintSystem(nf);
            foreach (var tie in _ties)
            {
                // 보간 회전 행: rot[a] = Σ w_r · G_r[a,·] · θ_r
                var rot = new Dictionary<int, double>[3];
                // rot[a] is one linear row giving rotation a interpolated at the slave: the sum
                // over corners of weight times G (or the identity without packing) times the
                // corner's rotation DOFs.
                for (int a = 0; a < 3; a++) rot[a] = new Dictionary<int, double>();
                for (int r = 0; r < 4; r++)
                {
                    var g = ApplyShellPlatePack ? TryPlateGAtNode(tie.Nodes[r]) : null;
                    for (int a = 0; a < 3; a++)
                        for (int b = 0; b < 3; b++)
                        {
                            double gv = g != null ? g[a, b] : (a == b ? 1.0 : 0.0);
                            Acc(rot[a], eqOf[tie.Nodes[r] * 6 + 3 + b], tie.Weights[r] * gv);
                        }
                }
                var gs = ApplyShellPlatePack ? TryPlateGAtNode(tie.Slave) : null;
                // The slave's own free equations are gathered and passed to AddConstraint as a
                // predicate over equation numbers.
                var slaveEqs = new HashSet<int>();
                for (int d = 0; d < 6; d++)
                    if (eqOf[tie.Slave * 6 + d] > 0) slaveEqs.Add(eqOf[tie.Slave * 6 + d]);
                var off = tie.Offset;
                // Six constraint rows per tie, one per slave DOF, each a linear combination that
                // must equal zero.
                for (int d = 0; d < 6; d++)
                {
                    var row = new Dictionary<int, double>();
                    // If this slave DOF is restrained, eqOf is 0 and the row constrains only the
                    // master DOFs.
                    Acc(row, eqOf[tie.Slave * 6 + d], 1.0);
                    if (d < 3)
                    {
                        // u_s = Σ w·u − θ × offset
                        for (int r = 0; r < 4; r++) Acc(row, eqOf[tie.Nodes[r] * 6 + d], -tie.Weights[r]);
                        int a1 = (d + 1) % 3, a2 = (d + 2) % 3;
                        foreach (var kv in rot[a1]) Acc(row, kv.Key, -kv.Value * off[a2]);
                        foreach (var kv in rot[a2]) Acc(row, kv.Key, kv.Value * off[a1]);
                    }
                    else
                    {
                        // Rows d ≥ 3 set the slave rotation equal to the interpolated rotation
                        // passed through the slave's own G; zero entries of G are skipped.
                        for (int b = 0; b < 3; b++)
                        {
                            double gv = gs != null ? gs[d - 3, b] : (d - 3 == b ? 1.0 : 0.0);
                            if (gv == 0.0) continue;
                            foreach (var kv in rot[b]) Acc(row, kv.Key, -gv * kv.Value);
                        }
                    }
                    ecs.AddConstraint(row, new Func<int, bool>(slaveEqs.Contains), null);
                }
            }
            // Build must run after every constraint is added and before the accumulator or any
            // reduce/expand call uses the system.
            ecs.Build();
            var acc = new ReducedStiffnessAccumulator(nf, ecs);
            // Only the upper triangle (j ≥ i) of nonzero entries is passed, with 1-based indices,
            // and the accumulator produces the reduced entries.
            for (int i = 0; i < nf; i++)
                for (int j = i; j < nf; j++)
                    if (kf[i, j] != 0.0) acc.AddFullUpper(i + 1, j + 1, kf[i, j]);
            int nr = ecs.ReducedCount;
            var kr = new double[nr, nr];
            for (int r = 1; r <= nr; r++)
            {
                // Each reduced entry is written to both symmetric positions, giving the full dense
                // reduced matrix.
                foreach (var kv in acc.Row(r))
                {
                    kr[r - 1, kv.Key - 1] = kv.Value;
                    kr[kv.Key - 1, r - 1] = kv.Value;
                }
            }
            // The load vector is reduced with the same constraint system, and the reduced solution
            // is expanded back to all nf free DOFs for Solve to scatter.
            var ur = SolveDense(kr, ecs.ReduceVector(pf));
            return ecs.ExpandVector(ur);
        }

        /// <summary>
        /// Adds coefficient c to equation eq in a sparse row, summing repeats; example:
        /// Acc(row,5,0.3) then Acc(row,5,0.2) leaves 0.5. Equation 0 (restrained) and zero
        /// coefficients are ignored.
        /// </summary>
        private static void Acc(Dictionary<int, double> row, int eq, double c)
        {
            if (eq <= 0 || c == 0.0) return;
            double v;
            row.TryGetValue(eq, out v);
            row[eq] = v + c;
        }

        /// <summary>각 free DOF의 (K·u − P)를 원점 기준 합력·합모멘트로 모은 자유물체도 잔차.</summary>
        private double[] ResidualResultant(double[,] k, double[] p)
        {
            // Only free DOFs contribute; restrained DOFs, where reactions arise, are skipped, so
            // the total measures unbalanced force left at free DOFs.
            int nDof = p.Length;
            var total = new double[6]; // Fx,Fy,Fz,Mx,My,Mz
            for (int n = 0; n < _xyz.Count; n++)
            {
                var r6 = new double[6];
                for (int d = 0; d < 6; d++)
                {
                    if (_fix[n][d] != 0) continue;
                    double s = -p[n * 6 + d];
                    for (int j = 0; j < nDof; j++) s += k[n * 6 + d, j] * _u[j];
                    r6[d] = s;
                }
                var g = ApplyShellPlatePack ? TryPlateGAtNode(n) : null;
                // At shell nodes the six residual terms go through the same packing conversion
                // used for loads before being summed.
                if (g != null) ShellFrameRotationPack.PhysMomentToPacked6(r6, g);
                var Pt = _xyz[n];
                total[0] += r6[0]; total[1] += r6[1]; total[2] += r6[2];
                // M = Σ r×F + moment DOF
                total[3] += r6[3] + Pt[1] * r6[2] - Pt[2] * r6[1];
                total[4] += r6[4] + Pt[2] * r6[0] - Pt[0] * r6[2];
                total[5] += r6[5] + Pt[0] * r6[1] - Pt[1] * r6[0];
            }
            return total;
        }

        /// <summary>
        /// Raw solution entry from the last Solve, in the packed basis at shell nodes when packing
        /// was applied; calling before Solve throws because _u is null.
        /// </summary>
        public double U(int node, int dof) => _u[node * 6 + dof];

        /// <summary>해석 결과 K행렬(노드·DOF)</summary>
        public double Kij(int nodeA, int dofA, int nodeB, int dofB)
        {
            // Reads the stored global matrix from the last Solve, with global index node*6+dof;
            // returns 0 before any Solve.
            if (_lastK == null) return 0.0;
            return _lastK[nodeA * 6 + dofA, nodeB * 6 + dofB];
        }

        /// <summary>
        /// Stored physical global stiffness of the element, without plate packing or any Solve-time
        /// changes.
        /// </summary>
        public double FrameKgAt(int elem, int i, int j) => _frames[elem].Kg[i, j];

        /// <summary>프레임 Kg의 한 단부 RY DOF에 연결된 행·열(대각 제외)을 부호 반전.</summary>
        public void FlipFrameEndRy(int elem, bool atJ)
        {
            var e = _frames[elem];
            int i = (atJ ? 6 : 0) + 4; // I/J 단부의 전역 RY
            // Negating the off-diagonal row and column terms amounts to reversing the sign of that
            // DOF; calling twice restores Kg, and any later release or axis setter rebuilds Kg and
            // discards the change.
            for (int j = 0; j < 12; j++)
            {
                if (j == i) continue;
                e.Kg[i, j] = -e.Kg[i, j];
            }

            for (int k = 0; k < 12; k++)
            {
                if (k == i) continue;
                e.Kg[k, i] = -e.Kg[k, i];
            }
        }

        /// <summary>프레임 단부(atJ면 J단)의 전역 단부력 6성분(packed DOF 기준).</summary>
        public double[] FrameEndForceGlobal(int elem, bool atJ)
        {
            // Rebuilds the element's packed stiffness and loads exactly as Solve does, so the
            // result is the element's share of K·u − P in the solved basis.
            var e = _frames[elem];
            var K = (double[,])e.Kg.Clone();
            var feq = (double[])e.FeqGlobal.Clone();
            if (ApplyFramePlatePack)
            {
                var gI = TryPlateGAtNode(e.I);
                var gJ = TryPlateGAtNode(e.J);
                if (FramePackSwapEnds)
                {
                    ShellFrameRotationPack.CongruenceFrameKg12(K, gJ, gI);
                    ShellFrameRotationPack.PhysForceToPacked12(feq, gJ, gI);
                }
                else
                {
                    ShellFrameRotationPack.CongruenceFrameKg12(K, gI, gJ);
                    ShellFrameRotationPack.PhysForceToPacked12(feq, gI, gJ);
                }
            }
            var u = new double[12];
            for (int k = 0; k < 6; k++)
            {
                u[k] = _u[e.I * 6 + k];
                u[6 + k] = _u[e.J * 6 + k];
            }
            var fg = new double[12];
            for (int i = 0; i < 12; i++)
            {
                // End force = K·u − Feq; the six terms of the chosen end are returned.
                double s = -feq[i];
                for (int j = 0; j < 12; j++) s += K[i, j] * u[j];
                fg[i] = s;
            }
            var outF = new double[6];
            int start = atJ ? 6 : 0;
            for (int k = 0; k < 6; k++) outF[k] = fg[start + k];
            return outF;
        }

        /// <summary>
        /// Converts the packed end displacements at shell nodes back to physical form, then applies
        /// the unpacked stored Kg and FeqGlobal, giving end forces in physical global axes.
        /// </summary>
        public double[] FrameEndForcePhysical(int elem, bool atJ)
        {
            var e = _frames[elem];
            var u = new double[12];
            for (int k = 0; k < 6; k++)
            {
                u[k] = _u[e.I * 6 + k];
                u[6 + k] = _u[e.J * 6 + k];
            }
            ShellFrameRotationPack.PackedDispToPhys12(u, TryPlateGAtNode(e.I), TryPlateGAtNode(e.J));
            var fg = new double[12];
            for (int i = 0; i < 12; i++)
            {
                double s = -e.FeqGlobal[i];
                for (int j = 0; j < 12; j++) s += e.Kg[i, j] * u[j];
                fg[i] = s;
            }
            var outF = new double[6];
            int start = atJ ? 6 : 0;
            for (int k = 0; k < 6; k++) outF[k] = fg[start + k];
            return outF;
        }

        /// <summary>동평면 프레임이 붙은 쉘 코너에서 법선 주축 회전 DOF의 결합 항을 부호 반전.</summary>
        private void FlipDrillingAtCoplanarEnds(double[,] kg, ShellQuad q, double[] ez)
        {
            // Works on the packed shell matrix inside Solve; a missing or short normal leaves it
            // unchanged.
            if (ez == null || ez.Length < 3) return;
            // The rotation DOF used is the global axis closest to the normal; example: ez =
            // (0,1,0) selects axis 1, so corner c's DOF is 6c+4.
            int axis = DominantAxis(ez);
            for (int c = 0; c < 4; c++)
            {
                if (!CoplanarFrameAt(q.N[c], ez)) continue;
                int r = 6 * c + 3 + axis;
                // The row is negated off the diagonal, then copied into the column, which keeps
                // the matrix symmetric.
                for (int j = 0; j < 24; j++) if (j != r) kg[r, j] = -kg[r, j];
                for (int i = 0; i < 24; i++) if (i != r) kg[i, r] = kg[r, i];
            }
        }

        /// <summary>쉘과 동평면인 프레임 단부의 RY 행·열을 이웃 쉘 노드 Uz 기울기로 추가 조립.</summary>
        private void AddCoplanarChordStiffness(double[,] k, FrameElem el, double[,] kg)
        {
            // A first pass checks whether either end lies on a shell whose normal points mostly
            // along Y and has a coplanar frame; without such an end nothing is added.
            bool hasFrame=false;
            var ids = new[] { el.I, el.J };
            for (int t = 0; t < 2; t++)
            {
                int node = ids[t];
                if (!NodeOnShell(node)) continue;
                double[] ez;
                if (!TryShellNormalAt(node, out ez) || DominantAxis(ez) != 1) continue;
                if (!CoplanarFrameAt(node, ez)) continue;
                hasFrame = true;
            }

            if (!hasFrame) return;
            // The added matrix holds only the RY rows and columns of qualifying ends, taken from
            // the packed element stiffness kg.
            var ghost = new double[12, 12];
            for (int t = 0; t < 2; t++)
            {
                int node = ids[t];
                if (!NodeOnShell(node)) continue;
                double[] ez;
                if (!TryShellNormalAt(node, out ez) || DominantAxis(ez) != 1) continue;
                if (!CoplanarFrameAt(node, ez)) continue;
                int e0t = t * 6;
                for (int c = 0; c < 12; c++) { ghost[e0t + 4, c] = kg[e0t + 4, c]; ghost[c, e0t + 4] = kg[c, e0t + 4]; }
            }

            var peff = new double[12];
            // A local load vector is passed so ScatterFrameSlope's load step has a target; only
            // the stiffness k receives this contribution.
            var src = new double[k.GetLength(0)];
            var map = MapFrame(el);
            ScatterFrameSlope(k, src, el, ghost, peff, map, 1.0);
        }

        private static int MapFrameDof(FrameElem el, int local12) => (local12 < 6 ? el.I : el.J) * 6 + (local12 % 6);

        /// <summary>
        /// Index of the largest absolute component, ties going to the lower index because the
        /// comparison is strict; example: (0.6, 0.6, 0.5) gives 0.
        /// </summary>
        private static int DominantAxis(double[] v)
        {
            int a = 0; double m = Math.Abs(v[0]);
            if (Math.Abs(v[1]) > m) { a = 1; m = Math.Abs(v[1]); }
            if (v.Length > 2 && Math.Abs(v[2]) > m) a = 2;
            return a;
        }
        /// <summary>
        /// True if any frame at the node has its axis mostly in the shell plane (|local1·ez| &lt;
        /// 0.5) and its local 3 mostly along the normal (|local3·ez| &gt; 0.5); example: a beam
        /// along X with local 3 = +Y on a wall with normal +Y qualifies.
        /// </summary>
        private bool CoplanarFrameAt(int node, double[] ez)
        {
            for (int i = 0; i < _frames.Count; i++)
            {
                var e = _frames[i];
                if (e.I != node && e.J != node) continue;
                double cap = e.R3[2, 0] * ez[0] + e.R3[2, 1] * ez[1] + e.R3[2, 2] * ez[2];
                double cn = e.R3[0, 0] * ez[0] + e.R3[0, 1] * ez[1] + e.R3[0, 2] * ez[2];
                if (Math.Abs(cap) > 0.5 && Math.Abs(cn) < 0.5) return true;
            }
            return false;
        }
        /// <summary>
        /// Returns the normal of the first shell containing the node whose axes can be built from
        /// corners 0, 1 and 3.
        /// </summary>
        private bool TryShellNormalAt(int node, out double[] ez)
        {
            ez = null;
            for (int j = 0; j < _shells.Count; j++)
            {
                var s = _shells[j];
                bool inS = false;
                for (int a = 0; a < 4; a++) if (s.N[a] == node) inS = true;
                if (!inS) continue;
                var N0 = _xyz[s.N[0]]; var N1 = _xyz[s.N[1]]; var N3 = _xyz[s.N[3]];
                double[] ex, ey;
                if (ShellCsiLocalAxes.TryBuild(N0[0], N0[1], N0[2], N1[0], N1[1], N1[2], N3[0], N3[1], N3[2],
                    out ex, out ey, out ez)) return true;
            }
            return false;
        }

        /// <summary>e1 방향(방향 코사인 ≥ 0.9)으로 가장 가까운 쉘 노드.</summary>
        private int FindChordNeighbor(int node, double[] e1)
        {
            int best = -1; double bestDist = 1e300;
            var p0 = _xyz[node];
            for (int j = 0; j < _xyz.Count; j++)
            {
                if (j == node || !NodeOnShell(j)) continue;
                double dx = _xyz[j][0] - p0[0], dy = _xyz[j][1] - p0[1], dz = _xyz[j][2] - p0[2];
                double d = Math.Sqrt(dx * dx + dy * dy + dz * dz);
                if (d < 1e-9 || d >= bestDist) continue;
                double cosA = Math.Abs(dx * e1[0] + dy * e1[1] + dz * e1[2]) / d;
                if (cosA < 0.9) continue;
                bestDist = d; best = j;
            }

            return best;
        }

        /// <summary>프레임 강성·하중을 전역에 산포. 쉘 위 단부의 로컬 DOF4는
        /// 이웃 쉘 노드와의 Uz 차분(기울기)으로 대체.</summary>
        private void ScatterFrameSlope(double[,] k, double[] p, FrameElem el,
            double[,] kg, double[] feq, int[] map, double sign)
        {
            // Each of the 12 element DOFs maps to a list of global DOFs with weights; by default
            // each is its MapFrame DOF with weight 1.
            var pu = new List<int>[12];
            var pw = new List<double>[12];
            for (int i = 0; i < 12; i++)
            {
                pu[i] = new List<int> { map[i] };
                pw[i] = new List<double> { 1.0 };
            }

            int[] rBase = { 0, 6 };
            var ids = new[] { el.I, el.J };
            for (int t = 0; t < 2; t++)
            {
                if (!NodeOnShell(ids[t])) continue;
                int nb = FindEdgeNeighbor(ids[t]);
                if (nb < 0) continue;
                // Only X and Y differences enter L, since FindEdgeNeighbor returns nodes at the
                // same y and z.
                double dxz = _xyz[ids[t]][0] - _xyz[nb][0];
                double dyz = _xyz[ids[t]][1] - _xyz[nb][1];
                double L = Math.Sqrt(dxz * dxz + dyz * dyz);
                if (L < 1e-9) continue;
                // Example: a node at x = 2 with neighbour at x = 1.5 gives L = 0.5, so the end's
                // RY is replaced by 2·Uz(node) − 2·Uz(neighbour) when sign = 1.
                int lr = rBase[t] + 4;
                pu[lr].Clear(); pw[lr].Clear();
                pu[lr].Add(ids[t] * 6 + 2); pw[lr].Add(sign / L);
                pu[lr].Add(nb * 6 + 2); pw[lr].Add(-sign / L);
            }

            for (int i = 0; i < 12; i++)
                for (int idx = 0; idx < pu[i].Count; idx++)
                    p[pu[i][idx]] += pw[i][idx] * feq[i];
            // Each element entry is spread to all pairs of mapped global DOFs, giving wᵢ·k·wⱼ,
            // which keeps the added stiffness symmetric.
            for (int i = 0; i < 12; i++)
                for (int j = 0; j < 12; j++)
                {
                    double v = kg[i, j];
                    if (v == 0) continue;
                    for (int a = 0; a < pu[i].Count; a++)
                        for (int b = 0; b < pu[j].Count; b++)
                            k[pu[i][a], pu[j][b]] += pw[i][a] * v * pw[j][b];
                }
        }

        /// <summary>
        /// Linear scan over all shell corners; true as soon as the node appears in any shell.
        /// </summary>
        private bool NodeOnShell(int node)
        {
            for (int i = 0; i < _shells.Count; i++)
                for (int k = 0; k < 4; k++) if (_shells[i].N[k] == node) return true;
            return false;
        }

        /// <summary>
        /// 같은 y·z 위에서 x 방향으로 가장 가까운 쉘 노드.
        /// </summary>
        private int FindEdgeNeighbor(int node)
        {
            // Candidates must match y and z within 1e-6 and lie on a shell; the nearest by |dx|
            // wins. Example: from x = 2, shell nodes at x = 1.5 and x = 3 give x = 1.5.
            var p = _xyz[node];
            int best = -1; double bestDist = 1e300;
            for (int i = 0; i < _xyz.Count; i++)
            {
                if (i == node) continue;
                var q = _xyz[i];
                if (Math.Abs(q[1] - p[1]) > 1e-6 || Math.Abs(q[2] - p[2]) > 1e-6) continue;
                if (!NodeOnShell(i)) continue;
                double dx = q[0] - p[0]; double d = Math.Abs(dx);
                if (d < 1e-9 || d >= bestDist) continue;
                bestDist = d; best = i;
            }
            return best;
        }

        /// <summary>
        /// 진단: 프레임이 붙은 쉘 쿼드 코너의 RY 결합 항을 ShellLocalStiffness.FrameQuadRyMode에 따라
        /// 반전하거나 FrameEdgeRyScale로 조정.
        /// </summary>
        private void FlipRyAtFrameNodes(double[,] kg, ShellQuad q)
        {
            int mode = ShellLocalStiffness.FrameQuadRyMode;
            if (mode == 38 || mode == 40) mode = 1;
            if (mode == 39) mode = 6;
            bool both = (mode == 3 || mode == 4), pre = (mode == 2 || mode == 3);
            bool edgeOneOnly = (mode == 5 || mode == 6 || mode == 7 || mode == 8 || mode == 10);
            bool edgeCorners = (mode == 11);
            if (both || edgeOneOnly || edgeCorners) { if (!QuadTouchesFrame(q)) return; }
            for (int n = 0; n < 4; n++)
            {
                bool onFrame = NodeOnFrame(q.N[n]);
                if (both) { }
                else if (edgeOneOnly)
                {
                    if (mode == 10)
                    {
                        if (!onFrame && !SharesEdgeWithFrame(q, n, false)) continue;
                        if (!onFrame)
                        {
                            bool middleSlab = false;
                            for (int m = 0; m < 4; m++) if (NodeOnFrame(q.N[m]) && Math.Abs(_xyz[q.N[n]][2] - _xyz[q.N[m]][2]) < 1e-6) middleSlab = true;
                            if (middleSlab) continue;
                        }
                    }
                    else
                    {
                        if (!onFrame && !SharesEdgeWithFrame(q, n, mode == 6 || mode == 7 || mode == 8)) continue;
                    }
                }
                else if (edgeCorners) { if (!MaskSelectsNode(q, n, onFrame)) continue; }
                else { if (!onFrame) continue; }
                int r = 6 * n + 4;
                bool lokal2 = pre || (mode == 7 && !onFrame);
                double escale = -1.0;
                if (mode == 8 && !onFrame) escale = ShellLocalStiffness.FrameEdgeRyScale;
                if (mode == 9 && onFrame) escale = ShellLocalStiffness.FrameEdgeRyScale;
                if (mode == 12 && onFrame) escale = ShellLocalStiffness.FrameEdgeRyScale;
                if (lokal2)
                {
                    for (int c = 0; c < 4; c++)
                    {
                        int j = 6 * c + 2;
                        kg[r, j] = -kg[r, j];
                        if (j != r) kg[j, r] = -kg[j, r];
                    }
                }
                else if (mode == 12)
                {
                    for (int c = 0; c < 24; c++) kg[r, c] *= escale;
                    for (int rr = 0; rr < 24; rr++) if (rr != r) kg[rr, r] = kg[r, rr];
                }
                else
                {
                    for (int c = 0; c < 24; c++) if (c != r) kg[r, c] *= escale;
                    for (int rr = 0; rr < 24; rr++) if (rr != r) kg[rr, r] = kg[r, rr];
                }
            }
        }

        /// <summary>코너의 인접 코너가 프레임 노드인지 판정(sameZOnly면 같은 z의 프레임 노드가 있을 때만).</summary>
        private bool SharesEdgeWithFrame(ShellQuad q, int corner, bool sameZOnly)
        {
            int prev = (corner + 3) % 4;
            int next = (corner + 1) % 4;
            if (NodeOnFrame(q.N[prev]) || NodeOnFrame(q.N[next]))
            {
                if (!sameZOnly) return true;
                for (int m = 0; m < 4; m++) if (NodeOnFrame(q.N[m]) && Math.Abs(_xyz[q.N[corner]][2] - _xyz[q.N[m]][2]) < 1e-6) return true;
            }
            return false;
        }

        private bool QuadTouchesFrame(ShellQuad q)
        {
            for (int i = 0; i < 4; i++) if (NodeOnFrame(q.N[i])) return true;
            return false;
        }

        private bool NodeOnFrame(int node)
        {
            for (int i = 0; i < _frames.Count; i++)
                if (_frames[i].I == node || _frames[i].J == node) return true;
            return false;
        }

        /// <summary>
        /// mode 11 코너 선택 마스크(FrameRyFlipMask): 0x01=프레임 노드, 0x02=같은 z, 0x04=같은 x, 0x08=둘 다 다름.
        /// </summary>
        private bool MaskSelectsNode(ShellQuad q, int n, bool onFrame)
        {
            int mask = ShellLocalStiffness.FrameRyFlipMask;
            if (onFrame) return (mask & 1) != 0;
            int fc = -1;
            for (int m = 0; m < 4; m++) if (NodeOnFrame(q.N[m])) { fc = m; break; }
            if (fc < 0) return false;
            var np = _xyz[q.N[n]]; var fp = _xyz[q.N[fc]];
            bool zSame = Math.Abs(np[2] - fp[2]) < 1e-6;
            bool xSame = Math.Abs(np[0] - fp[0]) < 1e-6;
            if (zSame && !xSame) return (mask & 2) != 0;
            if (xSame && !zSame) return (mask & 4) != 0;
            if (!xSame && !zSame) return (mask & 8) != 0;
            return false;
        }

        private static void FlipRyCoupling24(double[,] kg)
        {
            for (int c = 0; c < 4; c++)
            {
                int r = 6 * c + 4;
                for (int j = 0; j < 24; j++) if (j != r) kg[r, j] = -kg[r, j];
                for (int i = 0; i < 24; i++) if (i != r) kg[i, r] = -kg[i, r];
            }
        }

        /// <summary>노드가 속한 첫 쉘의 plate-pack 변환 G(쉘에 없으면 null).</summary>
        private double[,] TryPlateGAtNode(int node)
        {
            // The first shell containing the node supplies G, so a node shared by shells with
            // different axes gets the axes of the earliest-added one.
            for (int i = 0; i < _shells.Count; i++)
            {
                var s = _shells[i];
                int loc = -1;
                for (int k = 0; k < 4; k++) if (s.N[k] == node) { loc = k; break; }
                if (loc < 0) continue;
                var N0 = _xyz[s.N[0]]; var N1 = _xyz[s.N[1]]; var N3 = _xyz[s.N[3]];
                double[] ex, ey, ez;
                if (ShellCsiLocalAxes.TryBuild(N0[0], N0[1], N0[2], N1[0], N1[1], N1[2], N3[0], N3[1], N3[2],
                    out ex, out ey, out ez))
                {
                    // The same selection as in Solve (custom function first, then the built-in
                    // congruence) keeps loads, stiffness, ties and residuals on one basis.
                    return CustomSolverPackG != null
                        ? CustomSolverPackG(ex, ey, ez)
                        : ShellFrameRotationPack.BuildSolverPackCongruence(ex, ey, ez);
                }
            }
            return null;
        }

        private static double Dist(double[] a, double[] b)
        {
            double dx = a[0] - b[0], dy = a[1] - b[1], dz = a[2] - b[2];
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        private int[] MapShell(ShellQuad q)
        {
            // Shell local index 6n+d maps to global node*6+d; example: N = {4,7,9,2} sends local 8
            // (corner 1, uz) to 7*6+2 = 44.
            var map = new int[24];
            for (int n = 0; n < 4; n++)
                for (int d = 0; d < 6; d++)
                    map[6 * n + d] = q.N[n] * 6 + d;
            return map;
        }

        private int[] MapFrame(FrameElem e)
        {
            var map = new int[12];
            for (int d = 0; d < 6; d++) { map[d] = e.I * 6 + d; map[6 + d] = e.J * 6 + d; }
            return map;
        }

        private void EnsureP()
        {
            // Keeps existing loads when the node count grows; example: loads on 2 nodes (12
            // entries) are copied into the first 12 of 18 entries after a third node is added.
            int ndof = _xyz.Count * 6;
            if (_p != null && _p.Length == ndof) return;
            var np = new double[ndof];
            if (_p != null) Array.Copy(_p, np, Math.Min(_p.Length, ndof));
            _p = np;
        }

        public static void FillShellT(double[,] T, double[,] Tt, double x1, double y1, double z1,
            double x2, double y2, double z2, double x4, double y4, double z4)
        {
            // Kept public so callers can build the same 24x24 local-to-global transform from a
            // shell's first, second and fourth corners.
            ShellCsiLocalAxes.FillT24(T, Tt, x1, y1, z1, x2, y2, z2, x4, y4, z4);
        }

        /// <summary>kg = Tt·kl·T 후 대칭화.</summary>
        private static void Transform24(double[,] kl, double[,] t, double[,] tt, double[,] kg)
        {
            // Computes tt·kl first and then multiplies by t, in two 24³ passes.
            var tmp = new double[24, 24];
            for (int i = 0; i < 24; i++)
                for (int j = 0; j < 24; j++)
                {
                    double s = 0.0;
                    for (int k = 0; k < 24; k++) s += tt[i, k] * kl[k, j];
                    tmp[i, j] = s;
                }
            for (int i = 0; i < 24; i++)
                for (int j = 0; j < 24; j++)
                {
                    double s = 0.0;
                    for (int k = 0; k < 24; k++) s += tmp[i, k] * t[k, j];
                    kg[i, j] = s;
                }
            // Averaging symmetric pairs removes round-off asymmetry so the assembled global matrix
            // stays symmetric.
            for (int i = 0; i < 24; i++)
                for (int j = i + 1; j < 24; j++)
                {
                    double avg = 0.5 * (kg[i, j] + kg[j, i]);
                    kg[i, j] = avg;
                    kg[j, i] = avg;
                }
        }

        /// <summary>부분 피벗 Gauss-Jordan 소거로 A·x = b 풀이.</summary>
        private static double[] SolveDense(double[,] a, double[] b)
        {
            // Works on an augmented copy [a | b], so the caller's matrix and vector are not
            // modified.
            int n = b.Length;
            var m = new double[n, n + 1];
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < n; j++) m[i, j] = a[i, j];
                m[i, n] = b[i];
            }
            for (int col = 0; col < n; col++)
            {
                // Partial pivoting takes the row with the largest absolute entry in the column,
                // which limits round-off growth.
                int piv = col;
                double best = Math.Abs(m[col, col]);
                for (int r = col + 1; r < n; r++)
                {
                    double v = Math.Abs(m[r, col]);
                    if (v > best) { best = v; piv = r; }
                }
                // A pivot below 1e-30 means the free system is singular, for example a model with
                // an unrestrained rigid-body motion; the column number is the reduced index, not a
                // global DOF.
                if (best < 1e-30) throw new InvalidOperationException("Singular combined stiffness at col " + col);
                if (piv != col)
                {
                    for (int j = col; j <= n; j++)
                    {
                        double tmp = m[col, j];
                        m[col, j] = m[piv, j];
                        m[piv, j] = tmp;
                    }
                }
                double diag = m[col, col];
                // The pivot row is scaled to 1 and the column cleared in every other row, so after
                // the last column the right-hand side holds x without back substitution.
                for (int j = col; j <= n; j++) m[col, j] /= diag;
                for (int r = 0; r < n; r++)
                {
                    if (r == col) continue;
                    double f = m[r, col];
                    if (f == 0.0) continue;
                    for (int j = col; j <= n; j++) m[r, j] -= f * m[col, j];
                }
            }
            var x = new double[n];
            for (int i = 0; i < n; i++) x[i] = m[i, n];
            return x;
        }

        /// <summary>
        /// Holds the four corner node numbers and the shell's global stiffness in physical axes as
        /// built by AddShellQuad.
        /// </summary>
        private sealed class ShellQuad
        {
            public int[] N = new int[4];
            public double[,] Kg = new double[24, 24];
        }
        /// <summary>
        /// Per-frame data: geometry, section, local axes, local and global stiffness, transform,
        /// release settings and accumulated equivalent loads.
        /// </summary>
        private sealed class FrameElem
        {
            public int I, J;
            public FrameSectionProps Sec;
            public double Length;
            /// <summary>
            /// Rows are local axes 1, 2 and 3 in global components; the axis setters write rows 1
            /// and 2 directly.
            /// </summary>
            public double[,] R3 = new double[3, 3];   // global row-major: [0]=local1 사영
            public double[,] Kl = new double[12, 12];
            public double[,] T = new double[12, 12];
            public double[,] Kg = new double[12, 12];
            /// <summary>
            /// Global equivalent nodal loads from member loads in physical axes; AddLocalLoad adds
            /// to it and the release and axis setters clear it.
            /// </summary>
            public double[] FeqGlobal = new double[12];
            /// <summary>로컬 DOF별 단부 release(음수 = 미해제).</summary>
            public double[] Release = new double[] { -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 };
            public double[,] Con;   // release map from ApplyEndReleases; null when no end is released
        }
        /// <summary>
        /// One slave node tied to four shell corners by interpolation weights and an eccentric
        /// offset, turned into six constraint rows in SolveTied.
        /// </summary>
        private sealed class ShellTie
        {
            public int Slave;
            public int[] Nodes;
            public double[] Weights;
            public double[] Offset;
        }
        /// <summary>
        /// Penalty terms are kept in three index-aligned lists, one entry per AddPenalty call, and
        /// Solve reads them by the same index.
        /// </summary>
        private readonly List<int[]> _penDof = new List<int[]>();
        private readonly List<double[]> _penC = new List<double[]>();
        private readonly List<double> _penK = new List<double>();
    }
}
