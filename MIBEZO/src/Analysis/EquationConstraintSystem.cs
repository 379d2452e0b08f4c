using System;
using System.Collections.Generic;

namespace MIBEZO.Analysis
{
    /// <summary>
    /// Vincoli lineari fra equazioni: ogni vincolo elimina un'equazione dipendente
    /// (il pivot), espressa come combinazione delle equazioni indipendenti.
    /// Le righe che si riducono a zero sono RIDONDANTI: nessuna equazione dipendente.
    /// Build() numera le equazioni restanti in modo contiguo e costruisce la
    /// trasformazione completa -> ridotta usata per ridurre ed espandere i vettori.
    /// </summary>
    public sealed class EquationConstraintSystem
    {
        /// <summary>
        /// A coefficient is treated as zero only when it is below 1e-10 times the largest
        /// coefficient in its row; for example, 1e-12 counts as zero beside 50 (since 5e-9 is the
        /// threshold).
        /// </summary>
        private const double RelDropTol = 1e-10;   // relativo al max coefficiente della riga

        private readonly int _nEq;                 // equazioni del modello complete
        private readonly Dictionary<int, Dictionary<int, double>> _dep =
            new Dictionary<int, Dictionary<int, double>>();        // dipendente -> (pivot -> coef)
        private readonly Dictionary<int, HashSet<int>> _usedBy =
            new Dictionary<int, HashSet<int>>();                   // pivot -> righe che lo usano

        /// <summary>
        /// Indices are 1-based; entry 0 and dependent equations map to 0.
        /// </summary>
        private int[] _fullToRed;   // indirizzo completo -> ridotto (0 = dipendente)
        private int[] _redToFull;   // ridotto (0..R) -> completo
        private int[] _tStart;      // CSR su equazioni complete: _tStart[i]..[_tStart[i+1])
        private int[] _tCol;        // indirizzo ridotto
        private double[] _tVal;     // coefficiente

        public EquationConstraintSystem(int nEq)
        {
            _nEq = nEq;
        }

        public int FullCount => _nEq;
        public int ReducedCount { get; private set; }
        public int DependentCount => _dep.Count;
        public int RedundantCount { get; private set; }    // righe ridotte a zero senza pivot

        /// <summary>
        /// Adds one constraint sum(coef*eq) = 0 and returns false when it reduces to a redundant
        /// zero row. Equation indices outside 1..nEq, zero coefficients and NaN coefficients are
        /// ignored. Constraints must all be added before Build.
        /// </summary>
        public bool AddConstraint(IEnumerable<KeyValuePair<int, double>> terms,
                                  Func<int, bool> preferPivot,
                                  Func<int, bool> avoidPivot)
        {
            if (_fullToRed != null) throw new InvalidOperationException("Build() already called.");

            // 1) somma i termini; se un termine tocca un'equazione dipendente la sostituisce con
            //    la sua espansione
            var row = new Dictionary<int, double>();
            double maxTerm = 0.0;
            foreach (var kv in terms)
            {
                // Equation indices are 1-based, so index 0 and indices above nEq are dropped
                // without an error.
                if (kv.Key < 1 || kv.Key > _nEq || kv.Value == 0.0 || double.IsNaN(kv.Value)) continue;

                Dictionary<int, double> dexp;
                // A term on an already dependent equation is replaced by that equation's
                // expansion, so the row holds only independent equations.
                if (_dep.TryGetValue(kv.Key, out dexp))
                {
                    foreach (var c in dexp)
                    {
                        double v = kv.Value * c.Value;
                        maxTerm = Math.Max(maxTerm, Math.Abs(v));
                        Accumulate(row, c.Key, v);
                    }
                }
                else
                {
                    maxTerm = Math.Max(maxTerm, Math.Abs(kv.Value));
                    Accumulate(row, kv.Key, kv.Value);
                }
            }

            double maxCoef = 0.0;
            foreach (var kv in row) maxCoef = Math.Max(maxCoef, Math.Abs(kv.Value));

            // riga ridotta a zero -> ridondante, nessuna dipendente
            if (!(maxCoef > RelDropTol * maxTerm))
            {
                RedundantCount++;
                return false;
            }

            // 2) elimina le eventuali entry "zero tecnico" (coef trascurabile
            //    rispetto al max della riga)
            var keys = new List<int>(row.Keys);
            foreach (int k in keys)
                if (Math.Abs(row[k]) <= RelDropTol * maxCoef) row.Remove(k);

            // 3) seleziona il pivot: il massimo fra i preferiti; se nessun preferito è
            //    presente o è trascurabile (<0.1% della riga), il massimo fra quelli non
            //    da evitare; in ultima istanza il massimo assoluto.
            int pivot = SelectPivot(row, maxCoef, preferPivot, avoidPivot);
            double pivVal = row[pivot];

            // dependent = -(riga senza pivot)/(pivot)
            var dRow = new Dictionary<int, double>(Math.Max(0, row.Count - 1));
            foreach (var kv in row)
            {
                if (kv.Key == pivot) continue;
                dRow[kv.Key] = -kv.Value / pivVal;
            }

            // 4) sostituisci il pivot nelle espansioni delle equazioni che lo usano
            HashSet<int> users;
            // Without this step, earlier expansions would still reference an equation that is now
            // dependent, and Build would throw.
            if (_usedBy.TryGetValue(pivot, out users))
            {
                foreach (int r in users)
                {
                    var rr = _dep[r];
                    double c = rr[pivot];
                    rr.Remove(pivot);
                    foreach (var kv in dRow)
                    {
                        Accumulate(rr, kv.Key, c * kv.Value);
                        AddUse(kv.Key, r);
                    }
                    // Substitution can cancel terms down to round-off; those terms are removed
                    // together with their back references.
                    CleanRow(rr, r);
                }
                _usedBy.Remove(pivot);
            }

            // The new dependent row is registered as a user of each of its terms, so a later pivot
            // on one of them updates this row.
            _dep[pivot] = dRow;
            foreach (var kv in dRow) AddUse(kv.Key, pivot);
            return true;
        }

