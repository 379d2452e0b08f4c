/*
 * Keeps static counts and selection state for several kinds of structural-model element, and
 * remembers what was typed into assignment dialogs. Each element class's Number setter clamps
 * negative values to zero and, for a positive count, asks a store-access helper to ensure that
 * many entries exist in the matching collection of StructuralModelStore.Instance.Model. Material
 * and Section also resync their cached count from the collection on every read. Strip adds static
 * accessor objects that read and write one member of a strip, so callers can reach strip data by
 * field rather than by object. AssignDialogMemory hooks a form's closing and shown events to
 * snapshot control values per dialog type and re-apply them the next time that type of dialog
 * opens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using MIBEZO.Properties;
using MIBEZO.Core.Model;
using MIBEZO.Classes;

namespace MIBEZO
{
    #region Elemnt
    /// <summary>
    /// Static-only holder: no instance members are shown, so all state here is shared by the whole
    /// session.
    /// </summary>
    class Strip
    {
        /// <summary>
        /// Backing value for Number; it is never negative because the setter clamps it.
        /// </summary>
        private static int _number;
        public static int LayerToDraw;
        public static Double SWLToDraw;
        public static Double SWRToDraw;
        public static Double EWLToDraw;
        public static Double EWRToDraw;
        public static int ShowTopRebar;
        public static int ShowBottomRebar;
        public static int ShowValues;
        /// <summary>
        /// Each accessor pairs a getter lambda and a setter lambda over the same member of a strip;
        /// the 1D kinds address one scalar per strip.
        /// </summary>
        public static readonly StripString1D Name = new StripString1D(s => s.Name, (s, v) => s.Name = v);
        /// <summary>
        /// The field is spelled duplicated but maps to the Duplicated member, so search by the
        /// member name when tracing uses.
        /// </summary>
        public static readonly StripInt1D duplicated = new StripInt1D(s => s.Duplicated, (s, v) => s.Duplicated = v);
        public static readonly StripInt1D Type = new StripInt1D(s => s.Type, (s, v) => s.Type = v);
        public static readonly StripInt1D SegmentNumber = new StripInt1D(s => s.SegmentNumber, (s, v) => s.SegmentNumber = v);
        public static readonly StripInt1D PartN = new StripInt1D(s => s.PartN, (s, v) => s.PartN = v);
        public static readonly StripInt1D designMe = new StripInt1D(s => s.DesignMe, (s, v) => s.DesignMe = v);
        public static readonly StripInt1D designType = new StripInt1D(s => s.DesignType, (s, v) => s.DesignType = v);
        public static readonly StripInt1D Rebar = new StripInt1D(s => s.Rebar, (s, v) => s.Rebar = v);
        public static readonly StripInt1D CoverType = new StripInt1D(s => s.CoverType, (s, v) => s.CoverType = v);

        public static readonly StripDouble1D CoverTop = new StripDouble1D(s => s.CoverTop, (s, v) => s.CoverTop = v);
        public static readonly StripDouble1D CoverBottom = new StripDouble1D(s => s.CoverBottom, (s, v) => s.CoverBottom = v);
        /// <summary>
        /// Spelled RedusedLive here while the strip member it reads and writes is ReducedLive.
        /// </summary>
        public static readonly StripDouble1D RedusedLive = new StripDouble1D(s => s.ReducedLive, (s, v) => s.ReducedLive = v);
        
        public static readonly StripInt1D Selected = new StripInt1D(s => s.Selected, (s, v) => s.Selected = v);
        public static readonly StripInt1D Visible = new StripInt1D(s => s.Visible, (s, v) => s.Visible = v);
        
        /// <summary>
        /// The 2D accessors take an extra index j into a per-strip array, so j must lie within that
        /// array's bounds for the given strip.
        /// </summary>
        public static readonly StripDouble2D PointX = new StripDouble2D((s, j) => s.PointX[j], (s, j, v) => s.PointX[j] = v);
        public static readonly StripDouble2D PointY = new StripDouble2D((s, j) => s.PointY[j], (s, j, v) => s.PointY[j] = v);
        public static readonly StripDouble2D PointZ = new StripDouble2D((s, j) => s.PointZ[j], (s, j, v) => s.PointZ[j] = v);

        /// <summary>
        /// Same shape as the point accessors above but over int arrays rather than double arrays.
        /// </summary>
        public static readonly StripInt2D PointX2d = new StripInt2D((s, j) => s.PointX2d[j], (s, j, v) => s.PointX2d[j] = v);
        public static readonly StripInt2D PointY2d = new StripInt2D((s, j) => s.PointY2d[j], (s, j, v) => s.PointY2d[j] = v);

        public static readonly StripInt2D AutoW = new StripInt2D((s, j) => s.AutoW[j], (s, j, v) => s.AutoW[j] = v);
        public static readonly StripDouble2D stWL = new StripDouble2D((s, j) => s.StWL[j], (s, j, v) => s.StWL[j] = v);
        public static readonly StripDouble2D stWR = new StripDouble2D((s, j) => s.StWR[j], (s, j, v) => s.StWR[j] = v);
        public static readonly StripDouble2D enWL = new StripDouble2D((s, j) => s.EnWL[j], (s, j, v) => s.EnWL[j] = v);
        public static readonly StripDouble2D enWR = new StripDouble2D((s, j) => s.EnWR[j], (s, j, v) => s.EnWR[j] = v);
        public static readonly StripDouble2D SegmentL = new StripDouble2D((s, j) => s.SegmentL[j], (s, j, v) => s.SegmentL[j] = v);
        


        public static readonly StripDouble2D PartL = new StripDouble2D((s, j) => s.PartL[j], (s, j, v) => s.PartL[j] = v);
        public static readonly StripDouble2D PartLoadF = new StripDouble2D((s, j) => s.PartLoadF[j], (s, j, v) => s.PartLoadF[j] = v);
        public static readonly StripDouble2D PartW = new StripDouble2D((s, j) => s.PartW[j], (s, j, v) => s.PartW[j] = v);
        public static readonly StripDouble2D PartH = new StripDouble2D((s, j) => s.PartH[j], (s, j, v) => s.PartH[j] = v);
        public static readonly StripDouble2D PartBF = new StripDouble2D((s, j) => s.PartBF[j], (s, j, v) => s.PartBF[j] = v);
        public static readonly StripDouble2D PartTF = new StripDouble2D((s, j) => s.PartTF[j], (s, j, v) => s.PartTF[j] = v);
        public static readonly StripDouble2D PartTW = new StripDouble2D((s, j) => s.PartTW[j], (s, j, v) => s.PartTW[j] = v);
        public static readonly StripDouble2D PartTWB = new StripDouble2D((s, j) => s.PartTWB[j], (s, j, v) => s.PartTWB[j] = v);
        public static readonly StripString2D PartSEC = new StripString2D((s, j) => s.PartSEC[j], (s, j, v) => s.PartSEC[j] = v);
        public static readonly StripInt2D PartSL = new StripInt2D((s, j) => s.PartSL[j], (s, j, v) => s.PartSL[j] = v);
        public static readonly StripInt2D PartProType = new StripInt2D((s, j) => s.PartProType[j], (s, j, v) => s.PartProType[j] = v);
        public static readonly StripInt2D PartSecNumbers = new StripInt2D((s, j) => s.PartSecNumbers[j], (s, j, v) => s.PartSecNumbers[j] = v);
        /// <summary>
        /// The only accessor with two indices: a and b address a rectangular array on the strip, as
        /// PartLoad[a, b].
        /// </summary>
        public static readonly StripDouble3D PartLoad = new StripDouble3D((s, a, b) => s.PartLoad[a, b], (s, a, b, v) => s.PartLoad[a, b] = v);
        public static readonly StripInt2D SupportType = new StripInt2D((s, j) => s.SupportType[j], (s, j, v) => s.SupportType[j] = v);
        public static readonly StripDouble2D SupportW = new StripDouble2D((s, j) => s.SupportW[j], (s, j, v) => s.SupportW[j] = v);
        /// <summary>
        /// The getter returns the cached count as it stands; unlike Material and Section it does
        /// not recheck the Strips collection.
        /// </summary>
        public static int Number
        {
            get => _number;
            set
            {
                // A negative request becomes zero, so Number = -3 leaves _number at 0 and skips
                // the capacity call below.
                _number = value < 0 ? 0 : value;
                var coll = StructuralModelStore.Instance.Model.Strips;
                while (coll.Count > _number) coll.RemoveAt(coll.Count);
                // Capacity is requested only for a positive count; setting zero leaves the store
                // access untouched.
                if (_number > 0) StripStoreAccess.EnsureStripCapacity(_number);
            }
        }

     }
    /// <summary>
    /// Same count-and-selection pattern as Strip, bound to the PointSprings collection and its own
    /// capacity helper.
    /// </summary>
    class PointSpring
    {   
        
        private static int _number;
        public static int Selected;
        
        public static int Number
        {
            get { return _number; }
            set
            {
                // Clamped the same way as the other element counts before the collection is
                // touched.
                _number = value < 0 ? 0 : value;
                var coll = StructuralModelStore.Instance.Model.PointSprings;
                while (coll.Count > _number) coll.RemoveAt(coll.Count);
                if (_number > 0) SpringStoreAccess.EnsurePointSpringCapacity(_number);
            }
        }
    }
    /// <summary>
    /// Mirrors PointSpring, but over LineSprings and EnsureLineSpringCapacity.
    /// </summary>
    class LineSpring
    {   
        
        private static int _number;
        public static int Selected;
        
        public static int Number
        {

            get { return _number; }
            set
            {
                _number = value < 0 ? 0 : value;
                var coll = StructuralModelStore.Instance.Model.LineSprings;
                while (coll.Count > _number) coll.RemoveAt(coll.Count);
                if (_number > 0) SpringStoreAccess.EnsureLineSpringCapacity(_number);
            }
        }
    }
    /// <summary>
    /// Mirrors PointSpring, but over AreaSprings and EnsureAreaSpringCapacity.
    /// </summary>
    class AreaSpring
    {   
        
        private static int _number;
        public static int Selected;
        
        public static int Number
        {
            
            get { return _number; }
            set
            {
                _number = value < 0 ? 0 : value;
                var coll = StructuralModelStore.Instance.Model.AreaSprings;
                while (coll.Count > _number) coll.RemoveAt(coll.Count);
                if (_number > 0) SpringStoreAccess.EnsureAreaSpringCapacity(_number);
            }
        }
    }
    /// <summary>
    /// Adds drawing state (SelectedToDraw, AngleToDraw) to the usual count and selection.
    /// </summary>
    class LinkProperty
    {   
            
            private static int _number;
            public static int Selected;
            /// <summary>
            /// Starts at 1 rather than the default 0, unlike Selected.
            /// </summary>
            public static int SelectedToDraw = 1;
            public static double AngleToDraw;
            public static int Number
            {
                get { return _number; }
                set
                {
                    _number = value < 0 ? 0 : value;
                    var coll = StructuralModelStore.Instance.Model.LinkProperties;
                    while (coll.Count > _number) coll.RemoveAt(coll.Count);
                    if (_number > 0) LinkStoreAccess.EnsureLinkPropertyCapacity(_number);
                }
            }
    }

    /// <summary>
    /// Unlike the other element classes, the setter does not look at any model collection; it only
    /// clamps and ensures capacity.
    /// </summary>
    class CableDefinition
    {
        private static int _number;
        public static int Selected;
        public static int SelectedToDraw = 1;

        public static int Number
        {
            get => _number;
            set
            {
                _number = value < 0 ? 0 : value;
                // Zero or a clamped negative value skips the capacity call.
                if (_number > 0) CableDefinitionStoreAccess.EnsureCapacity(_number);
            }
        }
    }


    // Remembers what has been typed in the "Assign" dialogs so it can be
    // brought back when the dialog is shown again.  Values are kept per dialog
    // type for the lifetime of the session.
    //
    // The remembered values are re-applied at Shown, and once more right after
    // it, so they land after the dialog has populated itself.
    internal static class AssignDialogMemory
    {
        /// <summary>
        /// Joins fields inside one saved value; a control value or cell text that contains this
        /// character splits into extra parts on restore.
        /// </summary>
        private const char Sep = '\u0001';
        /// <summary>
        /// Outer key is the form type's full name, so every instance of one dialog class shares a
        /// snapshot; inner key is the control path from Walk.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, string>> Store = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// Must be called before the form is shown, or the first Shown restore is missed.
        /// </summary>
        public static void Attach(Form form)
        {
            // A null form is ignored, so callers need not check.
            if (form == null) return;

            // Saves on every close, so the last closing wins, whether the dialog was confirmed or
            // cancelled.
            form.FormClosing += (a, b) =>
            {
                try { Save(form); } catch { }
            };

            // Restoring does nothing when no snapshot exists for this form type yet, so the first
            // opening shows the dialog's own defaults.
            form.Shown += (a, b) =>
            {
                try { Restore(form); } catch { }
                // The dialog may repopulate itself after Shown, so try once more
                // after it has had a chance to do so.
                try { form.BeginInvoke(new Action(() => { try { Restore(form); } catch { } })); } catch { }
            };
        }

        // Whether this dialog has a remembered snapshot to re-apply at Shown.
        public static bool HasSaved(Form form)
        {
            // Checks by type name only, matching the key Save writes.
            return form != null && Store.ContainsKey(form.GetType().FullName);
        }

        // Drop every saved snapshot.
        public static void Clear()
        {
            // After this every dialog type opens with its own defaults until it is closed again.
            Store.Clear();
        }

        // Walks the whole control tree (including controls inside panels / group
        // boxes) and gives each one a path-based key.
        private static void Walk(Control parent, string path, List<KeyValuePair<string, Control>> list)
        {
            foreach (Control child in parent.Controls)
            {
                // Unnamed controls fall back to their type name, so two unnamed siblings of one
                // type share a key; Save keeps the later one and Restore writes that value into
                // both.
                string key = path + "/" + (string.IsNullOrEmpty(child.Name) ? child.GetType().Name : child.Name);
                list.Add(new KeyValuePair<string, Control>(key, child));
                // Recurses depth-first, giving keys like "/groupBox1/textBox2" for a box inside a
                // group box.
                Walk(child, key, list);
            }
        }

        /// <summary>
        /// Builds a fresh snapshot each time and replaces the old one for this form type, so
        /// controls absent now are dropped from memory.
        /// </summary>
        private static void Save(Form form)
        {
            List<KeyValuePair<string, Control>> all = new List<KeyValuePair<string, Control>>();
            Walk(form, "", all);

            Dictionary<string, string> snap = new Dictionary<string, string>();
            foreach (KeyValuePair<string, Control> kv in all)
            {
                Control c = kv.Value;
                string val = null;
                // Only the listed control types are captured; buttons, labels and others leave val
                // null and are skipped.
                if (c is TextBox)
                    val = ((c.Enabled ? "1" : "0") + Sep + c.Text);   // saves text + Enabled so restore only writes the text of live boxes
                else if (c is CheckBox)
                    val = ((int)((CheckBox)c).CheckState).ToString();
                else if (c is RadioButton)
                    val = ((RadioButton)c).Checked ? "1" : "0";
                else if (c is ComboBox)
                    val = ((ComboBox)c).SelectedIndex.ToString() + Sep + c.Text;
                else if (c is ListBox)
                    val = ((ListBox)c).SelectedIndex.ToString();
                else if (c is NumericUpDown)
                    val = ((NumericUpDown)c).Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
                else if (c is DataGridView)
                    val = GridToString((DataGridView)c);

                // Indexer assignment, so a repeated key overwrites rather than throws.
                if (val != null) snap[kv.Key] = val;
            }
            // Replaces any earlier snapshot for this dialog type wholesale.
            Store[form.GetType().FullName] = snap;
        }

        /// <summary>
        /// Runs twice per showing (directly and via BeginInvoke), so every write is guarded to
        /// change a value only when it differs.
        /// </summary>
        private static void Restore(Form form)
        {
            Dictionary<string, string> snap;
            // No snapshot means nothing to restore, so the dialog keeps whatever it set up itself.
            if (!Store.TryGetValue(form.GetType().FullName, out snap)) return;

            List<KeyValuePair<string, Control>> all = new List<KeyValuePair<string, Control>>();
            // Paths are rebuilt from the live tree, so a control renamed or moved since saving no
            // longer matches its saved key and is skipped.
            Walk(form, "", all);

            // First pass: the plain stateful controls.
            foreach (KeyValuePair<string, Control> kv in all)
            {
                string val;
                if (!snap.TryGetValue(kv.Key, out val)) continue;
                Control c = kv.Value;
                try
                {
                    if (c is CheckBox)
                    {
                        CheckBox cb = (CheckBox)c;
                        int iv;
                        if (int.TryParse(val, out iv))
                        {
                            // The saved integer is cast straight back to CheckState, so
                            // indeterminate (2) restores as well as checked and unchecked.
                            CheckState cs = (CheckState)iv;
                            if (cb.CheckState != cs) cb.CheckState = cs;
                        }
                    }
                    else if (c is RadioButton)
                    {
                        bool want = (val == "1");
                        // Only ever checks a button; leaving grouped radio buttons to uncheck
                        // their siblings avoids leaving a group with none selected.
                        if (((RadioButton)c).Checked != want && want) ((RadioButton)c).Checked = true;
                    }
                    else if (c is ComboBox)                           // restore the selection
                    {
                        ComboBox cmb = (ComboBox)c;
                        string[] parts = val.Split(Sep);
                        int idx;
                        // An index outside the current item list is ignored, e.g. saved 5 with
                        // only 3 items leaves the selection alone.
                        if (parts.Length > 0 && int.TryParse(parts[0], out idx) && idx >= 0 && idx < cmb.Items.Count)
                        {
                            if (cmb.SelectedIndex != idx) cmb.SelectedIndex = idx;
                        }
                    }
                    else if (c is ListBox)
                    {
                        ListBox lb = (ListBox)c;
                        int idx;
                        // Same range guard as the combo box; a saved -1 (no selection) is never
                        // applied.
                        if (int.TryParse(val, out idx) && idx >= 0 && idx < lb.Items.Count && lb.SelectedIndex != idx) lb.SelectedIndex = idx;
                    }
                    else if (c is NumericUpDown)
                    {
                        NumericUpDown nud = (NumericUpDown)c;
                        decimal d;
                        // Parsed with the invariant culture to match how Save wrote it, and values
                        // outside Minimum..Maximum are skipped rather than clamped.
                        if (decimal.TryParse(val, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out d)
                            && d >= nud.Minimum && d <= nud.Maximum && nud.Value != d) nud.Value = d;
                    }
                }
                catch { }
            }

            // Second pass: re-apply the typed values AFTER the checkbox/radio
            // state above, since changing that state may clear or disable boxes.
            foreach (KeyValuePair<string, Control> kv in all)
            {
                string val;
                if (!snap.TryGetValue(kv.Key, out val)) continue;
                Control c = kv.Value;
                try
                {
                    if (c is TextBox)
                    {
                        // val is "<Enabled flag>" + Sep + "<text>".
                        int sepPos = val.IndexOf(Sep);
                        // A value without the separator is not in the text-box format, so the box
                        // is left as it is.
                        if (sepPos < 0) continue;
                        // Anything other than "1" before the separator counts as disabled.
                        bool savedEnabled = (val.Substring(0, sepPos) == "1");
                        // Only write the text of a box whose enabled state matches
                        // the saved one and that is not read-only.
                        if (c.Enabled == savedEnabled && !((TextBox)c).ReadOnly) c.Text = val.Substring(sepPos + 1);
                    }
                    else if (c is ComboBox)                           // editable combo: restore any typed text
                    {
                        ComboBox cmb = (ComboBox)c;
                        string[] parts = val.Split(Sep);
                        // Typed text is restored only for editable combos that the first pass left
                        // with no selection, so a restored list choice is not overwritten.
                        if (cmb.DropDownStyle != ComboBoxStyle.DropDownList && parts.Length > 1 && cmb.SelectedIndex < 0) cmb.Text = parts[1];
                    }
                    else if (c is DataGridView)
                    {
                        GridFromString((DataGridView)c, val);
                    }
                }
                catch { }
            }
        }

        // Serialises a DataGridView to a single string.  Row / column counts are
        // recorded so a grid restores only when the shape matches.
        private static string GridToString(DataGridView g)
        {
            // Output has the form rows, Sep, columns, then each cell in row-major order joined by
            // Sep.
            StringBuilder sb = new StringBuilder();
            // For a 2 by 3 grid the string starts "2", Sep, "3" and then holds six cell fields,
            // eight parts in all.
            sb.Append(g.RowCount).Append(Sep).Append(g.ColumnCount);
            for (int r = 0; r < g.RowCount; r++)
                for (int cc = 0; cc < g.ColumnCount; cc++)
                {
                    object obj = g.Rows[r].Cells[cc].Value;
                    // A null cell is written as an empty field, which GridFromString turns back
                    // into null; an empty-string value comes back as null too.
                    sb.Append(Sep).Append(obj == null ? "" : obj.ToString());
                }
            return sb.ToString();
        }

        private static void GridFromString(DataGridView g, string v)
        {
            // Split must yield exactly the parts GridToString wrote for the shape check below to
            // pass.
            string[] parts = v.Split(Sep);
            if (parts.Length < 2) return;
            int n, m;
            if (!int.TryParse(parts[0], out n) || !int.TryParse(parts[1], out m)) return;
            // The grid must already have the same row and column counts; restore never adds or
            // removes rows.
            if (n != g.RowCount || m != g.ColumnCount) return;
            // For a 2 by 3 grid this requires 2 + 6 = 8 parts; any other count, such as a cell
            // text holding the separator, skips the whole grid.
            if (parts.Length != 2 + n * m) return;
            for (int r = 0; r < n; r++)
                for (int cc = 0; cc < m; cc++)
                {
                    DataGridViewCell cell = g.Rows[r].Cells[cc];
                    if (cell.ReadOnly) continue;     // never write into a read-only cell
                    // Row-major offset past the two header parts: row 1, column 2 of a 3-column
                    // grid reads parts[2 + 3 + 2], index 7.
                    string s = parts[2 + r * m + cc];
                    // Restored values are strings regardless of the cell's original value type.
                    cell.Value = (s.Length == 0) ? (object)null : s;
                }
        }
    }

    #endregion

    #region Material & Material Modifier

    /// <summary>
    /// Number tracks the Materials collection: reading it realigns the cached count with the
    /// collection's current size.
    /// </summary>
    class Material
    {
        private static int _number;
        public static int Numberd;
        public static int Number
        {
            get
            {
                // Reading therefore always reports the collection's Count, even right after a
                // setter call that requested a different number.
                int c = StructuralModelStore.Instance.Model.Materials.Count;
                if (_number != c) _number = c;
                return _number;
            }
            set
            {
                // Negative input is clamped to zero before the collection and capacity helper are
                // touched.
                _number = value < 0 ? 0 : value;
                var coll = StructuralModelStore.Instance.Model.Materials;
                while (coll.Count > _number) coll.RemoveAt(coll.Count);
                if (_number > 0) MaterialStoreAccess.EnsureMaterialCapacity(_number);
            }
        }
        public static int Selected;
    }

    #endregion

    #region Section and Section Modifier

    /// <summary>
    /// Same pattern as Material, over the Sections collection and SectionStoreAccess.
    /// </summary>
    class Section
    {
        private static int _number;
        public static int Numberd;
        public static int Number
        {
            get
            {
                // The getter overwrites the cached value with the Sections count, so the
                // collection is the source of truth when read.
                int c = StructuralModelStore.Instance.Model.Sections.Count;
                if (_number != c) _number = c;
                return _number;
            }
            set
            {
                _number = value < 0 ? 0 : value;
                var coll = StructuralModelStore.Instance.Model.Sections;
                while (coll.Count > _number) coll.RemoveAt(coll.Count);
                if (_number > 0) SectionStoreAccess.EnsureSectionCapacity(_number);
            }
        }
        public static int Selected;
        public static int SelectedToDraw;
        
    }

    #endregion
}
