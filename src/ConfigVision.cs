/*
 * Holds per-camera settings and shared layout measurements, and turns the millimetre measurements
 * into pixel sizes. ConfigVision keeps one camera's processing values and three search boxes as
 * paired top-left and bottom-right point lists. ParametersDistances keeps physical cell, gap and
 * margin sizes and recomputes cut widths, heights and totals from them on every read.
 * ParametersOut keeps fixed pixel tile sizes instead. Both parameter classes answer GetWH(ci, si)
 * for the same grid of four columns and three rows, in which the outer tiles carry the margins.
 * Each class copies itself field by field through Clone.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml.Serialization;

namespace VICVAPI
{
    public class ConfigVision
    {
        public String Name { get; set; }
        public int ID { get; set; }
        public int BarrelKX { get; set; }
        public int BarrelKY { get; set; }

        public int GrayCh = 1;//0:R, 1:G, 2:B , -1:Normal Gray
        public int GrahHalf = 7;
        public int ItCloseWhole = 13;
        public int ItHalf = 5;
        public float Pixel2MM = 0.11251f;


        /// <summary>
        /// The two lists are read in parallel: index i of PtSearchTL and of PtSearchBR together
        /// form box i, and three boxes are used.
        /// </summary>
        [XmlArray("SearchPoints_TL")]
        public List<Point> PtSearchTL = new List<Point>();
        [XmlArray("SearchPoints_BR")]
        public List<Point> PtSearchBR = new List<Point>();

        public ConfigVision()
        {
            Name = "Cam";
            ID = 0;
            BarrelKX = BarrelKY = 0;
        }
        /// <summary>
        /// Both point lists are rebuilt, so the copy shares neither list with this instance; Point
        /// is a struct, so each Add stores its own value.
        /// </summary>
        public ConfigVision Clone ()
        {
            ConfigVision cloneConfigVision = new ConfigVision();
            cloneConfigVision.ID = this.ID;
            cloneConfigVision.Name = this.Name;
            cloneConfigVision.BarrelKX = this.BarrelKX;
            cloneConfigVision.BarrelKY = this.BarrelKY;
            cloneConfigVision.PtSearchTL = new List<Point>();
            cloneConfigVision.PtSearchBR = new List<Point>();

            // Only indices 0 to 2 are copied, so each list must hold at least three points or the
            // indexer throws ArgumentOutOfRangeException; InitParamsClass guarantees three, and
            // any points past the third are dropped.
            for( int i = 0; i < 3; i++ )
            {
                cloneConfigVision.PtSearchTL.Add(this.PtSearchTL[i]);
                cloneConfigVision.PtSearchBR.Add(this.PtSearchBR[i]);
            
            }
            
            cloneConfigVision.GrayCh = this.GrayCh;
            cloneConfigVision.GrahHalf = this.GrahHalf;
            cloneConfigVision.ItCloseWhole = this.ItCloseWhole;
            cloneConfigVision.ItHalf = this.ItHalf;
            cloneConfigVision.Pixel2MM = this.Pixel2MM;
            return cloneConfigVision;
        }

        /// <summary>
        /// Pads each list with Point (0,0) up to three entries; longer lists are left as they are.
        /// </summary>
        internal void InitParamsClass()
        {
            while (this.PtSearchTL.Count < 3)
                this.PtSearchTL.Add(new Point());
           
                while (this.PtSearchBR.Count < 3)
                    this.PtSearchBR.Add(new Point());
        }
    }

    /// <summary>
    /// Pixel2MM acts as millimetres per pixel here: each [XmlIgnore] property divides a length in
    /// mm by it, and those properties are recomputed on every read rather than stored.
    /// </summary>
    public class ParametersDistances
    {
        /// <summary>
        /// Convert.ToInt32 rounds to nearest, with ties going to even. With the defaults, 156.75 /
        /// 0.125 gives 1254 px; in any nonzero WholeHalf mode, 78.375 / 0.125 gives 627 px.
        /// HeightCell below always uses the full CellW.
        /// </summary>
        [XmlIgnore]
        public int WidthCell { get { return Convert.ToInt32((WholeHalf == 0 ? CellW : CellW * 0.5f) / Pixel2MM); } }
        [XmlIgnore]
        public int HeightCell { get { return Convert.ToInt32(CellW / Pixel2MM); } }
        /// <summary>
        /// The margins use an (int) cast, which truncates toward zero, unlike the rounding used for
        /// the cell sizes. With the defaults, MTop gives 10 / 0.125 = 80 px and MLeft gives 15 /
        /// 0.125 = 120 px.
        /// </summary>
        [XmlIgnore]
        public int MTopPixel { get { return (int)( MTop / Pixel2MM); } }
        [XmlIgnore]
        public int MBottomPixel { get { return (int)( MBottom / Pixel2MM); } }
        [XmlIgnore]
        public int MLeftPixel { get { return (int)( MLeft / Pixel2MM); } }
        [XmlIgnore]
        public int MRightPixel { get { return (int)( MRight / Pixel2MM ); } }

        /// <summary>
        /// This is the cells of group 0 plus CellCount[0] - 0.5 gaps. With the defaults, 3 × 156.75
        /// + 2.5 × 1.5 = 474 mm, which is 3792 px. In half mode the same sum is 235.125 + 3.75 =
        /// 238.875 mm, or 1911 px. CutW3 uses the same formula on CellCount[3].
        /// </summary>
        [XmlIgnore]
        public int CutW0
        {
            get
            {
                return Convert.ToInt32((CellCount[0] * (WholeHalf == 0 ? CellW : CellW * 0.5f) + (CellCount[0] - 0.5f) * CellD) / Pixel2MM);
            }
        }
        [XmlIgnore]
        public int CutW1
        {
            get
            {
                // In whole mode, columns 1 and 2 count a full CellCount of gaps, so with the
                // defaults they come to 474.75 mm, or 3798 px, which is 6 px wider than CutW0. In
                // every other mode they follow CutW0's formula.
                if (WholeHalf == 0)
                return Convert.ToInt32((CellCount[1] * CellW + (CellCount[1]) * CellD) / Pixel2MM);
                else
                return Convert.ToInt32((CellCount[1] * CellW*0.5f + (CellCount[1]-0.5f) * CellD) / Pixel2MM);

            }
        }
        [XmlIgnore]
        public int CutW2
        {
            get {
                if (WholeHalf == 0)
                return Convert.ToInt32((CellCount[2] * CellW + (CellCount[2]) * CellD) / Pixel2MM);
                else
                return Convert.ToInt32((CellCount[2] * CellW*0.5f + (CellCount[2]-0.5f) * CellD) / Pixel2MM);
            }
        }
        [XmlIgnore]
        public int CutW3
        {
            get { return Convert.ToInt32((CellCount[3] * (WholeHalf == 0 ? CellW : CellW * 0.5f) + (CellCount[3] - 0.5f) * CellD) / Pixel2MM); }
        }
        /// <summary>
        /// Each of the three rows is two cells high. The outer rows add 1.5 string gaps and the
        /// middle row adds 2; defaults give 2530 and 2537 px.
        /// </summary>
        [XmlIgnore]
        public int CutH0
        {
            get { return Convert.ToInt32((2 * CellW + 1.5f * StringD) / Pixel2MM); }
        }
        [XmlIgnore]
        public int CutH1
        {
            get { return Convert.ToInt32((2 * CellW + 2 * StringD) / Pixel2MM); }
        }
        [XmlIgnore]
        public int CutH2
        {
            get { return Convert.ToInt32((2 * CellW + 1.5f * StringD) / Pixel2MM); }
        }

        /// <summary>
        /// With the defaults, the whole-mode total is 3792 + 120 + 3798 + 3798 + 3792 + 120 = 15420
        /// px. Any nonzero WholeHalf also adds MidBusD / Pixel2MM, truncated, which is 80 px with
        /// the defaults.
        /// </summary>
        [XmlIgnore]
        public int TotalW
        {
            get
            {
                if (WholeHalf == 0)
                    return CutW3 + MLeftPixel + CutW2 + CutW1 + CutW0 + MRightPixel;
                else
                    return CutW3 + MLeftPixel + CutW2 + (int)(MidBusD / Pixel2MM) + CutW1 + CutW0 + MRightPixel;
            }
        }

        /// <summary>
        /// With the defaults, this is 2530 + 80 + 2537 + 2530 + 80 = 7757 px.
        /// </summary>
        [XmlIgnore]
        public int TotalH
        {
            get { return CutH0 + MTopPixel + CutH1 + CutH2 + MBottomPixel; }
        }

        /// <summary>
        /// Any ci other than 0, 1 or 2 is treated as column 3, and any si other than 0 or 1 as row
        /// 2. In non-whole modes, columns 1 and 2 each take half of MidBusD, truncated. With the
        /// defaults, GetWH(0, 0) = (3792 + 120, 2530 + 80) = (3912, 2610). The three heights always
        /// add up to TotalH, and in whole mode the four widths add up to TotalW.
        /// </summary>
        public Size GetWH(int ci, int si)
        {
            int W = 0;
            int H = 0;

            if (ci == 0)
                W = CutW0 + MRightPixel;
            else if (ci == 1)
                W = WholeHalf == 0 ? CutW1 : CutW1 + (int)(MidBusD * 0.5f / Pixel2MM);
            else if (ci == 2)
                W = WholeHalf == 0 ? CutW2 : CutW2 + (int)(MidBusD * 0.5f / Pixel2MM);
            else
                W = CutW3 + MLeftPixel;

            if (si == 0)
                H = CutH0 + MTopPixel;
            else if (si == 1)
                H = CutH1;
            else
                H = CutH2 + MBottomPixel;


            return new Size(W, H);
        }

        public int W = 5488;//원본 크기 또는 스캔 크기
        public int H = 3672;//원본 크기 또는 스캔 크기


        public int Ch = 3;//원본 채널
        public int Flip = 0;//뒤집기 방향. -1:상하좌우 뒤집기, 0:상하 뒤집기, 1:좌우뒤집기, 
        public int WO = 5488; //Un-Distored Image 크기
        public int HO = 3672; //Un-Distored Image 크기

        public int SOffset = 150; //서치 박스의 바깥쪽 오프셋
        public int SW = 400;      // 서치 박스의 폭 
        public int SH = 240;
        public int MOffset = 20; //마스트 내부 쪽으로 OFFSET 

        /// <summary>
        /// This must not be zero, because Convert.ToInt32 throws OverflowException on the resulting
        /// infinity or NaN.
        /// </summary>
        public float Pixel2MM = 0.125f;


        public float CellW = 156.75f;//셀 길이 
        public float CellD = 1.5f;  //셀간 간격;

        public float StringD = 1.8f;

        public float MidBusD = 10f;

        public int BusCount = 5; //버스수
        public int CellNo = 12;  //셀 개수

        /// <summary>
        /// The derived sizes only test for 0, so the values 1, 2 and 3 all take the half-cell
        /// branches.
        /// </summary>
        public int WholeHalf = 0; //0:Whole, 1:Half 2:OneCell 3:MidHalf

        public int EvaPoe = 0; //0:EVA, 1:POE

        /// <summary>
        /// CutW0 to CutW3 and Clone read indices 0 to 3, so this array needs at least four entries.
        /// </summary>
        public int[] CellCount = new int[] { 3, 3, 3, 3 }; //각 스트링 셀 수

        public float MTop = 10f;
        public float MBottom = 10f;
        public float MLeft = 15;
        public float MRight = 15;



        //ILBC 관련 
        public float StuffArea_Thresh = 1f;
        public float StuffMargenX = 20f;
        public float StuffBinM = 2f;
        public float StuffBinP = 120f;

        //BUSBAR Connector
        public float BusOffset = 1.5f;
        public float BusWidth = 1.5f;
        public float Bus2CellL = 3.5f;
        public float Bus2CellR = 3.5f;

        public float ComBusWidth = 4f;

        public ParametersDistances()
        {
        }

       

        /// <summary>
        /// Copies every field. CellCount is copied element by element into the new instance's own
        /// array, so the two instances never share it.
        /// </summary>
        public ParametersDistances Clone()
        {
            ParametersDistances cloneDistances = new ParametersDistances();
            cloneDistances.W = this.W;
            cloneDistances.H = this.H;
            cloneDistances.Ch = this.Ch;
            cloneDistances.Flip = this.Flip;
            cloneDistances.WO = this.WO;
            cloneDistances.HO = this.HO;

            cloneDistances.SOffset = this.SOffset;
            cloneDistances.SW = this.SW;
            cloneDistances.SH = this.SH;
            cloneDistances.MOffset = this.MOffset;

            cloneDistances.Pixel2MM = this.Pixel2MM;

            cloneDistances.CellW = this.CellW;
            cloneDistances.CellD = this.CellD;
            cloneDistances.StringD = StringD;
            cloneDistances.MidBusD = MidBusD;


            cloneDistances.BusCount = this.BusCount;
            cloneDistances.CellNo = this.CellNo;
            cloneDistances.WholeHalf = this.WholeHalf;
            cloneDistances.EvaPoe = this.EvaPoe;

            cloneDistances.CellCount[0] = this.CellCount[0];
            cloneDistances.CellCount[1] = this.CellCount[1];
            cloneDistances.CellCount[2] = this.CellCount[2];
            cloneDistances.CellCount[3] = this.CellCount[3];

            cloneDistances.MTop = MTop;
            cloneDistances.MBottom = MBottom;
            cloneDistances.MLeft = MLeft;
            cloneDistances.MRight = MRight;

            cloneDistances.StuffArea_Thresh = StuffArea_Thresh;
            cloneDistances.StuffMargenX = StuffMargenX;
            cloneDistances.StuffBinM = StuffBinM;
            cloneDistances.StuffBinP = StuffBinP;
            cloneDistances.BusOffset = BusOffset;
            cloneDistances.BusWidth = BusWidth;
            cloneDistances.Bus2CellL = Bus2CellL;
            cloneDistances.Bus2CellR = Bus2CellR;
            cloneDistances.ComBusWidth = ComBusWidth;

            return cloneDistances;
        }

        internal void InitParamsClass()
        {
        }
    }


    public class ParametersOut
    {

        public int TH = 2830;
        public int TW0 = 4220;
        public int TW1 = 4220;
        public int TW2 = 4220;
        public int TW3 = 4220;

        public int MTop = 100;
        public int MBottom = 100;
        public int MRight = 150;
        public int MLeft = 150;

        /// <summary>
        /// Uses the same grid rule as ParametersDistances.GetWH but from stored pixel values. With
        /// the defaults, GetWH(0, 0) = (4220 + 150, 2830 + 100) = (4370, 2930), and GetWH(1, 1) =
        /// (4220, 2830).
        /// </summary>
        public Size GetWH(int ci, int si)
        {
            int W = 0;
            int H = 0;

            if (ci == 0)
            {
                W = TW0 + MRight;
                if (si == 0)
                    H = TH + MTop;
                else if (si == 1)
                    H = TH;
                else
                    H = TH + MBottom;
            }
            else if (ci == 1)
            {

                W = TW1;
                if (si == 0)
                    H = TH + MTop;
                else if (si == 1)
                    H = TH;
                else
                    H = TH + MBottom;
            }
            else if (ci == 2)
            {

                W = TW2;
                if (si == 0)
                    H = TH + MTop;
                else if (si == 1)
                    H = TH;
                else
                    H = TH + MBottom;
            }
            else
            {
                W = TW3 + MLeft;
                if (si == 0)
                    H = TH + MTop;
                else if (si == 1)
                    H = TH;
                else
                    H = TH + MBottom;
            }
            return new Size(W, H);


        }

        public ParametersOut()
        {
        }

        public ParametersOut Clone()
        {
            ParametersOut cloneOut = new ParametersOut();

            cloneOut.TH = this.TH;
            cloneOut.TW0 = this.TW0;
            cloneOut.TW1 = this.TW1;
            cloneOut.TW2 = this.TW2;
            cloneOut.TW3 = this.TW3;

            cloneOut.MTop = MTop;
            cloneOut.MBottom = MBottom;
            cloneOut.MRight = MRight;
            cloneOut.MLeft = MLeft;

            return cloneOut;
        }

        internal void InitParamsClass()
        {
        }
    }
}
