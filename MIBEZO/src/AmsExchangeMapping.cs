/*
 * Converts structural model elements to and from flat DTOs, in both directions, for beams,
 * columns, stairs, wall sections, shell walls, stair geometry, roofs, shear wall piers and their
 * design settings, and railings. Each From* method builds a fresh DTO from the element. Each
 * Apply* method overwrites the element's scalar fields, clears its collections, rebuilds them from
 * the DTO, and then resets dependent counters such as SpanNumber, LayersNumber or PointNumbers.
 * Shell, roof and railing points live in fixed-size arrays, so their writes are capped at 49, 40
 * and 64 points. Null handling varies: beam, column, stair and architecture Apply methods throw,
 * while shear wall, settings and railing ones return silently. ToJson and FromJson serialize the
 * DTOs with Newtonsoft.Json.
 */
using System;
using System.Collections.Generic;
using MIBEZO.Classes;

namespace MIBEZO
{
    /// <summary>
    /// Maps the structural model (StructuralJaezElement, StructuralAamoodElement,
    /// StructuralStairElement, ...) to and from the neutral rebar DTOs.
    ///
    /// The From* methods copy every field we need, skipping null entries.
    /// Mutate the DTO, then call the matching Apply* method to push the result back
    /// into the model element.
    /// </summary>
    public static class AmsExchangeMapping
    {
        /* ------------------------------------------------------------ */
        /*                               BEAM (Jaez)                    */
        /* ------------------------------------------------------------ */

        public static BeamRebarData FromJaez(StructuralJaezElement src)
        {
            // A null element yields a null DTO instead of an exception, so callers must null-check
            // the result before mutating it.
            if (src == null) return null;

            // Index is copied out for identification only; ApplyToJaez never writes it back, so
            // the destination element keeps its own index. A null Name becomes an empty string.
            var dto = new BeamRebarData
            {
                Index = src.Index,
                Name = src.Name ?? string.Empty,
                Type = src.Type,
                SectionIndex = src.SectionNumber,
            };

            // Spans
            foreach (var jz in src.Spans)
            {
                // Null span entries are dropped, so the DTO's span list can be shorter than the
                // model's list when the model holds nulls.
                if (jz == null) continue;
                var span = new BeamSpanRebar
                {
                    Length = jz.Length,
                    SectionIndex = jz.Section,
                    CoverTop = jz.CoverTop,
                    CoverBottom = jz.CoverBottom,
                    CoverLeft = jz.CoverLeft,
                    CoverRight = jz.CoverRight,
                };
                // FrameIndices is appended to, not replaced, which relies on the new span starting
                // with an empty list.
                if (jz.Beams != null) span.FrameIndices.AddRange(jz.Beams);

                // The helpers return early on a null source list and skip null groups. A missing
                // group list therefore becomes an empty DTO list rather than null.
                CopyBarGroups(jz.BarsSpanUp, span.TopBars);
                CopyBarGroups(jz.BarsSpanDown, span.BottomBars);
                // Span shear groups keep their spacing as SpacingMm, which the longitudinal groups
                // above do not carry.
                CopyShearGroups(jz.ShearBarsSpan, span.ShearBars);
                dto.Spans.Add(span);
            }

            // Supports
            foreach (var js in src.Supports)
            {
                if (js == null) continue;
                var sup = new BeamSupportRebar
                {
                    SupportNumber = js.SupportNo,
                    Width = js.Width,
                };
                // Each support has separate top and bottom longitudinal groups and separate left
                // and right shear groups, mirrored field for field in ApplyToJaez.
                CopyBarGroups(js.BarsUp, sup.TopBars);
                CopyBarGroups(js.BarsDown, sup.BottomBars);
                CopyShearGroups(js.ShearBarsLeft, sup.ShearBarsLeft);
                CopyShearGroups(js.ShearBarsRight, sup.ShearBarsRight);
                dto.Supports.Add(sup);
            }

            // Stirrup polylines
            foreach (var jst in src.Stirrups)
            {
                if (jst == null) continue;
                // Stirrups are positioned by span, group, sub-group and ordinal numbers that are
                // copied verbatim. They are not re-indexed even when null spans were skipped
                // above.
                var st = new RebarStirrup
                {
                    SpanIndex = jst.InSpan,
                    GroupIndex = jst.InGroup,
                    SubGroupIndex = jst.InGroupSub,
                    Ordinal = jst.InNum,
                    DiameterMm = jst.Diameter,
                };
                // Stirrup points keep all three coordinates, unlike the 2D tie and stair points
                // elsewhere in this class.
                CopyPoints(jst.Points, st.Points);
                dto.Stirrups.Add(st);
            }

            // Non-stirrup rebar polylines
            foreach (var jrb in src.ReinforcementBars)
            {
                if (jrb == null) continue;
                // Non-stirrup bars carry a kind, count, level and owning span alongside their
                // polyline.
                var rb = new RebarPathBar
                {
                    Kind = jrb.Kind,
                    DiameterMm = jrb.Diameter,
                    Count = jrb.Number,
                    Level = jrb.Level,
                    SpanIndex = jrb.InSpan,
                };
                // CopyPoints appends into the fresh DTO list and skips null points.
                CopyPoints(jrb.Points, rb.Points);
                dto.DetailedBars.Add(rb);
            }

            return dto;
        }

