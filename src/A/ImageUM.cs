using System;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;
using System.Security.Cryptography;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;

namespace A
{
    #region Image utility class

    /// <summary>
    /// Image util
    /// </summary>
    [UOI]
    public static class ImageUM
    {
        /// <summary>
        /// Create image from byte array
        /// </summary>
        public static Image CreateImage(byte[] data)
        {
            // Convert data to stream
            MemoryStream ms = null;

            // Let's convert and create image
            try
            {
                // Null input returns null instead of throwing; a non-positive ByteArrayLength.Length result also
                // returns null.
                if (data == null)
                    return null;

                // Stream must be valid
                if (ByteArrayLength.Length(data) > 0)
                    ms = new MemoryStream(data);
                else
                    return null;

                Image image = Image.FromStream(ms);
                // The image keeps reading from the stream, so the stream stays open on success.
                ms = null;
                return image;
            }
            finally
            {
                // The finally block disposes the stream when Image.FromStream throws. On success
                // the stream is left to the returned image.
                if (ms != null)
                    ms.Dispose();
            }
        }

        /// <summary>
        /// Create icon from data
        /// </summary>
        public static Icon CreateIcon(byte[] data, Size size)
        {
            // Convert data to stream
            MemoryStream ms = null;

            // Let's convert and create icon
            Icon icon = null;

            // An empty Size loads the icon with the Icon constructor's default size. Any other
            // size asks that constructor for the entry closest to it.
            try
            {
                if (data == null)
                    return null;

                // Convert to stream
                if (ByteArrayLength.Length(data) > 0)
                    ms = new MemoryStream(data);
                else
                    return null;

                // Load as icon
                if (size.IsEmpty == true)
                    icon = new Icon(ms);
                else
                    icon = new Icon(ms, size);

                // Return it
                return icon;
            }
            finally
            {
                if (ms != null) ms.Dispose();
            }
        }

        /// <summary>
        /// Get byte array from image by specified format
        /// </summary>
        [UOI]
        public static byte[] GetBytes(Image image, ImageFormat imageFormat)
        {
            MemoryStream ms = null;

            try
            {
                ms = new MemoryStream();

                image.Save(ms, imageFormat);

                // ToArray copies the buffer, so the returned array stays usable after the stream
                // is disposed in finally.
                return ms.ToArray();
            }
            finally
            {
                if (ms != null) ms.Dispose();
            }
        }

        /// <summary>
        /// Get stream from image by specific format
        /// </summary>
        [UOI]
        public static Stream GetStream(Image image, ImageFormat imageFormat)
        {
            MemoryStream ms = new MemoryStream();
            image.Save(ms, imageFormat);
            // Save leaves the position at the end. Rewinding lets the caller read from the first
            // byte. The caller owns the returned stream and must dispose it.
            ms.Position = 0;
            return ms;
        }

        /// <summary>
        /// Resize image with specific resize mode
        /// </summary>
        [UOI]
        public static Image ResizeImage(Image image, Size newSize, DNI imageResizeMode)
        {
            // Calculate size
            newSize = _CalculateNewSize(image.Size, imageResizeMode, newSize);

            // Draw resized image
            var output = new Bitmap(newSize.Width, newSize.Height, PixelFormat.Format32bppArgb);

            using (Graphics g = Graphics.FromImage(output))
            {
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
                // Clearing to transparent keeps any part of the ARGB canvas outside the drawn
                // rectangle transparent, such as side bands or borders.
                g.Clear(Color.Transparent);
                Rectangle offset = _CalculateNewOffset(imageResizeMode, image.Size, newSize);
                // The rectangle may have negative X or Y or be larger than the canvas. In that
                // case the drawing is cropped to the canvas.
                g.DrawImage(image, offset.X, offset.Y, offset.Width, offset.Height);
            }

            // The caller owns the new bitmap. The input image is not disposed here.
            return output;
        }

        /// <summary>
        /// Calculate new image size with specific
        /// </summary>
        private static Size _CalculateNewSize(Size origSize, DNI resizeMode, Size newSize)
        {
            switch (resizeMode)
            {
                case DNI.I: return newSize;
                case DNI.Z: return newSize;
                case DNI.DL: return origSize;

                // Each side is clamped only where the original exceeds the request. For example,
                // 800x300 requested as 400x400 gives 400x300.
                case DNI.WL:
                    if (origSize.Width > newSize.Width && origSize.Height > newSize.Height)
                        return newSize;
                    else if (origSize.Width > newSize.Width)
                        return new Size(newSize.Width, origSize.Height);
                    else if (origSize.Height > newSize.Height)
                        return new Size(origSize.Width, newSize.Height);
                    else
                        return origSize;

                // This scales uniformly to fit and truncates toward zero. For example, 800x600
                // into 400x400 gives r = min(0.5, 0.667) = 0.5, so 400x300.
                case DNI.LL:
                    Double r = Math.Min((Double)newSize.Width / origSize.Width, (Double)newSize.Height / origSize.Height);
                    return new Size((Int32)(origSize.Width * r), (Int32)(origSize.Height * r));
            }

            // Modes not listed fall back to the requested size.
            return newSize;
        }

