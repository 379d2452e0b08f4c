using System;
using System.Drawing;

namespace MIBEZO
{
    /// <summary>
    /// Dessin des diagrammes MT / Vzp de l'onglet « Diag. » : tracé du
    /// polygone, remplissage signé (jaune positif, rouge négatif), traits aux
    /// nœuds, interpolation corrigée et reconstruction de la déformée.
    /// </summary>
    internal static class BeamDiagramDraw
    {
        public const int X0 = 10, Y0 = 40, W = 280, H = 37;

        /// <summary>
        /// x is clamped to [0, length], so points outside the beam sit at the edges. A zero length
        /// puts everything at X0.
        /// </summary>
        public static int PixelX(double x, double length) =>
            length > 0 ? X0 + (int)Math.Round(Math.Max(0, Math.Min(1, x / length)) * W) : X0;

        /// Tracé linéaire : le polygone passe par les nœuds eux-mêmes, qui
        /// reçoivent aussi les traits verticaux.
        public static void Plot(Graphics g, double[] xs, double[] v, int n, double length, double sgn,
                                double maxAbs, bool endLines)
        {
            if (n < 0) return;
            double[] cx = new double[n + 1], cv = new double[n + 1];
            // The node arrays are copied so that the polygon and the marked abscissae use the same
            // points.
            for (int k = 0; k <= n; k++) { cx[k] = xs[k]; cv[k] = v[k]; }
            PlotPoly(g, cx, cv, n, xs, n, length, sgn, maxAbs, endLines, false);
        }

        /// Trace le polygone (cx, cv) ; chaque abscisse sx (ns + 1 nœuds)
        /// reçoit un trait vertical de l'axe jusqu'au polygone.
        public static void PlotPoly(Graphics g, double[] cx, double[] cv, int n1, double[] sx, int ns,
                                    double length, double sgn, double maxAbs, bool endLines, bool outlineOnly = false)
        {
            // A maxAbs of zero would divide by zero during scaling, so nothing is drawn.
            if (n1 < 0 || maxAbs <= 0) return;
            float[] px = new float[n1 + 1];
            float[] zy = new float[n1 + 1];
            for (int k = 0; k <= n1; k++)
            {
                px[k] = PixelX(cx[k], length);
                // The signed value is scaled so that maxAbs maps to H pixels from the axis Y0. sgn
                // chooses which side of the axis is positive.
                zy[k] = Y0 + (float)Math.Round(sgn * cv[k] / maxAbs * H);
            }

            using (SolidBrush b0 = new SolidBrush(Color.FromArgb(150, Color.Yellow)))
            using (SolidBrush b1 = new SolidBrush(Color.FromArgb(150, Color.Red)))
            using (Pen pen = new Pen(Color.FromArgb(0, 180, 0), 1f))
            using (Pen penDash = new Pen(Color.Black, 1f))
            {
                // Remplissage par segment : trapèze, ou deux triangles séparés
                // au point de passage par zéro quand le signe change.
                for (int k = 0; k < n1 && !outlineOnly; k++)
                {
                    float xA = px[k], xB = px[k + 1], yA = zy[k], yB = zy[k + 1];
                    double vA = cv[k], vB = cv[k + 1];
                    // Nodes that round to the same pixel column would give a zero-width fill, so
                    // they are skipped.
                    if (xB == xA) continue;
                    if (vA * vB < 0)
                    {
                        // Zero crossing by linear interpolation: xz = xA + vA/(vA−vB)·(xB−xA). For
                        // example, vA = 3 and vB = −1 give a crossing 3/4 of the way along. Each
                        // triangle is then filled with the colour of its own sign, so a sign
                        // change never yields one self-crossing trapezoid.
                        float xz = xA + (float)(vA / (vA - vB)) * (xB - xA);
                        g.FillPolygon(vA > 0 ? b0 : b1, new[] { new PointF(xA, Y0), new PointF(xA, yA), new PointF(xz, Y0) });
                        g.FillPolygon(vB > 0 ? b0 : b1, new[] { new PointF(xz, Y0), new PointF(xB, yB), new PointF(xB, Y0) });
                    }
                    else
                    {
                        // When vA is zero the sign comes from vB, so a segment starting on the
                        // axis still gets the colour of the side it moves into. A segment that is
                        // zero at both ends is filled yellow.
                        double vz = (vA != 0) ? vA : vB;
                        g.FillPolygon(vz >= 0 ? b0 : b1, new[] { new PointF(xA, Y0), new PointF(xA, yA), new PointF(xB, yB), new PointF(xB, Y0) });
                    }
                }

                if (sx != null && !outlineOnly)
                {
                    for (int t = 0; t <= ns; t++)
                    {
                        int x = PixelX(sx[t], length);
                        // The vertical line is drawn up to the polygon at sx[t], which need not be
                        // one of the polygon's vertices.
                        double vv = Lin(cx, cv, n1, sx[t]);                    // valeur sur le polygone
                        float yt = Y0 + (float)Math.Round(sgn * vv / maxAbs * H);
                        g.DrawLine(penDash, x, Y0, x, yt);
                    }
                }

                for (int k = 1; k <= n1; k++)
                    g.DrawLine(pen, px[k - 1], zy[k - 1], px[k], zy[k]);

                if (endLines)
                {
                    g.DrawLine(pen, px[0], zy[0], px[0], Y0);
                    g.DrawLine(pen, px[n1], zy[n1], px[n1], Y0);
                }
            }
        }

