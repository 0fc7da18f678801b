/*
 * A picture of the whole desktop (all monitors), saved as a jpg in the temp folder; returns the
 * file's path.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

namespace Utilities
{
    public static class ScreenshotTaker
    {
        public static string GetScreenshot()
        {
            var bounds = SystemInformation.VirtualScreen;
            var path = Path.Combine(Path.GetTempPath(), string.Format("screenshot_{0:yyyyMMddHHmmssfff}.jpg", DateTime.Now));
            using (var bitmap = new Bitmap(bounds.Width, bounds.Height))
            {
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    graphics.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size);
                }
                bitmap.Save(path, ImageFormat.Jpeg);
            }
            return path;
        }
    }
}
