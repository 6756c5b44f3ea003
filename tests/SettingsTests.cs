/*
 * Checks that ConfigurationVision loads, saves and clones correctly, using a fresh temporary XML
 * file for each test. A missing file gets written with defaults. A short file is padded to four
 * cameras with three search points each. A saved file reads back the same values, and a clone
 * shares no lists or arrays with its source.
 */
using System;
using System.Drawing;
using System.IO;
using VICVAPI;
using Xunit;

namespace VICVAPI.Tests
{
    public class SettingsTests : IDisposable
    {
        /// <summary>
        /// Each instance gets a new Guid file name. xUnit builds one instance per test and calls
        /// Dispose after it, so tests never share a file.
        /// </summary>
        readonly string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");

        public void Dispose()
        {
            // File.Delete does not throw if the file was never written.
            File.Delete(path);
        }

        [Fact]
        public void LoadOfMissingPathWritesDefaults()
        {
            ConfigurationVision cfg = ConfigurationVision.Load(path);

            Assert.True(File.Exists(path));
            Assert.Equal(4, cfg.VisionParams.Count);
            Assert.All(cfg.VisionParams, v => { Assert.Equal(3, v.PtSearchTL.Count); Assert.Equal(3, v.PtSearchBR.Count); });
            // Loading the written file again still gives four cameras, not a second set of
            // defaults.
            Assert.Equal(4, ConfigurationVision.Load(path).VisionParams.Count);
        }

        [Fact]
        public void LoadOfShortFileKeepsValuesAndPads()
        {
            // The element names ConfigVisions, ConfigVisionItem and SearchPoints_TL are the ones
            // Load maps to VisionParams and PtSearchTL. Only W and two cameras are given.
            File.WriteAllText(path,
                "<ConfigurationVision><DisParam><W>640</W></DisParam><ConfigVisions>" +
                "<ConfigVisionItem><Name>Left</Name><ID>7</ID><SearchPoints_TL><Point><X>1</X><Y>2</Y></Point></SearchPoints_TL>" +
                "<SearchPoints_BR><Point><X>3</X><Y>4</Y></Point></SearchPoints_BR></ConfigVisionItem>" +
                "<ConfigVisionItem><Name>Right</Name><ID>9</ID></ConfigVisionItem>" +
                "</ConfigVisions></ConfigurationVision>");

            ConfigurationVision cfg = ConfigurationVision.Load(path);

            Assert.Equal(640, cfg.DisParam.W);
            // Missing cameras are added with the name Cam and ID 0.
            Assert.Equal(new[] { "Left", "Right", "Cam", "Cam" }, cfg.GetNames());
            Assert.Equal(new[] { 7, 9, 0, 0 }, cfg.GetIDs());
            // The one stored point is kept, and Point.Empty fills the list up to three.
            Assert.Equal(new[] { new Point(1, 2), Point.Empty, Point.Empty }, cfg.VisionParams[0].PtSearchTL);
            Assert.Equal(new[] { new Point(3, 4), Point.Empty, Point.Empty }, cfg.VisionParams[0].PtSearchBR);
            Assert.Equal(3, cfg.Clone().VisionParams[1].PtSearchTL.Count);
        }

        [Fact]
        public void SaveThenLoadGivesValuesBack()
        {
            ConfigurationVision cfg = ConfigurationVision.Load(path);
            cfg.DisParam.CellCount = new[] { 1, 2, 3, 4 };
            // 2.25 is exact in binary, so the float compares equal after the text round trip.
            cfg.DisParam.BusWidth = 2.25f;
            cfg.VisionParams[3].Name = "Four";
            cfg.VisionParams[3].BarrelKY = -5;
            cfg.VisionParams[3].PtSearchBR[2] = new Point(30, 40);
            // Save takes no path and writes back to the file that Load read.
            cfg.Save();

            ConfigurationVision back = ConfigurationVision.Load(path);

            Assert.Equal(new[] { 1, 2, 3, 4 }, back.DisParam.CellCount);
            Assert.Equal(2.25f, back.DisParam.BusWidth);
            Assert.Equal("Four", back.VisionParams[3].Name);
            Assert.Equal(-5, back.VisionParams[3].BarrelKY);
            Assert.Equal(new Point(30, 40), back.VisionParams[3].PtSearchBR[2]);
        }

        [Fact]
        public void CloneIsDeepAndCarriesInspectionFields()
        {
            ConfigurationVision cfg = ConfigurationVision.Load(path);
            ParametersDistances d = cfg.DisParam;
            d.StuffArea_Thresh = 11; d.StuffMargenX = 12; d.StuffBinM = 13; d.StuffBinP = 14; d.BusOffset = 15;
            d.BusWidth = 16; d.Bus2CellL = 17; d.Bus2CellR = 18; d.ComBusWidth = 19;

            ConfigurationVision clone = cfg.Clone();
            ParametersDistances c = clone.DisParam;
            Assert.Equal(new float[] { 11, 12, 13, 14, 15, 16, 17, 18, 19 },
                new[] { c.StuffArea_Thresh, c.StuffMargenX, c.StuffBinM, c.StuffBinP, c.BusOffset, c.BusWidth, c.Bus2CellL, c.Bus2CellR, c.ComBusWidth });

            // Changing the clone's array, point list and a field must leave the source unchanged,
            // so Clone has to copy each of them.
            c.CellCount[2] = 9;
            clone.VisionParams[1].PtSearchTL[0] = new Point(5, 5);
            clone.VisionParams[1].Pixel2MM = 1f;
            Assert.Equal(3, d.CellCount[2]);
            Assert.Equal(Point.Empty, cfg.VisionParams[1].PtSearchTL[0]);
            Assert.Equal(0.11251f, cfg.VisionParams[1].Pixel2MM);
        }
    }
}
