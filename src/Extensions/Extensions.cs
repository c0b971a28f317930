using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Windows.Forms;
using ObjectBrowser;
using System.Drawing.Drawing2D;

namespace Extensions
{
    public static class BlockingCollectionExtensions
    {
        /// <summary>
        /// Tries to take the queue empty.
        /// </summary>
        /// <param name="bc">The bc.</param>
        public static void Clear<T>(this BlockingCollection<T> bc) where T : class 
        {
            T item = default(T);
            while (bc.TryTake(out item, 0))
            {
            }
        }
    }

    public static class ListViewItemExtensions
    {
        /// <summary>
        /// Forwards the ItemInTag property defined by the the ObjectBrowser extension to the list view items.
        /// </summary>
        /// <param name="lvi">The lvi.</param>
        /// <returns>Value of the IItem tag within the ListViewItem (if existing), null otherwise.</returns>
        public static IItem ItemInTag(this ListViewItem lvi)
        {
            // Null when the tag is missing or not an IItem.
            return lvi.Tag as IItem;
        }
    }

    public static class IntPtrExtensions
    {
        /// <summary>
        /// Gets items that were delivered from ARCHLINE.
        /// </summary>
        /// <param name="p">The p.</param>
        /// <returns>String containing the delivered item, after releasing the delivery buffer.</returns>
        public static string FromARCHline(this IntPtr p)
        {
            // Takes ownership: p must come from CoTaskMemAlloc and is invalid after this call, so
            // convert each pointer only once. IntPtr.Zero yields null.
            string s = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(p);
            System.Runtime.InteropServices.Marshal.FreeCoTaskMem(p);
            return s;
        }
    }

    public static class StringExtensions
    {
        /// <summary>
        /// Counterpart of FromARCHline: the string's bytes in the ANSI code page, terminated by a
        /// NUL, to be passed where the host expects a const char* argument.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <returns>NUL-terminated ANSI bytes of the string.</returns>
        public static byte[] ToARCHline(this string s)
        {
            return System.Text.Encoding.Default.GetBytes(s + '\0');
        }
    }

    public static class BitmapExtensions
    {
        /// <summary>
        /// Conversion of preview image file to DrawingBitmap.
        /// </summary>
        /// <param name="bmp">The BMP.</param>
        /// <param name="previewFile">String containing path to preview file.</param>
        public static void LoadBitmap(this System.Drawing.Bitmap bmp, string previewFile)
        {
            // Draws the file scaled into bmp's existing size; bmp keeps its dimensions. The file
            // stays locked until source is disposed.
            System.Drawing.Bitmap source = new System.Drawing.Bitmap(previewFile);
            // Size Adjust
            System.Drawing.Bitmap resized = ResizeImage(source, bmp.Width, bmp.Height);
            // resized has bmp's size by construction, so CopyImage does not skip it.
            CopyImage(bmp, resized);
            // Dispose used bitmaps
            source.Dispose();
            resized.Dispose();
        }

        public static System.Drawing.Bitmap ResizeImage(this System.Drawing.Bitmap image, int width, int height)
        {
            // Stretches to the given size without keeping the aspect ratio.
            System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(width, height);

            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bitmap))
            {
                g.CompositingQuality = CompositingQuality.HighQuality;
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                g.DrawImage(image, 0, 0, bitmap.Width, bitmap.Height);
            }

            return bitmap;
        }

        public static void CopyImage(this System.Drawing.Bitmap image, System.Drawing.Bitmap from)
        {
            // Returns without drawing when sizes differ.
            if (image.Width != from.Width || image.Height != from.Height)
                return;
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(image))
            {
                g.CompositingQuality = CompositingQuality.HighQuality;
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                g.DrawImage(from, 0, 0, image.Width, image.Height);
            }
        }

        public static System.Drawing.Bitmap Scale(this System.Drawing.Bitmap image, double scale)
        {
            // Sizes are truncated: 101×50 at 0.5 gives 50×25. A size that truncates to 0 makes the
            // Bitmap constructor throw.
            return ResizeImage(image, (int)(image.Width * scale), (int)(image.Height * scale));
        }
    }
}
