using System;
using System.Collections.Generic;

namespace MIBEZO
{
    /// <summary>
    /// Geometria da armadura 3D: polilinhas de estribos com cantos arredondados
    /// (raio de dobra) e ganchos de fechamento.
    /// </summary>
    public static class GlRebarGeometry
    {
        /// <summary>
        /// Orçamento de segmentos por barra longitudinal e por estribo.
        /// </summary>
        public const int SegmentsBudgetPerLongBar = 80;
        public const int SegmentsBudgetPerStirrup = 100;

        /// <summary>
        /// Substitui cada vértice interno de polilinha por concordância de raio <paramref name="radius"/>
        /// (linha de referência do tubo). Limita o recuo para barras muito curtas entre cantos.
        /// </summary>
        public static List<double[]> SmoothPolylineCorners(List<double[]> pts, double radius, int arcSegs)
        {
            // Fewer than 3 points, or a radius under 1e-6, returns the input list itself, not a
            // copy. Only interior vertices are rounded; the first and last points are kept as
            // given.
            if (pts == null || pts.Count < 3 || radius < 1e-6)
                return pts;
            if (arcSegs < 4) arcSegs = 4;
            int n = pts.Count;
            // tang[i] is the set-back along the incoming segment of vertex i, and back[i] along
            // the outgoing one. Both start equal, and the second pass can scale them apart.
            double[] tang = new double[n];
            double[] back = new double[n];
            for (int i = 1; i < n - 1; i++)
            {
                double[] a = pts[i - 1], b = pts[i], c = pts[i + 1];
                double lab = Dist3(a, b), lbc = Dist3(b, c);
                if (lab < 1e-6 || lbc < 1e-6) continue;
                double ux1 = (b[0] - a[0]) / lab, uy1 = (b[1] - a[1]) / lab, uz1 = (b[2] - a[2]) / lab;
                double ux2 = (c[0] - b[0]) / lbc, uy2 = (c[1] - b[1]) / lbc, uz2 = (c[2] - b[2]) / lbc;
                double cosTh = ux1 * ux2 + uy1 * uy2 + uz1 * uz2;
                if (cosTh > 1.0) cosTh = 1.0; else if (cosTh < -1.0) cosTh = -1.0;
                double theta = Math.Acos(cosTh);
                // Turns under 8° are nearly straight and those over 172° nearly reverse; both are
                // left as sharp vertices.
                if (theta < (8.0 * Math.PI / 180.0) || theta > (172.0 * Math.PI / 180.0))
                    continue;
                double thEff = Math.Min(theta, 171.0 * Math.PI / 180.0);
                // Set-back for a fillet of the given radius is radius·tan(turn/2), e.g. 0.015 for
                // a 90° turn at radius 0.015. The turn is capped at 171°, keeping tan below about
                // 12.7. The result is then held at least 35% of the radius and at most 42% of the
                // shorter adjacent segment.
                double trim = radius * Math.Tan(thEff * 0.5);
                if (trim < radius * 0.35) trim = radius * 0.35;
                double maxTrim = Math.Min(lab, lbc) * 0.42;
                if (trim > maxTrim) trim = maxTrim;
                // Corners whose set-back ends up under 0.1 mm stay sharp.
                if (trim < 1e-4) continue;
                tang[i] = trim;
                back[i] = trim;
            }
            // Recuos de dois cantos vizinhos não podem somar mais que 90% do segmento entre eles.
            for (int i = 0; i < n - 1; i++)
            {
                double segLen = Dist3(pts[i], pts[i + 1]);
                double sum = back[i] + tang[i + 1];
                // Example: set-backs 0.06 + 0.06 on a 0.1 segment give scale = 0.09 / 0.12 = 0.75,
                // leaving 0.045 each.
                if (sum > segLen * 0.9 && sum > 1e-9)
                {
                    double scale = segLen * 0.9 / sum;
                    back[i] *= scale;
                    tang[i + 1] *= scale;
                }
            }
            // Capacity allows for each rounded corner adding its entry point plus arcSegs samples.
            var o = new List<double[]>(n * (arcSegs + 2));
            o.Add(Clone3(pts[0]));
            for (int i = 1; i < n - 1; i++)
            {
                double ti = tang[i], bi = back[i];
                // A corner with either set-back below 1e-5 is copied unchanged.
                if (ti < 1e-5 || bi < 1e-5)
                {
                    o.Add(Clone3(pts[i]));
                    continue;
                }
                double[] a = pts[i - 1], cvert = pts[i], d = pts[i + 1];
                double lab = Dist3(a, cvert), lbc = Dist3(cvert, d);
                double u1x = (cvert[0] - a[0]) / lab, u1y = (cvert[1] - a[1]) / lab, u1z = (cvert[2] - a[2]) / lab;
                double u2x = (d[0] - cvert[0]) / lbc, u2y = (d[1] - cvert[1]) / lbc, u2z = (d[2] - cvert[2]) / lbc;
                double tx = cvert[0] - u1x * ti, ty = cvert[1] - u1y * ti, tz = cvert[2] - u1z * ti;
                double ox = cvert[0] + u2x * bi, oy = cvert[1] + u2y * bi, oz = cvert[2] + u2z * bi;
                o.Add(new double[] { tx, ty, tz });
                // The bend is a quadratic Bézier from the entry point to the exit point, with the
                // original vertex as control point. It is tangent to both segments but only
                // approximates a circular arc; the exit point is its last sample, at k = arcSegs.
                for (int k = 1; k <= arcSegs; k++)
                {
                    double t = (double)k / arcSegs, om = 1.0 - t;
                    double xx = om * om * tx + 2.0 * om * t * cvert[0] + t * t * ox;
                    double yy = om * om * ty + 2.0 * om * t * cvert[1] + t * t * oy;
                    double zz = om * om * tz + 2.0 * om * t * cvert[2] + t * t * oz;
                    o.Add(new double[] { xx, yy, zz });
                }
            }
            o.Add(Clone3(pts[n - 1]));
            // Walks backwards so RemoveAt does not shift points still to be checked. Points within
            // 1e-7 of their predecessor are dropped.
            for (int i = o.Count - 1; i > 0; i--)
                if (Dist3(o[i], o[i - 1]) < 1e-7) o.RemoveAt(i);
            return o;
        }

