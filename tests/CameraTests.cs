/*
 * Checks one ViCV camera on an 8 by 6 three-channel image whose bytes count up from 0, so each
 * byte shows where it came from. It also checks that a camera never given Init reports failure.
 * Buffers reach native code through Pinned.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using VICVAPI;
using Xunit;

namespace VICVAPI.Tests
{
    // The tests that load VICV.dll share its state: one collection, so they never run at once.
    [Collection("VICV.dll")]
    public class CameraTests
    {
        // Pins the buffer, hands its address to call, then lets it go.
        internal static void Pinned(Array buffer, Action<IntPtr> call)
        {
            // Pinning stops the garbage collector from moving the array while native code holds
            // its address. The address is only valid inside call, and finally frees the handle
            // even if call throws.
            GCHandle handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try { call(handle.AddrOfPinnedObject()); }
            finally { handle.Free(); }
        }

        [Fact]
        public void CameraCorrectsAndCutsItsTile()
        {
            byte[] image = new byte[8 * 6 * 3];
            for (int k = 0; k < image.Length; k++)
                image[k] = (byte)k;
            Assert.True(VIcvApi.Initialize());

            ViCV cam = new ViCV();
            cam.Init(2);
            cam.SetImageWHFlip(8, 6, 3, 0, 8, 6);
            cam.SetSearchPoints(new[] { new Point(1, 1), new Point(2, 0), new Point(4, 2) },
                                new[] { new Point(3, 2), new Point(5, 3), new Point(6, 4) });
            cam.SetCutWHParams(4, 3, 2, 5);
            Pinned(image, cam.SetImageData);
            Assert.True(cam.ProcessBarrelCorrection());
            Assert.True(cam.ProcessMosaic(0));

            byte[] corrected = new byte[image.Length];
            Pinned(corrected, cam.GetImageData);
            // No barrel parameters were set, so the corrected image is expected to equal the
            // input.
            Assert.Equal(image, corrected);
            Point tl = new Point(), br = new Point();
            cam.GetResultTLBR(ref tl, ref br);
            // The expected box takes the least x and y of the top-left points and the greatest x
            // and y of the bottom-right points.
            Assert.Equal(new[] { new Point(1, 0), new Point(6, 4) }, new[] { tl, br });
            byte[] tile = new byte[4 * 3 * 3];
            Pinned(tile, cam.GetResultImageData);
            // Strip 0 is 3 rows by 4 pixels, read from row 0 and column 1, the corner of the box.
            for (int y = 0; y < 3; y++)
                for (int x = 0; x < 4 * 3; x++)
                    Assert.Equal(image[y * 8 * 3 + 1 * 3 + x], tile[y * 4 * 3 + x]);

            VIcvApi.Uninitialize();
            Assert.Equal(IntPtr.Zero, VIcvApi.hSdkDll);
        }

        [Fact]
        public void CameraNeverInitFailsToProcess()
        {
            ViCV cam = new ViCV();

            Assert.False(cam.ProcessBarrelCorrection());
            Assert.False(cam.ProcessMosaic(0));
        }
    }
}
