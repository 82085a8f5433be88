using System;
using System.Drawing;
using System.Net;

namespace CoverGrabber
{
    /// <summary>
    /// Represents PictureReader class.
    /// </summary>
    class PictureReader
    {
        private const int MACROBLOCK_WIDTH = 8;
        private const int MACROBLOCK_HEIGHT = 8;

        /// <summary>
        /// Constructor of this class.
        /// </summary>
        public PictureReader() {}

        /// <summary>
        /// Creates a Bitmap from information.
        /// </summary>
        /// <param name="imageInfo">ImageInfo instance with settings of image.</param>
        /// <returns>Bitmap image.</returns>
        public Bitmap createBitmap(ImageInfo imageInfo)
        {
            // A null entry yields a null Bitmap. Network errors below are not caught and reach the
            // caller.
            if (imageInfo == null)
            {
                System.Console.WriteLine("ImageInfo is null...");
                return null;
            }

            string url = imageInfo.ThumbURL;
            Bitmap picture = null;

            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);

            using (HttpWebResponse resp =
                (HttpWebResponse)req.GetResponse())
            {
                using (System.IO.Stream stream = resp.GetResponseStream())
                {
                    // GDI+ reads the image from its stream while the Bitmap lives.
                    System.IO.MemoryStream memory = new System.IO.MemoryStream();
                    // Copying into memory lets the response stream close when the using blocks
                    // end, while the Bitmap keeps its data.
                    stream.CopyTo(memory);
                    picture = new Bitmap(memory);
                }
            }

            return picture;
        }

        /// <summary>
        /// Creates a several(ImageInfo.Legth) Bitmaps. 
        /// </summary>
        /// <param name="imageInfo">ImageInfo array with settings of image.</param>
        /// <returns>Bitmap array.</returns>
        public Bitmap[] createBitmapArray(ImageInfo[] imageInfo)
        {
            if (imageInfo == null)
            {
                System.Console.WriteLine("ImageInfo is null...");
                return null;
            }

            Bitmap[] bitArr = new Bitmap[imageInfo.Length];

            for (int i = 0; i < imageInfo.Length; i++)
            {
                bitArr[i] = createBitmap(imageInfo[i]);
            }

            return bitArr;
        }

        /// <summary>
        /// Return average width.
        /// </summary>
        /// <param name="imageInfo">ImageInfo class.</param>
        /// <returns>Average width.</returns>
        public int calcAverageWidth(ImageInfo[] imageInfo)
        {
            float tmpWidth = 0;

            for (int i = 0; i < imageInfo.Length; i++)
            {
                tmpWidth += imageInfo[i].ThumbWidth;
            }

            // Worked example: widths 100, 130 and 150 average 126.67. That is 15 whole blocks, so
            // the result is 120, a multiple of 8 that later block division covers exactly.
            tmpWidth /= imageInfo.Length;

            int width = (int)(tmpWidth / MACROBLOCK_WIDTH);

            return width * MACROBLOCK_WIDTH;
        }

        /// <summary>
        /// Return average height.
        /// </summary>
        /// <param name="imageInfo">ImageInfo class.</param>
        /// <returns>Average height.</returns>
        public int calcAverageHeight(ImageInfo[] imageInfo)
        {
            float tmpHeight = 0;

            for (int i = 0; i < imageInfo.Length; i++)
            {
                tmpHeight += imageInfo[i].ThumbHeight;
            }

            tmpHeight /= imageInfo.Length;

            int height = (int)(tmpHeight / MACROBLOCK_HEIGHT);

            return height * MACROBLOCK_HEIGHT;
        }

        /// <summary>
        /// Reduction of the bitmap file.
        /// </summary>
        /// <param name="bitImage">Bitmap</param>
        public Bitmap resizeBitmap(Bitmap bitImage, int width, int height)
        {
            // The caller owns the returned Bitmap; the source is left as it is.
            Bitmap bit = new Bitmap(width, height);

            using (Graphics gr = Graphics.FromImage(bit))
            {
                // The image is stretched to the target size, so its aspect ratio is not kept.
                gr.DrawImage(bitImage, 0, 0, width, height);
            }

            return bit;
        }

        /// <summary>
        /// Reduction of the bitmap arrays, to the same size.
        /// </summary>
        /// <param name="bitImageArr">Bitmap array</param>
        public Bitmap[] resizeBitmapArray(Bitmap[] bitImageArr, int width, int height)
        {
            if (bitImageArr == null)
            {
                System.Console.WriteLine("bitImageArr is null...");
                return null;
            }

            Bitmap[] tmpBitArr = new Bitmap[bitImageArr.Length];

            for (int i = 0; i < bitImageArr.Length; i++)
            {
                tmpBitArr[i] = resizeBitmap(bitImageArr[i], width, height);
            }

            return tmpBitArr;
        }
    }
}
