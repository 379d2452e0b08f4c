/*
 * Builds a concrete cross-section outline (L, box, pipe or cross) from a center, a width, a height
 * and two thicknesses, then places ties and longitudinal bars inside it. Rebuild clamps the sizes
 * and fills the 1-based outline and hole arrays. BuildReinforcement relies on those arrays,
 * because a bar is kept only if Contains puts it inside the outline and outside any hole. L, box
 * and cross sections use rectangular cages driven by per-corner and per-edge settings, which are
 * loaded with defaults while their set flag is zero. Pipes use concentric rings, and any other
 * kind offsets the outline inward. NextBarDiameter is shared state that carries each cage's or
 * ring's bar size into AddCageBar and AddRebar.
 */
using System;

namespace MIBEZO
{
    public class ProfileShapes
    {
        /// <summary>
        /// 1 is an L, 2 a box, 3 a pipe and 4 a cross; for any other value Rebuild leaves the
        /// outline empty.
        /// </summary>
        public int Kind;
        public int Selected;

        public double CenterX;
        public double CenterY;
        public int CenterX2D;
        public int CenterY2D;

        public double Width;
        public double Height;
        /// <summary>
        /// Meaning depends on Kind: for an L it is the depth of the top leg, for a box the top and
        /// bottom walls, for a pipe the wall, and for a cross the width of the vertical arm.
        /// Thickness2 is the L's left-leg width, the box side walls and the cross horizontal-arm
        /// depth.
        /// </summary>
        public double Thickness;
        public double Thickness2;

        public int ConcreteMaterial;
        public int SteelMaterial;
        public int SteelMaterial2;

        public int PointCount;
        /// <summary>
        /// Outline vertices are 1-based with slot 0 unused, so 33 slots hold up to 32 points, which
        /// is the pipe's count.
        /// </summary>
        public double[] PointXReal = new double[33];
        public double[] PointYReal = new double[33];
        public int[] PointX2D = new int[33];
        public int[] PointY2D = new int[33];

        public int HoleCount;
        /// <summary>
        /// Hole vertices are filled only for a box (4) or a pipe (32); a HoleCount below 3 turns
        /// off the hole test in the bar checks.
        /// </summary>
        public double[] HoleX = new double[33];
        public double[] HoleY = new double[33];
        public int[] HoleX2D = new int[33];
        public int[] HoleY2D = new int[33];

        /// <summary>
        /// Only the value 1 lets BuildReinforcement place anything; otherwise every tie and bar
        /// count stays zero.
        /// </summary>
        public int HasReinforcement;

        public double Cover = 25;
        public double BarDiameter = 16;
        /// <summary>
        /// Number of intermediate bars along each edge for polygon reinforcement; for pipes it is
        /// the outer ring's bar count, and values under 3 become 8.
        /// </summary>
        public int BarsPerEdge = 1;

        public double TieDiameter = 10;
        public double TieSpacing = 150;
        /// <summary>
        /// Tie nodes are 1-based: a rectangular cage writes 4, a pipe circle 32, and a polygon one
        /// per outline vertex.
        /// </summary>
        public int TieCount;
        public double[] TieX = new double[33];
        public double[] TieY = new double[33];
        public int[] TieX2D = new int[33];
        public int[] TieY2D = new int[33];

        /// <summary>
        /// Second cage's tie nodes: the flange cage of an L or cross, or box cage 3 along the top
        /// wall.
        /// </summary>
        public int FlangeTieCount;
        public double[] FlangeTieX = new double[9];
        public double[] FlangeTieY = new double[9];
        public int[] FlangeTieX2D = new int[9];
        public int[] FlangeTieY2D = new int[9];

        /// <summary>
        /// Tie nodes of box cage 2, the right wall.
        /// </summary>
        public int RightTieCount;
        public double[] RightTieX = new double[9];
        public double[] RightTieY = new double[9];
        public int[] RightTieX2D = new int[9];
        public int[] RightTieY2D = new int[9];

        /// <summary>
        /// Tie nodes of box cage 4, the bottom wall.
        /// </summary>
        public int BottomTieCount;
        public double[] BottomTieX = new double[9];
        public double[] BottomTieY = new double[9];
        public int[] BottomTieX2D = new int[9];
        public int[] BottomTieY2D = new int[9];

        /// <summary>
        /// Indexed [cage 1..4, slot 1..4]: BoxTie is the tie diameter, BoxCorner a corner-bar
        /// diameter (0 drops that bar), BoxEdgeN the intermediate bar count on an edge and BoxEdgeD
        /// those bars' diameter.
        /// </summary>
        public int[] BoxTie = new int[5];
        public int[,] BoxCorner = new int[5, 5];
        public int[,] BoxEdgeN = new int[5, 5];
        public int[,] BoxEdgeD = new int[5, 5];

        /// <summary>
        /// While zero, BuildReinforcement loads SetEtabsBoxDefaults, which sets it to 1 so that
        /// later edits are kept.
        /// </summary>
        public int BoxCageSet;

        /// <summary>
        /// Tie diameters of the web and flange cages of an L or cross; AddRectCage turns values
        /// under 1 into 12.
        /// </summary>
        public int WebTie = 12;
        public int FlangeTie = 12;