        /// <summary>
        /// Replaces, rather than merges, the beam's reinforcement with the DTO contents: every
        /// collection on the element is emptied and rebuilt.
        /// </summary>
        public static void ApplyToJaez(BeamRebarData data, StructuralJaezElement dst)
        {
            // The data argument is checked first, so when both arguments are null the exception
            // names data.
            if (data == null || dst == null) throw new ArgumentNullException(data == null ? nameof(data) : nameof(dst));

            // A null DTO name is stored as an empty string, matching what FromJaez produces.
            dst.Name = data.Name ?? string.Empty;
            dst.Type = data.Type;
            dst.SectionNumber = data.SectionIndex;

            // Rebuild spans
            dst.Spans.Clear();
            // Supports are cleared together with spans before either DTO list is inspected. A null
            // DTO list leaves the matching model list empty, not unchanged.
            dst.Supports.Clear();
            if (data.Spans != null)
            {
                // DTO span entries are not null-checked here, unlike in FromJaez.
                foreach (var s in data.Spans)
                {
                    // New span objects are created instead of reusing existing ones, so any span
                    // fields this mapping does not cover start from their defaults.
                    var jz = new StructuralJaezSpan
                    {
                        Length = s.Length,
                        Section = s.SectionIndex,
                        CoverTop = s.CoverTop,
                        CoverBottom = s.CoverBottom,
                        CoverLeft = s.CoverLeft,
                        CoverRight = s.CoverRight,
                    };
                    // Only FrameIndices is null-guarded; the DTO's bar lists go through
                    // WriteBarGroups, which tolerates null.
                    if (s.FrameIndices != null) jz.Beams.AddRange(s.FrameIndices);

                    // WriteBarGroups clears the target before filling it, so it works both on a
                    // freshly built span and on a reused one.
                    WriteBarGroups(s.TopBars, jz.BarsSpanUp);
                    WriteBarGroups(s.BottomBars, jz.BarsSpanDown);
                    WriteShearGroups(s.ShearBars, jz.ShearBarsSpan);
                    dst.Spans.Add(jz);
                }
            }

            // Rebuild supports
            if (data.Supports != null)
            {
                foreach (var s in data.Supports)
                {
                    var js = new StructuralJaezSupport
                    {
                        SupportNo = s.SupportNumber,
                        Width = s.Width,
                    };
                    WriteBarGroups(s.TopBars, js.BarsUp);
                    WriteBarGroups(s.BottomBars, js.BarsDown);
                    WriteShearGroups(s.ShearBarsLeft, js.ShearBarsLeft);
                    WriteShearGroups(s.ShearBarsRight, js.ShearBarsRight);
                    dst.Supports.Add(js);
                }
            }

            // SpanNumber must be set after the rebuild so it matches the list. For example, three
            // DTO spans give SpanNumber 3. Supports have no matching counter here.
            dst.SpanNumber = dst.Spans.Count;

            // Stirrups
            dst.Stirrups.Clear();
            // Stirrups are cleared unconditionally; a null DTO stirrup list removes every stirrup
            // from the beam.
            if (data.Stirrups != null)
            {
                foreach (var s in data.Stirrups)
                {
                    var jst = new StructuralJaezStirrup
                    {
                        InSpan = s.SpanIndex,
                        InGroup = s.GroupIndex,
                        InGroupSub = s.SubGroupIndex,
                        InNum = s.Ordinal,
                        Diameter = s.DiameterMm,
                    };
                    // WritePoints clears the new stirrup's point list, then copies X, Y and Z from
                    // each DTO point.
                    WritePoints(s.Points, jst.Points);
                    dst.Stirrups.Add(jst);
                }
            }

            // Detailed bars follow the same clear-then-rebuild pattern as stirrups.
            dst.ReinforcementBars.Clear();
            if (data.DetailedBars != null)
            {
                foreach (var s in data.DetailedBars)
                {
                    var jrb = new StructuralJaezReinforcementBar
                    {
                        Kind = s.Kind,
                        Diameter = s.DiameterMm,
                        Number = s.Count,
                        Level = s.Level,
                        InSpan = s.SpanIndex,
                    };
                    // Points are written in DTO order, so polyline order in the DTO becomes the
                    // bar's path order.
                    WritePoints(s.Points, jrb.Points);
                    dst.ReinforcementBars.Add(jrb);
                }
            }
        }

        /* ------------------------------------------------------------ */
        /*                            COLUMN (Aamood)                   */
        /* ------------------------------------------------------------ */

        public static ColumnRebarData FromAamood(StructuralAamoodElement src)
        {
            // Same null convention as FromJaez: a null column yields a null DTO.
            if (src == null) return null;

            // Location and Style are carried across and restored by ApplyToAamood. Index is read
            // only.
            var dto = new ColumnRebarData
            {
                Index = src.Index,
                Name = src.Name ?? string.Empty,
                Type = src.Type,
                Location = src.Location,
                Style = src.Style,
            };

            foreach (var s in src.Spans)
            {
                if (s == null) continue;
                // Model field names map to DTO names in pairs that ApplyToAamood reverses exactly:
                // BarsAmount with BarsArea, BarsDistance with BarsSpacing, and the Asawer spacing
                // and zone fields with the Tie fields for the top, middle and bottom zones.
                var span = new ColumnSpanRebar
                {
                    Length = s.Length,
                    SectionIndex = s.Section,
                    Cover = s.Cover,
                    BarsDiameterMm = s.BarsDiameter,
                    CornerBarsDiameterMm = s.BarsDiameterC,
                    BarsArea = s.BarsAmount,
                    BarsRatio = s.BarsRatio,
                    BarsSpacing = s.BarsDistance,
                    TieDiameterMm = s.AsawerDiameter,
                    TieSpacingTop = s.AsawerSTop,
                    TieSpacingMiddle = s.AsawerSMiddle,
                    TieSpacingBottom = s.AsawerSBottom,
                    TieZoneTop = s.AsawerDisTop,
                    TieZoneMiddle = s.AsawerDisMiddle,
                    TieZoneBottom = s.AsawerDisBottom,
                };
                // Frame indices are appended into the new span's list, as for beams.
                if (s.Beams != null) span.FrameIndices.AddRange(s.Beams);

                foreach (var b in s.Bars)
                {
                    if (b == null) continue;
                    // Each longitudinal bar keeps its plan position, diameter, material index and
                    // end condition; null bars are skipped.
                    span.Bars.Add(new ColumnBar
                    {
                        X = b.X,
                        Y = b.Y,
                        DiameterMm = b.Diameter,
                        MaterialIndex = b.Material,
                        EndCondition = b.ED,
                    });
                }

                foreach (var t in s.Ties)
                {
                    if (t == null) continue;
                    // Tie points are 2D in the model, so Z is set to 0 here. ApplyToAamood
                    // discards Z again, so any Z edited in the DTO is lost.
                    var tie = new ColumnTie();
                    foreach (var p in t.Points)
                        if (p != null) tie.Points.Add(new RebarPoint3D { X = p.X, Y = p.Y, Z = 0 });
                    // A tie whose point list contains only nulls is still added, with an empty
                    // point list.
                    span.Ties.Add(tie);
                }

                dto.Spans.Add(span);
            }

            // Column stirrups are read with the same fields as beam stirrups and land in the
            // shared RebarStirrup DTO.
            foreach (var jst in src.Stirrups)
            {
                if (jst == null) continue;
                var st = new RebarStirrup
                {
                    SpanIndex = jst.InSpan,
                    GroupIndex = jst.InGroup,
                    SubGroupIndex = jst.InGroupSub,
                    Ordinal = jst.InNum,
                    DiameterMm = jst.Diameter,
                };
                // CopyPoints is shared with the beam path, so column stirrups keep full 3D points.
                CopyPoints(jst.Points, st.Points);
                dto.Stirrups.Add(st);
            }

            return dto;
        }

