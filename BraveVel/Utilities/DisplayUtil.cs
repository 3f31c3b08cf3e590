/*
 * Builds one DisplayItem per screen that Windows Forms reports, in that order, taking each
 * thumbnail at the moment of the call. Capture copies the whole screen, scales it to a fixed width
 * with the aspect ratio kept, and hands WPF a frozen BitmapSource, deleting the GDI bitmap handle
 * it made along the way. A failed capture leaves that item's ScreenShot null while the screen
 * itself is still listed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace BraveVel.Utilities
{
    /// <summary>
    /// The screens of this PC, each with a thumbnail of what it shows now.
    /// </summary>
    public class DisplayUtil
    {
        private static readonly string TAG = "DisplayUtil";
        /// <summary>
        /// Thumbnails are this wide in pixels whatever the size of the screen.
        /// </summary>
        private const int ThumbnailWidth = 320;

        /// <summary>
        /// A screen: its name, a thumbnail, its device name as Tag and whether it is the primary one.
        /// </summary>
        public class DisplayItem
        {
            public string Name { get; set; }
            public BitmapSource ScreenShot { get; set; }
            /// <summary>
            /// Holds the same device name as Name.
            /// </summary>
            public string Tag { get; set; }
            public bool IsPrimary { get; set; }
        }

        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        public static List<DisplayItem> GetDisplayItems()
        {
            List<DisplayItem> items = new List<DisplayItem>();
            // Every call captures every screen again, a full-screen copy for each.
            foreach (System.Windows.Forms.Screen screen in System.Windows.Forms.Screen.AllScreens)
            {
                items.Add(new DisplayItem
                {
                    Name = screen.DeviceName,
                    Tag = screen.DeviceName,
                    IsPrimary = screen.Primary,
                    ScreenShot = Capture(screen.Bounds)
                });
            }
            return items;
        }

        /// <summary>
        /// Copies the screen area into a thumbnail ThumbnailWidth pixels wide; null when it can't.
        /// </summary>
        private static BitmapSource Capture(Rectangle bounds)
        {
            try
            {
                // The height follows the aspect ratio: a 1920×1080 screen gives 1080 × 320 / 1920
                // = 180. Multiplying before dividing keeps the integer result close, and the Max
                // calls stop a zero width from dividing by zero and keep the height at least 1.
                int height = Math.Max(1, bounds.Height * ThumbnailWidth / Math.Max(1, bounds.Width));
                using (Bitmap screen = new Bitmap(bounds.Width, bounds.Height))
                using (Bitmap thumbnail = new Bitmap(ThumbnailWidth, height))
                {
                    using (Graphics g = Graphics.FromImage(screen))
                    {
                        // Copies from the screen's own bounds, which start at negative coordinates
                        // for screens placed left of or above the primary one.
                        g.CopyFromScreen(bounds.Location, System.Drawing.Point.Empty, bounds.Size);
                    }
                    using (Graphics g = Graphics.FromImage(thumbnail))
                    {
                        g.DrawImage(screen, 0, 0, ThumbnailWidth, height);
                    }
                    IntPtr hBitmap = thumbnail.GetHbitmap();
                    try
                    {
                        BitmapSource source = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                        // Frozen so the image can be used on threads other than the one that made
                        // it.
                        source.Freeze();
                        return source;
                    }
                    finally
                    {
                        // GetHbitmap makes a GDI object that garbage collection does not free, so
                        // it is deleted here whether or not the conversion succeeded.
                        DeleteObject(hBitmap);
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, such as a capture error, gives a null thumbnail for this screen
                // only.
                Logger.Exception(TAG, e);
                return null;
            }
        }
    }
}