        /// <summary>
        /// Same 1-based corner and edge layout as the box arrays, for the single web cage.
        /// </summary>
        public int[] WebCorner = new int[5];
        public int[] WebEdgeN = new int[5];
        public int[] WebEdgeD = new int[5];

        public int[] FlangeCorner = new int[5];
        public int[] FlangeEdgeN = new int[5];
        public int[] FlangeEdgeD = new int[5];

        /// <summary>
        /// Shared by L and cross sections; while zero, the matching defaults are loaded.
        /// </summary>
        public int LCageSet;

        /// <summary>
        /// Bars are 1-based, and both add methods stop at RebarX.Length - 1, which is 239 bars;
        /// RebarD holds each bar's diameter.
        /// </summary>
        public int RebarCount;
        public double[] RebarX = new double[4 * 60];
        public double[] RebarY = new double[4 * 60];
        public double[] RebarD = new double[4 * 60];


        /// <summary>
        /// 1 selects the two-ring pipe layout, which uses the Inner settings; any other value gives
        /// one ring.
        /// </summary>
        public int PipeCageSet;

        /// <summary>
        /// InnerRotation is in degrees and turns only the inner bar ring.
        /// </summary>
        public double InnerCover = 111;       // inner outer covering
        public double InnerBarDiameter = 25;  // inner outer bars
        public int InnerBarCount = 8;         // inner outer bar count
        public double InnerTieDiameter = 12;
        public double InnerRotation = 0;      
        public int InnerTieCount;
        public double[] InnerTieX = new double[33];
        public double[] InnerTieY = new double[33];
        public int[] InnerTieX2D = new int[33];
        public int[] InnerTieY2D = new int[33];


        /// <summary>
        /// It is reset to 0 after each cage or ring, so bars added later fall back to BarDiameter.
        /// </summary>
        private double NextBarDiameter;//if positive, run this bar diameter

        /// <summary>
        /// Unknown values, including 0, give the generic name.
        /// </summary>
        public static string KindName(int kind)
        {
            if (kind == 1) return "L-Shape";
            if (kind == 2) return "Box";
            if (kind == 3) return "Pipe";
            if (kind == 4) return "Cross";
            return "Shape";
        }

        /// <summary>
        /// Sizes are clamped before building: the width is at least 1, a pipe is made square, a
        /// height under 1 takes the width, and a second thickness under 1 copies the first.
        /// </summary>
        public void Rebuild()
        {
            if (Width < 1) Width = 1;
            if (Kind == 3) Height = Width;
            if (Height < 1) Height = Width;
            if (Thickness < 1) Thickness = 1;
            if (Thickness2 < 1) Thickness2 = Thickness;

            // Counts are cleared so that an unknown Kind ends with no outline, and
            // BuildReinforcement then returns early because PointCount is below 3.
            PointCount = 0;
            HoleCount = 0;

            if (Kind == 1) BuildL();
            else if (Kind == 2) BuildBox();
            else if (Kind == 3) BuildPipe();
            else if (Kind == 4) BuildCross();
        }

        /// <summary>
        /// Writes one 1-based outline vertex rounded to 3 decimals; callers set PointCount
        /// themselves.
        /// </summary>
        private void Put(int i, double x, double y)
        {
            PointXReal[i] = Math.Round(x, 3);
            PointYReal[i] = Math.Round(y, 3);
        }

        private void PutHole(int i, double x, double y)
        {
            HoleX[i] = Math.Round(x, 3);
            HoleY[i] = Math.Round(y, 3);
        }

        /// <summary>
        /// Six vertices starting at the bottom-left corner: a left leg of width Thickness2 running
        /// the full height, and a top leg of depth Thickness running the full width.
        /// </summary>
        private void BuildL()
        {
            // Each leg is clamped to leave at least 1 unit of the other; for example, Width 300
            // with Thickness2 400 gives tf = 299. The clamped values are written back for
            // BuildLCages.
            double tf = Math.Min(Thickness2, Math.Max(1, Width - 1));
            double tw = Math.Min(Thickness, Math.Max(1, Height - 1));
            Thickness2 = tf;
            Thickness = tw;
            double x = CenterX - Width / 2;
            double y = CenterY - Height / 2;

            PointCount = 6;
            Put(1, x, y);
            Put(2, x + tf, y);
            Put(3, x + tf, y + Height - tw);
            Put(4, x + Width, y + Height - tw);
            Put(5, x + Width, y + Height);
            Put(6, x, y + Height);
        }

        /// <summary>
        /// Sets LCageSet so that BuildReinforcement stops overwriting later edits. The cover
        /// becomes 40 only when it is not positive. In BuildLCages, slots 2 and 4 are the web
        /// cage's right and left edges, but the flange cage reads its pairs swapped, so there they
        /// are its top and bottom edges.
        /// </summary>
        public void SetEtabsLDefaults()
        {
            LCageSet = 1;
            if (Cover <= 0) Cover = 40;
            WebTie = 12;
            FlangeTie = 12;
            TieDiameter = 12;
            BarDiameter = 25;
            for (int i = 1; i <= 4; i++)
            {
                WebCorner[i] = 25;
                FlangeCorner[i] = 25;
                WebEdgeD[i] = 25;
                FlangeEdgeD[i] = 25;
            }
            //web cage: one max bar mid top and bottom
            WebEdgeN[1] = 0; WebEdgeN[2] = 3; WebEdgeN[3] = 0; WebEdgeN[4] = 3;
            //flange cage: two max bars mid each edge
            FlangeEdgeN[1] = 0; FlangeEdgeN[2] = 4; FlangeEdgeN[3] = 0; FlangeEdgeN[4] = 4;
        }