        /// <summary>
        /// Rebuilds the column's spans and stirrups from the DTO, overwriting the element's name,
        /// type, location and style first.
        /// </summary>
        public static void ApplyToAamood(ColumnRebarData data, StructuralAamoodElement dst)
        {
            // As in the beam method, data is checked before dst, so the reported parameter name
            // reflects the first null argument.
            if (data == null || dst == null) throw new ArgumentNullException(data == null ? nameof(data) : nameof(dst));

            dst.Name = data.Name ?? string.Empty;
            dst.Type = data.Type;
            dst.Location = data.Location;
            dst.Style = data.Style;

            // Spans are cleared before the null check, so a null DTO span list leaves the column
            // with no spans and SpanNumber 0.
            dst.Spans.Clear();
            if (data.Spans != null)
            {
                foreach (var s in data.Spans)
                {
                    // Field pairs are the exact reverse of FromAamood, so a From-then-Apply round
                    // trip preserves every span scalar listed here.
                    var jz = new StructuralAamoodSpan
                    {
                        Length = s.Length,
                        Section = s.SectionIndex,
                        Cover = s.Cover,
                        BarsDiameter = s.BarsDiameterMm,
                        BarsDiameterC = s.CornerBarsDiameterMm,
                        BarsAmount = s.BarsArea,
                        BarsRatio = s.BarsRatio,
                        BarsDistance = s.BarsSpacing,
                        AsawerDiameter = s.TieDiameterMm,
                        AsawerSTop = s.TieSpacingTop,
                        AsawerSMiddle = s.TieSpacingMiddle,
                        AsawerSBottom = s.TieSpacingBottom,
                        AsawerDisTop = s.TieZoneTop,
                        AsawerDisMiddle = s.TieZoneMiddle,
                        AsawerDisBottom = s.TieZoneBottom,
                    };
                    // FrameIndices is null-guarded because a DTO read from JSON may lack the list.
                    if (s.FrameIndices != null) jz.Beams.AddRange(s.FrameIndices);

                    // Bar and tie lists are null-guarded here, but their individual entries are
                    // not null-checked.
                    if (s.Bars != null)
                    {
                        // The DTO's EndCondition is written back to the model's ED field,
                        // mirroring the read.
                        foreach (var b in s.Bars)
                            jz.Bars.Add(new StructuralAamoodBar { X = b.X, Y = b.Y, Diameter = b.DiameterMm, Material = b.MaterialIndex, ED = b.EndCondition });
                    }
                    if (s.Ties != null)
                    {
                        foreach (var t in s.Ties)
                        {
                            // Each tie becomes a new model tie; a null point list yields a tie
                            // with no points.
                            var jt = new StructuralAamoodTie();
                            // Only X and Y are stored, because model tie points are 2D.
                            if (t.Points != null) foreach (var p in t.Points) jt.Points.Add(new StructuralAamoodTiePoint { X = p.X, Y = p.Y });
                            jz.Ties.Add(jt);
                        }
                    }

                    dst.Spans.Add(jz);
                }
            }
            // SpanNumber is recomputed after the rebuild, exactly as for beams.
            dst.SpanNumber = dst.Spans.Count;
            // Stirrups are cleared even when data.Stirrups is null, which leaves the column
            // without stirrups.
            dst.Stirrups.Clear();

            if (data.Stirrups != null)
            {
                foreach (var via in data.Stirrups)
                {
                    // Column stirrups are stored as StructuralJaezStirrup objects, the same type
                    // the beam path uses, with the same five fields.
                    var jsv = new StructuralJaezStirrup { InSpan = via.SpanIndex, InGroup = via.GroupIndex, InGroupSub = via.SubGroupIndex, InNum = via.Ordinal, Diameter = via.DiameterMm };
                    // WritePoints clears and fills the new stirrup's point list, keeping Z.
                    WritePoints(via.Points, jsv.Points);
                    dst.Stirrups.Add(jsv);
                }
            }
        }

        /* ------------------------------------------------------------ */
        /*                                 STAIR                        */
        /* ------------------------------------------------------------ */

        public static StairRebarData FromStair(StructuralStairElement src)
        {
            // Reads only the stair's reinforcement; the stair's shape is handled separately by
            // FromStairGeometry.
            if (src == null) return null;

            // The UP and DN model fields become the top and bottom DTO fields, and the step-bar
            // shear diameter and bars-per-metre density are copied as plain numbers.
            var dto = new StairRebarData
            {
                StairIndex = src.Index,
                TopBarCount = src.BarNumUP,
                BottomBarCount = src.BarNumDN,
                TopDiameterMm = src.DiameterUP,
                BottomDiameterMm = src.DiameterDN,
                StepBarDiameterMm = src.StepsBarsD,
                StepBarShearDiameterMm = src.StepsBarsDSh,
                StepBarsPerMetre = src.StepsBarsPerMeter,
            };

            // Null longitudinal bars are skipped, and null points within a bar's path are skipped
            // too.
            foreach (var s in src.LongitudinalBars)
            {
                if (s == null) continue;
                // D and N map to DiameterMm and Count; ApplyToStair maps them back the same way.
                var lb = new StairLongBar { Type = s.Type, DiameterMm = s.D, Count = s.N };
                // Stair bar paths are 2D in the model, so Z is filled with 0 and dropped again on
                // write-back.
                foreach (var p in s.Path) if (p != null) lb.Path.Add(new RebarPoint3D { X = p.X, Y = p.Y, Z = 0 });
                dto.LongitudinalBars.Add(lb);
            }

            foreach (var s in src.StepBars)
            {
                if (s == null) continue;
                // Step bars carry a main diameter and a shear diameter but no count.
                var sb = new StairStepBar { DiameterMm = s.D, ShearDiameterMm = s.DSh };
                foreach (var p in s.Path) if (p != null) sb.Path.Add(new RebarPoint3D { X = p.X, Y = p.Y, Z = 0 });
                dto.StepBars.Add(sb);
            }

            return dto;
        }

