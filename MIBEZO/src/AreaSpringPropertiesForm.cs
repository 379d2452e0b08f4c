/*
 * Lists the model's area spring properties and lets the user add, copy, modify or delete them
 * before committing the changes. On load, the count held in AreaSpring.Number is synced with the
 * model store, and each stored spring is copied into the form's 1-based parallel arrays. Delete
 * edits only those arrays and the list box. OK writes the arrays back into the store through
 * SpringStoreAccess. The add, copy and modify buttons pass their intent to AreaSpringsDataForm
 * through the shared AreaSpring.Selected and Myglobals.EditOrNew values.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    public class AreaSpringPropertiesForm : Form
    {
        /// <summary>
        /// Count of entries held in the working arrays below, which is what OK writes back.
        /// </summary>
        public int Number;
        /// <summary>
        /// Parallel arrays indexed from 1 to match spring numbers. Slot 0 is left unused, so slots
        /// 1..99 are available.
        /// </summary>
        public string[] theName = new string[100];
        public double[] Translation1 = new double[100];
        public double[] Translation2 = new double[100];
        public double[] Translation3 = new double[100];
        private IContainer components;
        private Button button8;
        private Button button7;
        private Button button4;
        private Button button5;
        private Button button3;
        private Button button2;
        public ListBox listBox1;

        public AreaSpringPropertiesForm()
        {
            InitializeComponent();
        }

        private void AreaSpringPropertiesForm_Load(object sender, EventArgs e)
        {
            if (Myglobals.TheLanguage == 1)
            {
                Text = "خصائص النوابض المساحية";
                button5.Text = "إدخال";
                button4.Text = "إلغاء";
                button7.Text = "إضافة خاصية جديدة";
                button8.Text = "إضافة نسخة من الخاصية";
                button2.Text = "تعديل/إظهار الخاصية";
                button3.Text = "حذف الخاصية";
            }
            // The store's collection count is authoritative, so the shared counter is overwritten
            // whenever it disagrees.
            int count = StructuralModelStore.Instance.Model.AreaSprings.Count;
            if (AreaSpring.Number != count)
                AreaSpring.Number = count;
            Number = AreaSpring.Number;
            if (Number > 0)
            {
                for (int i = 1; i <= Number; i++)
                {
                    MIBEZO.Classes.StructuralAreaSpring spring;
                    // Springs that cannot be read are skipped without adding a list entry.
                    if (!SpringStoreAccess.TryGetAreaSpring(i, out spring) || spring == null)
                        continue;
                    // An unnamed spring gets a default such as "ASpr3" for i = 3. This is written
                    // onto the stored object itself, not only into the form's array.
                    if (string.IsNullOrEmpty(spring.Name))
                        spring.Name = "ASpr" + i.ToString();
                    theName[i] = spring.Name;
                    listBox1.Items.Add(theName[i]);
                    Translation1[i] = spring.Translation1;
                    Translation2[i] = spring.Translation2;
                    Translation3[i] = spring.Translation3;
                }
                // If every lookup failed, the count is reset to 0 so that OK and delete treat the
                // list as empty.
                if (listBox1.Items.Count > 0)
                {
                    listBox1.SetSelected(0, true);
                    AreaSpring.Selected = 1;
                }
                else
                {
                    Number = 0;
                    AreaSpring.Number = 0;
                    AreaSpring.Selected = 0;
                }
            }

            // While analysis mode is active, the buttons that add, copy, delete or commit are
            // disabled. Modify/show and Cancel stay available for viewing.
            if (Myglobals.IfAnalysis == 1)
            {
                button7.Enabled = false;
                button8.Enabled = false;
                button3.Enabled = false;
                button5.Enabled = false;
            }
        }

        private void button5_Click(object sender, EventArgs e)
        {
            // Only entries 1..Number are written back. EnsureAreaSpring supplies the store object
            // for each index before its fields are overwritten from the arrays.
            AreaSpring.Number = Number;
            for (int i = 1; i <= Number; i++)
            {
                MIBEZO.Classes.StructuralAreaSpring spring = SpringStoreAccess.EnsureAreaSpring(i);
                spring.Name = theName[i];
                spring.Translation1 = Translation1[i];
                spring.Translation2 = Translation2[i];
                spring.Translation3 = Translation3[i];
            }
            Close();
        }

        private void button7_Click(object sender, EventArgs e)
        {
            // EditOrNew 1 means a new property. Selected 0 tells the data form that there is no
            // source entry.
            Myglobals.EditOrNew = 1;
            AreaSpring.Selected = 0;
            new AreaSpringsDataForm().ShowDialog();
        }

        private void button8_Click(object sender, EventArgs e)
        {
            // The list index is 0-based, so 1 is added to get the spring number. EditOrNew 3 asks
            // the data form to copy that spring.
            AreaSpring.Selected = listBox1.SelectedIndex + 1;
            Myglobals.EditOrNew = 3;
            new AreaSpringsDataForm().ShowDialog();
        }

        private void button2_Click(object sender, EventArgs e)
        {
            // EditOrNew 2 opens the selected spring for modification or viewing.
            AreaSpring.Selected = listBox1.SelectedIndex + 1;
            Myglobals.EditOrNew = 2;
            new AreaSpringsDataForm().ShowDialog();
        }

        /// <summary>
        /// Clamps the requested 1-based index into the list's range before opening the data form.
        /// With 3 items, 0 becomes 1 and 5 becomes 3. Does nothing when the list is empty.
        /// </summary>
        public void SelectAndShowProperties(int oneBasedIndex)
        {
            if (listBox1.Items.Count < 1)
                return;
            int selectedIndex = oneBasedIndex;
            if (selectedIndex < 1)
                selectedIndex = 1;
            if (selectedIndex > listBox1.Items.Count)
                selectedIndex = listBox1.Items.Count;

            listBox1.SetSelected(selectedIndex - 1, true);
            AreaSpring.Selected = selectedIndex;
            Myglobals.EditOrNew = 2;

            using (AreaSpringsDataForm propertyForm = new AreaSpringsDataForm())
            {
                propertyForm.ShowDialog(this);
            }
        }

        private void button3_Click(object sender, EventArgs e)
        {
            // Deletion needs at least one entry and a selected list row.
            if (Number < 1 || listBox1.SelectedIndex < 0)
                return;
            int index = listBox1.SelectedIndex + 1;
            Number--;
            // Each later entry shifts down one slot. With Number 3 and row 0 selected, index is 1
            // and Number becomes 2, so slot 1 takes slot 2 and slot 2 takes slot 3.
            for (int i = index; i <= Number; i++)
            {
                theName[i] = theName[i + 1];
                Translation1[i] = Translation1[i + 1];
                Translation2[i] = Translation2[i + 1];
                Translation3[i] = Translation3[i + 1];
            }
            // The 0-based position of the removed row is kept, so the item that moves into that
            // row becomes selected. Nothing is selected when the last row was removed.
            AreaSpring.Selected = listBox1.SelectedIndex;
            listBox1.Items.RemoveAt(listBox1.SelectedIndex);
            if (AreaSpring.Selected < listBox1.Items.Count && AreaSpring.Selected >= 0)
                listBox1.SetSelected(AreaSpring.Selected, true);
        }

        private void button4_Click(object sender, EventArgs e)
        {
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            button8 = new Button();
            button7 = new Button();
            button4 = new Button();
            button5 = new Button();
            button3 = new Button();
            button2 = new Button();
            listBox1 = new ListBox();
            SuspendLayout();

            button8.Location = new Point(200, 38);
            button8.Name = "button8";
            button8.Size = new Size(168, 23);
            button8.TabIndex = 153;
            button8.Text = "Add Copy of Property";
            button8.UseVisualStyleBackColor = true;
            button8.Click += new EventHandler(button8_Click);

            button7.Location = new Point(200, 12);
            button7.Name = "button7";
            button7.Size = new Size(168, 23);
            button7.TabIndex = 152;
            button7.Text = "Add New Property";
            button7.UseVisualStyleBackColor = true;
            button7.Click += new EventHandler(button7_Click);

            button4.Location = new Point(296, 326);
            button4.Name = "button4";
            button4.Size = new Size(72, 23);
            button4.TabIndex = 151;
            button4.Text = "Cancel";
            button4.UseVisualStyleBackColor = true;
            button4.Click += new EventHandler(button4_Click);

            button5.Location = new Point(200, 326);
            button5.Name = "button5";
            button5.Size = new Size(72, 23);
            button5.TabIndex = 150;
            button5.Text = "Ok";
            button5.UseVisualStyleBackColor = true;
            button5.Click += new EventHandler(button5_Click);

            button3.Location = new Point(200, 114);
            button3.Name = "button3";
            button3.Size = new Size(168, 23);
            button3.TabIndex = 149;
            button3.Text = "Delete Properties";
            button3.UseVisualStyleBackColor = true;
            button3.Click += new EventHandler(button3_Click);

            button2.Location = new Point(200, 67);
            button2.Name = "button2";
            button2.Size = new Size(168, 23);
            button2.TabIndex = 148;
            button2.Text = "Modify/Show Property";
            button2.UseVisualStyleBackColor = true;
            button2.Click += new EventHandler(button2_Click);

            listBox1.FormattingEnabled = true;
            listBox1.Location = new Point(12, 12);
            listBox1.Name = "listBox1";
            listBox1.Size = new Size(166, 303);
            listBox1.TabIndex = 147;

            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(377, 361);
            Controls.Add(button8);
            Controls.Add(button7);
            Controls.Add(button4);
            Controls.Add(button5);
            Controls.Add(button3);
            Controls.Add(button2);
            Controls.Add(listBox1);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "AreaSpringPropertiesForm";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Area Spring Properties";
            Load += new EventHandler(AreaSpringPropertiesForm_Load);
            ResumeLayout(false);
        }
    }
}