        /// <summary>
        /// cross defaults, the same as the L-shape ones but with four edge bars on the web cage too
        /// </summary>
        public void SetEtabsCrossDefaults()
        {
            LCageSet = 1;
            if (Cover <= 0) Cover = 40;
            WebTie = 12;
            FlangeTie = 12;
            TieDiameter = 12;
            BarDiameter = 25;
            for (int i = 1; i <= 4; i++)
            {
                WebCorner[i] = 25;
                FlangeCorner[i] = 25;
                WebEdgeD[i] = 25;
                FlangeEdgeD[i] = 25;
            }
            // Slots 2 and 4 are the long sides of each cage: 4 bars go along each side of the
            // vertical arm and of the horizontal arm.
            WebEdgeN[1] = 0; WebEdgeN[2] = 4; WebEdgeN[3] = 0; WebEdgeN[4] = 4;
            FlangeEdgeN[1] = 0; FlangeEdgeN[2] = 4; FlangeEdgeN[3] = 0; FlangeEdgeN[4] = 4;
        }

        /// <summary>
        /// The outer rectangle plus a 4-vertex rectangular hole, inset by the wall thicknesses.
        /// </summary>
        private void BuildBox()
        {
            double tf = Thickness;
            double tw = Thickness2 < 1 ? Thickness : Thickness2;
            if (tf < 1) tf = 1;
            if (tw < 1) tw = 1;
            // A wall that would close the hole is cut to a quarter of the span; for example,
            // Height 400 with Thickness 250 gives 100. The walls are written back for
            // BuildBoxCages.
            if (tf * 2 >= Height) tf = Math.Max(1, Height / 4);
            if (tw * 2 >= Width) tw = Math.Max(1, Width / 4);
            Thickness = tf;
            Thickness2 = tw;

            double x = CenterX - Width / 2;
            double y = CenterY - Height / 2;

            PointCount = 4;
            Put(1, x, y);
            Put(2, x + Width, y);
            Put(3, x + Width, y + Height);
            Put(4, x, y + Height);

            HoleCount = 4;
            PutHole(1, x + tw, y + tf);
            PutHole(2, x + Width - tw, y + tf);
            PutHole(3, x + Width - tw, y + Height - tf);
            PutHole(4, x + tw, y + Height - tf);
        }

        /// <summary>
        /// Unlike the other defaults, this sets Cover to 40 unconditionally; each ring gets 8 bars,
        /// and the inner ring is 111 deep.
        /// </summary>
        public void SetEtabsPipeDefaults()
        {
            PipeCageSet = 1;
            Cover = 40;
            TieDiameter = 12;
            BarDiameter = 25;
            BarsPerEdge = 8;
            InnerCover = 111;
            InnerTieDiameter = 12;
            InnerBarDiameter = 25;
            InnerBarCount = 8;
            InnerRotation = 0;
        }
        public void SetEtabsBoxDefaults()
        {
            BoxCageSet = 1;
            if (Cover <= 0) Cover = 40;
            TieDiameter = 12; 
            BarDiameter = 25;
            // Cages 1 and 2 are the side walls and cages 3 and 4 the top and bottom. AddBoxCage
            // swaps the edge pairs for cages 3 and 4, so slots 2 and 4 are the long sides in every
            // cage.
            for (int c = 1; c <= 4; c++)
            {
                BoxTie[c] = 12;
                for (int k = 1; k <= 4; k++)
                {
                    BoxCorner[c, k] = 25;
                    BoxEdgeD[c, k] = 25;
                }
                BoxEdgeN[c, 1] = 0;
                BoxEdgeN[c, 3] = 0;
                int s = c <= 2 ? 3 : 4; //cage1 cage2 web: one max bar mid end. cage3 cage4 flange: two max bars mid end
                BoxEdgeN[c, 2] = s;
                BoxEdgeN[c, 4] = s;
            }
        }

        /// <summary>
        /// Builds 32-vertex outer and inner circles; the first vertex sits one step past angle 0
        /// and vertex 32 sits at 2π.
        /// </summary>
        private void BuildPipe()
        {
            int n = 32;
            double ro = Width / 2;
            double ri = ro - Thickness;
            // If the wall leaves an inner radius under 1, the inner radius becomes half the outer
            // radius. For example, Width 200 with Thickness 150 gives ro = 100 and ri = 50, and
            // Thickness is rewritten to 50.
            if (ri < 1) ri = ro / 2;
            Thickness = ro - ri;
            PointCount = n;
            HoleCount = n;
            double step = 2 * Math.PI / n;
            for (int i = 1; i <= n; i++)
            {
                double a = i * step;
                Put(i, CenterX + Math.Cos(a) * ro, CenterY + Math.Sin(a) * ro);
                PutHole(i, CenterX + Math.Cos(a) * ri, CenterY + Math.Sin(a) * ri);
            }
        }

