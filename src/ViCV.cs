/*
 * Drives a native vision library that is loaded at run time, with one ViCV wrapper per camera.
 * VIcvApi.Initialize loads VICV.dll and stores its entry points as delegates: three per camera for
 * four cameras, plus one extra set. ViCV.Init then picks one camera's set by index, so Initialize
 * must run first. Every call passes a flag number and a pointer. The setters pack their values
 * into int or float arrays sent through CallPinned, while the image calls pass the caller's buffer
 * pointer unchanged.
 */
using System;
using System.Drawing;
 
using System.Diagnostics;

using System.Runtime.InteropServices;

namespace VICVAPI
{ 
    public class ViCV
    { 
        /// <summary>
        /// This is the camera index; Init sets it, and ProcessMosaic adds it to its flag.
        /// </summary>
        int ID;
        VIcvApi.pfnVIcvApi SetData;
        VIcvApi.pfnVIcvApi GetData;
        VIcvApi.pfnVIcvApi Process;

        /// <summary>
        /// id must be between 0 and 3, or the array lookups throw IndexOutOfRangeException. If
        /// Initialize has not run, or an export was missing, the delegates taken here are null and
        /// later calls throw NullReferenceException.
        /// </summary>
        public void Init(int id)
        {
            ID = id;
            SetData = VIcvApi.SetDataC[id];
            GetData = VIcvApi.GetDataC[id];
            Process = VIcvApi.ProcessC[id];

        }


        public void SetImageWHFlip(int w,int h, int ch,int flip,int wo,int ho)
        {
            // The buffer is larger than needed, and the slots left unset stay zero.
            int[] data = new int[8];
            data[0] = w;
            data[1] = h;
            data[2] = ch;
            data[3] = flip;
            data[4] = wo;
            data[5] = ho;
            VIcvApi.CallPinned(SetData, 1, data);

        }

        public void SetBarrelParameters(int kx, int ky)
        {
            int[] data = new int[8];
            data[0] = kx;
            data[1] = ky;
           
            VIcvApi.CallPinned(SetData, 2, data);
        }
        /// <summary>
        /// Each array must hold at least three points. Box i is packed as TL.X, TL.Y, BR.X, BR.Y
        /// starting at slot 4 × i, so slots 12 to 31 stay zero.
        /// </summary>
        public void SetSearchPoints(Point[] ptTL, Point[] ptBR)
        {
            int[] data = new int[32];
            data[0] = ptTL[0].X;
            data[1] = ptTL[0].Y;
            data[2] = ptBR[0].X;
            data[3] = ptBR[0].Y;
            data[4] = ptTL[1].X;
            data[5] = ptTL[1].Y;
            data[6] = ptBR[1].X;
            data[7] = ptBR[1].Y;
            data[8] = ptTL[2].X;
            data[9] = ptTL[2].Y;
            data[10] = ptBR[2].X;
            data[11] = ptBR[2].Y;
           
            VIcvApi.CallPinned(SetData, 3, data);
        }

        public void SetSearchParams(int s_offset, int s_boxw, int s_boxh, int fill_offset)
        {
            int[] data = new int[8];
            data[0] = s_offset;
            data[1] = s_boxw;
            data[2] = s_boxh;
            data[3] = fill_offset;

            VIcvApi.CallPinned(SetData, 4, data);
        }

        public void SetImageProcessParams(int grayCh,int grayHalf,int itCloseWhole, int itHalf)
        {
            int[] data = new int[8];
            data[0] = grayCh;
            data[1] = grayHalf;
            data[2] = itCloseWhole;
            data[3] = itHalf;

            VIcvApi.CallPinned(SetData, 5, data);
        }

        public void SetCutWHParams(int tw, int th0, int th1, int th2)
        {
            int[] data = new int[16];
            data[0] = tw;
            data[1] = th0;
            data[2] = th1;
            data[3] = th2;

            VIcvApi.CallPinned(SetData, 6, data);
        }

        public void SetMarginParams(int top,int bottom,int left,int right)
        {
            int[] data = new int[16];
            data[0] = top;
            data[1] = bottom;
            data[2] = left;
            data[3] = right;

            VIcvApi.CallPinned(SetData, 7, data);
        }

        public void SetBoardType(int bus_count, int cell_count, int wholehalf,int evapoe)
        {
            int[] data = new int[16];
            data[0] = bus_count;
            data[1] = cell_count;
            data[2] = wholehalf;
            data[3] = evapoe;

            VIcvApi.CallPinned(SetData, 8, data);
        }

