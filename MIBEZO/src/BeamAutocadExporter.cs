/*
 * Drives AutoCAD over COM to draw beam details: it attaches to a running instance or starts one,
 * creates named layers, sets drawing units, adds solid-filled circles, lightweight polylines and
 * aligned dimensions to a model space supplied by the caller, and saves the active document as DWG
 * or DXF. TryConnect must succeed first, and its application object is then passed to every method
 * that takes acadAppObj. Most calls are late-bound through dynamic, and single property sets sit
 * in empty catches, so a failed colour or style leaves the entity in place instead of aborting the
 * export. Layer names come from BeamAutocadLayerNames through a LayerSet, and bar layers are named
 * per bar position and diameter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.Interop.Common;

namespace MIBEZO
{
    public static class BeamAutocadExporter
    {
        /// <summary>
        /// The same ProgID is used both to attach to a running AutoCAD and to create a new
        /// instance.
        /// </summary>
        public const string ProgId = "AutoCAD.Application";

        // Layer keys (logical) -> actual layer names can be customized via BeamAutocadLayerNames.
        public const string Borders = "Borders";
        public const string Labels = "Labels";
        public const string Dimensions = "Dimensions";
        public const string Longitudinal = "Longitudinal Reinforcement";
        public const string LongitudinalStrip = "Longitudinal Sub Reinforcement";
        public const string Shear = "Shear Reinforcement";
        public const string ShearZones = "Shear Sub Reinforcement";
        public const string Sections = "AMS_Sections";

        public const string UnitRebarBlockName = "AMS_REBAR_CIRCLE";

        /// <summary>
        /// Returns true only with a non-null acadApp; on false, acadApp is null and errorMessage
        /// holds the reason, built through UiLang.T from three language variants.
        /// </summary>
        public static bool TryConnect(out object acadApp, out string errorMessage)
        {
            acadApp = null;
            errorMessage = null;
            try
            {
                // Attaching first reuses an open session; GetActiveObject throws COMException when
                // no instance is registered, which leads to the launch branch below.
                acadApp = Marshal.GetActiveObject(ProgId);
            }
            catch (COMException)
            {
                try
                {
                    var t = Type.GetTypeFromProgID(ProgId);
                    if (t == null)
                    {
                        errorMessage = UiLang.T(
                            "AutoCAD is not installed or the AutoCAD.Application ProgID was not found.",
                            "أوتوكاد غير مثبت أو لم يتم العثور على AutoCAD.Application.",
                            "AutoCAD не установлен или ProgID AutoCAD.Application не найден.");
                        return false;
                    }
                    // Creating the instance from the ProgID type starts a new AutoCAD; any
                    // exception here, including a failed launch, becomes the "Cannot start"
                    // message.
                    acadApp = Activator.CreateInstance(t, true);
                }
                catch (Exception ex)
                {
                    errorMessage = UiLang.T(
                        "Cannot start AutoCAD: " + ex.Message,
                        "تعذر تشغيل أوتوكاد: " + ex.Message,
                        "Не удалось запустить AutoCAD: " + ex.Message);
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Exceptions other than COMException from GetActiveObject end here, and no launch
                // is attempted.
                errorMessage = UiLang.T(
                    "Cannot connect to AutoCAD: " + ex.Message,
                    "تعذر الاتصال بأوتوكاد: " + ex.Message,
                    "Не удалось подключиться к AutoCAD: " + ex.Message);
                return false;
            }

            // Covers a path that produced no object without throwing, so callers never receive
            // true with a null application.
            if (acadApp == null)
            {
                errorMessage = UiLang.T("Cannot start AutoCAD.", "تعذر تشغيل أوتوكاد.", "Не удалось запустить AutoCAD.");
                return false;
            }

            return true;
        }

        public static LayerSet EnsureLayers(object acadAppObj)
        {
            return EnsureLayers(acadAppObj, null);
        }

        public static LayerSet EnsureLayers(object acadAppObj, BeamAutocadLayerNames names)
        {
            // A null names argument falls back to the default names, and ToLayerSet turns the
            // logical keys into the actual layer names.
            var set = (names ?? BeamAutocadLayerNames.CreateDefault()).ToLayerSet();

            // EnsureLayer ignores empty names, so a LayerSet entry left blank creates no layer;
            // LongBarPrefix is not created here, because bar layers come from
            // EnsureLongitudinalLayer.
            EnsureLayer(acadAppObj, set.Borders);
            EnsureLayer(acadAppObj, set.Labels);
            EnsureLayer(acadAppObj, set.Dimensions);
            EnsureLayer(acadAppObj, set.Longitudinal);
            EnsureLayer(acadAppObj, set.LongitudinalStrip);
            EnsureLayer(acadAppObj, set.Shear);
            EnsureLayer(acadAppObj, set.ShearZones);
            EnsureLayer(acadAppObj, set.Sections);
            EnsureLayer(acadAppObj, set.Title);
            EnsureLayer(acadAppObj, set.Notes);

            return set;
        }

        /// <summary>Sets the INSUNITS system variable of the active document.</summary>
        public static void ApplyDrawingUnits(object acadAppObj, BeamAutocadDrawingUnits units)
        {
            // If the int-to-short conversion or SetVariable is rejected, a second attempt passes a
            // plain int; any failure after that is swallowed and INSUNITS keeps its previous
            // value.
            if (acadAppObj == null) return;
            try
            {
                dynamic doc = ((dynamic)acadAppObj).ActiveDocument;
                doc.SetVariable("INSUNITS", (short)(int)units);
            }
            catch
            {
                try
                {
                    dynamic doc = ((dynamic)acadAppObj).ActiveDocument;
                    doc.SetVariable("INSUNITS", (int)units);
                }
                catch
                {
                }
            }
        }

        public static void EnsureLayer(object acadAppObj, string name)
        {
            // Null or empty input returns without touching COM.
            if (string.IsNullOrEmpty(name) || acadAppObj == null) return;
            // Layers is a collection getter, not a method — do not use acadAppObj.GetType().InvokeMember("Layers", InvokeMethod) (MissingMethodException).
            BeamAutocadCom.InvokeWithRetry(() =>
            {
                dynamic acad = acadAppObj;
                try
                {
                    var doc = acad.ActiveDocument;
                    var ly = doc.Layers.Add(name);
                    // The colour is set in its own try, so a failed colour assignment still leaves
                    // the layer created.
                    try { ly.color = AcColor.acWhite; } catch { }
                }
                catch (COMException ex)
                {
                    // Only errors that IsBusyRejected flags are rethrown so that InvokeWithRetry
                    // can repeat the call; any other failure of Add is swallowed, and the export
                    // goes on.
                    if (BeamAutocadCom.IsBusyRejected(ex)) throw;
                }
                catch { }
            }, 40, 250);
        }

        public static string LongitudinalLayerName(int kind, int diameterMm)
        {
            return LongitudinalLayerName(kind, diameterMm, "AMS_Long");
        }

        public static string LongitudinalLayerName(int kind, int diameterMm, string prefix)
        {
            // Kind 2 maps to Top, kind 3 to Mid and any other value to Bot; for example, kind 2
            // with diameter 16 and the default prefix gives "AMS_Long_Top_D16".
            var suffix = kind == 2 ? "Top" : (kind == 3 ? "Mid" : "Bot");
            // A zero or negative diameter is written as D0, and a blank prefix falls back to
            // "AMS_Long".
            var d = diameterMm < 1 ? 0 : diameterMm;
            var p = string.IsNullOrWhiteSpace(prefix) ? "AMS_Long" : prefix.Trim();
            return p + "_" + suffix + "_D" + d;
        }

        public static string EnsureLongitudinalLayer(object acadAppObj, int kind, int diameterMm)
        {
            return EnsureLongitudinalLayer(acadAppObj, kind, diameterMm, "AMS_Long");
        }

        public static string EnsureLongitudinalLayer(object acadAppObj, int kind, int diameterMm, string prefix)
        {
            // The name is returned so the caller can put its bar entities on the same layer that
            // was just ensured.
            var nm = LongitudinalLayerName(kind, diameterMm, prefix);
            EnsureLayer(acadAppObj, nm);
            return nm;
        }

        /// <summary>
        /// Creates the longitudinal layers (one per bar position and diameter) for a set of bars, each name only once.
        /// </summary>
        public static void EnsureLongitudinalLayersForBars(object acadAppObj, int barCount,
            Func<int, int> kindAt, Func<int, int> diameterAt)
        {
            EnsureLongitudinalLayersForBars(acadAppObj, barCount, kindAt, diameterAt, "AMS_Long");
        }

        public static void EnsureLongitudinalLayersForBars(object acadAppObj, int barCount,
            Func<int, int> kindAt, Func<int, int> diameterAt, string prefix)
        {
            if (acadAppObj == null || barCount < 1 || kindAt == null || diameterAt == null) return;
            // The set is case-insensitive because AutoCAD layer names ignore case, so
            // "AMS_Long_Bot_D12" and "ams_long_bot_d12" count as a single layer.
            var seen = new System.Collections.Generic.HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Bars are indexed from 1 to barCount inclusive, so kindAt and diameterAt must accept
            // 1-based indices; three bars of kind 1 and diameter 12 lead to one EnsureLayer call.
            for (int BARN = 1; BARN <= barCount; BARN++)
            {
                var nm = LongitudinalLayerName(kindAt(BARN), diameterAt(BARN), prefix);
                if (seen.Add(nm)) EnsureLayer(acadAppObj, nm);
            }
        }

        /// <summary>Format length in metres as centimetres with one decimal place (25mm -> 2.5), no fixed trailing "cm".</summary>
        public static string FormatLengthCm(double meters)
        {
            // The value is rounded to tenths of a centimetre: 0.025 m gives 2.5, and 0.30 m gives
            // 30.000000000000004 before rounding and 30 after it.
            var cm = Math.Round(meters * 100.0, 1);
            // Values within 1e-9 of a whole number are printed as integers, so 30 appears as "30"
            // and not as "30.0".
            if (Math.Abs(cm - Math.Round(cm)) < 1e-9)
                return ((long)Math.Round(cm)).ToString(CultureInfo.InvariantCulture);
            return cm.ToString("0.#", CultureInfo.InvariantCulture);
        }

        /// <summary>Optional second line of text placed below the dimension line.</summary>
        public static string BuildDimText(double meters, string textBelow = null)
        {
            var num = FormatLengthCm(meters);
            if (string.IsNullOrWhiteSpace(textBelow)) return num;
            // In a dimension text override, "\X" puts the following text below the dimension line,
            // so 2.5 m with a note of "2Ø16" gives "250\X2Ø16".
            return num + "\\X" + textBelow.Trim();
        }

        /// <summary>
        /// Uses the same kind codes as LongitudinalLayerName: 2 is green, 3 is cyan, and every
        /// other kind is magenta.
        /// </summary>
        public static AcColor ColorForLongBarKind(int kind)
        {
            switch (kind)
            {
                case 2: return AcColor.acGreen;
                case 3: return AcColor.acCyan;
                default: return AcColor.acMagenta;
            }
        }

        public static void ApplyAmsDimensionStyle(dynamic dim, double textHeight)
        {
            if (dim == null) return;
            // Each property has its own try, so a property that this dimension object rejects is
            // skipped without losing the rest of the style.
            try { dim.Normal = new double[] { 0, 0, 1 }; } catch { }
            // Architectural ticks are tried first, and oblique ticks are the fallback if the
            // arrowhead type is rejected.
            try { dim.Arrowhead1Type = AcDimArrowheadType.acArrowArchTick; dim.Arrowhead2Type = AcDimArrowheadType.acArrowArchTick; }
            catch
            {
                try { dim.Arrowhead1Type = AcDimArrowheadType.acArrowOblique; dim.Arrowhead2Type = AcDimArrowheadType.acArrowOblique; }
                catch { }
            }
            // Sizes scale with the text height but have floors: at 0.14 the arrowhead is 0.126 and
            // the gap 0.063, while at 0.05 both floors apply (0.08 and 0.04).
            try { dim.ArrowheadSize = Math.Max(0.08, textHeight * 0.9); } catch { }
            try { dim.TextHeight = textHeight; } catch { }
            try { dim.TextGap = Math.Max(0.04, textHeight * 0.45); } catch { }
            try { dim.VerticalTextPosition = AcDimVerticalJustification.acAbove; } catch { }
            // One decimal place matches FormatLengthCm, although AddAlignedDimension replaces the
            // measured text with its own override.
            try { dim.PrimaryUnitsPrecision = AcDimPrecision.acDimPrecisionOne; } catch { }
            try { dim.UnitsFormat = AcDimLUnits.acDimLDecimal; } catch { }
            try { dim.SuppressTrailingZeros = true; } catch { }
            try { dim.DimensionLineColor = AcColor.acWhite; } catch { }
            try { dim.ExtensionLineColor = AcColor.acWhite; } catch { }
            try { dim.TextColor = AcColor.acWhite; } catch { }
            try { dim.color = AcColor.acWhite; } catch { }
            try { dim.ExtensionLineExtend = textHeight * 0.35; } catch { }
            try { dim.ExtensionLineOffset = textHeight * 0.25; } catch { }
        }

        /// <summary>
        /// No block definition is needed; rebar circles are drawn directly as filled circles.
        /// </summary>
        public static void EnsureUnitRebarBlock(object acadAppObj)
        {
        }

        /// <summary>
        /// Draws a solid-hatched circle with its outline at the given centre.
        /// </summary>
        public static dynamic InsertRebarBlock(object acadAppObj, dynamic modelSpace, double x, double y, double radius, string layer, object color)
        {
            // A null model space or a radius of 1e-12 or less returns null and draws nothing.
            if (modelSpace == null || radius <= 1e-12) return null;
            return AddFilledCircle(modelSpace, x, y, radius, layer, color);
        }

        private static dynamic AddFilledCircle(dynamic modelSpace, double x, double y, double radius, string layer, object color)
        {
            try
            {
                // The outline circle is what gets returned; if the hatch part fails, the caller
                // still gets an unfilled circle.
                var c = modelSpace.AddCircle(new double[] { x, y, 0.0 }, radius);
                try
                {
                    if (!string.IsNullOrEmpty(layer)) c.Layer = layer;
                    c.color = color;
                }
                catch { }
                try
                {
                    var hatch = modelSpace.AddHatch(1, "SOLID", true);
                    try
                    {
                        if (!string.IsNullOrEmpty(layer)) hatch.Layer = layer;
                        hatch.color = color;
                    }
                    catch { }
                    // The circle just added is the hatch's only outer loop, and Evaluate is called
                    // after the loop is appended so that the fill is computed.
                    hatch.AppendOuterLoop(new object[] { c });
                    hatch.Evaluate();
                }
                catch
                {
                }
                return c;
            }
            catch
            {
                // Reached when AddCircle itself fails, in which case neither the circle nor the
                // hatch exists.
                return null;
            }
        }

        public static dynamic AddLwPolyline(dynamic modelSpace, double[] xyFlat, bool closed,
                                             string layer, object color, double[] bulges = null)
        {
            // At least two points (four coordinates) are required, since xyFlat holds x,y pairs
            // without z.
            if (modelSpace == null || xyFlat == null || xyFlat.Length < 4) return null;
            dynamic pl = null;
            try
            {
                // Casting to object makes the dynamic binder pass the whole array as a single
                // argument.
                pl = modelSpace.AddLightWeightPolyline((object)xyFlat);
            }
            catch
            {
                try
                {
                    // The fallback builds an old-style polyline with z set to 0, one vertex at a
                    // time; an odd trailing coordinate is dropped by the integer division.
                    pl = modelSpace.AddPolyline(new double[] { xyFlat[0], xyFlat[1], 0.0 });
                    int nv = xyFlat.Length / 2;
                    for (int i = 1; i < nv; i++)
                        pl.AppendVertex(new double[] { xyFlat[i * 2], xyFlat[i * 2 + 1], 0.0 });
                    pl.Closed = closed;
                }
                catch
                {
                    pl = null;
                }
            }
            if (pl == null) return null;
            try
            {
                // Closed, layer, colour and bulges are applied to whichever polyline was created;
                // a failure partway leaves the later properties unset but still returns the
                // polyline.
                pl.Closed = closed;
                if (!string.IsNullOrEmpty(layer)) pl.Layer = layer;
                pl.color = color;
                if (bulges != null)
                {
                    int nv = xyFlat.Length / 2;
                    // A bulge is matched to its vertex by index, so extra bulges beyond the vertex
                    // count are ignored and zero values are skipped; a bulge of 1 turns that
                    // segment into a semicircle.
                    for (int i = 0; i < nv && i < bulges.Length; i++)
                        if (Math.Abs(bulges[i]) > 1e-12)
                            pl.SetBulge(i, bulges[i]);
                }
            }
            catch
            {
            }
            return pl;
        }

        /// <summary>
        /// Adds an aligned dimension: X1,Y1 and X2,Y2 must be along the measured line (e.g. gridline Y for plan width, or axis X for a longitudinal extent).
        /// </summary>
        public static dynamic AddAlignedDimension(dynamic modelSpace,
                                                   double x1, double y1, double x2, double y2,
                                                   double offset,
                                                   double lengthMeters,
                                                   string layer,
                                                   string textBelow = null,
                                                   double textHeight = 0.14)
        {
            // The normal is the measured direction turned left: from (0,0) to (4,0) with offset
            // 0.5 it is (0,1), and the dimension line passes through (2,0.5).
            double ux = x2 - x1, uy = y2 - y1;
            double len = Math.Sqrt(ux * ux + uy * uy);
            // For coincident points the normal defaults to (0,-1), so the offset moves the
            // dimension line downward.
            double nx = 0.0, ny = -1.0;
            if (len > 1e-12)
            {
                nx = -uy / len;
                ny = ux / len;
            }

            // Dimension line through the midpoint, shifted by offset along the left-hand normal
            double dimX = (x1 + x2) * 0.5 + nx * offset;
            double dimY = (y1 + y2) * 0.5 + ny * offset;

            double[] p1 = new double[] { x1, y1, 0.0 };
            double[] p2 = new double[] { x2, y2, 0.0 };
            double[] dimPt = new double[] { dimX, dimY, 0.0 };

            // AddDimAligned is not guarded, so a COM failure here reaches the caller, unlike the
            // styling and override below.
            var dim = modelSpace.AddDimAligned(p1, p2, dimPt);
            ApplyAmsDimensionStyle(dim, textHeight);
            try
            {
                // The displayed text comes from lengthMeters and not from the drawn distance, so
                // the label can differ from the geometry.
                dim.TextOverride = BuildDimText(lengthMeters, textBelow);
                if (!string.IsNullOrEmpty(layer)) dim.Layer = layer;
            }
            catch
            {
            }
            return dim;
        }

        public static void SaveActiveDocument(object acadAppObj, string path, bool asDxf)
        {
            if (acadAppObj == null || string.IsNullOrWhiteSpace(path)) return;
            string dir = Path.GetDirectoryName(path);
            // A missing target folder is created before AutoCAD is asked to write to it.
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir)) Directory.CreateDirectory(dir);

            // DXF is chosen either by the flag or by a ".dxf" extension; with the flag set,
            // "beam.dwg" is changed to "beam.dxf".
            bool isDxf = asDxf || string.Equals(Path.GetExtension(path), ".dxf", StringComparison.OrdinalIgnoreCase);
            if (isDxf && !path.EndsWith(".dxf", StringComparison.OrdinalIgnoreCase))
                path = Path.ChangeExtension(path, ".dxf");

            dynamic doc = ((dynamic)acadAppObj).ActiveDocument;
            if (!isDxf)
            {
                // DWG saves use AutoCAD's default format, and exceptions reach the caller.
                doc.SaveAs(path);
                return;
            }

            try
            {
                doc.SaveAs(path, AcSaveAsType.ac2018_dxf);
                return;
            }
            catch
            {
            }

            // Newest DXF format first, then older ones, finally the default format.
            int[] dwgVersions = new int[] { 65, 61, 49, 37, 25, 13, 1 };
            // Each code is tried in turn, and the first SaveAs that does not throw ends the
            // method.
            for (int i = 0; i < dwgVersions.Length; i++)
            {
                try
                {
                    doc.SaveAs(path, dwgVersions[i]);
                    return;
                }
                catch
                {
                }
            }

            // If every DXF attempt fails, the file is saved at the .dxf path in the default
            // format; an exception here reaches the caller.
            doc.SaveAs(path);
        }

        /// <summary>
        /// Holds the resolved layer names returned by EnsureLayers; LongBarPrefix is not created as
        /// a layer and can be passed as the prefix to the longitudinal layer methods.
        /// </summary>
        public sealed class LayerSet
        {
            public string Borders { get; set; }
            public string Labels { get; set; }
            public string Dimensions { get; set; }
            public string Longitudinal { get; set; }
            public string LongitudinalStrip { get; set; }
            public string Shear { get; set; }
            public string ShearZones { get; set; }
            public string Sections { get; set; }
            public string Title { get; set; }
            public string Notes { get; set; }
            public string LongBarPrefix { get; set; }
        }
    }
}