        /// <summary>
        /// Builds a 12-vertex plus shape centered on the center point, with each arm's thickness
        /// clamped to leave at least 1 unit of the full span.
        /// </summary>
        private void BuildCross()
        {
            double bw = Math.Min(Thickness, Math.Max(1, Width - 1)) / 2;
            double bf = Math.Min(Thickness2, Math.Max(1, Height - 1)) / 2;
            double hw = Width / 2;
            double hh = Height / 2;

            PointCount = 12;
            Put(1, CenterX - bw, CenterY + hh);
            Put(2, CenterX + bw, CenterY + hh);
            Put(3, CenterX + bw, CenterY + bf);
            Put(4, CenterX + hw, CenterY + bf);
            Put(5, CenterX + hw, CenterY - bf);
            Put(6, CenterX + bw, CenterY - bf);
            Put(7, CenterX + bw, CenterY - hh);
            Put(8, CenterX - bw, CenterY - hh);
            Put(9, CenterX - bw, CenterY - bf);
            Put(10, CenterX - hw, CenterY - bf);
            Put(11, CenterX - hw, CenterY + bf);
            Put(12, CenterX - bw, CenterY + bf);
        }

        /// <summary>
        /// Needs Rebuild first. All counts are cleared before the early return, so a disabled or
        /// empty section shows no ties or bars.
        /// </summary>
        public void BuildReinforcement()
        {
            TieCount = 0;
            FlangeTieCount = 0;
            RightTieCount = 0;
            BottomTieCount = 0;
            InnerTieCount = 0;
            RebarCount = 0;
            if (HasReinforcement != 1 || PointCount < 3) return;

            if (Cover < 0) Cover = 0;
            if (BarDiameter < 1) BarDiameter = 16;
            if (TieDiameter < 1) TieDiameter = 10;

            // Cage defaults are loaded only while the kind's set flag is zero, so values already
            // entered are kept.
            if (Kind == 1)
            {
                if (LCageSet == 0) SetEtabsLDefaults();
                BuildLCages();
            }
            else if (Kind == 2)
            {
                if (BoxCageSet == 0) SetEtabsBoxDefaults();
                BuildBoxCages();
            }
            else if (Kind == 4)
            {
                if (LCageSet == 0) SetEtabsCrossDefaults();
                BuildCrossCages();
            }
            else if (Kind == 3) BuildPipeReinforcement();
            else BuildPolygonReinforcement();
        }

        /// <summary>
        /// The web cage is the left leg at full height and the flange cage is the top strip at full
        /// width; the two cages overlap at the top-left corner.
        /// </summary>
        private void BuildLCages()
        {
            double tw = Thickness2; //x1..x3
            double tf = Thickness;  //y2..top
            double x1 = CenterX - Width / 2, y1 = CenterY - Height / 2;
            double x3 = x1 + tw, y2 = y1 + Height - tf;

            AddRectCage(x1, y1, x3, y1 + Height, WebTie,
                WebCorner[1], WebCorner[2], WebCorner[3], WebCorner[4],
                WebEdgeN[1], WebEdgeD[1], WebEdgeN[2], WebEdgeD[2], WebEdgeN[3], WebEdgeD[3], WebEdgeN[4], WebEdgeD[4],
                TieX, TieY, out TieCount);

            // Edge settings are passed in the order 2,1,4,3, so the flange cage's slots 2 and 4
            // become its top and bottom edges.
            AddRectCage(x1, y2, x1 + Width, y1 + Height, FlangeTie,
                FlangeCorner[1], FlangeCorner[2], FlangeCorner[3], FlangeCorner[4],
                FlangeEdgeN[2], FlangeEdgeD[2], FlangeEdgeN[1], FlangeEdgeD[1], FlangeEdgeN[4], FlangeEdgeD[4], FlangeEdgeN[3], FlangeEdgeD[3],
                FlangeTieX, FlangeTieY, out FlangeTieCount);

            // After building, TieDiameter reports the web cage's tie size.
            TieDiameter = WebTie;
        }

        private void BuildCrossCages()
        {
            double tw = Thickness;
            double tf = Thickness2;
            double x1 = CenterX - Width / 2, y1 = CenterY - Height / 2;

            // The web cage is the vertical arm, centered on CenterX and spanning the full height.
            AddRectCage(CenterX - tw / 2, y1, CenterX + tw / 2, y1 + Height, WebTie,
                WebCorner[1], WebCorner[2], WebCorner[3], WebCorner[4],
                WebEdgeN[1], WebEdgeD[1], WebEdgeN[2], WebEdgeD[2], WebEdgeN[3], WebEdgeD[3], WebEdgeN[4], WebEdgeD[4],
                TieX, TieY, out TieCount);

            // The flange cage is the horizontal arm at full width, with the same swapped edge
            // order as the L.
            AddRectCage(x1, CenterY - tf / 2, x1 + Width, CenterY + tf / 2, FlangeTie,
                FlangeCorner[1], FlangeCorner[2], FlangeCorner[3], FlangeCorner[4],
                FlangeEdgeN[2], FlangeEdgeD[2], FlangeEdgeN[1], FlangeEdgeD[1], FlangeEdgeN[4], FlangeEdgeD[4], FlangeEdgeN[3], FlangeEdgeD[3],
                FlangeTieX, FlangeTieY, out FlangeTieCount);

            TieDiameter = WebTie > 0 ? WebTie : 12;
        }

