/*
 * Win32 GDI entry points used to draw bitmaps: create and delete a memory device context, select
 * objects into it, delete GDI objects, and copy with scaling through StretchBlt. EnumStretchMode
 * holds the halftone value passed to SetStretchBltMode.
 */
using System;
using System.Runtime.InteropServices;

namespace GDIPlusDemo
{
    //Win32 GDI 调用（gdi32.dll）
    public static class NativeMethods
    {
        [DllImport("gdi32.dll")]
        public static extern IntPtr CreateCompatibleDC(IntPtr hdc);

        [DllImport("gdi32.dll")]
        public static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj);

        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        [DllImport("gdi32.dll")]
        public static extern bool DeleteDC(IntPtr hdc);

        /// <summary>
        /// dwRop picks the raster operation that combines source and destination pixels.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern int StretchBlt(IntPtr hdcDest, int nXOriginDest, int nYOriginDest, int nWidthDest, int nHeightDest,
            IntPtr hdcSrc, int nXOriginSrc, int nYOriginSrc, int nWidthSrc, int nHeightSrc, int dwRop);
    }

    //SetStretchBltMode 的模式
    public enum EnumStretchMode
    {
        /// <summary>
        /// Passed as a plain int to SetStretchBltMode, which sdk_ffmpeg declares.
        /// </summary>
        STRETCH_HALFTONE = 4,
    }
}
