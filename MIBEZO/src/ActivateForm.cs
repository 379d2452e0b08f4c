/*
 * A Windows Forms dialog that runs a file-based activation exchange. On load it translates
 * captions for language codes 1 and 2 and shows whether License.IsFullVersion is set. Export reads
 * disk and processor identifiers through WMI, combines their lengths and values into one string,
 * encrypts it with MyEncryptor, and writes the name, the email and that ciphertext as three lines
 * to a chosen .Rreg file. Import copies the first three lines of a chosen .Areg file to a path
 * under Myglobals.theApplicationData, asks Myglobals to reload its registration, then shows the
 * new licence state.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Management;
using System.Windows.Forms;
using EncryptDecrypt;

namespace MIBEZO
{
    /// <summary>
    /// Summary description for ActivateForm.
    /// </summary>
    public class ActivateForm : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.TextBox nameTxt;
		private System.Windows.Forms.TextBox emailTxt;
        private System.Windows.Forms.Button button3;
        private System.Windows.Forms.TextBox exportToTxt;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.TextBox importfromTxt;
        private System.Windows.Forms.Button button4;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label7;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.GroupBox groupBox4;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.Label label2;
		/// <summary>
		/// Machine and user values filled by Activatevoid and read by MakeUniqueName and the export
		/// handler; they only hold current data after Activatevoid has run during the same click.
		/// </summary>
		private string HardNumber = "";
		private string ProssNumber = "";
		private string UserName = "";
		private string EmailName="";
		/// <summary>
		/// Lengths of the captured strings; only the disk and processor lengths go into the
		/// encrypted identifier.
		/// </summary>
		private int Hardlength = 0;
		private int Prosslength = 0;
		private int Userlength = 0;
		private int Emaillength=0;
		/// <summary>
		/// Encrypted machine identifier built by MakeUniqueName and written as the third line of
		/// the export file.
		/// </summary>
		private string TheuniqueName = "";
		ArrayList hardDriveDetails = new ArrayList();
        private class HardDrive
        {
            string model = null;
            string type = null;
            string serialNo = null;

            public string Model
            {
                get
                {
                    return model;
                }
                set
                {
                    model = value;
                }
            }

            public string Type
            {
                get
                {
                    return type;
                }
                set
                {
                    type = value;
                }
            }

            public string SerialNo
            {
                get
                {
                    return serialNo;
                }
                set
                {
                    serialNo = value;
                }
            }
        }
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public ActivateForm()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.button1 = new System.Windows.Forms.Button();
            this.nameTxt = new System.Windows.Forms.TextBox();
            this.emailTxt = new System.Windows.Forms.TextBox();
            this.button3 = new System.Windows.Forms.Button();
            this.exportToTxt = new System.Windows.Forms.TextBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.importfromTxt = new System.Windows.Forms.TextBox();
            this.button4 = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.button2 = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(286, 375);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 0;
            this.button1.Text = "Close";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // nameTxt
            // 
            this.nameTxt.Location = new System.Drawing.Point(80, 19);
            this.nameTxt.Name = "nameTxt";
            this.nameTxt.Size = new System.Drawing.Size(276, 20);
            this.nameTxt.TabIndex = 2;
            this.nameTxt.Text = "User";
            // 
            // emailTxt
            // 
            this.emailTxt.Location = new System.Drawing.Point(80, 45);
            this.emailTxt.Name = "emailTxt";
            this.emailTxt.Size = new System.Drawing.Size(276, 20);
            this.emailTxt.TabIndex = 3;
            // 
            // button3
            // 
            this.button3.Location = new System.Drawing.Point(10, 20);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(216, 23);
            this.button3.TabIndex = 6;
            this.button3.Text = "Export To File....";
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new System.EventHandler(this.button3_Click);
            // 
            // exportToTxt
            // 
            this.exportToTxt.Location = new System.Drawing.Point(10, 49);
            this.exportToTxt.Name = "exportToTxt";
            this.exportToTxt.ReadOnly = true;
            this.exportToTxt.Size = new System.Drawing.Size(335, 20);
            this.exportToTxt.TabIndex = 8;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.exportToTxt);
            this.groupBox1.Controls.Add(this.button3);
            this.groupBox1.Location = new System.Drawing.Point(11, 71);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(358, 78);
            this.groupBox1.TabIndex = 9;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Register Data";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.importfromTxt);
            this.groupBox2.Controls.Add(this.button4);
            this.groupBox2.Location = new System.Drawing.Point(11, 150);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(358, 79);
            this.groupBox2.TabIndex = 10;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Activate Data";
            // 
            // importfromTxt
            // 
            this.importfromTxt.Location = new System.Drawing.Point(10, 49);
            this.importfromTxt.Name = "importfromTxt";
            this.importfromTxt.ReadOnly = true;
            this.importfromTxt.Size = new System.Drawing.Size(335, 20);
            this.importfromTxt.TabIndex = 8;
            // 
            // button4
            // 
            this.button4.Location = new System.Drawing.Point(10, 20);
            this.button4.Name = "button4";
            this.button4.Size = new System.Drawing.Size(216, 23);
            this.button4.TabIndex = 6;
            this.button4.Text = "Import Licence From File....";
            this.button4.UseVisualStyleBackColor = true;
            this.button4.Click += new System.EventHandler(this.button4_Click);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(15, 22);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(34, 13);
            this.label4.TabIndex = 13;
            this.label4.Text = "Name";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(15, 48);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(31, 13);
            this.label5.TabIndex = 15;
            this.label5.Text = "Email";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(17, 35);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(37, 13);
            this.label1.TabIndex = 16;
            this.label1.Text = "status";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(-4, 51);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(451, 13);
            this.label7.TabIndex = 24;
            this.label7.Text = "__________________________________________________________________________";
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.label5);
            this.groupBox3.Controls.Add(this.label4);
            this.groupBox3.Controls.Add(this.groupBox2);
            this.groupBox3.Controls.Add(this.groupBox1);
            this.groupBox3.Controls.Add(this.emailTxt);
            this.groupBox3.Controls.Add(this.nameTxt);
            this.groupBox3.Location = new System.Drawing.Point(2, 69);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(376, 241);
            this.groupBox3.TabIndex = 27;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Data";
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.button2);
            this.groupBox4.ForeColor = System.Drawing.Color.Black;
            this.groupBox4.Location = new System.Drawing.Point(2, 316);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(375, 53);
            this.groupBox4.TabIndex = 31;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Important Notes";
            // 
            // button2
            // 
            this.button2.ForeColor = System.Drawing.Color.Black;
            this.button2.Location = new System.Drawing.Point(17, 20);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(109, 23);
            this.button2.TabIndex = 1;
            this.button2.Text = "About";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(-4, 7);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(451, 13);
            this.label2.TabIndex = 17;
            this.label2.Text = "__________________________________________________________________________";
            // 
            // ActivateForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(381, 405);
            this.Controls.Add(this.groupBox4);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.button1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.Name = "ActivateForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Activate";
            this.Load += new System.EventHandler(this.ActivateForm_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox4.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        private void button1_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        private void ActivateForm_Load(object sender, System.EventArgs e)
		{

			// Language code 1 gives Arabic captions and code 2 gives Russian; any other code keeps
			// the English designer text.
			if(Myglobals.TheLanguage==1)
			{
				this.Text = "تفعيل";
				button1.Text = "إدخال";
				groupBox3.Text = "البيانات";
				label4.Text = "الاسم";

				groupBox1.Text = "بيانات التسجيل";
				groupBox2.Text = "بيانات التفعيل";
				
				groupBox4.Text = "ملاحظات هامة";
				button2.Text="حول البرنامج";

				button3.Text = "تصدير إلى ملف ....";
				button4.Text = "استيراد الترخيص من ملف ....";
				
			}
			if(Myglobals.TheLanguage==2)
			{
				this.Text = "Активировать";
				button1.Text = "Войти";
				groupBox3.Text = "Данные";
				label4.Text = "Имя";

				groupBox1.Text = "Регистрация данных";
				groupBox2.Text = "Активировать данные";
				
				groupBox4.Text = "Важные заметки";
				button2.Text="О программе";

				button3.Text = "Экспорт в файл ....";
				button4.Text = "Импортировать лицензию из файла ....";
			}
			// Any exception while reading the licence state is swallowed, which leaves the
			// designer's "status" caption in place.
			try
			{
				if(License.IsFullVersion)
				{
					nameTxt.Text = Myglobals.AMSUserName;
					emailTxt.Text = Myglobals.AMSUserMail;
					label1.Text = "  This product is licensed to: " + Myglobals.AMSUserName;
					if (Myglobals.TheLanguage==1) label1.Text = "هذا المنتج مرخص لـ:" + Myglobals.AMSUserName;
					if (Myglobals.TheLanguage==2) label1.Text = "Этот продукт имеет лицензию на: " + Myglobals.AMSUserName;
				}
				else
				{
					label1.Text = "This product is not activated";
					if(Myglobals.TheLanguage==1) label1.Text = "هذا المنج غير مرخص";
					if (Myglobals.TheLanguage==2) label1.Text = "Этот продукт не активирован";
				}
			}
			catch
			{ }


		}

        private void button3_Click(object sender, System.EventArgs e)
        {
			// Activatevoid must run before MakeUniqueName, because the identifier is built from
			// the serial and length fields it fills.
			Activatevoid();
			MakeUniqueName();
			SaveFileDialog theDialog=new SaveFileDialog();
			theDialog.Filter = "AMS Files (*.Rreg) | *.Rreg";
			theDialog.FilterIndex = 2;
			theDialog.RestoreDirectory = true;
			// The suggested file name is the typed name plus "_REG", e.g. "User" becomes
			// "User_REG".
			theDialog.FileName = UserName + "_REG";
			if(theDialog.ShowDialog()==DialogResult.OK)
			{				
				string result = theDialog.FileName;
				StreamWriter sw= new StreamWriter(result);
				// The export is three lines in a fixed order: name, email, encrypted identifier.
				sw.WriteLine(UserName);			
				sw.WriteLine(EmailName);
				sw.WriteLine(TheuniqueName);
				sw.Close();
				exportToTxt.Text=result;				
			}
			

        }

        private void button4_Click(object sender, System.EventArgs e)
        {
			try
			{
			string line1="";
			string line2="";
			string line3="";
			OpenFileDialog theDialog=new OpenFileDialog();
			theDialog.Filter = "AMS Files (*.Areg) | *.Areg";
			theDialog.FilterIndex = 2;
			theDialog.RestoreDirectory = true;
			if(theDialog.ShowDialog()==DialogResult.OK)
			{
				string result = theDialog.FileName;
				StreamReader Sr= new StreamReader(result);
				// Only the first three lines are kept; if the file is shorter, ReadLine returns
				// null and WriteLine writes an empty line in its place.
				line1=Sr.ReadLine();
				line2=Sr.ReadLine();
				line3=Sr.ReadLine();
				Sr.Close();

				// The target location is derived from the application-data folder plus a fixed
				// licence subpath.
				string myFitPath= Convert.ToString(Directory.GetParent(Myglobals.theApplicationData + "/Property Libraries/User_ACTIVE/"));

				StreamWriter theWriter=new StreamWriter(myFitPath);                                    
				theWriter.WriteLine(line1);
				theWriter.WriteLine(line2);
				theWriter.WriteLine(line3);
				theWriter.Close();

				// Both reloads run after the copy is written and before License.IsFullVersion is
				// read again, so the message reflects the imported lines.
				Myglobals.GetMyregister();
				Myglobals.GetAMSregister();

				importfromTxt.Text=result;
				if(!License.IsFullVersion)
				{ 
					label1.Text = "This product is not activated";
					MessageBox.Show("Not Activated!");
				}
				else
				{
					nameTxt.Text = Myglobals.AMSUserName;
					emailTxt.Text = Myglobals.AMSUserMail;
					label1.Text = "This product is licensed to: " + Myglobals.AMSUserName;
					MessageBox.Show("Activated!");
				}

			}
			}
			catch
			{ UiLang.ShowError(); }
        }
		private void Activatevoid()
		{
			// These defaults are kept when WMI returns no disk or processor instances.
			HardNumber = "asdfghjkl";
			ProssNumber = "zxcvbnm";
			ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive");
			// Each drive overwrites HardNumber, so the last drive enumerated wins; the processor
			// loop instead stops after the first instance.
			foreach (ManagementObject queryObj in searcher.Get())
			{
				HardNumber = (queryObj["SerialNumber"].ToString());                   
			}
			ManagementClass mangnmt = new ManagementClass("win32_processor");
			ManagementObjectCollection mcol = mangnmt.GetInstances();
			foreach (ManagementObject ob in mcol)
			{
				ProssNumber = (ob.Properties["processorID"].Value.ToString());
				break;
			} 
			UserName = nameTxt.Text;
			EmailName = emailTxt.Text;
			Hardlength = HardNumber.Length; Prosslength = ProssNumber.Length;Userlength = UserName.Length;Emaillength = EmailName.Length;	 
		}
		private void MakeUniqueName()
		{
			// The plaintext is the salt, the disk and processor lengths separated by "#", then
			// both raw identifiers; a 10-character serial and a 16-character processor ID give the
			// salt, then "#10#16#", then those 26 characters.
			string A = "SALT_PLACEHOLDER";
			string B = A+"#"+Hardlength+"#"+Prosslength+"#";
			B += HardNumber+ProssNumber;
			string Key = "ENCRYPTION_KEY_PLACEHOLDER";
			// The key is fixed, so the same hardware always encrypts to the same identifier.
			MyEncryptor Encrypt = new EncryptDecrypt.MyEncryptor(Key);
			TheuniqueName=Encrypt.Encrypt(B);
		}

		private  void button2_Click(object sender, System.EventArgs e)
		{
			// Shown modally; the activation form waits until About is closed.
			AboutForm aboutForm = new AboutForm();
			aboutForm.ShowDialog();
		}
	}
}