        /// Interpolation LINÉAIRE par segment.
        public static double Lin(double[] x, double[] v, int n, double xq)
        {
            if (n < 0) return 0;
            if (xq <= x[0]) return v[0];
            for (int i = 0; i < n; i++)
            {
                double x1 = x[i], x2 = x[i + 1];
                // A repeated abscissa marks a jump, as for shear under a point load. A query
                // exactly at that node returns the value after the jump, and the division by a
                // zero width is avoided.
                if (x2 - x1 < 1e-12) { if (xq <= x2) return v[i + 1]; continue; }   // nœud partagé deux fois
                if (xq <= x2) return v[i] + (v[i + 1] - v[i]) * (xq - x1) / (x2 - x1);
            }
            return v[n];
        }

        /// Lagrange quadratique par les points (x0,y0), (x1,y1), (x2,y2), évalué en x.
        private static double Lag3(double x0, double y0, double x1, double y1, double x2, double y2, double x) =>
            y0 * (x - x1) * (x - x2) / ((x0 - x1) * (x0 - x2))
          + y1 * (x - x0) * (x - x2) / ((x1 - x0) * (x1 - x2))
          + y2 * (x - x0) * (x - x1) / ((x2 - x0) * (x2 - x1));

        /// PROFIL CORRIGÉ : sur l'intervalle xs(i)->xs(i+1) contenant x,
        /// - avec un voisin de chaque côté : moyenne des deux Lagrange
        ///   quadratiques (voisin gauche et voisin droit) ;
        /// - avec un seul voisin : la Lagrange quadratique correspondante ;
        /// - sans voisin : interpolation linéaire.
        /// Les nœuds confondus sont sautés ; avant le premier nœud on rend
        /// v[0], après le dernier v[n].
        public static double InterpAt(double[] xs, double[] v, int n, double x)
        {
            // With fewer than two nodes there is no interval, so the first value is returned.
            if (n < 1 || x <= xs[0]) return v[0];
            for (int i = 0; i < n; i++)
            {
                double x1 = xs[i], x2 = xs[i + 1];
                if (x2 - x1 < 1e-9) continue;                  // nœud partagé deux fois
                // The 1e-12 tolerance keeps a query on x2 in this interval rather than the next
                // one.
                if (x > x2 + 1e-12) continue;
                int ip = i - 1;
                while (ip >= 0 && xs[ip] > x1 - 1e-9) ip--;
                int iq = i + 2;
                while (iq <= n && xs[iq] < x2 + 1e-9) iq++;
                double L = v[i] + (v[i + 1] - v[i]) * (x - x1) / (x2 - x1);
                double s1 = double.NaN, s2 = double.NaN;
                if (ip >= 0) s1 = Lag3(xs[ip], v[ip], x1, v[i], x2, v[i + 1], x);
                if (iq <= n) s2 = Lag3(x1, v[i], x2, v[i + 1], xs[iq], v[iq], x);
                // Averaging the left and right quadratics makes the correction symmetric and damps
                // the overshoot either one would give on its own.
                if (!double.IsNaN(s1) && !double.IsNaN(s2)) return 0.5 * (s1 + s2);
                if (!double.IsNaN(s1)) return s1;
                if (!double.IsNaN(s2)) return s2;
                return L;
            }
            return v[n];
        }

