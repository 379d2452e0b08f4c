/*
 * Rebuilds one flanged wall section from the dialog fields. It reads the outline values, clamps
 * both flange offsets, fills a new FlangedWallsG with twelve outline corners and three cover sets,
 * and then either rebuilds the wall's reinforcement or removes it. Rebuilding takes the old stem,
 * left-flange and right-flange groups out of the shared group and bar arrays, renumbers every
 * index that pointed past them, and appends three new groups with ties, hooks, edge bars and
 * corner bars in the last three slots. Finally it rotates the wall, its groups and bars about the
 * wall centre, stores the wall and redraws.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace MIBEZO
{
    public partial class SectionBarsFPropertyForm2D: Form
    {
        /// <summary>
        /// Order matters throughout. Every field is parsed before a shared array changes, and the
        /// groups are removed and rebuilt in the order stem, left, right. The counts k and l are
        /// published to Myglobals, and only then does rotation read them. The text conversions
        /// after the validation loops only read fields those loops already parsed, so a field added
        /// later needs an entry there to keep that guarantee.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            DROWcls g98;
            // Every Convert call below throws on empty or non-numeric text, and nothing here
            // catches it, so one bad field aborts the whole click before anything is stored.
            float Scale = (float)Convert.ToDouble(ScaleTxt.Text);
            // RotationAngle is in degrees: the rotation step multiplies it by π/180, and the bend
            // start directions add it directly. Exactly 0 skips the whole rotation block, so the
            // outline and bars keep the coordinates built below.
            double RotationAngle = Convert.ToDouble(RotationTxt.Text);
            // Number of decimals used when rounding bar and group coordinates (4 places).
            int r1 = 4;
            int SelectedFlangedWallShape;
            // Slot of this wall in F.FlangedWallShapeG. The rebuild path removes that entry,
            // renumbers what followed it and reassigns this local to m. By the end it is the slot
            // the new wall is written to and the value every rebuilt group is linked by.
            SelectedFlangedWallShape = F.SelectedFlangedWallShape;            
            // Indices of the wall's three bar groups. SelectedStemBar is only tested for zero,
            // which marks a wall that has no groups yet. SelectedRecBar is the stem group that
            // gets removed, LDBar the left flange group and RDBar the right flange group. Each is
            // moved down as earlier groups are taken out, so it keeps naming the same group.
            int SelectedStemBar, LDBar, RDBar, SelectedRecBar;
            SelectedStemBar = F.SelectedRecBar;
            LDBar = F.SelectedRecBar2;
            RDBar = F.SelectedRecBar3;
            SelectedRecBar = F.SelectedRecBar1;
            // Local copies of the shared counts: j bounds the RecShapeG loops, k the bars in BarG,
            // l the groups in MultiLineBarsG, m the FlangedWallShapeG entries and n the TeeShapeG
            // entries. Only k and l are changed here, and they are written back to Myglobals after
            // each stage. j, m and n just bound the renumbering loops.
            int j = Myglobals.RecShapeNumber;
            int k = Myglobals.BarsNumber;
            int l = Myglobals.RecBarsNumber;
            int m = Myglobals.FlangedWallShapeNumber;
            int n = Myglobals.TeeShapeNumber;
            
            // Outline inputs, named by how they are used below: a and b are the wall centre and g
            // the overall length along x. a1 is the stem thickness, b1 and h1 are the left and
            // right flange widths, g1 and a2 are the left and right flange lengths along x, and b2
            // and g2 are the flange offsets in y.
            double a, b, g;
            double a1, b1, g1, h1;
            double a2, b2, g2;
            double yy, zz, zz1, ED1CoverRLFW, ED2CoverRLFW;
            double ED3CoverRLFW, ED4CoverRLFW;
            double ED1LCoverRFW, ED2LCoverRFW, ED3LCoverRFW, ED4LCoverRFW, ED1RCoverRFW, ED2RCoverRFW, ED3RCoverRFW, ED4RCoverRFW;
            double[] x1 = new double[12 + 1];
            double[] y1 = new double[12 + 1];
            // These conversions run before the validation loops further down, so a bad outline
            // value also throws before anything shared is changed.
            a = Convert.ToDouble(textBox1.Text);
            b = Convert.ToDouble(textBox2.Text);
            g = Convert.ToDouble(textBox3.Text);
            a1 = Convert.ToDouble(textBox4.Text);
            b1 = Convert.ToDouble(textBox5.Text);
            g1 = Convert.ToDouble(textBox6.Text);
            h1 = Convert.ToDouble(textBox8.Text);
            a2 = Convert.ToDouble(textBox9.Text);
            b2 = Convert.ToDouble(textBox7.Text);
            g2 = Convert.ToDouble(textBox10.Text);
            // Four covers per part: textBox47 to textBox50 go to the stem, textBox63, 57, 51 and
            // 21 to the left flange, and textBox92, 86, 80 and 74 to the right flange. Like the
            // outline reads, a bad value here throws before the bar and group arrays are touched.
            ED1CoverRLFW = Convert.ToDouble(textBox47.Text);
            ED2CoverRLFW = Convert.ToDouble(textBox48.Text);
            ED3CoverRLFW = Convert.ToDouble(textBox49.Text);
            ED4CoverRLFW = Convert.ToDouble(textBox50.Text);
            ED1LCoverRFW = Convert.ToDouble(textBox63.Text);
            ED2LCoverRFW = Convert.ToDouble(textBox57.Text);
            ED3LCoverRFW = Convert.ToDouble(textBox51.Text);
            ED4LCoverRFW = Convert.ToDouble(textBox21.Text);
            ED1RCoverRFW = Convert.ToDouble(textBox92.Text);
            ED2RCoverRFW = Convert.ToDouble(textBox86.Text);
            ED3RCoverRFW = Convert.ToDouble(textBox80.Text);
            ED4RCoverRFW = Convert.ToDouble(textBox74.Text);
            // Limit the left flange offset to half the amount the flange is wider than the stem,
            // and keep its sign. Example: b1 = 60, a1 = 20 gives a limit of 20, so b2 = -35
            // becomes -20. A zero offset skips this block, which also avoids dividing by zero for
            // the sign.
            if (b2 != 0)
            {
                // This limit is where a flange edge lines up with a stem face. With b1 = 60, a1 =
                // 20 and b2 at the limit of 20, the flange bottom is b - 30 + 20 = b - 10, the
                // same as the stem bottom b - a1/2. So the flange still spans the whole stem
                // thickness.
                double LeftMaxEccen = (b1 - a1) / 2;
                // b2 / |b2| is exactly +1 or -1 here, because zero was excluded above.
                int LeftEccenSign = Convert.ToInt32(b2 / System.Math.Abs(b2));
                // The cap uses the absolute limit, so a flange narrower than the stem still gets a
                // positive cap: b1 = 10 and a1 = 20 give a limit of -5 and a cap of 5. The sign of
                // b2 is reapplied on the next line.
                if (System.Math.Abs(b2) > System.Math.Abs(LeftMaxEccen)) b2 = System.Math.Abs(LeftMaxEccen);
                b2 = LeftEccenSign * System.Math.Abs(b2);
            }
            // Same limit for the right flange, using its width h1. Example: h1 = 40, a1 = 20 gives
            // a limit of 10, so g2 = 15 becomes 10.
            if (g2 != 0)
            {
                // The same rule on the right: h1 = 40, a1 = 20 and g2 = 10 put the right flange
                // between b - 10 and b + 30, with its bottom level with the stem bottom.
                double RightMaxEccen = (h1 - a1) / 2;
                int RightEccenSign = Convert.ToInt32(g2 / System.Math.Abs(g2));
                if (System.Math.Abs(g2) > System.Math.Abs(RightMaxEccen)) g2 = System.Math.Abs(RightMaxEccen);
                g2 = RightEccenSign * System.Math.Abs(g2);
            }

            // A new wall object is built on every click from the dialog fields alone, so nothing
            // from the previously stored wall carries over. It replaces that entry at the end of
            // the method.
            FlangedWallsG TEE = new FlangedWallsG();
            int xxx = 0;
            int yyy = 0;
            int zzz = 0;
            // The shape keeps the three check boxes as 0/1 integers rather than booleans.
            if (checkBox1.Checked) xxx = 1;
            if (checkBox2.Checked) yyy = 1;
            if (checkBox3.Checked) zzz = 1;
            // The three flags are only stored. The reinforcement below is built for the stem and
            // both flanges whatever they hold.
            TEE.StemSurrounded = xxx;
            TEE.LeftFlangSurrounded = yyy;
            TEE.RightFlangSurrounded = zzz;            
            TEE.CenterX = a;
            TEE.CenterY = b;
            TEE.Length = g;
            TEE.StemWidth = a1;
            TEE.LeftFlangWidth = b1;
            TEE.LeftFlangLength = g1;
            TEE.RightFlangWidth = h1;
            TEE.RightFlangLength = a2;
            TEE.LeftFlangEccen = b2;           
            TEE.RightFlangEccen = g2;
           
            // The twelve outline corners go clockwise from the outer top of the left flange (1),
            // across the stem top (3, 4), round the right flange (5 to 8), along the stem bottom
            // (9, 10) and round the left flange (11, 12). Slot 0 is unused. The bar placement
            // below depends on this numbering.
            TEE.Selected = 0;            
            // Example: a = 0, g = 300, g1 = 50, a2 = 40 gives x = -150, -100, 110 and 150 for the
            // left end, the left flange inner face, the right flange inner face and the right end.
            TEE.PointXReal[1] = a - g / 2;
            // Points 2 and 3 share x at the left flange's inner face, as do 4 and 5, 8 and 9, and
            // 10 and 11 at the other flange faces, so every outline edge is horizontal or
            // vertical.
            TEE.PointXReal[2] = a - g / 2 + g1;
            TEE.PointXReal[3] = a - g / 2 + g1;
            TEE.PointXReal[4] = a + g / 2 - a2;
            TEE.PointXReal[5] = a + g / 2 - a2;
            TEE.PointXReal[6] = a + g / 2;
            TEE.PointXReal[7] = a + g / 2;
            TEE.PointXReal[8] = a + g / 2 - a2;
            TEE.PointXReal[9] = a + g / 2 - a2;
            TEE.PointXReal[10] = a - g / 2 + g1;
            TEE.PointXReal[11] = a - g / 2 + g1;
            TEE.PointXReal[12] = a - g / 2;
            // The flange offsets b2 and g2 shift a whole flange up or down. The stem edges (3, 4,
            // 9, 10) are always centred on b.
            TEE.PointYReal[1] = b + b1 / 2 + b2;
            TEE.PointYReal[2] = b + b1 / 2 + b2;
            // With b = 0, a1 = 20, b1 = 60 and b2 = 20, points 1 and 2 sit at y = 50, points 3 and
            // 4 at 10, and points 9 to 12 all at -10. So the left flange's bottom meets the stem's
            // bottom face.
            TEE.PointYReal[3] = b + a1 / 2;
            TEE.PointYReal[4] = b + a1 / 2;
            // The right flange uses h1 and g2 the same way: with b = 0, h1 = 40 and g2 = 10,
            // points 5 and 6 are at y = 30 and points 7 and 8 at -10.
            TEE.PointYReal[5] = b + h1 / 2 + g2;
            TEE.PointYReal[6] = b + h1 / 2 + g2;
            TEE.PointYReal[7] = b - h1 / 2 + g2;
            TEE.PointYReal[8] = b - h1 / 2 + g2;
            TEE.PointYReal[9] = b - a1 / 2;
            TEE.PointYReal[10] = b - a1 / 2;
            TEE.PointYReal[11] = b - b1 / 2 + b2;
            TEE.PointYReal[12] = b - b1 / 2 + b2;
            // Cover numbering, as the width, height and centre formulas use it: 1 is the top face,
            // 2 the right face, 3 the bottom face and 4 the left face. The same numbering holds
            // for the L and R sets of the left and right flanges.
            TEE.ED1CoverR = ED1CoverRLFW;
            TEE.ED2CoverR = ED2CoverRLFW;
            TEE.ED3CoverR = ED3CoverRLFW;
            TEE.ED4CoverR = ED4CoverRLFW;
            TEE.ED1LCoverR = ED1LCoverRFW;
            TEE.ED2LCoverR = ED2LCoverRFW;
            TEE.ED3LCoverR = ED3LCoverRFW;
            TEE.ED4LCoverR = ED4LCoverRFW;
            TEE.ED1RCoverR = ED1RCoverRFW;
            TEE.ED2RCoverR = ED2RCoverRFW;
            TEE.ED3RCoverR = ED3RCoverRFW;
            TEE.ED4RCoverR = ED4RCoverRFW;
            // Scratch values shared by all three group builds, and several change meaning along
            // the way. dsa holds the end hook angle until the edge loops reuse it as a span, and
            // dxR holds the end hook length until it becomes a bar diameter, so neither keeps its
            // meaning across those steps.
            double xa, ya, wa,cwa;
            double TIEDR;
            int TheEDnumber;
            double dl, dsa, ds, dxR;
            float Rangle, Rangle1;
            float xfR, yfR;
            double x1R, x2R, y1R, la1, xeR, yeR;
            MultiLineBarsG MLBB = new MultiLineBarsG();
            // Index 1 means "with reinforcement". Any other index goes to the removal branch.
            if (comboBox1.SelectedIndex == 1)
            {
                // Read every group field once before any array is changed, so a bad value stops
                // the click while the section data is still untouched.
                foreach (TextBox tb in new TextBox[] { textBox19, textBox11, textBox12, textBox13, textBox14, textBox31, textBox30, textBox36, textBox35, textBox41, textBox40, textBox46, textBox45, textBox100, textBox101, textBox102, textBox103,
                    textBox15, textBox20, textBox18, textBox16, textBox17, textBox68, textBox67, textBox62, textBox61, textBox56, textBox55, textBox26, textBox25, textBox105, textBox104, textBox99, textBox98,
                    textBox69, textBox73, textBox72, textBox70, textBox71, textBox97, textBox96, textBox91, textBox90, textBox85, textBox84, textBox79, textBox78, textBox109, textBox108, textBox107, textBox106 })
                    Convert.ToDouble(tb.Text);
                // Bar counts go through Convert.ToInt32, which rejects text with a fraction such
                // as 2.5. Those fields must hold whole numbers or the click stops here.
                foreach (TextBox tb in new TextBox[] { textBox29, textBox34, textBox39, textBox44, textBox66, textBox60, textBox54, textBox24, textBox95, textBox89, textBox83, textBox77 })
                    Convert.ToInt32(tb.Text);
                // Reset the shared scratch variables, because each group below reuses them.
                xa = 0;
                ya = 0;
                wa = 0;
                TheEDnumber = 0;
                dl = 0;
                dsa = 0;
                ds = 0;
                dxR = 0;
                Rangle = 0;
                Rangle1 = 0;
                xeR = 0;
                yeR = 0;
                xfR = 0;
                yfR = 0;
                x1R = 0;
                x2R = 0;
                y1R = 0;
                la1 = 0;
                MLBB = new MultiLineBarsG();
                // All three flags are fixed at 1, so the stem, left flange and right flange groups
                // are always rebuilt together, in this order. The ApplyedToRecBars values set
                // after the three blocks rely on that order.
                int ok1, ok2, ok3;
                ok1 = 1;
                ok2 = 1;
                ok3 = 1;
                if (ok1 == 1)
                {
                    // A new wall has no groups yet. Append an empty slot and treat it as the
                    // selected group, so the removal steps below can run the same way for a new
                    // wall and for an edited one.
                    if (SelectedStemBar == 0)
                    {
                        l = l + 1;
                        MultiLineBarsG newv = new MultiLineBarsG();
                        F.MultiLineBarsG[l] = newv;
                        SelectedRecBar = l;
                    }
                    //*********************************Removing
                    for (int i11 = 1; i11 <= k; i11++)
                    {
                        // A matching bar is deleted by shifting every later bar down one slot and
                        // reducing k. i11 is stepped back so the bar that moved into this slot is
                        // tested as well. With InREC values 2, 2, 5 and SelectedRecBar 2, two
                        // passes at slot 1 remove both matches and k drops from 3 to 1.
                        if (F.BarG[i11].InREC == SelectedRecBar)
                        {
                            k = k - 1;

                            // Slots past the new k keep their old entries. Every later loop reads
                            // only up to k, so they are ignored and get overwritten as new bars
                            // are appended.
                            for (int j11 = i11; j11 <= k; j11++)
                            {
                                F.BarG[j11] = F.BarG[j11 + 1];
                            }
                            i11 = i11 - 1;
                        }
                    }
                    // Bars of later groups now point one slot too high, because the group is about
                    // to be removed from the array.
                    for (int i11 = 1; i11 <= k; i11++)
                    {
                        if (F.BarG[i11].InREC > SelectedRecBar)
                        {
                            // Removing group 2, for example, turns bars tagged 3 and 5 into 2 and
                            // 4, matching the group shift that follows.
                            F.BarG[i11].InREC = F.BarG[i11].InREC - 1;
                        }
                    }
                    // Remove the group slot itself by shifting the later groups down. l is not
                    // reduced here, because the rebuilt group is written back into slot l further
                    // on.
                    for (int i11 = SelectedRecBar; i11 < l ; i11++)
                    {
                        F.MultiLineBarsG[i11] = F.MultiLineBarsG[i11 + 1];
                    }
                    // The wall's own entry is also taken out of the shape array and re-added at
                    // index m at the end. So an edited wall moves to the last shape slot.
                    for (int i11 = SelectedFlangedWallShape; i11 < m ; i11++)
                    {
                        F.FlangedWallShapeG[i11] = F.FlangedWallShapeG[i11 + 1];
                    }
                    // Groups that point to shapes after the removed one must follow the shift.
                    for (int i11 = 1; i11 <= l-1; i11++)
                    {
                        // Slot l is left out. After the shift it repeats slot l - 1, or it still
                        // holds the group being replaced, and in both cases the rebuilt stem group
                        // is written over it.
                        if (F.MultiLineBarsG[i11].InFlangedWallShape > SelectedFlangedWallShape)
                        {
                            F.MultiLineBarsG[i11].InFlangedWallShape = F.MultiLineBarsG[i11].InFlangedWallShape - 1;
                        }
                    }
                    // Every other shape that refers to group indices above the removed one must be
                    // decreased the same way, or it would point to the wrong group.
                    for (int i11 = 1; i11 <= j; i11++)
                    {
                        if (F.RecShapeG[i11].ApplyedToRecBars > SelectedRecBar)
                        {
                            F.RecShapeG[i11].ApplyedToRecBars = F.RecShapeG[i11].ApplyedToRecBars - 1;
                        }
                    }
                    // A tee shape keeps two group links and both move down together; only the
                    // first link is tested against the removed index.
                    for (int i11 = 1; i11 <= n; i11++)
                    {
                        if (F.TeeShapeG[i11].ApplyedToRecBars[1] > SelectedRecBar)
                        {
                            F.TeeShapeG[i11].ApplyedToRecBars[1] = F.TeeShapeG[i11].ApplyedToRecBars[1] - 1;
                            F.TeeShapeG[i11].ApplyedToRecBars[2] = F.TeeShapeG[i11].ApplyedToRecBars[2] - 1;
                        }
                    }
                    // Slot m is left out for the same reason as slot l above: after the shape
                    // shift it repeats slot m - 1 or still holds this wall's old entry, and the
                    // new wall is written over it. A wall whose stem link is past the removed
                    // group gets all three links decreased.
                    for (int i11 = 1; i11 <= m-1; i11++)
                    {
                        if (F.FlangedWallShapeG[i11].ApplyedToRecBars[1] > SelectedRecBar)
                        {
                            F.FlangedWallShapeG[i11].ApplyedToRecBars[1] = F.FlangedWallShapeG[i11].ApplyedToRecBars[1] - 1;
                            F.FlangedWallShapeG[i11].ApplyedToRecBars[2] = F.FlangedWallShapeG[i11].ApplyedToRecBars[2] - 1;
                            F.FlangedWallShapeG[i11].ApplyedToRecBars[3] = F.FlangedWallShapeG[i11].ApplyedToRecBars[3] - 1;
                        }
                    }
                    // The two flange groups of this wall also move down if they came after the
                    // stem group, so the next two blocks remove the right slots.
                    if (LDBar > SelectedRecBar) LDBar = LDBar - 1;
                    if (RDBar > SelectedRecBar) RDBar = RDBar - 1;
                    // From here on the wall is the last shape (m) and the stem group is the last
                    // group (l).
                    SelectedFlangedWallShape = m;
                    SelectedRecBar = l;
                    MLBB = new MultiLineBarsG();
                    // AnyOneInFlanged records which part of the wall the group belongs to: 1 is
                    // the stem, 2 the left flange, 3 the right flange.
                    MLBB.AnyOneInFlanged = 1;
                    MLBB.StartDIR = 1;
                    MLBB.EndDIR = 1;
                    MLBB.Scale = Scale;
                    MLBB.IsMain = 1;
                    // Every rebuilt group is linked to slot m, where the wall is stored at the
                    // end. The rotation step later finds the wall's groups by this field.
                    MLBB.InFlangedWallShape = SelectedFlangedWallShape;
                    MLBB.InRecShape = 0;
                    // Tie bar diameter for the stem.
                    TIEDR = Convert.ToDouble(textBox19.Text);
                    // The stem group spans the whole wall length, from point 1 to point 6, and the
                    // stem thickness, from point 3 to point 10. The covers and one tie diameter
                    // are taken off, so the rectangle runs along the tie centreline. Example: g =
                    // 300, covers 5 and 5, tie 1 gives a width of 289.
                    MLBB.Width = TEE.PointXReal[6] - TEE.PointXReal[1] - TEE.ED2CoverR - TEE.ED4CoverR - TIEDR;
                    // With a1 = 20, top and bottom covers of 2 and tie 1, the height is 20 - 2 - 2
                    // - 1 = 15. For b = 0 the centre y below is then 10 - 2 - 7.5 - 0.5 = 0,
                    // midway through the stem.
                    MLBB.Height = TEE.PointYReal[3] - TEE.PointYReal[10] - TEE.ED1CoverR - TEE.ED3CoverR - TIEDR;
                    // Centre of that centreline rectangle. Start at the left face, add the cover
                    // and half the tie, then add half the width.
                    xa = TEE.PointXReal[1] + TEE.ED4CoverR + MLBB.Width / 2 + TIEDR / 2;
                    // Continuing the 289 width with a wall from x = -150 and a left cover of 5,
                    // the centre x is -150 + 5 + 144.5 + 0.5 = 0.
                    ya = TEE.PointYReal[3] - TEE.ED1CoverR - MLBB.Height / 2 - TIEDR / 2;
                    // Rounded to r1 = 4 decimals, so 0.123456 is stored as 0.1235. The rectangle
                    // corners below use the unrounded xa and ya.
                    MLBB.CenterX = System.Math.Round(xa, r1);
                    MLBB.CenterY = System.Math.Round(ya, r1);
                    MLBB.TIEDR = TIEDR;
                    
                    // Corner bar diameters a to d belong to corners 1 top-left, 2 top-right, 3
                    // bottom-right and 4 bottom-left, as both the edge spans and the corner bar
                    // positions below use them.
                    MLBB.CORDR[1] = Convert.ToDouble(textBox11.Text); //a corner
                    MLBB.CORDR[2] = Convert.ToDouble(textBox12.Text); //b corner 
                    MLBB.CORDR[3] = Convert.ToDouble(textBox13.Text); //c corner
                    MLBB.CORDR[4] = Convert.ToDouble(textBox14.Text); //d corner                    
                    // Each edge, numbered 1 top, 2 right, 3 bottom and 4 left, gets a bar
                    // diameter, a distance value and a bar count. The placement loops below space
                    // the bars from the count alone; EDDistance is only stored on the group.
                    MLBB.EDDR[1] = Convert.ToDouble(textBox31.Text);
                    MLBB.EDDistance[1] = Convert.ToDouble(textBox30.Text);
                    MLBB.EDBarsNumbers[1] = Convert.ToInt32(textBox29.Text);
                    MLBB.EDDR[2] = Convert.ToDouble(textBox36.Text);
                    MLBB.EDDistance[2] = Convert.ToDouble(textBox35.Text);
                    MLBB.EDBarsNumbers[2] = Convert.ToInt32(textBox34.Text);
                    MLBB.EDDR[3] = Convert.ToDouble(textBox41.Text);
                    MLBB.EDDistance[3] = Convert.ToDouble(textBox40.Text);
                    MLBB.EDBarsNumbers[3] = Convert.ToInt32(textBox39.Text);
                    MLBB.EDDR[4] = Convert.ToDouble(textBox46.Text);
                    MLBB.EDDistance[4] = Convert.ToDouble(textBox45.Text);
                    MLBB.EDBarsNumbers[4] = Convert.ToInt32(textBox44.Text);
                    // zz and yy copy the tie rectangle size; the corner formulas below take half
                    // of each on either side of the centre.
                    zz = MLBB.Width;
                    yy = MLBB.Height;
                    // Bend radius used at every tie corner and hook, set to 1.5 tie diameters.
                    // Each straight tie edge is shortened by this amount at both ends.
                    zz1 = 1.5 * TIEDR;
                    // Point 5 repeats point 1 to close the rectangle: 1 is top-left, 2 top-right,
                    // 3 bottom-right, 4 bottom-left.
                    MLBB.PointNumbers = 5;
                    // With centre (0, 0), width 289 and height 15, the corners are (-144.5, 7.5),
                    // (144.5, 7.5), (144.5, -7.5) and (-144.5, -7.5).
                    MLBB.PointXR[1] = xa - zz / 2;
                    MLBB.PointYR[1] = ya + yy / 2;
                    MLBB.PointXR[2] = xa + zz / 2;
                    MLBB.PointYR[2] = ya + yy / 2;
                    MLBB.PointXR[3] = xa + zz / 2;
                    MLBB.PointYR[3] = ya - yy / 2;
                    MLBB.PointXR[4] = xa - zz / 2;
                    MLBB.PointYR[4] = ya - yy / 2;
                    MLBB.PointXR[5] = MLBB.PointXR[1];
                    MLBB.PointYR[5] = MLBB.PointYR[1];

                    // Straight tie edges are numbered 1 top, 2 right, 3 bottom and 4 left. Each is
                    // held between the ends of the adjacent bends.
                    MLBB.EDX1R[1] = MLBB.PointXR[1] + zz1;
                    MLBB.EDY1R[1] = MLBB.PointYR[1];
                    // Top corners at x = -144.5 and 144.5 with zz1 = 1.5 give a straight top edge
                    // from -143 to 143. The other three edges are trimmed by zz1 at both ends in
                    // the same way.
                    MLBB.EDX2R[1] = MLBB.PointXR[2] - zz1;
                    MLBB.EDY2R[1] = MLBB.PointYR[2];

                    MLBB.EDX1R[2] = MLBB.PointXR[2];
                    MLBB.EDY1R[2] = MLBB.PointYR[2] - zz1;
                    MLBB.EDX2R[2] = MLBB.PointXR[3];
                    MLBB.EDY2R[2] = MLBB.PointYR[3] + zz1;

                    MLBB.EDX1R[3] = MLBB.PointXR[3] - zz1;
                    MLBB.EDY1R[3] = MLBB.PointYR[3];
                    MLBB.EDX2R[3] = MLBB.PointXR[4] + zz1;
                    MLBB.EDY2R[3] = MLBB.PointYR[4];

                    MLBB.EDX1R[4] = MLBB.PointXR[4];
                    MLBB.EDY1R[4] = MLBB.PointYR[4] + zz1;
                    MLBB.EDX2R[4] = MLBB.PointXR[1];
                    MLBB.EDY2R[4] = MLBB.PointYR[1] - zz1;

                    // Bend centres sit inset by zz1 from each rectangle corner. Each one takes its
                    // x from one edge and its y from the next.
                    MLBB.CornerDR[1] = zz1; MLBB.CornerXR[1] = MLBB.EDX1R[1]; MLBB.CornerYR[1] = MLBB.EDY2R[4];
                    // Each bend centre lies zz1 from the end points of both its edges. Corner 1 at
                    // (-144.5, 7.5) with zz1 = 1.5 gives bend centre (-143, 6), next to the top
                    // edge start (-143, 7.5) and the left edge end (-144.5, 6).
                    MLBB.CornerDR[2] = zz1; MLBB.CornerXR[2] = MLBB.EDX2R[1]; MLBB.CornerYR[2] = MLBB.EDY1R[2];
                    MLBB.CornerDR[3] = zz1; MLBB.CornerXR[3] = MLBB.EDX1R[3]; MLBB.CornerYR[3] = MLBB.EDY2R[2];
                    MLBB.CornerDR[4] = zz1; MLBB.CornerXR[4] = MLBB.EDX2R[3]; MLBB.CornerYR[4] = MLBB.EDY1R[4];
                    // The hook angles and lengths are read as doubles but pass through float, so
                    // they carry float precision.
                    dl = (float)Convert.ToDouble(textBox100.Text);    //startangle
                    dsa = (float)Convert.ToDouble(textBox101.Text);   //endangle
                    ds = (float)Convert.ToDouble(textBox102.Text);    //startL
                    dxR = (float)Convert.ToDouble(textBox103.Text);   //endL
                    // The combo index picks the corner (0 to 3) where the tie closes with its two
                    // hooks. That corner's bend becomes the start hook, and bend 5 at the same
                    // centre becomes the end hook.
                    MLBB.AnyPoint = comboBox4.SelectedIndex + 1;
                    // A combo index outside 0 to 3, such as -1 with nothing selected, matches none
                    // of the four branches below. In that case no bend angles and no bend 5 are
                    // set, and AnyPoint becomes 0.
                    MLBB.StartL = System.Math.Round(ds, r1);
                    MLBB.StartAngle = (float)dl;
                    MLBB.EndL = System.Math.Round(dxR, r1);
                    MLBB.EndAngle = (float)dsa;
                    // CornerAngle1 is a bend's start direction and CornerAngle2 its sweep, both in
                    // degrees. Only the chosen corner's sweep is changed, to 180 - start angle.
                    // The other corners keep a 90 degree quarter bend.
                    if (comboBox4.SelectedIndex == 0)
                    {
                        // Closing at corner 1: the usual top-left bend runs from 90 to 180
                        // degrees, but here it sweeps 180 - dl. So dl = 45 gives 90 to 225, and
                        // the tie turns past the left edge direction into the core. Bend 5 starts
                        // at dsa and ends at 180, which is 45 to 180 for dsa = 45.
                        MLBB.CornerDR[5] = zz1; MLBB.CornerXR[5] = MLBB.EDX1R[1]; MLBB.CornerYR[5] = MLBB.EDY2R[4];
                        MLBB.CornerAngle1[1] = 90; MLBB.CornerAngle2[1] = (float)(180 - dl);
                        MLBB.CornerAngle1[2] = 0; MLBB.CornerAngle2[2] = 90;
                        MLBB.CornerAngle1[3] = 270; MLBB.CornerAngle2[3] = 90;
                        MLBB.CornerAngle1[4] = 180; MLBB.CornerAngle2[4] = 90;
                        MLBB.CornerAngle1[5] = (float)dsa; MLBB.CornerAngle2[5] = (float)(180 - dsa);
                        // The chosen bend's start direction, sweep and centre go into Rangle,
                        // Rangle1, xeR and yeR, which the start hook construction below reads.
                        Rangle = MLBB.CornerAngle1[1];
                        Rangle1 = MLBB.CornerAngle2[1];
                        xeR = MLBB.CornerXR[1];
                        yeR = MLBB.CornerYR[1];
                    }
                    if (comboBox4.SelectedIndex == 1)
                    {
                        // Closing at corner 2: bend 2 normally runs 0 to 90 degrees and here
                        // sweeps 180 - dl from 0. Bend 5 starts at 270 + dsa and sweeps 90 - dsa,
                        // so dsa = 45 gives 315 to 360.
                        MLBB.CornerDR[5] = zz1; MLBB.CornerXR[5] = MLBB.EDX2R[1]; MLBB.CornerYR[5] = MLBB.EDY1R[2];
                        MLBB.CornerAngle1[1] = 90; MLBB.CornerAngle2[1] = 90;
                        MLBB.CornerAngle1[2] = 0; MLBB.CornerAngle2[2] = (float)(180 - dl);
                        MLBB.CornerAngle1[3] = 270; MLBB.CornerAngle2[3] = 90;
                        MLBB.CornerAngle1[4] = 180; MLBB.CornerAngle2[4] = 90;
                        MLBB.CornerAngle1[5] = (float)(360 - (90 - dsa)); MLBB.CornerAngle2[5] = (float)(90 - dsa);
                        Rangle = MLBB.CornerAngle1[2];
                        Rangle1 = MLBB.CornerAngle2[2];
                        xeR = MLBB.CornerXR[2];
                        yeR = MLBB.CornerYR[2];
                    }
                    if (comboBox4.SelectedIndex == 2)
                    {
                        // Closing at corner 3: bend 3 normally runs 270 to 360 degrees. Bend 5
                        // starts at 180 + dsa and sweeps 180 - dsa, ending at 360, so dsa = 45
                        // gives 225 to 360.
                        MLBB.CornerDR[5] = zz1; MLBB.CornerXR[5] = MLBB.EDX1R[3]; MLBB.CornerYR[5] = MLBB.EDY2R[2];
                        MLBB.CornerAngle1[1] = 90; MLBB.CornerAngle2[1] = 90;
                        MLBB.CornerAngle1[2] = 0; MLBB.CornerAngle2[2] = 90;
                        MLBB.CornerAngle1[3] = 270; MLBB.CornerAngle2[3] = (float)(180 - dl);
                        MLBB.CornerAngle1[4] = 180; MLBB.CornerAngle2[4] = 90;
                        MLBB.CornerAngle1[5] = (float)(180 + dsa); MLBB.CornerAngle2[5] = (float)(360 - (180 + dsa));
                        Rangle = MLBB.CornerAngle1[3];
                        Rangle1 = MLBB.CornerAngle2[3];
                        xeR = MLBB.CornerXR[3];
                        yeR = MLBB.CornerYR[3];
                    }
                    if (comboBox4.SelectedIndex == 3)
                    {
                        // Closing at corner 4: bend 4 normally runs 180 to 270 degrees. Bend 5
                        // starts at 90 + dsa and sweeps 90 - dsa, ending at 180, so dsa = 45 gives
                        // 135 to 180.
                        MLBB.CornerDR[5] = zz1; MLBB.CornerXR[5] = MLBB.EDX2R[3]; MLBB.CornerYR[5] = MLBB.EDY1R[4];
                        MLBB.CornerAngle1[1] = 90; MLBB.CornerAngle2[1] = 90;
                        MLBB.CornerAngle1[2] = 0; MLBB.CornerAngle2[2] = 90;
                        MLBB.CornerAngle1[3] = 270; MLBB.CornerAngle2[3] = 90;
                        MLBB.CornerAngle1[4] = 180; MLBB.CornerAngle2[4] = (float)(180 - dl);
                        MLBB.CornerAngle1[5] = (float)(90 + dsa); MLBB.CornerAngle2[5] = (float)(180 - (90 + dsa));
                        Rangle = MLBB.CornerAngle1[4];
                        Rangle1 = MLBB.CornerAngle2[4];
                        xeR = MLBB.CornerXR[4];
                        yeR = MLBB.CornerYR[4];
                    }

                    // Start hook: go to the end of the start bend's arc (start direction plus
                    // sweep, wrapped once past 360), then draw a straight leg of length ds, along
                    // the direction 90 degrees back.
                    cwa = Rangle + Rangle1;
                    if (cwa > 360) cwa = cwa - 360;
                    xfR = (float)(xeR + zz1 * (System.Math.Cos(cwa * System.Math.PI / 180)));
                    yfR = (float)(yeR + zz1 * (System.Math.Sin(cwa * System.Math.PI / 180)));
                    cwa -= 90;
                    if (cwa < 0) cwa += 360;
                    // Take corner 1 with the start bend centred at (0, 0), zz1 = 1.5, dl = 45 and
                    // ds = 10. Then cwa = 225, the arc ends at (-1.061, -1.061), cwa becomes 135,
                    // and the leg ends at (6.010, -8.132), pointing down and right into the tie.
                    x1R = (float)(xfR - ds * (System.Math.Cos(cwa * System.Math.PI / 180)));
                    y1R = (float)(yfR - ds * (System.Math.Sin(cwa * System.Math.PI / 180)));
                    
                    // Edge 5 stores the start hook leg, from the arc end to the leg tip, after the
                    // four straight edges. Edge 6 below stores the end hook leg.
                    MLBB.EDX1R[5] = xfR; MLBB.EDY1R[5] = yfR; MLBB.EDX2R[5] = x1R; MLBB.EDY2R[5] = y1R;
                    
                    // The end hook is built from bend 5, so the scratch angle and centre are
                    // reloaded from it, replacing the start bend's values.
                    Rangle = MLBB.CornerAngle1[5];
                    Rangle1 = MLBB.CornerAngle2[5];
                    xeR = MLBB.CornerXR[5];
                    yeR = MLBB.CornerYR[5];

                    // cwa is computed here but not used below. The end hook starts at the
                    // beginning of bend 5, at its start direction.
                    cwa = Rangle + Rangle1;
                    if (cwa > 360) cwa = cwa - 360;
                    xfR = (float)(xeR + zz1 * (System.Math.Cos(Rangle * System.Math.PI / 180)));
                    yfR = (float)(yeR + zz1 * (System.Math.Sin(Rangle * System.Math.PI / 180)));
                    
                    // The end hook leg of length dxR runs along the start direction plus 90
                    // degrees, wrapped once past 360.
                    Rangle += 90;
                    if (Rangle > 360) Rangle = Rangle - 360;
                    // With bend 5 centred at (0, 0), zz1 = 1.5, dsa = 45 and dxR = 10, the leg
                    // starts at (1.061, 1.061) and Rangle becomes 135. It ends at (8.132, -6.010),
                    // parallel to the start leg of the example above and offset from it.
                    x1R = (float)(xfR - dxR * (System.Math.Cos(Rangle * System.Math.PI / 180)));
                    y1R = (float)(yfR - dxR * (System.Math.Sin(Rangle * System.Math.PI / 180)));
                    // Both hook legs sit in the same EDX1R, EDY1R, EDX2R and EDY2R arrays as the
                    // straight edges, so the rotation step turns them with the rest of the tie.
                    MLBB.EDX1R[6] = xfR; MLBB.EDY1R[6] = yfR; MLBB.EDX2R[6] = x1R; MLBB.EDY2R[6] = y1R;                    
                    //*********************************STEM
                    for (int TYE = 1; TYE <= 4; TYE++)
                    {
                        if (TYE == 1)
                        {
                            la1 = MLBB.CORDR[1] / 2;
                            x2R = MLBB.CORDR[2] / 2;
                            // The bars split the span between two points, each one corner-bar
                            // radius in from the tie's inside face, into count + 1 equal gaps.
                            // With width 289, tie 1 and corner bars 2 and 2, the span is 286.
                            // Three bars then give gaps of 71.5 and, counting from xa = -143, sit
                            // at -71.5, 0 and 71.5.
                            dsa = MLBB.Width - TIEDR - la1 - x2R;
                            TheEDnumber = MLBB.EDBarsNumbers[TYE];
                            dxR = MLBB.EDDR[TYE];
                            // The division is in double arithmetic, so a count of -1 yields
                            // infinity instead of throwing. For any count of 0 or below, the loop
                            // adds no bars.
                            wa = dsa / (TheEDnumber + 1);
                            // xa is the left end of the span, the tie's inside face plus corner
                            // 1's radius. The first bar is one gap to its right, never on the end
                            // point itself.
                            xa = MLBB.PointXR[1] + TIEDR / 2 + la1;
                            // Top-edge bars sit below the tie centreline by half a tie plus half a
                            // bar, so they touch the inside of the tie.
                            ya = MLBB.PointYR[1] - TIEDR / 2 - dxR / 2;
                            for (int i11 = 1; i11 <= TheEDnumber; i11++)
                            {
                                // k is the running bar count, so each new bar takes the slot after
                                // the bars the removal step kept.
                                k = k + 1;
                                BarsG newbb = new BarsG();
                                newbb.Scale = Scale;
                                // Bar i sits i gaps from xa, and both of its coordinates are
                                // rounded to 4 decimals, while the group's rectangle corners stay
                                // unrounded.
                                newbb.XR = System.Math.Round(xa + i11 * wa, r1);
                                newbb.YR = System.Math.Round(ya, r1);
                                newbb.DR = dxR;
                                newbb.Selected = 0;
                                newbb.InLine = 0;
                                // Type 3 marks an edge bar, with its edge in InED and Corner 0.
                                // The corner bars below use Type 4, InED 0 and their corner
                                // number.
                                newbb.Type = 3;
                                newbb.InED = TYE;
                                // New bars point to group l, the slot the rebuilt group is written
                                // into at the end of this block.
                                newbb.InREC = l;
                                newbb.Corner = 0;
                                newbb.InCircle = 0;
                                F.BarG[k] = newbb;
                            }
                        }
                        if (TYE == 3)
                        {
                            la1 = MLBB.CORDR[3] / 2;
                            x2R = MLBB.CORDR[4] / 2;
                            // The bottom edge is measured from the bottom-left corner, so the left
                            // gap uses corner 4 and the bars are offset by that half diameter.
                            dsa = MLBB.Width - TIEDR - la1 - x2R;
                            TheEDnumber = MLBB.EDBarsNumbers[TYE];
                            dxR = MLBB.EDDR[TYE];
                            wa = dsa / (TheEDnumber + 1);
                            // With the same 289 width, tie 1 and corner bars c = 3 and d = 2, the
                            // span is 289 - 1 - 1.5 - 1 = 285.5. So one bar sits 142.75 right of
                            // xa = -143, at -0.25.
                            xa = MLBB.PointXR[4] + TIEDR / 2 + x2R;
                            // Bottom-edge bars sit above the tie centreline by half a tie plus
                            // half a bar, mirroring the top edge, so they touch the inside of the
                            // tie.
                            ya = MLBB.PointYR[4] + TIEDR / 2 + dxR / 2;
                            for (int i11 = 1; i11 <= TheEDnumber; i11++)
                            {
                                k = k + 1;
                                BarsG newbb = new BarsG();
                                newbb.Scale = Scale;
                                newbb.XR = System.Math.Round(xa + i11 * wa, r1);
                                newbb.YR = System.Math.Round(ya, r1);
                                newbb.DR = dxR;
                                newbb.Selected = 0;
                                newbb.InLine = 0;
                                newbb.Type = 3;
                                newbb.InED = TYE;
                                newbb.InREC = l;
                                newbb.Corner = 0;
                                newbb.InCircle = 0;
                                F.BarG[k] = newbb;
                            }
                        }
                        if (TYE == 2)
                        {
                            la1 = MLBB.CORDR[2] / 2;
                            x2R = MLBB.CORDR[3] / 2;
                            // The side edges split the height the same way. Their bars are stacked
                            // upward from the bottom corner.
                            dsa = MLBB.Height - TIEDR - la1 - x2R;
                            TheEDnumber = MLBB.EDBarsNumbers[TYE];
                            dxR = MLBB.EDDR[TYE];
                            wa = dsa / (TheEDnumber + 1);
                            // Right-edge bars sit left of the tie centreline by half a tie plus
                            // half a bar. Their span runs from the bottom-right corner bar (c) up
                            // to the top-right one (b).
                            xa = MLBB.PointXR[3] - TIEDR / 2 - dxR / 2;
                            // With height 15, tie 1 and corner bars b = c = 2, the span is 12. One
                            // bar gives a gap of 6, so from ya = -7.5 + 0.5 + 1 = -6 it sits at y
                            // = 0, mid-height.
                            ya = MLBB.PointYR[3] + TIEDR / 2 + x2R;
                            for (int i11 = 1; i11 <= TheEDnumber; i11++)
                            {
                                k = k + 1;
                                BarsG newbb = new BarsG();
                                newbb.Scale = Scale;
                                newbb.XR = System.Math.Round(xa, r1);
                                newbb.YR = System.Math.Round(ya + i11 * wa, r1);
                                newbb.DR = dxR;
                                newbb.Selected = 0;
                                newbb.InLine = 0;
                                newbb.Type = 3;
                                newbb.InED = TYE;
                                newbb.InREC = l;
                                newbb.Corner = 0;
                                newbb.InCircle = 0;
                                F.BarG[k] = newbb;
                            }
                        }
                        if (TYE == 4)
                        {
                            la1 = MLBB.CORDR[4] / 2;
                            x2R = MLBB.CORDR[1] / 2;
                            // The left edge runs from corner 4 at the bottom to corner 1 at the
                            // top. Bars are stacked upward, so la1, the corner 4 radius, sets the
                            // start.
                            dsa = MLBB.Height - TIEDR - la1 - x2R;
                            TheEDnumber = MLBB.EDBarsNumbers[TYE];
                            dxR = MLBB.EDDR[TYE];
                            wa = dsa / (TheEDnumber + 1);
                            xa = MLBB.PointXR[4] + TIEDR / 2 + dxR / 2;
                            // With height 15, tie 1 and corner bars d = a = 2, the span is 12. So
                            // two bars are 4 apart and, from ya = -6, sit at y = -2 and 2.
                            ya = MLBB.PointYR[4] + TIEDR / 2 + la1;
                            for (int i11 = 1; i11 <= TheEDnumber; i11++)
                            {
                                k = k + 1;
                                BarsG newbb = new BarsG();
                                newbb.Scale = Scale;
                                newbb.XR = System.Math.Round(xa, r1);
                                newbb.YR = System.Math.Round(ya + i11 * wa, r1);
                                newbb.DR = dxR;
                                newbb.Selected = 0;
                                newbb.InLine = 0;
                                newbb.Type = 3;
                                newbb.InED = TYE;
                                newbb.InREC = l;
                                newbb.Corner = 0;
                                newbb.InCircle = 0;
                                F.BarG[k] = newbb;
                            }
                        }
                    }
                    // One bar at each tie corner, placed from the concrete outline rather than the
                    // tie rectangle. From the outline corner they are moved inward by cover + tie
                    // + half the bar, with CrnrX and CrnrY as per-corner multipliers. Corners 1 to
                    // 4 of the stem use outline points 1, 6, 7 and 12 for x, and the stem faces 3,
                    // 4, 9 and 10 for y.
                    for (int i11 = 1; i11 <= 4; i11++)
                    {
                        k = k + 1;
                        BarsG newbb = new BarsG();
                        newbb.Scale = Scale;
                        // Corner i takes its diameter from CORDR[i], the same entry the edge spans
                        // used as that corner's radius.
                        dxR = MLBB.CORDR[i11];
                        // Corners 1 and 4 take the left cover ED4CoverR for x, and corners 2 and 3
                        // the right cover ED2CoverR. Corners 1 and 2 take the top cover ED1CoverR
                        // for y, and corners 3 and 4 the bottom cover ED3CoverR.
                        if (i11 == 1)
                        {
                            // With a corner bar of 2, tie 1 and cover 5, each coordinate moves 1 +
                            // 1 + 5 = 7 units times CrnrX or CrnrY for this corner, before
                            // rounding to 4 decimals.
                            newbb.XR = System.Math.Round(TEE.PointXReal[1] + CrnrX[i11] * (dxR / 2) + CrnrX[i11] * TIEDR + CrnrX[i11] * TEE.ED4CoverR, r1);
                            newbb.YR = System.Math.Round(TEE.PointYReal[3] + CrnrY[i11] * (dxR / 2) + CrnrY[i11] * TIEDR + CrnrY[i11] * TEE.ED1CoverR, r1);
                        }
                        if (i11 == 2)
                        {
                            newbb.XR = System.Math.Round(TEE.PointXReal[6] + CrnrX[i11] * (dxR / 2) + CrnrX[i11] * TIEDR + CrnrX[i11] * TEE.ED2CoverR, r1);
                            newbb.YR = System.Math.Round(TEE.PointYReal[4] + CrnrY[i11] * (dxR / 2) + CrnrY[i11] * TIEDR + CrnrY[i11] * TEE.ED1CoverR, r1);
                        }
                        if (i11 == 3)
                        {
                            newbb.XR = System.Math.Round(TEE.PointXReal[7] + CrnrX[i11] * (dxR / 2) + CrnrX[i11] * TIEDR + CrnrX[i11] * TEE.ED2CoverR, r1);
                            newbb.YR = System.Math.Round(TEE.PointYReal[9] + CrnrY[i11] * (dxR / 2) + CrnrY[i11] * TIEDR + CrnrY[i11] * TEE.ED3CoverR, r1);
                        }
                        if (i11 == 4)
                        {
                            newbb.XR = System.Math.Round(TEE.PointXReal[12] + CrnrX[i11] * (dxR / 2) + CrnrX[i11] * TIEDR + CrnrX[i11] * TEE.ED4CoverR, r1);
                            newbb.YR = System.Math.Round(TEE.PointYReal[10] + CrnrY[i11] * (dxR / 2) + CrnrY[i11] * TIEDR + CrnrY[i11] * TEE.ED3CoverR, r1);
                        }                       
                        newbb.DR = dxR;
                        newbb.Selected = 0;
                        newbb.InLine = 0;
                        newbb.Type = 4;
                        newbb.InED = 0;
                        newbb.InCircle = 0;
                        newbb.Corner = i11;
                        newbb.InREC = l;
                        F.BarG[k] = newbb;
                    }
                    // Store the rebuilt group in the last slot, and publish the bar count now so
                    // it matches the bar array.
                    F.MultiLineBarsG[l] = MLBB;
                    // The rotation step reads Myglobals.BarsNumber rather than k, so the count is
                    // published after each of the three blocks.
                    Myglobals.BarsNumber = k;
                }
                //********
                if (ok2 == 1)
                {
                    // Left flange, built the same way as the stem: remove the old group, then
                    // regenerate it in a new last slot.
                    if (SelectedStemBar == 0)
                    {
                        // The original SelectedStemBar decides here too. For a new wall each of
                        // the three blocks appends its own slot, three in all, while a wall being
                        // edited gets none.
                        l = l + 1;
                        MultiLineBarsG newa = new MultiLineBarsG();
                        F.MultiLineBarsG[l] = newa;
                        LDBar = l;
                    }
                    // The left group is removed exactly as the stem group was. For an edited wall
                    // the rebuilt stem group now sits in slot l, so the shift below moves it to l
                    // - 1, and its bars' InREC follow.
                    for (int i11 = 1; i11 <= k; i11++)
                    {
                        if (F.BarG[i11].InREC == LDBar)
                        {
                            k = k - 1;

                            for (int j11 = i11; j11 <= k; j11++)
                            {
                                F.BarG[j11] = F.BarG[j11 + 1];
                            }
                            i11 = i11 - 1;
                        }
                    }
                    for (int i11 = 1; i11 <= k; i11++)
                    {
                        if (F.BarG[i11].InREC > LDBar)
                        {
                            F.BarG[i11].InREC = F.BarG[i11].InREC - 1;
                        }
                    }
                    // Suppose the groups were 1, stem, left, right, other (l = 5). After the stem
                    // block they are 1, left, right, other, stem, with LDBar 2 and RDBar 3. This
                    // shift gives 1, right, other, stem, and the left group then goes into slot 5.
                    for (int i11 = LDBar; i11 < l ; i11++)
                    {
                        F.MultiLineBarsG[i11] = F.MultiLineBarsG[i11 + 1];
                    }
                    // SelectedFlangedWallShape is already m, so this shift runs no iterations. The
                    // wall's entry was moved once, in the stem block.
                    for (int i11 = SelectedFlangedWallShape; i11 < m ; i11++)
                    {
                        F.FlangedWallShapeG[i11] = F.FlangedWallShapeG[i11 + 1];
                    }
                    // The upper bound l here is the same as l - 1 in the stem block.
                    for (int i11 = 1; i11 < l ; i11++)
                    {
                        if (F.MultiLineBarsG[i11].InFlangedWallShape > SelectedFlangedWallShape)
                        {
                            F.MultiLineBarsG[i11].InFlangedWallShape = F.MultiLineBarsG[i11].InFlangedWallShape - 1;
                        }
                    }
                    for (int i11 = 1; i11 <= j; i11++)
                    {
                        // Rectangle shapes hold a single group link, moved down one when it lies
                        // past the left group.
                        if (F.RecShapeG[i11].ApplyedToRecBars > LDBar)
                        {
                            F.RecShapeG[i11].ApplyedToRecBars = F.RecShapeG[i11].ApplyedToRecBars - 1;
                        }
                    }
                    for (int i11 = 1; i11 <= n; i11++)
                    {
                        if (F.TeeShapeG[i11].ApplyedToRecBars[1] > LDBar)
                        {
                            F.TeeShapeG[i11].ApplyedToRecBars[1] = F.TeeShapeG[i11].ApplyedToRecBars[1] - 1;
                            F.TeeShapeG[i11].ApplyedToRecBars[2] = F.TeeShapeG[i11].ApplyedToRecBars[2] - 1;                           
                        }
                    }
                    for (int i11 = 1; i11 <= m-1; i11++)
                    {
                        // This matches on slot 2 (left flange) but decreases all three slots, so
                        // the stem, left and right groups of a wall keep the same spacing.
                        if (F.FlangedWallShapeG[i11].ApplyedToRecBars[2] > LDBar)
                        {
                            F.FlangedWallShapeG[i11].ApplyedToRecBars[2] = F.FlangedWallShapeG[i11].ApplyedToRecBars[2] - 1;
                            F.FlangedWallShapeG[i11].ApplyedToRecBars[1] = F.FlangedWallShapeG[i11].ApplyedToRecBars[1] - 1;
                            F.FlangedWallShapeG[i11].ApplyedToRecBars[3] = F.FlangedWallShapeG[i11].ApplyedToRecBars[3] - 1;
                        }
                    }
                   
                    // Only the right flange group can still sit above the removed left group. The
                    // stem group is already last.
                    if (RDBar > LDBar) RDBar = RDBar - 1;
                    SelectedFlangedWallShape = m;
                    // The left group takes slot l, behind the stem group, which now sits at l - 1.
                    LDBar = l;
                    MLBB = new MultiLineBarsG();
                    MLBB.AnyOneInFlanged = 2;
                    MLBB.Scale = Scale;
                    MLBB.IsMain = 1;
                    MLBB.StartDIR = 1;
                    MLBB.EndDIR = 1;
                    MLBB.InFlangedWallShape = SelectedFlangedWallShape;
                    MLBB.InRecShape = 0;
                    TIEDR = Convert.ToDouble(textBox15.Text);
                    // The left flange rectangle spans from the left end (point 1) to the flange's
                    // inner face (point 2), and from the flange top (point 1) to its bottom (point
                    // 12), using the left flange covers.
                    MLBB.Width = TEE.PointXReal[2] - TEE.PointXReal[1] - TEE.ED2LCoverR - TEE.ED4LCoverR - TIEDR;
                    MLBB.Height = TEE.PointYReal[1] - TEE.PointYReal[12] - TEE.ED1LCoverR - TEE.ED3LCoverR - TIEDR;
                    // The flange runs from x = -150 to -100 in the outline example. With a left
                    // cover of 4, width 41 and tie 1, the centre x is -150 + 4 + 20.5 + 0.5 =
                    // -125, the flange's midpoint.
                    xa = TEE.PointXReal[1] + TEE.ED4LCoverR + MLBB.Width / 2 + TIEDR / 2;
                    // The flange spans y = -10 to 50 when b2 = 20. With a top cover of 4, height
                    // 51 and tie 1, the centre y is 50 - 4 - 25.5 - 0.5 = 20, again the midpoint.
                    ya = TEE.PointYReal[1] - TEE.ED1LCoverR - MLBB.Height / 2 - TIEDR / 2;
                    // Unlike the stem, the left flange centre is stored without rounding.
                    MLBB.CenterX = xa;
                    MLBB.CenterY = ya;
                    MLBB.TIEDR = TIEDR;
                    MLBB.CORDR[1] = Convert.ToDouble(textBox20.Text); //a corner
                    MLBB.CORDR[2] = Convert.ToDouble(textBox18.Text); //b corner 
                    MLBB.CORDR[3] = Convert.ToDouble(textBox16.Text); //c corner
                    MLBB.CORDR[4] = Convert.ToDouble(textBox17.Text); //d corner
                    MLBB.EDDR[1] = Convert.ToDouble(textBox68.Text);
                    MLBB.EDDistance[1] = Convert.ToDouble(textBox67.Text);
                    MLBB.EDBarsNumbers[1] = Convert.ToInt32(textBox66.Text);
                    MLBB.EDDR[2] = Convert.ToDouble(textBox62.Text);
                    MLBB.EDDistance[2] = Convert.ToDouble(textBox61.Text);
                    MLBB.EDBarsNumbers[2] = Convert.ToInt32(textBox60.Text);
                    MLBB.EDDR[3] = Convert.ToDouble(textBox56.Text);
                    MLBB.EDDistance[3] = Convert.ToDouble(textBox55.Text);
                    MLBB.EDBarsNumbers[3] = Convert.ToInt32(textBox54.Text);
                    MLBB.EDDR[4] = Convert.ToDouble(textBox26.Text);
                    MLBB.EDDistance[4] = Convert.ToDouble(textBox25.Text);
                    MLBB.EDBarsNumbers[4] = Convert.ToInt32(textBox24.Text);
                    zz = MLBB.Width;
                    yy = MLBB.Height;
                    zz1 = 1.5 * TIEDR;
                    MLBB.PointNumbers = 5;
                    MLBB.PointXR[1] = xa - zz / 2;
                    MLBB.PointYR[1] = ya + yy / 2;
                    MLBB.PointXR[2] = xa + zz / 2;
                    MLBB.PointYR[2] = ya + yy / 2;
                    MLBB.PointXR[3] = xa + zz / 2;
                    MLBB.PointYR[3] = ya - yy / 2;
                    MLBB.PointXR[4] = xa - zz / 2;
                    MLBB.PointYR[4] = ya - yy / 2;
                    MLBB.PointXR[5] = MLBB.PointXR[1];
                    MLBB.PointYR[5] = MLBB.PointYR[1];

                    MLBB.EDX1R[1] = MLBB.PointXR[1] + zz1;
                    MLBB.EDY1R[1] = MLBB.PointYR[1];
                    MLBB.EDX2R[1] = MLBB.PointXR[2] - zz1;
                    MLBB.EDY2R[1] = MLBB.PointYR[2];

                    MLBB.EDX1R[2] = MLBB.PointXR[2];
                    MLBB.EDY1R[2] = MLBB.PointYR[2] - zz1;
                    MLBB.EDX2R[2] = MLBB.PointXR[3];
                    MLBB.EDY2R[2] = MLBB.PointYR[3] + zz1;

                    MLBB.EDX1R[3] = MLBB.PointXR[3] - zz1;
                    MLBB.EDY1R[3] = MLBB.PointYR[3];
                    MLBB.EDX2R[3] = MLBB.PointXR[4] + zz1;
                    MLBB.EDY2R[3] = MLBB.PointYR[4];

                    MLBB.EDX1R[4] = MLBB.PointXR[4];
                    MLBB.EDY1R[4] = MLBB.PointYR[4] + zz1;
                    MLBB.EDX2R[4] = MLBB.PointXR[1];
                    MLBB.EDY2R[4] = MLBB.PointYR[1] - zz1;

                    MLBB.CornerDR[1] = zz1; MLBB.CornerXR[1] = MLBB.EDX1R[1]; MLBB.CornerYR[1] = MLBB.EDY2R[4];
                    MLBB.CornerDR[2] = zz1; MLBB.CornerXR[2] = MLBB.EDX2R[1]; MLBB.CornerYR[2] = MLBB.EDY1R[2];
                    MLBB.CornerDR[3] = zz1; MLBB.CornerXR[3] = MLBB.EDX1R[3]; MLBB.CornerYR[3] = MLBB.EDY2R[2];
                    MLBB.CornerDR[4] = zz1; MLBB.CornerXR[4] = MLBB.EDX2R[3]; MLBB.CornerYR[4] = MLBB.EDY1R[4];
                    // Left flange hook angles and lengths, handled as for the stem. comboBox2
                    // picks its closing corner with the same 0 to 3 mapping, stored in AnyPoint as
                    // 1 to 4.
                    dl = (float)Convert.ToDouble(textBox105.Text);    //startangle
                    dsa = (float)Convert.ToDouble(textBox104.Text);   //endangle
                    ds = (float)Convert.ToDouble(textBox99.Text);    //startL
                    dxR = (float)Convert.ToDouble(textBox98.Text);   //endL
                    MLBB.AnyPoint = comboBox2.SelectedIndex + 1;
                    MLBB.StartL = System.Math.Round(ds, r1);
                    MLBB.StartAngle = (float)dl;
                    MLBB.EndL = System.Math.Round(dxR, r1);
                    MLBB.EndAngle = (float)dsa;
                    if (comboBox2.SelectedIndex == 0)
                    {
                        MLBB.CornerDR[5] = zz1; MLBB.CornerXR[5] = MLBB.EDX1R[1]; MLBB.CornerYR[5] = MLBB.EDY2R[4];
                        MLBB.CornerAngle1[1] = 90; MLBB.CornerAngle2[1] = (float)(180 - dl);
                        MLBB.CornerAngle1[2] = 0; MLBB.CornerAngle2[2] = 90;
                        MLBB.CornerAngle1[3] = 270; MLBB.CornerAngle2[3] = 90;
                        MLBB.CornerAngle1[4] = 180; MLBB.CornerAngle2[4] = 90;
                        MLBB.CornerAngle1[5] = (float)dsa; MLBB.CornerAngle2[5] = (float)(180 - dsa);
                        Rangle = MLBB.CornerAngle1[1];
                        Rangle1 = MLBB.CornerAngle2[1];
                        xeR = MLBB.CornerXR[1];
                        yeR = MLBB.CornerYR[1];
                    }
                    if (comboBox2.SelectedIndex == 1)
                    {
                        MLBB.CornerDR[5] = zz1; MLBB.CornerXR[5] = MLBB.EDX2R[1]; MLBB.CornerYR[5] = MLBB.EDY1R[2];
                        MLBB.CornerAngle1[1] = 90; MLBB.CornerAngle2[1] = 90;
                        MLBB.CornerAngle1[2] = 0; MLBB.CornerAngle2[2] = (float)(180 - dl);
                        MLBB.CornerAngle1[3] = 270; MLBB.CornerAngle2[3] = 90;
                        MLBB.CornerAngle1[4] = 180; MLBB.CornerAngle2[4] = 90;
                        MLBB.CornerAngle1[5] = (float)(360 - (90 - dsa)); MLBB.CornerAngle2[5] = (float)(90 - dsa);
                        Rangle = MLBB.CornerAngle1[2];
                        Rangle1 = MLBB.CornerAngle2[2];
                        xeR = MLBB.CornerXR[2];
                        yeR = MLBB.CornerYR[2];
                    }
                    if (comboBox2.SelectedIndex == 2)
                    {
                        MLBB.CornerDR[5] = zz1; MLBB.CornerXR[5] = MLBB.EDX1R[3]; MLBB.CornerYR[5] = MLBB.EDY2R[2];
                        MLBB.CornerAngle1[1] = 90; MLBB.CornerAngle2[1] = 90;
                        MLBB.CornerAngle1[2] = 0; MLBB.CornerAngle2[2] = 90;
                        MLBB.CornerAngle1[3] = 270; MLBB.CornerAngle2[3] = (float)(180 - dl);
                        MLBB.CornerAngle1[4] = 180; MLBB.CornerAngle2[4] = 90;
                        MLBB.CornerAngle1[5] = (float)(180 + dsa); MLBB.CornerAngle2[5] = (float)(360 - (180 + dsa));
                        Rangle = MLBB.CornerAngle1[3];
                        Rangle1 = MLBB.CornerAngle2[3];
                        xeR = MLBB.CornerXR[3];
                        yeR = MLBB.CornerYR[3];
                    }
                    if (comboBox2.SelectedIndex == 3)
                    {
                        MLBB.CornerDR[5] = zz1; MLBB.CornerXR[5] = MLBB.EDX2R[3]; MLBB.CornerYR[5] = MLBB.EDY1R[4];
                        MLBB.CornerAngle1[1] = 90; MLBB.CornerAngle2[1] = 90;
                        MLBB.CornerAngle1[2] = 0; MLBB.CornerAngle2[2] = 90;
                        MLBB.CornerAngle1[3] = 270; MLBB.CornerAngle2[3] = 90;
                        MLBB.CornerAngle1[4] = 180; MLBB.CornerAngle2[4] = (float)(180 - dl);
                        MLBB.CornerAngle1[5] = (float)(90 + dsa); MLBB.CornerAngle2[5] = (float)(180 - (90 + dsa));
                        Rangle = MLBB.CornerAngle1[4];
                        Rangle1 = MLBB.CornerAngle2[4];
                        xeR = MLBB.CornerXR[4];
                        yeR = MLBB.CornerYR[4];
                    }

                    // Start and end hooks of the left flange tie, built the same way as the stem's
                    // from this group's chosen bend and bend 5.
                    cwa = Rangle + Rangle1;
                    if (cwa > 360) cwa = cwa - 360;
                    xfR = (float)(xeR + zz1 * (System.Math.Cos(cwa * System.Math.PI / 180)));
                    yfR = (float)(yeR + zz1 * (System.Math.Sin(cwa * System.Math.PI / 180)));
                    cwa -= 90;
                    if (cwa < 0) cwa += 360;
                    x1R = (float)(xfR - ds * (System.Math.Cos(cwa * System.Math.PI / 180)));
                    y1R = (float)(yfR - ds * (System.Math.Sin(cwa * System.Math.PI / 180)));
                    MLBB.EDX1R[5] = xfR; MLBB.EDY1R[5] = yfR; MLBB.EDX2R[5] = x1R; MLBB.EDY2R[5] = y1R;
                    Rangle = MLBB.CornerAngle1[5];
                    Rangle1 = MLBB.CornerAngle2[5];
                    xeR = MLBB.CornerXR[5];
                    yeR = MLBB.CornerYR[5];

                    cwa = Rangle + Rangle1;
                    if (cwa > 360) cwa = cwa - 360;
                    xfR = (float)(xeR + zz1 * (System.Math.Cos(Rangle * System.Math.PI / 180)));
                    yfR = (float)(yeR + zz1 * (System.Math.Sin(Rangle * System.Math.PI / 180)));
                    Rangle += 90;
                    if (Rangle > 360) Rangle = Rangle - 360;
                    x1R = (float)(xfR - dxR * (System.Math.Cos(Rangle * System.Math.PI / 180)));
                    y1R = (float)(yfR - dxR * (System.Math.Sin(Rangle * System.Math.PI / 180)));
                    MLBB.EDX1R[6] = xfR; MLBB.EDY1R[6] = yfR; MLBB.EDX2R[6] = x1R; MLBB.EDY2R[6] = y1R;
             
                    for (int TYE = 1; TYE <= 4; TYE++)
                    {
                        if (TYE == 1)
                        {
                            // With width 41, tie 1 and corner bars 2 and 2, the top span is 41 - 3
                            // = 38, so two bars leave gaps of about 12.667.
                            la1 = MLBB.CORDR[1] / 2;
                            x2R = MLBB.CORDR[2] / 2;
                            dsa = MLBB.Width - TIEDR - la1 - x2R;
                            TheEDnumber = MLBB.EDBarsNumbers[TYE];
                            dxR = MLBB.EDDR[TYE];
                            wa = dsa / (TheEDnumber + 1);
                            xa = MLBB.PointXR[1] + TIEDR / 2 + la1;
                            ya = MLBB.PointYR[1] - TIEDR / 2 - dxR / 2;
                            for (int i11 = 1; i11 <= TheEDnumber; i11++)
                            {
                                k = k + 1;
                                BarsG newbb = new BarsG();
                                newbb.Scale = Scale;
                                newbb.XR = System.Math.Round(xa + i11 * wa, r1);
                                newbb.YR = System.Math.Round(ya, r1);
                                newbb.DR = dxR;
                                newbb.Selected = 0;
                                newbb.InLine = 0;
                                newbb.Type = 3;
                                newbb.InED = TYE;
                                newbb.InREC = l;
                                newbb.Corner = 0;
                                newbb.InCircle = 0;
                                F.BarG[k] = newbb;
                            }
                        }
                        if (TYE == 3)
                        {
                            la1 = MLBB.CORDR[3] / 2;
                            x2R = MLBB.CORDR[4] / 2;
                            dsa = MLBB.Width - TIEDR - la1 - x2R;
                            TheEDnumber = MLBB.EDBarsNumbers[TYE];
                            dxR = MLBB.EDDR[TYE];
                            wa = dsa / (TheEDnumber + 1);
                            xa = MLBB.PointXR[4] + TIEDR / 2 + x2R;
                            ya = MLBB.PointYR[4] + TIEDR / 2 + dxR / 2;
                            for (int i11 = 1; i11 <= TheEDnumber; i11++)
                            {
                                k = k + 1;
                                BarsG newbb = new BarsG();
                                newbb.Scale = Scale;
                                newbb.XR = System.Math.Round(xa + i11 * wa, r1);
                                newbb.YR = System.Math.Round(ya, r1);
                                newbb.DR = dxR;
                                newbb.Selected = 0;
                                newbb.InLine = 0;
                                newbb.Type = 3;
                                newbb.InED = TYE;
                                newbb.InREC = l;
                                newbb.Corner = 0;
                                newbb.InCircle = 0;
                                F.BarG[k] = newbb;
                            }
                        }
                        if (TYE == 2)
                        {
                            la1 = MLBB.CORDR[2] / 2;
                            x2R = MLBB.CORDR[3] / 2;
                            dsa = MLBB.Height - TIEDR - la1 - x2R;
                            TheEDnumber = MLBB.EDBarsNumbers[TYE];
                            dxR = MLBB.EDDR[TYE];
                            wa = dsa / (TheEDnumber + 1);
                            xa = MLBB.PointXR[3] - TIEDR / 2 - dxR / 2;
                            ya = MLBB.PointYR[3] + TIEDR / 2 + x2R;
                            for (int i11 = 1; i11 <= TheEDnumber; i11++)
                            {
                                k = k + 1;
                                BarsG newbb = new BarsG();
                                newbb.Scale = Scale;
                                newbb.XR = System.Math.Round(xa, r1);
                                newbb.YR = System.Math.Round(ya + i11 * wa, r1);
                                newbb.DR = dxR;
                                newbb.Selected = 0;
                                newbb.InLine = 0;
                                newbb.Type = 3;
                                newbb.InED = TYE;
                                newbb.InREC = l;
                                newbb.Corner = 0;
                                newbb.InCircle = 0;
                                F.BarG[k] = newbb;
                            }
                        }
                        if (TYE == 4)
                        {
                            la1 = MLBB.CORDR[4] / 2;
                            x2R = MLBB.CORDR[1] / 2;
                            dsa = MLBB.Height - TIEDR - la1 - x2R;
                            TheEDnumber = MLBB.EDBarsNumbers[TYE];
                            dxR = MLBB.EDDR[TYE];
                            wa = dsa / (TheEDnumber + 1);
                            xa = MLBB.PointXR[4] + TIEDR / 2 + dxR / 2;
                            ya = MLBB.PointYR[4] + TIEDR / 2 + la1;
                            for (int i11 = 1; i11 <= TheEDnumber; i11++)
                            {
                                k = k + 1;
                                BarsG newbb = new BarsG();
                                newbb.Scale = Scale;
                                newbb.XR = System.Math.Round(xa, r1);
                                newbb.YR = System.Math.Round(ya + i11 * wa, r1);
                                newbb.DR = dxR;
                                newbb.Selected = 0;
                                newbb.InLine = 0;
                                newbb.Type = 3;
                                newbb.InED = TYE;
                                newbb.InREC = l;
                                newbb.Corner = 0;
                                newbb.InCircle = 0;
                                F.BarG[k] = newbb;
                            }
                        }
                    }
                    for (int i11 = 1; i11 <= 4; i11++)
                    {
                        k = k + 1;
                        BarsG newbb = new BarsG();
                        newbb.Scale = Scale;
                        dxR = MLBB.CORDR[i11];
                        if (i11 == 1)
                        {
                            // Left flange corner bars use outline points 1, 2, 11 and 12, with the
                            // left flange covers.
                            newbb.XR = System.Math.Round(TEE.PointXReal[1] + CrnrX[i11] * (dxR / 2) + CrnrX[i11] * TIEDR + CrnrX[i11] * TEE.ED4LCoverR, r1);
                            newbb.YR = System.Math.Round(TEE.PointYReal[1] + CrnrY[i11] * (dxR / 2) + CrnrY[i11] * TIEDR + CrnrY[i11] * TEE.ED1LCoverR, r1);
                        }
                        if (i11 == 2)
                        {
                            // Corner 2 takes x from point 2, the flange's inner face, so it is set
                            // in from that face using the right-side cover ED2LCoverR.
                            newbb.XR = System.Math.Round(TEE.PointXReal[2] + CrnrX[i11] * (dxR / 2) + CrnrX[i11] * TIEDR + CrnrX[i11] * TEE.ED2LCoverR, r1);
                            newbb.YR = System.Math.Round(TEE.PointYReal[2] + CrnrY[i11] * (dxR / 2) + CrnrY[i11] * TIEDR + CrnrY[i11] * TEE.ED1LCoverR, r1);
                        }
                        if (i11 == 3)
                        {
                            // Corner 3 uses point 11, the bottom of the flange's inner face, with
                            // ED2LCoverR for x and the bottom cover ED3LCoverR for y.
                            newbb.XR = System.Math.Round(TEE.PointXReal[11] + CrnrX[i11] * (dxR / 2) + CrnrX[i11] * TIEDR + CrnrX[i11] * TEE.ED2LCoverR, r1);
                            newbb.YR = System.Math.Round(TEE.PointYReal[11] + CrnrY[i11] * (dxR / 2) + CrnrY[i11] * TIEDR + CrnrY[i11] * TEE.ED3LCoverR, r1);
                        }
                        if (i11 == 4)
                        {
                            newbb.XR = System.Math.Round(TEE.PointXReal[12] + CrnrX[i11] * (dxR / 2) + CrnrX[i11] * TIEDR + CrnrX[i11] * TEE.ED4LCoverR, r1);
                            newbb.YR = System.Math.Round(TEE.PointYReal[12] + CrnrY[i11] * (dxR / 2) + CrnrY[i11] * TIEDR + CrnrY[i11] * TEE.ED3LCoverR, r1);
                        }
                        newbb.DR = dxR;
                        newbb.Selected = 0;
                        newbb.InLine = 0;
                        newbb.Type = 4;
                        newbb.InED = 0;
                        newbb.InCircle = 0;
                        newbb.Corner = i11;
                        newbb.InREC = l;
                        F.BarG[k] = newbb;
                    }
                    // The left group goes into slot l. For an edited wall the stem group was moved
                    // to l - 1 above, and for a new wall the stem group already sits at l - 1.
                    F.MultiLineBarsG[l] = MLBB;
                   
                    // Published again so the count matches the left flange bars just appended.
                    Myglobals.BarsNumber = k;
                }
                //******Right Web
                if (ok3 == 1)
                {
                    // Right flange, built the same way: remove the old group, then regenerate it
                    // last.
                    if (SelectedStemBar == 0)
                    {
                        l = l + 1;
                        MultiLineBarsG newc = new MultiLineBarsG();
                        F.MultiLineBarsG[l] = newc;
                        RDBar = l;
                    }
                    // Continuing the example, the order before this block is 1, right, other,
                    // stem, left, with RDBar 2. Removing slot 2 gives 1, other, stem, left. The
                    // right group then goes into slot 5, leaving stem, left and right in slots 3,
                    // 4 and 5.
                    for (int i11 = 1; i11 <= k; i11++)
                    {
                        if (F.BarG[i11].InREC == RDBar)
                        {
                            k = k - 1;

                            for (int j11 = i11; j11 <= k; j11++)
                            {
                                F.BarG[j11] = F.BarG[j11 + 1];
                            }
                            i11 = i11 - 1;
                        }
                    }
                    for (int i11 = 1; i11 <= k; i11++)
                    {
                        if (F.BarG[i11].InREC > RDBar)
                        {
                            F.BarG[i11].InREC = F.BarG[i11].InREC - 1;
                        }
                    }
                    // When the right group lies below them, this shift moves the stem and left
                    // groups down one slot each and keeps their order.
                    for (int i11 = RDBar; i11 < l ; i11++)
                    {
                        F.MultiLineBarsG[i11] = F.MultiLineBarsG[i11 + 1];
                    }
                    for (int i11 = SelectedFlangedWallShape; i11 < m ; i11++)
                    {
                        F.FlangedWallShapeG[i11] = F.FlangedWallShapeG[i11 + 1];
                    }
                    for (int i11 = 1; i11 < l ; i11++)
                    {
                        if (F.MultiLineBarsG[i11].InFlangedWallShape > SelectedFlangedWallShape)
                        {
                            F.MultiLineBarsG[i11].InFlangedWallShape = F.MultiLineBarsG[i11].InFlangedWallShape - 1;
                        }
                    }
                    for (int i11 = 1; i11 <= j; i11++)
                    {
                        if (F.RecShapeG[i11].ApplyedToRecBars > RDBar)
                        {
                            F.RecShapeG[i11].ApplyedToRecBars = F.RecShapeG[i11].ApplyedToRecBars - 1;
                        }
                    }
                    for (int i11 = 1; i11 <= n; i11++)
                    {
                        if (F.TeeShapeG[i11].ApplyedToRecBars[1] > RDBar)
                        {
                            F.TeeShapeG[i11].ApplyedToRecBars[1] = F.TeeShapeG[i11].ApplyedToRecBars[1] - 1;
                            F.TeeShapeG[i11].ApplyedToRecBars[2] = F.TeeShapeG[i11].ApplyedToRecBars[2] - 1;
                        }
                    }
                    for (int i11 = 1; i11 <= m-1; i11++)
                    {
                        // This matches on slot 3 (right flange) and decreases all three slots
                        // together.
                        if (F.FlangedWallShapeG[i11].ApplyedToRecBars[3] > RDBar)
                        {
                            F.FlangedWallShapeG[i11].ApplyedToRecBars[2] = F.FlangedWallShapeG[i11].ApplyedToRecBars[2] - 1;
                            F.FlangedWallShapeG[i11].ApplyedToRecBars[1] = F.FlangedWallShapeG[i11].ApplyedToRecBars[1] - 1;
                            F.FlangedWallShapeG[i11].ApplyedToRecBars[3] = F.FlangedWallShapeG[i11].ApplyedToRecBars[3] - 1;
                        }
                    }
                    // After this block the three rebuilt groups fill the last three slots in the
                    // order stem, left, right, and the links set after the blocks depend on that.
                    SelectedFlangedWallShape = m;
                    RDBar = l;
                    MLBB = new MultiLineBarsG();
                    MLBB.Scale = Scale;
                    MLBB.AnyOneInFlanged = 3;
                    MLBB.IsMain = 1;
                    MLBB.StartDIR = 1;
                    MLBB.EndDIR = 1;
                    MLBB.InFlangedWallShape = SelectedFlangedWallShape;
                    MLBB.InRecShape = 0;
                    TIEDR = Convert.ToDouble(textBox69.Text);
                    // The right flange rectangle spans from its inner face (point 5) to the right
                    // end (point 6), and from the flange top (point 6) to its bottom (point 7).
                    MLBB.Width = TEE.PointXReal[6] - TEE.PointXReal[5] - TEE.ED2RCoverR - TEE.ED4RCoverR - TIEDR;
                    MLBB.Height = TEE.PointYReal[6] - TEE.PointYReal[7] - TEE.ED1RCoverR - TEE.ED3RCoverR - TIEDR;
                    // The right flange runs from x = 110 to 150 in the outline example. With its
                    // side covers of 4 and 4 and tie 1, the width is 31 and the centre x is 110 +
                    // 4 + 15.5 + 0.5 = 130, the midpoint.
                    xa = TEE.PointXReal[5] + TEE.ED4RCoverR + MLBB.Width / 2 + TIEDR / 2;
                    // The y centre starts from point 5, which has the same y as point 6. With the
                    // flange from -10 to 30, covers of 4 and tie 1, the height is 31 and the
                    // centre y is 30 - 4 - 15.5 - 0.5 = 10.
                    ya = TEE.PointYReal[5] - TEE.ED1RCoverR - MLBB.Height / 2 - TIEDR / 2;
                    MLBB.CenterX = xa;
                    MLBB.CenterY = ya;
                    MLBB.TIEDR = TIEDR;
                    MLBB.CORDR[1] = Convert.ToDouble(textBox73.Text); //a corner
                    MLBB.CORDR[2] = Convert.ToDouble(textBox72.Text); //b corner 
                    MLBB.CORDR[3] = Convert.ToDouble(textBox70.Text); //c corner
                    MLBB.CORDR[4] = Convert.ToDouble(textBox71.Text); //d corner
                    MLBB.EDDR[1] = Convert.ToDouble(textBox97.Text);
                    MLBB.EDDistance[1] = Convert.ToDouble(textBox96.Text);
                    MLBB.EDBarsNumbers[1] = Convert.ToInt32(textBox95.Text);
                    MLBB.EDDR[2] = Convert.ToDouble(textBox91.Text);
                    MLBB.EDDistance[2] = Convert.ToDouble(textBox90.Text);
                    MLBB.EDBarsNumbers[2] = Convert.ToInt32(textBox89.Text);
                    MLBB.EDDR[3] = Convert.ToDouble(textBox85.Text);
                    MLBB.EDDistance[3] = Convert.ToDouble(textBox84.Text);
                    MLBB.EDBarsNumbers[3] = Convert.ToInt32(textBox83.Text);
                    MLBB.EDDR[4] = Convert.ToDouble(textBox79.Text);
                    MLBB.EDDistance[4] = Convert.ToDouble(textBox78.Text);
                    MLBB.EDBarsNumbers[4] = Convert.ToInt32(textBox77.Text);
                    zz = MLBB.Width;
                    yy = MLBB.Height;
                    zz1 = 1.5 * TIEDR;
                    MLBB.PointNumbers = 5;
                    MLBB.PointXR[1] = xa - zz / 2;
                    MLBB.PointYR[1] = ya + yy / 2;
                    MLBB.PointXR[2] = xa + zz / 2;
                    MLBB.PointYR[2] = ya + yy / 2;
                    MLBB.PointXR[3] = xa + zz / 2;
                    MLBB.PointYR[3] = ya - yy / 2;
                    MLBB.PointXR[4] = xa - zz / 2;
                    MLBB.PointYR[4] = ya - yy / 2;
                    MLBB.PointXR[5] = MLBB.PointXR[1];
                    MLBB.PointYR[5] = MLBB.PointYR[1];

                    MLBB.EDX1R[1] = MLBB.PointXR[1] + zz1;
                    MLBB.EDY1R[1] = MLBB.PointYR[1];
                    MLBB.EDX2R[1] = MLBB.PointXR[2] - zz1;
                    MLBB.EDY2R[1] = MLBB.PointYR[2];

                    MLBB.EDX1R[2] = MLBB.PointXR[2];
                    MLBB.EDY1R[2] = MLBB.PointYR[2] - zz1;
                    MLBB.EDX2R[2] = MLBB.PointXR[3];
                    MLBB.EDY2R[2] = MLBB.PointYR[3] + zz1;

                    MLBB.EDX1R[3] = MLBB.PointXR[3] - zz1;
                    MLBB.EDY1R[3] = MLBB.PointYR[3];
                    MLBB.EDX2R[3] = MLBB.PointXR[4] + zz1;
                    MLBB.EDY2R[3] = MLBB.PointYR[4];

                    MLBB.EDX1R[4] = MLBB.PointXR[4];
                    MLBB.EDY1R[4] = MLBB.PointYR[4] + zz1;
                    MLBB.EDX2R[4] = MLBB.PointXR[1];
                    MLBB.EDY2R[4] = MLBB.PointYR[1] - zz1;

                    MLBB.CornerDR[1] = zz1; MLBB.CornerXR[1] = MLBB.EDX1R[1]; MLBB.CornerYR[1] = MLBB.EDY2R[4];
                    MLBB.CornerDR[2] = zz1; MLBB.CornerXR[2] = MLBB.EDX2R[1]; MLBB.CornerYR[2] = MLBB.EDY1R[2];
                    MLBB.CornerDR[3] = zz1; MLBB.CornerXR[3] = MLBB.EDX1R[3]; MLBB.CornerYR[3] = MLBB.EDY2R[2];
                    MLBB.CornerDR[4] = zz1; MLBB.CornerXR[4] = MLBB.EDX2R[3]; MLBB.CornerYR[4] = MLBB.EDY1R[4];

                    // Right flange hook angles and lengths. comboBox3 picks its closing corner,
                    // with the same mapping as the stem.
                    dl = (float)Convert.ToDouble(textBox109.Text);    //startangle
                    dsa = (float)Convert.ToDouble(textBox108.Text);   //endangle
                    ds = (float)Convert.ToDouble(textBox107.Text);    //startL
                    dxR = (float)Convert.ToDouble(textBox106.Text);   //endL
                    MLBB.AnyPoint = comboBox3.SelectedIndex + 1;
                    MLBB.StartL =  System.Math.Round(ds, r1);
                    MLBB.StartAngle = (float)dl;
                    MLBB.EndL = System.Math.Round(dxR, r1);
                    MLBB.EndAngle = (float)dsa;
                    if (comboBox3.SelectedIndex == 0)
                    {
                        MLBB.CornerDR[5] = zz1; MLBB.CornerXR[5] = MLBB.EDX1R[1]; MLBB.CornerYR[5] = MLBB.EDY2R[4];
                        MLBB.CornerAngle1[1] = 90; MLBB.CornerAngle2[1] = (float)(180 - dl);
                        MLBB.CornerAngle1[2] = 0; MLBB.CornerAngle2[2] = 90;
                        MLBB.CornerAngle1[3] = 270; MLBB.CornerAngle2[3] = 90;
                        MLBB.CornerAngle1[4] = 180; MLBB.CornerAngle2[4] = 90;
                        MLBB.CornerAngle1[5] = (float)dsa; MLBB.CornerAngle2[5] = (float)(180 - dsa);
                        Rangle = MLBB.CornerAngle1[1];
                        Rangle1 = MLBB.CornerAngle2[1];
                        xeR = MLBB.CornerXR[1];
                        yeR = MLBB.CornerYR[1];
                    }
                    if (comboBox3.SelectedIndex == 1)
                    {
                        MLBB.CornerDR[5] = zz1; MLBB.CornerXR[5] = MLBB.EDX2R[1]; MLBB.CornerYR[5] = MLBB.EDY1R[2];
                        MLBB.CornerAngle1[1] = 90; MLBB.CornerAngle2[1] = 90;
                        MLBB.CornerAngle1[2] = 0; MLBB.CornerAngle2[2] = (float)(180 - dl);
                        MLBB.CornerAngle1[3] = 270; MLBB.CornerAngle2[3] = 90;
                        MLBB.CornerAngle1[4] = 180; MLBB.CornerAngle2[4] = 90;
                        MLBB.CornerAngle1[5] = (float)(360 - (90 - dsa)); MLBB.CornerAngle2[5] = (float)(90 - dsa);
                        Rangle = MLBB.CornerAngle1[2];
                        Rangle1 = MLBB.CornerAngle2[2];
                        xeR = MLBB.CornerXR[2];
                        yeR = MLBB.CornerYR[2];
                    }
                    if (comboBox3.SelectedIndex == 2)
                    {
                        MLBB.CornerDR[5] = zz1; MLBB.CornerXR[5] = MLBB.EDX1R[3]; MLBB.CornerYR[5] = MLBB.EDY2R[2];
                        MLBB.CornerAngle1[1] = 90; MLBB.CornerAngle2[1] = 90;
                        MLBB.CornerAngle1[2] = 0; MLBB.CornerAngle2[2] = 90;
                        MLBB.CornerAngle1[3] = 270; MLBB.CornerAngle2[3] = (float)(180 - dl);
                        MLBB.CornerAngle1[4] = 180; MLBB.CornerAngle2[4] = 90;
                        MLBB.CornerAngle1[5] = (float)(180 + dsa); MLBB.CornerAngle2[5] = (float)(360 - (180 + dsa));
                        Rangle = MLBB.CornerAngle1[3];
                        Rangle1 = MLBB.CornerAngle2[3];
                        xeR = MLBB.CornerXR[3];
                        yeR = MLBB.CornerYR[3];
                    }
                    if (comboBox3.SelectedIndex == 3)
                    {
                        MLBB.CornerDR[5] = zz1; MLBB.CornerXR[5] = MLBB.EDX2R[3]; MLBB.CornerYR[5] = MLBB.EDY1R[4];
                        MLBB.CornerAngle1[1] = 90; MLBB.CornerAngle2[1] = 90;
                        MLBB.CornerAngle1[2] = 0; MLBB.CornerAngle2[2] = 90;
                        MLBB.CornerAngle1[3] = 270; MLBB.CornerAngle2[3] = 90;
                        MLBB.CornerAngle1[4] = 180; MLBB.CornerAngle2[4] = (float)(180 - dl);
                        MLBB.CornerAngle1[5] = (float)(90 + dsa); MLBB.CornerAngle2[5] = (float)(180 - (90 + dsa));
                        Rangle = MLBB.CornerAngle1[4];
                        Rangle1 = MLBB.CornerAngle2[4];
                        xeR = MLBB.CornerXR[4];
                        yeR = MLBB.CornerYR[4];
                    }

                    // Start and end hooks of the right flange tie, built as for the stem from this
                    // group's chosen bend and bend 5.
                    cwa = Rangle + Rangle1;
                    if (cwa > 360) cwa = cwa - 360;
                    xfR = (float)(xeR + zz1 * (System.Math.Cos(cwa * System.Math.PI / 180)));
                    yfR = (float)(yeR + zz1 * (System.Math.Sin(cwa * System.Math.PI / 180)));
                    cwa -= 90;
                    if (cwa < 0) cwa += 360;
                    x1R = (float)(xfR - ds * (System.Math.Cos(cwa * System.Math.PI / 180)));
                    y1R = (float)(yfR - ds * (System.Math.Sin(cwa * System.Math.PI / 180)));
                    MLBB.EDX1R[5] = xfR; MLBB.EDY1R[5] = yfR; MLBB.EDX2R[5] = x1R; MLBB.EDY2R[5] = y1R;
                    Rangle = MLBB.CornerAngle1[5];
                    Rangle1 = MLBB.CornerAngle2[5];
                    xeR = MLBB.CornerXR[5];
                    yeR = MLBB.CornerYR[5];

                    cwa = Rangle + Rangle1;
                    if (cwa > 360) cwa = cwa - 360;
                    xfR = (float)(xeR + zz1 * (System.Math.Cos(Rangle * System.Math.PI / 180)));
                    yfR = (float)(yeR + zz1 * (System.Math.Sin(Rangle * System.Math.PI / 180)));
                    Rangle += 90;
                    if (Rangle > 360) Rangle = Rangle - 360;
                    x1R = (float)(xfR - dxR * (System.Math.Cos(Rangle * System.Math.PI / 180)));
                    y1R = (float)(yfR - dxR * (System.Math.Sin(Rangle * System.Math.PI / 180)));
                    MLBB.EDX1R[6] = xfR; MLBB.EDY1R[6] = yfR; MLBB.EDX2R[6] = x1R; MLBB.EDY2R[6] = y1R;
                  
                    for (int TYE = 1; TYE <= 4; TYE++)
                    {
                        if (TYE == 1)
                        {
                            la1 = MLBB.CORDR[1] / 2;
                            x2R = MLBB.CORDR[2] / 2;
                            dsa = MLBB.Width - TIEDR - la1 - x2R;
                            TheEDnumber = MLBB.EDBarsNumbers[TYE];
                            // With width 31, tie 1 and corner bars 2 and 2, the top span is 28, so
                            // three bars sit 7 apart.
                            dxR = MLBB.EDDR[TYE];
                            wa = dsa / (TheEDnumber + 1);
                            xa = MLBB.PointXR[1] + TIEDR / 2 + la1;
                            ya = MLBB.PointYR[1] - TIEDR / 2 - dxR / 2;
                            for (int i11 = 1; i11 <= TheEDnumber; i11++)
                            {
                                k = k + 1;
                                BarsG newbb = new BarsG();
                                newbb.Scale = Scale;
                                newbb.XR = System.Math.Round(xa + i11 * wa, r1);
                                newbb.YR = System.Math.Round(ya, r1);
                                newbb.DR = dxR;
                                newbb.Selected = 0;
                                newbb.InLine = 0;
                                newbb.Type = 3;
                                newbb.InED = TYE;
                                newbb.InREC = l;
                                newbb.Corner = 0;
                                newbb.InCircle = 0;
                                F.BarG[k] = newbb;
                            }
                        }
                        if (TYE == 3)
                        {
                            la1 = MLBB.CORDR[3] / 2;
                            x2R = MLBB.CORDR[4] / 2;
                            dsa = MLBB.Width - TIEDR - la1 - x2R;
                            TheEDnumber = MLBB.EDBarsNumbers[TYE];
                            dxR = MLBB.EDDR[TYE];
                            wa = dsa / (TheEDnumber + 1);
                            xa = MLBB.PointXR[4] + TIEDR / 2 + x2R;
                            ya = MLBB.PointYR[4] + TIEDR / 2 + dxR / 2;
                            for (int i11 = 1; i11 <= TheEDnumber; i11++)
                            {
                                k = k + 1;
                                BarsG newbb = new BarsG();
                                newbb.Scale = Scale;
                                newbb.XR = System.Math.Round(xa + i11 * wa, r1);
                                newbb.YR = System.Math.Round(ya, r1);
                                newbb.DR = dxR;
                                newbb.Selected = 0;
                                newbb.InLine = 0;
                                newbb.Type = 3;
                                newbb.InED = TYE;
                                newbb.InREC = l;
                                newbb.Corner = 0;
                                newbb.InCircle = 0;
                                F.BarG[k] = newbb;
                            }
                        }
                        if (TYE == 2)
                        {
                            la1 = MLBB.CORDR[2] / 2;
                            x2R = MLBB.CORDR[3] / 2;
                            dsa = MLBB.Height - TIEDR - la1 - x2R;
                            TheEDnumber = MLBB.EDBarsNumbers[TYE];
                            dxR = MLBB.EDDR[TYE];
                            wa = dsa / (TheEDnumber + 1);
                            xa = MLBB.PointXR[3] - TIEDR / 2 - dxR / 2;
                            ya = MLBB.PointYR[3] + TIEDR / 2 + x2R;
                            for (int i11 = 1; i11 <= TheEDnumber; i11++)
                            {
                                k = k + 1;
                                BarsG newbb = new BarsG();
                                newbb.Scale = Scale;
                                newbb.XR = System.Math.Round(xa, r1);
                                newbb.YR = System.Math.Round(ya + i11 * wa, r1);
                                newbb.DR = dxR;
                                newbb.Selected = 0;
                                newbb.InLine = 0;
                                newbb.Type = 3;
                                newbb.InED = TYE;
                                newbb.InREC = l;
                                newbb.Corner = 0;
                                newbb.InCircle = 0;
                                F.BarG[k] = newbb;
                            }
                        }
                        if (TYE == 4)
                        {
                            la1 = MLBB.CORDR[4] / 2;
                            x2R = MLBB.CORDR[1] / 2;
                            dsa = MLBB.Height - TIEDR - la1 - x2R;
                            TheEDnumber = MLBB.EDBarsNumbers[TYE];
                            dxR = MLBB.EDDR[TYE];
                            wa = dsa / (TheEDnumber + 1);
                            xa = MLBB.PointXR[4] + TIEDR / 2 + dxR / 2;
                            ya = MLBB.PointYR[4] + TIEDR / 2 + la1;
                            for (int i11 = 1; i11 <= TheEDnumber; i11++)
                            {
                                k = k + 1;
                                BarsG newbb = new BarsG();
                                newbb.Scale = Scale;
                                newbb.XR = System.Math.Round(xa, r1);
                                newbb.YR = System.Math.Round(ya + i11 * wa, r1);
                                newbb.DR = dxR;
                                newbb.Selected = 0;
                                newbb.InLine = 0;
                                newbb.Type = 3;
                                newbb.InED = TYE;
                                newbb.InREC = l;
                                newbb.Corner = 0;
                                newbb.InCircle = 0;
                                F.BarG[k] = newbb;
                            }
                        }
                    }
                    for (int i11 = 1; i11 <= 4; i11++)
                    {
                        k = k + 1;
                        BarsG newbb = new BarsG();
                        newbb.Scale = Scale;
                        dxR = MLBB.CORDR[i11];
                        if (i11 == 1)
                        {
                            // Right flange corner bars use outline points 5, 6, 7 and 8, with the
                            // right flange covers.
                            newbb.XR = System.Math.Round(TEE.PointXReal[5] + CrnrX[i11] * (dxR / 2) + CrnrX[i11] * TIEDR + CrnrX[i11] * TEE.ED4RCoverR, r1);
                            newbb.YR = System.Math.Round(TEE.PointYReal[5] + CrnrY[i11] * (dxR / 2) + CrnrY[i11] * TIEDR + CrnrY[i11] * TEE.ED1RCoverR, r1);
                        }
                        if (i11 == 2)
                        {
                            // Corners 2 and 3 take x from points 6 and 7 at the wall's right end,
                            // with the right-side cover ED2RCoverR. Corners 1 and 4 use points 5
                            // and 8 on the flange's inner face, with ED4RCoverR.
                            newbb.XR = System.Math.Round(TEE.PointXReal[6] + CrnrX[i11] * (dxR / 2) + CrnrX[i11] * TIEDR + CrnrX[i11] * TEE.ED2RCoverR, r1);
                            newbb.YR = System.Math.Round(TEE.PointYReal[6] + CrnrY[i11] * (dxR / 2) + CrnrY[i11] * TIEDR + CrnrY[i11] * TEE.ED1RCoverR, r1);
                        }
                        if (i11 == 3)
                        {
                            newbb.XR = System.Math.Round(TEE.PointXReal[7] + CrnrX[i11] * (dxR / 2) + CrnrX[i11] * TIEDR + CrnrX[i11] * TEE.ED2RCoverR, r1);
                            newbb.YR = System.Math.Round(TEE.PointYReal[7] + CrnrY[i11] * (dxR / 2) + CrnrY[i11] * TIEDR + CrnrY[i11] * TEE.ED3RCoverR, r1);
                        }
                        if (i11 == 4)
                        {
                            // With the flange bottom at y = -10 and an offset of 7 (bar 2, tie 1,
                            // cover 5), corner 4's y is -10 + 7 × CrnrY[4] before rounding.
                            newbb.XR = System.Math.Round(TEE.PointXReal[8] + CrnrX[i11] * (dxR / 2) + CrnrX[i11] * TIEDR + CrnrX[i11] * TEE.ED4RCoverR, r1);
                            newbb.YR = System.Math.Round(TEE.PointYReal[8] + CrnrY[i11] * (dxR / 2) + CrnrY[i11] * TIEDR + CrnrY[i11] * TEE.ED3RCoverR, r1);
                        }
                        newbb.DR = dxR;
                        newbb.Selected = 0;
                        newbb.InLine = 0;
                        newbb.Type = 4;
                        newbb.InED = 0;
                        newbb.InCircle = 0;
                        newbb.Corner = i11;
                        newbb.InREC = l;
                        F.BarG[k] = newbb;
                    }
                    F.MultiLineBarsG[l] = MLBB;
                    Myglobals.BarsNumber = k;
                    
                }
                // The three groups were appended in the order stem, left, right, so they take the
                // last three group slots.
                TEE.ApplyedToRecBars[1] = l - 2;
                TEE.ApplyedToRecBars[2] = l - 1;
                TEE.ApplyedToRecBars[3] = l;
                // HasReinforcment takes the combo index, which is always 1 inside this branch.
                TEE.HasReinforcment = comboBox1.SelectedIndex;               
                // Published before rotation, which sizes its list of group indices from
                // Myglobals.RecBarsNumber.
                Myglobals.RecBarsNumber = l;
            }
            else
            {
                // Removal branch: with no existing group there is nothing to remove, and the wall
                // is stored without reinforcement.
                if (SelectedStemBar != 0)
                {
                    // The new wall gets group links of zero and HasReinforcment 0. The old groups
                    // are then removed one at a time in the order stem, left, right, with nothing
                    // rebuilt.
                    TEE.ApplyedToRecBars[1] = 0;
                    TEE.ApplyedToRecBars[2] = 0;
                    TEE.HasReinforcment = 0;
                    // Clear the link from the old group before its slot is removed.
                    F.MultiLineBarsG[SelectedRecBar].InFlangedWallShape = 0;
                    // Bars of the stem group are deleted with the same step-back loop as in the
                    // rebuild path.
                    for (int i11 = 1; i11 <= k; i11++)
                    {
                        if (F.BarG[i11].InREC == SelectedRecBar)
                        {
                            k = k - 1;

                            for (int j11 = i11; j11 <= k; j11++)
                            {
                                F.BarG[j11] = F.BarG[j11 + 1];
                            }
                            i11 = i11 - 1;
                        }
                    }
                    for (int i11 = 1; i11 <= k; i11++)
                    {
                        if (F.BarG[i11].InREC > SelectedRecBar)
                        {
                            F.BarG[i11].InREC = F.BarG[i11].InREC - 1;
                        }
                    }
                    // l still counts the stem group here, so the shift reaches the last slot. The
                    // count is lowered only after the renumbering loops.
                    for (int i11 = SelectedRecBar; i11 < l ; i11++)
                    {
                        F.MultiLineBarsG[i11] = F.MultiLineBarsG[i11 + 1];
                    }
                    //Corect RecShape
                    for (int i11 = 1; i11 <= j; i11++)
                    {
                        if (F.RecShapeG[i11].ApplyedToRecBars > SelectedRecBar)
                        {
                            F.RecShapeG[i11].ApplyedToRecBars = F.RecShapeG[i11].ApplyedToRecBars - 1;
                        }
                    }
                    for (int i11 = 1; i11 <= n; i11++)
                    {
                        if (F.TeeShapeG[i11].ApplyedToRecBars[1] > SelectedRecBar)
                        {
                            F.TeeShapeG[i11].ApplyedToRecBars[1] = F.TeeShapeG[i11].ApplyedToRecBars[1] - 1;
                            F.TeeShapeG[i11].ApplyedToRecBars[2] = F.TeeShapeG[i11].ApplyedToRecBars[2] - 1;                           
                        }
                    }
                    // In this branch the shape array has not been shortened, so all m shapes are
                    // renumbered.
                    for (int i11 = 1; i11 <= m; i11++)
                    {
                        if (F.FlangedWallShapeG[i11].ApplyedToRecBars[1] > SelectedRecBar)
                        {
                            F.FlangedWallShapeG[i11].ApplyedToRecBars[1] = F.FlangedWallShapeG[i11].ApplyedToRecBars[1] - 1;
                            F.FlangedWallShapeG[i11].ApplyedToRecBars[2] = F.FlangedWallShapeG[i11].ApplyedToRecBars[2] - 1;
                            F.FlangedWallShapeG[i11].ApplyedToRecBars[3] = F.FlangedWallShapeG[i11].ApplyedToRecBars[3] - 1;
                        }
                    }
                    // Each removed group shortens the group count by one before the next group is
                    // handled, so its index is adjusted against the count that is now smaller.
                    l = l - 1;                    
                    if (LDBar > SelectedRecBar) LDBar = LDBar - 1;
                    if (RDBar > SelectedRecBar) RDBar = RDBar - 1;
                    // The left flange index may have just moved down one slot, so it is adjusted
                    // before use.
                    F.MultiLineBarsG[LDBar].InFlangedWallShape = 0;
                    // The same deletion for the left group's bars, now using the adjusted LDBar.
                    for (int i11 = 1; i11 <= k; i11++)
                    {
                        if (F.BarG[i11].InREC == LDBar)
                        {
                            k = k - 1;

                            for (int j11 = i11; j11 <= k; j11++)
                            {
                                F.BarG[j11] = F.BarG[j11 + 1];
                            }
                            i11 = i11 - 1;
                        }
                    }
                    for (int i11 = 1; i11 <= k; i11++)
                    {
                        if (F.BarG[i11].InREC > LDBar)
                        {
                            F.BarG[i11].InREC = F.BarG[i11].InREC - 1;
                        }
                    }
                    for (int i11 = LDBar; i11 < l ; i11++)
                    {
                        F.MultiLineBarsG[i11] = F.MultiLineBarsG[i11 + 1];
                    }
                    //Corect RecShape
                    for (int i11 = 1; i11 <= j; i11++)
                    {
                        if (F.RecShapeG[i11].ApplyedToRecBars > LDBar)
                        {
                            F.RecShapeG[i11].ApplyedToRecBars = F.RecShapeG[i11].ApplyedToRecBars - 1;
                        }
                    }
                       
                    for (int i11 = 1; i11 <= n; i11++)
                    {
                        if (F.TeeShapeG[i11].ApplyedToRecBars[1] > LDBar)
                        {
                            F.TeeShapeG[i11].ApplyedToRecBars[1] = F.TeeShapeG[i11].ApplyedToRecBars[1] - 1;
                            F.TeeShapeG[i11].ApplyedToRecBars[2] = F.TeeShapeG[i11].ApplyedToRecBars[2] - 1;                            
                        }
                    }
                    // All m walls are checked here too, and a wall whose left link is past the
                    // removed group gets all three links decreased.
                    for (int i11 = 1; i11 <= m; i11++)
                    {
                        if (F.FlangedWallShapeG[i11].ApplyedToRecBars[2] > LDBar)
                        {
                            F.FlangedWallShapeG[i11].ApplyedToRecBars[2] = F.FlangedWallShapeG[i11].ApplyedToRecBars[2] - 1;
                            F.FlangedWallShapeG[i11].ApplyedToRecBars[1] = F.FlangedWallShapeG[i11].ApplyedToRecBars[1] - 1;
                            F.FlangedWallShapeG[i11].ApplyedToRecBars[3] = F.FlangedWallShapeG[i11].ApplyedToRecBars[3] - 1;
                        }
                    }
                    l = l - 1;                   
                    // The right flange index may have moved down twice, once for the stem group
                    // and once for the left group.
                    if (RDBar > LDBar) RDBar = RDBar - 1;
                    // Start with stem 2, left 3, right 4 and l = 5. Removing the stem gives l = 4,
                    // left 2 and right 3. Removing the left gives l = 3 and right 2. Removing the
                    // right leaves l = 2.
                    F.MultiLineBarsG[RDBar].InFlangedWallShape = 0;
                    for (int i11 = 1; i11 <= k; i11++)
                    {
                        if (F.BarG[i11].InREC == RDBar)
                        {
                            k = k - 1;

                            for (int j11 = i11; j11 <= k; j11++)
                            {
                                F.BarG[j11] = F.BarG[j11 + 1];
                            }
                            i11 = i11 - 1;
                        }
                    }
                    for (int i11 = 1; i11 <= k; i11++)
                    {
                        if (F.BarG[i11].InREC > RDBar)
                        {
                            F.BarG[i11].InREC = F.BarG[i11].InREC - 1;
                        }
                    }
                    // By now l has dropped twice, so the shift covers only the groups still
                    // counted.
                    for (int i11 = RDBar; i11 < l ; i11++)
                    {
                        F.MultiLineBarsG[i11] = F.MultiLineBarsG[i11 + 1];
                    }
                    //Corect RecShape
                    for (int i11 = 1; i11 <= j; i11++)
                    {
                        if (F.RecShapeG[i11].ApplyedToRecBars > RDBar)
                        {
                            F.RecShapeG[i11].ApplyedToRecBars = F.RecShapeG[i11].ApplyedToRecBars - 1;
                        }
                    }
                    for (int i11 = 1; i11 <= n; i11++)
                    {
                        if (F.TeeShapeG[i11].ApplyedToRecBars[1] > RDBar)
                        {
                            F.TeeShapeG[i11].ApplyedToRecBars[1] = F.TeeShapeG[i11].ApplyedToRecBars[1] - 1;
                            F.TeeShapeG[i11].ApplyedToRecBars[2] = F.TeeShapeG[i11].ApplyedToRecBars[2] - 1;
                        }
                    }
                    for (int i11 = 1; i11 <= m; i11++)
                    {
                        if (F.FlangedWallShapeG[i11].ApplyedToRecBars[3] > RDBar)
                        {
                            F.FlangedWallShapeG[i11].ApplyedToRecBars[2] = F.FlangedWallShapeG[i11].ApplyedToRecBars[2] - 1;
                            F.FlangedWallShapeG[i11].ApplyedToRecBars[1] = F.FlangedWallShapeG[i11].ApplyedToRecBars[1] - 1;
                            F.FlangedWallShapeG[i11].ApplyedToRecBars[3] = F.FlangedWallShapeG[i11].ApplyedToRecBars[3] - 1;
                        }
                    }
                    l = l - 1;                    
                    // Both counts are published before the rotation step, which reads them from
                    // Myglobals.
                    Myglobals.RecBarsNumber = l;
                    Myglobals.BarsNumber = k;
                }
            }            
            // Rotation is applied after the groups are built, always about the wall centre (a, b).
            TEE.RotationAngle = (float)RotationAngle;
            // Rotation is skipped only for an angle of exactly 0. Any other value turns the
            // outline, the linked groups and their bars.
            if (RotationAngle != 0)
            {
            // xa2 and ya2 hold each rotated point before it is written back.
            double xa2, ya2;
            // Degree-to-radian factor.
            double Pi = System.Math.PI / 180;
            // rr1 is the twelve outline corners. The group loops use rr1 + 1 = 13 entries, and the
            // scratch arrays get rr1 + 2 = 14 slots so that index 13 fits.
            int rr1 = 12;            
            double[] xat = new double[rr1 + 2];
            double[] yat = new double[rr1 + 2];
            double[] xat1 = new double[rr1 + 2];
            double[] yat1 = new double[rr1 + 2];
            double[] xat2 = new double[rr1 + 2];
            double[] yat2 = new double[rr1 + 2];
            double[] xeR1 = new double[rr1 + 2];
            double[] yeR1 = new double[rr1 + 2];
            for (int i11 = 1; i11 <= rr1; i11++)
            {                
                // Offsets are taken from (a, b), the centre typed in the dialog, so the pivot is
                // the wall centre before any rotation.
                xat[i11] = TEE.PointXReal[i11] - a;             
                yat[i11] = TEE.PointYReal[i11] - b;           
            }
            xa2 = 0; ya2 = 0;
            for (int i11 = 1; i11 <= rr1; i11++)
            {
                // Using -angle in this form rotates counterclockwise by RotationAngle. Example: 90
                // degrees turns the offset (10, 0) into (0, 10).
                xa2 = xat[i11] * System.Math.Cos(Pi * (-1 * RotationAngle)) + yat[i11] * System.Math.Sin(Pi * (-1 * RotationAngle));
                ya2 = -xat[i11] * System.Math.Sin(Pi * (-1 * RotationAngle)) + yat[i11] * System.Math.Cos(Pi * (-1 * RotationAngle));
                xa2 = xa2 + a;
                ya2 = ya2 + b;
                TEE.PointXReal[i11] = xa2;
                TEE.PointYReal[i11] = ya2;
            }

            // Collect every group linked to this wall. After the add branch these are its three
            // new groups. After the removal branch their links were cleared, so only other groups
            // pointing at this shape index would match.
            int[] allNumbers = new int[Myglobals.RecBarsNumber + 1];
            for (int i11 = 1; i11 <= Myglobals.RecBarsNumber; i11++)
                allNumbers[i11] = i11;

            int[] MLBBpoints = allNumbers
                .Where(x => F.MultiLineBarsG[x].InFlangedWallShape == SelectedFlangedWallShape)
                .ToArray();
                       
            // Each matched group is turned as a whole: its edge ends, rectangle corners, bend
            // centres and bend start directions, and then every bar whose InREC names it.
            for (int j11 = 0; j11 < MLBBpoints.Length; j11++)
            {
                int i11 = MLBBpoints[j11];
                // Thirteen entries are rotated for each group, so every per-group array must have
                // room for index 13, even though only a few are filled here.
                for (int i11a = 1; i11a <= rr1 + 1; i11a++)
                {
                    // All four point sets are copied as offsets from (a, b) before any of them is
                    // overwritten. The next loop rotates each set with the same matrix.
                    xat[i11a] = F.MultiLineBarsG[i11].EDX1R[i11a] - a;
                    yat[i11a] = F.MultiLineBarsG[i11].EDY1R[i11a] - b;
                    xat1[i11a] = F.MultiLineBarsG[i11].EDX2R[i11a] - a;
                    yat1[i11a] = F.MultiLineBarsG[i11].EDY2R[i11a] - b;
                    xat2[i11a] = F.MultiLineBarsG[i11].PointXR[i11a] - a;
                    yat2[i11a] = F.MultiLineBarsG[i11].PointYR[i11a] - b;
                    xeR1[i11a] = F.MultiLineBarsG[i11].CornerXR[i11a] - a;
                    yeR1[i11a] = F.MultiLineBarsG[i11].CornerYR[i11a] - b;
                }
                for (int i11a = 1; i11a <= rr1 + 1; i11a++)
                {
                    // With RotationAngle 90 and a = b = 0, an edge end at (144.5, 7.5) moves to
                    // (-7.5, 144.5).
                    xa2 = xat[i11a] * System.Math.Cos(Pi * (-1 * RotationAngle)) + yat[i11a] * System.Math.Sin(Pi * (-1 * RotationAngle));
                    ya2 = -xat[i11a] * System.Math.Sin(Pi * (-1 * RotationAngle)) + yat[i11a] * System.Math.Cos(Pi * (-1 * RotationAngle));
                    xa2 = xa2 + a;
                    ya2 = ya2 + b;
                    F.MultiLineBarsG[i11].EDX1R[i11a] = xa2;
                    F.MultiLineBarsG[i11].EDY1R[i11a] = ya2;
                    xa2 = xat1[i11a] * System.Math.Cos(Pi * (-1 * RotationAngle)) + yat1[i11a] * System.Math.Sin(Pi * (-1 * RotationAngle));
                    ya2 = -xat1[i11a] * System.Math.Sin(Pi * (-1 * RotationAngle)) + yat1[i11a] * System.Math.Cos(Pi * (-1 * RotationAngle));
                    xa2 = xa2 + a;
                    ya2 = ya2 + b;
                    F.MultiLineBarsG[i11].EDX2R[i11a] = xa2;
                    F.MultiLineBarsG[i11].EDY2R[i11a] = ya2;

                    xa2 = xat2[i11a] * System.Math.Cos(Pi * (-1 * RotationAngle)) + yat2[i11a] * System.Math.Sin(Pi * (-1 * RotationAngle));
                    ya2 = -xat2[i11a] * System.Math.Sin(Pi * (-1 * RotationAngle)) + yat2[i11a] * System.Math.Cos(Pi * (-1 * RotationAngle));
                    xa2 = xa2 + a;
                    ya2 = ya2 + b;
                    F.MultiLineBarsG[i11].PointXR[i11a] = xa2;
                    F.MultiLineBarsG[i11].PointYR[i11a] = ya2;

                    xa2 = xeR1[i11a] * System.Math.Cos(Pi * (-1 * RotationAngle)) + yeR1[i11a] * System.Math.Sin(Pi * (-1 * RotationAngle));
                    ya2 = -xeR1[i11a] * System.Math.Sin(Pi * (-1 * RotationAngle)) + yeR1[i11a] * System.Math.Cos(Pi * (-1 * RotationAngle));
                    xa2 = xa2 + a;
                    ya2 = ya2 + b;
                    F.MultiLineBarsG[i11].CornerXR[i11a] = xa2;
                    F.MultiLineBarsG[i11].CornerYR[i11a] = ya2;
                    // Bend start directions turn with the section. They are wrapped once back
                    // below 360 and rounded to 3 decimals. The sweeps in CornerAngle2 are
                    // unchanged by rotation.
                    cwa = System.Math.Round(F.MultiLineBarsG[i11].CornerAngle1[i11a] + RotationAngle, 3);
                    // Wrapped once: a start direction of 270 with RotationAngle 120 gives 390,
                    // which is stored as 30.
                    if (cwa >= 360) cwa = System.Math.Round(cwa - 360, 3);
                    F.MultiLineBarsG[i11].CornerAngle1[i11a] = (float)cwa;
                }
            
                // Bars are matched to the group through InREC, using the global bar count stored
                // above.
                int[] allpoints = new int[Myglobals.BarsNumber + 1];
                for (int i11a = 1; i11a <= Myglobals.BarsNumber; i11a++)
                    allpoints[i11a] = i11a;

                // Bars are found through InREC over the range Myglobals.BarsNumber gives, and that
                // count was published after the last bar was appended.
                int[] selectedPoints1 = allpoints
                    .Where(x => F.BarG[x].InREC == i11)
                    .ToArray();
                           
                // Bars turn with the same pivot and angle as their group, so they keep their
                // places relative to the tie.
                for (int jj = 0; jj < selectedPoints1.Length; jj++)
                {
                    int i11a = selectedPoints1[jj];
                    double xa1 = F.BarG[i11a].XR - a;
                    double ya1 = F.BarG[i11a].YR - b;
                    xa2 = xa1 * System.Math.Cos(Pi * (-1 * RotationAngle)) + ya1 * System.Math.Sin(Pi * (-1 * RotationAngle));
                    ya2 = -xa1 * System.Math.Sin(Pi * (-1 * RotationAngle)) + ya1 * System.Math.Cos(Pi * (-1 * RotationAngle));
                    xa2 = xa2 + a;
                    ya2 = ya2 + b;
                        // Rotated bar positions are rounded to 4 decimals, the same as r1.
                        F.BarG[i11a].XR = System.Math.Round(xa2, 4);
                        F.BarG[i11a].YR = System.Math.Round(ya2, 4);
                }
            }
        }
            // Scale is set on the wall just before it is stored; every group and bar built above
            // got the same value.
            TEE.Scale = Scale;
            // Write the wall into its slot, which is m after the add branch. This happens after
            // rotation, so the stored outline is the rotated one.
            F.FlangedWallShapeG[SelectedFlangedWallShape] = TEE;
            // Redraw the whole section view before closing the dialog.
            g98 = new DROWcls();
            g98.Render2d();
            this.Close();
        }


    }
}
