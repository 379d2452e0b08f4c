/*
 * Shows pushover results as a table and as a force-displacement plot. On load it makes sure the
 * results are loaded and fills the grid with one row per step from the global force, displacement
 * and load-factor arrays. DrawMe then draws the curve into pictureBox1's bitmap and leaves the
 * pixel scale, origin and curve points in fields. Mouse moves over the transparent pictureBox2
 * overlay read those fields to snap a red marker onto the curve, so DrawMe must have run first.
 * Toggling the checkbox redraws the plot with or without the elastic line.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using ETABSv1;



namespace MIBEZO
{
	/// <summary>
	/// Summary description for PushOverForceDisplacementForm.
	/// </summary>
	public class PushOverForceDisplacementForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Size of pictureBox1 captured at load; the overlay bitmap is created at this size so its
		/// pixels line up with the plot.
		/// </summary>
		int picWidth;
		int picHeight;
		/// <summary>
		/// Last mouse position on the overlay; MousetheMove clamps X to the curve's span and
		/// replaces Y with the interpolated curve height.
		/// </summary>
		float TempX;
		float TempY;
		/// <summary>
		/// Pixel position of the data origin (0,0) in the plot bitmap, set by DrawMe.
		/// </summary>
		float startX;
		float startY;
		/// <summary>
		/// Pixels per data unit, chosen so the largest positive displacement and force fill the
		/// plot width and height.
		/// </summary>
		double ZoomX;
		double ZoomY;
		/// <summary>
		/// Number of steps drawn; Px and Py hold one more entry than this because index 0 is the
		/// origin.
		/// </summary>
		int points;
		float[] Px;
		float[] Py;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.DataGridView MSFlex1;
		private System.Windows.Forms.DataGridViewTextBoxColumn Column2;
		private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
		private System.Windows.Forms.DataGridViewTextBoxColumn ColumnLambda;
		private System.Windows.Forms.DataGridViewTextBoxColumn Column1;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.CheckBox checkBox1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.PictureBox pictureBox2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.PictureBox pictureBox3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label labelPerfSummary;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public PushOverForceDisplacementForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}


		private void button1_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Fonts and the overlay are set up before the results are checked, so the form is fully
		/// laid out even when it closes straight away.
		/// </summary>
		private void PushOverForceDisplacementForm_Load(object sender, System.EventArgs e)
		{
			System.Drawing.Font TheFont=new System.Drawing.Font ("Tahoma", Myglobals.TheFontSize, FontStyle.Regular, GraphicsUnit.Pixel);
            label1.Font=TheFont;
			label2.Font=TheFont;
			label3.Font = TheFont;
			label4.Font = TheFont;
			foreach (DataGridViewColumn col in MSFlex1.Columns)
				col.DefaultCellStyle.Font = TheFont;
			MSFlex1.ColumnHeadersDefaultCellStyle.Font = TheFont;


			picWidth=pictureBox1.Width;
			picHeight=pictureBox1.Height;

			// Making pictureBox2 a child of pictureBox1 lets its Transparent background show the
			// plot beneath; its location is reset to 0,0 because a child's coordinates are
			// relative to its parent.
			pictureBox1.Controls.Add(pictureBox2);
			pictureBox2.Location=new System.Drawing.Point(0,0);
			pictureBox2.BackColor = Color.Transparent;

			// When results cannot be loaded the form closes before any drawing, so DrawMe never
			// runs on missing arrays.
			if (!AnalysisModel.EnsurePushOverResultsLoaded())
			{
				Close();
				return;
			}

			// Row count is at least one, capped by the force and displacement lengths; e.g.
			// Steps=20 with 15 forces gives 15 rows. The load-factor array does not limit it, and
			// any missing value shows as 0.
			int loadedSteps = System.Math.Max(1, PushOver.Steps);
			if (Globals.ForcePush != null)
				loadedSteps = System.Math.Min(loadedSteps, Globals.ForcePush.Length);
			if (Globals.DispalcementPush != null)
				loadedSteps = System.Math.Min(loadedSteps, Globals.DispalcementPush.Length);
			MSFlex1.RowCount = loadedSteps;

			for (int i=0;i<MSFlex1.RowCount;i++)
			{
				MSFlex1.Rows[i].Cells[0].Value= i+1;
				double force = Globals.ForcePush != null && i < Globals.ForcePush.Length
					? Globals.ForcePush[i] : 0.0;
				double disp = Globals.DispalcementPush != null && i < Globals.DispalcementPush.Length
					? Globals.DispalcementPush[i] : 0.0;
				double lambda = Globals.LoadFactorPush != null && i < Globals.LoadFactorPush.Length
					? Globals.LoadFactorPush[i] : 0.0;
				// Force and load factor keep 6 decimals, displacement 2.
				MSFlex1.Rows[i].Cells[1].Value = Math.Round(force, 6);
				MSFlex1.Rows[i].Cells[2].Value = Math.Round(lambda, 6);
				MSFlex1.Rows[i].Cells[3].Value = Math.Round(disp, 2);
			}

			DrawMe();

			// Languages 1 and 2 relabel every caption; language 0 only changes the force label and
			// grid headers, and the other captions keep their designer text.
			if (Myglobals.TheLanguage==1)
			{
				this.Text = "قوة-إزاحة الدفع التدريجي";
				button1.Text="إغلاق";
				button2.Text="نسخ";
				checkBox1.Text="الخط المرن";
				label1.Text="قص القاعدة";
				label2.Text="الإزاحة (مم)";
				label4.Text = "مقياس";
				dataGridViewTextBoxColumn1.HeaderText = "قص القاعدة";
				ColumnLambda.HeaderText = "λ";
				Column1.HeaderText="الإزاحة";

			}
			if (Myglobals.TheLanguage==2)
			{
				this.Text="Сила-перемещение PushOver";
				button1.Text="Закрыть";
				button2.Text="Копировать";
				checkBox1.Text="Упругая линия";
				label1.Text="Базовый сдвиг";
				label2.Text="Перемещение (мм)";
				label4.Text = "Масштаб";
				dataGridViewTextBoxColumn1.HeaderText = "Vbase";
				ColumnLambda.HeaderText = "λ";
				Column1.HeaderText="Перемещение";
			}
			if (Myglobals.TheLanguage==0)
			{
				label1.Text="Base Shear";
				dataGridViewTextBoxColumn1.HeaderText = "Vbase";
				ColumnLambda.HeaderText = "λ";
			}

			// With no stored summary a hint is shown instead, in Arabic for language 1 and in
			// English for every other language.
			labelPerfSummary.Text = string.IsNullOrEmpty(Globals.PushPerfSummary)
				? (Myglobals.TheLanguage == 1
					? "نقطة الأداء: شغّل التحليل النمطي للحصول على Te، واضبط Target Sa."
					: "Performance point: run modal analysis for Te; set Target Sa.")
				: Globals.PushPerfSummary;
		}

		/// <summary>
		/// Builds a new bitmap on every call so each redraw starts blank. The plot area is the
		/// picture less 50 px each way, with the origin 30 px from the left and 25 px from the
		/// bottom.
		/// </summary>
		private void DrawMe()
		{
			int width  = pictureBox1.Width;
			int height = pictureBox1.Height;

			Bitmap   bmp = new Bitmap(width, height);
			if (pictureBox1.Image!=null) pictureBox1.Image=null;
			pictureBox1.Image=bmp;
			Graphics  g_C=Graphics.FromImage(pictureBox1.Image);
			g_C.TextRenderingHint=System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;

			Pen p = new Pen(Color.Red, 1);
			Pen pblack = new Pen(Color.Black, 1);
			Pen pBlue = new Pen(Color.Blue, 1);
			Pen pGrid = new Pen(Color.LightGray, 1);
			Font TheFont=new System.Drawing.Font ("Tahoma", Myglobals.TheFontSize, FontStyle.Regular, GraphicsUnit.Pixel);
			System.Drawing.SolidBrush blackBrush = new System.Drawing.SolidBrush(System.Drawing.Color.Black);
			float graphButtonWidth = pictureBox1.Width;
			float graphButtonHeight = pictureBox1.Height;
			float graphWidth = graphButtonWidth - 50;
			float graphHeight = graphButtonHeight - 50;

			// Both arrays are read only up to the smaller of PushOver.Steps and their own lengths.
			points = System.Math.Min(PushOver.Steps, System.Math.Min(Globals.DispalcementPush.Length, Globals.ForcePush.Length));
			// Both maxima start at 0, so only positive values set the scale; e.g. a 277 px plot
			// width and a largest displacement of 55.4 give ZoomX = 5.
			double maxx=0;
			double maxy=0;
			//find max displacement and max force
			for (int i=0;i<points;i++)
			{
				double dd=Globals.DispalcementPush[i];
				double tv=Globals.ForcePush[i];
				if (dd>maxx) { maxx=dd; }
				if (tv>maxy) { maxy=tv; }
			}
			startX=30;startY=graphButtonHeight-25;
			ZoomX=graphWidth/maxx;
			ZoomY=graphHeight/maxy;

			int extraspaceX; float x1;float y1;float x2;float y2;
			double minY;double minX;double maxX;double maxY;double devX;double devY;int signX;int zoomx;
			double actualMaxX;double actualMinX;double actualMaxY;double actualMinY;double range;
		
			extraspaceX=5;
			x1=0;y1=0;x2=0;y2=0;

			// The opposite sentinels make the first step replace both bounds; these signed
			// extremes drive the tick layout, not the scale.
			minY=100000000;minX=100000000;
			maxX=-100000000;maxY=-100000000;
			for (int i=0;i<points;i++)
			{
				if (minX>Globals.DispalcementPush[i]) minX=Globals.DispalcementPush[i];
				if (minY>Globals.ForcePush[i]) minY=Globals.ForcePush[i];
				if (maxX<Globals.DispalcementPush[i]) maxX=Globals.DispalcementPush[i];
				if (maxY<Globals.ForcePush[i]) maxY=Globals.ForcePush[i];
			}

			// Tick spacing: take the first power of ten above the larger absolute extreme and
			// split it into 10 steps. The dominant side is rounded up to the first whole step that
			// reaches it, then the other side uses the same step. E.g. maxX = 55.4, minX = 0 gives
			// 100 and steps of 10, so maxX becomes 60 and minX stays 0.
			zoomx=10;
			devX=maxX/zoomx;
			devY=maxY/zoomx;
			signX=0;
			actualMaxX=System.Math.Abs(minX);
			if (actualMaxX<System.Math.Abs(maxX))
			{
				actualMaxX=System.Math.Abs(maxX);
				signX=1;
			}
			for (int TTT=1;TTT<20;TTT++)
			{
				if (actualMaxX/System.Math.Pow(10,TTT)<1)
				{
					if (signX==1)
					{
						actualMaxX=System.Math.Pow(10,TTT); 
						devX=actualMaxX/zoomx;
						for (int i=1;i<=zoomx;i++)
						{
							if (i*devX>=System.Math.Abs(maxX))
							{
								if (maxX!=0)
								{
									int sign=(int) (maxX/System.Math.Abs(maxX));
									maxX=i*devX;
									devX=maxX/i;
									maxX=sign*maxX;
								}
								break;
							}
						}
						for (int i=1;i<=zoomx;i++)
						{
							if (i*devX>=System.Math.Abs(minX))
							{
								if (minX!=0)
								{
									int sign=(int) (minX/System.Math.Abs(minX));
									minX=i*devX;
									minX=sign*minX;
								}
								break;
							}
						}
					}
					// signX 0 means the negative extreme is at least as large, so minX is rounded
					// first and sets the step.
					if (signX==0)
					{
						actualMaxX=System.Math.Pow(10,TTT);
						devX=actualMaxX/zoomx;
						for (int i=1;i<=zoomx;i++)
						{
							if (i*devX>=System.Math.Abs(minX))
							{
								if (minX!=0)
								{
									int sign=(int) (minX/System.Math.Abs(minX));
									minX=i*devX;
									devX=minX/i;
									minX=sign*minX;
								}
								break;
							}
						}
						for (int i=1;i<=zoomx;i++)
						{
							if (i*devX>=System.Math.Abs(maxX))
							{
								if (maxX!=0)
								{
									int sign=(int) (maxX/System.Math.Abs(maxX));
									maxX=i*devX;
									maxX=sign*maxX;
								}
								break;
							}
						}
					}
					break;
				}
			}

			// Same procedure for the force axis; signX is reset because it is reused as the
			// dominance flag.
			signX=0;
			actualMaxY=System.Math.Abs(minY);
			if (actualMaxY<System.Math.Abs(maxY))
			{
				actualMaxY=System.Math.Abs(maxY);
				signX=1;
			}
			for (int TTT=1;TTT<20;TTT++)
			{
				if (actualMaxY/System.Math.Pow(10,TTT)<1)
				{
					if (signX==1)
					{
						actualMaxY=System.Math.Pow(10,TTT); 
						devY=actualMaxY/zoomx;
						for (int i=1;i<=zoomx;i++)
						{
							if (i*devY>=System.Math.Abs(maxY))
							{
								if (maxY!=0)
								{
									int sign=(int) (maxY/System.Math.Abs(maxY));
									maxY=i*devY;
									devY=maxY/i;
									maxY=sign*maxY;
								}
								break;
							}
						}
						for (int i=1;i<=zoomx;i++)
						{
							if (i*devY>=System.Math.Abs(minY))
							{
								if (minY!=0)
								{
									int sign=(int) (minY/System.Math.Abs(minY));
									minY=i*devY;
									minY=sign*minY;
								}
								break;
							}
						}
					}
					if (signX==0)
					{
						actualMaxY=System.Math.Pow(10,TTT);
						devY=actualMaxY/zoomx;
						for (int i=1;i<=zoomx;i++)
						{
							if (i*devY>=System.Math.Abs(minY))
							{
								if (minY!=0)
								{
									int sign=(int) (minY/System.Math.Abs(minY));
									minY=i*devY;
									devY=minY/i;
									minY=sign*minY;
								}
								break;
							}
						}
						for (int i=1;i<=zoomx;i++)
						{
							if (i*devY>=System.Math.Abs(maxY))
							{
								if (maxY!=0)
								{
									int sign=(int) (maxY/System.Math.Abs(maxY));
									maxY=i*devY;
									maxY=sign*maxY;
								}
								break;
							}
						}
					}
					break;
				}
			}

			range=maxX-minX;
			double TheRange2=maxY-minY;


			int dashLength=extraspaceX;   

			// Axes along the bottom and left edges of the plot area, each with a "0" label centred
			// on the origin.
			g_C.DrawLine(pblack,startX, startY, startX+graphWidth,startY);
			g_C.DrawLine(pblack,startX, startY, startX, startY-graphHeight);
	
			x1=startX-dashLength;
			y1=startY;
			string Vout="0";
			System.Drawing.Size TheStrSize=System.Windows.Forms.TextRenderer.MeasureText(Vout, TheFont);
			float SSizeX=TheStrSize.Width/2;
			float SSizeY=TheStrSize.Height/2;
			g_C.DrawString("0",TheFont,blackBrush,x1-2*SSizeX-dashLength,y1-SSizeY);
			x1=startX;
			y1=startY+dashLength;
			g_C.DrawString("0",TheFont,blackBrush,x1-SSizeX,y1+dashLength);

			// Count of whole steps up to the rounded positive extreme, e.g. 60/10 = 6 gridlines at
			// 10…60. Each gets a grey line and a label centred below the axis.
			zoomx=(int)System.Math.Abs(maxX/devX);
			for (int i=1;i<=zoomx;i++)
			{
				double mark=(maxX/zoomx)*i;
				x1=(float)(startX+mark*ZoomX);
				y1=startY+dashLength;
				x2=x1;
				y2=startY-graphHeight;
				g_C.DrawLine(pGrid,x1, y1, x2, y2);
				string Vout5=mark.ToString();
				System.Drawing.Size Vout5Size=System.Windows.Forms.TextRenderer.MeasureText(Vout5, TheFont);
				float Vout5SizeX=Vout5Size.Width/2;
				float Vout5SizeY=Vout5Size.Height/2;
				g_C.DrawString(mark.ToString(),TheFont,blackBrush,x1-Vout5SizeX,y1+dashLength);
			}
			// Negative displacement ticks: the marks are negative, so the lines fall left of the
			// origin.
			zoomx=(int)System.Math.Abs(minX/devX);
			for (int i=1;i<=zoomx;i++)
			{
				double mark=(minX/zoomx)*i;
				x1=(float)(startX+mark*ZoomX);
				y1=startY+dashLength;
				x2=x1;
				y2=startY-graphHeight;
				g_C.DrawLine(pGrid,x1, y1, x2, y2);
				string Vout5=mark.ToString();
				System.Drawing.Size Vout5Size=System.Windows.Forms.TextRenderer.MeasureText(Vout5, TheFont);
				float Vout5SizeX=Vout5Size.Width/2;
				float Vout5SizeY=Vout5Size.Height/2;
				g_C.DrawString(mark.ToString(),TheFont,blackBrush,x1-Vout5SizeX,y1+dashLength);
			}
						
			// Force ticks span the full plot width, with labels right-aligned just left of the
			// axis.
			zoomx=(int)System.Math.Abs(maxY/devY);
			for (int i=1;i<=zoomx;i++)
			{
				double mark=(maxY/zoomx)*i;
				x1=startX-dashLength;
				y1=(float)(startY-mark*ZoomY);
				x2=startX+graphWidth;
				y2=y1;
				g_C.DrawLine(pGrid,x1, y1, x2, y2);
				string Vout5=mark.ToString();
				System.Drawing.Size Vout5Size=System.Windows.Forms.TextRenderer.MeasureText(Vout5, TheFont);
				float Vout5SizeX=Vout5Size.Width;
				float Vout5SizeY=Vout5Size.Height/2;
				g_C.DrawString(mark.ToString(),TheFont,blackBrush,x1-Vout5SizeX-dashLength,y1-Vout5SizeY);
			}
			zoomx=(int)System.Math.Abs(minY/devY);
			for (int i=1;i<=zoomx;i++)
			{
				double mark=(minY/zoomx)*i;
				x1=startX-dashLength;
				y1=(float)(startY-mark*ZoomY);
				x2=startX+graphWidth;
				y2=y1;
				g_C.DrawLine(pGrid,x1, y1, x2, y2);
				string Vout5=mark.ToString();
				System.Drawing.Size Vout5Size=System.Windows.Forms.TextRenderer.MeasureText(Vout5, TheFont);
				float Vout5SizeX=Vout5Size.Width;
				float Vout5SizeY=Vout5Size.Height/2;
				g_C.DrawString(mark.ToString(),TheFont,blackBrush,x1-Vout5SizeX-dashLength,y1-Vout5SizeY);
			}


			// Top and right edges close the frame.
			g_C.DrawLine(pblack,startX, startY-graphHeight, startX+graphWidth,startY-graphHeight);
			g_C.DrawLine(pblack,startX+graphWidth, startY, startX+graphWidth,startY-graphHeight);

			// Index 0 is the origin, so segment i runs from step i-1 (or the origin) to step i,
			// and the curve always starts at (0,0).
			Px=new float[points+1];
			Py=new float[points+1];

			Px[0]=startX;Py[0]=startY;

			// The red elastic line is drawn first from Px/Py. The loop below then overwrites them
			// with the real curve, so mouse tracking always follows the pushover curve.
			if (checkBox1.Checked)
			{
				for (int i=0;i<points;i++)
				{
					double tForce=Globals.ForcePush[i];
					double tDisp;
					// Every force is scaled by the initial flexibility, giving a straight line
					// through the origin and the first step's force and displacement.
					if (i==0) tDisp=tForce*Globals.DispalcementPush[0]/Globals.ForcePush[0]; 
					else tDisp=tForce*Globals.DispalcementPush[0]/Globals.ForcePush[0];
					Px[i+1]=startX+(float)(tDisp*ZoomX);
					Py[i+1]=startY-(float)(tForce*ZoomY);
				}
				for (int i=0;i<points;i++) g_C.DrawLine(p, Px[i], Py[i], Px[i+1], Py[i+1]);
			}

			// The measured curve, drawn in blue over the grid and any elastic line.
			for (int i=0;i<points;i++)
			{
				double tDisp=Globals.DispalcementPush[i];
				double tForce=Globals.ForcePush[i];
				Px[i+1]=startX+(float)(tDisp*ZoomX);
				Py[i+1]=startY-(float)(tForce*ZoomY);
			}

			for (int i=0;i<points;i++) 
				g_C.DrawLine(pBlue, Px[i], Py[i], Px[i+1], Py[i+1]);

			// The performance point is marked with a green circle, cross and "PP" label. A dashed
			// vertical line marks the target displacement, but only when it is positive.
			if (Globals.PushPerfOk && ZoomX > 0 && ZoomY > 0)
			{
				float px = startX + (float)(Globals.PushPerfDispMm * ZoomX);
				float py = startY - (float)(Globals.PushPerfForce * ZoomY);
				Pen perfPen = new Pen(Color.ForestGreen, 2);
				g_C.DrawEllipse(perfPen, px - 5, py - 5, 10, 10);
				g_C.DrawLine(perfPen, px - 8, py, px + 8, py);
				g_C.DrawLine(perfPen, px, py - 8, px, py + 8);
				g_C.DrawString("PP", TheFont, new SolidBrush(Color.ForestGreen), px + 6, py - 12);
				if (Globals.PushTargetDispMm > 0)
				{
					float sx = startX + (float)(Globals.PushTargetDispMm * ZoomX);
					Pen targetPen = new Pen(Color.ForestGreen, 1);
					targetPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
					g_C.DrawLine(targetPen, sx, startY, sx, startY - graphHeight);
				}
			}

		}

		/// <summary>
		/// Clamps TempX to the horizontal span of all curve points, origin included. It takes the
		/// first segment whose x-range contains TempX and interpolates linearly. E.g. a segment
		/// from (30,405) to (80,305) with TempX 55 gives TempY = 405 + (-100/50)·25 = 355. Segments
		/// running leftward never match, so if none matches TempY keeps the raw mouse Y.
		/// </summary>
		private void MousetheMove()
		{

			float minX=1000000;
			float maxX=-1000000;
			for (int i=0;i<=points;i++)
			{
				if (Px[i]<minX) minX=Px[i];
				if (Px[i]>maxX) maxX=Px[i];
			}

			if (TempX<minX) TempX=minX;
			if (TempX>maxX) TempX=maxX;
			for (int i=0;i<points;i++)
			{
				if (Px[i]<=TempX & Px[i+1]>=TempX)
				{
					TempY=Py[i]+((Py[i+1]-Py[i])/(Px[i+1]-Px[i]))*(TempX-Px[i]);
					break;
				}
			}

			// Pixels are mapped back to data units through the same origin and scale, rounded to 2
			// decimals for displacement and 3 for force.
			double xshow=System.Math.Round((TempX-startX)/ZoomX,2);
			double yshow=System.Math.Round((startY-TempY)/ZoomY,3);

			label3.Text="( "+xshow.ToString()+", "+yshow.ToString()+" )";

			// The overlay gets a fresh bitmap on each move and the old one is disposed, so only
			// one 8 px red dot is ever shown.
			Bitmap   bmp = new Bitmap(picWidth,picHeight);
			if (pictureBox2.Image!=null) { pictureBox2.Image.Dispose(); pictureBox2.Image=null; }
			pictureBox2.Image=bmp;
			Graphics g_C=Graphics.FromImage(pictureBox2.Image);
			SolidBrush redBrush = new SolidBrush(Color.Red);
			float tickLength=8;
			g_C.FillEllipse(redBrush,TempX-tickLength/2,TempY-tickLength/2,tickLength,tickLength);


		}

		/// <summary>
		/// Copying is blocked unless the licence allows export. Otherwise the grid's selected cells
		/// go to the clipboard, and the true argument keeps them there after the application exits.
		/// </summary>
		private void button2_Click(object sender, System.EventArgs e)
		{
			if (!License.CanSaveOrExport())
			{
				License.ShowExportBlocked(this);
				return;
			}

			DataObject d=MSFlex1.GetClipboardContent();
			Clipboard.SetDataObject(d,true);

		}

		/// <summary>
		/// Redraws the whole plot so the elastic line appears or disappears; Px/Py end up holding
		/// the real curve either way.
		/// </summary>
		private void checkBox1_CheckedChanged(object sender, System.EventArgs e)
		{
			DrawMe();
		}

		/// <summary>
		/// Overlay coordinates equal plot-bitmap coordinates because pictureBox2 sits at 0,0 inside
		/// pictureBox1.
		/// </summary>
		private void pictureBox2_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			TempX=e.X;
			TempY=e.Y;
			MousetheMove();
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle5 = new System.Windows.Forms.DataGridViewCellStyle();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.button1 = new System.Windows.Forms.Button();
			this.MSFlex1 = new System.Windows.Forms.DataGridView();
			this.Column2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.ColumnLambda = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.Column1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.button2 = new System.Windows.Forms.Button();
			this.checkBox1 = new System.Windows.Forms.CheckBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.pictureBox2 = new System.Windows.Forms.PictureBox();
			this.label3 = new System.Windows.Forms.Label();
			this.pictureBox3 = new System.Windows.Forms.PictureBox();
			this.label4 = new System.Windows.Forms.Label();
			this.labelPerfSummary = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.MSFlex1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).BeginInit();
			this.SuspendLayout();
			// 
			// pictureBox1
			// 
			this.pictureBox1.BackColor = System.Drawing.Color.White;
			this.pictureBox1.Location = new System.Drawing.Point(51, 32);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(327, 430);
			this.pictureBox1.TabIndex = 0;
			this.pictureBox1.TabStop = false;
			// 
			// button1
			// 
			this.button1.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.button1.Location = new System.Drawing.Point(640, 545);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(75, 26);
			this.button1.TabIndex = 1;
			this.button1.Text = "Close";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// MSFlex1
			// 
			this.MSFlex1.AllowUserToResizeColumns = false;
			this.MSFlex1.AllowUserToResizeRows = false;
			dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
			dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
			dataGridViewCellStyle1.Font = new System.Drawing.Font("Tahoma", 8F);
			dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
			dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
			this.MSFlex1.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
			this.MSFlex1.ColumnHeadersHeight = 37;
			this.MSFlex1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
			this.MSFlex1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Column2,
            this.dataGridViewTextBoxColumn1,
            this.ColumnLambda,
            this.Column1});
			this.MSFlex1.Location = new System.Drawing.Point(395, 53);
			this.MSFlex1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.MSFlex1.Name = "MSFlex1";
			dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
			dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Control;
			dataGridViewCellStyle2.Font = new System.Drawing.Font("Tahoma", 8F);
			dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.WindowText;
			dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
			this.MSFlex1.RowHeadersDefaultCellStyle = dataGridViewCellStyle2;
			this.MSFlex1.RowHeadersVisible = false;
			this.MSFlex1.RowHeadersWidth = 30;
			this.MSFlex1.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
			dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
			this.MSFlex1.RowsDefaultCellStyle = dataGridViewCellStyle3;
			this.MSFlex1.Size = new System.Drawing.Size(320, 441);
			this.MSFlex1.TabIndex = 82;
			// 
			// Column2
			// 
			this.Column2.HeaderText = "";
			this.Column2.Name = "Column2";
			this.Column2.Width = 30;
			// 
			// dataGridViewTextBoxColumn1
			// 
			dataGridViewCellStyle4.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
			this.dataGridViewTextBoxColumn1.DefaultCellStyle = dataGridViewCellStyle4;
			this.dataGridViewTextBoxColumn1.HeaderText = "Vbase";
			this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
			this.dataGridViewTextBoxColumn1.ReadOnly = true;
			this.dataGridViewTextBoxColumn1.Resizable = System.Windows.Forms.DataGridViewTriState.False;
			this.dataGridViewTextBoxColumn1.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			this.dataGridViewTextBoxColumn1.Width = 75;
			// 
			// ColumnLambda
			// 
			this.ColumnLambda.DefaultCellStyle = dataGridViewCellStyle4;
			this.ColumnLambda.HeaderText = "λ";
			this.ColumnLambda.Name = "ColumnLambda";
			this.ColumnLambda.ReadOnly = true;
			this.ColumnLambda.Resizable = System.Windows.Forms.DataGridViewTriState.False;
			this.ColumnLambda.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			this.ColumnLambda.Width = 55;
			// 
			// Column1
			// 
			dataGridViewCellStyle5.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
			this.Column1.DefaultCellStyle = dataGridViewCellStyle5;
			this.Column1.HeaderText = "Displacement";
			this.Column1.Name = "Column1";
			this.Column1.ReadOnly = true;
			this.Column1.Resizable = System.Windows.Forms.DataGridViewTriState.False;
			this.Column1.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			this.Column1.Width = 85;
			// 
			// button2
			// 
			this.button2.Location = new System.Drawing.Point(640, 22);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(42, 23);
			this.button2.TabIndex = 83;
			this.button2.Text = "Copy";
			this.button2.UseVisualStyleBackColor = true;
			this.button2.Click += new System.EventHandler(this.button2_Click);
			// 
			// checkBox1
			// 
			this.checkBox1.AutoSize = true;
			this.checkBox1.Location = new System.Drawing.Point(395, 12);
			this.checkBox1.Name = "checkBox1";
			this.checkBox1.Size = new System.Drawing.Size(78, 17);
			this.checkBox1.TabIndex = 84;
			this.checkBox1.Text = "Elastic Line";
			this.checkBox1.UseVisualStyleBackColor = true;
			this.checkBox1.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.BackColor = System.Drawing.Color.White;
			this.label1.Location = new System.Drawing.Point(12, 32);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(34, 13);
			this.label1.TabIndex = 85;
			this.label1.Text = "Force";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.BackColor = System.Drawing.Color.White;
			this.label2.Location = new System.Drawing.Point(175, 465);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(97, 13);
			this.label2.TabIndex = 86;
			this.label2.Text = "Displacement (mm)";
			// 
			// pictureBox2
			// 
			this.pictureBox2.BackColor = System.Drawing.Color.White;
			this.pictureBox2.Location = new System.Drawing.Point(51, 32);
			this.pictureBox2.Name = "pictureBox2";
			this.pictureBox2.Size = new System.Drawing.Size(327, 430);
			this.pictureBox2.TabIndex = 87;
			this.pictureBox2.TabStop = false;
			this.pictureBox2.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pictureBox2_MouseMove);
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(10, 468);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(35, 13);
			this.label3.TabIndex = 88;
			this.label3.Text = "-------";
			// 
			// pictureBox3
			// 
			this.pictureBox3.BackColor = System.Drawing.Color.White;
			this.pictureBox3.Location = new System.Drawing.Point(5, 5);
			this.pictureBox3.Name = "pictureBox3";
			this.pictureBox3.Size = new System.Drawing.Size(384, 489);
			this.pictureBox3.TabIndex = 89;
			this.pictureBox3.TabStop = false;
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.BackColor = System.Drawing.Color.White;
			this.label4.Location = new System.Drawing.Point(12, 48);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(38, 13);
			this.label4.TabIndex = 90;
			this.label4.Text = "Scaled";
			// 
			// labelPerfSummary
			// 
			this.labelPerfSummary.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right);
			this.labelPerfSummary.AutoSize = true;
			this.labelPerfSummary.Location = new System.Drawing.Point(12, 510);
			this.labelPerfSummary.MaximumSize = new System.Drawing.Size(610, 40);
			this.labelPerfSummary.Name = "labelPerfSummary";
			this.labelPerfSummary.Size = new System.Drawing.Size(100, 13);
			this.labelPerfSummary.TabIndex = 91;
			this.labelPerfSummary.Text = "ASCE 41 / PP";
			// 
			// PushOverForceDisplacementForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(730, 585);
			this.Controls.Add(this.labelPerfSummary);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.checkBox1);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.MSFlex1);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.pictureBox2);
			this.Controls.Add(this.pictureBox1);
			this.Controls.Add(this.pictureBox3);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.Name = "PushOverForceDisplacementForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "PushOver Force-Displacement";
			this.Load += new System.EventHandler(this.PushOverForceDisplacementForm_Load);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.MSFlex1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