        /// <summary>
        /// builds the four etabs box cages as rectangular cages order cage1 cage2 web cage3 cage4 flange, using the already built box outline
        /// </summary>
        private void BuildBoxCages()
        {
            double tw = Thickness2; //x1..x3 vertical
            double tf = Thickness;  //y1..y2 horizontal
            double x1 = CenterX - Width / 2, y1 = CenterY - Height / 2;
            double x3 = x1 + tw, y2 = y1 + tf;
            double xr = x1 + Width - tw, yt = y1 + Height - tf;

            // Cages 1 and 2 are the full-height side walls, cages 3 and 4 the full-width top and
            // bottom walls; they overlap in the corner regions.
            AddBoxCage(1, x1, y1, x3, y1 + Height, true, TieX, TieY, out TieCount);
            AddBoxCage(2, xr, y1, x1 + Width, y1 + Height, true, RightTieX, RightTieY, out RightTieCount);
            AddBoxCage(3, x1, yt, x1 + Width, y1 + Height, false, FlangeTieX, FlangeTieY, out FlangeTieCount);
            AddBoxCage(4, x1, y1, x1 + Width, y2, false, BottomTieX, BottomTieY, out BottomTieCount);
            TieDiameter = BoxTie[1] > 0 ? BoxTie[1] : 12;
        }

        /// <summary>
        /// The web flag picks the edge order; for the horizontal cages, passing the pairs swapped
        /// puts slots 2 and 4 on their long top and bottom edges.
        /// </summary>
        private void AddBoxCage(int cage, double x1, double y1, double x2, double y2,
            bool web, double[] destX, double[] destY, out int tieCount)
        {
            if (web) AddRectCage(x1, y1, x2, y2, BoxTie[cage],
                BoxCorner[cage, 1], BoxCorner[cage, 2], BoxCorner[cage, 3], BoxCorner[cage, 4],
                BoxEdgeN[cage, 1], BoxEdgeD[cage, 1], BoxEdgeN[cage, 2], BoxEdgeD[cage, 2], BoxEdgeN[cage, 3], BoxEdgeD[cage, 3], BoxEdgeN[cage, 4], BoxEdgeD[cage, 4],
                destX, destY, out tieCount);
            else AddRectCage(x1, y1, x2, y2, BoxTie[cage],
                BoxCorner[cage, 1], BoxCorner[cage, 2], BoxCorner[cage, 3], BoxCorner[cage, 4],
                BoxEdgeN[cage, 2], BoxEdgeD[cage, 2], BoxEdgeN[cage, 1], BoxEdgeD[cage, 1], BoxEdgeN[cage, 4], BoxEdgeD[cage, 4], BoxEdgeN[cage, 3], BoxEdgeD[cage, 3],
                destX, destY, out tieCount);
        }

        /// <summary>
        /// adds one etabs rectangular cage ordered bottom right top left, and its corner and max-edge bars, returns only the tie picture nodes
        /// </summary>
        private void AddRectCage(double x1, double y1, double x2, double y2, int tie,
            int c1, int c2, int c3, int c4, int nTop, int dTop, int nRight, int dRight, int nBot, int dBot, int nLeft, int dLeft,
            double[] destX, double[] destY, out int tieCount)
        {
            // Missing sizes default to a tie of 12 and corner bars of 25. A missing edge diameter
            // takes the corner bar at that edge's start: the top edge takes c1, the right c2, the
            // bottom c3 and the left c4.
            if (tie < 1) tie = 12;
            int b1 = c1 > 0 ? c1 : 25, b2 = c2 > 0 ? c2 : 25, b3 = c3 > 0 ? c3 : 25, b4 = c4 > 0 ? c4 : 25;
            if (dTop < 1) dTop = b1;
            if (dRight < 1) dRight = b2;
            if (dBot < 1) dBot = b3;
            if (dLeft < 1) dLeft = b4;

            // Tie nodes sit cover plus half a tie inside each face; for example, cover 40 with tie
            // 12 gives 46.
            double sg = Cover + tie / 2.0;
            destX[1] = x1 + sg; destY[1] = y1 + sg;
            destX[2] = x2 - sg; destY[2] = y1 + sg;
            destX[3] = x2 - sg; destY[3] = y2 - sg;
            destX[4] = x1 + sg; destY[4] = y2 - sg;
            tieCount = 4;

            // Corner bar centers sit cover plus a full tie plus half a bar from both faces, for
            // example 40 + 12 + 12.5 = 64.5. The corners are a at top-left, b at top-right, c at
            // bottom-right and d at bottom-left.
            double ax = x1 + Cover + tie + b1 / 2.0, ay = y2 - Cover - tie - b1 / 2.0;
            double bx = x2 - Cover - tie - b2 / 2.0, by = y2 - Cover - tie - b2 / 2.0;
            double cx = x2 - Cover - tie - b3 / 2.0, cy = y1 + Cover + tie + b3 / 2.0;
            double dx2 = x1 + Cover + tie + b4 / 2.0, dy2 = y1 + Cover + tie + b4 / 2.0;
            // A corner bar is placed only when its own diameter is set, but the default 25 still
            // fixes the corner position used by the edges.
            if (c1 > 0) { NextBarDiameter = b1; AddCageBar(ax, ay); }
            if (c2 > 0) { NextBarDiameter = b2; AddCageBar(bx, by); }
            if (c3 > 0) { NextBarDiameter = b3; AddCageBar(cx, cy); }
            if (c4 > 0) { NextBarDiameter = b4; AddCageBar(dx2, dy2); }

            // The edges run a to b (top), b to c (right), c to d (bottom) and d to a (left), each
            // between corner positions.
            NextBarDiameter = dTop;
            AddEdgeBars(ax, ay, bx, by, nTop);
            NextBarDiameter = dRight;
            AddEdgeBars(bx, by, cx, cy, nRight);
            NextBarDiameter = dBot;
            AddEdgeBars(cx, cy, dx2, dy2, nBot);
            NextBarDiameter = dLeft;
            AddEdgeBars(dx2, dy2, ax, ay, nLeft);
            NextBarDiameter = 0;
        }