        /// FLEXION RELATIVE : sur une grille régulière de K pas, double
        /// intégration trapézoïdale de sgn·M/EI, plus le terme de cisaillement
        /// sgn·(M − M(0))/GA si GA > 0, puis retrait de la corde : la flèche
        /// relative est nulle aux deux extrémités.
        public static void RelativeBending(double[] xs, double[] M, int n, double EI, double GA,
                                           double sgn, int K,
                                           out double[] cx, out double[] w)
        {
            // L is xs[n], so xs is assumed to start at 0. L, K and EI must be nonzero, or h and
            // the divisions blow up.
            double L = xs[n];
            cx = new double[K + 1];
            w = new double[K + 1];
            double[] M0 = new double[K + 1];
            double[] d0 = new double[K + 1];

            // ---- double intégration de M/EI (+ ∫M/(GA) dx) sur le brut ----
            double h = L / K;
            for (int i = 0; i <= K; i++) { cx[i] = L * i / K; M0[i] = InterpAt(xs, M, n, cx[i]); }
            double C1 = 0, wi = 0;
            double Mprev = sgn * M0[0] / EI;
            for (int k = 1; k <= K; k++)
            {
                double Mi = sgn * M0[k] / EI;
                // C1 is the running slope, the trapezoidal integral of sgn·M/EI. wi integrates the
                // slope once more. Both start at zero, so d0[0] is 0.
                double C1n = C1 + 0.5 * (Mprev + Mi) * h;
                wi = wi + 0.5 * (C1 + C1n) * h;
                C1 = C1n;
                d0[k] = wi;
                Mprev = Mi;
            }
            if (GA > 0)
            {
                // The shear part is referenced to M(0), so it also vanishes at x = 0.
                for (int k = 0; k <= K; k++) d0[k] += sgn * (M0[k] - M0[0]) / GA;
            }
            double delB = d0[K];
            // Subtracting the chord through d0[0] = 0 and d0[K] makes w zero at both ends. For
            // example, with d0[K] = 2 and L = 4, the point x = 2 loses 1.
            for (int i = 0; i <= K; i++) w[i] = d0[i] - delB * cx[i] / L;
        }

        /// DÉFORMÉE : avec un EI utilisable, flexion relative calculée par
        /// RelativeBending ; sinon écart du déplacement U à sa corde. Le
        /// résultat `wdown` est relatif ou absolu (corde ajoutée), orienté
        /// « vers le bas ».
        public static void Deflection(double[] xs, double[] M, double[] U, int n,
                                      double EI, double GA, double sgn, bool useEI, bool relative, int K,
                                      out double[] cx, out double[] wdown)
        {
            double L = xs[n];
            double b = U[0], c2 = U[n];
            double[] W;

            // NaN or infinite EI, or a non-positive EI, sends the code to the displacement
            // fallback.
            bool valid = useEI && EI > 0 && !double.IsNaN(EI) && !double.IsInfinity(EI);
            if (valid)
            {
                RelativeBending(xs, M, n, EI, GA, sgn, K, out cx, out W);
                // Si la flexion calculée s'oppose à l'écart réel de U à sa
                // corde et que cet écart dépasse 0.25·max|w|, on inverse son signe.
                double cord = 0, maxCord = 0, maxWv = 0;
                for (int v = 0; v <= n; v++)
                {
                    // e is U's deviation from its chord at each node. Its product with the
                    // computed bending accumulates in cord, which is positive when the two agree
                    // in direction.
                    double e = U[v] - (b + (c2 - b) * xs[v] / L);
                    double wv = Lin(cx, W, K, xs[v]);
                    cord += e * wv;
                    if (Math.Abs(e) > maxCord) maxCord = Math.Abs(e);
                    if (Math.Abs(wv) > maxWv) maxWv = Math.Abs(wv);
                }
                // The bending is flipped only when it opposes U and U's deviation is significant:
                // more than a quarter of the largest computed bending. This stops small numerical
                // noise in U from flipping the shape.
                if (cord < 0 && maxCord > 0.25 * maxWv)
                    for (int v = 0; v <= K; v++) W[v] = -W[v];
            }
            else
            {
                // Repli (pas d'EI utilisable) : écart du déplacement U
                // interpolé à sa corde.
                cx = new double[K + 1];
                W = new double[K + 1];
                for (int v = 0; v <= K; v++)
                {
                    cx[v] = L * v / K;
                    W[v] = InterpAt(xs, U, n, cx[v]) - (b + (c2 - b) * cx[v] / L);
                }
            }

            // déplacement du profil SÉLECTIONNÉ reconstruit sur la même grille
            wdown = new double[K + 1];
            for (int v = 0; v <= K; v++)
            {
                // In absolute mode the chord between U[0] and U[n] is added back. For example,
                // with b = 1, c2 = 3 and L = 4, the point x = 2 gets 2 + W.
                double wn = relative ? W[v] : (b + (c2 - b) * cx[v] / L) + W[v];
                // The sign is flipped so that the result points downward.
                wdown[v] = -wn;
            }
        }
    }
}