        /// <summary>
        /// Pivot selection: the largest preferred term not below 0.1% of the row maximum,
        /// else the largest such term that is not to be avoided, else the largest term.
        /// </summary>
        private static int SelectPivot(
            Dictionary<int, double> row,
            double maxAbs,
            Func<int, bool> preferPivot,
            Func<int, bool> avoidPivot)
        {
            int best = 0;
            double bestAbs = -1.0;

            if (preferPivot != null)
            {
                foreach (var kv in row)
                {
                    double a = Math.Abs(kv.Value);
                    if (a < 0.001 * maxAbs) continue;           // <0.1% della riga: no
                    if (!preferPivot(kv.Key)) continue;
                    if (a > bestAbs) { bestAbs = a; best = kv.Key; }
                }
                if (best > 0) return best;
            }

            foreach (var kv in row)
            {
                double a = Math.Abs(kv.Value);
                if (a < 0.001 * maxAbs) continue;               // mai pivot trascurabili
                if (avoidPivot != null && avoidPivot(kv.Key)) continue;
                if (a > bestAbs) { bestAbs = a; best = kv.Key; }
            }
            if (best > 0) return best;

            foreach (var kv in row)                              // ultima istanza: qualunque
            {
                double a = Math.Abs(kv.Value);
                if (a > bestAbs) { bestAbs = a; best = kv.Key; }
            }
            return best;
        }

        /// <summary>
        /// Drops near-zero (relative) entries of a row and keeps _usedBy back index clean.
        /// After nested substitution some coefficients end up as floating-point residue:
        /// the relative threshold (1e-10 of the row max) removes only such residue,
        /// never a real coefficient.
        /// </summary>
        private void CleanRow(Dictionary<int, double> du, int owner)
        {
            double maxAbs = 0;
            foreach (var kv in du) maxAbs = Math.Max(maxAbs, Math.Abs(kv.Value));

            var keys = new List<int>(du.Keys);
            foreach (int k in keys)
            {
                if (Math.Abs(du[k]) > RelDropTol * maxAbs) continue;
                du.Remove(k);
                HashSet<int> u;
                if (_usedBy.TryGetValue(k, out u)) u.Remove(owner);
            }
        }

        private void AddUse(int indep, int dependent)
        {
            HashSet<int> u;
            if (!_usedBy.TryGetValue(indep, out u))
            {
                u = new HashSet<int>();
                _usedBy[indep] = u;
            }
            u.Add(dependent);
        }

        private static void Accumulate(Dictionary<int, double> row, int key, double v)
        {
            double cur;
            if (row.TryGetValue(key, out cur)) row[key] = cur + v;
            else row[key] = v;
        }

        public bool IsDependent(int eq) => _dep.ContainsKey(eq);

        /// <summary>
        /// Numbers the independent equations 1..R in full order and builds the CSR transform. For
        /// each full equation it stores either its own reduced index with coefficient 1, or the
        /// expansion of a dependent equation. After this call, no more constraints can be added.
        /// </summary>
        public void Build()
        {
            _fullToRed = new int[_nEq + 1];
            var r2f = new List<int> { 0 };
            for (int i = 1; i <= _nEq; i++)
            {
                if (_dep.ContainsKey(i)) continue;
                r2f.Add(i);
                _fullToRed[i] = r2f.Count - 1;
            }
            _redToFull = r2f.ToArray();
            ReducedCount = _redToFull.Length - 1;

            _tStart = new int[_nEq + 2];
            var ci = new List<int>();
            var cv = new List<double>();
            for (int i = 1; i <= _nEq; i++)
            {
                _tStart[i] = ci.Count;
                Dictionary<int, double> dexp;
                if (_dep.TryGetValue(i, out dexp))
                {
                    foreach (var c in dexp)
                    {
                        int rr = _fullToRed[c.Key];
                        // Guards the invariant that an expansion refers only to independent
                        // equations.
                        if (rr <= 0) throw new InvalidOperationException("Dependent equation references a dependent equation.");
                        ci.Add(rr); cv.Add(c.Value);
                    }
                }
                else
                {
                    ci.Add(_fullToRed[i]); cv.Add(1.0);
                }
            }
            _tStart[_nEq + 1] = ci.Count;
            _tCol = ci.ToArray();
            _tVal = cv.ToArray();
        }

