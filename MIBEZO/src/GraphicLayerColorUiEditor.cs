/*
 * Shows colours and layers as small colour swatches in a property grid, through two drop-down
 * editors. One editor edits colour names and the other edits layer names. Both sit on
 * GraphicPropertyColorPaint, which turns a name into a Color by looking it up in the 1-based
 * LayerObject table and calling GraphicDrawStyle. The *VARIES* marker is drawn as a hatch instead
 * of a colour. Each EditValue fills an owner-drawn ListBox, preselects the current value and
 * blocks in DropDownControl until a click or Enter closes the list. It then returns the selected
 * name, or the incoming value if nothing was selected.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    internal static class GraphicPropertyColorPaint
    {
        /// <summary>
        /// Returns the 1-based slot whose name matches case-insensitively, so "walls" finds a layer
        /// stored as "WALLS". Zero means no layer: it is returned for blank input, *VARIES* or no
        /// match.
        /// </summary>
        public static int FindLayerIndex(string name)
        {
            if (string.IsNullOrWhiteSpace(name) || IsVaries(name))
                return 0;

            // Slot 0 is skipped, and the loop runs up to and including LayerObject.Number.
            for (int i = 1; i <= LayerObject.Number; i++)
            {
                if (string.Equals(LayerObject.Name[i], name, StringComparison.OrdinalIgnoreCase))
                    return i;
            }

            return 0;
        }

        public static bool IsVaries(string name)
        {
            return string.Equals(name, "*VARIES*", StringComparison.OrdinalIgnoreCase);
        }

        public static Color ForLayerName(string layerName)
        {
            int idx = FindLayerIndex(layerName);
            // Names with no layer (empty, *VARIES*, unknown) fall back to Silver instead of
            // resolving index 0.
            return idx >= 1 ? GraphicDrawStyle.ResolveLayerColor(idx) : Color.Silver;
        }

        public static Color ForEntityColor(string colorName, string layerName)
        {
            if (string.IsNullOrWhiteSpace(colorName) || IsVaries(colorName))
                return Color.Silver;

            // The layer index may be 0 when the layer is blank, unknown or *VARIES*; that index is
            // passed through to ResolveEntityColor unchanged.
            return GraphicDrawStyle.ResolveEntityColor(colorName, FindLayerIndex(layerName));
        }

        public static string CurrentLayerName(ITypeDescriptorContext context)
        {
            // Returns "" when the grid is not editing a GraphicSelectionProperties or its Layer is
            // null, which FindLayerIndex then treats as no layer.
            var sel = context?.Instance as GraphicSelectionProperties;
            return sel?.Layer ?? "";
        }

        public static List<string> LayerNames()
        {
            var names = new List<string>();
            // Null or empty slots are dropped, so a list position does not equal the layer index;
            // callers look layers up again by name.
            for (int i = 1; i <= LayerObject.Number; i++)
            {
                var n = LayerObject.Name[i];
                if (!string.IsNullOrEmpty(n))
                    names.Add(n);
            }

            return names;
        }

        public static List<string> ColorNames()
        {
            var names = new List<string>();
            // BYLAYER is always the first entry, and every public static Color property declared
            // on Color follows it in reflection order.
            names.Add("BYLAYER");
            foreach (PropertyInfo p in typeof(Color).GetProperties(
                BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly))
            {
                if (p.PropertyType == typeof(Color))
                    names.Add(p.Name);
            }

            return names;
        }

        public static void PaintSwatch(Graphics g, Rectangle bounds, Color color, bool varies)
        {
            // Rectangles narrower or shorter than 2 pixels are skipped, because the outline below
            // would have no room.
            if (g == null || bounds.Width < 2 || bounds.Height < 2)
                return;

            if (varies)
            {
                using (var brush = new HatchBrush(HatchStyle.Percent50, Color.DimGray, Color.White))
                    g.FillRectangle(brush, bounds);
            }
            else
            {
                using (var brush = new SolidBrush(color))
                    g.FillRectangle(brush, bounds);
            }

            // The width and height are reduced by one so the 1-pixel outline stays inside bounds
            // instead of spilling onto the next cell.
            g.DrawRectangle(Pens.Black, bounds.X, bounds.Y, bounds.Width - 1, bounds.Height - 1);
        }

        public static void DrawListItem(DrawItemEventArgs e, string label, Color swatch, bool varies)
        {
            e.DrawBackground();
            // With an 18-pixel item the swatch is 16×14 at (X+3, Y+2); the 8-pixel minimum keeps
            // very short rows from collapsing the swatch.
            var swatchRect = new Rectangle(e.Bounds.X + 3, e.Bounds.Y + 2, 16, Math.Max(8, e.Bounds.Height - 4));
            PaintSwatch(e.Graphics, swatchRect, swatch, varies);
            // The text starts 6 pixels after the swatch, at X+25, and is Width−26 wide, so it ends
            // about a pixel before the right edge of the item.
            var textRect = new Rectangle(swatchRect.Right + 6, e.Bounds.Y, e.Bounds.Width - swatchRect.Width - 10, e.Bounds.Height);
            TextRenderer.DrawText(e.Graphics, label ?? "", e.Font, textRect, e.ForeColor,
                TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
        }
    }

    /// <summary>
    /// Named-color editor with a paint swatch in the grid and ListBox.
    /// </summary>
    public sealed class GraphicNamedColorUiEditor : UITypeEditor
    {
        public override bool GetPaintValueSupported(ITypeDescriptorContext context) { return true; }

        public override void PaintValue(PaintValueEventArgs e)
        {
            string name = e.Value as string;
            string layer = GraphicPropertyColorPaint.CurrentLayerName(e.Context);
            // A BYLAYER colour on a selection whose layer is *VARIES* has no single colour either,
            // so it also draws as a hatch.
            bool varies = GraphicPropertyColorPaint.IsVaries(name)
                || (GraphicDrawStyle.IsByLayer(name) && GraphicPropertyColorPaint.IsVaries(layer));
            var color = GraphicPropertyColorPaint.ForEntityColor(name, layer);
            GraphicPropertyColorPaint.PaintSwatch(e.Graphics, e.Bounds, color, varies);
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // Without a provider or editor service no drop-down can be shown, so the value is
            // returned unchanged.
            if (provider == null)
                return value;

            var svc = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
            if (svc == null)
                return value;

            // The layer is read once, before the list opens, so every BYLAYER row shows the same
            // layer colour.
            string layerName = GraphicPropertyColorPaint.CurrentLayerName(context);
            var names = GraphicPropertyColorPaint.ColorNames();

            using (var list = CreateSwatchList())
            {
                list.Tag = svc;
                list.DrawItem += (s, e) =>
                {
                    // DrawItem can fire with index -1 for an empty list, and there is no item to
                    // draw then.
                    if (e.Index < 0) return;
                    var item = list.Items[e.Index].ToString();
                    bool varies = GraphicPropertyColorPaint.IsVaries(item);
                    var color = GraphicPropertyColorPaint.ForEntityColor(item, layerName);
                    GraphicPropertyColorPaint.DrawListItem(e, item, color, varies);
                };

                FillAndPick(list, names, value as string, svc);
                svc.DropDownControl(list);
                // If no item is selected after the list closes, the original value is kept instead
                // of being cleared.
                return list.SelectedItem?.ToString() ?? value;
            }
        }

        internal static ListBox CreateSwatchList()
        {
            // OwnerDrawFixed lets the DrawItem handlers paint swatches, and the fixed 18-pixel
            // ItemHeight sets the row height DrawListItem sizes its swatch from.
            var list = new ListBox
            {
                BorderStyle = BorderStyle.None,
                DrawMode = DrawMode.OwnerDrawFixed,
                ItemHeight = 18,
                IntegralHeight = true,
                Width = 200,
                Height = 260,
                Font = new Font("Tahoma", 8f)
            };
            return list;
        }

        internal static void FillAndPick(ListBox list, List<string> names, string current, IWindowsFormsEditorService svc)
        {
            for (int i = 0; i < names.Count; i++)
                list.Items.Add(names[i]);

            // An exact-match lookup preselects the current value; a missing or unmatched value
            // leaves nothing selected.
            if (!string.IsNullOrEmpty(current))
            {
                int idx = list.FindStringExact(current);
                if (idx >= 0)
                    list.SelectedIndex = idx;
            }

            list.MouseClick += (s, e) =>
            {
                // Only clicks that land on an item close the list, so clicking empty space below
                // the items keeps it open.
                if (list.IndexFromPoint(e.Location) >= 0 && svc != null)
                    svc.CloseDropDown();
            };
            // Enter accepts the highlighted item; closing the drop-down makes DropDownControl
            // return in EditValue.
            list.KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Return && svc != null)
                    svc.CloseDropDown();
            };
        }
    }

    /// <summary>Layer-name editor with paint swatch.</summary>
    public sealed class GraphicLayerColorUiEditor : UITypeEditor
    {
        public override bool GetPaintValueSupported(ITypeDescriptorContext context) { return true; }

        public override void PaintValue(PaintValueEventArgs e)
        {
            string name = e.Value as string;
            // Only the layer name itself decides the hatch here, since a layer has no BYLAYER
            // indirection.
            bool varies = GraphicPropertyColorPaint.IsVaries(name);
            var color = GraphicPropertyColorPaint.ForLayerName(name);
            GraphicPropertyColorPaint.PaintSwatch(e.Graphics, e.Bounds, color, varies);
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            if (provider == null)
                return value;

            var svc = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
            if (svc == null)
                return value;

            var names = GraphicPropertyColorPaint.LayerNames();

            using (var list = GraphicNamedColorUiEditor.CreateSwatchList())
            {
                list.Tag = svc;
                list.DrawItem += (s, e) =>
                {
                    if (e.Index < 0) return;
                    var item = list.Items[e.Index].ToString();
                    bool varies = GraphicPropertyColorPaint.IsVaries(item);
                    // Each row is looked up again by name because LayerNames skips empty slots, so
                    // the row index cannot be used as a layer index.
                    var color = GraphicPropertyColorPaint.ForLayerName(item);
                    GraphicPropertyColorPaint.DrawListItem(e, item, color, varies);
                };

                GraphicNamedColorUiEditor.FillAndPick(list, names, value as string, svc);
                list.Tag = svc;
                svc.DropDownControl(list);
                return list.SelectedItem?.ToString() ?? value;
            }
        }
    }
}
