/*
 * Checks how ParametersDistances turns millimetre sizes into pixel cut sizes for whole and half
 * cells, and how ParametersOut adds margins to output tiles. Camera 0's column takes the right
 * margin and camera 3's the left; strip 0 takes the top margin and strip 2 the bottom.
 */
using System.Drawing;
using VICVAPI;
using Xunit;

namespace VICVAPI.Tests
{
    public class GeometryTests
    {
        // 2 px a millimetre; margins 20, 40, 60, 80 px; strings of 1, 2, 3 and 4 cells.
        static ParametersDistances Module(int wholeHalf)
        {
            return new ParametersDistances
            {
                Pixel2MM = 0.5f, CellW = 100, CellD = 2, StringD = 4, MidBusD = 10,
                CellCount = new[] { 1, 2, 3, 4 }, MTop = 10, MBottom = 20, MLeft = 30, MRight = 40,
                WholeHalf = wholeHalf,
            };
        }

        [Fact]
        public void WholeCellsInPixels()
        {
            ParametersDistances d = Module(0);

            Assert.Equal(new[] { 200, 200 }, new[] { d.WidthCell, d.HeightCell });
            // (n * 100 + (n - 0.5) * 2) / 0.5 outside, (n * 100 + n * 2) / 0.5 inside
            Assert.Equal(new[] { 202, 408, 612, 814 }, new[] { d.CutW0, d.CutW1, d.CutW2, d.CutW3 });
            // (200 + 1.5 * 4) / 0.5 and (200 + 2 * 4) / 0.5
            Assert.Equal(new[] { 412, 416, 412 }, new[] { d.CutH0, d.CutH1, d.CutH2 });
            Assert.Equal(814 + 60 + 612 + 408 + 202 + 80, d.TotalW);
            Assert.Equal(412 + 20 + 416 + 412 + 40, d.TotalH);
            // 282 = 202 + 80 right margin, and 432 = 412 + 20 top margin. The inner tile (1, 1)
            // gets no margin.
            Assert.Equal(new Size(282, 432), d.GetWH(0, 0));
            Assert.Equal(new Size(408, 416), d.GetWH(1, 1));
            Assert.Equal(new Size(612, 452), d.GetWH(2, 2));
            // 874 = 814 + 60 left margin.
            Assert.Equal(new Size(874, 432), d.GetWH(3, 0));
        }

        [Fact]
        public void HalfCellsInPixels()
        {
            ParametersDistances d = Module(1);

            // Half cells halve only the width, 50 mm / 0.5 = 100; the height stays 200.
            Assert.Equal(new[] { 100, 200 }, new[] { d.WidthCell, d.HeightCell });
            // (n * 50 + (n - 0.5) * 2) / 0.5 for every string
            Assert.Equal(new[] { 102, 206, 310, 414 }, new[] { d.CutW0, d.CutW1, d.CutW2, d.CutW3 });
            // the middle bus, 10 / 0.5, once in all and half of it in each inner column
            Assert.Equal(414 + 60 + 310 + 20 + 206 + 102 + 80, d.TotalW);
            // 216 = 206 + 10, because an inner column gets half of the 20-pixel middle bus.
            Assert.Equal(new Size(216, 432), d.GetWH(1, 0));
            Assert.Equal(new Size(320, 416), d.GetWH(2, 1));
            // 182 = 102 + 80 right margin, and 452 = 412 + 40 bottom margin.
            Assert.Equal(new Size(182, 452), d.GetWH(0, 2));
        }

        [Fact]
        public void OutputTiles()
        {
            ParametersOut o = new ParametersOut { TW0 = 10, TW1 = 20, TW2 = 30, TW3 = 40, TH = 5, MTop = 1, MBottom = 2, MRight = 3, MLeft = 4 };

            // 44 = 40 + 4 left margin, and 7 = 5 + 2 bottom margin. Tile (2, 1) touches no edge
            // and stays 30 by 5.
            Assert.Equal(new Size(44, 7), o.GetWH(3, 2));
            Assert.Equal(new Size(13, 6), o.GetWH(0, 0));
            Assert.Equal(new Size(20, 6), o.GetWH(1, 0));
            Assert.Equal(new Size(30, 5), o.GetWH(2, 1));
        }
    }
}
