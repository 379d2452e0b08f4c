/*
 * Edits the shared texture list kept in the static Textures arrays. On load the committed arrays
 * are copied into the working arrays ending in d, and New, Edit, Delete, the list box and the text
 * boxes change only those copies. Textures.Selected is the shared cursor: a 1-based slot, one
 * above the list box index. LoadTexture reads it to refill the fields and the preview. OK copies
 * the working arrays back, writes them to the texture library file through MakeasDefaults, and may
 * pass the selected slot to the open MterialPropertyDataForm. Cancel only closes the form.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
using System.IO;
using System.Drawing;

namespace MIBEZO
{
	public class TexturesForm : Form
	{
		private Button button1;

		private Button button2;

		private Button button3;

		private PictureBox pictureBox1;

		public ListBox listBox1;

		private Button button4;

		private TextBox textBox1;

		private Label label1;

		private Label label2;

		private TextBox textBox2;

		private Button button5;

		private TextBox textH;

		private TextBox textW;

		private CheckBox checkBox1;

		private Label labelW;

		private Label labelH;

		/// <summary>
		/// Looked up by name among the open forms when this form is created, so it is null if no
		/// form of that name is open at that moment. button1_Click uses it only when
		/// Myglobals.MaterialFormIsVisible is 1.
		/// </summary>
		private Form mterialPropertyDataForm = Application.OpenForms["MterialPropertyDataForm"];

		/// <summary>
		/// Read by LoadTexture, where 1 means the slot being loaded was just added and its
		/// real-world size is taken from the image pixels. LoadTexture resets it to 0.
		/// </summary>
		private int addnew = 0;

		private System.ComponentModel.IContainer components = null;

		public TexturesForm()
		{
			InitializeComponent();
		}

		private void TexturesForm_Load(object sender, EventArgs e)
		{
			// Slots are 1-based, and list index i shows slot i+1. Edits go to these working
			// arrays. Only OK copies them back, so Cancel leaves Textures.Name and the other main
			// arrays unchanged.
			Textures.Numberd = Textures.Number;
			// With no saved textures, nothing is selected and Textures.Selected keeps whatever
			// value it already had.
			if (Textures.Number > 0)
			{
				for (int i = 1; i <= Textures.Number; i++)
				{
					listBox1.Items.Add(Textures.Name[i]);
					Textures.Named[i] = Textures.Name[i];
					Textures.Sourced[i] = Textures.Source[i];
					Textures.Widthd[i] = Textures.Width[i];
					Textures.Heightd[i] = Textures.Height[i];
					Textures.WidthPixd[i] = Textures.WidthPix[i];
					Textures.HeightPixd[i] = Textures.HeightPix[i];
				}
				// The selection handler skips loading when Textures.Selected is already 1, so the
				// load is done explicitly.
				listBox1.SetSelected(0, true);
				Textures.Selected = 1;
                LoadTexture();
			}
			// Languages 1 and 2 replace the English captions set in InitializeComponent. Any other
			// value keeps them.
			if (Myglobals.TheLanguage == 1)
			{
				Text = "القوام";
				button1.Text = "موافق";
				button2.Text = "إلغاء";
				button3.Text = "جديد";
				button4.Text = "حذف";
				button5.Text = "تعديل";
				label1.Text = "الاسم";
				label2.Text = "المصدر";
				checkBox1.Text = "الحفاظ على نسبة الأبعاد";
			}
			if (Myglobals.TheLanguage == 2)
			{
				Text = "Текстуры";
				button1.Text = "ОК";
				button2.Text = "Отмена";
				button3.Text = "Новый";
				button4.Text = "Удалить";
				button5.Text = "Изменить";
				label1.Text = "Имя";
				label2.Text = "Источник";
				checkBox1.Text = "Сохранять пропорции";
			}
		}

		private void button3_Click(object sender, EventArgs e)
		{
			OpenFileDialog openFileDialog = new OpenFileDialog();
			DialogResult dialogResult = openFileDialog.ShowDialog();
			if (dialogResult == DialogResult.OK)
			{
                try
                {
                    string chosenFile = openFileDialog.FileName;
                    // The new entry goes in the slot after the last one. With 3 entries it becomes
                    // slot 4 and list index 3.
                    Textures.Numberd++;
                    Textures.Sourced[Textures.Numberd] = chosenFile;
                    Textures.Named[Textures.Numberd] = Path.GetFileName(chosenFile);
                    listBox1.Items.Add(Textures.Named[Textures.Numberd]);
                    Textures.Selected = Textures.Numberd;
                    // Set before LoadTexture so the new entry's real-world size starts equal to
                    // its pixel size.
                    addnew = 1;
                    LoadTexture();
                    // By now Textures.Selected already equals the new index + 1, so the selection
                    // handler does not load the entry a second time.
                    listBox1.SetSelected(Textures.Numberd - 1, value: true);
                }
                catch
				{
				}
			}
		}

        private void button5_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            DialogResult dialogResult = openFileDialog.ShowDialog();
            if (dialogResult == DialogResult.OK)
            {
                try
                {
                    string fil = openFileDialog.FileName;
                    // addnew stays 0 here, so the entry keeps its real-world size while its pixel
                    // size is reloaded.
                    Textures.Sourced[Textures.Selected] = fil;
                    LoadTexture();
                }
                catch
                {
                }
            }
        }

        private void listBox1_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Skips a reload of the entry already shown and the -1 index seen while items are
			// removed.
			if (listBox1.SelectedIndex >= 0 && Textures.Selected != listBox1.SelectedIndex + 1)
			{
				Textures.Selected = listBox1.SelectedIndex + 1;
				LoadTexture();
			}
		}

		/// <summary>
		/// Shows the slot in Textures.Selected and always clears addnew on exit, even when the
		/// image fails to load. Pixel size is refreshed on every load. The real-world size is
		/// overwritten with the pixel size only for a newly added image.
		/// </summary>
		private void LoadTexture()
		{
			try
			{
				if (Textures.Selected > 0)
				{
					
					string sourcePath = Textures.Sourced[Textures.Selected];
					pictureBox1.SizeMode = PictureBoxSizeMode.CenterImage;
					// Building the bitmap throws for a missing or unreadable file. The catch below
					// then leaves the fields and preview as they were.
					Bitmap bitmap = new Bitmap(sourcePath);
					double pixelWidth = bitmap.Width;
					double pixelHeight = bitmap.Height;
					Textures.WidthPixd[Textures.Selected] = (int)pixelWidth;
					Textures.HeightPixd[Textures.Selected] = (int)pixelHeight;
					if (addnew == 1)
					{
						Textures.Widthd[Textures.Selected] = (int)pixelWidth;
						Textures.Heightd[Textures.Selected] = (int)pixelHeight;
					}
					textBox1.Text = Textures.Named[Textures.Selected];
					textBox2.Text = Textures.Sourced[Textures.Selected];
					textW.Text = Textures.Widthd[Textures.Selected].ToString();
					textH.Text = Textures.Heightd[Textures.Selected].ToString();
					labelW.Text = Textures.WidthPixd[Textures.Selected].ToString();
					labelH.Text = Textures.HeightPixd[Textures.Selected].ToString();
					// Fits the image into the picture box and keeps its shape. For a 500x250 image
					// in the 250x250 box, the ratio is 2 and the preview is 250x125. For a 200x400
					// image, the ratio is 0.5 and the preview is 125x250.
					double aspectRatio = pixelWidth / pixelHeight;
					int width = pictureBox1.Width;
					int height = pictureBox1.Height;
					int previewWidth = width;
					// The cast truncates. A 300x200 image gives ratio 1.5 and a preview height of
					// 250 / 1.5 = 166.
					int previewHeight = (int)(height / aspectRatio);
					if (aspectRatio < 1.0)
					{
						previewHeight = height;
						previewWidth = (int)(width * aspectRatio);
					}
					Bitmap previewBitmap = new Bitmap(bitmap, previewWidth, previewHeight);
					pictureBox1.Image = previewBitmap;
				}
			}
			catch
			{
			}
			addnew = 0;
		}

		private void button1_Click(object sender, EventArgs e)
		{
			// Commits the working count and every working slot. Only this step carries edits made
			// in this dialog into the main arrays.
			Textures.Number = Textures.Numberd;
			for (int i = 1; i <= Textures.Number; i++)
			{
				Textures.Name[i] = Textures.Named[i];
				Textures.Source[i] = Textures.Sourced[i];
				Textures.Width[i] = Textures.Widthd[i];
				Textures.Height[i] = Textures.Heightd[i];
				Textures.WidthPix[i] = Textures.WidthPixd[i];
				Textures.HeightPix[i] = Textures.HeightPixd[i];
			}
            // Saves the working arrays, which now match the committed ones.
            MakeasDefaults();
			// Passes the chosen slot to the open material form, then clears the flag so this
			// happens once per request.
			if (Myglobals.MaterialFormIsVisible == 1)
			{
				((MterialPropertyDataForm)mterialPropertyDataForm).LoadTexture(Textures.Selected);
				Myglobals.MaterialFormIsVisible = 0;
			}
			Close();
		}

		private void button2_Click(object sender, EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Stores the typed width in the selected slot as soon as the text parses. When LoadTexture
		/// sets textW.Text, this also fires and writes back the same value.
		/// </summary>
		private void textW_TextChanged(object sender, EventArgs e)
		{
			double value;
			// Text that does not parse leaves the stored size unchanged.
			if (double.TryParse(textW.Text, out value))
			{
				Textures.Widthd[Textures.Selected] = value;
			}
		}

		/// <summary>
		/// Same as textW_TextChanged, but for the height.
		/// </summary>
		private void textH_TextChanged(object sender, EventArgs e)
		{
			double value;
			if (double.TryParse(textH.Text, out value))
			{
				Textures.Heightd[Textures.Selected] = value;
			}
		}

		/// <summary>
		/// The slot is renamed first. The list row changes only when the selected list index
		/// matches Textures.Selected.
		/// </summary>
		private void textBox1_TextChanged(object sender, EventArgs e)
		{
			Textures.Named[Textures.Selected] = textBox1.Text;
            if (listBox1.SelectedIndex < 0 || listBox1.SelectedIndex + 1 != Textures.Selected) return;
            listBox1.Items[listBox1.SelectedIndex] = textBox1.Text;
		}

        /// <summary>
        /// Entries are shifted down one slot over the removed one. The check on removedSlot means the first
        /// entry can never be deleted. The same list index is reselected unless the last entry was
        /// removed, in which case the entry before it is selected.
        /// </summary>
        private void button4_Click(object sender, EventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, which gives slot 0, and the check
            // below rejects that too.
            int removedSlot = listBox1.SelectedIndex + 1;
            if (removedSlot > 1)
            {
                Textures.Numberd--;
                // With 4 entries and removedSlot 2, Numberd drops to 3, and slots 3 and 4 move
                // into slots 2 and 3.
                for (int i = removedSlot; i <= Textures.Numberd; i++)
                {
                    Textures.Named[i] = Textures.Named[i + 1];
                    Textures.Sourced[i] = Textures.Sourced[i + 1];
                    Textures.Widthd[i] = Textures.Widthd[i + 1];
                    Textures.Heightd[i] = Textures.Heightd[i + 1];
                    Textures.WidthPixd[i] = Textures.WidthPixd[i + 1];
                    Textures.HeightPixd[i] = Textures.HeightPixd[i + 1];
                }
                listBox1.Items.RemoveAt(listBox1.SelectedIndex);
                if (Textures.Selected < listBox1.Items.Count + 1)
                {
                    listBox1.SetSelected(Textures.Selected - 1, value: true);
                }
                if (Textures.Selected == listBox1.Items.Count + 1)
                {
                    listBox1.SetSelected(Textures.Selected - 2, value: true);
                }
                Textures.Selected = listBox1.SelectedIndex + 1;
                // Needed because reselecting the same list index leaves Textures.Selected equal to
                // index + 1. The selection handler then skips loading the entry that moved into
                // that slot.
                LoadTexture();
            }
        }

        private void MakeasDefaults()
		{
			try
			{
				// Because of the trailing slash, GetParent returns the MyTextures path itself, so
				// the list is written to a file at that path. The file holds the count, then six
				// lines per texture in this order.
				string path = Convert.ToString(Directory.GetParent(Myglobals.theApplicationData+"/Property Libraries/MyTextures/"));
				// StreamWriter creates the file or overwrites it. Any failure while writing shows
				// UiLang.ShowError rather than throwing to the OK handler.
				StreamWriter streamWriter = new StreamWriter(path);
				// The count is written first so a reader knows how many six-line groups follow.
				// When OK calls this, it equals Textures.Number.
				streamWriter.WriteLine(Textures.Numberd);
				for (int i = 1; i <= Textures.Numberd; i++)
				{
					streamWriter.WriteLine(Textures.Named[i]);
					streamWriter.WriteLine(Textures.Sourced[i]);
					streamWriter.WriteLine(Textures.Widthd[i]);
					streamWriter.WriteLine(Textures.Heightd[i]);
					streamWriter.WriteLine(Textures.WidthPixd[i]);
					streamWriter.WriteLine(Textures.HeightPixd[i]);
				}
				streamWriter.Close();
			}
			catch
			{
                UiLang.ShowError();
				
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Creates and places the controls and wires their events. The English captions set here
		/// are replaced in TexturesForm_Load for languages 1 and 2.
		/// </summary>
		private void InitializeComponent()
		{
			button1 = new Button();
			button2 = new Button();
			button3 = new Button();
			pictureBox1 = new PictureBox();
			listBox1 = new ListBox();
			button4 = new Button();
			textBox1 = new TextBox();
			label1 = new Label();
			label2 = new Label();
			textBox2 = new TextBox();
			button5 = new Button();
			textH = new TextBox();
			textW = new TextBox();
			checkBox1 = new CheckBox();
			labelW = new Label();
			labelH = new Label();
			((System.ComponentModel.ISupportInitialize)pictureBox1).BeginInit();
			SuspendLayout();
			button1.Location = new Point(9, 365);
			button1.Name = "button1";
			button1.Size = new Size(75, 23);
			button1.TabIndex = 0;
			button1.Text = "Ok";
			button1.UseVisualStyleBackColor = true;
			button1.Click += new EventHandler(button1_Click);
			button2.Location = new Point(90, 365);
			button2.Name = "button2";
			button2.Size = new Size(75, 23);
			button2.TabIndex = 1;
			button2.Text = "Cancel";
			button2.UseVisualStyleBackColor = true;
			button2.Click += new EventHandler(button2_Click);
			button3.Location = new Point(184, 15);
			button3.Name = "button3";
			button3.Size = new Size(59, 23);
			button3.TabIndex = 2;
			button3.Text = "New";
			button3.UseVisualStyleBackColor = true;
			button3.Click += new EventHandler(button3_Click);
			pictureBox1.BorderStyle = BorderStyle.FixedSingle;
			pictureBox1.Location = new Point(300, 30);
			pictureBox1.Name = "pictureBox1";
			pictureBox1.Size = new Size(250, 250);
			pictureBox1.TabIndex = 3;
			pictureBox1.TabStop = false;
			listBox1.FormattingEnabled = true;
			listBox1.Location = new Point(12, 15);
			listBox1.Name = "listBox1";
			listBox1.Size = new Size(166, 290);
			listBox1.TabIndex = 137;
			listBox1.SelectedIndexChanged += new EventHandler(listBox1_SelectedIndexChanged);
			button4.Location = new Point(184, 75);
			button4.Name = "button4";
			button4.Size = new Size(59, 23);
			button4.TabIndex = 138;
			button4.Text = "Delete";
			button4.UseVisualStyleBackColor = true;
			button4.Click += new EventHandler(button4_Click);
			textBox1.Location = new Point(57, 313);
			textBox1.Name = "textBox1";
			textBox1.Size = new Size(493, 20);
			textBox1.TabIndex = 139;
			textBox1.TextChanged += new EventHandler(textBox1_TextChanged);
			label1.AutoSize = true;
			label1.Location = new Point(11, 315);
			label1.Name = "label1";
			label1.Size = new Size(34, 13);
			label1.TabIndex = 140;
			label1.Text = "Name";
			label2.AutoSize = true;
			label2.Location = new Point(11, 342);
			label2.Name = "label2";
			label2.Size = new Size(40, 13);
			label2.TabIndex = 141;
			label2.Text = "Source";
			textBox2.Location = new Point(57, 339);
			textBox2.Name = "textBox2";
			textBox2.ReadOnly = true;
			textBox2.Size = new Size(493, 20);
			textBox2.TabIndex = 142;
			button5.Location = new Point(184, 46);
			button5.Name = "button5";
			button5.Size = new Size(59, 23);
			button5.TabIndex = 143;
			button5.Text = "Edit";
			button5.UseVisualStyleBackColor = true;
			button5.Click += new EventHandler(button5_Click);
			textH.Location = new Point(244, 135);
			textH.Name = "textH";
			textH.Size = new Size(50, 20);
			textH.TabIndex = 144;
			textH.TextChanged += new EventHandler(textH_TextChanged);
			textW.Location = new Point(376, 5);
			textW.Name = "textW";
			textW.Size = new Size(50, 20);
			textW.TabIndex = 145;
			textW.TextChanged += new EventHandler(textW_TextChanged);
			checkBox1.AutoSize = true;
			checkBox1.Location = new Point(300, 286);
			checkBox1.Name = "checkBox1";
			checkBox1.Size = new Size(126, 17);
			checkBox1.TabIndex = 146;
			checkBox1.Text = "Maintain aspect ratio";
			checkBox1.UseVisualStyleBackColor = true;
			labelW.AutoSize = true;
			labelW.Location = new Point(441, 9);
			labelW.Name = "labelW";
			labelW.Size = new Size(35, 13);
			labelW.TabIndex = 147;
			labelW.Text = "label3";
			labelH.AutoSize = true;
			labelH.Location = new Point(244, 163);
			labelH.Name = "labelH";
			labelH.Size = new Size(35, 13);
			labelH.TabIndex = 148;
			labelH.Text = "label4";
			AutoScaleDimensions = new SizeF(6f, 13f);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(563, 399);
			Controls.Add(labelH);
			Controls.Add(labelW);
			Controls.Add(checkBox1);
			Controls.Add(textW);
			Controls.Add(textH);
			Controls.Add(button5);
			Controls.Add(textBox2);
			Controls.Add(label2);
			Controls.Add(label1);
			Controls.Add(textBox1);
			Controls.Add(button4);
			Controls.Add(listBox1);
			Controls.Add(pictureBox1);
			Controls.Add(button3);
			Controls.Add(button2);
			Controls.Add(button1);
			FormBorderStyle = FormBorderStyle.FixedToolWindow;
			MaximizeBox = false;
			Name = "TexturesForm";
			StartPosition = FormStartPosition.CenterScreen;
			Text = "Textures";
			Load += new EventHandler(TexturesForm_Load);
			((System.ComponentModel.ISupportInitialize)pictureBox1).EndInit();
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
