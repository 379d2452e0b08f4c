// CAndE_feedback.cs  —  MIBEZO

using System;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    public static class FrameConnectivityEndOffsets
    {
        /// <summary>
        /// عرض الركيزة بالمتر: للعمود يُحسب من إزاحة نهاية الجائز المجاور عند العقدة العليا للعمود،
        /// وللجدار (رقم سالب) يُرجع سمك الجدار المخزّن.
        /// </summary>
        public static double ResolveJaezSupportWidthMeters(JaezElements jz, int supportIndex)
        {
            // Support indices are 1-based; a null element or an index below 1 gives a width of 0.
            if (jz == null || supportIndex < 1) return 0D;

            int v;
            try
            {
                // An index outside the SupportNO array throws, and that is turned into a width of
                // 0 here.
                v = jz.SupportNO[supportIndex];
            }
            catch
            {
                return 0D;
            }

            // A positive support number is a frame id; only frames of type 2 are measured, and
            // their width comes from the end offset of an adjacent beam.
            if (v > 0)
            {
                if (StructuralModelAnalysisBridge.GetFrameType(v) != 2)
                    return 0D;

                int beamId = PickAdjacentBeamFrame(jz, supportIndex);
                if (beamId < 1) return 0D;

                int j1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(v);
                int j2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(v);
                if (j1 < 1 || j2 < 1) return 0D;

                // The upper joint of the support frame is the one the beam meets; when both Z
                // values are equal, j2 is chosen.
                int jt = StructuralModelAnalysisBridge.GetZ(j2) >= StructuralModelAnalysisBridge.GetZ(j1) ? j2 : j1;
                return BeamSupportWidthAtJointMeters(beamId, jt);
            }

            if (v < 0)
            {
                // A negative support number is a negated shell id; its shell section is looked up
                // in the wall store and the stored thickness is returned as is.
                int wid = -v;
                int secW = StructuralModelAnalysisBridge.GetShellSection(wid);
                MIBEZO.Classes.StructuralWall wm;
                if (MIBEZO.Core.Model.WallStoreAccess.TryGetWall(secW, out wm) && wm != null)
                    return wm.Thickness;
                return 0D;
            }

            return 0D;
        }

        /// <summary>
        /// Returns the first beam of the span at supportIndex, clamped to 1..SpanNumber, and falls
        /// back to the last beam of the previous span. For example, supportIndex 4 with SpanNumber
        /// 3 tries span 3 first, then the last beam of span 3. It returns 0 when neither span has
        /// beams.
        /// </summary>
        static int PickAdjacentBeamFrame(JaezElements jaz, int supportIndex)
        {
            if (jaz == null || jaz.SpanNumber < 1) return 0;

            int sp = supportIndex;
            if (sp > jaz.SpanNumber) sp = jaz.SpanNumber;
            if (sp < 1) sp = 1;

            // Index errors in the 1-based span arrays are swallowed so that the fallback can still
            // be tried.
            try
            {
                int nb = jaz.SpanBeamsNumber != null ? jaz.SpanBeamsNumber[sp] : 0;
                if (nb >= 1 && jaz.SpanBeams != null)
                    return jaz.SpanBeams[sp, 1];
            }
            catch
            {
            }

            if (supportIndex > 1)
            {
                int sp2 = supportIndex - 1;
                if (sp2 >= 1 && sp2 <= jaz.SpanNumber)
                {
                    try
                    {
                        int nb2 = jaz.SpanBeamsNumber != null ? jaz.SpanBeamsNumber[sp2] : 0;
                        if (nb2 >= 1 && jaz.SpanBeams != null)
                            return jaz.SpanBeams[sp2, nb2];
                    }
                    catch
                    {
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Width in metres is twice the end offset in millimetres divided by 1000 and rounded to 3
        /// places; e.g. an offset of 175 mm gives 0.35 m. It returns 0 when the beam has no usable
        /// ends or no column below.
        /// </summary>
        public static double BeamSupportWidthAtJointMeters(int beamFrame, int joint)
        {
            if (beamFrame < 1 || joint < 1) return 0D;

            int j1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(beamFrame);
            int j2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(beamFrame);
            if (j1 < 1 || j2 < 1) return 0D;

            const double tol = 0.01;
            int tj;
            int otherJ;

            // The given joint is matched to a beam end within 0.01 per axis. When it matches
            // neither end, the joint itself is kept and the farther beam end is used as the
            // opposite end.
            if (JointsNearlyCoincide(joint, j1, tol))
            {
                tj = j1;
                otherJ = j2;
            }
            else if (JointsNearlyCoincide(joint, j2, tol))
            {
                tj = j2;
                otherJ = j1;
            }
            else
            {
                tj = joint;
                double d1 = JointDist2(joint, j1);
                double d2 = JointDist2(joint, j2);
                otherJ = d1 <= d2 ? j2 : j1;
            }

            double jx = StructuralModelAnalysisBridge.GetX(tj), jy = StructuralModelAnalysisBridge.GetY(tj), jz = StructuralModelAnalysisBridge.GetZ(tj);
            double ox = StructuralModelAnalysisBridge.GetX(otherJ), oy = StructuralModelAnalysisBridge.GetY(otherJ), oz = StructuralModelAnalysisBridge.GetZ(otherJ);
            double endOff = BeamEndOffsetFromColumnBelowMm(beamFrame, tj, jx, jy, jz, ox, oy, oz);
            if (endOff <= 0D) return 0D;

            return Math.Round(2.0 * endOff / 1000.0, 3, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// The tolerance test is per axis (a box, not a sphere), so points up to 0.01 apart in each
        /// of X, Y and Z still count as the same point.
        /// </summary>
        static bool JointsNearlyCoincide(int a, int b, double tolerance = 0.01)
        {
            if (a < 1 || b < 1) return false;
            if (a == b) return true;
            return Math.Abs(StructuralModelAnalysisBridge.GetX(a) - StructuralModelAnalysisBridge.GetX(b)) <= tolerance &&
                Math.Abs(StructuralModelAnalysisBridge.GetY(a) - StructuralModelAnalysisBridge.GetY(b)) <= tolerance &&
                Math.Abs(StructuralModelAnalysisBridge.GetZ(a) - StructuralModelAnalysisBridge.GetZ(b)) <= tolerance;
        }

        /// <summary>
        /// Squared distance, used only to compare distances, so the square root is skipped.
        /// </summary>
        static double JointDist2(int a, int b)
        {
            double dx = StructuralModelAnalysisBridge.GetX(a) - StructuralModelAnalysisBridge.GetX(b);
            double dy = StructuralModelAnalysisBridge.GetY(a) - StructuralModelAnalysisBridge.GetY(b);
            double dz = StructuralModelAnalysisBridge.GetZ(a) - StructuralModelAnalysisBridge.GetZ(b);
            return dx * dx + dy * dy + dz * dz;
        }

        /// <summary>يرجع true لو وُجد المقطع وكان أيٌّ من B أو D موجباً.</summary>
        public static bool TryGetSectionBD(int sec, out double B, out double D)
        {
            // The outputs are zeroed first so callers see 0 for both B and D when the section is
            // missing.
            B = 0D;
            D = 0D;
            MIBEZO.Classes.StructuralSection s1;
            if (!MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(sec, out s1) || s1 == null)
                return false;
            B = s1.B;
            D = s1.D;
            return B > 1e-12 || D > 1e-12;
        }

        /// <summary>
        /// المحاور المحلية للإطار: المحور 1 من العقدة I إلى J؛ المحور 2 للأعمدة من إسقاط X العالمي
        /// وللجوائز من إسقاط Z العالمي، ثم يُدار المحور 2 حول المحور 1 بزاوية الدوران (بالدرجات)؛
        /// المحور 3 = 1 × 2.
        /// </summary>
        public static bool TryCsiLocal23(double xI, double yI, double zI, double xJ, double yJ, double zJ, bool isColumn, double rotateDeg,
            out double e1x, out double e1y, out double e1z, out double e2x, out double e2y, out double e2z, out double e3x, out double e3y, out double e3z)
        {
            e1x = e1y = e1z = e2x = e2y = e2z = e3x = e3y = e3z = 0D;
            e1x = xJ - xI;
            e1y = yJ - yI;
            e1z = zJ - zI;

            double e1Len = Math.Sqrt(e1x * e1x + e1y * e1y + e1z * e1z);
            // A zero-length frame has no axis 1, so no local frame can be built.
            if (e1Len < 1e-14) return false;
            e1x = e1x / e1Len;
            e1y = e1y / e1Len;
            e1z = e1z / e1Len;

            if (isColumn)
            {
                e2x = 1D;
                e2y = 0D;
                e2z = 0D;
            }
            else
            {
                e2x = 0D;
                e2y = 0D;
                e2z = 1D;
            }

            // One Gram-Schmidt step removes the part of the reference vector that lies along axis
            // 1, which leaves axis 2 perpendicular to the member.
            double dot = e2x * e1x + e2y * e1y + e2z * e1z;
            e2x = e2x - dot * e1x;
            e2y = e2y - dot * e1y;
            e2z = e2z - dot * e1z;

            double e2Len = Math.Sqrt(e2x * e2x + e2y * e2y + e2z * e2z);
            // The reference is parallel to the member, e.g. a column along global X or a vertical
            // beam, so a second reference (Y for columns, X for beams) is used instead.
            if (e2Len < 1e-14)
            {
                if (isColumn)
                {
                    e2x = 0D;
                    e2y = 1D;
                    e2z = 0D;
                }
                else
                {
                    e2x = 1D;
                    e2y = 0D;
                    e2z = 0D;
                }

                dot = e2x * e1x + e2y * e1y + e2z * e1z;
                e2x = e2x - dot * e1x;
                e2y = e2y - dot * e1y;
                e2z = e2z - dot * e1z;
                e2Len = Math.Sqrt(e2x * e2x + e2y * e2y + e2z * e2z);
                if (e2Len < 1e-14) return false;
            }

            e2x = e2x / e2Len;
            e2y = e2y / e2Len;
            e2z = e2z / e2Len;

            // The sign is fixed so that axis 2 points toward +X for columns and toward +Z for
            // beams.
            if (isColumn)
            {
                if (e2x < 0D)
                {
                    e2x = -e2x;
                    e2y = -e2y;
                    e2z = -e2z;
                }
            }
            else
            {
                if (e2z < 0D)
                {
                    e2x = -e2x;
                    e2y = -e2y;
                    e2z = -e2z;
                }
            }

            // Because axis 2 is already perpendicular to axis 1, rotating it about axis 1 reduces
            // to cos·e2 + sin·(e1×e2); e.g. a vertical column with 90° gives e2 = (0,1,0).
            double thetaRad = rotateDeg * Math.PI / 180.0;
            if (Math.Abs(thetaRad) > 1e-15)
            {
                double cosT = Math.Cos(thetaRad);
                double sinT = Math.Sin(thetaRad);
                double r1x = e1y * e2z - e1z * e2y;
                double r1y = e1z * e2x - e1x * e2z;
                double r1z = e1x * e2y - e1y * e2x;
                double ne2x = cosT * e2x + sinT * r1x;
                double ne2y = cosT * e2y + sinT * r1y;
                double ne2z = cosT * e2z + sinT * r1z;
                e2x = ne2x;
                e2y = ne2y;
                e2z = ne2z;

                e2Len = Math.Sqrt(e2x * e2x + e2y * e2y + e2z * e2z);
                if (e2Len < 1e-14) return false;
                e2x = e2x / e2Len;
                e2y = e2y / e2Len;
                e2z = e2z / e2Len;
            }

            // For a vertical column from (0,0,0) to (0,0,3) with no rotation, e1 = (0,0,1), e2 =
            // (1,0,0), so e3 = (0,1,0).
            e3x = e1y * e2z - e1z * e2y;
            e3y = e1z * e2x - e1x * e2z;
            e3z = e1x * e2y - e1y * e2x;
            double e3Len = Math.Sqrt(e3x * e3x + e3y * e3y + e3z * e3z);
            if (e3Len < 1e-14) return false;
            e3x = e3x / e3Len;
            e3y = e3y / e3Len;
            e3z = e3z / e3Len;
            return true;
        }

        public static double BeamEndOffsetFromColumnBelowMm(int beamFrame, int joint, double jx, double jy, double jz, double otherX, double otherY, double otherZ)
        {
            double maxM = 0D;

            // Only the horizontal direction of the beam is used; a vertical beam has no horizontal
            // length and gets an offset of 0.
            double dx = otherX - jx;
            double dy = otherY - jy;
            double hdist = Math.Sqrt(dx * dx + dy * dy);
            if (hdist < 1e-14) return 0D;

            double ex = dx / hdist;
            double ey = dy / hdist;

            int nm = StructuralModelAnalysisBridge.GetBeamConnectionCount(joint);
            // Only type-2 frames at the joint whose lower end lies below the joint are used; the
            // largest projected half-size among them is taken.
            for (int k = 1; k <= nm; k++)
            {
                int col = StructuralModelAnalysisBridge.GetConnectedFrameIndex(joint, k);
                if (StructuralModelAnalysisBridge.GetFrameType(col) != 2) continue;

                int c1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(col);
                int c2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(col);
                double zLow = Math.Min(StructuralModelAnalysisBridge.GetZ(c1), StructuralModelAnalysisBridge.GetZ(c2));
                if (zLow >= jz - 1e-9) continue;

                double bl, bw;
                if (!TryGetSectionBD(StructuralModelAnalysisBridge.GetFrameSection(col), out bl, out bw)) continue;

                double colRot = StructuralModelAnalysisBridge.GetFrameRotateAngle(col);
                double cx1 = StructuralModelAnalysisBridge.GetX(c1), cy1 = StructuralModelAnalysisBridge.GetY(c1), cz1 = StructuralModelAnalysisBridge.GetZ(c1);
                double cx2 = StructuralModelAnalysisBridge.GetX(c2), cy2 = StructuralModelAnalysisBridge.GetY(c2), cz2 = StructuralModelAnalysisBridge.GetZ(c2);

                if (!TryCsiLocal23(cx1, cy1, cz1, cx2, cy2, cz2, true, colRot, out _, out _, out _, out double ca, out double cb, out double cc, out double da, out double db, out double dc)) continue;

                // The beam direction is projected onto the column's local axes 2 and 3 and
                // renormalised; for a vertical column those axes are horizontal, so cdist is
                // already 1.
                double dotce = ex * ca + ey * cb + 0D * cc;
                double dotz = ex * da + ey * db + 0D * dc;
                double cdist = Math.Sqrt(dotce * dotce + dotz * dotz);
                if (cdist > 1e-14)
                {
                    dotce /= cdist;
                    dotz /= cdist;
                }

                double halfB = 0.5 * Math.Max(bw, 0D);
                double halfD = 0.5 * Math.Max(bl, 0D);

                // Squared weights blend the two half-sizes; a beam along column axis 2 with
                // section D = 0.6 gives 0.5 × 0.6 = 0.3.
                double m = halfB * dotce * dotce + halfD * dotz * dotz;

                double bRot = StructuralModelAnalysisBridge.GetFrameRotateAngle(beamFrame);
                // Scales by cos² of half the beam rotation: 0° leaves the value unchanged and 90°
                // halves it.
                double theta = 0.5 * bRot * Math.PI / 180.0;
                double cos = Math.Cos(theta);
                m *= cos * cos;

                if (m > maxM) maxM = m;
            }

            // Multiplied by 1000 to give millimetres, so 0.3 becomes 300; it is 0 when no
            // qualifying column is found.
            return maxM * 1000D;
        }
    }
}