        /// <summary>
        /// Monta polyline ROUNDED do estribo retangular da viga (plano YZ, X = x).
        ///
        /// Cada canto é arredondado com raio 1.5×diâmetro, limitado a 45% do lado curto
        /// (e no mínimo meio diâmetro). Largura = |y2 − y1|, altura = |z3 − z1|.
        ///
        /// Percurso: lado inferior → arco inferior-direito → lado direito → arco superior-direito
        /// → lado superior → arco superior-esquerdo → lado esquerdo → arco inferior-esquerdo,
        /// terminando no ponto inicial. Retorna null se a seção for degenerada.
        /// </summary>
        public static List<double[]> BuildRoundedStirrupPolyline(
            double x, double y1, double y2, double y3, double y4,
            double z1, double z2, double z3, double z4, double diamM)
        {
            double width = Math.Abs(y2 - y1);
            double height = Math.Abs(z3 - z1);
            // A section under 0.1 mm in either direction gives null.
            if (width < 1e-4 || height < 1e-4) return null;

            double rBend = 1.5 * diamM;
            double maxRb = Math.Min(width, height) * 0.45;
            if (rBend > maxRb) rBend = maxRb;
            // The half-diameter floor comes after the 45% cap, so it wins: a 20 mm bar in a 20 mm
            // section gets 0.010, not 0.009. In a usual case a 10 mm bar gets 0.015.
            if (rBend < diamM * 0.5) rBend = diamM * 0.5;

            // Normaliza por sinal: min/max independentes da ordem dos vértices.
            double yMin = Math.Min(Math.Min(y1, y4), Math.Min(y2, y3));
            double yMax = Math.Max(Math.Max(y1, y4), Math.Max(y2, y3));
            double zMin = Math.Min(Math.Min(z1, z2), Math.Min(z3, z4));
            double zMax = Math.Max(Math.Max(z1, z2), Math.Max(z3, z4));

            var pts = new List<double[]>(36);
            // Each arc is appended without its start point, which is the straight point just
            // added. The last arc ends exactly on this first point, closing the loop.
            pts.Add(new double[] { x, yMin + rBend, zMin });
            pts.Add(new double[] { x, yMax - rBend, zMin });
            AppendYzArc(pts, x, yMax - rBend, zMin + rBend, rBend, -Math.PI / 2.0, 0.0, 8);
            pts.Add(new double[] { x, yMax, zMax - rBend });
            AppendYzArc(pts, x, yMax - rBend, zMax - rBend, rBend, 0.0, Math.PI / 2.0, 8);
            pts.Add(new double[] { x, yMin + rBend, zMax });
            AppendYzArc(pts, x, yMin + rBend, zMax - rBend, rBend, Math.PI / 2.0, Math.PI, 8);
            pts.Add(new double[] { x, yMin, zMin + rBend });
            AppendYzArc(pts, x, yMin + rBend, zMin + rBend, rBend, Math.PI, 1.5 * Math.PI, 8);

            // Drops consecutive points closer than 1e-7 in YZ (squared 1e-14). This happens, e.g.,
            // when rBend reaches half a side and the straight piece between two arcs has zero
            // length.
            for (int i = pts.Count - 1; i > 0; i--)
            {
                double dy = pts[i][1] - pts[i - 1][1];
                double dz = pts[i][2] - pts[i - 1][2];
                if (dy * dy + dz * dz < 1e-14) pts.RemoveAt(i);
            }
            return pts;
        }