        /// <summary>
        /// Places count bars at fractions i/(count + 1) of the segment, leaving out both ends;
        /// count 3 puts them at 1/4, 1/2 and 3/4.
        /// </summary>
        private void AddEdgeBars(double x1, double y1, double x2, double y2, int count)
        {
            if (count < 1) return;
            for (int i = 1; i <= count; i++)
            {
                double t = (double)i / (count + 1);
                AddCageBar(x1 + (x2 - x1) * t, y1 + (y2 - y1) * t);
            }
        }

        private void AddCageBar(double x, double y)
        {
            // Cage bars skip the spacing check, unlike AddRebar.
            if (RebarCount >= RebarX.Length - 1) return;
            if (!Contains(x, y, PointXReal, PointYReal, PointCount)) return;
            if (HoleCount >= 3 && Contains(x, y, HoleX, HoleY, HoleCount)) return;
            RebarCount++;
            RebarX[RebarCount] = Math.Round(x, 3);
            RebarY[RebarCount] = Math.Round(y, 3);
            RebarD[RebarCount] = NextBarDiameter > 0 ? NextBarDiameter : BarDiameter;
        }

        private void BuildPipeReinforcement()
        {
            double ro = Width / 2;
            double ri = ro - Thickness;
            // Uses the same inner-radius fallback as BuildPipe.
            if (ri < 1) ri = ro * 0.5;

            if (PipeCageSet != 1)
            {
                int n1 = BarsPerEdge < 3 ? 8 : BarsPerEdge;
                // One ring: the tie circle sits cover plus half a tie in, and the bars a full tie
                // plus half a bar in. For example, Width 600, cover 40, tie 12 and bar 25 give
                // rTie = 254 and rBar = 235.5.
                double rTie = ro - Cover - TieDiameter / 2;
                double rBar = ro - Cover - TieDiameter - BarDiameter / 2;
                if (rTie < 1) rTie = ro * 0.5;
                if (rBar < 1) rBar = rTie * 0.5;
                PutCircle(TieX, TieY, out TieCount, rTie, 0);
                AddRingBars(n1, rBar, 0, BarDiameter);
            }
            else
            {
                int n1 = BarsPerEdge < 3 ? 8 : BarsPerEdge;
                int n2 = InnerBarCount < 3 ? 8 : InnerBarCount;
                double t1 = TieDiameter > 0 ? TieDiameter : 12;
                double t2 = InnerTieDiameter > 0 ? InnerTieDiameter : 12;
                double b1 = BarDiameter > 0 ? BarDiameter : 25;
                double b2 = InnerBarDiameter > 0 ? InnerBarDiameter : 25;
                double cv1 = Cover > 0 ? Cover : 40;
                double cv2 = InnerCover > 0 ? InnerCover : 111;
                // Both tie circles are measured from the outer face, so the inner ring lies deeper
                // by InnerCover minus Cover.
                double rTie1 = ro - cv1 - t1 / 2;
                double rTie2 = ro - cv2 - t2 / 2;
                double minR = ri + Math.Max(t1, t2) / 2 + 1; //ties stay outside the hole
                double maxR = ro - 1;                         //and inside the outer face
                if (rTie1 > maxR) rTie1 = maxR;
                if (rTie1 < minR) rTie1 = minR;
                if (rTie2 > maxR) rTie2 = maxR;
                if (rTie2 < minR) rTie2 = minR;
                // Each bar ring sits half a tie plus half a bar inside its tie circle, but no
                // closer to the hole than half a bar. With the defaults, Width 600 and Thickness
                // 200 give rBar1 = 235.5 and rBar2 = 164.5.
                double rBar1 = rTie1 - t1 / 2 - b1 / 2;
                double rBar2 = rTie2 - t2 / 2 - b2 / 2;
                if (rBar1 < ri + b1 / 2) rBar1 = ri + b1 / 2;
                if (rBar2 < ri + b2 / 2) rBar2 = ri + b2 / 2;
                PutCircle(TieX, TieY, out TieCount, rTie1, 0);
                PutCircle(InnerTieX, InnerTieY, out InnerTieCount, rTie2, 0);
                // Only the inner ring uses InnerRotation. AddRingBars goes through AddRebar, so
                // these bars are spacing-checked.
                AddRingBars(n1, rBar1, 0, b1);
                AddRingBars(n2, rBar2, InnerRotation, b2);
            }
        }