        public static void ApplyToStair(StairRebarData data, StructuralStairElement dst)
        {
            // Writes only reinforcement fields; name, section, width and the other geometry fields
            // are left untouched here and are written by ApplyStairGeometry instead.
            if (data == null || dst == null) throw new ArgumentNullException(data == null ? nameof(data) : nameof(dst));

            // Top and bottom counts and diameters go back into the UP and DN fields, reversing
            // FromStair.
            dst.BarNumUP = data.TopBarCount;
            dst.BarNumDN = data.BottomBarCount;
            dst.DiameterUP = data.TopDiameterMm;
            dst.DiameterDN = data.BottomDiameterMm;
            dst.StepsBarsD = data.StepBarDiameterMm;
            dst.StepsBarsDSh = data.StepBarShearDiameterMm;
            dst.StepsBarsPerMeter = data.StepBarsPerMetre;

            // Longitudinal bars are cleared first; a null DTO list leaves the stair with none.
            dst.LongitudinalBars.Clear();
            if (data.LongitudinalBars != null)
            {
                foreach (var s in data.LongitudinalBars)
                {
                    // A fresh model bar is built for each DTO bar; entries themselves are not
                    // null-checked.
                    var lb = new StructuralStairLongitudinalBar { Type = s.Type, D = s.DiameterMm, N = s.Count };
                    // Only X and Y of each path point are stored.
                    if (s.Path != null) foreach (var p in s.Path) lb.Path.Add(new StructuralStairBarPoint2D { X = p.X, Y = p.Y });
                    // The model keeps a separate point counter that must equal the path length;
                    // for example, a 4-point path sets Points to 4.
                    lb.Points = lb.Path.Count;
                    dst.LongitudinalBars.Add(lb);
                }
            }

            // Step bars are rebuilt with the same clear-then-add pattern as the longitudinal bars.
            dst.StepBars.Clear();
            if (data.StepBars != null)
            {
                foreach (var s in data.StepBars)
                {
                    var sb = new StructuralStairStepBar { D = s.DiameterMm, DSh = s.ShearDiameterMm };
                    if (s.Path != null) foreach (var p in s.Path) sb.Path.Add(new StructuralStairBarPoint2D { X = p.X, Y = p.Y });
                    // The step bar's Points counter is synced to its rebuilt path length, as for
                    // longitudinal bars.
                    sb.Points = sb.Path.Count;
                    dst.StepBars.Add(sb);
                }
            }
        }

        /* ------------------------------------------------------------ */
        /*                              ARCHITECTURE                    */
        /* ------------------------------------------------------------ */

        public static ArchWallSectionInfo FromArchWallSection(StructuralArchWallSection s)
        {
            // A null section yields a null DTO.
            if (s == null) return null;
            // TotalThickness falls back to AllThickness when it is zero or negative. For example,
            // TotalThickness 0 with AllThickness 250 gives 250 in the DTO.
            var dto = new ArchWallSectionInfo
            {
                Index = s.Index,
                Name = s.Name ?? string.Empty,
                Height = s.Height,
                Weight = s.Weight,
                TotalThickness = s.TotalThickness > 0 ? s.TotalThickness : s.AllThickness,
            };
            // Null layers are skipped; a null Function becomes an empty string.
            foreach (var L in s.Layers)
                if (L != null)
                    dto.Layers.Add(new ArchLayerInfo
                    {
                        Function = L.Function ?? string.Empty,
                        MaterialIndex = L.MaterialIndex,
                        Thickness = L.Thickness,
                        Structural = L.Structural,
                    });
            return dto;
        }

        /// <summary>
        /// Rebuilds the layer list and derives the stored thickness and layer count from the DTO.
        /// </summary>
        public static void ApplyArchWallSection(ArchWallSectionInfo data, StructuralArchWallSection dst)
        {
            if (data == null || dst == null) throw new ArgumentNullException(data == null ? nameof(data) : nameof(dst));
            dst.Name = data.Name ?? string.Empty;
            dst.Height = data.Height;
            dst.Weight = data.Weight;
            // Layers are cleared before the DTO list is checked, so a null list leaves zero layers
            // and a summed thickness of 0.
            dst.Layers.Clear();
            // Accumulates layer thicknesses for the fallback used below.
            double total = 0;
            if (data.Layers != null)
            {
                foreach (var L in data.Layers)
                {
                    dst.Layers.Add(new StructuralArchWallLayer
                    {
                        Function = L.Function ?? string.Empty,
                        MaterialIndex = L.MaterialIndex,
                        Thickness = L.Thickness,
                        Structural = L.Structural,
                    });
                    // The sum covers every DTO layer, structural or not.
                    total += L.Thickness;
                }
            }
            // LayersNumber must follow the rebuild so it matches the list length.
            dst.LayersNumber = dst.Layers.Count;
            // A positive DTO TotalThickness wins; otherwise the layer sum is used. For example,
            // layers of 20, 200 and 15 with TotalThickness 0 store 235.
            dst.AllThickness = data.TotalThickness > 0 ? data.TotalThickness : total;
            // Both thickness fields end up holding the same value, so later reads of either field
            // agree.
            dst.TotalThickness = dst.AllThickness;
        }

