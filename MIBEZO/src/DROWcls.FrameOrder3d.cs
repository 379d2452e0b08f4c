/*
 * Builds two frame index lists for the 3D view: a depth order of frames by distance from the eye,
 * and the list of frames whose projected segment touches the 3D bitmap. SetFramesOrder3d reads
 * joint coordinates and Myglobals.EyeX/EyeY/EyeZ and writes FrameResults.FramesOrder3d.
 * CollectVisibleFramesFor3dDraw reads projected joint positions and per-type view flags and fills
 * the bArray and BeamTypeToDraw fields. Frame numbers are 1-based throughout, so slot 0 of each
 * array is not a frame.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using MIBEZO.Core.Model;
using static MIBEZO.Core.Model.StructuralModelAnalysisBridge;




namespace MIBEZO
{
    partial class DROWcls
    {
        /// <summary>
        /// Ranks frames by the distance from the eye point to each frame's midpoint and stores the
        /// ranking in FrameResults.FramesOrder3d.
        /// </summary>
        public void SetFramesOrder3d()
        {
            int FrameCount = GetFrameCount();

            // Slot 0 is a placeholder: F[0] is 0 and Dis[0] stays 0, the largest key any entry can
            // have, so it sorts after the frames.
            int[] F = new int[FrameCount + 1];
            FrameResults.FramesOrder3d = new int[FrameCount + 1];

            for (int i = 1; i <= FrameCount; i++) F[i] = i;

            double[] Dis = new double[FrameCount + 1];
            for (int i = 1; i <= FrameCount; i++)
            {
                int j = GetFrameFirstJoint(i);
                int k = GetFrameSecondJoint(i);
                double xx = (GetX(j) + GetX(k)) / 2;
                double yy = (GetY(j) + GetY(k)) / 2;
                double zz = (GetZ(j) + GetZ(k)) / 2;

                // Negated so that the ascending sort below puts the farthest midpoint first.
                Dis[i] = -Math.Sqrt(Math.Pow(xx - Myglobals.EyeX, 2) + Math.Pow(yy - Myglobals.EyeY, 2) + Math.Pow(zz - Myglobals.EyeZ, 2));
            }

            // Example: distances 5, 2 and 9 for frames 1 to 3 give Dis = [0, -5, -2, -9], and the
            // sort yields 3, 1, 2, 0. A midpoint exactly at the eye ties with slot 0, and the
            // stable sort keeps 0 ahead of it.
            List<int> Fs = F.OrderBy(x => Dis[x]).ToList();

            for (int i = 0; i <= FrameCount; i++)
            {
                // Writing in reverse places the nearest frame at index 1 and the farthest at index
                // FrameCount. In the example above this gives [0, 2, 1, 3].
                FrameResults.FramesOrder3d[FrameCount - i] = Fs[i];
            }

        }



        /// <summary>
        /// Lists in bArray[1..n], in frame-number order, each frame that passes its type's view
        /// flag and the visible flag and whose projected segment lies partly or wholly inside the
        /// bitmap. Slots after the last match stay 0.
        /// </summary>
        public void CollectVisibleFramesFor3dDraw()
        {

            int x = 0;
            int y = 0;
            // The window spans pixel rows and columns from 0 to the bitmap width and height,
            // bounds included.
            int x2 = Myglobals.BitampWidth3d;
            int y2 = Myglobals.BitampHight3d;


            forarias = 0;
            int InWindow = 0;
            int numofFrames = GetFrameCount();
            bArray = new int[numofFrames + 1];
            BeamTypeToDraw = new int[numofFrames + 1];

            for (int i = 1; i <= numofFrames; i++)
            {
               
                {

                    // Only frame types 1, 2 and 3 can pass, each only when its own NotInVeiw flag
                    // is 0.
                    if ((Myglobals.NotInVeiwBeam == 0 & GetFrameType(i) == 1) || (Myglobals.NotInVeiwColumn == 0 & GetFrameType(i) == 2) || (Myglobals.NotInVeiwBrace == 0 & GetFrameType(i) == 3))
                    {
                        if (GetFrameVisible(i) == 0)
                        {
                            int x1 = GetDisplay3dX(GetFrameFirstJoint(i));
                            int y1 = GetDisplay3dY(GetFrameFirstJoint(i));
                            int x12 = GetDisplay3dX(GetFrameSecondJoint(i));
                            int y12 = GetDisplay3dY(GetFrameSecondJoint(i));

                            double distance = Math.Sqrt(Math.Pow(x12 - x1, 2) + Math.Pow(y12 - y1, 2));
                            // Marks segments shorter than 2 pixels on screen, e.g. (10,10) to
                            // (11,11) is about 1.41. This flag is set whether or not the frame
                            // passes the window test that follows.
                            if (distance < 2)
                                BeamTypeToDraw[i] = 1;
                            int win_x = x;
                            int win_y = y;
                            int win_x2 = x2;
                            int win_y2 = y2;
                            // INTERSECTION is a shared field. TwoLinesIntersection2D reports its
                            // result through it, so it is reset here and read after each call.
                            INTERSECTION = 0;
                            if (x1 >= win_x & x1 <= win_x2 & y1 >= win_y & y1 <= win_y2) INTERSECTION = 1;
                            if (x12 >= win_x & x12 <= win_x2 & y12 >= win_y & y12 <= win_y2) INTERSECTION = 1;
                            if (INTERSECTION == 1)
                            {
                                InWindow = InWindow + 1;
                                bArray[InWindow] = i;
                            }
                            else
                            {
                                win_x = x;
                                win_y = y;
                                win_x2 = x2;
                                win_y2 = y2;

                                // Both endpoints are outside the window, so the segment is tested
                                // first against the line from corner (x,y) to (x2,y2).
                                TwoLinesIntersection2D(x1, y1, x12, y12, win_x, win_y, win_x2, win_y2);
                                if (INTERSECTION == 1)
                                {
                                    InWindow = InWindow + 1;
                                    bArray[InWindow] = i;
                                }
                                else
                                {
                                    // The right edge is tested next.
                                    win_x = x2;
                                    win_y = y;
                                    win_x2 = x2;
                                    win_y2 = y2;
                                    TwoLinesIntersection2D(x1, y1, x12, y12, win_x, win_y, win_x2, win_y2);
                                    if (INTERSECTION == 1)
                                    {
                                        InWindow = InWindow + 1;
                                        bArray[InWindow] = i;

                                    }
                                    else
                                    {
                                        // The bottom edge is tested next.
                                        win_x = x2;
                                        win_y = y2;
                                        win_x2 = x;
                                        win_y2 = y2;
                                        TwoLinesIntersection2D(x1, y1, x12, y12, win_x, win_y, win_x2, win_y2);
                                        if (INTERSECTION == 1)
                                        {
                                            InWindow = InWindow + 1;
                                            bArray[InWindow] = i;

                                        }
                                        else
                                        {
                                            // The left edge is tested last. If none of these tests
                                            // hits, the frame is not added.
                                            win_x = x;
                                            win_y = y;
                                            win_x2 = x;
                                            win_y2 = y2;
                                            TwoLinesIntersection2D(x1, y1, x12, y12, win_x, win_y, win_x2, win_y2);
                                            if (INTERSECTION == 1)
                                            {
                                                InWindow = InWindow + 1;
                                                bArray[InWindow] = i;

                                            }
                                            else
                                            {
                                            }

                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }



    }




}