        /// <summary>
        /// Ganchos de fechamento do estribo retangular da viga (plano YZ, X = x).
        /// Ambos partem junto ao canto inferior-direito e seguem a 45° para dentro da seção.
        /// </summary>
        public static bool TryBuildStirrupClosingHooks(
            double x, double y1, double y2, double y3, double y4,
            double z1, double z2, double z3, double z4, double diamM,
            out double[] h1a, out double[] h1b, out double[] h2a, out double[] h2b)
        {
            h1a = h1b = h2a = h2b = null;
            // Extremos em LARGURA (Y) e ALTURA (Z) do estribo retangular na viga.
            double yMin = Math.Min(Math.Min(y1, y4), Math.Min(y2, y3));
            double yMax = Math.Max(Math.Max(y1, y4), Math.Max(y2, y3));
            double zMin = Math.Min(Math.Min(z1, z2), Math.Min(z3, z4));
            double zMax = Math.Max(Math.Max(z1, z2), Math.Max(z3, z4));
            double dy = yMax - yMin;
            double dz = zMax - zMin;
            // Sides under 2 cm give no hooks, and all four outputs stay null.
            if (dy < 0.02 || dz < 0.02) return false;

            // Mesmo raio de dobra das bordas internas (1.5 × diâmetro, clampado ao lado curto).
            double rBend = 1.5 * diamM;
            double maxRb = Math.Min(dy, dz) * 0.45;
            if (rBend > maxRb) rBend = maxRb;
            if (rBend < diamM * 0.5) rBend = diamM * 0.5;

            // Comprimento do ramo do gancho = max(6d, 5cm), limitado a 35% do
            // menor lado do estribo para que o ramo não invada a borda oposta.
            double hb = Math.Max(6.0 * diamM, 0.05);
            double maxHook = Math.Min(dy, dz) * 0.35;
            if (hb > maxHook) hb = maxHook;
            if (hb < 0.02) hb = 0.02;

            // Direção do ramo a 45° para dentro (toward interior da seção em yz).
            double cos45 = Math.Cos(Math.PI / 4.0);
            double sin45 = Math.Sin(Math.PI / 4.0);
            // jx keeps the hook start clear of the corner arc, at least 3 mm or 0.4·d. For a 10 mm
            // bar, rBend 0.015 and jx 0.004 put h1a 0.019 from yMax.
            double jx = Math.Max(0.003, diamM * 0.4);

            // Extremidade 1 (lado inferior): gancho começa antes do arco de canto
            // inferior-direito, em (yMax − rBend − jx, zMin); ramo a 45°:
            // y = h1a.y - hb*cos45, z = h1a.z + hb*sin45.
            double h1aY = yMax - rBend - jx;
            double h1aZ = zMin;
            h1a = new double[] { x, h1aY, h1aZ };
            // Both branches step −Y and +Z, toward yMin and zMax, i.e. into the section from the
            // bottom-right corner.
            h1b = new double[] { x, h1aY - hb * cos45, h1aZ + hb * sin45 };

            // Extremidade 2 (lado direito): gancho logo acima do arco de canto
            // inferior-direito, em (yMax, zMin + rBend + jx). Ramo a 45° para dentro.
            double h2aY = yMax;
            double h2aZ = zMin + rBend + jx;
            h2a = new double[] { x, h2aY, h2aZ };
            h2b = new double[] { x, h2aY - hb * cos45, h2aZ + hb * sin45 };

            return true;
        }