        /// <summary>
        /// Reads a shell wall footprint from its parallel coordinate arrays.
        /// </summary>
        public static ArchWallInfo FromShellArch(StructuralShellArchElement w)
        {
            if (w == null) return null;
            var dto = new ArchWallInfo
            {
                Index = w.Index,
                SectionIndex = w.SectionIndex,
                Inversed = w.Inversed,
                Visible = w.Visible,
            };
            // PointNumbers gives how many points to read; the arrays are 1-based, with slot 0
            // unused.
            int n = w.PointNumbers;
            // The loop starts at index 1, matching ApplyShellArch, which writes point i into slot
            // i + 1.
            for (int i = 1; i <= n; i++)
            {
                // The loop stops early when the X array is null or too short. For example,
                // PointNumbers 5 with an X array of length 4 copies only slots 1 to 3. The Y and Z
                // arrays are assumed to be at least as long.
                if (w.PointXReal == null || i >= w.PointXReal.Length) break;
                dto.Points.Add(new ArchPoint3D { X = w.PointXReal[i], Y = w.PointYReal[i], Z = w.PointZReal[i] });
            }
            return dto;
        }

        /// <summary>
        /// Writes the footprint back into the 1-based arrays and updates PointNumbers; Index is not
        /// written.
        /// </summary>
        public static void ApplyShellArch(ArchWallInfo data, StructuralShellArchElement dst)
        {
            if (data == null || dst == null) throw new ArgumentNullException(data == null ? nameof(data) : nameof(dst));
            dst.SectionIndex = data.SectionIndex;
            dst.Inversed = data.Inversed;
            dst.Visible = data.Visible;
            // A null point list gives zero points.
            int n = data.Points != null ? data.Points.Count : 0;
            if (n > 49) n = 49; // Shell footprint storage capacity
            // PointNumbers is set from the clamped count. For example, 60 DTO points store 49, and
            // only slots 1 through 49 are written.
            dst.PointNumbers = n;
            // Slots past n are not cleared and keep their earlier values; readers such as
            // FromShellArch stop at PointNumbers.
            for (int i = 0; i < n; i++)
            {
                var P = data.Points[i];
                dst.PointXReal[i + 1] = P.X;
                dst.PointYReal[i + 1] = P.Y;
                dst.PointZReal[i + 1] = P.Z;
            }
        }

        /// <summary>
        /// Reads the stair's shape and placement, as opposed to its rebar, which FromStair handles.
        /// </summary>
        public static StairInfo FromStairGeometry(StructuralStairElement s)
        {
            if (s == null) return null;
            var dto = new StairInfo
            {
                Index = s.Index,
                Name = s.Name ?? string.Empty,
                SectionIndex = s.Section,
                Width = s.Width,
                Height = s.Height,
                StepsNumber = s.StepsNumber,
                StepHeight = s.StepHeight,
                StepWidth = s.StepWidth,
                PickPoint = s.PickPoint,
                Visible = s.Visible,
            };
            // k counts list entries visited, including nulls, so at most PointNumbers entries of
            // GeometryPoints are considered.
            int k = 0;
            foreach (var p in s.GeometryPoints)
            {
                // The post-increment means a null entry still uses up one slot. For example,
                // PointNumbers 3 over [p0, null, p2, p3] yields p0 and p2.
                if (k++ >= s.PointNumbers) break;
                if (p != null) dto.Points.Add(new ArchPoint3D { X = p.X, Y = p.Y, Z = p.Z });
            }
            return dto;
        }

        /// <summary>
        /// Writes the stair's shape fields and overwrites the coordinates of existing geometry
        /// points in place.
        /// </summary>
        public static void ApplyStairGeometry(StairInfo data, StructuralStairElement dst)
        {
            if (data == null || dst == null) throw new ArgumentNullException(data == null ? nameof(data) : nameof(dst));
            dst.Name = data.Name ?? string.Empty;
            dst.Section = data.SectionIndex;
            dst.Width = data.Width;
            dst.Height = data.Height;
            dst.StepsNumber = data.StepsNumber;
            dst.StepHeight = data.StepHeight;
            dst.StepWidth = data.StepWidth;
            dst.PickPoint = data.PickPoint;
            dst.Visible = data.Visible;
            // No capacity clamp is applied here, unlike the shell and roof methods.
            int n = data.Points != null ? data.Points.Count : 0;
            // PointNumbers is set from the DTO point count.
            dst.PointNumbers = n;
            for (int i = 0; i < n; i++)
            {
                var P = data.Points[i];
                // Existing point objects are mutated rather than replaced, so GeometryPoints must
                // already hold at least n non-null entries for this loop to succeed.
                dst.GeometryPoints[i].X = P.X;
                dst.GeometryPoints[i].Y = P.Y;
                dst.GeometryPoints[i].Z = P.Z;
            }
        }

        /// <summary>
        /// Reads a roof footprint, together with per-edge slope data, from parallel 0-based arrays.
        /// </summary>
        public static RoofInfo FromRoof(StructuralRoofElement r)
        {
            if (r == null) return null;
            var dto = new RoofInfo
            {
                Index = r.Index,
                SectionIndex = r.SectionIndex,
                BaseLevel = r.BaseLevel,
                ReferenceStory = r.ReferenceStory,
                LevelOffset = r.LevelOffset,
                FootprintOffset = r.FootprintOffset,
                Visible = r.Visible,
            };
            // PointNumbers bounds the loop; the point arrays are indexed directly and are expected
            // to hold at least that many entries.
            int n = r.PointNumbers;
            for (int i = 0; i < n; i++)
            {
                dto.Points.Add(new ArchPoint3D { X = r.PointX[i], Y = r.PointY[i], Z = r.PointZ[i] });
                // One edge record is produced per point, so Edges[i] belongs to the edge starting
                // at Points[i].
                dto.Edges.Add(new RoofEdgeInfo
                {
                    DefinesSlope = r.EdgeDefinesSlope != null && i < r.EdgeDefinesSlope.Length ? r.EdgeDefinesSlope[i] : 0,
                    SlopeDegrees = r.EdgeSlopePercent != null && i < r.EdgeSlopePercent.Length ? r.EdgeSlopePercent[i] : 0,
                    RelativeHeight = r.EdgeRelativeHeight != null && i < r.EdgeRelativeHeight.Length ? r.EdgeRelativeHeight[i] : 0,
                });
            }
            return dto;
        }

