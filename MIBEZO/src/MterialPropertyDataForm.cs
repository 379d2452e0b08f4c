/*
 * Edits one stored material's display colour, transparency and texture slot in a modal dialog. The
 * constructor reads the material once and keeps working copies in _color, _texture and the
 * transparency box. Only Store writes them back, and it runs only from OK. Cancel closes through
 * the form's CancelButton without touching the material. LoadTexture is the single path that sets
 * the slot and preview: at start-up, from the No texture button, and, being public, from outside
 * while the dialog is open.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// Display data of one material: its colour, transparency and render texture. While the
    /// form is open Myglobals.MaterialFormIsVisible is 1, so the texture library (TexturesForm)
    /// hands the slot chosen there back through LoadTexture. OK writes the values to the
    /// material; Cancel discards them.
    /// </summary>
    public class MterialPropertyDataForm : Form
    {
        /// <summary>
        /// The index is kept rather than the material itself. Store looks the material up again, so
        /// one that can no longer be found by OK is not written.
        /// </summary>
        private readonly int _materialIndex;
        private Color _color;
        private int _texture;

        private readonly Label _nameLabel = new Label();
        private readonly Button _colorButton = new Button();
        private readonly NumericUpDown _transparency = new NumericUpDown();
        private readonly Label _textureLabel = new Label();
        private readonly PictureBox _texturePreview = new PictureBox();
        private readonly Button _textureButton = new Button();
        private readonly Button _noTextureButton = new Button();
        private readonly Button _ok = new Button();
        private readonly Button _cancel = new Button();

        public MterialPropertyDataForm(int materialIndex)
        {
            _materialIndex = materialIndex;
            Name = "MterialPropertyDataForm";
            Text = UiLang.T("Material Display Data", "بيانات عرض المادة", "Отображение материала");
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(360, 300);

            StructuralMaterial m;
            // If the lookup fails or returns null, the dialog shows light grey, no texture, 0%
            // transparency and an empty name, and Store later writes nothing.
            bool found = MaterialStoreAccess.TryGetMaterial(materialIndex, out m) && m != null;
            // Clamping keeps out-of-range channels from making FromArgb throw; for example, 300
            // becomes 255 and -5 becomes 0.
            _color = found ? Color.FromArgb(Clamp(m.ColorR), Clamp(m.ColorG), Clamp(m.ColorB)) : Color.LightGray;
            _texture = found ? m.Texture : 0;

            _nameLabel.AutoSize = true;
            _nameLabel.Location = new Point(12, 12);
            _nameLabel.Text = UiLang.T("Material: ", "المادة: ", "Материал: ") + (found ? m.Name : "");

            Label colorCaption = new Label { AutoSize = true, Location = new Point(12, 44), Text = UiLang.T("Color", "اللون", "Цвет") };
            _colorButton.Location = new Point(130, 40);
            _colorButton.Size = new Size(80, 24);
            _colorButton.BackColor = _color;
            _colorButton.Click += (s, e) => PickColor();

            Label transCaption = new Label { AutoSize = true, Location = new Point(12, 78), Text = UiLang.T("Transparency (%)", "الشفافية (%)", "Прозрачность (%)") };
            _transparency.Location = new Point(130, 75);
            _transparency.Size = new Size(80, 22);
            _transparency.Minimum = 0;
            _transparency.Maximum = 100;
            // The value is clamped first because setting Value outside Minimum..Maximum throws.
            _transparency.Value = found ? Math.Max(0, Math.Min(100, m.Transparency)) : 0;

            Label textureCaption = new Label { AutoSize = true, Location = new Point(12, 112), Text = UiLang.T("Texture", "القوام", "Текстура") };
            _textureLabel.AutoSize = true;
            _textureLabel.Location = new Point(130, 112);
            _texturePreview.Location = new Point(130, 136);
            _texturePreview.Size = new Size(96, 96);
            _texturePreview.BorderStyle = BorderStyle.FixedSingle;
            _texturePreview.SizeMode = PictureBoxSizeMode.Zoom;
            _textureButton.Location = new Point(236, 136);
            _textureButton.Size = new Size(110, 24);
            _textureButton.Text = UiLang.T("Select...", "اختيار...", "Выбрать...");
            // Each click creates a new library dialog, shown modally with this form as owner.
            _textureButton.Click += (s, e) => new TexturesForm().ShowDialog(this);
            _noTextureButton.Location = new Point(236, 166);
            _noTextureButton.Size = new Size(110, 24);
            _noTextureButton.Text = UiLang.T("No texture", "بدون قوام", "Без текстуры");
            _noTextureButton.Click += (s, e) => LoadTexture(0);

            _ok.Text = UiLang.T("OK", "موافق", "ОК");
            _ok.Location = new Point(184, 262);
            // Store runs before Close, so the material is already updated when the caller sees OK.
            _ok.Click += (s, e) => { Store(); DialogResult = DialogResult.OK; Close(); };
            _cancel.Text = UiLang.T("Cancel", "إلغاء", "Отмена");
            _cancel.Location = new Point(270, 262);
            // This button closes the dialog through its DialogResult alone, so Store is never
            // called on Cancel.
            _cancel.DialogResult = DialogResult.Cancel;
            AcceptButton = _ok;
            CancelButton = _cancel;

            Controls.AddRange(new Control[] { _nameLabel, colorCaption, _colorButton, transCaption, _transparency, textureCaption,
                _textureLabel, _texturePreview, _textureButton, _noTextureButton, _ok, _cancel });

            // The flag is set on Shown, not in the constructor, and cleared on FormClosed, so it
            // is 1 only while the dialog is on screen.
            Shown += (s, e) => Myglobals.MaterialFormIsVisible = 1;
            FormClosed += (s, e) => Myglobals.MaterialFormIsVisible = 0;
            // This runs last so the initial slot is range-checked and previewed once all controls
            // exist.
            LoadTexture(_texture);
        }

        /// <summary>
        /// Takes texture slot <paramref name="slot"/> of the texture library for this material (0
        /// means none) and shows its image; a slot whose image file is missing shows no preview.
        /// </summary>
        public void LoadTexture(int slot)
        {
            // Valid slots are 1 to Textures.Number inclusive; anything outside that range becomes
            // 0, meaning no texture.
            if (slot < 0 || slot > Textures.Number) slot = 0;
            _texture = slot;
            // The old image is detached before it is disposed, so the PictureBox never paints a
            // disposed image.
            Image old = _texturePreview.Image;
            _texturePreview.Image = null;
            if (old != null) old.Dispose();
            if (slot == 0)
            {
                _textureLabel.Text = UiLang.T("None", "لا يوجد", "Нет");
                return;
            }
            string file = Textures.Sourced[slot];
            // With no file recorded, the label shows the slot number instead.
            _textureLabel.Text = string.IsNullOrEmpty(file) ? slot.ToString() : Path.GetFileName(file);
            try
            {
                // Any load failure is swallowed, which leaves the preview empty while the label is
                // already set.
                if (!string.IsNullOrEmpty(file) && File.Exists(file))
                {
                    // A copy is shown so the file is not kept locked.
                    using (Image img = Image.FromFile(file))
                        _texturePreview.Image = new Bitmap(img);
                }
            }
            catch
            {
            }
        }

        private void PickColor()
        {
            using (ColorDialog dlg = new ColorDialog { Color = _color, FullOpen = true })
            {
                // Cancelling the colour dialog leaves both the colour and the button unchanged.
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
                _color = dlg.Color;
                _colorButton.BackColor = _color;
            }
        }

        private void Store()
        {
            StructuralMaterial m;
            if (!MaterialStoreAccess.TryGetMaterial(_materialIndex, out m) || m == null) return;
            m.ColorR = _color.R;
            m.ColorG = _color.G;
            m.ColorB = _color.B;
            // DecimalPlaces stays at its default of 0, so this cast loses nothing.
            m.Transparency = (int)_transparency.Value;
            m.Texture = _texture;
            // The file is marked changed on every OK with a found material, even if no value
            // changed.
            Myglobals.TheFileIsChanged = 1;
        }

        private static int Clamp(int v)
        {
            // For example, Clamp(-5) is 0, Clamp(300) is 255, and Clamp(128) stays 128.
            return Math.Max(0, Math.Min(255, v));
        }
    }
}