        /// <summary>
        /// 32-point circle of a given radius around the center, second row can be rotated
        /// </summary>
        private void PutCircle(double[] xs, double[] ys, out int count, double rad, double rotRad)
        {
            // Always writes 32 nodes from index 1; node i is at rotRad plus i steps in radians, so
            // node 32 lands on rotRad.
            count = 32;
            double step = 2 * Math.PI / 32;
            for (int i = 1; i <= 32; i++)
            {
                double a = rotRad + i * step;
                xs[i] = Math.Round(CenterX + Math.Cos(a) * rad, 3);
                ys[i] = Math.Round(CenterY + Math.Sin(a) * rad, 3);
            }
        }

        /// <summary>
        /// nBars evenly spread points on a circle of radius rad, optional rotation in degree
        /// </summary>
        private void AddRingBars(int nBars, double rad, double rotDeg, double diameter)
        {
            // Rings with no bars or a radius under 1 are skipped. The first bar sits at the
            // rotation angle itself.
            if (nBars < 1 || rad < 1) return;
            NextBarDiameter = diameter > 0 ? diameter : BarDiameter;
            double step = 2 * Math.PI / nBars;
            double rot = rotDeg * Math.PI / 180;
            for (int i = 0; i < nBars && RebarCount < RebarX.Length - 1; i++)
            {
                double a = rot + i * step;
                // A bar that AddRebar rejects is simply dropped, so a ring can end up with fewer
                // than nBars bars.
                AddRebar(CenterX + Math.Cos(a) * rad, CenterY + Math.Sin(a) * rad);
            }
            NextBarDiameter = 0;
        }

        private void BuildPolygonReinforcement()
        {
            // Ties are placed at cover plus half a tie, and bars at cover plus a full tie plus
            // half a bar, both through an inward offset of the outline.
            double sepTie = Cover + TieDiameter / 2;
            double targetBarLine = Cover + TieDiameter + BarDiameter / 2;
            if (Kind == 2)
            {
                // bars hang on the inner tie around the hole, plus a normal inner edge margin
                double maxBarLine = Math.Max(1, Thickness - BarDiameter / 2 - 1);
                if (targetBarLine > maxBarLine) targetBarLine = maxBarLine;
                if (sepTie > targetBarLine) sepTie = Math.Max(1, targetBarLine - BarDiameter / 2);
            }

            // A failed offset builds nothing, and TieCount is set only after the tie offset
            // succeeds.
            if (!OffsetOutline(sepTie, TieX, TieY)) return;
            TieCount = PointCount;

            double[] inX = new double[33];
            double[] inY = new double[33];
            if (!OffsetOutline(targetBarLine, inX, inY)) return;
            // Corner bars are added first, so an intermediate bar within one diameter of a bar
            // already placed is dropped.
            for (int i = 1; i <= PointCount; i++) AddRebar(inX[i], inY[i]);

            // A negative BarsPerEdge counts as 0; j wraps the last edge back to vertex 1.
            int n = BarsPerEdge < 0 ? 0 : BarsPerEdge;
            for (int i = 1; i <= PointCount; i++)
            {
                int j = i == PointCount ? 1 : i + 1;
                for (int k = 1; k <= n; k++)
                {
                    double t = (double)k / (n + 1);
                    AddRebar(inX[i] + (inX[j] - inX[i]) * t, inY[i] + (inY[j] - inY[i]) * t);
                }
            }
        }

        /// <summary>
        /// Uses the same capacity, outline and hole tests as AddCageBar. It also rejects a bar
        /// whose center is less than its own diameter from any placed bar; 25 mm bars need at least
        /// 25 between centers.
        /// </summary>
        private void AddRebar(double x, double y)
        {
            if (RebarCount >= RebarX.Length - 1) return;
            if (!Contains(x, y, PointXReal, PointYReal, PointCount)) return;
            if (HoleCount >= 3 && Contains(x, y, HoleX, HoleY, HoleCount)) return;
            double barDia = NextBarDiameter > 0 ? NextBarDiameter : BarDiameter;
            if (barDia < 1) barDia = 16;
            for (int i = 1; i <= RebarCount; i++)
            {
                double dx = RebarX[i] - x, dy = RebarY[i] - y;
                if (dx * dx + dy * dy < barDia * barDia) return;
            }
            RebarCount++;
            RebarX[RebarCount] = Math.Round(x, 3);
            RebarY[RebarCount] = Math.Round(y, 3);
            RebarD[RebarCount] = barDia;
        }