        /// <summary>
        /// Writes the footprint and edge data back into the roof's fixed arrays and updates
        /// PointNumbers; Index is not written.
        /// </summary>
        public static void ApplyRoof(RoofInfo data, StructuralRoofElement dst)
        {
            if (data == null || dst == null) throw new ArgumentNullException(data == null ? nameof(data) : nameof(dst));
            dst.SectionIndex = data.SectionIndex;
            dst.BaseLevel = data.BaseLevel;
            dst.ReferenceStory = data.ReferenceStory;
            dst.LevelOffset = data.LevelOffset;
            dst.FootprintOffset = data.FootprintOffset;
            dst.Visible = data.Visible;
            // A null point list gives zero points.
            int n = data.Points != null ? data.Points.Count : 0;
            if (n > 40) n = 40; // Roof footprint storage capacity
            // PointNumbers is set from the clamped count, so at most 40 points are stored.
            dst.PointNumbers = n;
            for (int i = 0; i < n; i++)
            {
                // Roof arrays are 0-based, unlike the shell arrays, so point i goes to slot i.
                var P = data.Points[i];
                dst.PointX[i] = P.X;
                dst.PointY[i] = P.Y;
                dst.PointZ[i] = P.Z;
                // When the DTO has fewer edges than points, the extra edges are written as zeros.
                // For example, 5 points with 3 edges zero out edges 3 and 4.
                RoofEdgeInfo E = data.Edges != null && i < data.Edges.Count ? data.Edges[i] : null;
                dst.EdgeDefinesSlope[i] = E != null ? E.DefinesSlope : 0;
                dst.EdgeSlopePercent[i] = E != null ? E.SlopeDegrees : 0;
                dst.EdgeRelativeHeight[i] = E != null ? E.RelativeHeight : 0;
            }
        }

        /* ------------------------------------------------------------ */
        /*                              helpers                         */
        /* ------------------------------------------------------------ */

        public static string ToJson(object dto)
            => Newtonsoft.Json.JsonConvert.SerializeObject(dto, Newtonsoft.Json.Formatting.Indented);

        /// <summary>
        /// Deserializes JSON into the requested DTO type; T must match the type that ToJson
        /// serialized, as in FromJson&lt;BeamRebarData&gt;(ToJson(dto)).
        /// </summary>
        public static T FromJson<T>(string json)
            => Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json);

        /* ---------------- Shear wall pier ---------------- */

        public static ShearWallPierRebarData FromShearWallPier(StructuralShearWallPier src)
        {
            // A null pier yields a null DTO.
            if (src == null) return null;
            // Material values, wall dimensions, elevations and the Source string are copied
            // verbatim; null Name and Source become empty strings.
            var dto = new ShearWallPierRebarData
            {
                Index = src.Index, Name = src.Name ?? string.Empty,
                LwMm = src.LwMm, TMm = src.TMm, HwMm = src.HwMm,
                Fc = src.Fc, Fy = src.Fy, Fyt = src.Fyt, Es = src.Es,
                MaterialIndex = src.MaterialIndex, Source = src.Source ?? string.Empty,
                ZBot = src.ZBot, ZTop = src.ZTop,
            };
            // Null stories are skipped, so DTO story positions can differ from model positions
            // when the model holds nulls.
            foreach (var s in src.Stories)
            {
                if (s == null) continue;
                // Story fields keep the same names on both sides, so this initializer and the one
                // in ApplyToShearWallPier match line for line.
                var st = new ShearWallStoryRebar
                {
                    Story = s.Story, Name = s.Name ?? string.Empty,
                    ZLo = s.ZLo, ZHi = s.ZHi, First = s.First, Top = s.Top, Edited = s.Edited,
                    Curtains = s.Curtains, DiaV = s.DiaV, SpV = s.SpV, DiaH = s.DiaH, SpH = s.SpH,
                    BeLen = s.BeLen, BeBars = s.BeBars, BeDia = s.BeDia,
                    TieDia = s.TieDia, TieSp = s.TieSp,
                    TieLegsAcross = s.TieLegsAcross, TieLegsAlong = s.TieLegsAlong, Cover = s.Cover,
                };
                // Null schedule items are skipped, and their null strings become empty strings.
                foreach (var it in s.Schedule)
                    if (it != null) st.Schedule.Add(new ShearWallBarItemInfo
                    {
                        Mark = it.Mark ?? string.Empty, Desc = it.Desc ?? string.Empty, Shape = it.Shape ?? string.Empty,
                        Dia = it.Dia, Count = it.Count, LengthMm = it.LengthMm,
                    });
                foreach (var pth in s.Paths)
                {
                    if (pth == null) continue;
                    // Each rebar path keeps its kind, diameter and story tag.
                    var rp = new ShearWallRebarPathInfo { Kind = pth.Kind, DiaM = pth.DiaM, Story = pth.Story };
                    // Model points are double arrays in X, Y, Z order. Null arrays and arrays with
                    // fewer than 3 values are dropped, and values past the third are ignored.
                    foreach (var pt in pth.Points) if (pt != null && pt.Length >= 3) rp.Points.Add(new RebarPoint3D { X = pt[0], Y = pt[1], Z = pt[2] });
                    st.Paths.Add(rp);
                }
                // A story is added even if all of its schedule items and paths were skipped.
                dto.Stories.Add(st);
            }
            return dto;
        }

