/*
 * Runs one full module inspection from the command line. Settings come from an XML file, and four
 * ViCV cameras are each set up from the shared distance settings plus their own camera entry. A
 * ViCVCT then joins their cut tiles into one module image. Each of the three strips follows the
 * same order: every camera takes a new image, corrects it and cuts strip step, then the module
 * joins, draws and gathers results for that strip. The joined bitmap is saved as PNG and the
 * result counts are printed.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using VICVAPI;

namespace Example
{
    /// <summary>
    /// Runs the whole chain as a calling program would: the settings file, the four cameras and the
    /// module mosaic with its inspection results.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            // Needs the settings path, the output path and at least one image path; with fewer,
            // the exit code is 1.
            if (args.Length < 3)
            {
                Console.WriteLine("usage: mono Example.exe SETTINGS.xml OUT.png IMAGE...");
                return 1;
            }
            // Load runs before the DLL is loaded; per the settings tests, a missing file is
            // written out with defaults instead of failing.
            ConfigurationVision cfg = ConfigurationVision.Load(args[0]);
            if (!VIcvApi.Initialize())
            {
                Console.WriteLine("VICV.dll could not be loaded");
                return 1;
            }

            ParametersDistances d = cfg.DisParam;
            ViCV[] cams = new ViCV[4];
            for (int i = 0; i < 4; i++)
            {
                ConfigVision v = cfg.VisionParams[i];
                ViCV cam = cams[i] = new ViCV();
                cam.Init(i);
                cam.SetImageWHFlip(d.W, d.H, d.Ch, d.Flip, d.WO, d.HO);
                cam.SetBarrelParameters(v.BarrelKX, v.BarrelKY);
                cam.SetSearchPoints(v.PtSearchTL.ToArray(), v.PtSearchBR.ToArray());
                cam.SetSearchParams(d.SOffset, d.SW, d.SH, d.MOffset);
                cam.SetImageProcessParams(v.GrayCh, v.GrahHalf, v.ItCloseWhole, v.ItHalf);
                // Camera i is cut to its column width from strip 0 and to the heights of strips 0,
                // 1 and 2, with margins included.
                cam.SetCutWHParams(d.GetWH(i, 0).Width, d.GetWH(i, 0).Height, d.GetWH(i, 1).Height, d.GetWH(i, 2).Height);
                cam.SetMarginParams(d.MTopPixel, d.MBottomPixel, d.MLeftPixel, d.MRightPixel);
                cam.SetBoardType(d.BusCount, d.CellNo, d.WholeHalf, d.EvaPoe);
                cam.SetCellSize(d.WidthCell, d.HeightCell, d.CellD, d.StringD, d.MidBusD, true);
                cam.SetOriginalParameters(v.Pixel2MM, d.CellW, d.CellW, d.CellD);
                cam.SetInspectionCellParams(d.StuffArea_Thresh, d.StuffMargenX, d.StuffBinM, d.StuffBinP, d.BusOffset, d.BusWidth, true);
            }

            ViCVCT ct = new ViCVCT();
            ct.InitFun();
            // The module gets the full width and camera 0's strip heights, which assumes all
            // cameras share the same strip heights.
            ct.InitParams(d.TotalW, d.GetWH(0, 0).Height, d.GetWH(0, 1).Height, d.GetWH(0, 2).Height, d.CellNo, d.WholeHalf);

            int next = 0;
            for (int step = 0; step < 3; step++)
            {
                for (int i = 0; i < 4; i++)
                {
                    // Image paths are used in turn and wrap around; with two paths, the twelve
                    // loads take paths 0, 1, 0, 1 and so on. Each image is scaled to d.W by d.H.
                    using (Image file = Image.FromFile(args[2 + next++ % (args.Length - 2)]))
                    using (Bitmap image = new Bitmap(file, d.W, d.H))
                    {
                        BitmapData bits = image.LockBits(new Rectangle(0, 0, d.W, d.H), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                        cams[i].SetImageData(bits.Scan0);
                        image.UnlockBits(bits);
                    }
                    // Barrel correction must run before the strip cut, and all four cameras must
                    // cut strip step before ct.Mosaic(step) joins them.
                    cams[i].ProcessBarrelCorrection();
                    cams[i].ProcessMosaic(step);
                }
                ct.Mosaic(step);
                ct.GetDataBitmap(step);
                ct.GetResults(true, true, true);
            }

            ct.Bitmap.Save(args[1], ImageFormat.Png);
            Console.WriteLine("module {0} x {1}: {2} X gaps, {3} Y gaps, {4} defects, {5} buses, {6} common buses",
                ct.Bitmap.Width, ct.Bitmap.Height, ct.X_dis.Count, ct.Y_dis.Count, ct.defect_pos.Count, ct.bus_pos.Count, ct.ComBusPos.Count);
            VIcvApi.Uninitialize();
            return 0;
        }
    }
}
