/*
 * Checks ViCVCT, the module side, in two ways: against four small cameras, and against results fed
 * straight into VICV.dll through its StandInResult export. One test fills a 10 by 7 module from
 * known pixel colours and reads every pixel back. The other tests feed in gaps, defects and buses
 * and check where GetResults places them for each cell kind, strip and enable flag. All tests
 * share the dll's state, so they sit in the same collection as the camera tests.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using VICVAPI;
using Xunit;

namespace VICVAPI.Tests
{
    [Collection("VICV.dll")]
    public class ModuleTests
    {
        /// <summary>
        /// Two overloads of one export, for int and for float arrays; the last argument is the byte
        /// count.
        /// </summary>
        [DllImport("VICV.dll")]
        static extern int StandInResult(int flag, int[] data, int bytes);
        [DllImport("VICV.dll")]
        static extern int StandInResult(int flag, float[] data, int bytes);

        // Cameras 3, 2, 1, 0 from the left, cut 3, 2, 2 and 3 pixels wide; strips 2, 3 and 2 rows high.
        static readonly int[] TileW = { 3, 2, 2, 3 };
        /// <summary>
        /// Left edge of each camera's column: camera 3 at 0, 2 at 3, 1 at 5 and 0 at 7. The widths
        /// add up to 10.
        /// </summary>
        static readonly int[] Left = { 7, 5, 3, 0 };
        const int H1 = 2, H2 = 3, H3 = 2;

        // The colour of camera i's pixel (x, y) in its 6 x 5 image: B, G, R = 64 i + p + 1, p, i.
        static Color Pixel(int i, int x, int y)
        {
            int p = y * 6 + x;
            // FromArgb takes R, G, B. Since p is at most 29, blue reaches 64 * 3 + 29 + 1 = 222,
            // which still fits a byte, and every pixel of every camera is distinct.
            return Color.FromArgb(i, p, i * 64 + p + 1);
        }

        static ViCVCT Module(int wholeHalf)
        {
            Assert.True(VIcvApi.Initialize());
            ViCVCT ct = new ViCVCT();
            ct.InitFun();
            // DyHalf is set before InitParams, which takes width 10, the three strip heights, 3
            // cells and the cell kind.
            ct.DyHalf = 1;
            ct.InitParams(10, H1, H2, H3, 3, wholeHalf);
            return ct;
        }

        [Fact]
        public void CamerasFillTheirStripsAndColumns()
        {
            ViCVCT ct = Module(0);
            ViCV[] cams = new ViCV[4];
            for (int i = 0; i < 4; i++)
            {
                byte[] image = new byte[6 * 5 * 3];
                for (int y = 0; y < 5; y++)
                    for (int x = 0; x < 6; x++)
                    {
                        Color c = Pixel(i, x, y);
                        image[(y * 6 + x) * 3] = c.B;
                        image[(y * 6 + x) * 3 + 1] = c.G;
                        image[(y * 6 + x) * 3 + 2] = c.R;
                    }
                cams[i] = new ViCV();
                cams[i].Init(i);
                cams[i].SetImageWHFlip(6, 5, 3, 0, 6, 5);
                // The search boxes cover the whole image from (0, 0) to (5, 4), so each cut starts
                // at the image's top-left corner.
                cams[i].SetSearchPoints(new Point[3], new[] { new Point(5, 4), new Point(5, 4), new Point(5, 4) });
                cams[i].SetCutWHParams(TileW[i], H1, H2, H3);
                CameraTests.Pinned(image, cams[i].SetImageData);
                Assert.True(cams[i].ProcessBarrelCorrection());
            }
            for (int step = 0; step < 3; step++)
            {
                foreach (ViCV cam in cams)
                    Assert.True(cam.ProcessMosaic(step));
                Assert.Equal(0, ct.Mosaic(step));
                Assert.True(ct.GetDataBitmap(step));
            }

            Func<int, int, int> expected = (X, Y) =>
            {
                // FindIndex picks the first left edge at or before X; for example, X = 4 gives
                // index 2, which is camera 2 at x = 1.
                int i = Array.FindIndex(Left, l => X >= l);
                // Every strip starts again at image row 0; for example, Y = 3 lies in strip 1 and
                // maps to y = 1.
                int y = Y < H1 ? Y : Y < H1 + H2 ? Y - H1 : Y - H1 - H2;
                return Pixel(i, X - Left[i], y).ToArgb();
            };
            for (int Y = 0; Y < H1 + H2 + H3; Y++)
                for (int X = 0; X < 10; X++)
                    Assert.Equal(expected(X, Y), ct.Bitmap.GetPixel(X, Y).ToArgb());

            // ClearBitmap keeps the module's size. GetDataHalf then redraws only the strip it is
            // given.
            ct.ClearBitmap();
            Assert.Equal(new Size(10, 7), ct.Bitmap.Size);
            Assert.True(ct.GetDataHalf(1));
            // Strip 1 and the one row above it, DyHalf, are filled; the rest stays black.
            for (int Y = 0; Y < H1 + H2 + H3; Y++)
                for (int X = 0; X < 10; X++)
                    Assert.Equal(Y >= H1 - 1 && Y < H1 + H2 ? expected(X, Y) : Color.Black.ToArgb(), ct.Bitmap.GetPixel(X, Y).ToArgb());
            VIcvApi.Uninitialize();
        }
        // Gaps k = (k, k + 10, k + 20, k + 30) for both X and Y; two defects and two buses.
        static void GiveResults(int comBus0, int comBus1)
        {
            int[] gaps = new int[4 * 6];
            for (int k = 0; k < gaps.Length; k++)
                gaps[k] = k / 4 + 10 * (k % 4);
            // The byte counts match the arrays: 4 * 4 * 4 for the first sixteen gap values, and 4
            // * 6 * 4 for all twenty-four.
            Assert.Equal(0, StandInResult(10, gaps, 4 * 4 * 4));
            Assert.Equal(0, StandInResult(20, gaps, 4 * 6 * 4));
            Assert.Equal(0, StandInResult(200, new[] { 2, 2 }, 8));
            // Defects are given as x, y, radius triples: (100, 50, 10) and (300, 60, 55).
            Assert.Equal(0, StandInResult(210, new float[] { 100, 50, 10, 300, 60, 55 }, 24));
            Assert.Equal(0, StandInResult(220, new float[] { 5, 7, 50, 60, 8, 90 }, 24));
            Assert.Equal(0, StandInResult(300, new[] { comBus0, comBus1 }, 8));
        }

        [Fact]
        public void ResultsArePlacedInTheModule()
        {
            ViCVCT ct = Module(0);
            GiveResults(0, 25);
            ct.Mosaic(1);
            ct.GetResults(true, true, true);

            // 2 (3 - 1) X gaps and 2 * 3 Y gaps, moved down by H1.
            Assert.Equal(new[] { new Rectangle(0, 12, 20, 30), new Rectangle(1, 13, 21, 31), new Rectangle(2, 14, 22, 32), new Rectangle(3, 15, 23, 33) }, ct.X_dis);
            Assert.Equal(6, ct.Y_dis.Count);
            Assert.Equal(new Rectangle(5, 17, 25, 35), ct.Y_dis[5]);
            // Radius 10 is raised to Defect_MinR, 40; 55 stays.
            Assert.Equal(new[] { new RectangleF(60, 12, 80, 80), new RectangleF(245, 7, 110, 110) }, ct.defect_pos);
            Assert.Equal(new[] { new RectangleF(5, 9, 50, 9), new RectangleF(60, 10, 90, 10) }, ct.bus_pos);
            Assert.Equal(new[] { 0, 25 }, ct.ComBusPos);

            ct.ClearBitmap();
            Assert.Empty(ct.X_dis); Assert.Empty(ct.Y_dis); Assert.Empty(ct.defect_pos); Assert.Empty(ct.bus_pos); Assert.Empty(ct.ComBusPos);
            VIcvApi.Uninitialize();
        }

        [Fact]
        public void ResultsFollowHalfCellsLastStripAndChecks()
        {
            ViCVCT ct = Module(1);
            GiveResults(7, -3);
            // Before any Mosaic, and with the first flag off, every list stays empty.
            ct.GetResults(false, true, true);
            Assert.Empty(ct.X_dis); Assert.Empty(ct.Y_dis); Assert.Empty(ct.defect_pos); Assert.Empty(ct.bus_pos); Assert.Empty(ct.ComBusPos);

            ct.Mosaic(2);
            // With the second flag off, no defects are gathered, but gaps and buses still are.
            ct.GetResults(true, false, true);

            // Half cells: two X gaps fewer. Last strip: one row of Y gaps, moved down by H1 + H2.
            Assert.Equal(2, ct.X_dis.Count);
            // Y gaps 0, 1 and 2, moved down by H1 + H2 = 5, give Y = 15, 16 and 17.
            Assert.Equal(new[] { 15, 16, 17 }, ct.Y_dis.ConvertAll(r => r.Y));
            Assert.Empty(ct.defect_pos);
            Assert.Equal(2, ct.bus_pos.Count);
            // Of the common buses 7 and -3, only 7 is expected back.
            Assert.Equal(new[] { 7 }, ct.ComBusPos);
            VIcvApi.Uninitialize();
        }
    }
}