        /// <summary>
        /// Ganchos de fechamento do estribo retangular em planta (plano XY, Z = z),
        /// mesmo laço de <see cref="BuildRoundedHorizontalStirrupPolyline"/>.
        /// Ambos partem junto ao canto superior-direito e seguem a 45° para dentro do laço.
        ///
        /// hb = comprimento do ramo do gancho = max(6d, 5cm), limitado a 35% do menor lado.
        /// </summary>
        public static bool TryBuildHorizontalStirrupClosingHooks(
            double x1, double y1,   // top-left (fecha)
            double x2, double y2,   // top-right
            double x3, double y3,   // bottom-right
            double x4, double y4,   // bottom-left
            double z, double diamM,
            out double[] h1a, out double[] h1b, out double[] h2a, out double[] h2b)
        {
            h1a = h1b = h2a = h2b = null;
            // A zero or missing diameter is taken as 8 mm here.
            if (diamM < 1e-6) diamM = 0.008;

            // Extremos reais em planta (X min/max, Y min/max).
            double xMin = Math.Min(Math.Min(x1, x4), Math.Min(x2, x3));
            double xMax = Math.Max(Math.Max(x1, x4), Math.Max(x2, x3));
            double yMin = Math.Min(Math.Min(y1, y2), Math.Min(y3, y4));
            double yMax = Math.Max(Math.Max(y1, y2), Math.Max(y3, y4));
            double dx = xMax - xMin;
            double dy = yMax - yMin;
            if (dx < 0.02 || dy < 0.02) return false;

            // Raio = 1.5*d limitado a 45% do lado curto, mínimo meio diâmetro.
            double rBend = 1.5 * diamM;
            double maxRb = Math.Min(dx, dy) * 0.45;
            if (rBend > maxRb) rBend = maxRb;
            if (rBend < diamM * 0.5) rBend = diamM * 0.5;

            // Ramo reto do gancho, respeitando a menor dimensão do laço.
            double hb = Math.Max(6.0 * diamM, 0.05);
            double maxHook = Math.Min(dx, dy) * 0.35;
            if (hb > maxHook) hb = maxHook;
            if (hb < 0.02) hb = 0.02;

            // Direcao do gancho a 45 graus para dentro do estribo (interior da secao).
            double cos45 = Math.Cos(Math.PI / 4.0);
            double sin45 = Math.Sin(Math.PI / 4.0);
            double jx = Math.Max(0.003, diamM * 0.4);

            // Extremo 1 (lado superior): parte antes do arco de canto superior-direito.
            double h1aX = xMax - rBend - jx;
            double h1aY = yMax;
            h1a = new double[] { h1aX, h1aY, z };
            // Both branches step −X and −Y, into the loop from its top-right corner.
            h1b = new double[] { h1aX - hb * cos45, h1aY - hb * sin45, z };

            // Extremo 2 (lado direito): parte logo abaixo do arco de canto superior-direito.
            double h2aX = xMax;
            double h2aY = yMax - rBend - jx;
            h2a = new double[] { h2aX, h2aY, z };
            h2b = new double[] { h2aX - hb * cos45, h2aY - hb * sin45, z };
            return true;
        }

        // Acrescenta arco circular no plano YZ (X fixo), de a0 a a1, sem o ponto inicial.
        private static void AppendYzArc(List<double[]> pts,
            double x, double cy, double cz, double R, double a0, double a1, int segs)
        {
            // At least 2 steps. k starts at 1, so the start angle's point, already in the list, is
            // not repeated; the end angle is reached exactly at k = segs.
            if (segs < 2) segs = 2;
            for (int k = 1; k <= segs; k++)
            {
                double t = (double)k / segs;
                double ang = a0 + (a1 - a0) * t;
                double yy = cy + R * Math.Cos(ang);
                double zz = cz + R * Math.Sin(ang);
                pts.Add(new double[] { x, yy, zz });
            }
        }

        // Acrescenta arco circular no plano XY (Z fixo), de a0 a a1, sem o ponto inicial.
        private static void AppendXyArc(List<double[]> pts,
            double cx, double cy, double z, double R, double a0, double a1, int segs)
        {
            // Same stepping as AppendYzArc: no start point, the end angle reached exactly.
            if (segs < 2) segs = 2;
            for (int k = 1; k <= segs; k++)
            {
                double t = (double)k / segs;
                double ang = a0 + (a1 - a0) * t;
                double xx = cx + R * Math.Cos(ang);
                double yy = cy + R * Math.Sin(ang);
                pts.Add(new double[] { xx, yy, z });
            }
        }