        /// <summary>
        /// Replaces the pier's properties and its per-story reinforcement from the DTO; Index is
        /// not written.
        /// </summary>
        public static void ApplyToShearWallPier(ShearWallPierRebarData data, StructuralShearWallPier dst)
        {
            // Unlike the beam and column methods, null arguments make this return without any
            // change instead of throwing.
            if (data == null || dst == null) return;
            dst.Name = data.Name ?? string.Empty;
            dst.LwMm = data.LwMm; dst.TMm = data.TMm; dst.HwMm = data.HwMm;
            dst.Fc = data.Fc; dst.Fy = data.Fy; dst.Fyt = data.Fyt; dst.Es = data.Es;
            dst.MaterialIndex = data.MaterialIndex; dst.Source = data.Source ?? string.Empty;
            dst.ZBot = data.ZBot; dst.ZTop = data.ZTop;
            // Stories are cleared before the null check, so a null DTO story list leaves the pier
            // with no stories.
            dst.Stories.Clear();
            if (data.Stories == null) return;
            foreach (var s in data.Stories)
            {
                // Null DTO stories are skipped here, matching the read side.
                if (s == null) continue;
                var st = new StructuralShearWallStory
                {
                    Story = s.Story, Name = s.Name ?? string.Empty,
                    ZLo = s.ZLo, ZHi = s.ZHi, First = s.First, Top = s.Top, Edited = s.Edited,
                    Curtains = s.Curtains, DiaV = s.DiaV, SpV = s.SpV, DiaH = s.DiaH, SpH = s.SpH,
                    BeLen = s.BeLen, BeBars = s.BeBars, BeDia = s.BeDia,
                    TieDia = s.TieDia, TieSp = s.TieSp,
                    TieLegsAcross = s.TieLegsAcross, TieLegsAlong = s.TieLegsAlong, Cover = s.Cover,
                };
                // Schedule items are null-guarded at both the list and the item level, with null
                // strings stored as empty strings.
                if (s.Schedule != null) foreach (var it in s.Schedule)
                    if (it != null) st.Schedule.Add(new StructuralShearWallBarItem
                    {
                        Mark = it.Mark ?? string.Empty, Desc = it.Desc ?? string.Empty, Shape = it.Shape ?? string.Empty,
                        Dia = it.Dia, Count = it.Count, LengthMm = it.LengthMm,
                    });
                // Paths are null-guarded at both the list and the item level.
                if (s.Paths != null)
                {
                    foreach (var pth in s.Paths)
                    {
                        if (pth == null) continue;
                        var sp = new StructuralShearWallRebarPath { Kind = pth.Kind, DiaM = pth.DiaM, Story = pth.Story };
                        // Each point is written as a new 3-element array in X, Y, Z order, which
                        // is the layout FromShearWallPier requires.
                        if (pth.Points != null) foreach (var pt in pth.Points)
                                if (pt != null) sp.Points.Add(new double[] { pt.X, pt.Y, pt.Z });
                        st.Paths.Add(sp);
                    }
                }
                dst.Stories.Add(st);
            }
        }

        /// <summary>Shear-wall design criteria; built-in defaults are used when none are given.</summary>
        public static ShearWallDesignSettingsInfo FromShearWallSettings(StructuralShearWallDesignSettings s)
        {
            // A null settings object is replaced by a new default instance, so this method never
            // returns null.
            if (s == null) s = new StructuralShearWallDesignSettings();
            // Model names with underscores, such as Phi_Shear, map to DTO names without them;
            // every other field keeps its name.
            return new ShearWallDesignSettingsInfo
            {
                Mode = s.Mode, PhiShear = s.Phi_Shear, PhiComp = s.Phi_Comp, PhiTens = s.Phi_Tens,
                DistRhoMax = s.DistRhoMax, BeRatioMax = s.BeRatioMax, BeLenFactor = s.BeLenFactor,
                DriftRatio = s.DriftRatio, BoundaryStressLimit = s.BoundaryStressLimit,
                BoundaryStressOff = s.BoundaryStressOff,
                FcOverride = s.FcOverride, FyOverride = s.FyOverride, Lambda = s.Lambda,
                AutoCover = s.AutoCover, AutoDiaV = s.AutoDiaV, AutoDiaH = s.AutoDiaH,
                AutoDiaBe = s.AutoDiaBe, AutoDiaTie = s.AutoDiaTie, AutoSpStep = s.AutoSpStep,
                AutoSpMin = s.AutoSpMin, AutoTieStep = s.AutoTieStep, AutoExposed = s.AutoExposed,
            };
        }

        public static void ApplyShearWallSettings(ShearWallDesignSettingsInfo data, StructuralShearWallDesignSettings dst)
        {
            // Null arguments are ignored silently, matching the other shear wall method.
            if (data == null || dst == null) return;
            // Each assignment reverses one from FromShearWallSettings, so a round trip leaves the
            // settings unchanged.
            dst.Mode = data.Mode;
            dst.Phi_Shear = data.PhiShear; dst.Phi_Comp = data.PhiComp; dst.Phi_Tens = data.PhiTens;
            dst.DistRhoMax = data.DistRhoMax; dst.BeRatioMax = data.BeRatioMax; dst.BeLenFactor = data.BeLenFactor;
            dst.DriftRatio = data.DriftRatio;
            dst.BoundaryStressLimit = data.BoundaryStressLimit; dst.BoundaryStressOff = data.BoundaryStressOff;
            dst.FcOverride = data.FcOverride; dst.FyOverride = data.FyOverride; dst.Lambda = data.Lambda;
            dst.AutoCover = data.AutoCover;
            dst.AutoDiaV = data.AutoDiaV; dst.AutoDiaH = data.AutoDiaH; dst.AutoDiaBe = data.AutoDiaBe; dst.AutoDiaTie = data.AutoDiaTie;
            dst.AutoSpStep = data.AutoSpStep; dst.AutoSpMin = data.AutoSpMin; dst.AutoTieStep = data.AutoTieStep;
            dst.AutoExposed = data.AutoExposed;
        }

        /* ---------------- Railing ---------------- */

        public static RailingTypeInfo FromRailingType(StructuralRailingType t)
        {
            // A null railing type yields a null DTO.
            if (t == null) return null;
            // Mid-rail and infill settings are copied raw here; only the write-back normalizes
            // them.
            return new RailingTypeInfo
            {
                Index = t.Index, Name = t.Name ?? string.Empty, Height = t.Height, PostSpacing = t.PostSpacing,
                PostSize = t.PostSize, RailSize = t.RailSize, BarSize = t.BarSize, BottomRailZ = t.BottomRailZ,
                InfillSpacing = t.InfillSpacing, InfillKind = t.InfillKind, HasMidRail = t.HasMidRail,
                HorizontalRailCount = t.HorizontalRailCount, InfillFromRail = t.InfillFromRail, InfillToRail = t.InfillToRail,
            };
        }

