/*
 * Wraps a native image library through three function delegates, one each for setting data,
 * reading data and processing, to build a three-band image and read back inspection results.
 * Callers bind the delegates with InitFun and size the shared Bitmap with InitParams, which also
 * sends the sizes to the native side. They then fill bands of the Bitmap from native memory, run
 * Mosaic for a step, and collect results with GetResults. The step stored by Mosaic picks the band
 * that returned coordinates are shifted into. Result lists keep growing across calls until
 * ClearBitmap replaces them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace VICVAPI
{
    public class ViCVCT
    {
        /// <summary>
        /// These stay null until InitFun runs; GetDataHalf and GetDataBitmap call GetData directly,
        /// so InitFun must come first.
        /// </summary>
        private VIcvApi.pfnVIcvApi SetData = null;
        private VIcvApi.pfnVIcvApi GetData = null;
        private VIcvApi.pfnVIcvApi Process = null;

        public int H1, H2, H3;
        public Bitmap Bitmap;
        /// <summary>
        /// Lower bound on the radius of each defect circle; GetDefects raises smaller radii to this
        /// value.
        /// </summary>
        public float Defect_MinR = 40.0f;

        int CellCountX = 12;
        int WholeHalf = 0;
        int Step = 0;
        /// <summary>
        /// Number of overlap rows. GetDataHalf starts bands 1 and 2 this many rows above their
        /// boundary, and SetTotalSize sends it to the native side, so it must be set before
        /// InitParams.
        /// </summary>
        public int DyHalf = 8;

        public List<Rectangle> X_dis = new List<Rectangle>();
        public List<Rectangle> Y_dis = new List<Rectangle>();
        public List<RectangleF> defect_pos = new List<RectangleF>();
        public List<RectangleF> bus_pos = new List<RectangleF>();
        public List<int> ComBusPos = new List<int>();
        public ViCVCT()
        {

        }
        public void InitFun()
        {
            SetData = new VIcvApi.pfnVIcvApi(VIcvApi.SetDataCT);
            GetData = new VIcvApi.pfnVIcvApi(VIcvApi.GetDataCT);
            Process = new VIcvApi.pfnVIcvApi(VIcvApi.ProcessCT);
        }
        /// <summary>
        /// The bitmap height is the sum of the three bands, e.g. 100 + 200 + 100 gives 400 rows.
        /// </summary>
        public void InitParams(int totalW, int h1, int h2, int h3, int cell_countx, int whole_half)
        {

            CellCountX = cell_countx;
            H1 = h1;
            H2 = h2;
            H3 = h3;
            WholeHalf = whole_half;
            Bitmap = new Bitmap(totalW, h1 + h2 + h3, PixelFormat.Format24bppRgb);
            SetTotalSize(totalW, h1, h2, h3);
        }
        /// <summary>
        /// Keeps the current bitmap size and does not resend sizes to the native side.
        /// </summary>
        public void ClearBitmap()
        {
            X_dis = new List<Rectangle>();
            Y_dis = new List<Rectangle>();
            defect_pos = new List<RectangleF>();
            bus_pos = new List<RectangleF>();
            ComBusPos = new List<int>();
            Bitmap = new Bitmap(Bitmap.Width, Bitmap.Height, PixelFormat.Format24bppRgb);
        }
        public void SetTotalSize(int totalw, int h1, int h2, int h3)
        {
            // Only the first five slots are filled; selector 1 passes the sizes.
            int[] pi = new int[20];
            pi[0] = totalw;
            pi[1] = h1;
            pi[2] = h2;
            pi[3] = h3;
            pi[4] = DyHalf;
            VIcvApi.CallPinned(SetData, 1, pi);
        }
        
        /// <summary>
        /// Example with H1=100, H2=200, DyHalf=8: row 1 locks y=92 with height 208, so its first 8
        /// rows overlap band 0. Any row other than 0 or 1 reads the third band. Returns true only
        /// when the native call returns 0.
        /// </summary>
        public bool GetDataHalf(int row) // 0 : H1, 1: H2, 2: H3
        {
            int res = -1;
            int w = Bitmap.Width;
           
            if (row == 0)
            {                
                BitmapData bmpData = Bitmap.LockBits(new Rectangle(0, 0, w, H1), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
                res = GetData(150, bmpData.Scan0);
                Bitmap.UnlockBits(bmpData);
            }
            else if (row == 1)
            {
                BitmapData bmpData = Bitmap.LockBits(new Rectangle(0, H1 - DyHalf, w, H2+ DyHalf), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
                res = GetData(151, bmpData.Scan0);
                Bitmap.UnlockBits(bmpData);
            }
            else
            {
                BitmapData bmpData = Bitmap.LockBits(new Rectangle(0, H1 +H2 - DyHalf, w, H3+ DyHalf), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
                res = GetData(152, bmpData.Scan0);
                Bitmap.UnlockBits(bmpData);
            }
            return res==0 ? true:false;
        }
        /// <summary>
        /// Stores the step so that later result reads know which band offset to add; the native
        /// return value is passed back unchanged.
        /// </summary>
        public int Mosaic(int step)
        {
            int[] pi = new int[4];
            pi[0] = step;
            Step = step;
            return VIcvApi.CallPinned(Process, 0, pi);
        }
        /// <summary>
        /// Unlike GetDataHalf there is no overlap: with H1=100 and H2=200, row 2 locks from y=300
        /// for H3 rows.
        /// </summary>
        public bool GetDataBitmap(int row) // 0 : H1, 1: H2, 2: H3
        {
            int y = 0;
            int h = 0;
            if (row == 0)
            {
                y = 0;
                h = H1;
            }
            else if (row == 1)
            {
                y = H1;
                h = H2;
            }
            else 
            {
                y = H1 + H2;
                h = H3;
            }

            int w = Bitmap.Width;
            BitmapData bmpData = Bitmap.LockBits(new Rectangle(0,  y, w, h), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            int res = GetData(100, bmpData.Scan0);
            Bitmap.UnlockBits(bmpData);
            
            return res == 0 ? true : false;
        }

        /// <summary>
        /// Counts are only fetched inside the distance branch, so defects and buses are read only
        /// when check_distance is true.
        /// </summary>
        public void GetResults(bool check_distance, bool check_defect, bool check_bus)
        {
            if (check_distance)
            {
                GetDistances();
                int defect_count = 0, bus_count = 0;
                GetInspectionCounts(ref defect_count, ref bus_count);

                if (check_defect)
                    GetDefects(defect_count);
                if(check_bus)
                {
                    GetBuses(bus_count);
                    GetComBusPosition();
                }
            }
        }
        private void GetDistances()
        {
            // Four ints per rectangle; at most 2*CellCountX rectangles are read, which fits in
            // 8*CellCountX ints plus spare slots.
            int[] pi_dis = new int[CellCountX * 8 + 20];

            VIcvApi.CallPinned(GetData, 10, pi_dis);
            int y = 0;
            if (Step == 1)
                y = H1;
            else if (Step == 2)
                y = H1 + H2;

            // Example with CellCountX=12: 22 horizontal gaps, or 20 when WholeHalf is nonzero. The
            // vertical pass reads 24, or 12 at step 2.
            int gapCount = (CellCountX - 1) * 2;
            if (WholeHalf != 0)
                gapCount -= 2;
            for (int i = 0; i < gapCount; i++)
            {
                // Native y values are relative to the band, so the band offset is added here.
                Rectangle r = new Rectangle(pi_dis[4 * i + 0], pi_dis[4 * i + 1] + y, pi_dis[4 * i + 2], pi_dis[4 * i + 3]);
                X_dis.Add(r);
            }
            VIcvApi.CallPinned(GetData, 20, pi_dis);
            gapCount = CellCountX * 2;
            if (Step == 2) gapCount = CellCountX;
            for (int i = 0; i < gapCount; i++)
            {
                Rectangle r = new Rectangle(pi_dis[4 * i + 0], pi_dis[4 * i + 1] + y, pi_dis[4 * i + 2], pi_dis[4 * i + 3]);
                Y_dis.Add(r);
            }
        }
        private void GetDefects(int defect_count)
        {
            int y = 0;
            if (Step == 1)
                y = H1;
            else if (Step == 2)
                y = H1 + H2;

            try
            {
                if (defect_count > 0)
                {
                    // Three floats per defect: centre x, centre y and radius. Each becomes its
                    // bounding square; r=10 with Defect_MinR=40 gives an 80x80 square around the
                    // centre.
                    float[] pi_points = new float[defect_count * 3 + 20];
                    VIcvApi.CallPinned(GetData, 210, pi_points);
                    for (int i = 0; i < defect_count; i++)
                    {
                        float x = pi_points[3 * i + 0];
                        float ye = pi_points[3 * i + 1] + y;
                        float r = pi_points[3 * i + 2];
                        if (r < Defect_MinR) r = Defect_MinR;
                        RectangleF rc = new RectangleF(x - r, ye - r, r + r, r + r);
                        defect_pos.Add(rc);
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are only logged, and any defects added before the failure stay in the
                // list.
                Debug.WriteLine(e.Message);
            }
        }
        private void GetBuses(int bus_count)
        {
            int y = 0;
            if (Step == 1)
                y = H1;
            else if (Step == 2)
                y = H1 + H2;

            if (bus_count > 0)
            {
                float[] pi_points = new float[bus_count * 3 + 20];
                VIcvApi.CallPinned(GetData, 220, pi_points);
                for (int i = 0; i < bus_count; i++)
                {
                    float xs = pi_points[3 * i + 0];
                    float yy = pi_points[3 * i + 1] + y;
                    float xe = pi_points[3 * i + 2];
                    // The four fields hold start x, row, end x and the row again rather than a
                    // width and height.
                    RectangleF rc = new RectangleF(xs, yy, xe, yy);
                    bus_pos.Add(rc);
                }
            }
        }
        private void GetInspectionCounts(ref int defect_count, ref int bus_count)
        {
            int[] pi_counts = new int[8]; // defect_count, bus_count

            // Selector 200 fills the first two ints with the defect and bus counts.
            VIcvApi.CallPinned(GetData, 200, pi_counts);

            defect_count = pi_counts[0];
            bus_count = pi_counts[1];
        }

        private void GetComBusPosition()
        {
            int[] pi_args = new int[8]; // com_bus_list

            VIcvApi.CallPinned(GetData, 300, pi_args);

            // The first entry is always added; the second only when it is positive.
            ComBusPos.Add(pi_args[0]);
            if (pi_args[1] > 0)
            ComBusPos.Add(pi_args[1]);
        }
    }
}