        /// <summary>
        /// The two int sizes are stored as floats alongside the float distances, and
        /// check_distances is encoded as 1.0 for true and -1.0 for false.
        /// </summary>
        public void SetCellSize(int cell_w,int cell_h,float cell_dis,float string_dis,float half_dis, bool check_distances)
        {
            float[] data = new float[16];
            data[0] = cell_w;
            data[1] = cell_h;
            data[2] = cell_dis;
            data[3] = string_dis;
            data[4] = half_dis;
            data[5] = check_distances?1.0f:-1.0f;

            VIcvApi.CallPinned(SetData, 9, data);
        }

        public void SetOriginalParameters(float op_mmp,float op_cellW,float op_cellH,float op_cellM)
        {
            float[] data = new float[16];
            data[0] = op_mmp;
            data[1] = op_cellW;
            data[2] = op_cellH;
            data[3] = op_cellM;

            VIcvApi.CallPinned(SetData, 10, data);
        }
        /// <summary>
        /// check_defect goes into slot 6 as 1.0 or -1.0, and slot 7 stays zero.
        /// </summary>
        public void SetInspectionCellParams(float areaThresh,float margenx, float binm, float binp,float busOffset, float busWidth, bool check_defect)
        {
            float[] data = new float[8];
            data[0] = areaThresh;
            data[1] = margenx;
            data[2] = binm;
            data[3] = binp;
            data[4] = busOffset;
            data[5] = busWidth;
            data[6] = check_defect ? 1.0f : -1.0f;

            VIcvApi.CallPinned(SetData, 20, data);
        }
        /// <summary>
        /// Passes the caller's pointer without pinning or copying, so the caller must keep the
        /// buffer valid and fixed in place for the whole call.
        /// </summary>
        public void SetImageData(IntPtr data)
        {
            SetData(100, data);
        }


        /// <summary>
        /// Hands the caller's buffer to GetData with flag 0, and GetResultImageData below uses flag
        /// 10. The caller owns and sizes both buffers.
        /// </summary>
        public void GetImageData(IntPtr data)
        {
            GetData(0, data);
        }
        public void GetResultImageData(IntPtr data)
        {
            GetData(10, data);
        }
        /// <summary>
        /// After the flag 50 call, the first four ints of the pinned buffer are copied into TL and
        /// BR; ref lets the caller's Point values change.
        /// </summary>
        public void GetResultTLBR(ref Point TL, ref Point BR)
        {
            int[] data = new int[8];

            VIcvApi.CallPinned(GetData, 50, data);

            TL.X = data[0];
            TL.Y = data[1];
            BR.X = data[2];
            BR.Y = data[3];
        }


        /// <summary>
        /// Returns false on an exception, as ProcessMosaic does.
        /// </summary>
        public bool ProcessBarrelCorrection()
        {
            try
            {
                // The native return value is ignored, so true only means that no exception reached
                // this method.
                Process(0,IntPtr.Zero);
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message);
                return false;
            }
            return true;

        }