        /// <summary>
        /// Shifts the two edges at each outline point by dist along their normals and
        /// takes the intersection of the shifted edges as the new point.
        /// </summary>
        private bool OffsetOutline(double dist, double[] destX, double[] destY)
        {
            if (dist < 0 || PointCount < 3) return false;

            // The shoelace sum is twice the signed area; its sign gives the winding, and side uses
            // it to flip the normals.
            double area2 = 0;
            for (int i = 1; i <= PointCount; i++)
            {
                int j = i == PointCount ? 1 : i + 1;
                area2 += PointXReal[i] * PointYReal[j] - PointXReal[j] * PointYReal[i];
            }
            double side = area2 < 0 ? -1 : 1;

            for (int i = 1; i <= PointCount; i++)
            {
                int prev = i == 1 ? PointCount : i - 1;
                int next = i == PointCount ? 1 : i + 1;

                double ax = PointXReal[i] - PointXReal[prev];
                double ay = PointYReal[i] - PointYReal[prev];
                double bx = PointXReal[next] - PointXReal[i];
                double by = PointYReal[next] - PointYReal[i];
                double al = Math.Sqrt(ax * ax + ay * ay);
                double bl = Math.Sqrt(bx * bx + by * by);
                // A repeated vertex leaves a zero-length edge, which has no normal, so the whole
                // offset is abandoned.
                if (al < 1e-6 || bl < 1e-6) return false;

                // Left-hand normal of each edge, flipped for a clockwise outline, so the offset
                // always goes inward.
                double nax = -ay / al * side, nay = ax / al * side;
                double nbx = -by / bl * side, nby = bx / bl * side;

                // Each shifted edge is given by its two shifted end points, which feed the line
                // intersection.
                double paxx = PointXReal[prev] + nax * dist;
                double paxy = PointYReal[prev] + nay * dist;
                double pbax = PointXReal[i] + nax * dist;
                double pbay = PointYReal[i] + nay * dist;
                double pbbx = PointXReal[i] + nbx * dist;
                double pbby = PointYReal[i] + nby * dist;
                double pcbx = PointXReal[next] + nbx * dist;
                double pcby = PointYReal[next] + nby * dist;

                double ix;
                double iy;
                // Collinear neighbours give parallel shifted edges with no intersection, so the
                // vertex moves along the averaged normal instead.
                if (!IntersectLines(paxx, paxy, pbax, pbay, pbbx, pbby, pcbx, pcby, out ix, out iy))
                {
                    AverageInset(PointXReal[i], PointYReal[i], nax, nay, nbx, nby, dist, out ix, out iy);
                }

                // Never accept a spike. If the intersection moved too far from the
                // real inward offset, use the average of the two adjacent offsets.
                double ddx = ix - PointXReal[i];
                double ddy = iy - PointYReal[i];
                // Sharp corners push the miter point far away: a right angle moves it about 1.41 ×
                // dist and is kept, while anything beyond 3 × dist falls back to the averaged
                // normal.
                if (ddx * ddx + ddy * ddy > 9.0 * dist * dist)
                    AverageInset(PointXReal[i], PointYReal[i], nax, nay, nbx, nby, dist, out ix, out iy);

                destX[i] = ix;
                destY[i] = iy;
            }
            return true;
        }

        private static void AverageInset(double x, double y, double nax, double nay, double nbx, double nby,
            double dist, out double ix, out double iy)
        {
            // Moves the point dist along the unit bisector of the two normals; if the normals
            // cancel, the first normal is used.
            double dx = nax + nbx, dy = nay + nby;
            double len = Math.Sqrt(dx * dx + dy * dy);
            if (len < 1e-6)
            {
                dx = nax;
                dy = nay;
                len = 1;
            }
            ix = x + dx / len * dist;
            iy = y + dy / len * dist;
        }

        private static bool IntersectLines(double x1, double y1, double x2, double y2,
            double x3, double y3, double x4, double y4, out double x, out double y)
        {
            // den is the cross product of the two directions; t is the position along the first
            // line where it meets the second. Near-parallel lines return false with (0, 0).
            double den = (x2 - x1) * (y4 - y3) - (y2 - y1) * (x4 - x3);
            x = 0;
            y = 0;
            if (Math.Abs(den) < 1e-8) return false;

            double t = ((x3 - x1) * (y4 - y3) - (y3 - y1) * (x4 - x3)) / den;
            x = x1 + t * (x2 - x1);
            y = y1 + t * (y2 - y1);
            return true;
        }

        public static bool Contains(double x, double y, double[] polyX, double[] polyY, int count)
        {
            if (count < 3) return false;
            bool result = false;
            // Even-odd ray casting over 1-based vertices; j trails i, so the closing edge from the
            // last vertex to vertex 1 is tested first.
            for (int i = 1, j = count; i <= count; j = i++)
            {
                double yi = polyY[i];
                double yj = polyY[j];
                // Edges that do not straddle the horizontal through y are skipped, which also
                // avoids dividing by zero on horizontal edges.
                if ((yi > y) == (yj > y)) continue;
                double xInt = (polyX[j] - polyX[i]) * (y - yi) / (yj - yi) + polyX[i];
                // Counts edge crossings to the right of the point; an odd count means the point is
                // inside.
                if (x < xInt) result = !result;
            }
            return result;
        }
    }
}