        /// <summary>
        /// Calculate offset
        /// </summary>
        public static Rectangle _CalculateNewOffset(DNI resizeMode, Size origSize, Size newSize)
        {
            // The rectangle starts as the whole canvas at the origin, and modes not listed below
            // draw over all of it.
            Rectangle newOffset = new Rectangle(Point.Empty, newSize), dtRes = new Rectangle(); // destination rect
            Double r; // resize ratio

            switch (resizeMode)
            {
                // The image is drawn unscaled from the top-left corner, so it is cropped or padded
                // to the canvas.
                case DNI.I:
                    {
                        newOffset.Size = origSize;

                        break;
                    }

                // When the image is larger on both sides, it is scaled by the larger ratio and
                // centred, and the overflow is cropped. For example, 800x600 on 400x400 gives r =
                // 0.667, so 533x400 with X = (400 - 533) / 2 = -66. Otherwise r = 1, and the image
                // is only centred.
                case DNI.WL:
                    {
                        // Read destination rect
                        dtRes = newOffset;

                        // Fill destination only when image is bigger in both directions
                        if (origSize.Width > dtRes.Width && origSize.Height > dtRes.Height)
                            r = Math.Max((Double)dtRes.Width / origSize.Width, (Double)dtRes.Height / origSize.Height);
                        else
                            r = 1d;

                        newOffset.Width = (Int32)Math.Round(origSize.Width * r);
                        newOffset.Height = (Int32)Math.Round(origSize.Height * r);
                        newOffset.X = dtRes.X + (dtRes.Width - newOffset.Width) / 2;
                        newOffset.Y = dtRes.Y + (dtRes.Height - newOffset.Height) / 2;

                        break;
                    }

                // This uses the same ratio as _CalculateNewSize, so the offset is zero when called
                // from ResizeImage. Centring matters only when a different canvas size is passed.
                case DNI.LL:
                    {
                        // Read destination rect
                        dtRes = newOffset;

                        // Get ratio
                        r = Math.Min((Double)dtRes.Width / origSize.Width, (Double)dtRes.Height / origSize.Height);

                        // Calculate new a offset
                        newOffset.Width = (Int32)(origSize.Width * r);
                        newOffset.Height = (Int32)(origSize.Height * r);
                        newOffset.X = dtRes.Left + (dtRes.Width - newOffset.Width) / 2;
                        newOffset.Y = dtRes.Top + (dtRes.Height - newOffset.Height) / 2;
                        break;
                    }

                // The image is centred at its original size. A larger image gets negative offsets,
                // for example 500 wide on 300 gives X = -100, which crops it evenly on both sides.
                case DNI.Z:
                    {
                        // Calculate new a offset
                        newOffset.X += (newOffset.Width - origSize.Width) / 2;
                        newOffset.Y += (newOffset.Height - origSize.Height) / 2;
                        newOffset.Size = origSize;

                        break;
                    }
            }

            return newOffset;
        }

        /// <summary>
        /// Get mime type of image
        /// </summary>
        [UOI]
        public static String GetMimeType(Image image)
        {
            if (image == null)
                return String.Empty;

            ImageFormat imageFormat = image.RawFormat;

            return GetMimeType(imageFormat);
        }

        /// <summary>
        /// Get mime type of image by format
        /// </summary>
        public static String GetMimeType(ImageFormat imageFormat)
        {
            // Equals compares the format Guid, so it also matches the distinct ImageFormat
            // instance returned by RawFormat.
            if (ImageFormat.Emf.Equals(imageFormat)) return "image/emf";
            else if (ImageFormat.Wmf.Equals(imageFormat)) return "image/emf";
            else if (ImageFormat.Jpeg.Equals(imageFormat)) return "image/jpeg";
            else if (ImageFormat.Bmp.Equals(imageFormat)) return "image/bmp";
            else if (ImageFormat.Png.Equals(imageFormat)) return "image/png";
            else if (ImageFormat.Gif.Equals(imageFormat)) return "image/gif";
            else if (ImageFormat.Tiff.Equals(imageFormat)) return "image/tiff";
            else if (ImageFormat.Icon.Equals(imageFormat)) return "image/icon";
            else if (ImageFormat.MemoryBmp.Equals(imageFormat)) return "image/bmp";
            else if (ImageFormat.Exif.Equals(imageFormat)) return "image/jpeg";

            // An unknown format returns the same empty string as a null image.
            return String.Empty;
        }

        /// <summary>
        /// Get image format from content type
        /// </summary>
        [UOI]
        public static ImageFormat ImageFormatFromContentType(Image image)
        {
            // Let's return image format from System.Drawing.Image and case when allow alpha
            switch (image.RawFormat)
            {
                case ImageFormat png when png.Equals(ImageFormat.Png):
                    return ImageFormat.Png;

                case ImageFormat jpeg when jpeg.Equals(ImageFormat.Jpeg) || jpeg.Equals(ImageFormat.Exif):
                    return ImageFormat.Jpeg;

                case ImageFormat emf when emf.Equals(ImageFormat.Emf) || emf.Equals(ImageFormat.Wmf):
                    return ImageFormat.Emf;

                case ImageFormat tiff when tiff.Equals(ImageFormat.Tiff):
                    return ImageFormat.Tiff;

                case ImageFormat icon when icon.Equals(ImageFormat.Icon):
                    return ImageFormat.Icon;

                case ImageFormat gif when gif.Equals(ImageFormat.Gif):
                    // GIF images are mapped to PNG for saving.
                    return ImageFormat.Png;

                case ImageFormat bmp when bmp.Equals(ImageFormat.Bmp):
                case ImageFormat memoryBmp when memoryBmp.Equals(ImageFormat.MemoryBmp):
                    // Bitmaps with an alpha pixel format go to PNG so their transparency is kept.
                    // Bitmaps without alpha go to JPEG.
                    return Image.IsAlphaPixelFormat(image.PixelFormat) ? ImageFormat.Png : ImageFormat.Jpeg;
            }

            // Any other format defaults to JPEG.
            return ImageFormat.Jpeg;
        }
    }

    #endregion
}