        public bool ProcessMosaic(int step)
        {
            try
            {
                Debug.WriteLine("Camera " + ID.ToString() + " Before Mosaic:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss fff"));
                // The flag is ID + 100, so camera 2 calls with 102, and step is passed in slot 0.
                // The timestamps before and after the call go only to Debug output.
                int[] data = new int[4];
                data[0] = step;
                VIcvApi.CallPinned(Process, ID+100, data);
                Debug.WriteLine("Camera " + ID.ToString() + " After Mosaic:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss fff"));
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message);
                return false;
            }
            return true;

        }
    }

    /// <summary>
    /// This static state, one library handle plus the delegates resolved from it, is shared by
    /// every ViCV instance.
    /// </summary>
    public class VIcvApi
    {
        public static pfnVIcvApi[] SetDataC = new pfnVIcvApi[] { null,null,null,null };
        public static pfnVIcvApi[] GetDataC = new pfnVIcvApi[] { null, null, null, null };
        public static pfnVIcvApi[] ProcessC = new pfnVIcvApi[] { null, null, null, null };
        public static pfnVIcvApi SetDataCT = null;
        public static pfnVIcvApi GetDataCT = null;
        public static pfnVIcvApi ProcessCT = null;


        /// <summary>
        /// Every export is bound to this signature: a flag and a pointer in, an int out.
        /// </summary>
        public delegate int pfnVIcvApi(int flag,IntPtr data);



        [DllImport("kernel32.dll")]
        private static extern IntPtr LoadLibrary(string lpFileName);
        [DllImport("kernel32.dll")]
        private static extern IntPtr GetProcAddress(IntPtr hModule, string lpProcName);
        [DllImport("kernel32", SetLastError = true)]
        private static extern bool FreeLibrary(IntPtr hModule);
        public static IntPtr hSdkDll = IntPtr.Zero; // handle of the VICV library


        public static bool Initialize()
        {
                       
            // Load VICV library. Make sure VICV.dll file exists at the same folder.
            hSdkDll = LoadLibrary("VICV.dll");
            // A failed load returns before any delegate is resolved, so all of them keep their
            // earlier values.
            if (hSdkDll == IntPtr.Zero)
                return false;

             

            // Obtain the entry points of the functions by name
            SetDataC[0] = (pfnVIcvApi)GetFunctionAddress(hSdkDll, "SetDataC0", typeof(pfnVIcvApi));
            SetDataC[1] = (pfnVIcvApi)GetFunctionAddress(hSdkDll, "SetDataC1", typeof(pfnVIcvApi));
            SetDataC[2] = (pfnVIcvApi)GetFunctionAddress(hSdkDll, "SetDataC2", typeof(pfnVIcvApi));
            SetDataC[3] = (pfnVIcvApi)GetFunctionAddress(hSdkDll, "SetDataC3", typeof(pfnVIcvApi));

            GetDataC[0] = (pfnVIcvApi)GetFunctionAddress(hSdkDll, "GetDataC0", typeof(pfnVIcvApi));
            GetDataC[1] = (pfnVIcvApi)GetFunctionAddress(hSdkDll, "GetDataC1", typeof(pfnVIcvApi));
            GetDataC[2] = (pfnVIcvApi)GetFunctionAddress(hSdkDll, "GetDataC2", typeof(pfnVIcvApi));
            GetDataC[3] = (pfnVIcvApi)GetFunctionAddress(hSdkDll, "GetDataC3", typeof(pfnVIcvApi));

            ProcessC[0] = (pfnVIcvApi)GetFunctionAddress(hSdkDll, "ProcessC0", typeof(pfnVIcvApi));
            ProcessC[1] = (pfnVIcvApi)GetFunctionAddress(hSdkDll, "ProcessC1", typeof(pfnVIcvApi));
            ProcessC[2] = (pfnVIcvApi)GetFunctionAddress(hSdkDll, "ProcessC2", typeof(pfnVIcvApi));
            ProcessC[3] = (pfnVIcvApi)GetFunctionAddress(hSdkDll, "ProcessC3", typeof(pfnVIcvApi));

            SetDataCT = (pfnVIcvApi)GetFunctionAddress(hSdkDll, "SetDataCT", typeof(pfnVIcvApi));
            GetDataCT = (pfnVIcvApi)GetFunctionAddress(hSdkDll, "GetDataCT", typeof(pfnVIcvApi));
            ProcessCT = (pfnVIcvApi)GetFunctionAddress(hSdkDll, "ProcessCT", typeof(pfnVIcvApi));

            // Initialize still returns true when some exports were missing, because
            // GetFunctionAddress returns null for them and those slots stay null.
            return true;
        }

        /// <summary>
        /// Release the library
        /// </summary>
        public static void Uninitialize()
        {
            // The handle is zeroed, so a second call skips FreeLibrary.
            if (hSdkDll != IntPtr.Zero)
                FreeLibrary(hSdkDll);
            hSdkDll = IntPtr.Zero;
        }

        /// <summary>
        /// Get the address of the function from the VICV library
        /// </summary>
        private static System.Delegate GetFunctionAddress(IntPtr dllModule, string functionName, Type t)
        {
            IntPtr functionPointer = VIcvApi.GetProcAddress(dllModule, functionName);
            if (functionPointer == IntPtr.Zero)
                return null;
            return  Marshal.GetDelegateForFunctionPointer(functionPointer, t);
        }

        /// <summary>
        /// Calls fn with the address of data, keeping the array pinned until fn returns.
        /// </summary>
        internal static int CallPinned(pfnVIcvApi fn, int flag, Array data)
        {
            // Pinning stops the garbage collector from moving the array while the native call
            // holds its address, and finally frees the handle even if fn throws. fn receives only
            // the address of element 0, with no length.
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                return fn(flag, Marshal.UnsafeAddrOfPinnedArrayElement(data, 0));
            }
            finally
            {
                handle.Free();
            }
        }
    }
}