        public int FullToReduced(int eq) => _fullToRed[eq];
        public int ReducedToFull(int r) => _redToFull[r];
        public int TermStart(int eq) => _tStart[eq];
        public int TermEnd(int eq) => _tStart[eq + 1];
        public int TermReduced(int idx) => _tCol[idx];
        public double TermCoef(int idx) => _tVal[idx];

        /// <summary>Restringe un vettore completo (es. carichi) sulle equazioni indipendenti.</summary>
        public double[] ReduceVector(double[] full)
        {
            var red = new double[ReducedCount];
            for (int i = 1; i <= _nEq; i++)
            {
                double v = full[i - 1];
                if (v == 0.0) continue;
                for (int k = _tStart[i]; k < _tStart[i + 1]; k++)
                    red[_tCol[k] - 1] += _tVal[k] * v;
            }
            return red;
        }

        /// <summary>Espande un vettore ridotto su tutte le equazioni, dipendenti comprese.</summary>
        public double[] ExpandVector(double[] red)
        {
            var full = new double[_nEq];
            for (int i = 1; i <= _nEq; i++)
            {
                double v = 0.0;
                for (int k = _tStart[i]; k < _tStart[i + 1]; k++) v += _tVal[k] * red[_tCol[k] - 1];
                full[i - 1] = v;
            }
            return full;
        }
    }

    /// <summary>
    /// Accumulatore della matrice ridotta: ogni termine (a,b) della matrice completa
    /// viene espanso con la trasformazione del sistema di vincoli.
    /// Solo triangolo superiore, memorizzato per riga ridotta.
    /// </summary>
    public sealed class ReducedStiffnessAccumulator
    {
        private readonly EquationConstraintSystem _t;
        private readonly Dictionary<int, double>[] _rows;   // per riga ridotta r: col -> val (upper)

        public ReducedStiffnessAccumulator(int fullCount, EquationConstraintSystem t)
        {
            _t = t;
            Count = t != null ? t.ReducedCount : fullCount;
            _rows = new Dictionary<int, double>[Count + 1];
        }

        public int Count { get; }

        /// <summary>
        /// Adds v at (a,b) of the symmetric full matrix (upper triangle), expanded onto
        /// the reduced equations. An off-diagonal term that lands on a reduced diagonal
        /// counts twice, once for each symmetric half.
        /// </summary>
        public void AddFullUpper(int a, int b, double v)   // de_a' v de_b, espansione su a.<=.b
        {
            if (v == 0.0 || a <= 0 || b <= 0) return;
            if (a > b) { int t = a; a = b; b = t; }

            if (_t == null)
            {
                AddRed(a, b, v);                          // nessun vincolo
                return;
            }

            int s1 = _t.TermStart(a), e1 = _t.TermEnd(a);
            int s2 = _t.TermStart(b), e2 = _t.TermEnd(b);

            if (a == b)
            {
                for (int i = s1; i < e1; i++)
                    for (int j = s1; j < e1; j++)
                    {
                        int r = _t.TermReduced(i), c = _t.TermReduced(j);
                        // Both loops run over the same term set, so each off-diagonal pair appears
                        // as both (i,j) and (j,i); keeping r<=c stores it once and still gives the
                        // full sum.
                        if (r > c) continue;                  // triangolo superiore
                        AddRed(r, c, _t.TermCoef(i) * _t.TermCoef(j) * v);
                    }
            }
            else
            {
                for (int i = s1; i < e1; i++)
                    for (int j = s2; j < e2; j++)
                    {
                        int r = _t.TermReduced(i), c = _t.TermReduced(j);
                        double cv = _t.TermCoef(i) * _t.TermCoef(j) * v;
                        // For a<b the term stands for both K[a,b] and K[b,a]; on the reduced
                        // diagonal both halves fall into one entry, hence the factor 2.
                        if (r == c) AddRed(r, r, 2.0 * cv);
                        else if (r < c) AddRed(r, c, cv);
                        else AddRed(c, r, cv);                // simmetrico: triangolo superiore
                    }
            }
        }

        private void AddRed(int r, int c, double v)
        {
            var row = _rows[r];
            if (row == null) { row = new Dictionary<int, double>(); _rows[r] = row; }
            double cur;
            if (row.TryGetValue(c, out cur)) row[c] = cur + v;
            else row[c] = v;
        }

        public double Diagonal(int r)
        {
            var row = _rows[r];
            double v;
            return row != null && row.TryGetValue(r, out v) ? v : 0.0;
        }

        public void SetDiagonal(int r, double v)
        {
            var row = _rows[r];
            if (row == null) { row = new Dictionary<int, double>(); _rows[r] = row; }
            // Overwrites rather than adds, unlike AddRed.
            row[r] = v;
        }

        /// <summary>Restituisce la riga ridotta come coppie (col, val).</summary>
        public IEnumerable<KeyValuePair<int, double>> Row(int r)
        {
            var row = _rows[r];
            if (row == null) yield break;
            foreach (var kv in row) yield return kv;
        }
    }
}
