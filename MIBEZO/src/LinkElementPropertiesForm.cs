/*
 * Edits one stored link element: which link property it uses and its local axis rotation angle in
 * degrees. The constructor lays out the controls, sets captions for the current language, then
 * fills the property list and the angle box from the element store. OK runs TryApply, which parses
 * and checks the angle, writes both values back to the stored element, flags the model and file as
 * changed, then rebuilds temp files and redraws the views. Only a true result closes the dialog
 * with OK. While an analysis is flagged, OK is disabled and TryApply refuses as well.
 */
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>Properties for one assigned link element: property and local axis angle.</summary>
    public class LinkElementPropertiesForm : Form
    {
        /// <summary>
        /// Key of the element in LinkElementStoreAccess; it is looked up once on load and again on
        /// apply.
        /// </summary>
        private readonly int _linkIndex;
        private readonly ComboBox _property = new ComboBox();
        private readonly TextBox _angle = new TextBox();
        private readonly Label _propertyLabel = new Label(), _angleLabel = new Label(), _unit = new Label();
        private readonly Button _ok = new Button(), _cancel = new Button();

        public LinkElementPropertiesForm(int linkIndex)
        {
            _linkIndex = linkIndex;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(420, 148);
            Font = new Font("Segoe UI", 9F);

            _propertyLabel.SetBounds(16, 20, 140, 20);
            _property.SetBounds(168, 17, 220, 24);
            _property.DropDownStyle = ComboBoxStyle.DropDownList;

            _angleLabel.SetBounds(16, 56, 140, 20);
            _angle.SetBounds(168, 53, 80, 23);
            _unit.SetBounds(256, 56, 40, 20);
            _unit.Text = "deg";

            _ok.SetBounds(220, 100, 80, 28);
            _cancel.SetBounds(312, 100, 80, 28);
            _cancel.DialogResult = DialogResult.Cancel;
            CancelButton = _cancel;
            AcceptButton = _ok;
            // The dialog closes with OK only when TryApply succeeds; after a rejected angle it
            // stays open for correction.
            _ok.Click += delegate { if (TryApply()) { DialogResult = DialogResult.OK; Close(); } };
            _cancel.Click += delegate { Close(); };

            Controls.AddRange(new Control[] { _propertyLabel, _property, _angleLabel, _angle, _unit, _ok, _cancel });
            ApplyLanguage();
            LoadValues();
            if (Myglobals.IfAnalysis == 1)
                _ok.Enabled = false;
        }

        /// <summary>
        /// Chooses captions by Myglobals.TheLanguage: 1 gives Arabic, 2 Russian, any other value
        /// English.
        /// </summary>
        private void ApplyLanguage()
        {
            bool ar = Myglobals.TheLanguage == 1;
            bool ru = Myglobals.TheLanguage == 2;
            Text = ar ? "خصائص اللينك" : ru ? "Свойства Link" : "Link Properties";
            _propertyLabel.Text = ar ? "اسم الخاصية" : ru ? "Имя свойства" : "Property";
            _angleLabel.Text = ar ? "زاوية الدوران" : ru ? "Угол поворота" : "Rotation Angle";
            _ok.Text = ar ? "موافق" : ru ? "ОК" : "OK";
            _cancel.Text = ar ? "إلغاء" : ru ? "Отмена" : "Cancel";
        }

        private void LoadValues()
        {
            LinkStoreAccess.EnsureDefaultLinkProperty();
            _property.Items.Clear();
            int selectedProperty = 1;
            StructuralLinkElement stored;
            if (LinkElementStoreAccess.TryGet(_linkIndex, out stored) && stored != null)
            {
                // Property indices are 1-based, so a stored index below 1 falls back to 1; for
                // example 0 or -2 select the first entry.
                selectedProperty = stored.PropertyIndex < 1 ? 1 : stored.PropertyIndex;
                _angle.Text = stored.LocalAxisAngle.ToString(CultureInfo.CurrentCulture);
            }
            else _angle.Text = "0";

            int selectedIndex = 0;
            // Lists properties 1..LinkProperty.Number in order, so list position p maps to
            // property p+1. A missing or unnamed property shows as "Link" plus its index, e.g.
            // "Link3".
            for (int i = 1; i <= LinkProperty.Number; i++)
            {
                string name = "Link" + i.ToString();
                StructuralLinkProperty property;
                if (LinkStoreAccess.TryGetLinkProperty(i, out property) && property != null && !string.IsNullOrEmpty(property.Name))
                    name = property.Name;
                _property.Items.Add(name);
                // If the stored index is larger than the list, no entry matches and selectedIndex
                // stays 0, so the first property is selected.
                if (i == selectedProperty) selectedIndex = _property.Items.Count - 1;
            }
            if (_property.Items.Count > 0) _property.SelectedIndex = selectedIndex;
        }

        private bool TryApply()
        {
            if (Myglobals.IfAnalysis == 1) return false;
            StructuralLinkElement stored;
            if (!LinkElementStoreAccess.TryGet(_linkIndex, out stored) || stored == null) return false;
            double angle;
            // Tries the current culture first and then the invariant one. Under a comma-decimal
            // culture, "12,5" passes the first attempt and "12.5" passes the second, because
            // NumberStyles.Float does not allow group separators.
            if (!double.TryParse(_angle.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out angle) &&
                !double.TryParse(_angle.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out angle))
            {
                MessageBox.Show(this, Myglobals.TheLanguage == 1 ? "زاوية الدوران ليست رقماً." : Myglobals.TheLanguage == 2 ? "Угол поворота не является числом." : "The rotation angle is not a number.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            // Text such as "NaN" or "Infinity" parses successfully, so non-finite values need this
            // separate rejection.
            if (double.IsNaN(angle) || double.IsInfinity(angle))
            {
                MessageBox.Show(this, Myglobals.TheLanguage == 1 ? "زاوية الدوران ليست رقماً." : Myglobals.TheLanguage == 2 ? "Угол поворота не является числом." : "The rotation angle is not a number.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            // Converts the 0-based list position back to a 1-based property index, so position 2
            // gives property 3. No selection (-1) gives 0, which is raised to 1.
            int selectedProperty = _property.SelectedIndex + 1;
            if (selectedProperty < 1) selectedProperty = 1;
            stored.PropertyIndex = selectedProperty;
            stored.LocalAxisAngle = angle;
            StructuralModelStore.Instance.MarkDirty();
            Myglobals.TheFileIsChanged = 1;
            // Temp-file regeneration and the redraw run in separate try blocks that ignore
            // exceptions. A failure in one does not stop the other, the values are already written
            // by then, and the method still returns true.
            try
            {
                MainForm main = MainForm.TryGetMainForm();
                if (main != null && !main.IsDisposed) main.MakeTempFiles(true);
            }
            catch { }
            try
            {
                DROWcls draw = new DROWcls();
                draw.Render2d(); draw.Render3d(); draw.Renderelev();
            }
            catch { }
            return true;
        }
    }
}