        /// <summary>
        /// Polyline ROUNDED do estribo retangular em PLANTA (plano XY, Z = z fixo).
        ///
        /// Vértices de entrada:
        ///   P1 (x1, y1, z)   -- canto top-left
        ///   P2 (x2, y2, z)   -- canto top-right
        ///   P3 (x3, y3, z)   -- canto bottom-right
        ///   P4 (x4, y4, z)   -- canto bottom-left
        ///
        /// Raio de dobra r = 1.5 x diametro, limitado a 45% do lado mais curto da bbox
        /// (mínimo meio diâmetro). Se o retângulo for alinhado aos eixos, monta direto os
        /// 4 lados + 4 arcos; caso contrário, fecha a polilinha P1..P4→P1 e arredonda os
        /// cantos internos via <see cref="SmoothPolylineCorners"/>.
        /// </summary>
        public static List<double[]> BuildRoundedHorizontalStirrupPolyline(
            double x1, double y1, double x2, double y2,
            double x3, double y3, double x4, double y4,
            double z, double diamM)
        {
            // A zero or missing diameter is taken as 8 mm here.
            if (diamM < 1e-6) diamM = 0.008;
            // Normalização por sinal: ordena em min/max independente da ordem dos vértices.
            double minX = Math.Min(Math.Min(x1, x4), Math.Min(x2, x3));
            double maxX = Math.Max(Math.Max(x1, x4), Math.Max(x2, x3));
            double minY = Math.Min(Math.Min(y1, y2), Math.Min(y3, y4));
            double maxY = Math.Max(Math.Max(y1, y2), Math.Max(y3, y4));
            double dxSmall = maxX - minX;
            double dyLarge = maxY - minY;
            if (dxSmall < 1e-4 || dyLarge < 1e-4) return null;

            double rBend = 1.5 * diamM;
            double maxRb = Math.Min(dxSmall, dyLarge) * 0.45;
            if (rBend > maxRb) rBend = maxRb;
            if (rBend < diamM * 0.5) rBend = diamM * 0.5;

            // Counts as axis-aligned only if P1–P2 and P4–P3 are level in Y, and P2–P3 and P1–P4
            // level in X, each within 0.1 mm. This matches the top-left, top-right, bottom-right,
            // bottom-left order.
            bool axisAligned = Math.Abs(y1 - y2) < 1e-4 && Math.Abs(y3 - y4) < 1e-4
                && Math.Abs(x2 - x3) < 1e-4 && Math.Abs(x1 - x4) < 1e-4;
            if (axisAligned)
            {
                var pts = new List<double[]>(36);
                // Runs clockwise from the top side. Arc angles go π/2→0, 0→−π/2, −π/2→−π and
                // π→π/2, and the last arc ends on this first point.
                pts.Add(new double[] { minX + rBend, maxY, z });
                pts.Add(new double[] { maxX - rBend, maxY, z });
                AppendXyArc(pts, maxX - rBend, maxY - rBend, z, rBend, Math.PI / 2.0, 0.0, 8);
                pts.Add(new double[] { maxX, minY + rBend, z });
                AppendXyArc(pts, maxX - rBend, minY + rBend, z, rBend, 0.0, -Math.PI / 2.0, 8);
                pts.Add(new double[] { minX + rBend, minY, z });
                AppendXyArc(pts, minX + rBend, minY + rBend, z, rBend, -Math.PI / 2.0, -Math.PI, 8);
                pts.Add(new double[] { minX, maxY - rBend, z });
                AppendXyArc(pts, minX + rBend, maxY - rBend, z, rBend, Math.PI, Math.PI / 2.0, 8);
                for (int i = pts.Count - 1; i > 0; i--)
                {
                    double ddx = pts[i][0] - pts[i - 1][0];
                    double ddy = pts[i][1] - pts[i - 1][1];
                    if (ddx * ddx + ddy * ddy < 1e-14) pts.RemoveAt(i);
                }
                return pts;
            }

            // The polygon is closed by repeating P1, so all four sides are passed on as segments.
            var poly = new List<double[]>(5);
            poly.Add(new double[] { x1, y1, z });
            poly.Add(new double[] { x2, y2, z });
            poly.Add(new double[] { x3, y3, z });
            poly.Add(new double[] { x4, y4, z });
            poly.Add(new double[] { x1, y1, z });
            return SmoothPolylineCorners(poly, rBend, 8);
        }

        private static double Dist3(double[] a, double[] b)
        {
            double dx = a[0] - b[0], dy = a[1] - b[1], dz = a[2] - b[2];
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        private static double[] Clone3(double[] p)
        {
            return new double[] { p[0], p[1], p[2] };
        }
    }
}