        public static void ApplyRailingType(RailingTypeInfo data, StructuralRailingType dst)
        {
            // Null arguments make this return without changes; Index is never written.
            if (data == null || dst == null) return;
            dst.Name = data.Name ?? string.Empty;
            dst.Height = data.Height; dst.PostSpacing = data.PostSpacing;
            dst.PostSize = data.PostSize; dst.RailSize = data.RailSize; dst.BarSize = data.BarSize;
            dst.BottomRailZ = data.BottomRailZ;
            dst.InfillSpacing = data.InfillSpacing;
            // InfillKind is forced to 0 or 1: a value of 1 stays 1, and anything else, such as 2
            // or -1, becomes 0.
            dst.InfillKind = (data.InfillKind == 1) ? 1 : 0;
            // HasMidRail becomes 1 for any non-zero value and 0 otherwise.
            dst.HasMidRail = data.HasMidRail != 0 ? 1 : 0;
            dst.HorizontalRailCount = data.HorizontalRailCount;
            dst.InfillFromRail = data.InfillFromRail;
            dst.InfillToRail = data.InfillToRail;
            // NormalizeRailLayout runs only after every field has been assigned, so it sees the
            // final values.
            dst.NormalizeRailLayout();
        }

        /// <summary>
        /// Reads a railing element, including its host references and its path points.
        /// </summary>
        public static RailingInfo FromRailing(StructuralRailingElement r)
        {
            if (r == null) return null;
            var dto = new RailingInfo
            {
                Index = r.Index, TypeIndex = r.TypeIndex, Height = r.Height, PostSpacing = r.PostSpacing,
                Offset = r.Offset, Story = r.Story,
                HostKind = r.HostKind, HostIndex = r.HostIndex, HostEdge = r.HostEdge, Visible = r.Visible,
            };
            // The point count is clamped to the range 0 to 64 before indexing, so -1 becomes 0 and
            // 70 becomes 64.
            int n = r.PointNumbers;
            if (n < 0) n = 0;
            if (n > 64) n = 64;
            // Points are read from 0-based arrays, which are expected to hold at least n entries.
            for (int i = 0; i < n; i++) dto.Points.Add(new ArchPoint3D { X = r.PointX[i], Y = r.PointY[i], Z = r.PointZ[i] });
            return dto;
        }

        /// <summary>
        /// Writes the railing's placement, host reference and path points back, rewriting all 64
        /// array slots; TypeIndex is written, but Index is not.
        /// </summary>
        public static void ApplyRailing(RailingInfo data, StructuralRailingElement dst)
        {
            if (data == null || dst == null) return;
            dst.TypeIndex = data.TypeIndex;
            dst.Height = data.Height; dst.PostSpacing = data.PostSpacing;
            dst.Offset = data.Offset; dst.Story = data.Story;
            dst.HostKind = data.HostKind; dst.HostIndex = data.HostIndex; dst.HostEdge = data.HostEdge; dst.Visible = data.Visible;
            // A null point list gives zero points.
            int n = data.Points != null ? data.Points.Count : 0;
            // At most 64 points are stored; longer DTO lists are truncated.
            if (n > 64) n = 64;
            dst.PointNumbers = n;
            // All 64 slots are written, not just n, so the arrays must have at least 64 entries.
            // Unused slots are reset to zero.
            for (int i = 0; i < 64; i++)
            {
                if (i < n)
                {
                    var p = data.Points[i];
                    // A null DTO point is stored as the origin rather than skipped, which keeps
                    // indexes aligned with PointNumbers.
                    dst.PointX[i] = p != null ? p.X : 0;
                    dst.PointY[i] = p != null ? p.Y : 0;
                    dst.PointZ[i] = p != null ? p.Z : 0;
                }
                else
                {
                    // For example, with 3 points, slots 0 to 2 take the DTO values and slots 3 to
                    // 63 are zeroed.
                    dst.PointX[i] = dst.PointY[i] = dst.PointZ[i] = 0;
                }
            }
        }

        /// <summary>
        /// Appends without clearing, so the target list must be empty. A null source adds nothing,
        /// and null groups are skipped.
        /// </summary>
        private static void CopyBarGroups(IList<StructuralJaezLongBarGroup> src, List<RebarBarGroup> dst)
        {
            if (src == null) return;
            foreach (var g in src)
                if (g != null) dst.Add(new RebarBarGroup { Count = g.Number, DiameterMm = g.Diameter, Kind = g.Kind });
        }
        /// <summary>
        /// Same as CopyBarGroups, but also carries the shear spacing from Distance to SpacingMm.
        /// </summary>
        private static void CopyShearGroups(IList<StructuralJaezShearBarGroup> src, List<RebarShearGroup> dst)
        {
            if (src == null) return;
            foreach (var g in src)
                if (g != null) dst.Add(new RebarShearGroup { Count = g.Number, DiameterMm = g.Diameter, Kind = g.Kind, SpacingMm = g.Distance });
        }
        /// <summary>
        /// Clears the target first, so calling it on a populated list replaces its contents. A null
        /// source leaves the list empty.
        /// </summary>
        private static void WriteBarGroups(IList<RebarBarGroup> src, List<StructuralJaezLongBarGroup> dst)
        {
            dst.Clear();
            if (src == null) return;
            foreach (var g in src) dst.Add(new StructuralJaezLongBarGroup { Number = g.Count, Diameter = g.DiameterMm, Kind = g.Kind });
        }
        /// <summary>
        /// Write-side twin of CopyShearGroups; it clears the target, then maps Count, DiameterMm,
        /// Kind and SpacingMm back.
        /// </summary>
        private static void WriteShearGroups(IList<RebarShearGroup> src, List<StructuralJaezShearBarGroup> dst)
        {
            dst.Clear();
            if (src == null) return;
            foreach (var g in src) dst.Add(new StructuralJaezShearBarGroup { Number = g.Count, Diameter = g.DiameterMm, Kind = g.Kind, Distance = g.SpacingMm });
        }
        /// <summary>
        /// Copies 3D points, skipping nulls and appending to the target.
        /// </summary>
        private static void CopyPoints(IList<StructuralJaezPoint3D> src, List<RebarPoint3D> dst)
        {
            if (src == null) return;
            foreach (var p in src)
                if (p != null) dst.Add(new RebarPoint3D { X = p.X, Y = p.Y, Z = p.Z });
        }
        /// <summary>
        /// Clears the target, then copies every DTO point with its Z.
        /// </summary>
        private static void WritePoints(IList<RebarPoint3D> src, List<StructuralJaezPoint3D> dst)
        {
            dst.Clear();
            if (src == null) return;
            foreach (var p in src) dst.Add(new StructuralJaezPoint3D { X = p.X, Y = p.Y, Z = p.Z });
        }
    }
}
